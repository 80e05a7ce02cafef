namespace EllaLor
{
	/// <summary>
	/// Craft result: the updated player and the crafted item.
	/// </summary>
	[System.Serializable]
	public class CraftResponse
	{
		public DDBPlayer Player;
		public DDBItem Item;
	}
}
