/*
 * An equipment model for weapons. It adds a weapon type, damage, speed and a list of MapNode cells
 * called range, and its main constructor fixes the equipment type to weapon. Cloning goes through
 * a protected copy constructor that lets EquipmentModel copy its own fields first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace EllaLor
{
    [System.Serializable]
    public class WeaponModel : EquipmentModel, ICloneable
    {
        public WeaponType weaponType;
        public int damage;
        public float speed;
        /// <summary>
        /// Starts empty. Neither building constructor fills it.
        /// </summary>
        public List<MapNode> range = new List<MapNode>();

        public WeaponModel()
        {
        }

        public WeaponModel(string itemId, string name, string description, string icon, 
            ItemQuality itemQuality, bool isStackable, bool isCraftable, 
            int durability, int requireLevel, WeaponType weaponType, int damage, float speed)
            : base(itemId, name, description, icon, itemQuality, EquipmentType.weapon, isStackable, isCraftable, durability, requireLevel)
        {
            this.weaponType = weaponType;
            this.damage = damage;
            this.speed = speed;
        }

        /// <summary>
        /// range is assigned by reference, so a clone and its source share one list. A cell added
        /// through either one shows in both.
        /// </summary>
        protected WeaponModel(WeaponModel that) : base(that)
        {
            this.weaponType = that.weaponType;
            this.damage = that.damage;
            this.speed = that.speed;
            this.range = that.range;
        }

        private void InitRange()
        {
        }

        public override object Clone()
        {
            return new WeaponModel(this);
        }
    }
}
