/*
 * Drives the lobby's shop through the Game harness: each test starts a new player in the lobby,
 * presses buttons by path with Run, reads shown values back with Show, and checks balances on
 * PlayerManager and RepositoryManager. Store purchases decline until
 * StandInStore.PayNextPurchaseForTest is called. Server-side player data is edited through
 * game.Server and is picked up on Relogin. Every test ends by asserting that no errors were
 * logged.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace EllaLor.Tests
{
	/// <summary>The shop: its tabs, gems and packages through the store, coins, materials, buffs, the free buff and gift chests.</summary>
	public class ShopTests
	{
		/// <summary>
		/// Reads the singleton on each access, so every check sees the state left by the latest
		/// Run.
		/// </summary>
		static PlayerManager Player => PlayerManager.Instance;

		/// <summary>The overlay's last trigger: the processing overlay is hidden again after every buy.</summary>
		static string Overlay(Game game) => game.LobbyUI.processingOverUI.animator.triggers.Last();

		[Fact]
		public void OpensTheShopAndItsTabs()
		{
			using Game game = new Game().NewPlayerInLobby();
			game.Run("press LobbyUIManager.button_shoppanel");
			Assert.Equal("1", game.Show("ShopPanel.canvasGroup.alpha"));
			Assert.Equal("active", game.Show("ShopPanel.panel_packagelist"));
			game.Run("press ShopPanel.button_gem");
			// The coin test's ShopItemListItem#6 follows these six gem entries and is a coin
			// entry.
			Assert.Equal("6 entries", game.Show("ShopPanel.gemListItems"));
			Assert.Equal("3 entries", game.Show("ShopPanel.coinListItems"));
			Assert.Equal("inactive", game.Show("ShopPanel.panel_packagelist"));
			// The open tab is the one lit (gem, material, buff, gift, package); coins light the gems' tab.
			string Lit() => string.Join(" ", Enumerable.Range(0, 5).Where(i => game.Show("ShopPanel.categories." + i + ".image_active.enabled") == "True"));
			// Lit joins the indices of the lit categories with spaces, so "0" means only the gem
			// category is lit.
			Assert.Equal("0", Lit());
			game.Run("press ShopPanel.button_material");
			Assert.Equal("4 entries", game.Show("ShopPanel.materialListItems"));
			Assert.Equal("1", Lit());
			game.Run("press ShopPanel.button_buff");
			Assert.Equal("4 entries", game.Show("ShopPanel.buffListItems"));
			game.Run("press ShopPanel.button_gift");
			Assert.Equal("active", game.Show("ShopPanel.noItemPanel"));
			// Reopening through the lobby coin button lands on the gem list rather than on the
			// package list that the shop button opens.
			game.Run("press ShopPanel.button_close", "press LobbyUIManager.button_coin");
			Assert.Equal("active", game.Show("ShopPanel.panel_gemlist"));
			Assert.Equal("0", Lit());
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void BuysGemsOnlyWhenTheStorePays()
		{
			using Game game = new Game().NewPlayerInLobby();
			int gems = Player.totalGemValue;
			// No payment is arranged, so totals stay unchanged and the error panel shows
			// PaymentDeclined, while the overlay still fades out.
			game.Run("press LobbyUIManager.button_gem", "press ShopItemListItem#0.button");
			Assert.Equal(gems, Player.totalGemValue);
			Assert.Equal("fadeout", Overlay(game));
			Assert.Equal("PaymentDeclined", game.Show("ErrorPanel.text_message"));

			// Arranges for the next purchase to pay: after closing the error, the same press adds
			// 100 gems and shows the buy result.
			StandInStore.PayNextPurchaseForTest();
			game.Run("press ErrorPanel.button_close", "press ShopItemListItem#0.button");
			Assert.Equal(gems + 100, Player.totalGemValue);
			Assert.Equal("active", game.Show("ShopPanel.transform_buyresultbody.gameObject"));
			Assert.Equal("fadeout", Overlay(game));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void BuysAPackageOnce()
		{
			using Game game = new Game().NewPlayerInLobby();
			int gems = Player.totalGemValue;
			// Payment has to be arranged before the press. The package grants 500 gems and a
			// sword_longsword item, and its buy button is disabled afterwards.
			StandInStore.PayNextPurchaseForTest();
			game.Run("press LobbyUIManager.button_shoppanel", "press PackageShopItemListItem#0.button_buypackage");
			Assert.Equal(gems + 500, Player.totalGemValue);
			Assert.Contains(RepositoryManager.Instance.playerItemList, i => i.itemId == "sword_longsword");
			Assert.Equal("1", game.Show("PackageResultPanel.canvasGroup.alpha"));
			Assert.Equal("disabled", game.Show("PackageShopItemListItem#0.button_buypackage"));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void BuysCoinsWithGemsAndFailsWithoutThem()
		{
			using Game game = new Game().NewPlayerInLobby();
			int coin = Player.coin, gems = Player.totalGemValue;
			game.Run("press LobbyUIManager.button_coin", "press ShopItemListItem#6.button");
			// One buy of entry #6 trades 10 gems for 1000 coins.
			Assert.Equal((coin + 1000, gems - 10), (Player.coin, Player.totalGemValue));
			Assert.Equal("active", game.Show("ShopPanel.transform_buyresultbody.gameObject"));

			// With PurpleGem zeroed on the server, the second buy fails with NOTENOUGHTCURRENCY
			// and coins stay at the first buy's total.
			game.Server.Player(Player.playerData.PlayerId)["PurpleGem"] = 0;
			game.Run("press ShopPanel.button_closebuyresult", "press ShopItemListItem#6.button");
			Assert.Equal("NOTENOUGHTCURRENCY", game.Show("ErrorPanel.text_code"));
			Assert.Equal("1", game.Show("ErrorPanel.canvasGroup.alpha"));
			Assert.Equal(coin + 1000, Player.coin);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void BuysMaterialsFromTheBasket()
		{
			using Game game = new Game().NewPlayerInLobby();
			int coin = Player.coin;
			// The presses add 10, then 1, then remove 1 on entry #0, for 10 lumber, and add 1 on
			// entry #1, for 1 stone.
			game.Run("press LobbyUIManager.button_shoppanel", "press ShopPanel.button_material",
				"press MaterialShopItemListItem#0.button_incquantity_10", "press MaterialShopItemListItem#0.button_incquantity_1",
				"press MaterialShopItemListItem#0.button_decquantity_1", "press MaterialShopItemListItem#1.button_incquantity_1");
			// 10 lumber at 5 and 1 stone at 2, each price doubled.
			Assert.Equal("104", game.Show("ShopPanel.text_materialprice"));
			game.Run("press ShopPanel.button_buymaterial");
			Assert.Equal(coin - 104, Player.coin);
			Assert.Equal(10, RepositoryManager.Instance.GetPlayerMaterialQuantity("lumber"));
			// The buy button is disabled again once the purchase is done.
			Assert.Equal("disabled", game.Show("ShopPanel.button_buymaterial"));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void BuysBuffsWithGemsAndWithAnAd()
		{
			using Game game = new Game().NewPlayerInLobby();
			int gems = Player.totalGemValue;
			// The spboost button opens the buff list. Buying entry #0 with currency costs 20 gems
			// and sets an expiry about an hour ahead, and the one-minute margin absorbs run time.
			game.Run("press LobbyUIManager.button_spboost", "press BuffShopItemListItem#0.button_buybycurrency");
			Assert.Equal(gems - 20, Player.totalGemValue);
			Assert.InRange(Player.GetBuffExpireTime("buff_spboost"), DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));

			// The ad buy of entry #3 gives a ten-minute coin boost. Its remaining time reads from
			// "9m" because time has passed since the buy.
			game.Run("press BuffShopItemListItem#3.button_buybyad");
			Assert.InRange(Player.GetBuffExpireTime("buff_coinboost"), DateTime.Now.AddMinutes(9), DateTime.Now.AddMinutes(11));
			Assert.StartsWith("9m", game.Show("BuffShopItemListItem#3.text_remain"));
			Assert.Equal("fadeout", Overlay(game));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void TheTutorialGivesAFreeBuff()
		{
			using Game game = new Game().NewPlayerInLobby();
			// button_a on the message panel enters the tutorial. Opening the buff shop then shows
			// shop overlay 1, and pressing it grants buff_autospell and turns auto spell on.
			game.Run("press MessagePanel.button_a", "press LobbyUIManager.button_spboost");
			Assert.Equal("active", game.Show("TutorialManager.overlay_shop_1"));
			game.Run("press TutorialManager.button_overlay_shop_1");
			Assert.True(Player.GetBuffExpireTime("buff_autospell") > DateTime.Now.AddMinutes(59));
			Assert.True(GameManager.Instance.GetAutoSpell());
			Assert.Equal("active", game.Show("TutorialManager.overlay_shop_2"));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void OpensAndDeletesAGiftChest()
		{
			using Game game = new Game().NewPlayerInLobby();
			int coin = Player.coin;
			// The chest is added on the server and shows only after Relogin. Opening it yields 100
			// coins and 3 lumber.
			game.Server.AddGiftChest(Player.playerData.PlayerId, "lumber", 3, 100, 0);
			game.Relogin();
			Assert.Equal("1", game.Show("LobbyUIManager.text_giftcounter1"));
			game.Run("press LobbyUIManager.button_shoppanel", "press ShopPanel.button_gift", "press GiftChestListItem#0.button_open");
			Assert.Equal("1", game.Show("ChestResultPanel.canvasGroup.alpha"));
			Assert.Equal(coin + 100, Player.coin);
			Assert.Equal(3, RepositoryManager.Instance.GetPlayerMaterialQuantity("lumber"));

			// An opened gift stays listed, to be deleted.
			game.Relogin();
			game.Run("press LobbyUIManager.button_shoppanel", "press ShopPanel.button_gift");
			Assert.Equal("active", game.Show("GiftChestListItem#0.button_delete.gameObject"));
			// Deleting empties giftChestList, and the empty-list panel shows again.
			game.Run("press GiftChestListItem#0.button_delete");
			Assert.Empty(RepositoryManager.Instance.giftChestList);
			Assert.Equal("active", game.Show("ShopPanel.noItemPanel"));
			Assert.Equal("", game.Errors);
		}
	}
}
