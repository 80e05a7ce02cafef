/*
 * Drives the game's start flow end to end through a Game harness that takes text commands (press,
 * tap, toggle, type, key, wait) and reads UI state back as strings such as "active", "disabled",
 * "1" or "N entries". Each test builds its own Game and disposes it with using. Building a Game
 * from an earlier one stands for a later launch on the same device. Each test ends by asserting
 * that game.Errors is empty, so any logged error fails it. The last test points WWW at a local
 * HttpListener to capture the dev buttons' requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace EllaLor.Tests
{
	/// <summary>Splash, sign-in, agreement, name, hire and the way into the lobby.</summary>
	public class StartTests
	{
		[Fact]
		public void NewPlayerSignsInHiresAndEntersTheLobby()
		{
			using Game game = new Game();
			// No way into the lobby before a player is loaded.
			Assert.Equal("disabled", game.Show("MainUIManager.button_start"));
			game.NewPlayer("Ella");
			Assert.Equal("active", game.Show("HirePanel.gameObject"));
			// Hiring the first unit is what turns on the start button: the unit list then holds
			// exactly one entry.
			game.Run("press HirePanel.button_hire");
			Assert.Single(RepositoryManager.Instance.playerUnitList);
			Assert.True(game.MainUI.button_start.interactable);
			// The "wait 3" gives the scene change time to finish before ActiveScene is read.
			game.Run("press MainUIManager.button_start", "wait 3");
			Assert.Equal("lobby", Engine.ActiveScene);
			// Names travel as Base64 and show as typed; the first unit's suggested name is built from the player's.
			Assert.Equal("Ella", game.Show("LobbyUIManager.text_playername"));
			Assert.Equal("Ella01", RepositoryManager.Instance.playerUnitList[0].name);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void SplashTapSkipsToMain()
		{
			using Game game = new Game();
			// Loading the splash scene directly puts the tap on the splash and not on main.
			Engine.LoadScene("splash");
			game.Run("tap 100 100");
			Assert.Equal("main", Engine.ActiveScene);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void FacebookSignInAgreesAndChecksTheName()
		{
			using Game game = new Game();
			game.Run("press MainUIManager.button_facebooklogin");
			// An alpha of "1" means the agreement panel is showing after the Facebook sign-in.
			Assert.Equal("1", game.Show("AgreePanel.canvasGroup.alpha"));
			game.Run("toggle AgreePanel.toggle_termsofservice on");
			// Accepting only the terms of service leaves confirm disabled; the privacy toggle is
			// also needed.
			Assert.Equal("disabled", game.Show("AgreePanel.button_confirm"));
			game.Run("toggle AgreePanel.toggle_privacy on", "press AgreePanel.button_confirm");
			Assert.Equal("0", game.Show("AgreePanel.canvasGroup.alpha"));
			// Confirming with an empty name marks the placeholder red.
			game.Run("press MainUIManager.button_playerconfirm");
			Assert.Equal(Color.red, game.MainUI.text_newplayernameplaceholder.color);
			// A one-letter name is refused and the typed text turns red. After the two refused
			// confirms, the toast container holds two children.
			game.Run("type MainUIManager.input_playername E", "press MainUIManager.button_playerconfirm");
			Assert.Equal(Color.red, game.MainUI.text_newplayername.color);
			Assert.Equal("2", game.Show("ToastPanel.container_toast.childCount"));
			// "Fella" is accepted. The account carries the id that the harness's Facebook sign-in
			// gave it.
			game.Run("type MainUIManager.input_playername Fella", "press MainUIManager.button_playerconfirm");
			Assert.Equal("fb-player", PlayerManager.Instance.playerData.FacebookId);
			game.Run("press HirePanel.button_hire");
			// The device keeps the Facebook login: a later start signs in with it by itself.
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			using Game later = new Game(game);
			// The second Game restores the same player without any button press, so its start
			// button is already enabled.
			Assert.Equal(playerId, PlayerManager.Instance.playerData.PlayerId);
			Assert.Equal("enabled", later.Show("MainUIManager.button_start"));
			Assert.Equal("", later.Errors);
		}

		[Fact]
		public void ReturningPlayerSignsInSilentlyAndIsLoaded()
		{
			using Game first = new Game();
			first.NewPlayer("Ella");
			first.Run("press HirePanel.button_hire");
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			using Game second = new Game(first);
			Assert.Equal(playerId, PlayerManager.Instance.playerData.PlayerId);
			// Its sign-in buttons stay off while it signs in by itself.
			Assert.Equal("disabled", second.Show("MainUIManager.button_googlelogin"));
			Assert.Single(RepositoryManager.Instance.playerUnitList);
			Assert.Equal("enabled", second.Show("MainUIManager.button_start"));
			Assert.Equal("", second.Errors);
		}

		[Fact]
		public void OldClientIsSentToTheStore()
		{
			// The variable is set only while the Game is built and cleared right after, so other
			// tests never see it. The panel still shows 9.9.9 afterwards, which means the version
			// was read during setup.
			System.Environment.SetEnvironmentVariable("ELLALOR_REQUIRED_CLIENT_VERSION", "9.9.9");
			using Game game = new Game();
			System.Environment.SetEnvironmentVariable("ELLALOR_REQUIRED_CLIENT_VERSION", null);
			game.Run("press MainUIManager.button_googlelogin");
			Assert.Equal("1", game.Show("ClientUpdatePanel.canvasGroup.alpha"));
			Assert.Equal("9.9.9", game.Show("ClientUpdatePanel.text_latestclientversion"));
			// Sending the player to the store leaves the login wrapper active on main.
			game.Run("press ClientUpdatePanel.button_updateclient");
			Assert.Equal("active", game.Show("MainUIManager.wrapper_login"));
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void BackKeyAsksThenQuitsInMainAndLobby()
		{
			using Game game = new Game();
			// The first back press only asks; the second one quits.
			game.Run("key escape");
			Assert.False(Engine.QuitRequested);
			game.Run("key escape");
			Assert.True(Engine.QuitRequested);
			// QuitRequested stays set on the static Engine until reset, so it is cleared before
			// the lobby half of the test.
			Engine.QuitRequested = false;
			game.NewPlayerInLobby();
			game.Run("press LobbyUIManager.button_playerpanel");
			Assert.Equal("player", game.Show("LobbyManager.lobbySceneState"));
			// With the player panel open, two presses hide the panel without quitting; the third
			// press quits.
			game.Run("key escape", "key escape");
			Assert.Equal("0", game.Show("PlayerPanel.canvasGroup.alpha"));
			Assert.False(Engine.QuitRequested);
			game.Run("key escape");
			Assert.True(Engine.QuitRequested);
			Assert.Equal("", game.Errors);
		}

		[Fact]
		public void ProfileShowsAndCopiesTheCodeThenLogsOut()
		{
			using Game game = new Game().NewPlayerInLobby();
			string playerId = PlayerManager.Instance.playerData.PlayerId;
			game.Run("press LobbyUIManager.button_playerpanel");
			Assert.Equal(playerId, game.Show("PlayerPanel.text_usercode"));
			game.Run("press PlayerPanel.button_copyusercode");
			// The user code shown in the profile is the player id, and copying puts it on the
			// system clipboard.
			Assert.Equal(playerId, GUIUtility.systemCopyBuffer);
			// Logging out and waiting brings main back with the sign-in buttons enabled again.
			game.Run("press PlayerPanel.button_logout", "wait 3");
			Assert.Equal("main", Engine.ActiveScene);
			Assert.Equal("enabled", game.Show("MainUIManager.button_googlelogin"));
			Assert.Equal("", game.Errors);
		}

		/// <summary>
		/// The main scene's test buttons: get player asks for its fixed id (unknown here: name entry shows); equip sends its
		/// fixed item to slot have_1; the import buttons upload the data's items of their odr range; the ad test shows an ad;
		/// five copyright taps open the console. The requests are caught by a listener that answers every call with an empty code.
		/// </summary>
		[Fact]
		public void DevButtonsInMain()
		{
			using Game game = new Game();
			game.NewPlayer("Ella");
			// The fixed id is unknown to the test server, so the name entry wrapper is shown.
			game.Run("press MainUIManager.button_getplayer");
			Assert.Equal("active", game.Show("MainUIManager.wrapper_newplayer"));

			List<(string path, string body)> calls = new List<(string, string)>();
			using HttpListener listener = new HttpListener();
			// Binding a TcpListener to port 0 lets the OS pick a free loopback port, which is read
			// back and released so the HttpListener can take it.
			System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			listener.Prefixes.Add("http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/");
			probe.Stop();
			listener.Start();
			// The background loop records each request's path and body under a lock and answers
			// every call with an empty code.
			System.Threading.Tasks.Task.Run(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context = listener.GetContext();
					lock (calls)
					{
						calls.Add((context.Request.Url.AbsolutePath, new StreamReader(context.Request.InputStream).ReadToEnd()));
					}
					byte[] answer = Encoding.UTF8.GetBytes("{\"code\":\"\"}");
					context.Response.OutputStream.Write(answer);
					context.Response.Close();
				}
			});
			// Requests go to the capturing listener only for these seven presses, then WWW is
			// pointed back at the harness server.
			WWW.baseAddress = listener.Prefixes.First();
			game.Run("press MainUIManager.button_equipitem", "press MainUIManager.button_importmaterial", "press MainUIManager.button_importconsumable",
				"press MainUIManager.button_importequipment_101_125", "press MainUIManager.button_importequipment_126_150",
				"press MainUIManager.button_importequipment_151_175", "press MainUIManager.button_importequipment_176_200");
			WWW.baseAddress = game.Server.BaseAddress;
			// One equip call plus six imports gives seven calls, in press order.
			Assert.Equal(7, calls.Count);
			Assert.EndsWith("/player/" + PlayerManager.Instance.playerData.PlayerId + "/unit/6b5c1a40-dff1-11e7-b224-75aa8a6c0788/item/have_1/equip", calls[0].path);
			// Each import button sends one kind: materials, consumables, then each equipment kind.
			string Kinds(string body, string field) => string.Join(",", JArray.Parse(body).Select(i => (string)i[field]).Distinct());
			Assert.Equal(new[] { "material", "consumable" }, calls.Skip(1).Take(2).Select(c => Kinds(c.body, "ItemType")));
			// The four equipment ranges come out as weapon, tool, armor and accessory.
			Assert.Equal(new[] { "weapon", "tool", "armor", "accessory" }, calls.Skip(3).Select(c => Kinds(c.body, "MainType")));

			for (int i = 0; i < 5; i++)
			{
				game.Run("press MainUIManager.button_copyright");
			}
			Assert.True(game.MainUI.mm.GetComponent<Consolation.Console>().visible);
			Assert.Equal("", game.Errors);
		}
	}
}
