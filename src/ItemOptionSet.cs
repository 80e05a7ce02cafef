namespace EllaLor
{
    /// <summary>
    /// An option on an item: the option id, its level and whether it is the spell option.
    /// </summary>
    [System.Serializable]
    public class ItemOptionSet
    {
        public string optionId;
        public int level;
        public bool isSpellOption;

        public ItemOptionSet(string optionId, int optionLevel, bool isSpellOption)
        {
            this.optionId = optionId;
            this.level = optionLevel;
            this.isSpellOption = isSpellOption;
        }
    }
}
