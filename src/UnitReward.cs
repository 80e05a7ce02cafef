namespace EllaLor
{
    /// <summary>
    /// An item a stage unit may drop; frequency is its weight among the unit's rewards.
    /// </summary>
    [System.Serializable]
    public class UnitReward
    {
        public string unitId;
        public string itemId;
        public int quantity;
        public int frequency;

        public UnitReward(string unitId, string itemId, int quantity, int frequency)
        {
            this.unitId = unitId;
            this.itemId = itemId;
            this.quantity = quantity;
            this.frequency = frequency;
        }
    }
}
