/*
 * Defines the base item record shared by the item models: ID, name, description, icon, type,
 * quality and the stackable and craftable flags. The parameterless constructor fills in a
 * placeholder ID and name with type none, and the parameterized one sets every field. Clone uses a
 * protected copy constructor, which the equipment, armor and accessory models chain to through
 * base(that) before copying their own fields.
 */
using System;

namespace EllaLor
{

    [Serializable]
    public class ItemModel : ICloneable
    {
        public string itemId;           // Item ID
        public string name;             // 이름
        public string description;      // 설명
        public string icon;             // 아이콘
        public ItemType itemType;       // 아이템 종류
        public ItemQuality itemQuality; // 아이템 희귀도
        public bool isStackable;         // 갯수 쌓기
        public bool isCraftable;         // 제작품

        public ItemModel()
        {
            // Description and icon stay null here, and quality and both flags keep their default
            // values.
            this.itemId = "empty";
            this.name = "noname";
            this.itemType = ItemType.none;
        }

        public ItemModel(
            string itemId, string name, string description, string icon,
            ItemType itemType, ItemQuality itemQuality, bool isStackable, bool isCraftable
            )
        {
            this.itemId = itemId;
            this.name = name;
            this.description = description;
            this.icon = icon;
            this.itemType = itemType;
            this.itemQuality = itemQuality;
            this.isStackable = isStackable;
            this.isCraftable = isCraftable;
        }

        /// <summary>
		/// copy constructor
		/// </summary>
		/// <param name="that"></param>
		protected ItemModel(ItemModel that)
        {
            // String fields are copied by reference; because strings are immutable, reassigning a
            // field on one object does not affect the other.
            itemId = that.itemId;
            name = that.name;
            description = that.description;
            icon = that.icon;
            itemType = that.itemType;
            itemQuality = that.itemQuality;
            isStackable = that.isStackable;
            isCraftable = that.isCraftable;
        }

        /// <summary>
        /// Marked virtual so a subclass can return a copy of its own type through its own copy
        /// constructor.
        /// </summary>
        public virtual object Clone()
        {
            return new ItemModel(this);
        }
    }
}
