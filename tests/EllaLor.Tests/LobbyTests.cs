using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace EllaLor.Tests
{
	/// <summary>Lobby jobs: tutorial and messages, campaign, chests, rest reward, arena and settings.</summary>
	public class LobbyTests
	{
		readonly ITestOutputHelper log;
		public LobbyTests(ITestOutputHelper log) { this.log = log; }

		[Fact]
		public void Campaign()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			log.WriteLine(game.Run("press MessagePanel.button_b", "press LobbyUIManager.button_campaign", "show CampaignPanel.canvasGroup.alpha", "show StageListItem.button", "show StageListItem.stageData.stageId",
				"press StageListItem.button", "show MessagePanel.text_title", "show LobbyManager.lobbySceneState", "press MessagePanel.button_close", "show LobbyManager.lobbySceneState",
				"press CampaignPanel.button_close",
				"press LobbyUIManager.button_unitinfo", "press UnitListItem.button_use", "press LobbyDockSlotListItem#8.button", "press UnitInfoPanel.button_close",
				"press LobbyUIManager.button_campaign", "show StageListItem.stageData.stageId", "press StageListItem.button", "wait 3"));
			log.WriteLine(Engine.ActiveScene + " " + PlayerManager.Instance.stageId + " " + game.Play?.sm.currentStage?.stageId);
			log.WriteLine(game.Errors);
		}

		[Fact]
		public void Arena()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			game.Run("press MessagePanel.button_b", "press LobbyUIManager.button_playerpanel", "press PlayerPanel.button_logout", "wait 2");
			try
			{
				Environment.SetEnvironmentVariable("ELLALOR_USER", "rival");
				game.NewPlayerInLobby("Rival");
			}
			finally
			{
				Environment.SetEnvironmentVariable("ELLALOR_USER", null);
			}
			log.WriteLine(game.Run("press MessagePanel.button_b", "call ArenaPanel.OpenArenaPanel", "show ArenaPanel.container_rankerlist.childCount",
				"show RankerListItem.text_name", "show RankerListItem#1.text_name", "show RankerListItem.button_info", "press RankerListItem.button_info",
				"show ArenaPlayerPanel.gameObject", "show ArenaPlayerPanel.text_unitname", "show LobbyManager.lobbySceneState"));
			log.WriteLine(game.Errors);
		}

		[Fact]
		public void Chests()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			game.Server.Player(PlayerManager.Instance.playerData.PlayerId)["ChestProgress"][0]["Point"] = 70;
			game.Run("press MessagePanel.button_b", "press LobbyUIManager.button_playerpanel", "press PlayerPanel.button_logout", "wait 2",
				"press MainUIManager.button_googlelogin", "wait 2", "press MainUIManager.button_start", "wait 3");
			log.WriteLine(game.Run("press LobbyUIManager.button_chestpanel", "show ChestPanel.text_rewardpoint", "show ChestPanel.button_addrewardchest",
				"press ChestPanel.button_addrewardchest", "show ChestPanel.text_rewardpoint", "show RewardChestInfoPanel.canvasGroup.alpha", "show RepositoryManager.rewardChestList",
				"press RewardChestInfoPanel.button_confirm", "show RewardChestListItem.text_remain", "press RewardChestListItem.button", "show ChestResultPanel.canvasGroup.alpha", "show RepositoryManager.rewardChestList"));
			log.WriteLine(game.Errors);
		}

		[Fact]
		public void Rest()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			game.Run("press MessagePanel.button_b");
			Time.timeScale = 60;
			Time.fixedDeltaTime = 2;
			var sw = System.Diagnostics.Stopwatch.StartNew();
			game.Run("wait 30");
			log.WriteLine(sw.Elapsed.ToString());
			Time.timeScale = 1;
			Time.fixedDeltaTime = 0.02f;
			log.WriteLine(game.Run("show LobbyUIManager.text_resttime", "press LobbyUIManager.button_restbonus", "show RestPanel.button_getrestbonus", "press RestPanel.button_getrestbonuswithad",
				"show RestPanel.canvasGroup.alpha", "show PlayerManager.coin", "show GameManager.RestTime"));
			log.WriteLine(game.Errors);
		}

		[Fact]
		public void Settings()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			log.WriteLine(game.Run("press MessagePanel.button_b", "press LobbyUIManager.button_settingpanel", "show SettingPanel.text_quality", "press SettingPanel.button_quality", "show SettingPanel.text_quality",
				"press SettingPanel.button_music", "show SettingPanel.text_music", "press SettingPanel.button_sfx", "show SettingPanel.text_sfx",
				"press SettingPanel.button_camera", "press SettingPanel.button_camerazoom", "show SettingPanel.text_camerazoom", "press SettingPanel.button_cameraprojection", "show SettingPanel.text_cameraprojection",
				"press SettingPanel.button_cameraback", "press SettingPanel.button_contact", "press SettingPanel.button_contact_type_0", "press SettingPanel.button_privacy", "press SettingPanel.button_close"));
			log.WriteLine(PlayerPrefs.GetInt("quality") + " " + PlayerPrefs.GetInt("music") + " " + PlayerPrefs.GetInt("sfx") + " " + PlayerPrefs.GetInt("cameraZoom") + " " + PlayerPrefs.GetInt("cameraProjection"));
			log.WriteLine(string.Join("\n", Engine.ErrorLogs));
			log.WriteLine(game.Errors);
		}
	}
}
