// Stand-in for the game's API server: answers every path SyncManager calls, on both gateway hosts, from memory on a loopback port.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EllaLor.Server
{
	/// <summary>
	/// HTTP server on 127.0.0.1. A request comes as POST /&lt;stage&gt;/&lt;path&gt;; the stage segment
	/// ("prod", "dev") is skipped and the rest picks the route. Every answer is 200 with
	/// {code, message, record}, record being JSON text. Prices come from the game data or the
	/// request; no signature is checked.
	/// </summary>
	public class GameServer : IDisposable
	{
		private class Call
		{
			public Dictionary<string, string> Args = new Dictionary<string, string>();
			public JObject Body;
			public NameValueCollection Headers;
			public JObject Player;
		}

		private record Answer(string Code, JToken Record = null, string Message = "");

		private readonly GameState state = new GameState();
		private readonly GameData data;
		private readonly HttpListener listener = new HttpListener();
		private readonly List<(string[] pattern, Func<Call, Answer> handler)> routes;
		private Thread thread;

		public string BaseAddress { get; private set; }

		/// <summary>
		/// When set (the host takes it from ELLALOR_REQUIRED_CLIENT_VERSION), identity answers
		/// NEEDCLIENTUPDATE (message = this version) to any other ApplicationVersion.
		/// </summary>
		public string RequiredClientVersion { get; set; }

		/// <summary>
		/// Starts the server with the game data at gameDataSqlPath (null: none) on port (0: a free one).
		/// </summary>
		public static GameServer Start(string gameDataSqlPath, int port = 0)
		{
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			GameServer server = new GameServer(gameDataSqlPath);
			server.BaseAddress = "http://127.0.0.1:" + port;
			server.listener.Prefixes.Add(server.BaseAddress + "/");
			server.listener.Start();
			server.thread = new Thread(server.Loop) { IsBackground = true, Name = "GameServer" };
			server.thread.Start();
			return server;
		}

		private GameServer(string gameDataSqlPath)
		{
			data = new GameData(gameDataSqlPath);
			routes = new List<(string, Func<Call, Answer>)>
			{
				("identity", Identity),
				("player", PutPlayer),
				("player/{pid}", c => c.Player == null ? new Answer("NOPLAYER") : new Answer("GETPLAYERSUCCESS", PlayerRecord(c.Player, "UnitList", "ItemList"))),
				("player/{pid}/unit", c => c.Player == null ? new Answer("GETUNITLISTFAIL") : new Answer("GETUNITLISTSUCCESS", state.Owned(state.Units, Pid(c)))),
				("player/{pid}/item", c => c.Player == null ? new Answer("GETUNITLISTFAIL") : new Answer("GETITEMLISTSUCCESS", state.Owned(state.Items, Pid(c)))),
				("player/{pid}/hire", Hire),
				("reward/progress", StageReward),
				("reward/rest", RestReward),
				("player/{pid}/unit/{u}/item/{h}/equip", c => Equip(c, true)),
				("player/{pid}/unit/{u}/item/{h}/unequip", c => Equip(c, false)),
				("player/{pid}/formation/{slot}/set", c => Formation(c, "set")),
				("player/{pid}/formation/{slot}/reset", c => Formation(c, "reset")),
				("player/{pid}/formation/{slot}/buy", c => Formation(c, "buy")),
				("player/{pid}/craft/{itemId}", Craft),
				("player/{pid}/item/{h}/salvage", c => UseUp(c, "salvage")),
				("player/{pid}/item/{h}/unit/{u}/use", c => UseUp(c, "use")),
				("player/{pid}/item/{h}/sell/{qty}", c => UseUp(c, "sell")),
				("player/{pid}/item/{h}/upgrade", UpgradeItem),
				("player/{pid}/unit/{u}/upgrade", c => UpgradeUnit(c, false)),
				("player/{pid}/unit/{u}/rebirth", c => UpgradeUnit(c, true)),
				("doonaitem", c => new Answer("PUTDOONAITEMSUCCESS")),
				("transaction", Transaction),
				("shop/gem", c => BuyCash(c, "gem")),
				("shop/package", c => BuyCash(c, "package")),
				("shop/coin", BuyCoin),
				("shop/material", BuyMaterial),
				("shop/buff", c => BuyBuff(c, S(c.Body, "ShopItemId"), c.Body.Value<bool>("WithAd"), "BUYBUFFSUCCESS")),
				("shop/buff/free", c => BuyBuff(c, "buff_autospell", true, "GETFREEBUFFSUCCESS")),
				("player/{pid}/chest", c => c.Player == null ? new Answer("FAIL") : new Answer("GETCHESTLISTSUCCESS", new JObject { ["RewardChest"] = ChestsOf(c, "reward"), ["GiftChest"] = ChestsOf(c, "gift") })),
				("player/{pid}/chest/add", AddRewardChest),
				("player/{pid}/chest/{h}/openreward", OpenRewardChest),
				("player/{pid}/chest/{h}/opengift", OpenGiftChest),
				("player/{pid}/chest/{h}/deletegift", DeleteGiftChest),
				("leaderboard/arena/{grade}", Leaderboard),
				("arena/player/{pid}", c => c.Player == null ? new Answer("GETPLAYERFAIL") : new Answer("GETARENAPLAYERSUCCESS", PlayerRecord(c.Player, "Unit", "Item"))),
			}.Select(r => (r.Item1.Split('/'), r.Item2)).ToList();
		}

		/// <summary>
		/// Test hook: the live player record (null if unknown); change it only between requests.
		/// </summary>
		public JObject Player(string playerId)
		{
			lock (state)
			{
				return state.Players.GetValueOrDefault(playerId ?? "");
			}
		}

		/// <summary>
		/// Test hook: the live unit record (null if unknown); change it only between requests.
		/// </summary>
		public JObject Unit(string unitId)
		{
			lock (state)
			{
				return state.Units.GetValueOrDefault(unitId ?? "");
			}
		}

		/// <summary>
		/// Test hook: gives the player a waiting gift chest holding quantity of itemId (none when
		/// itemId is null) and coin and gem; returns its HaveId.
		/// </summary>
		public string AddGiftChest(string playerId, string itemId, int quantity, int coin, int gem)
		{
			lock (state)
			{
				return NewGiftChest(playerId, "gift", itemId == null ? new (string, int)[0] : new[] { (itemId, quantity) }, coin, gem);
			}
		}

		public void Stop()
		{
			if (listener.IsListening)
			{
				listener.Stop();
				listener.Close();
				thread.Join(2000);
			}
			data.Dispose();
		}

		public void Dispose()
		{
			Stop();
		}

		private void Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				Handle(context);
			}
		}

		private void Handle(HttpListenerContext context)
		{
			int status = 200;
			string text;
			try
			{
				string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				// Dates stay text, as the client sent them.
				JToken json = string.IsNullOrWhiteSpace(body) ? null : JsonConvert.DeserializeObject<JToken>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
				string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/').Skip(1).Select(Uri.UnescapeDataString).ToArray();
				Call call = new Call { Body = json as JObject ?? new JObject(), Headers = context.Request.Headers };
				Func<Call, Answer> handler = Match(path, call.Args);
				if (handler == null)
				{
					status = 404;
					text = "no route /" + string.Join("/", path);
				}
				else
				{
					Answer answer;
					lock (state)
					{
						call.Player = state.Players.GetValueOrDefault(Pid(call) ?? "");
						answer = handler(call);
					}
					text = new JObject { ["code"] = answer.Code, ["message"] = answer.Message, ["record"] = answer.Record?.ToString(Formatting.None) }.ToString(Formatting.None);
				}
			}
			catch (Exception e)
			{
				status = 500;
				text = e.ToString();
			}
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		private Func<Call, Answer> Match(string[] path, Dictionary<string, string> args)
		{
			foreach ((string[] pattern, Func<Call, Answer> handler) in routes)
			{
				if (pattern.Length == path.Length && pattern.Select((p, i) => p.StartsWith("{") || p == path[i]).All(ok => ok))
				{
					for (int i = 0; i < pattern.Length; i++)
					{
						if (pattern[i].StartsWith("{"))
						{
							args[pattern[i].Trim('{', '}')] = path[i];
						}
					}
					return handler;
				}
			}
			return null;
		}

		// ---- helpers ----

		private static string S(JToken token, string key)
		{
			JToken value = token?[key];
			return value == null || value.Type == JTokenType.Null ? null : (string)value;
		}

		private static int I(JToken token, string key)
		{
			JToken value = token?[key];
			return value == null || value.Type == JTokenType.Null ? 0 : (int)value;
		}

		private static IEnumerable<JObject> Each(JToken array)
		{
			return array is JArray a ? a.OfType<JObject>() : Enumerable.Empty<JObject>();
		}

		/// <summary>
		/// The player named in the path, else in the body.
		/// </summary>
		private static string Pid(Call c)
		{
			return c.Args.GetValueOrDefault("pid") ?? S(c.Body, "PlayerId");
		}

		/// <summary>
		/// Names come as Base64 of their UTF-8 bytes (the protocol's encoding) and are kept decoded.
		/// </summary>
		private static string Decoded(string base64)
		{
			return base64 == null ? null : Encoding.UTF8.GetString(Convert.FromBase64String(base64));
		}

		private JObject ItemRow(string itemId)
		{
			return data.Row("select * from item where itemId = @p0", itemId);
		}

		private JObject ShopRow(string shopItemId, string shopItemType)
		{
			return data.Row("select * from shopitem where shopItemId = @p0 and shopItemType = @p1", shopItemId, shopItemType);
		}

		private JObject PlayerRecord(JObject player, string unitKey, string itemKey)
		{
			string pid = (string)player["PlayerId"];
			return new JObject { ["Player"] = player, [unitKey] = state.Owned(state.Units, pid), [itemKey] = state.Owned(state.Items, pid) };
		}

		private JArray ChestsOf(Call c, string chestType)
		{
			return state.Owned(state.Chests, Pid(c), o => (string)o["ChestType"] == chestType);
		}

		private static JObject Log(string logType, int value, string target)
		{
			return new JObject { ["LogType"] = logType, ["Value"] = value, ["Target"] = target };
		}

		/// <summary>
		/// True while the player's buff of this id runs.
		/// </summary>
		private static bool Buffed(JObject player, string buffId)
		{
			return Each(player["Buff"]).Any(b => S(b, "BuffId") == buffId && DateTime.Parse(S(b, "ExpireDateTime")).ToUniversalTime() > DateTime.UtcNow);
		}

		private static JObject Meta(int level, int exp, int rebirth)
		{
			return new JObject { ["Level"] = level, ["Exp"] = exp, ["Rebirth"] = rebirth };
		}

		/// <summary>
		/// A new item of the game data row for the player, worn by unitId in slotIndex, or
		/// unowned (UnitId null, slot -1).
		/// </summary>
		private JObject NewItem(JObject player, JObject row, string unitId, int slotIndex)
		{
			JObject item = new JObject
			{
				["PlayerId"] = player["PlayerId"], ["HaveId"] = state.NewId("h"), ["UnitId"] = unitId, ["ItemId"] = row["itemId"],
				["ItemType"] = row["itemType"], ["Level"] = 1, ["Quantity"] = 1, ["Difference"] = 1, ["SlotIndex"] = slotIndex,
				["Option"] = new JArray(), ["CreationDateTime"] = GameState.Now(),
			};
			state.Items[(string)item["HaveId"]] = item;
			return item;
		}

		/// <summary>
		/// Adds quantity of an item: onto the player's stack if the item stacks, else one new item.
		/// Null if the game data has no such item.
		/// </summary>
		private JObject Give(JObject player, string itemId, int quantity)
		{
			JObject row = ItemRow(itemId);
			if (row == null)
			{
				return null;
			}
			if (I(row, "isStackable") != 1)
			{
				return NewItem(player, row, null, -1);
			}
			JObject item = Stack(player, itemId);
			if (item == null)
			{
				item = NewItem(player, row, null, -1);
				item["Quantity"] = 0;
			}
			item["Quantity"] = (int)item["Quantity"] + quantity;
			item["Difference"] = quantity;
			return item;
		}

		/// <summary>
		/// The player's item of this id (the stack, for a stacking item), or null.
		/// </summary>
		private JObject Stack(JObject player, string itemId)
		{
			return state.Items.Values.FirstOrDefault(o => (string)o["PlayerId"] == (string)player["PlayerId"] && (string)o["ItemId"] == itemId);
		}

		/// <summary>
		/// Adds player exp and raises Level to the highest player_upgrade level whose exp it has
		/// reached; true when the level rose.
		/// </summary>
		private bool AddPlayerExp(JObject player, int exp)
		{
			int level = (int)player["Level"];
			player["Exp"] = (int)player["Exp"] + exp;
			JObject row = data.Row("select max(level) as level from player_upgrade where exp <= @p0", (int)player["Exp"]);
			player["Level"] = Math.Max(level, I(row, "level"));
			return (int)player["Level"] > level;
		}

		/// <summary>
		/// Applies the Currency and Exp a reward request names, coin times coinTimes and exp times
		/// expTimes; returns the changed units and fills log.
		/// </summary>
		private JArray Reward(Call c, JArray log, out bool isLevelUp, int coinTimes = 1, int expTimes = 1)
		{
			JObject player = c.Player;
			int coin = I(c.Body["Currency"], "Coin") * coinTimes;
			int gem = I(c.Body["Currency"], "Gem");
			int exp = I(c.Body["Exp"], "Player") * expTimes;
			state.Credit(player, coin, gem);
			isLevelUp = AddPlayerExp(player, exp);
			log.Add(Log("CURRENCY_COIN", coin, null));
			log.Add(Log("CURRENCY_GEM", gem, null));
			log.Add(Log("EXP_PLAYER", exp, null));
			Dictionary<string, int> gained = new Dictionary<string, int>();
			foreach (JObject set in Each(c.Body["Exp"]?["Units"]))
			{
				JObject unit = state.Get(state.Units, S(set, "UnitId"), Pid(c));
				if (unit != null)
				{
					unit["UnitMeta"]["Exp"] = (int)unit["UnitMeta"]["Exp"] + I(set, "Quantity") * expTimes;
					gained[(string)unit["UnitId"]] = gained.GetValueOrDefault((string)unit["UnitId"]) + I(set, "Quantity") * expTimes;
				}
			}
			foreach (KeyValuePair<string, int> g in gained)
			{
				log.Add(Log("EXP_UNIT", g.Value, g.Key));
			}
			return new JArray(gained.Keys.Select(id => state.Units[id]));
		}

		/// <summary>
		/// The shop record; each bought shop item counts once more in the player's BuyCounter.
		/// </summary>
		private JObject ShopReply(JObject player, JArray items, JArray units, int addCoin, int addGem, string shopItemId, params string[] bought)
		{
			foreach (string id in bought)
			{
				player["BuyCounter"][id] = I(player["BuyCounter"], id) + 1;
			}
			return new JObject { ["Player"] = player, ["Items"] = items, ["Units"] = units, ["AddCoin"] = addCoin, ["AddGem"] = addGem, ["ShopItemId"] = shopItemId };
		}

		private string NewChest(string playerId, string chestType, int slotIndex, string expire, JObject payload)
		{
			string haveId = state.NewId("c");
			state.Chests[haveId] = new JObject
			{
				["PlayerId"] = playerId, ["HaveId"] = haveId, ["ChestType"] = chestType, ["ChestGrade"] = "normal", ["ChestStatus"] = "waiting",
				["SlotIndex"] = slotIndex, ["CreationDateTime"] = GameState.Now(), ["ExpireDateTime"] = expire, ["OpenDateTime"] = GameState.Now(), ["Payload"] = payload,
			};
			return haveId;
		}

		/// <summary>
		/// The gift chest for the first clear of a milestone stage: what the stage's enemies carry
		/// (unit_reward of its unit set, summed by item), coin and gem as currency.
		/// </summary>
		private string ClearGift(string playerId, JObject stage)
		{
			List<JObject> carried = data.Rows("select r.itemId, sum(r.quantity) as quantity from unitset_unit u join unit_reward r on r.unitId = u.unitId where u.unitSetId = @p0 group by r.itemId", I(stage, "unitSetId"));
			int Currency(string id) => carried.Where(r => S(r, "itemId") == id).Sum(r => I(r, "quantity"));
			IEnumerable<(string, int)> items = carried.Where(r => S(r, "itemId") != "coin" && S(r, "itemId") != "gem").Select(r => (S(r, "itemId"), I(r, "quantity")));
			return NewGiftChest(playerId, S(stage, "stageName"), items, Currency("coin"), Currency("gem"));
		}

		/// <summary>
		/// A waiting gift chest titled title, holding the items and coin and gem; returns its HaveId.
		/// </summary>
		private string NewGiftChest(string playerId, string title, IEnumerable<(string itemId, int quantity)> items, int coin, int gem)
		{
			JArray content = new JArray(items.Select(i => new JObject { ["ItemId"] = i.itemId, ["ItemType"] = (string)ItemRow(i.itemId)?["itemType"], ["Quantity"] = i.quantity }));
			JObject text = new JObject { ["English"] = title, ["Korean"] = "", ["Japanese"] = "", ["Chinese"] = "" };
			JObject payload = new JObject
			{
				["ChestId"] = "gift", ["ChestType"] = "gift", ["Icon"] = "chest_normal", ["IsActivated"] = true, ["Quantity"] = 1,
				["StartDateTime"] = GameState.Now(), ["EndDateTime"] = GameState.Now(7 * 86400), ["Title"] = text, ["Description"] = text.DeepClone(),
				["Content"] = new JObject { ["Currency"] = new JObject { ["coin"] = coin, ["gem"] = gem }, ["Item"] = content },
			};
			return NewChest(playerId, "gift", -1, GameState.Now(7 * 86400), payload);
		}

		private JObject TakeChest(Call c, string chestType, string status)
		{
			JObject chest = state.Get(state.Chests, c.Args["h"], Pid(c));
			if (chest == null || (string)chest["ChestType"] != chestType)
			{
				return null;
			}
			state.Chests.Remove(c.Args["h"]);
			chest["ChestStatus"] = status;
			chest["OpenDateTime"] = GameState.Now();
			return chest;
		}

		// ---- routes ----

		private Answer Identity(Call c)
		{
			if (RequiredClientVersion != null && S(c.Body, "ApplicationVersion") != RequiredClientVersion)
			{
				return new Answer("NEEDCLIENTUPDATE", null, RequiredClientVersion);
			}
			string identityId = S(c.Body, "IdentityId") ?? "";
			bool known = state.Identities.TryGetValue(identityId, out JObject identity);
			if (!known)
			{
				identity = new JObject { ["IdentityId"] = identityId, ["PlayerId"] = "", ["CreationDateTime"] = GameState.Now() };
				state.Identities[identityId] = identity;
			}
			identity["LoginDateTime"] = GameState.Now();
			return new Answer(known ? "GETIDENTITYSUCCESS" : "PUTIDENTITYSUCCESS", identity);
		}

		/// <summary>
		/// Creates the caller's player (identity from the body's Player.IdentityId, else the
		/// identityId header) on the first campaign's first stage, with 8 deck slots (4 locked).
		/// </summary>
		private Answer PutPlayer(Call c)
		{
			JObject request = c.Body["Player"] as JObject ?? new JObject();
			string identityId = string.IsNullOrEmpty(S(request, "IdentityId")) ? c.Headers["identityId"] ?? "" : S(request, "IdentityId");
			if (state.Identities.TryGetValue(identityId, out JObject identity) && !string.IsNullOrEmpty(S(identity, "PlayerId")))
			{
				return new Answer("PUTPLAYERFAIL", null, "this identity has a player");
			}
			identity ??= state.Identities[identityId] = new JObject { ["IdentityId"] = identityId, ["CreationDateTime"] = GameState.Now() };
			string campaignId = S(data.Row("select campaignId from campaign order by odr, campaignId"), "campaignId");
			int firstStage = I(data.Row("select min(stageId) as stageId from stage where campaignId = @p0 and stageType = 'campaign'", campaignId), "stageId");
			string pid = state.NewId("p");
			JObject player = new JObject
			{
				["IdentityId"] = identityId, ["PlayerId"] = pid, ["FacebookId"] = request["FacebookId"], ["GoogleId"] = request["GoogleId"],
				["Exp"] = 0, ["Level"] = 1, ["Coin"] = 1000, ["PurpleGem"] = 100, ["OrangeGem"] = 0,
				["Name"] = Decoded(S(request, "Name")), ["Locale"] = request["Locale"], ["LastPlayCampaign"] = campaignId, ["ArenaGrade"] = "arena_a", ["ArenaPoint"] = "0",
				["StageClearRecord"] = new JArray(),
				["ChestProgress"] = new JArray(new JObject { ["ChestType"] = "reward", ["Point"] = 0, ["Count"] = 0 }),
				["CampaignProgress"] = new JArray(new JObject { ["CampaignId"] = campaignId, ["LastPlayStageId"] = Math.Max(1, firstStage), ["MaxPlayStageId"] = Math.Max(1, firstStage) }),
				["Formation"] = new JArray(Enumerable.Range(0, 8).Select(i => new JObject { ["SlotIndex"] = i, ["UnitId"] = "", ["IsLocked"] = i >= 4 })),
				["FormationRating"] = 0, ["Buff"] = new JArray(), ["BuyCounter"] = new JObject(),
				["CreationDateTime"] = GameState.Now(), ["LoginDateTime"] = GameState.Now(),
			};
			state.Players[pid] = player;
			identity["PlayerId"] = pid;
			return new Answer("PUTPLAYERSUCCESS", PlayerRecord(player, "UnitList", "ItemList"));
		}

		/// <summary>
		/// Adds the request's unit (and its start item, worn in the given slot) for the price the
		/// hire panel shows for its grade (src/HirePanel.cs:458-460): trainee 100 coin, normal 10
		/// gem, master 100 gem. A giant wears nothing (src/HirePanel.cs:276-281), so it gets no
		/// item and the answer's Item is null.
		/// </summary>
		private Answer Hire(Call c)
		{
			if (c.Player == null)
			{
				return new Answer("GETPLAYERFAIL");
			}
			string startItemId = S(c.Body["Unit"], "UnitType") == "giant" ? null : S(c.Body, "StartItemId");
			JObject row = string.IsNullOrEmpty(startItemId) ? null : ItemRow(startItemId);
			if (!string.IsNullOrEmpty(startItemId) && row == null)
			{
				return new Answer("PUTUNITFAIL", null, "unknown start item " + startItemId);
			}
			string grade = S(c.Body["Unit"], "UnitGrade");
			if (!state.Spend(c.Player, grade == "trainee" ? "coin" : "gem", grade == "trainee" ? 100 : grade == "normal" ? 10 : 100))
			{
				return new Answer("NOTENOUGHTCURRENCY");
			}
			JObject unit = (JObject)(c.Body["Unit"] as JObject ?? new JObject()).DeepClone();
			unit["UnitId"] = state.NewId("u");
			unit["PlayerId"] = Pid(c);
			unit["CreationDateTime"] = GameState.Now();
			unit["Name"] = Decoded(S(unit, "Name"));
			if (!(unit["UnitMeta"] is JObject))
			{
				unit["UnitMeta"] = Meta(1, 0, 0);
			}
			state.Units[(string)unit["UnitId"]] = unit;
			JObject item = row == null ? null : NewItem(c.Player, row, (string)unit["UnitId"], I(c.Body, "StartItemSlotIndex"));
			return new Answer("PUTUNITSUCCESS", new JObject { ["Player"] = c.Player, ["Unit"] = unit, ["Item"] = (JToken)item ?? JValue.CreateNull() });
		}

		/// <summary>
		/// A running buff_expboost doubles the exp, buff_coinboost the coin. The player exp given
		/// is also added as reward points, up to 100. The first clear of a milestone stage brings a
		/// gift chest of what the stage's enemies carry (unit_reward).
		/// </summary>
		private Answer StageReward(Call c)
		{
			if (c.Player == null)
			{
				return new Answer("GETPLAYERFAIL");
			}
			string campaignId = S(c.Body, "CampaignId");
			JObject progress = Each(c.Player["CampaignProgress"]).FirstOrDefault(o => S(o, "CampaignId") == campaignId);
			if (progress == null)
			{
				return new Answer("PLAYERDONOTHAVECAMPAIGN");
			}
			if (Each(c.Body["Items"]).Any(set => ItemRow(S(set, "ItemId")) == null))
			{
				return new Answer("GETMATERIALLISTFAIL");
			}
			JArray log = new JArray();
			bool expBoost = Buffed(c.Player, "buff_expboost"), coinBoost = Buffed(c.Player, "buff_coinboost");
			JArray units = Reward(c, log, out bool isLevelUp, coinBoost ? 2 : 1, expBoost ? 2 : 1);
			int points = I(c.Body["Exp"], "Player") * (expBoost ? 2 : 1);
			JObject chestProgress = Each(c.Player["ChestProgress"]).First(p => S(p, "ChestType") == "reward");
			chestProgress["Point"] = Math.Min(100, I(chestProgress, "Point") + points);
			log.Add(Log("POINT_REWARD", points, null));
			Dictionary<string, JObject> items = new Dictionary<string, JObject>();
			Dictionary<string, int> gained = new Dictionary<string, int>();
			foreach (JObject set in Each(c.Body["Items"]))
			{
				items[S(set, "ItemId")] = Give(c.Player, S(set, "ItemId"), I(set, "Quantity"));
				gained[S(set, "ItemId")] = gained.GetValueOrDefault(S(set, "ItemId")) + I(set, "Quantity");
			}
			foreach (KeyValuePair<string, int> g in gained)
			{
				log.Add(Log("ITEM_MATERIAL", g.Value, g.Key));
			}
			int stageId = I(c.Body, "StageId");
			JArray gifts = new JArray();
			c.Player["LastPlayCampaign"] = campaignId;
			progress["LastPlayStageId"] = stageId;
			if (S(c.Body, "Result") == "clear")
			{
				progress["MaxPlayStageId"] = Math.Max(stageId, I(progress, "MaxPlayStageId"));
				JObject record = Each(c.Player["StageClearRecord"]).FirstOrDefault(o => S(o, "CampaignId") == campaignId);
				if (record == null)
				{
					((JArray)c.Player["StageClearRecord"]).Add(record = new JObject { ["CampaignId"] = campaignId, ["ClearedStage"] = new JArray() });
				}
				JObject stage = data.Row("select * from stage where campaignId = @p0 and stageId = @p1 and stageType = 'campaign'", campaignId, stageId);
				if (!record["ClearedStage"].Values<int>().Contains(stageId))
				{
					((JArray)record["ClearedStage"]).Add(stageId);
					if (I(stage, "isMilestone") == 1)
					{
						gifts.Add(state.Chests[ClearGift(Pid(c), stage)]);
					}
				}
			}
			if (state.Transactions.TryGetValue(S(c.Body, "TransactionId") ?? "", out JObject transaction))
			{
				transaction["Result"] = S(c.Body, "Result");
			}
			return new Answer("PROGRESSREWARDSUCCESS", new JObject
			{
				["Player"] = c.Player, ["Items"] = new JArray(items.Values), ["Units"] = units, ["Log"] = log,
				["IsExpBoost"] = expBoost, ["IsCoinBoost"] = coinBoost, ["IsLevelUp"] = isLevelUp, ["IsClearGift"] = gifts.Count > 0, ["Chest"] = gifts,
			});
		}

		private Answer RestReward(Call c)
		{
			if (c.Player == null)
			{
				return new Answer("GETPLAYERFAIL");
			}
			JArray log = new JArray();
			JArray units = Reward(c, log, out bool isLevelUp);
			return new Answer("RESTREWARDSUCCESS", new JObject { ["Player"] = c.Player, ["Units"] = units, ["Log"] = log, ["IsLevelUp"] = isLevelUp });
		}

		/// <summary>
		/// Puts the item on the unit in the slot its kind uses (weapon 0, tool 1, bodyarmor 2,
		/// shield 3, helm 4, amulet 5, ring 6), taking off what the client takes off, or takes it off.
		/// </summary>
		private Answer Equip(Call c, bool equip)
		{
			JObject item = state.Get(state.Items, c.Args["h"], Pid(c));
			if (c.Player == null || item == null || state.Get(state.Units, c.Args["u"], Pid(c)) == null)
			{
				return new Answer("GETPLAYERITEMFAIL");
			}
			int slot = -1;
			if (equip)
			{
				JObject row = ItemRow((string)item["ItemId"]);
				int armor = Array.IndexOf(new[] { "bodyarmor", "shield", "helm", "amulet", "ring" }, S(row, "subType"));
				slot = S(row, "mainType") == "weapon" ? 0 : S(row, "mainType") == "tool" ? 1 : armor >= 0 ? armor + 2 : -1;
				// A weapon and a tool share the hands: wearing one takes the other off.
				foreach (JObject worn in state.Items.Values.Where(o => S(o, "UnitId") == c.Args["u"] && (I(o, "SlotIndex") == slot || (slot >= 0 && slot < 2 && I(o, "SlotIndex") >= 0 && I(o, "SlotIndex") < 2))))
				{
					worn["UnitId"] = null;
					worn["SlotIndex"] = -1;
				}
			}
			item["UnitId"] = equip ? c.Args["u"] : null;
			item["SlotIndex"] = slot;
			return new Answer(equip ? "EQUIPITEMSUCCESS" : "UNEQUIPITEMSUCCESS", item);
		}

		/// <summary>
		/// set/reset puts a unit in or takes it out of a deck slot; buy unlocks the slot for the gems
		/// the slot shows (src/LobbyDockSlotListItem.cs:108-126: slots 4-7 cost 5, 25, 75, 125).
		/// </summary>
		private Answer Formation(Call c, string action)
		{
			if (c.Player == null)
			{
				return new Answer("GETPLAYERFAIL");
			}
			JArray slots = (JArray)c.Player["Formation"];
			JObject slot = Each(slots).FirstOrDefault(o => I(o, "SlotIndex").ToString() == c.Args["slot"]);
			if (slot == null)
			{
				return new Answer("UPDATEPLAYERFAIL", null, "no slot " + c.Args["slot"]);
			}
			if (action == "buy")
			{
				int index = I(slot, "SlotIndex");
				if (!state.Spend(c.Player, "gem", index == 4 ? 5 : index == 5 ? 25 : index == 6 ? 75 : index == 7 ? 125 : 0))
				{
					return new Answer("NOTENOUGHTCURRENCY");
				}
				slot["IsLocked"] = false;
				return new Answer("BUYFORMATIONSUCCESS", new JObject { ["Player"] = c.Player, ["SlotIndex"] = slot["SlotIndex"] });
			}
			string unitId = action == "set" ? S(c.Body, "UnitId") ?? "" : "";
			foreach (JObject other in Each(slots).Where(o => unitId != "" && S(o, "UnitId") == unitId))
			{
				other["UnitId"] = "";
			}
			slot["UnitId"] = unitId;
			return new Answer(action == "set" ? "SETFORMATIONSUCCESS" : "RESETFORMATIONSUCCESS", c.Player);
		}

		/// <summary>
		/// Crafting spends the item's material set (coin and gem entries as currency).
		/// </summary>
		private Answer Craft(Call c)
		{
			if (c.Player == null)
			{
				return new Answer("GETPLAYERFAIL");
			}
			JObject row = ItemRow(c.Args["itemId"]);
			if (row == null)
			{
				return new Answer("GETDOONAITEMFAIL");
			}
			if (I(row, "isCraftable") != 1)
			{
				return new Answer("NONCRAFTABLEITEM");
			}
			List<(string id, int quantity)> needs = data.Rows("select materialId, quantity from materialset_material where materialSetId = @p0", S(row, "materialSetId"))
				.Select(m => (S(m, "materialId"), I(m, "quantity"))).ToList();
			List<(string, int)> materials = needs.Where(n => n.id != "coin" && n.id != "gem").ToList();
			if (materials.Any(n => I(Stack(c.Player, n.Item1), "Quantity") < n.Item2))
			{
				return new Answer("NOTENOUGHMATERIAL");
			}
			if (!state.Spend(c.Player, needs.Where(n => n.id == "coin" || n.id == "gem")))
			{
				return new Answer("NOTENOUGHTCURRENCY");
			}
			foreach ((string id, int quantity) in materials)
			{
				state.Reduce(Stack(c.Player, id), quantity);
			}
			return new Answer("CRAFTITEMSUCCESS", new JObject { ["Player"] = c.Player, ["Item"] = Give(c.Player, c.Args["itemId"], 1) });
		}

		/// <summary>
		/// salvage drops Quantity and gives back half (rounded up) of each material of the item's
		/// material set, coin and gem aside; use gives the unit the consumable's mainProp
		/// as exp, sell pays the item's currencyValue per piece in its currencyType.
		/// </summary>
		private Answer UseUp(Call c, string action)
		{
			JObject item = state.Get(state.Items, c.Args["h"], Pid(c));
			if (c.Player == null || item == null)
			{
				return new Answer(c.Player == null ? "GETPLAYERFAIL" : "GETPLAYERITEMFAIL");
			}
			JObject row = ItemRow((string)item["ItemId"]);
			if (row == null)
			{
				return new Answer("GETDOONAITEMFAIL");
			}
			if (action == "salvage")
			{
				int salvaged = Math.Max(1, I(c.Body, "Quantity"));
				JArray materials = new JArray();
				foreach (JObject m in data.Rows("select materialId, quantity from materialset_material where materialSetId = @p0 and materialId not in ('coin', 'gem')", S(row, "materialSetId")))
				{
					int back = (I(m, "quantity") * salvaged + 1) / 2;
					materials.Add(new JObject { ["HaveId"] = Give(c.Player, S(m, "materialId"), back)["HaveId"], ["MaterialId"] = m["materialId"], ["Quantity"] = back });
				}
				state.Reduce(item, salvaged);
				return new Answer("SALVAGEITEMSUCCESS", new JObject { ["Item"] = item, ["Material"] = materials });
			}
			if (action == "use")
			{
				JObject unit = state.Get(state.Units, c.Args["u"], Pid(c));
				if (unit == null || S(row, "itemType") != "consumable")
				{
					return new Answer(unit == null ? "GETPLAYERITEMFAIL" : "SALVAGEIMPOSSIBLE");
				}
				unit["UnitMeta"]["Exp"] = (int)unit["UnitMeta"]["Exp"] + I(row, "mainProp");
				state.Reduce(item, 1);
				JArray log = new JArray(Log("EXP_UNIT", I(row, "mainProp"), (string)unit["UnitId"]));
				return new Answer("USEITEMSUCCESS", new JObject { ["Player"] = c.Player, ["Unit"] = unit, ["Item"] = item, ["Log"] = log, ["IsLevelUp"] = false });
			}
			int quantity = int.TryParse(c.Args["qty"], out int q) ? q : I(c.Body, "Quantity");
			if (quantity <= 0 || quantity > I(item, "Quantity"))
			{
				return new Answer("NOTPOSSIBLEQUANTITY");
			}
			string currency = S(row, "currencyType");
			if (currency != "coin" && currency != "gem")
			{
				return new Answer("SELLIMPOSSIBLE");
			}
			int price = I(row, "currencyValue") * quantity;
			state.Credit(c.Player, currency == "coin" ? price : 0, currency == "gem" ? price : 0);
			state.Reduce(item, quantity);
			return new Answer("SELLITEMSUCCESS", new JObject { ["Player"] = c.Player, ["Item"] = item });
		}

		/// <summary>
		/// Raises the item one level for the price item_upgrade gives its subtype at that level.
		/// </summary>
		private Answer UpgradeItem(Call c)
		{
			JObject item = state.Get(state.Items, c.Args["h"], Pid(c));
			if (c.Player == null || item == null)
			{
				return new Answer(c.Player == null ? "GETPLAYERFAIL" : "GETPLAYERITEMFAIL");
			}
			JObject row = ItemRow((string)item["ItemId"]);
			if (row == null)
			{
				return new Answer("GETDOONAITEMFAIL");
			}
			JObject price = data.Row("select currencyType, currencyValue from item_upgrade where subType = @p0 and level = @p1", S(row, "subType"), I(item, "Level") + 1);
			if (price == null)
			{
				return new Answer("UPGRADEIMPOSSIBLE");
			}
			if (!state.Spend(c.Player, S(price, "currencyType"), I(price, "currencyValue")))
			{
				return new Answer("NOTENOUGHTCURRENCY");
			}
			item["Level"] = I(item, "Level") + 1;
			return new Answer("UPGRADEITEMSUCCESS", new JObject { ["Player"] = c.Player, ["Item"] = item });
		}

		/// <summary>
		/// Upgrade: Level + 1 for the unit_upgrade price of that level, once the unit has its exp.
		/// Rebirth: Rebirth + 1 for the unit_rebirth price, back to level 1 with no exp, from the
		/// level the upgrade panel checks (src/UpgradeUnitPanel.cs:364, minUnitLevelToRebirth = 10).
		/// </summary>
		private Answer UpgradeUnit(Call c, bool rebirth)
		{
			JObject unit = state.Get(state.Units, c.Args["u"], Pid(c));
			if (c.Player == null || unit == null)
			{
				return new Answer(c.Player == null ? "GETPLAYERFAIL" : "GETUNITFAIL");
			}
			JObject meta = (JObject)unit["UnitMeta"];
			JObject price = rebirth
				? data.Row("select currencyType, currencyValue from unit_rebirth where level = @p0", I(meta, "Rebirth") + 1)
				: data.Row("select exp, currencyType, currencyValue from unit_upgrade where unitType = @p0 and level = @p1", S(unit, "UnitType"), I(meta, "Level") + 1);
			if (price == null || (!rebirth && I(meta, "Exp") < I(price, "exp")))
			{
				return new Answer(rebirth ? "MAXREBIRTHLEVEL" : "UPGRADEIMPOSSIBLE");
			}
			if (rebirth && I(meta, "Level") < 10)
			{
				return new Answer("NOTENOUGHUNITLEVEL");
			}
			if (!state.Spend(c.Player, S(price, "currencyType"), I(price, "currencyValue")))
			{
				return new Answer("NOTENOUGHTCURRENCY");
			}
			if (rebirth)
			{
				unit["UnitMeta"] = Meta(1, 0, I(meta, "Rebirth") + 1);
			}
			else
			{
				meta["Level"] = I(meta, "Level") + 1;
			}
			return new Answer(rebirth ? "REBIRTHUNITSUCCESS" : "UPGRADEUNITSUCCESS", new JObject { ["Player"] = c.Player, ["Unit"] = unit });
		}

		private Answer Transaction(Call c)
		{
			if (c.Player == null)
			{
				return new Answer("GETTRANSACTIONFAIL");
			}
			JObject transaction = new JObject
			{
				["PlayerId"] = Pid(c), ["HistoryId"] = state.NewId("t"), ["API"] = c.Body["API"], ["TransactionDateTime"] = GameState.Now(),
				["Refer"] = c.Body["Refer"], ["Result"] = "READY",
			};
			state.Transactions[(string)transaction["HistoryId"]] = transaction;
			return new Answer("GETTRANSACTIONSUCCESS", transaction);
		}

		/// <summary>
		/// Gem and package buys are paid in the store: with a receipt and an unused transaction of
		/// the player's, the shop item's shopItemValue is credited as gems (a package also gives
		/// the item its itemId names).
		/// </summary>
		private Answer BuyCash(Call c, string shopItemType)
		{
			string code = shopItemType == "gem" ? "BUYGEMSUCCESS" : "BUYPACKAGESUCCESS";
			JObject transaction = state.Get(state.Transactions, S(c.Body, "TransactionId"), Pid(c));
			JObject row = ShopRow(S(c.Body, "ShopItemId"), shopItemType);
			if (c.Player == null || string.IsNullOrEmpty(S(c.Body, "Receipt")))
			{
				return new Answer(c.Player == null ? "GETPLAYERFAIL" : "VERIFYRECEIPTFAIL");
			}
			if (transaction == null || S(transaction, "Result") != "READY")
			{
				return new Answer("INVALIDIAP");
			}
			if (row == null)
			{
				return new Answer("INVALIDSHOPITEM");
			}
			transaction["Result"] = "DONE";
			state.Credit(c.Player, 0, I(row, "shopItemValue"));
			JObject item = shopItemType == "package" ? Give(c.Player, S(row, "itemId"), 1) : null;
			return new Answer(code, ShopReply(c.Player, item == null ? new JArray() : new JArray(item), new JArray(), 0, I(row, "shopItemValue"), S(c.Body, "ShopItemId"), S(c.Body, "ShopItemId")));
		}

		/// <summary>
		/// Pays the coin shop item's price and credits its shopItemValue coins.
		/// </summary>
		private Answer BuyCoin(Call c)
		{
			JObject row = ShopRow(S(c.Body, "ShopItemId"), "coin");
			if (c.Player == null || row == null)
			{
				return new Answer(c.Player == null ? "GETPLAYERFAIL" : "INVALIDSHOPITEM");
			}
			if (!state.Spend(c.Player, S(row, "currencyType"), I(row, "currencyValue")))
			{
				return new Answer("NOTENOUGHTCURRENCY");
			}
			state.Credit(c.Player, I(row, "shopItemValue"), 0);
			return new Answer("BUYCOINSUCCESS", ShopReply(c.Player, new JArray(), new JArray(), I(row, "shopItemValue"), 0, S(c.Body, "ShopItemId"), S(c.Body, "ShopItemId")));
		}

		/// <summary>
		/// Each basket line buys Quantity of the material for currencyValue × Quantity × 2, the
		/// price the client shows and says the server also computes (src/ShopPanel.cs:786-793,875-877).
		/// </summary>
		private Answer BuyMaterial(Call c)
		{
			if (c.Player == null)
			{
				return new Answer("GETPLAYERFAIL");
			}
			List<(JObject row, int quantity)> lines = Each(c.Body["Basket"]).Select(l => (ShopRow(S(l, "ShopItemId"), "material"), I(l, "Quantity"))).ToList();
			if (lines.Count == 0 || lines.Any(l => l.row == null || l.quantity <= 0))
			{
				return new Answer("INVALIDSHOPITEM");
			}
			if (lines.Any(l => ItemRow(S(l.row, "itemId")) == null))
			{
				return new Answer("GETMATERIALLISTFAIL");
			}
			if (!state.Spend(c.Player, lines.Select(l => (S(l.row, "currencyType"), I(l.row, "currencyValue") * l.quantity * 2))))
			{
				return new Answer("NOTENOUGHTCURRENCY");
			}
			JArray items = new JArray(lines.Select(l => Give(c.Player, S(l.row, "itemId"), l.quantity)).Distinct());
			return new Answer("BUYMATERIALSUCCESS", ShopReply(c.Player, items, new JArray(), 0, 0, S(c.Body, "ShopItemId"), lines.Select(l => S(l.row, "shopItemId")).ToArray()));
		}

		/// <summary>
		/// Adds the buff shopItemValue seconds (shopItemValue2 when watched for an ad, or free)
		/// past now or its current expiry; a bought one costs the shop item's price.
		/// </summary>
		private Answer BuyBuff(Call c, string shopItemId, bool free, string code)
		{
			JObject row = ShopRow(shopItemId, "buff");
			if (c.Player == null || row == null)
			{
				return new Answer(c.Player == null ? "GETPLAYERFAIL" : "INVALIDSHOPITEM");
			}
			if (!free && !state.Spend(c.Player, S(row, "currencyType"), I(row, "currencyValue")))
			{
				return new Answer("NOTENOUGHTCURRENCY");
			}
			JArray buffs = (JArray)c.Player["Buff"];
			JObject buff = Each(buffs).FirstOrDefault(b => S(b, "BuffId") == shopItemId);
			if (buff == null)
			{
				buffs.Add(buff = new JObject { ["BuffId"] = shopItemId, ["ExpireDateTime"] = GameState.Now() });
			}
			DateTime from = new[] { DateTime.UtcNow, DateTime.Parse(S(buff, "ExpireDateTime")).ToUniversalTime() }.Max();
			int seconds = c.Body.Value<bool>("WithAd") ? I(row, "shopItemValue2") : I(row, "shopItemValue");
			buff["ExpireDateTime"] = from.AddSeconds(seconds).ToString("o");
			if (code == "GETFREEBUFFSUCCESS")
			{
				return new Answer(code, new JObject { ["Player"] = c.Player });
			}
			return new Answer(code, ShopReply(c.Player, new JArray(), new JArray(), 0, 0, shopItemId, shopItemId));
		}

		/// <summary>
		/// A new reward chest for 30 reward points, in the first free slot of four, openable at once.
		/// </summary>
		private Answer AddRewardChest(Call c)
		{
			JArray chests = c.Player == null ? null : ChestsOf(c, "reward");
			int slot = chests == null ? -1 : Enumerable.Range(0, 4).Where(i => !chests.Any(o => I(o, "SlotIndex") == i)).DefaultIfEmpty(-1).First();
			JObject progress = Each(c.Player?["ChestProgress"]).FirstOrDefault(p => S(p, "ChestType") == "reward");
			if (slot < 0 || I(progress, "Point") < 30)
			{
				return new Answer("FAIL", null, c.Player == null ? "no player" : slot < 0 ? "no free chest slot" : "not enough reward points");
			}
			progress["Point"] = I(progress, "Point") - 30;
			string haveId = NewChest(Pid(c), "reward", slot, null, null);
			return new Answer("ADDREWARDCHESTSUCCESS", new JObject { ["Player"] = c.Player, ["Chests"] = ChestsOf(c, "reward"), ["Chest"] = state.Chests[haveId] });
		}

		/// <summary>
		/// A reward chest holds one of the game data's consumables, each in turn; the reward
		/// ChestProgress Count counts the chests opened.
		/// </summary>
		private Answer OpenRewardChest(Call c)
		{
			List<JObject> rows = data.Rows("select itemId from item where itemType = 'consumable' order by odr, itemId");
			JObject progress = Each(c.Player?["ChestProgress"]).FirstOrDefault(p => S(p, "ChestType") == "reward");
			JObject chest = progress == null || rows.Count == 0 ? null : TakeChest(c, "reward", "opened");
			if (chest == null)
			{
				return new Answer("FAIL");
			}
			JObject consumable = Give(c.Player, S(rows[I(progress, "Count") % rows.Count], "itemId"), 1);
			progress["Count"] = I(progress, "Count") + 1;
			return new Answer("OPENREWARDCHESTSUCCESS", new JObject { ["Player"] = c.Player, ["Chest"] = chest, ["Consumable"] = consumable, ["AddCoin"] = 0, ["AddGem"] = 0 });
		}

		private Answer OpenGiftChest(Call c)
		{
			if (c.Player == null)
			{
				return new Answer("GETPLAYERFAIL");
			}
			JObject found = state.Get(state.Chests, c.Args["h"], Pid(c));
			JObject content = found?["Payload"]?["Content"] as JObject;
			if (content == null || S(found, "ChestType") != "gift" || S(found, "ChestStatus") != "waiting")
			{
				return new Answer("GETPLAYERGIFTCHESTFAIL");
			}
			if (Each(content["Item"]).Any(set => ItemRow(S(set, "ItemId")) == null))
			{
				return new Answer("ADDGIFTCHESTCONTENTFAIL");
			}
			// An opened gift chest stays in the player's gift list, with a delete button (src/GiftChestListItem.cs:90-95), until deleted.
			JObject chest = found;
			chest["ChestStatus"] = "opened";
			chest["OpenDateTime"] = GameState.Now();
			int coin = I(content["Currency"], "coin");
			int gem = I(content["Currency"], "gem");
			state.Credit(c.Player, coin, gem);
			Dictionary<string, JObject> items = new Dictionary<string, JObject>();
			foreach (JObject set in Each(content["Item"]))
			{
				items[S(set, "ItemId")] = Give(c.Player, S(set, "ItemId"), I(set, "Quantity"));
			}
			return new Answer("OPENGIFTCHESTSUCCESS", new JObject { ["Player"] = c.Player, ["Chest"] = chest, ["Item"] = new JArray(items.Values), ["AddCoin"] = coin, ["AddGem"] = gem });
		}

		private Answer DeleteGiftChest(Call c)
		{
			JObject chest = c.Player == null ? null : TakeChest(c, "gift", "deleted");
			return chest == null ? new Answer("UPDATEGIFTCHESTFAIL") : new Answer("DELETEGIFTCHESTSUCCESS", new JObject { ["Chest"] = chest });
		}

		private Answer Leaderboard(Call c)
		{
			string grade = c.Args["grade"];
			JArray players = new JArray(state.Players.Values.Where(p => S(p, "ArenaGrade") == grade));
			return new Answer("GETARENALEADERBOARDSUCCESS", new JObject { ["Items"] = players, ["Count"] = players.Count, ["ScannedCount"] = state.Players.Count, ["ArenaGrade"] = grade });
		}
	}
}
