/*
 * A trap definition with an id, type and attack. It also has a TrapMeta slot that neither
 * constructor fills, so the slot is null until assigned.
 */
using System;
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class TrapModel
    {
        public string trapId;
        public TrapType trapType;
        public int attack;
        public TrapMeta trapMeta;

        public TrapModel()
        {
        }

        public TrapModel(string trapId, TrapType trapType, int attack)
        {
            this.trapId = trapId;
            this.trapType = trapType;
            this.attack = attack;
        }
    }
}
