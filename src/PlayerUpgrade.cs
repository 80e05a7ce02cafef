namespace EllaLor
{
    /// <summary>
    /// One player level: the exp threshold, spell points and units per deck.
    /// </summary>
    [System.Serializable]
    public class PlayerUpgrade
    {
        public int level;
        public int exp;
        public int sp;
        public int unitCount;

        public PlayerUpgrade(int level, int exp, int sp, int unitCount)
        {
            this.level = level;
            this.exp = exp;
            this.sp = sp;
            this.unitCount = unitCount;
        }
    }
}
