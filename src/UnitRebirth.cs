/*
 * Stores one rebirth row; the constructor copies its three arguments unchanged, so nothing here
 * checks that the level or amount is positive.
 */
namespace EllaLor
{
    /// <summary>
    /// Cost of reaching one rebirth level.
    /// </summary>
    [System.Serializable]
    public class UnitRebirth
    {
        public int level;
        public MaterialType currencyType;
        public int currencyValue;

        public UnitRebirth(int level, MaterialType currencyType, int currencyValue)
        {
            this.level = level;
            this.currencyType = currencyType;
            this.currencyValue = currencyValue;
        }
    }
}
