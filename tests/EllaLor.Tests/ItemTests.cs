using System.Linq;
using UnityEngine;
using Xunit;

namespace EllaLor.Tests
{
	/// <summary>Item jobs: craft, equip, unequip, upgrade, salvage, sell and use.</summary>
	public class ItemTests
	{
		/// <summary>
		/// Only valid once a player is loaded, which NewPlayerInLobby ensures before any use.
		/// </summary>
		static string Pid => PlayerManager.Instance.playerData.PlayerId;

		/// <summary>
		/// Null when the player holds no such item, which the salvage test relies on.
		/// </summary>
		static UnitItem Item(string itemId) => RepositoryManager.Instance.playerItemList.SingleOrDefault(i => i.itemId == itemId);

		/// <summary>
		/// Last trigger set on the lobby overlay's animator; "fadeout" means the overlay was
		/// dismissed after the request ended.
		/// </summary>
		static string LastOverlayTrigger(Game game) => game.LobbyUI.processingOverUI.animator.triggers.Last();

		/// <summary>Sends the player a gift chest holding quantity of itemId and opens it in the shop.</summary>
		static void Gift(Game game, string itemId, int quantity)
		{
			// The chest exists only on the server until Relogin makes the game load the player
			// anew.
			game.Server.AddGiftChest(Pid, itemId, quantity, 0, 0);
			game.Relogin();
			game.Run("press LobbyUIManager.button_shoppanel", "press ShopPanel.button_gift",
				"press GiftChestListItem#0.button_open", "press ShopPanel.button_close");
			// Holds only when the player had none of itemId before, since an earlier stack would
			// add to the count.
			Assert.Equal(quantity, Item(itemId).quantity);
		}

