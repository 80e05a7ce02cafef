using System;
using System.Collections.Generic;

namespace EllaLor
{

    /// <summary>
    /// 파괴 타입
    /// </summary>
    public enum TouchType
    {
        accidental,
        hit,
        swing
    }

    /// <summary>
    /// Base for weapons, armor, tools and accessories; subclasses fix the equipment type.
    /// </summary>
    [Serializable]
    public class EquipmentModel : ItemModel, ICloneable
    {
        public EquipmentType equipmentType;
        public int durability;                      // 내구도
        public int requireLevel;                    // 요구레벨

        // 스펠 옵션 
        public ItemOptionSet spellOption;

        // 기본 옵션 (장비강화)
        public List<ItemOptionSet> basicOption2 = new List<ItemOptionSet>();

        // 최초 획득시 졸업한 장비에서 보너스 옵션
        public List<ItemOptionSet> additionalOption2 = new List<ItemOptionSet>();

        public EquipmentModel()
        {
        }

        public EquipmentModel(
            string itemId, string name, string description, string icon, ItemQuality itemQuality, EquipmentType equipmentType, bool isStackable, bool isCraftable,
            int durability, int requireLevel
            )
            : base(
                  itemId, name, description, icon, ItemType.equipment, itemQuality, isStackable, isCraftable
                  )
        {
            this.equipmentType = equipmentType;
            this.durability = durability;
            this.requireLevel = requireLevel;
        }

        /// <summary>
		/// copy constructor
		/// </summary>
		/// <param name="that"></param>
		protected EquipmentModel(EquipmentModel that) : base(that)
        {
            equipmentType = that.equipmentType;
            durability = that.durability;
            requireLevel = that.requireLevel;
            // Copies the option lists, so adding or removing an option on the clone
            // leaves the original's lists as they were.
            basicOption2 = new List<ItemOptionSet>(that.basicOption2);
            spellOption = that.spellOption;
            additionalOption2 = new List<ItemOptionSet>(that.additionalOption2);
        }

        public override object Clone()
        {
            return new EquipmentModel(this);
        }
    }
}
