/*
 * Records a trap id with a level. The parameterless constructor leaves both at their defaults.
 */
using System;
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class TrapMeta
    {
        public string trapId;
        public int level;

        public TrapMeta()
        {
        }

        public TrapMeta(string trapId, int level)
        {
            this.trapId = trapId;
            this.level = level;
        }
    }
}
