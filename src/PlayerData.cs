namespace EllaLor
{
    /// <summary>
    /// One row of the local player table: a value kept as text, int or float under its id.
    /// </summary>
    [System.Serializable]
    public class PlayerData
    {
        public string dataId;
        public string stringValue;
        public int intValue;
        public float floatValue;

        public PlayerData(string dataId, string stringValue, int intValue, float floatValue)
        {
            this.dataId = dataId;
            this.stringValue = stringValue;
            this.intValue = intValue;
            this.floatValue = floatValue;
        }
    }
}
