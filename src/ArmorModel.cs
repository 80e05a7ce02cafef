/*
 * Defines an armor item on top of the equipment model, adding an armor kind, a defense value and a
 * fractional block value. The constructor fixes the equipment type to armor. Clone builds the copy
 * through the protected copy constructor, which calls the base copy constructor before copying the
 * three armor fields.
 */
using System;

namespace EllaLor
{

    [Serializable]
    public class ArmorModel : EquipmentModel
    {
        public ArmorType armorType;
        public int defense;
        public float block;        

        public ArmorModel() { }

        public ArmorModel(
            string itemId, string name, string description, string icon, ItemQuality itemQuality, bool isStackable, bool isCraftable, 
            int durability, int requireLevel,
            ArmorType armorType, int defense, float block)
            : base(itemId, name, description, icon, itemQuality, EquipmentType.armor, isStackable, isCraftable, durability, requireLevel)
        {            
            this.armorType = armorType;
            this.defense = defense;
            this.block = block;
        }

        /// <summary>
		/// copy constructor
		/// </summary>
		/// <param name="that"></param>
		protected ArmorModel(ArmorModel that) : base(that)
        {
            armorType = that.armorType;
            defense = that.defense;
            block = that.block;
        }

        public override object Clone()
        {
            return new ArmorModel(this);
        }
    }
}
