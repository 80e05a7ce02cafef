namespace EllaLor
{
    /// <summary>
    /// Look of a human or giant: the base colours plus cloth colour and hair, mustache and cloth
    /// styles (indices into the style textures).
    /// </summary>
    [System.Serializable]
    public class HumanUnitStyle : UnitStyle
    {
        public string clothColor;
        public int hairStyle;
        public int mustacheStyle;
        public int clothStyle;

        public HumanUnitStyle(string unitId, string hairColor, string skinColor, string clothColor, int hairStyle, int mustacheStyle, int clothStyle)
            : base(unitId, hairColor, skinColor)
        {
            this.clothColor = clothColor;
            this.hairStyle = hairStyle;
            this.mustacheStyle = mustacheStyle;
            this.clothStyle = clothStyle;
        }
    }
}
