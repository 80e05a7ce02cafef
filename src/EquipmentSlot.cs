namespace EllaLor
{
    /// <summary>
    /// One equipment slot of a unit and the item in it (itemData null when empty).
    /// </summary>
    [System.Serializable]
    public class EquipmentSlot
    {
        public int slotIndex;
        public ItemSlotType itemSlotType;
        public ItemType itemType;
        public int durability;
        public int quantity;
        public EquipmentType equipmentType;
        public ItemModel itemData;

        public EquipmentSlot(int slotIndex, ItemSlotType itemSlotType, ItemType itemType, int durability, int quantity, EquipmentType equipmentType)
        {
            this.slotIndex = slotIndex;
            this.itemSlotType = itemSlotType;
            this.itemType = itemType;
            this.durability = durability;
            this.quantity = quantity;
            this.equipmentType = equipmentType;
        }
    }
}
