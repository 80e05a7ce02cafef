using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace EllaLor.Tests
{
	/// <summary>Lobby jobs: the tutorial and its message, campaign and stage select, reward chests, rest reward, arena, settings.</summary>
	public class LobbyTests
	{
		[Fact]
		public void TutorialOffersItselfOnTheFirstLobbyAndEachStepAdvancesFromItsButton()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			// Each step's buttons, then the overlay of the step they lead to. Both units wear their start swords, so the item
			// steps list worn items too.
			foreach ((string presses, string overlay) in new[]
			{
				("press MessagePanel.button_a", "lobbyhire"), ("press LobbyUIManager.button_hirepanel", "hire"),
				("press HirePanel.button_hire", "unitinfo_1"), ("press LobbyUIManager.button_unitinfo|press UnitListItem#0.button_use", "unitinfo_2"),
				("press LobbyDockSlotListItem#8.button", "unitinfo_3"), ("press TutorialManager.button_unitinfo_3", "unitinfo_4"),
				("press UnitInfoPanel.buttons_unitinfo.2.button", "unitinfo_5"),
				("press UnitInfoPanel.button_showequippeditemtoggle|press ItemTypeTab#0.button", "unitinfo_6"),
				("press UnitInfoPanel.itemListItems.1.button", "unitinfo_7"), ("press UnitInfoPanel.button_equipitem", "unitinfo_8"),
				("press TutorialManager.button_unitinfo_8", "unitinfo_9"), ("press UnitInfoPanel.button_close", "lobbybuff"),
				("press LobbyUIManager.button_spboost", "shop_1"), ("press TutorialManager.button_overlay_shop_1", "shop_2"),
				("press ShopPanel.button_close", "lobbybattle"), ("press LobbyUIManager.button_campaign", "battle_1"),
			})
			{
				// A step may need several commands, so they are joined with '|' and run in order.
				game.Run(presses.Split('|'));
				// Both sides carry the overlay name, so a failing step's message names the overlay
				// that did not come up.
				Assert.Equal(overlay + ": active", overlay + ": " + game.Show("TutorialManager.overlay_" + overlay));
			}
			TutorialManager tutorial = UnityEngine.Object.FindObjectOfType<TutorialManager>();
			game.Run("press StageListItem.button");
			// Choosing a stage from the last overlay, battle_1, ends the tutorial.
			Assert.False(tutorial.isTutorialRunning);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void StageSelectNeedsADeckUnitThenLoadsThePlaySceneOnThatStage()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			// Answers the first lobby's message with button_b, where the tutorial test's button_a
			// starts the tutorial.
			game.Run("press MessagePanel.button_b", "press LobbyUIManager.button_campaign");
			// The stage button is enabled even with an empty deck; the check happens on press.
			Assert.Equal("enabled", game.Show("StageListItem.button"));
			game.Run("press StageListItem.button");
			Assert.Equal("No warrior", game.Show("MessagePanel.text_title"));
			// Closes the refusal, then puts the hired unit into dock slot #8 from the unit panel
			// before trying the stage again.
			game.Run("press MessagePanel.button_close", "press CampaignPanel.button_close",
				"press LobbyUIManager.button_unitinfo", "press UnitListItem.button_use", "press LobbyDockSlotListItem#8.button", "press UnitInfoPanel.button_close",
				"press LobbyUIManager.button_campaign", "press StageListItem.button", "wait 3");
			Assert.Equal("play", Engine.ActiveScene);
			// The list's only StageListItem opens stage 1.
			Assert.Equal(1, game.Play.sm.currentStage.stageId);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void RewardChestIsAddedForThirtyPointsAndOpened()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			// Edits the server's stored player JSON directly; the game holds its own copy until it
			// loads the player again.
			JToken progress = game.Server.Player(PlayerManager.Instance.playerData.PlayerId)["ChestProgress"][0];
			progress["Point"] = 100;
			// Sign in again to load the points.
			game.Run("press MessagePanel.button_b");
			game.Relogin();
			game.Run("press LobbyUIManager.button_chestpanel", "press ChestPanel.button_addrewardchest");
			// Adding one chest costs thirty points: 100 - 30 = 70.
			Assert.Equal("70/100", game.Show("ChestPanel.text_rewardpoint"));
			// An alpha of 1 means the chest's info panel is showing.
			Assert.Equal("1", game.Show("RewardChestInfoPanel.canvasGroup.alpha"));
			int items = RepositoryManager.Instance.playerItemList.Count;
			game.Run("press RewardChestInfoPanel.button_confirm", "press RewardChestListItem.button");
			// Opening the only chest removes it from the list and adds one item to the player's
			// items.
			Assert.Empty(RepositoryManager.Instance.rewardChestList);
			Assert.Equal("1", game.Show("ChestPanel.panel_chestresult.canvasGroup.alpha"));
			Assert.Equal(items + 1, RepositoryManager.Instance.playerItemList.Count);
			// With the server's points at 0, below the thirty a chest takes, the next add fails
			// there and the error panel shows.
			progress["Point"] = 0;
			game.Run("press ChestPanel.panel_chestresult.button_confirm", "press ChestPanel.button_addrewardchest");
			Assert.Equal("1", game.Show("ErrorPanel.canvasGroup.alpha"));

			// The first chest gave a consumable, used on the unit.
			string unitId = RepositoryManager.Instance.playerUnitList[0].unitId;
			game.Run("press ErrorPanel.button_close", "press ChestPanel.button_close", "press LobbyUIManager.button_iteminfo", "press ItemTypeTab#5.button",
				"press UnitInfoPanel.button_useconsumableitem");
			// Experience above 0 shows the consumable reached the unit.
			Assert.True(RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId).unitMeta.exp > 0);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void RestRewardIsGivenAfterThirtyMinutesInTheLobbyWithOrWithoutAnAd()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			game.Run("press MessagePanel.button_b", "press LobbyUIManager.button_restbonus");
			// Before any rest time has passed the plain claim button is disabled.
			Assert.Equal("disabled", game.Show("RestPanel.button_getrestbonus"));
			game.Run("press RestPanel.button_close");
			// The plain claim pays 10 coins, the ad claim 20; each round rests again first.
			foreach ((string button, int reward) in new[] { ("button_getrestbonus", 10), ("button_getrestbonuswithad", 20) })
			{
				Rest(game);
				int coin = PlayerManager.Instance.coin;
				game.Run("press LobbyUIManager.button_restbonus", "press RestPanel." + button);
				Assert.Equal(coin + reward, PlayerManager.Instance.coin);
				Assert.Equal("0", game.Show("RestPanel.canvasGroup.alpha"));
				// Claiming restarts the rest timer, so it is back under a minute.
				Assert.True(GameManager.Instance.RestTime < 60);
			}
			Assert.Equal("", game.Errors);
		}

		/// <summary>Thirty minutes of lobby frames, at 2 s a frame and one fixed step each.</summary>
		static void Rest(Game game)
		{
			// A 30 s wait at timeScale 60 is 1800 game seconds, thirty minutes; with a fixed step
			// of 2 s that is one fixed step a frame.
			Time.timeScale = 60;
			Time.fixedDeltaTime = 2;
			game.Run("wait 30");
			// Time is part of the one static engine world, so the defaults are put back at once.
			Time.timeScale = 1;
			Time.fixedDeltaTime = 0.02f;
		}

		[Fact]
		public void ArenaLeaderboardListsPlayersAndShowsAnotherPlayer()
		{
			using Game game = new Game();
			game.NewPlayerInLobby("Ella");
			string ella = PlayerManager.Instance.playerData.Name;
			string unit = RepositoryManager.Instance.playerUnitList[0].name;
			game.Run("press MessagePanel.button_b",
				"press LobbyUIManager.button_unitinfo", "press UnitListItem.button_use", "press LobbyDockSlotListItem#8.button", "press UnitInfoPanel.button_close",
				"press LobbyUIManager.button_playerpanel", "press PlayerPanel.button_logout", "wait 2");
			try
			{
				// This variable picks the signed-in account, so the second sign-in makes a second
				// player; the finally block clears it even if that sign-in fails.
				Environment.SetEnvironmentVariable("ELLALOR_USER", "rival");
				game.NewPlayerInLobby("Rival");
			}
			finally
			{
				Environment.SetEnvironmentVariable("ELLALOR_USER", null);
			}
			game.Run("press MessagePanel.button_b", "call ArenaPanel.OpenArenaPanel");
			// Both players land in the first grade's list.
			Assert.Equal("2", game.Show("ArenaPanel.container_rankerlist.childCount"));
			Assert.Equal(ella, game.Show("RankerListItem.text_name"));
			game.Run("press RankerListItem.button_info");
			Assert.Equal("1", game.Show("ArenaPlayerPanel.canvasGroup.alpha"));
			Assert.Equal(ella, game.Show("ArenaPlayerPanel.text_playername"));
			Assert.Equal(unit, game.Show("ArenaPlayerPanel.text_unitname"));
			// Another grade's tab lists its own players: none.
			game.Run("press ArenaPanel.buttons_arenagrade.1.button");
			// The second grade tab sets arenaGrade to arena_b, whose list is empty.
			Assert.Equal("arena_b", game.Show("ArenaPanel.arenaGrade"));
			Assert.Equal("0", game.Show("ArenaPanel.container_rankerlist.childCount"));
			// A refresh's late reply is not drawn under the tab chosen since.
			game.Run("press ArenaPanel.buttons_arenagrade.0.button");
			Assert.Equal("2", game.Show("ArenaPanel.container_rankerlist.childCount"));
			ArenaPanel arena = UnityEngine.Object.FindObjectOfType<ArenaPanel>();
			// Both invokes run in one main-thread call, so the refresh's reply can only arrive
			// after tab b is chosen; the empty list at the next check shows that reply was
			// dropped.
			Engine.RunOnMain(() => { arena.button_refresh.onClick.Invoke(); arena.buttons_arenagrade[1].button.onClick.Invoke(); });
			game.Run("wait 1");
			Assert.Equal("0", game.Show("ArenaPanel.container_rankerlist.childCount"));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void SettingsToggleAndPersistQualityCameraMusicAndSound()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			// The lobby's track plays; a buy's sound reaches the sound source.
			Assert.Equal("True", game.Show("MusicManager.audioSource.isPlaying"));
			game.Run("press MessagePanel.button_b", "press LobbyUIManager.button_coin", "press ShopItemListItem#6.button");
			// Buying shop item #6 plays the success sound.
			Assert.Equal("success", game.Show("SoundManager.audioSource.clip.name"));
			// A button press plays the click sound.
			game.Run("press ShopPanel.button_close", "press LobbyUIManager.button_settingpanel");
			Assert.Equal("pop", game.Show("SoundManager.audioSource.clip.name"));
			// Each button flips its setting once; the expected results are read back after the
			// restart below.
			game.Run("press SettingPanel.button_quality", "press SettingPanel.button_music", "press SettingPanel.button_sfx",
				"press SettingPanel.button_camera", "press SettingPanel.button_camerazoom", "press SettingPanel.button_cameraprojection", "press SettingPanel.button_cameraback",
				"press SettingPanel.button_contact", "press SettingPanel.button_contact_type_0", "press SettingPanel.button_contactback", "press SettingPanel.button_privacy");
			Assert.Equal("Music : Off", game.Show("SettingPanel.text_music"));
			Assert.Equal("False", game.Show("MusicManager.audioSource.isPlaying"));
			Assert.Equal("", game.Errors);

			// Started again on the same device, the game reads the settings back; with sound off a press or a buy plays nothing.
			using Game again = new Game(game);
			// The earlier game's data folder and server carry over, so the start button works
			// without signing in again.
			again.Run("press MainUIManager.button_start", "wait 3", "press LobbyUIManager.button_settingpanel", "press SettingPanel.button_camera");
			Assert.Equal(new[] { "Quality : Low", "Music : Off", "Sound : Off", "Zoom : Middle", "Projection : Perspective" },
				new[] { "quality", "music", "sfx", "camerazoom", "cameraprojection" }.Select(k => again.Show("SettingPanel.text_" + k)));
			Assert.Equal("False", again.Show("MusicManager.audioSource.isPlaying"));
			again.Run("press SettingPanel.button_close", "press LobbyUIManager.button_coin", "press ShopItemListItem#6.button");
			// With sound off no clip is assigned for the buy.
			Assert.Equal("null", again.Show("SoundManager.audioSource.clip"));
			// Music on plays the lobby's track again.
			again.Run("press ShopPanel.button_close", "press LobbyUIManager.button_settingpanel", "press SettingPanel.button_music");
			Assert.Equal("track_1", again.Show("MusicManager.audioSource.clip.name"));
			Assert.Equal("True", again.Show("MusicManager.audioSource.isPlaying"));
			Assert.Equal("", again.Errors);
		}
	}
}
