using System;
using System.IO;
using System.Linq;
using EllaLor.Host;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EllaLor.Tests
{
	/// <summary>
	/// The game as the host starts it: a fresh data folder, the game server stand-in on a free loopback port, the host's
	/// scene builders, and the host's typed commands to press, call, type and show.
	/// </summary>
	public class Game : IDisposable
	{
		public readonly Server.GameServer Server;
		readonly StringWriter output = new StringWriter();
		readonly Commands commands;

		/// <summary>Starts the game on a fresh device; given an earlier game, starts it again on that device and server.</summary>
		public Game(Game earlier = null)
		{
			if (earlier == null)
			{
				Environment.SetEnvironmentVariable("ELLALOR_DATA_PATH", Directory.CreateTempSubdirectory("ellalor-test").FullName);
			}
			Engine.LogToConsole = false;
			Engine.Reset();
			WWW.baseAddress = earlier?.Server.BaseAddress;
			Server = earlier?.Server ?? Program.StartServer();
			Scenes.Register();
			commands = new Commands(output);
			Engine.LoadScene("main");
			Assert.True(Engine.RunUntil(() => MainUI != null && (MainUI.button_googlelogin.interactable || MainUI.button_start.interactable) && PlayerManager.Instance != null, 10));
			Run("wait 2");
		}

		public MainUIManager MainUI => UnityEngine.Object.FindObjectOfType<MainUIManager>();
		public LobbyUIManager LobbyUI => UnityEngine.Object.FindObjectOfType<LobbyUIManager>();
		public PlayManager Play => UnityEngine.Object.FindObjectOfType<PlayManager>();

		/// <summary>Runs host commands, one a line, and returns what they printed.</summary>
		public string Run(params string[] lines)
		{
			output.GetStringBuilder().Clear();
			foreach (string line in lines)
			{
				commands.Run(line);
			}
			return output.ToString().Trim();
		}

		public string Show(string path) => Run("show " + path);

		/// <summary>Signs in with Google, agrees, names the player, hires the first unit and enters the lobby.</summary>
		public Game NewPlayerInLobby(string name = "Ella")
		{
			NewPlayer(name);
			Run("press HirePanel.button_hire", "press MainUIManager.button_start", "wait 3");
			Assert.Equal("lobby", Engine.ActiveScene);
			return this;
		}

		/// <summary>Logs out from the lobby and signs in again, so the game loads the player from the server anew.</summary>
		public void Relogin()
		{
			Run("press LobbyUIManager.button_playerpanel", "press PlayerPanel.button_logout", "wait 2",
				"press MainUIManager.button_googlelogin", "wait 2", "press MainUIManager.button_start", "wait 3");
			Assert.Equal("lobby", Engine.ActiveScene);
		}

		public void NewPlayer(string name = "Ella")
		{
			Run("press MainUIManager.button_googlelogin",
				"toggle AgreePanel.toggle_termsofservice on",
				"toggle AgreePanel.toggle_privacy on",
				"press AgreePanel.button_confirm",
				"type MainUIManager.input_playername " + name,
				"press MainUIManager.button_playerconfirm");
		}

		/// <summary>Exceptions thrown by game code so far.</summary>
		public string Errors => string.Join("\n", Engine.Errors.Select(e => e.ToString()));

		public void Dispose()
		{
			Engine.Reset();
			WWW.baseAddress = null;
			Server.Dispose();
		}
	}
}
