/*
 * Holds one row of per-level data for a unit type: the upgrade cost as a currency type and amount,
 * an exp value, and the stat values at that level. Nothing in it computes; it only stores.
 */
namespace EllaLor
{
    /// <summary>
    /// Stats and cost for one unit type at one level, including the exp threshold.
    /// </summary>
    [System.Serializable]
    public class UnitUpgrade
    {
        public UnitType unitType;
        public int level;
        public int exp;
        public MaterialType currencyType;
        public int currencyValue;
        public int attack;
        public int efficiency;
        public int defense;
        public int life;
        public int magicAttack;
        public int magicResist;
        public int capacity;
        public int sp;
        public float thinkStep;
        public float attackSpeed;

        /// <summary>
        /// Copies all fifteen arguments straight into the fields in declaration order, with no
        /// checks or clamping, so a caller passing values by position must keep that order;
        /// thinkStep and attackSpeed are the only float parameters.
        /// </summary>
        public UnitUpgrade(UnitType unitType, int level, int exp, MaterialType currencyType, int currencyValue, int attack, int efficiency, int defense, int life, int magicAttack, int magicResist, int capacity, int sp, float thinkStep, float attackSpeed)
        {
            this.unitType = unitType;
            this.level = level;
            this.exp = exp;
            this.currencyType = currencyType;
            this.currencyValue = currencyValue;
            this.attack = attack;
            this.efficiency = efficiency;
            this.defense = defense;
            this.life = life;
            this.magicAttack = magicAttack;
            this.magicResist = magicResist;
            this.capacity = capacity;
            this.sp = sp;
            this.thinkStep = thinkStep;
            this.attackSpeed = attackSpeed;
        }
    }
}
