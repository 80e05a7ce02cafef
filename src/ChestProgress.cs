namespace EllaLor
{
    /// <summary>
    /// The player's points towards the next chest of one type.
    /// </summary>
    [System.Serializable]
    public class ChestProgress
    {
        public ChestType chestType;
        public int point;
        public int count;

        public ChestProgress(ChestType chestType, int point, int count)
        {
            this.chestType = chestType;
            this.point = point;
            this.count = count;
        }
    }
}
