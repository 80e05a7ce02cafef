/*
 * A tower definition with a type, life and attack, plus a TowerMeta slot that neither constructor
 * fills.
 */
using System;
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class TowerModel : ICloneable
    {
        public string towerId;        
        public TowerType towerType;
        public int life;
        public int attack;
        public TowerMeta towerMeta;

        public TowerModel()
        {
        }

        public TowerModel(string towerId, TowerType towerType, int life, int attack)
        {
            this.towerId = towerId;
            this.towerType = towerType;
            this.life = life;
            this.attack = attack;
        }

        /// <summary>
        /// Copies id, type, life and attack only. towerMeta is not carried over, so the clone's
        /// towerMeta is null.
        /// </summary>
        public object Clone()
        {
            return new TowerModel
            {
                towerId = this.towerId,
                towerType = this.towerType,
                life = this.life,
                attack = this.attack,
            };
        }
    }
}
