namespace EllaLor
{
	/// <summary>
	/// Change of the player's currencies and experience made by one server record: new minus old.
	/// </summary>
	public class PlayerDelta
	{
		public int Coin;
		public int PurpleGem;
		public int OrangeGem;
		public int Exp;
	}
}
