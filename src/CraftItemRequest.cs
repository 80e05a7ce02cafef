namespace EllaLor
{
	/// <summary>
	/// Craft request; the serializer uses the public field names.
	/// </summary>
	[System.Serializable]
	public class CraftItemRequest
	{
		public string ItemId;
		public string AWSToken;
		public CraftItemRequest(string ItemId, string AWSToken)
		{
			this.ItemId = ItemId;
			this.AWSToken = AWSToken;
		}
	}
}
