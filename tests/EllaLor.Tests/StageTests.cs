using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace EllaLor.Tests
{
	/// <summary>A campaign stage: the room, deploying, fighting and spells, pause, and the stage result.</summary>
	public class StageTests
	{
		/// <summary>Signs a new player in, puts the hired unit (u2) in the deck's first slot and enters campaign stage 1.</summary>
		static Game EnterStage(string startItem = "sword_shortsword")
		{
			Game game = new Game();
			game.NewPlayer();
			game.Run("call HirePanel.SelectStartItem " + startItem + " true", "press HirePanel.button_hire", "press MainUIManager.button_start", "wait 3",
				"press MessagePanel.button_b",
				"press LobbyUIManager.button_unitinfo", "press UnitListItem.button_use", "press LobbyDockSlotListItem#8.button", "press UnitInfoPanel.button_close",
				"press LobbyUIManager.button_campaign", "press StageListItem.button", "wait 2");
			Assert.Equal("play", Engine.ActiveScene);
			return game;
		}

		static RoomComponent Room(Game game) => game.Play.sm.currentRoomComponent;

		/// <summary>The first own green zone that a unit can stand on now.</summary>
		static MapNode FreeZone(Game game) => Room(game).greenZones.First(z => z.camp == Camp.camp_a && Room(game).roomData.GetStandStatus(z.mapNode)).mapNode;

		static UnitThinker[] Enemies(Game game) => Room(game).unitGameObjectList.Select(u => u.GetComponent<UnitThinker>()).Where(u => u.myCamp == Camp.camp_b).ToArray();

		/// <summary>Fells every enemy in the room as the given unit's kill: each drops its reward.</summary>
		static void FellEnemies(Game game, UnitThinker by)
		{
			foreach (UnitThinker enemy in Enemies(game))
			{
				enemy.unitHealth.TakeDamage(1000, 0, Direction.down, false, by);
			}
		}

		/// <summary>The tap command on a tile's top face.</summary>
		static string TapOn(MapNode tile)
		{
			Vector3 top = Object.FindObjectsOfType<BlockComponent>().First(b => b.mapNode == tile).transform.position;
			Vector3 screen = Camera.main.WorldToScreenPoint(top);
			return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", screen.x, screen.y);
		}

		/// <summary>Runs scaled game time until the condition holds.</summary>
		static bool RunUntil(System.Func<bool> condition, float gameSeconds)
		{
			Time.timeScale = 3;
			bool met = Engine.RunUntil(condition, gameSeconds / 3);
			Time.timeScale = 1;
			return met;
		}

		[Fact]
		public void StageLoadsAndUnitsDeployByAutoSpawnAndTapAndCastSpells()
		{
			using Game game = EnterStage();
			RoomComponent room = Room(game);
			Assert.Equal(room.roomData.w * room.roomData.h, room.blockGameObjectList.Count);
			Assert.Contains(room.thingGameObjectList, t => t.GetComponent<ThingComponent>().thingType == ThingType.tree);
			Assert.True(room.alphaNexusTower != null && room.bravoNexusTower != null);
			Assert.Contains(room.unitGameObjectList, u => u.GetComponent<UnitThinker>().myCamp == Camp.camp_b);
			// Auto-spawn put the deck unit on the field; wounded, its potion spell is cast and cools down, and heals 40% of
			// its 150 life at level 1 in ten ticks of 6.
			Assert.Contains("u2", game.Play.um.spawnedPlayerUnitIdList);
			UnitHealth health = game.Play.um.playerUnitComponentDictionary["u2"].unitHealth;
			Assert.Equal(150, health.startingLife);
			room.SetRoomUnitThink(false);
			health.TakeDamage(100, 0, Direction.down, false, null);
			int wounded = health.life;
			Assert.Equal("enabled", game.Show("PlayDockListItemWrapper#0.button_itemspell"));
			game.Run("press PlayDockListItemWrapper#0.button_itemspell");
			Assert.Equal("disabled", game.Show("PlayDockListItemWrapper#0.button_itemspell"));
			game.Run("wait 5");
			Assert.Equal(wounded + 60, health.life);

			// Without auto-spawn the restarted stage waits for the player: pick the dock unit, tap a green zone.
			game.Run("press PlayUIManager.button_autospawn", "press PlayUIManager.button_pause", "press PausePanel.button_restart", "wait 2");
			Assert.Empty(game.Play.um.spawnedPlayerUnitIdList);
			int sp = game.Play.currentSp;
			game.Run("press PlayDockPanel.dockUnits.0.button");
			game.Run(TapOn(FreeZone(game)));
			Assert.Contains("u2", game.Play.um.spawnedPlayerUnitIdList);
			Assert.True(game.Play.currentSp < sp);
			// The retreat order sends it back to the own nexus.
			game.Run("press ControlPanel.button_retreat");
			Assert.Equal(Room(game).alphaNexusTower.mapNode, game.Play.um.playerUnitComponentDictionary["u2"].targetMapNode);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void PickingAnotherUnitEndsTheWaitToDeployThePickedOne()
		{
			using Game game = new Game().NewPlayerInLobby();
			// Level 2 opens a second deck slot: both units go into the deck, and the stage restarts without auto-spawn.
			game.Server.Player(PlayerManager.Instance.playerData.PlayerId)["Level"] = 2;
			game.Relogin();
			game.Run("press LobbyUIManager.button_hirepanel", "press HirePanel.button_hire",
				"press UnitInfoPanel.unitListItems.0.button", "press UnitInfoPanel.unitListItems.0.button_use", "press UnitInfoPanel.emptySlots.0.button",
				"press UnitInfoPanel.unitListItems.1.button", "press UnitInfoPanel.unitListItems.1.button_use", "press UnitInfoPanel.emptySlots.0.button",
				"press UnitInfoPanel.button_close", "press LobbyUIManager.button_campaign", "press StageListItem.button", "wait 2",
				"press PlayUIManager.button_autospawn", "press PlayUIManager.button_pause", "press PausePanel.button_restart", "wait 2");
			game.Run("press PlayDockPanel.dockUnits.0.button");
			game.Run(TapOn(FreeZone(game)));
			string deployed = game.Play.um.spawnedPlayerUnitIdList.Single();
			// The other unit is picked to wait for a tap, then the deployed one is picked instead: a tap deploys neither.
			game.Play.AddSp(game.Play.maxSp);
			game.Run("press PlayDockPanel.dockUnits.1.button", "press PlayDockPanel.dockUnits.0.button");
			game.Run(TapOn(FreeZone(game)));
			Assert.Equal(new[] { deployed }, game.Play.um.spawnedPlayerUnitIdList);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void AWorkerFellsATree()
		{
			using Game game = EnterStage("axe_iron");
			int Trees() => Room(game).thingGameObjectList.Count(t => t.GetComponent<ThingComponent>().thingType == ThingType.tree);
			int trees = Trees();
			Assert.True(RunUntil(() => Trees() < trees, 60));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void AnItemWithinItemSightGoesBeforeTheEnemyNexus()
		{
			using Game game = EnterStage();
			RoomComponent room = Room(game);
			UnitThinker unit = game.Play.um.playerUnitComponentDictionary["u2"];
			// Spared the enemies, the unit comes within sight of the enemy nexus; there an item is put two tiles aside.
			Assert.True(RunUntil(() =>
			{
				FellEnemies(game, unit);
				return unit.GetDistance(room.bravoNexusTower.mapNode) <= 6;
			}, 30));
			room.SetRoomUnitThink(false);
			game.Run("wait 1");
			FellEnemies(game, unit);
			MapNode aside = unit.unitMovement.mapNode + new MapNode(-2, 0);
			room.AddFieldItemDynamically("ore_stone", new SYNONEX.ObjectProperty { objectType = "material", quantity = 1 }, aside);
			// It heads for the nearest item (this one, or a drop of the enemies felled), not for the nexus.
			unit.brain.Think(unit);
			Assert.True(room.fieldItemDictionary.ContainsKey(unit.pathGoal));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void PauseResumesRestartsAndGivesUp()
		{
			using Game game = EnterStage();
			game.Run("press PlayUIManager.button_pause");
			Assert.Equal(PlaySceneState.pause, game.Play.playSceneState);
			Assert.Equal(0, Time.timeScale);
			game.Run("press PausePanel.button_resume");
			Assert.Equal(PlaySceneState.root, game.Play.playSceneState);
			Assert.Equal(1, Time.timeScale);
			int loads = game.Play.loadStageCounter;
			// A stage asking for more enemies than its room has free cells still loads, with as many as fit.
			game.Play.sm.currentStage.unitCount = 1000;
			game.Run("press PlayUIManager.button_pause", "press PausePanel.button_restart", "wait 2");
			Assert.Equal(loads + 1, game.Play.loadStageCounter);
			Assert.True(Enemies(game).Length > 1);
			Assert.Equal(1, game.Play.sm.currentStage.stageId);
			game.Run("press PlayUIManager.button_pause", "press PausePanel.button_giveup", "wait 2");
			Assert.Equal("lobby", Engine.ActiveScene);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void EnemyNexusFallingClearsTheStageAndGoesOnToTheNext()
		{
			using Game game = EnterStage();
			string pid = PlayerManager.Instance.playerData.PlayerId;
			// One exp short of level 13, where the first slot to buy opens: the clear brings the player there.
			game.Server.Player(pid)["Level"] = 12;
			game.Server.Player(pid)["Exp"] = RepositoryManager.Instance.GetPlayerUpgrade(13).exp - 1;
			// The unit comes up to the enemy that carries a reward and kills it.
			RoomComponent room = Room(game);
			UnitThinker unit = game.Play.um.playerUnitComponentDictionary["u2"];
			UnitThinker carrier = Enemies(game).First(e => !string.IsNullOrEmpty(e.unitOp.contents));
			string reward = carrier.unitOp.contents;
			MapNode coin = room.fieldItemDictionary.First(k => k.Value.Any(i => i.itemOp.objectId == "coin")).Key;
			Assert.True(RunUntil(() => carrier.unitHealth.dead || unit.GetDistance(carrier.unitMovement.mapNode) <= 1, 30));
			carrier.unitHealth.TakeDamage(1000, 0, Direction.down, false, unit);
			MapNode fell = carrier.unitMovement.mapNode;
			Assert.Contains(room.fieldItemDictionary[fell], i => i.itemOp.objectId == reward);
			// An item as near (a map item) goes first and may take the unit out of the drop's itemSight.
			bool nearerItem = room.fieldItemDictionary.Keys.Any(k => k != fell && unit.GetDistance(k) <= unit.GetDistance(fell));
			// Spared the enemies that come, it picks up the drop and the map's coin on its way to the enemy nexus, and fells it.
			Assert.True(RunUntil(() =>
			{
				FellEnemies(game, unit);
				return game.Play.playSceneState == PlaySceneState.stageresult;
			}, 120));
			Assert.True(room.bravoNexusTower.dead);
			Assert.False(room.fieldItemDictionary.ContainsKey(fell) && !nearerItem || room.fieldItemDictionary.ContainsKey(coin));
			Assert.True(game.Play.pum.panel_spoil.spoilDictionary.ContainsKey(reward));
			game.Run("wait 1");
			Assert.Equal("inactive", game.Show("StageResultPanel.panel_waiting"));
			// The result pays the dropped reward: a coin in the coin gain, a material into the player's materials.
			if (reward == "coin")
			{
				Assert.Matches(@"^\+[1-9]", game.Show("StageResultPanel.text_addcoin"));
			}
			else
			{
				Assert.True(RepositoryManager.Instance.GetPlayerMaterialQuantity(reward) > 0);
			}
			Assert.Contains(1, game.Server.Player(pid)["StageClearRecord"][0]["ClearedStage"].Select(s => (int)s));
			// The player exp is also given as reward points, toward a reward chest.
			int exp = game.Play.pum.panel_spoil.expDictionary.Values.Sum();
			Assert.Equal(("+" + exp, exp + "/100"), (game.Show("StageResultPanel.text_addrewardpoint"), game.Show("StageResultPanel.text_rewardpoint")));
			Assert.Equal((13, 5), (PlayerManager.Instance.playerData.Level, PlayerManager.Instance.unitCountPerDeck));
			game.Run("press StageResultPanel.button_gonow");
			Assert.True(RunUntil(() => game.Play?.sm.currentStage.stageId == 2 && game.Play.um.playerUnitComponentDictionary.ContainsKey("u2"), 5));
			// Stage 2's attack tower shells the deck unit: its fire clip's event launches the shell, which lands on the unit.
			unit = game.Play.um.playerUnitComponentDictionary["u2"];
			Room(game).SetRoomUnitThink(false);
			game.Run("wait 1");
			int life = unit.unitHealth.life;
			Object.FindObjectOfType<AttackTower>().Fire(unit.transform.position);
			game.Run("wait 2");
			Assert.True(unit.unitHealth.life < life);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void TimerOrAllUnitsFallingIsDefeatAndGoesToTheLobby()
		{
			using Game game = EnterStage();
			// With exp and coin boosts running, the server doubles the exp (and so the reward points) and the coin.
			JArray buffs = (JArray)game.Server.Player(PlayerManager.Instance.playerData.PlayerId)["Buff"];
			foreach (string buff in new[] { "buff_expboost", "buff_coinboost" })
			{
				buffs.Add(new JObject { ["BuffId"] = buff, ["ExpireDateTime"] = System.DateTime.UtcNow.AddHours(1).ToString("o") });
			}
			// The unit stands still, so that it picks nothing up.
			Room(game).SetRoomUnitThink(false);
			game.Play.pum.panel_spoil.expDictionary["u2"] = 3;
			game.Play.pum.panel_spoil.spoilDictionary["coin"] = 5;
			int coin = PlayerManager.Instance.coin;
			game.Run("call PlayManager.SetTimer 1", "wait 3");
			Assert.Equal(PlaySceneState.stageresult, game.Play.playSceneState);
			Assert.Equal(LanguageManager.Instance.GetTranslate("ui_defeat"), game.Show("StageResultPanel.text_title"));
			Assert.Equal(("active", "active"), (game.Show("StageResultPanel.wrapper_buffedtext1"), game.Show("StageResultPanel.wrapper_coinboosttext")));
			string exp = "+" + 2 * game.Play.pum.panel_spoil.expDictionary.Values.Sum();
			Assert.Equal((exp, exp, "+10"), (game.Show("StageResultPanel.text_addexp"), game.Show("StageResultPanel.text_addrewardpoint"), game.Show("StageResultPanel.text_addcoin")));
			Assert.Equal(coin + 10, PlayerManager.Instance.coin);
			game.Run("press StageResultPanel.button_gonow", "wait 3");
			Assert.Equal("lobby", Engine.ActiveScene);

			// The only deck unit falls; once its tombstone breaks the stage is lost.
			game.Run("press LobbyUIManager.button_campaign", "press StageListItem.button", "wait 2");
			UnitThinker unit = game.Play.um.playerUnitComponentDictionary["u2"];
			UnitThinker enemy = Enemies(game).First();
			unit.unitHealth.TakeDamage(1000, 1000, Direction.down, false, enemy);
			Assert.True(RunUntil(() => game.Play.playSceneState == PlaySceneState.stageresult, 20));
			Assert.Equal(LanguageManager.Instance.GetTranslate("ui_defeat"), game.Show("StageResultPanel.text_title"));
			Assert.True(RunUntil(() => Engine.ActiveScene == "lobby", 12));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void TheFirstClearOfAMilestoneStageBringsAGiftChest()
		{
			using Game game = EnterStage();
			// The enemy nexus falls on stages 1, 2 and 3; stage 3 is the data's milestone, the last, so the lobby follows.
			for (int stage = 1; stage <= 3; stage++)
			{
				Room(game).bravoNexusTower.NexusTowerTakeDamage(100000, null, Camp.camp_a);
				Assert.True(RunUntil(() => game.Play.playSceneState == PlaySceneState.stageresult, 20));
				game.Run("wait 1", "press StageResultPanel.button_gonow", "wait 3");
			}
			Assert.Equal("lobby", Engine.ActiveScene);
			// It holds what the stage's enemies carry.
			game.Run("press LobbyUIManager.button_shoppanel", "press ShopPanel.button_gift", "press GiftChestListItem#0.button_open");
			Assert.Equal("1", game.Show("ChestResultPanel.canvasGroup.alpha"));
			Assert.Equal(1, RepositoryManager.Instance.GetPlayerMaterialQuantity("ore_iron"));
			game.Run("press ChestResultPanel.button_confirm", "press GiftChestListItem#0.button_delete");
			Assert.Empty(RepositoryManager.Instance.giftChestList);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void FailedRewardShowsTheError()
		{
			using Game game = EnterStage();
			game.Server.Player(PlayerManager.Instance.playerData.PlayerId)["CampaignProgress"] = new Newtonsoft.Json.Linq.JArray();
			game.Run("call PlayManager.SetTimer 1", "wait 3");
			Assert.Equal("1", game.Show("ErrorPanel.canvasGroup.alpha"));
			Assert.Equal(0, Time.timeScale);
			Assert.Equal("", game.Errors);
		}
	}
}
