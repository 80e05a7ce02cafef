/*
 * Defines a material item, adding a material kind, a quantity and a shop price (currency type and
 * amount) to the base item, with the item type fixed to material. The parameterless constructor
 * leaves these fields at their defaults and keeps the base placeholder ID and name.
 */
using System;

namespace EllaLor
{

    [Serializable]
    public class MaterialModel : ItemModel
    {
        public MaterialType materialType;       // 자원 종류
        public int quantity;                    // 갯수
        public ShopItemCurrencyType currencyType; // 소모재화 타입
        public int currencyValue;               // 상점 판매가

        public MaterialModel() { }

        public MaterialModel(
            string itemId, string name, string description, string icon, ItemQuality itemQuality, MaterialType materialType, bool isStackable, bool isCraftable,
            int quantity, ShopItemCurrencyType currencyType, int currencyValue
            ) : base(
                itemId, name, description, icon, ItemType.material, itemQuality, isStackable, isCraftable
                )
        {
            this.materialType = materialType;
            this.quantity = quantity;
            this.currencyType = currencyType;
            this.currencyValue = currencyValue;
        }
    }
}
