/*
 * An equipment model for tools. It adds a tool type, an efficiency and a speed, and its main
 * constructor fixes the equipment type to tool. Cloning goes through a protected copy constructor
 * that lets EquipmentModel copy its own fields first.
 */
using System;
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class ToolModel : EquipmentModel, ICloneable
    {
        public ToolType toolType;
        public int efficiency;
        public float speed;

        public ToolModel()
        {
        }

        public ToolModel(string itemId, string name, string description, string icon, 
            ItemQuality itemQuality, bool isStackable, bool isCraftable, int durability,
            int requireLevel, ToolType toolType, int efficiency, float speed)
            : base(itemId, name, description, icon, itemQuality, EquipmentType.tool, isStackable, isCraftable, durability, requireLevel)
        {
            this.toolType = toolType;
            this.efficiency = efficiency;
            this.speed = speed;
        }

        /// <summary>
        /// Used by Clone. base(that) copies the inherited fields, then the three tool fields are
        /// copied. efficiency and speed are plain numbers.
        /// </summary>
        protected ToolModel(ToolModel that) : base(
            that)
        {
            this.toolType = that.toolType;
            this.efficiency = that.efficiency;
            this.speed = that.speed;
        }

        public override object Clone()
        {
            return new ToolModel(this);
        }
    }
}
