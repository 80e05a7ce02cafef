namespace EllaLor
{
    /// <summary>
    /// Tile kinds that stage generation looks for in MetaNode.terrainType. The values are the map
    /// terrain codes (MapTerrainType): soil is dirt, grass is grass, both sizes alike. flowerShort
    /// is the gizmo threshold: codes up to it (hole, grass, dirt) count as open ground.
    /// </summary>
    public enum TileType
    {
        grassSmall = (int)MapTerrainType.grass,
        grassBig = (int)MapTerrainType.grass,
        soilSmall = (int)MapTerrainType.dirt,
        soilBig = (int)MapTerrainType.dirt,
        flowerShort = (int)MapTerrainType.dirt,
    }
}
