namespace EllaLor
{
    /// <summary>
    /// One block of a theme: the terrain code (tileId) and the block prefab name drawn for it.
    /// </summary>
    [System.Serializable]
    public class BlockInfo
    {
        public int tileId;
        public string blockName;

        public BlockInfo(int tileId, string blockName)
        {
            this.tileId = tileId;
            this.blockName = blockName;
        }
    }
}