		[Fact]
		public void CraftNeedsMaterialsAndCoinThenMakesTheItem()
		{
			using Game game = new Game().NewPlayerInLobby();
			// Short of materials the craft button is off.
			game.Run("press LobbyUIManager.button_craftpanel");
			Assert.Equal("sword_shortsword", game.Show("CraftPanel.itemId"));
			// Run reports a press on a non-interactable button instead of pressing it, so nothing
			// is crafted.
			Assert.Equal("disabled: CraftPanel.button_processcraft", game.Run("press CraftPanel.button_processcraft"));
			Assert.Single(RepositoryManager.Instance.playerItemList);

			// The shop button fills the basket with the missing materials; its craft button comes back.
			game.Run("press CraftPanel.button_shop", "press ShopPanel.button_buymaterial", "press ShopPanel.button_craft");
			Assert.Equal(2, RepositoryManager.Instance.GetPlayerMaterialQuantity("ore_iron"));
			// Coin is cleared on the server only, so the client still sends the craft and the
			// server's refusal is what is checked.
			game.Server.Player(Pid)["Coin"] = 0;
			game.Run("press CraftPanel.button_processcraft");
			Assert.Equal("NOTENOUGHTCURRENCY", game.Show("ErrorPanel.text_code"));
			Assert.Equal("fadeout", LastOverlayTrigger(game));

			game.Server.Player(Pid)["Coin"] = 500;
			game.Run("press ErrorPanel.button_close", "press CraftPanel.button_processcraft");
			Assert.Equal("active", game.Show("CraftPanel.transform_resultbody.gameObject"));
			UnitItem crafted = RepositoryManager.Instance.GetPlayerItemByHaveId(game.Show("CraftPanel.craftedItemHaveId"));
			Assert.Equal("sword_shortsword", crafted.itemId);
			Assert.Null(crafted.ownerId);
			Assert.Equal(0, RepositoryManager.Instance.GetPlayerMaterialQuantity("ore_iron"));
			// The server was set to 500 coin and the short sword costs 50, so 500 - 50 = 450.
			Assert.Equal(450, PlayerManager.Instance.coin);

			// Tools, armour and accessories are crafted from their tabs.
			foreach ((string tab, string itemId) in new[] { ("1", "pickaxe_iron"), ("2", "bodyarmor_leather"), ("3", "ring_copper") })
			{
				game.Run("press CraftPanel.button_resultclose", "press CraftPanel.buttons_craftitemtypetab." + tab + ".button", "press CraftPanel.button_shop",
					"press ShopPanel.button_buymaterial", "press ShopPanel.button_craft", "press CraftPanel.button_processcraft");
				// Each tab's result is looked up by the haveId the panel shows, not by itemId.
				Assert.Equal(itemId, RepositoryManager.Instance.GetPlayerItemByHaveId(game.Show("CraftPanel.craftedItemHaveId")).itemId);
			}
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void UnequipAndEquipTheStartSword()
		{
			using Game game = new Game().NewPlayerInLobby();
			// The hired unit, which starts wearing the short sword.
			string unitId = RepositoryManager.Instance.playerUnitList[0].unitId;
			game.Run("press LobbyUIManager.button_unitinfo", "press UnitInfoPanel.equippedItems.0.button", "press UnitInfoPanel.button_unequipitem");
			Assert.Null(Item("sword_shortsword").ownerId);
			game.Relogin();
			// Checking again after Relogin proves the unequip was stored on the server, not only
			// in the client.
			Assert.Null(Item("sword_shortsword").ownerId);

			game.Run("press LobbyUIManager.button_iteminfo", "press ItemTypeTab#0.button", "press UnitInfoPanel.button_equipitem");
			Assert.Equal(unitId, Item("sword_shortsword").ownerId);
			Assert.Equal("1 entries", game.Show("UnitInfoPanel.equippedItems"));
			game.Relogin();
			Assert.Equal(unitId, Item("sword_shortsword").ownerId);
			// After reload the sword is back in slot 0, the slot it was pressed into.
			Assert.Equal(0, Item("sword_shortsword").slotIndex);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void UpgradeTheSwordThenFailWithoutCoin()
		{
			using Game game = new Game().NewPlayerInLobby();
			int coin = PlayerManager.Instance.coin;
			game.Run("press LobbyUIManager.button_unitinfo", "press UnitInfoPanel.equippedItems.0.button", "press UnitInfoPanel.button_upgradeitem",
				"press UpgradeItemPanel.button_upgrade");
			Assert.Equal(2, Item("sword_shortsword").level);
			// Raising the sword from level 1 to 2 costs 100 coin.
			Assert.Equal(coin - 100, PlayerManager.Instance.coin);

			game.Server.Player(Pid)["Coin"] = 0;
			game.Run("press UpgradeItemPanel.button_upgrade");
			Assert.Equal("NOTENOUGHTCURRENCY", game.Show("ErrorPanel.text_code"));
			Assert.Equal(2, Item("sword_shortsword").level);
			// The button is usable again after the refused request, so the player can retry.
			Assert.Equal("enabled", game.Show("UpgradeItemPanel.button_upgrade"));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void SalvageTheSword()
		{
			using Game game = new Game().NewPlayerInLobby();
			// A worn item can't be salvaged until it is taken off.
			game.Run("press LobbyUIManager.button_unitinfo", "press UnitInfoPanel.equippedItems.0.button", "press UnitInfoPanel.button_unequipitem",
				"press LobbyUIManager.button_iteminfo", "press ItemTypeTab#0.button", "press UnitInfoPanel.button_salvage");
			// The sword is gone from the client at once. The returned materials are checked only
			// after Relogin reloads the items from the server.
			Assert.Null(Item("sword_shortsword"));
			Assert.Equal("0 entries", game.Show("UnitInfoPanel.equippedItems"));
			// Half its craft materials (2 iron, 1 lumber) come back, rounded up.
			game.Relogin();
			Assert.Equal(new[] { ("lumber", 1), ("ore_iron", 1) }, RepositoryManager.Instance.playerItemList.Select(i => (i.itemId, i.quantity)).OrderBy(i => i.itemId));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void SellAMaterialAndAScroll()
		{
			using Game game = new Game().NewPlayerInLobby();
			Gift(game, "lumber", 3);
			Gift(game, "scroll_exp", 2);
			int coin = PlayerManager.Instance.coin;
			game.Run("press LobbyUIManager.button_iteminfo", "press UnitInfoPanel.button_sellitem");
			Assert.Equal(2, Item("lumber").quantity);
			// One lumber sells for 5 coin.
			Assert.Equal(coin + 5, PlayerManager.Instance.coin);
			// The consumable's buttons are hidden while a material is shown.
			Assert.Equal("hidden: UnitInfoPanel.button_useconsumableitem", game.Run("press UnitInfoPanel.button_useconsumableitem"));

			// Tab 5 lists the gifted scroll, which brings up the consumable's buttons.
			game.Run("press ItemTypeTab#5.button", "press UnitInfoPanel.button_sellconsumableitem");
			Assert.Equal(1, Item("scroll_exp").quantity);
			// One scroll sells for 10, so together with the lumber the player gains 5 + 10 = 15.
			Assert.Equal(coin + 15, PlayerManager.Instance.coin);
			// The server's record must agree with the client's coin.
			Assert.Equal(coin + 15, (int)game.Server.Player(Pid)["Coin"]);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void UseAScrollOnTheUnitThenFailWhenTheServerIsUnreachable()
		{
			using Game game = new Game().NewPlayerInLobby();
			Gift(game, "scroll_exp", 2);
			UnitModel unit = RepositoryManager.Instance.playerUnitList[0];
			game.Run("press LobbyUIManager.button_iteminfo", "press ItemTypeTab#5.button", "press UnitInfoPanel.button_useconsumableitem");
			// One scroll raises the new unit's exp to 100.
			Assert.Equal(100, RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unit.unitId).unitMeta.exp);
			Assert.Equal(1, Item("scroll_exp").quantity);
			Assert.Equal("1", game.Show("UseItemResultPanel.canvasGroup.alpha"));

			// Nothing listens on loopback port 1, so the request fails in transport. The base
			// address is restored right after, so later calls and Dispose reach the server.
			WWW.baseAddress = "http://127.0.0.1:1";
			game.Run("press UseItemResultPanel.button_close", "press UnitInfoPanel.button_useconsumableitem", "wait 2");
			WWW.baseAddress = game.Server.BaseAddress;
			Assert.Equal("1", game.Show("ErrorPanel.canvasGroup.alpha"));
			Assert.Equal("fadeout", LastOverlayTrigger(game));
			// A failed use consumes nothing.
			Assert.Equal(1, Item("scroll_exp").quantity);
			Assert.Equal("", game.Errors);
		}
	}
}
