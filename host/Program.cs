// The start: does Unity's part and no more. Starts the game server stand-in on a free loopback port (unless
// ELLALOR_WWW_BASE names one), points WWW at it, loads the first scene ("splash") and runs frames between typed commands
// read from standard input, or from the file given as the first argument.
using System;
using System.IO;
using UnityEngine;

namespace EllaLor.Host
{
	public static class Program
	{
		/// <summary>Starts the server stand-in unless a base address is set, asking for the client version ELLALOR_REQUIRED_CLIENT_VERSION
		/// names (if set); returns it (null when not started here).</summary>
		public static Server.GameServer StartServer()
		{
			if (!string.IsNullOrEmpty(WWW.baseAddress))
			{
				return null;
			}
			Server.GameServer server = Server.GameServer.Start(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "zentabex.sql"));
			server.RequiredClientVersion = Environment.GetEnvironmentVariable("ELLALOR_REQUIRED_CLIENT_VERSION");
			WWW.baseAddress = server.BaseAddress;
			return server;
		}

		public static int Main(string[] args)
		{
			using (Server.GameServer server = StartServer())
			{
				Console.WriteLine("game server at " + WWW.baseAddress);
				Scenes.Register();
				Engine.LoadScene("splash");
				Engine.Run(1f);
				Commands commands = new Commands(Console.Out);
				TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
				Console.WriteLine("type 'help' for the commands");
				string line;
				while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
				{
					if (!commands.Run(line))
					{
						break;
					}
				}
			}
			return 0;
		}
	}
}
