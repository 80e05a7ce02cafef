/*
 * Defines a consumable item that adds a consumable kind and a shop price, given as a currency type
 * and an amount, with the item type fixed to consumable. It carries no [Serializable] attribute
 * and has no parameterless constructor.
 */
namespace EllaLor
{    

    public class ConsumableModel : ItemModel
    {
        public ConsumableType consumableType;
        public ShopItemCurrencyType currencyType;
        public int currencyValue;

        public ConsumableModel(
            string itemId, string name, string description, string icon, ItemQuality itemQuality, ConsumableType consumableType, bool isStackable, bool isCraftable,
            ShopItemCurrencyType currencyType, int currencyValue
            ) : base(
                itemId, name, description, icon, ItemType.consumable, itemQuality, isStackable, isCraftable
                )
        {
            this.consumableType = consumableType;
            this.currencyType = currencyType;
            this.currencyValue = currencyValue;
        }
    }
}
