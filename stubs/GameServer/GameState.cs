// Stand-in for the game's API server: the players, units, items, chests and transactions it keeps in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace EllaLor.Server
{
	/// <summary>
	/// Every record is a JObject keyed by the client's DDB* field names; each dictionary is keyed
	/// by the record's id.
	/// </summary>
	public class GameState
	{
		public readonly Dictionary<string, JObject> Identities = new Dictionary<string, JObject>();
		public readonly Dictionary<string, JObject> Players = new Dictionary<string, JObject>();
		public readonly Dictionary<string, JObject> Units = new Dictionary<string, JObject>();
		public readonly Dictionary<string, JObject> Items = new Dictionary<string, JObject>();
		public readonly Dictionary<string, JObject> Chests = new Dictionary<string, JObject>();
		public readonly Dictionary<string, JObject> Transactions = new Dictionary<string, JObject>();
		private int lastId;

		/// <summary>
		/// Ids are a prefix and a running number: p1, u2, h3…
		/// </summary>
		public string NewId(string prefix)
		{
			return prefix + (++lastId);
		}

		public static string Now(double addSeconds = 0)
		{
			return DateTime.UtcNow.AddSeconds(addSeconds).ToString("o");
		}

		/// <summary>
		/// The player's own records of one dictionary, as a new array.
		/// </summary>
		public JArray Owned(Dictionary<string, JObject> records, string playerId, Func<JObject, bool> where = null)
		{
			return new JArray(records.Values.Where(o => (string)o["PlayerId"] == playerId && (where == null || where(o))));
		}

		/// <summary>
		/// The record with this id if the player owns it, else null.
		/// </summary>
		public JObject Get(Dictionary<string, JObject> records, string id, string playerId)
		{
			return id != null && records.TryGetValue(id, out JObject o) && (string)o["PlayerId"] == playerId ? o : null;
		}

		/// <summary>
		/// Takes each (currency, amount) from the player, all or nothing. "coin" spends Coin, "gem"
		/// PurpleGem then OrangeGem; other currency types (cash, ad, none) cost nothing here.
		/// </summary>
		public bool Spend(JObject player, IEnumerable<(string type, int amount)> costs)
		{
			int coin = costs.Where(c => c.type == "coin").Sum(c => c.amount);
			int gem = costs.Where(c => c.type == "gem").Sum(c => c.amount);
			int purple = (int)player["PurpleGem"];
			if ((int)player["Coin"] < coin || purple + (int)player["OrangeGem"] < gem)
			{
				return false;
			}
			player["Coin"] = (int)player["Coin"] - coin;
			player["PurpleGem"] = Math.Max(0, purple - gem);
			player["OrangeGem"] = (int)player["OrangeGem"] - Math.Max(0, gem - purple);
			return true;
		}

		public bool Spend(JObject player, string type, int amount)
		{
			return Spend(player, new[] { (type, amount) });
		}

		/// <summary>
		/// Adds coin to Coin and gem to PurpleGem.
		/// </summary>
		public void Credit(JObject player, int coin, int gem)
		{
			player["Coin"] = (int)player["Coin"] + coin;
			player["PurpleGem"] = (int)player["PurpleGem"] + gem;
		}

		/// <summary>
		/// Lowers an item's Quantity and drops the item when none is left.
		/// </summary>
		public void Reduce(JObject item, int quantity)
		{
			item["Quantity"] = Math.Max(0, (int)item["Quantity"] - quantity);
			item["Difference"] = -quantity;
			if ((int)item["Quantity"] == 0)
			{
				Items.Remove((string)item["HaveId"]);
			}
		}
	}
}
