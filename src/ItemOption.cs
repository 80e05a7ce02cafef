/*
 * Describes one item option. It stores five mask fields, one for each of the equipment, armor,
 * weapon, tool and accessory categories, plus the unit property it affects. It also holds a base
 * value and a value added on enhancement.
 */
using System;

namespace EllaLor
{

    [Serializable]
    public class ItemOption
    {
        public string optionId;
        public EquipmentType equipmentMask;
        public ArmorType armorMask;
        public WeaponType weaponMask;
        public ToolType toolMask;
        public AccessoryType accessoryMask;

        public UnitProp unitProp;
        public int baseValue;
        public int addValue;        // 강화시 더해지는 값

        /// <summary>
        /// The empty constructor leaves every field at its default, so optionId is null and both
        /// values are zero.
        /// </summary>
        public ItemOption() { }

        public ItemOption(string optionId, EquipmentType equipmentMask, ArmorType armorMask, WeaponType weaponMask, ToolType toolMask, AccessoryType accessoryMask, UnitProp unitProp,
            int baseValue, int addValue)
        {
            this.optionId = optionId;
            this.equipmentMask = equipmentMask;
            this.armorMask = armorMask;
            this.weaponMask = weaponMask;
            this.toolMask = toolMask;
            this.accessoryMask = accessoryMask;
            this.unitProp = unitProp;
            this.baseValue = baseValue;
            this.addValue = addValue;
        }
    }
}
