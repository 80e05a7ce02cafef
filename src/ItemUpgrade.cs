namespace EllaLor
{
    /// <summary>
    /// Cost and added props for one equipment subtype at one level; items share rows by subType.
    /// </summary>
    [System.Serializable]
    public class ItemUpgrade
    {
        public string subType;
        public int level;
        public MaterialType currencyType;
        public int currencyValue;
        public int mainProp;
        public float subProp;

        public ItemUpgrade(string subType, int level, MaterialType currencyType, int currencyValue, int mainProp, float subProp)
        {
            this.subType = subType;
            this.level = level;
            this.currencyType = currencyType;
            this.currencyValue = currencyValue;
            this.mainProp = mainProp;
            this.subProp = subProp;
        }
    }
}
