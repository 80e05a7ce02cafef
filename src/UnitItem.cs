using System;

namespace EllaLor
{
    /// <summary>
    /// An item a unit owns: which item, in which slot, at what level and quantity.
    /// </summary>
    [Serializable]
    public class UnitItem : ICloneable
    {
        public string haveId;
        public string ownerId;
        public int slotIndex;
        public string itemId;
        public int level;
        public int quantity;
        public int durability;
        public string content;
        public DateTime creationDateTime;

        public UnitItem(string haveId, string ownerId, int slotIndex, string itemId, int level, int quantity, int durability, string content, DateTime creationDateTime)
        {
            this.haveId = haveId;
            this.ownerId = ownerId;
            this.slotIndex = slotIndex;
            this.itemId = itemId;
            this.level = level;
            this.quantity = quantity;
            this.durability = durability;
            this.content = content;
            this.creationDateTime = creationDateTime;
        }

        /// <summary>
        /// A shallow copy.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
