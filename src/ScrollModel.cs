/*
 * A consumable item model that adds a scroll type and an integer value. The constructor passes the
 * shared item fields to the ConsumableModel base and keeps the two scroll fields itself.
 */
using UnityEngine;

namespace EllaLor
{
    public class ScrollModel : ConsumableModel
    {
        public ScrollType scrollType;
        public int value;

        public ScrollModel(string itemId, string name, string description, string icon, 
            ItemQuality itemQuality, ConsumableType consumableType, ScrollType scrollType, int value, 
            bool isStackable, bool isCraftable, ShopItemCurrencyType currencyType, int currencyValue)
            : base(itemId, name, description, icon, itemQuality, consumableType, isStackable, isCraftable, 
                    currencyType, currencyValue)
        {
            this.scrollType = scrollType;
            this.value = value;
        }
    }
}
