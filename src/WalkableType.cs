namespace EllaLor
{
    /// <summary>
    /// Terrain a room cell starts as before its map is read; wall is the map terrain code for wall.
    /// </summary>
    public enum WalkableType
    {
        wall = (int)MapTerrainType.wall,
    }
}
