using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace EllaLor.Tests
{
	/// <summary>Playing a campaign stage: deploy, fight, pause, and the stage result.</summary>
	public class StageTests
	{
		readonly ITestOutputHelper log;
		public StageTests(ITestOutputHelper log) { this.log = log; }

		void Dump(Game game)
		{
			RoomComponent room = game.Play.sm.currentRoomComponent;
			log.WriteLine("stage " + game.Play.sm.currentStage.stageId + " room " + room.roomData.roomId + " " + room.roomData.w + "x" + room.roomData.h
				+ " blocks " + room.blockGameObjectList.Count + " things " + room.thingGameObjectList.Count + " towers " + room.towerGameObjectDictionary.Count
				+ " items " + room.fieldItemDictionary.Count + " units " + room.unitGameObjectList.Count + " sp " + game.Play.currentSp + " time " + game.Play.pum.text_time.text);
			foreach (var t in room.thingGameObjectList.Select(g => g.GetComponent<ThingComponent>()))
				log.WriteLine("  thing " + t.thingType + " " + t.thingId + " " + t.mapNode.x + "," + t.mapNode.y + " " + t.thingOp.camp);
			foreach (var kv in room.towerGameObjectDictionary)
				log.WriteLine("  tower " + kv.Value.GetType().Name + " " + kv.Key.x + "," + kv.Key.y + " life " + kv.Value.towerOp.life + " dead " + kv.Value.dead);
			foreach (var u in UnityEngine.Object.FindObjectsOfType<UnitThinker>())
				log.WriteLine("  unit " + u.unitData.unitId + " " + u.myCamp + " " + u.unitMovement.mapNode.x + "," + u.unitMovement.mapNode.y + " life " + u.unitHealth.life + " dead " + u.unitHealth.dead);
		}

		[Fact]
		public void Explore()
		{
			using Game game = new Game();
			game.NewPlayerInLobby();
			log.WriteLine(game.Run("press MessagePanel.button_b",
				"press LobbyUIManager.button_unitinfo", "press UnitListItem.button_use", "press LobbyDockSlotListItem#8.button", "press UnitInfoPanel.button_close",
				"press LobbyUIManager.button_campaign", "show StageListItem.stageData.stageId", "press StageListItem.button", "wait 3"));
			log.WriteLine(Engine.ActiveScene + " " + GameManager.Instance.currentCampaign.campaignId + " autospawn " + game.Play.isAutoSpawn);
			Dump(game);
			for (int i = 0; i < 6; i++)
			{
				game.Run("wait 10");
				Dump(game);
			}
			log.WriteLine(game.Run("show StageResultPanel.canvasGroup.alpha", "show PlayManager.playSceneState"));
			log.WriteLine(game.Errors);
			log.WriteLine(string.Join("\n", Engine.ErrorLogs));
		}
	}
}
