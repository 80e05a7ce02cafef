namespace EllaLor
{
    /// <summary>
    /// One material needed to craft an item; materialId "coin" or "gem" is a currency.
    /// </summary>
    [System.Serializable]
    public class MaterialSet
    {
        public string itemId;
        public string materialId;
        public int quantity;

        public MaterialSet(string itemId, string materialId, int quantity)
        {
            this.itemId = itemId;
            this.materialId = materialId;
            this.quantity = quantity;
        }
    }
}
