// Stand-in helper for the sign-in stand-ins (Facebook, Google): the one local user they sign in.
using System;

namespace StandIns
{
	/// <summary>
	/// The local user's name, from the ELLALOR_USER setting (environment variable), "player" by default.
	/// </summary>
	internal static class LocalUser
	{
		public static string Name
		{
			get
			{
				string name = Environment.GetEnvironmentVariable("ELLALOR_USER");
				return string.IsNullOrEmpty(name) ? "player" : name;
			}
		}
	}
}
