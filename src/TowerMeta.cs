/*
 * A per-tower progress record of id, level and exp that clones field by field.
 */
using System;
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class TowerMeta : ICloneable
    {
        public string towerId;
        public int level;
        public int exp;

        public TowerMeta()
        {
        }

        /// <summary>
        /// exp keeps its default of 0 here.
        /// </summary>
        public TowerMeta(string towerId, int level)
        {
            this.towerId = towerId;
            this.level = level;
        }

        public TowerMeta(string towerId, int level, int exp)
        {
            this.towerId = towerId;
            this.level = level;
            this.exp = exp;
        }

        /// <summary>
        /// Builds a new TowerMeta with the same three values. The towerId string reference is
        /// shared.
        /// </summary>
        public object Clone()
        {
            return new TowerMeta
            {
                towerId = this.towerId,
                level = this.level,
                exp = this.exp,
            };
        }
    }
}
