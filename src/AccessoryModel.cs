/*
 * Defines an accessory item by extending the equipment model with an accessory kind and attack,
 * magic and life stats. The parameterized constructor sends one damage value to either magic or
 * attack, depending on the kind. Clone builds the copy through the protected copy constructor,
 * which runs the equipment copy constructor first.
 */
using System;

namespace EllaLor
{

    [Serializable]
    public class AccessoryModel : EquipmentModel
    {
        public AccessoryType accessoryType;
        public int attack;
        public int magic;
        public int life;

        public AccessoryModel() { }

        public AccessoryModel(
            string itemId, string name, string description, string icon, ItemQuality itemQuality, bool isStackable, bool isCraftable,
            int durability, int requireLevel,
            AccessoryType accessoryType, int damage, float life)
        : base(itemId, name, description, icon, itemQuality, EquipmentType.accessory, isStackable, isCraftable, durability, requireLevel)
        {
            this.accessoryType = accessoryType;
            // For an amulet the damage argument becomes magic and for a ring it becomes attack.
            // Any other kind leaves both at zero. For example, a ring with damage 12 gets attack
            // 12 and magic 0.
            if (accessoryType == AccessoryType.amulet)
            {
                this.magic = damage;
            }
            else if (accessoryType == AccessoryType.ring)
            {
                this.attack = damage;
            }
            // The float life is cast to int, which truncates toward zero, so 7.9 becomes 7.
            this.life = (int)life;
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        /// <param name="that"></param>
        protected AccessoryModel(AccessoryModel that) : base(that)
        {
            accessoryType = that.accessoryType;
            attack = that.attack;
            magic = that.magic;
            life = that.life;
        }

        public override object Clone()
        {
            return new AccessoryModel(this);
        }
    }
}
