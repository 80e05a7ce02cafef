/*
 * Three serializable unit records. UnitModel holds a unit's type, grade, name, base stats and
 * creation time, plus a UnitMeta slot. UnitMeta holds that unit's level, exp and rebirth count.
 * Formation places a unit id in a numbered slot with a lock flag. UnitModel and UnitMeta clone
 * field by field, and Formation compares instances by slot index only.
 */
using System;
using UnityEngine;

namespace EllaLor
{
    [Serializable]
    public class UnitModel : ICloneable
    {
        public string unitId;
        public UnitType unitType;
        public UnitGrade unitGrade;
        public string name;
        public int baseAttack;
        public int baseEfficiency;
        public int baseDefense;
        public int baseLife;
        public int baseMagicAttack;
        public int baseMagicResist;
        /// <summary>
        /// Not set by either UnitModel constructor.
        /// </summary>
        public UnitMeta unitMeta;
        public DateTime creationDateTime;

        public UnitModel()
        {
        }

        public UnitModel(string unitId, UnitType unitType, UnitGrade unitGrade, string name,
            int baseAttack, int baseEfficiency, int baseDefense, int baseLife,
            int baseMagicAttack, int baseMagicResist, DateTime creationDateTime)
        {
            this.unitId = unitId;
            this.unitType = unitType;
            this.unitGrade = unitGrade;
            this.name = name;
            this.baseAttack = baseAttack;
            this.baseEfficiency = baseEfficiency;
            this.baseDefense = baseDefense;
            this.baseLife = baseLife;
            this.baseMagicAttack = baseMagicAttack;
            this.baseMagicResist = baseMagicResist;
            this.creationDateTime = creationDateTime;
        }

        /// <summary>
        /// Copies every field except unitMeta, so the clone's unitMeta is null. The string fields
        /// are shared references, and DateTime is a value type, so it is copied.
        /// </summary>
        public object Clone()
        {
            return new UnitModel
            {
                unitId = this.unitId,
                unitType = this.unitType,
                unitGrade = this.unitGrade,
                name = this.name,
                baseAttack = this.baseAttack,
                baseEfficiency = this.baseEfficiency,
                baseDefense = this.baseDefense,
                baseLife = this.baseLife,
                baseMagicAttack = this.baseMagicAttack,
                baseMagicResist = this.baseMagicResist,
                creationDateTime = this.creationDateTime
            };
        }
    }

    [Serializable]
    public class Formation : IEquatable<Formation>
    {
        public int slotIndex;
        public string unitId;
        public bool isLocked;

        public Formation()
        {
        }

        public Formation(int slotIndex, string unitId, bool isLocked)
        {
            this.slotIndex = slotIndex;
            this.unitId = unitId;
            this.isLocked = isLocked;
        }

        /// <summary>
        /// Only slotIndex counts. Two entries in slot 2 with different unit ids are equal, so
        /// List.Contains or IndexOf finds a slot whatever unit it holds. A null argument throws,
        /// because other is dereferenced.
        /// </summary>
        public bool Equals(Formation other)
        {
            return this.slotIndex == other.slotIndex;
        }
    }


    [Serializable]
    public class UnitMeta : ICloneable
    {
        public string unitId;
        public int level;
        public int exp;
        public int rebirth;

        public UnitMeta()
        {
        }

        public UnitMeta(string unitId, int level, int exp, int rebirth)
        {
            this.unitId = unitId;
            this.level = level;
            this.exp = exp;
            this.rebirth = rebirth;
        }

        /// <summary>
        /// A plain copy of all four fields.
        /// </summary>
        public object Clone()
        {
            return new UnitMeta
            {
                unitId = this.unitId,
                level = this.level,
                exp = this.exp,
                rebirth = this.rebirth
            };
        }
    }
}
