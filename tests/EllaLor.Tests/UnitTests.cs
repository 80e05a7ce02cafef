/*
 * Drives the unit screens through the same Game harness: hiring, browsing, deck slots, upgrade and
 * rebirth. To set up a case, a test edits the harness server's player or unit JSON directly, such
 * as Coin, Level, PurpleGem or UnitMeta. It then calls Relogin so the client reloads that state,
 * or leaves the client stale to check that the server refuses on its own. Results are checked both
 * in RepositoryManager and PlayerManager and in the server's stored JSON, and failures are read
 * from ErrorPanel.text_code. Every test ends with no logged errors.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace EllaLor.Tests
{
	/// <summary>Unit jobs: hire, browse, deck (set, remove, buy a slot), upgrade and rebirth.</summary>
	public class UnitTests
	{
		/// <summary>
		/// Shortcut to the loaded player's id, used to address that player's record on the test
		/// server.
		/// </summary>
		static string Pid => PlayerManager.Instance.playerData.PlayerId;

		[Fact]
		public void HireChargesTheGradePriceAndFailsWhenShort()
		{
			using Game game = new Game().NewPlayerInLobby();
			// One hire from the lobby gives two units and leaves 800 coin, with the unit info
			// panel showing the new unit.
			game.Run("press LobbyUIManager.button_hirepanel", "press HirePanel.button_hire");
			Assert.Equal(2, RepositoryManager.Instance.playerUnitList.Count);
			Assert.Equal(800, PlayerManager.Instance.playerData.Coin);
			Assert.Equal("1", game.Show("UnitInfoPanel.canvasGroup.alpha"));
			// Grade button 1 hires a normal-grade unit, paid in gems: the gem total then reads 90.
			game.Run("press UnitInfoPanel.button_hire", "press HirePanel.buttons_unitgrade.1.button", "press HirePanel.button_hire");
			Assert.Equal(UnitGrade.normal, RepositoryManager.Instance.playerUnitList[2].unitGrade);
			Assert.Equal(90, PlayerManager.Instance.totalGemValue);

			// Only the server record is zeroed, with no relogin, so the refusal and the unchanged
			// unit count of three come from the server check.
			game.Server.Player(Pid)["Coin"] = 0;
			game.Run("press UnitInfoPanel.button_hire", "press HirePanel.button_hire");
			Assert.Equal("NOTENOUGHTCURRENCY", game.Show("ErrorPanel.text_code"));
			Assert.Equal(3, RepositoryManager.Instance.playerUnitList.Count);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void HireByStyleButtonsKeepsTypeStartItemAndLooks()
		{
			using Game game = new Game().NewPlayerInLobby();
			// A giant takes no start item, even one chosen before it; a human takes an axe and the chosen looks.
			game.Run("press LobbyUIManager.button_hirepanel", "press HirePanel.buttons_startitem.7.button", "press HirePanel.buttons_unittype.3.button");
			// With unit type button 3 (giant) chosen, start item 7 reports not interactable even
			// though it was pressed earlier.
			Assert.Equal("False", game.Show("HirePanel.buttons_startitem.7.button.interactable"));
			game.Run("press HirePanel.button_hire", "press UnitInfoPanel.button_hire", "press HirePanel.buttons_startitem.7.button",
				"press HirePanel.buttons_haircolor.3.button", "press HirePanel.buttons_skincolor.1.button", "press HirePanel.buttons_hairstyle.3.button",
				"press HirePanel.buttons_mustachestyle.2.button", "press HirePanel.buttons_clothstyle.5.button", "press HirePanel.button_hire");
			// Relogin reloads units, items and styles from the server, so the asserts below check
			// what was stored and not client state.
			game.Relogin();
			UnitModel giant = RepositoryManager.Instance.playerUnitList.Single(u => u.name == "Ella02");
			Assert.Equal(UnitType.giant, giant.unitType);
			// The giant owns no item at all, so the start item chosen before it was dropped.
			Assert.DoesNotContain(RepositoryManager.Instance.playerItemList, item => item.ownerId == giant.unitId);
			UnitModel human = RepositoryManager.Instance.playerUnitList.Single(u => u.name == "Ella03");
			Assert.Equal(UnitType.human, human.unitType);
			// Start item 7 becomes the axe in the human's item slot 1.
			Assert.Equal("axe_iron", RepositoryManager.Instance.GetPlayerItem(human.unitId, 1).itemId);
			HumanUnitStyle style = (HumanUnitStyle)RepositoryManager.Instance.GetPlayerUnitStyle(human.unitId);
			// The color buttons map by position: hair color 3 gives hair_D and skin color 1 gives
			// skin_B. The style buttons pass their index through unchanged.
			Assert.Equal(("hair_D", "skin_B", 3, 2, 5), (style.hairColor, style.skinColor, style.hairStyle, style.mustacheStyle, style.clothStyle));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void UnitTypeTabsCountAndFilterTheList()
		{
			using Game game = new Game().NewPlayerInLobby();
			game.Run("press LobbyUIManager.button_hirepanel", "press HirePanel.buttons_unittype.3.button", "press HirePanel.button_hire");
			// Tab 0 counts every unit (2). Tab 1 counts the starting unit and tab 8 counts the
			// hired giant, one each.
			Assert.Equal(("2", "1", "1"), (game.Show("UnitInfoPanel.buttons_unittypetab.0.text_count.text"),
				game.Show("UnitInfoPanel.buttons_unittypetab.1.text_count.text"), game.Show("UnitInfoPanel.buttons_unittypetab.8.text_count.text")));
			game.Run("press UnitInfoPanel.buttons_unittypetab.8.button");
			Assert.Equal("1 entries", game.Show("UnitInfoPanel.unitListItems"));
			Assert.Equal(UnitType.giant, RepositoryManager.Instance.playerUnitList.Single(u => u.unitId == game.Show("UnitInfoPanel.unitId")).unitType);
			// A tab with no units ignores the press.
			game.Run("press UnitInfoPanel.buttons_unittypetab.6.button");
			Assert.Equal("giant", game.Show("UnitInfoPanel.unitType"));
			game.Run("press UnitInfoPanel.buttons_unittypetab.0.button");
			Assert.Equal("2 entries", game.Show("UnitInfoPanel.unitListItems"));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void BrowseUnitsAndTheirItems()
		{
			using Game game = new Game().NewPlayerInLobby();
			// Hiring with start item 7 gives the second unit an axe, and the panel is then closed
			// so browsing starts fresh.
			game.Run("press LobbyUIManager.button_hirepanel", "press HirePanel.buttons_startitem.7.button", "press HirePanel.button_hire", "press UnitInfoPanel.button_close");
			game.Run("press LobbyUIManager.button_unitinfo");
			string first = RepositoryManager.Instance.playerUnitList[0].unitId;
			Assert.Equal(first, game.Show("UnitInfoPanel.unitId"));
			game.Run("press UnitInfoPanel.unitListItems.1.button");
			Assert.Equal(RepositoryManager.Instance.playerUnitList[1].name, game.Show("UnitInfoPanel.text_unitname"));
			// The preview shows its portrait and, with no weapon, its tool's mask.
			Assert.Equal("True", game.Show("UIManager.image_unitpreview.enabled"));
			Assert.NotEqual("null", game.Show("UIManager.image_unitpreview.sprite"));
			// The unit has no weapon, so the preview shows the axe mask.
			Assert.Equal("itemmask_axe", game.Show("UIManager.image_unitpreviewitem.sprite.name"));
			game.Run("press UnitInfoPanel.equippedItems.0.button");
			// Pressing an equipped item switches the panel to its "item" state.
			Assert.Equal("item", game.Show("UnitInfoPanel.unitInfoPanelState"));
			Assert.Equal("Iron Axe", game.Show("UnitInfoPanel.text_itemname"));

			// After the equipped-items toggle and item type tab 1, the list holds one entry, the
			// player's second item.
			game.Run("press UnitInfoPanel.button_close", "press LobbyUIManager.button_iteminfo", "press UnitInfoPanel.button_showequippeditemtoggle",
				"press UnitInfoPanel.buttons_itemtypetab.1.button", "press UnitInfoPanel.itemListItems.0.button");
			Assert.Equal("1 entries", game.Show("UnitInfoPanel.itemListItems"));
			Assert.Equal(RepositoryManager.Instance.playerItemList[1].haveId, game.Show("UnitInfoPanel.haveId"));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void SetAndRemoveADeckUnit()
		{
			using Game game = new Game().NewPlayerInLobby();
			string unitId = RepositoryManager.Instance.playerUnitList[0].unitId;
			// button_use only puts the panel into waiting for a slot; the unit is placed when an
			// empty slot is pressed.
			game.Run("press LobbyUIManager.button_unitinfo", "press UnitInfoPanel.unitListItems.0.button_use");
			Assert.Equal("True", game.Show("UnitInfoPanel.isWaitUnitChange"));
			game.Run("press UnitInfoPanel.emptySlots.0.button");
			// The server record's first formation entry now holds the unit id.
			Assert.Equal(unitId, (string)game.Server.Player(Pid)["Formation"][0]["UnitId"]);
			Assert.Equal("1 entries", game.Show("UnitInfoPanel.dockUnits"));

			game.Run("press UnitInfoPanel.unitListItems.0.button");
			Assert.Equal("active", game.Show("UnitInfoPanel.unitListItems.0.button_unuse.gameObject"));
			// Removing the unit sets the server entry to an empty string, and the client no longer
			// finds a formation for it.
			game.Run("press UnitInfoPanel.unitListItems.0.button_unuse");
			Assert.Equal("", (string)game.Server.Player(Pid)["Formation"][0]["UnitId"]);
			Assert.Equal("0 entries", game.Show("UnitInfoPanel.dockUnits"));
			Assert.Null(RepositoryManager.Instance.GetFormation(unitId));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void BuyADeckSlotForGemsAndFailWhenShort()
		{
			using Game game = new Game().NewPlayerInLobby();
			// Slots open at the levels their labels give: at level 12 the first slot to buy still reads "Lv. 13".
			game.Server.Player(Pid)["Level"] = 12;
			// The edited level reaches the client only after Relogin.
			game.Relogin();
			game.Run("press LobbyUIManager.button_unitinfo");
			Assert.Equal("0 entries", game.Show("UnitInfoPanel.buyLockSlots"));
			Assert.Equal("Lv. 13", game.Show("UnitInfoPanel.levelLockSlots.0.text_message"));
			game.Server.Player(Pid)["Level"] = 21;
			// The panel is closed before the second relogin so it is reopened with the new level.
			game.Run("press UnitInfoPanel.button_close");
			game.Relogin();
			game.Run("press LobbyUIManager.button_unitinfo");
			// At level 21 three slots can be bought. Buying the first unlocks slot index 4 and
			// leaves 95 gems.
			Assert.Equal("3 entries", game.Show("UnitInfoPanel.buyLockSlots"));
			game.Run("press UnitInfoPanel.buyLockSlots.0.button");
			Assert.False(RepositoryManager.Instance.GetFormationFromSlotIndex(4).isLocked);
			Assert.Equal(95, PlayerManager.Instance.totalGemValue);
			Assert.Equal("2 entries", game.Show("UnitInfoPanel.buyLockSlots"));

			game.Server.Player(Pid)["PurpleGem"] = 0;
			// With no purple gems the next purchase fails, and slot index 5 stays locked.
			game.Run("press UnitInfoPanel.buyLockSlots.0.button");
			Assert.Equal("NOTENOUGHTCURRENCY", game.Show("ErrorPanel.text_code"));
			Assert.True(RepositoryManager.Instance.GetFormationFromSlotIndex(5).isLocked);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void UpgradeAUnitAndFailWhenShort()
		{
			using Game game = new Game().NewPlayerInLobby();
			string unitId = RepositoryManager.Instance.playerUnitList[0].unitId;
			// The server too refuses an upgrade before the exp bar is full.
			game.Run("call UpgradeUnitPanel.ProcessUnitUpgrade " + unitId);
			Assert.Equal("UPGRADEIMPOSSIBLE", game.Show("ErrorPanel.text_code"));
			// Setting exp to 120 and relogging enables the upgrade button. The upgrade raises the
			// unit to level 2 and leaves 700 coin.
			game.Server.Unit(unitId)["UnitMeta"]["Exp"] = 120;
			game.Relogin();
			game.Run("press LobbyUIManager.button_unitinfo", "press UnitInfoPanel.button_upgradeunit");
			Assert.Equal("enabled", game.Show("UpgradeUnitPanel.button_upgrade"));
			game.Run("press UpgradeUnitPanel.button_upgrade");
			Assert.Equal(2, RepositoryManager.Instance.GetPlayerUnitMeta(unitId).level);
			Assert.Equal(700, PlayerManager.Instance.playerData.Coin);

			game.Server.Player(Pid)["Coin"] = 0;
			// With coin zeroed on the server, the second upgrade fails and the level stays at 2.
			game.Run("press UpgradeUnitPanel.button_upgrade");
			Assert.Equal("NOTENOUGHTCURRENCY", game.Show("ErrorPanel.text_code"));
			Assert.Equal(2, RepositoryManager.Instance.GetPlayerUnitMeta(unitId).level);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void RebirthAUnitOfLevelTen()
		{
			using Game game = new Game().NewPlayerInLobby();
			string unitId = RepositoryManager.Instance.playerUnitList[0].unitId;
			// Calling the rebirth process directly shows the server refuses rebirth below the
			// required level.
			game.Run("call UpgradeUnitPanel.ProcessUnitRebirth " + unitId);
			Assert.Equal("NOTENOUGHUNITLEVEL", game.Show("ErrorPanel.text_code"));
			// Level 10 enables rebirth. Afterwards the unit is rebirth 1 at level 1, and the gem
			// total reads 50.
			game.Server.Unit(unitId)["UnitMeta"]["Level"] = 10;
			game.Relogin();
			game.Run("press LobbyUIManager.button_unitinfo", "press UnitInfoPanel.button_unitinfo");
			Assert.Equal("enabled", game.Show("UpgradeUnitPanel.button_rebirth"));
			game.Run("press UpgradeUnitPanel.button_rebirth");
			UnitMeta meta = RepositoryManager.Instance.GetPlayerUnitMeta(unitId);
			Assert.Equal((1, 1), (meta.rebirth, meta.level));
			Assert.Equal(50, PlayerManager.Instance.totalGemValue);
			Assert.Equal("", game.Errors);
		}
	}
}
