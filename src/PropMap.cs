/*
 * Holds, as a serializable record, the six float values that describe one unit property's growth;
 * nothing here combines them into a property value.
 */
namespace EllaLor
{
    /// <summary>
    /// How one unit property grows for a unit type: a base value plus multipliers.
    /// </summary>
    [System.Serializable]
    public class PropMap
    {
        public float baseValue;
        public float levelMultiplier;
        public float strengthMultiplier;
        public float dexterityMultiplier;
        public float vitalityMultiplier;
        public float intelligenceMultiplier;

        /// <summary>
        /// All six parameters are floats, so a caller that swaps two arguments still compiles; pass
        /// them in declared field order, base value first, then level, strength, dexterity,
        /// vitality and intelligence.
        /// </summary>
        public PropMap(float baseValue, float levelMultiplier, float strengthMultiplier, float dexterityMultiplier, float vitalityMultiplier, float intelligenceMultiplier)
        {
            this.baseValue = baseValue;
            this.levelMultiplier = levelMultiplier;
            this.strengthMultiplier = strengthMultiplier;
            this.dexterityMultiplier = dexterityMultiplier;
            this.vitalityMultiplier = vitalityMultiplier;
            this.intelligenceMultiplier = intelligenceMultiplier;
        }
    }
}
