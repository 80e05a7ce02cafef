namespace EllaLor
{
    /// <summary>
    /// Look of a unit: hair and skin colour ids from the color table.
    /// </summary>
    [System.Serializable]
    public class UnitStyle
    {
        public string unitId;
        public string hairColor;
        public string skinColor;

        public UnitStyle(string unitId, string hairColor, string skinColor)
        {
            this.unitId = unitId;
            this.hairColor = hairColor;
            this.skinColor = skinColor;
        }
    }
}
