// Stand-in for the Google Sign-In plugin (namespace Google): signs in the one local user, with no network.
// GoogleSignInStatusCode, ISignInImpl and FutureAPIImpl<T> are declared by the game (src/Google/CrossPlatformValidator.cs).
using System;
using System.Threading.Tasks;
using StandIns;

namespace Google
{
	/// <summary>
	/// SignIn and SignInSilently give an already completed task holding the local user.
	/// </summary>
	public class GoogleSignIn
	{
		public static GoogleSignInConfiguration Configuration { get; set; }

		public static GoogleSignIn DefaultInstance { get; } = new GoogleSignIn();

		public Task<GoogleSignInUser> SignIn()
		{
			string user = LocalUser.Name;
			return Task.FromResult(new GoogleSignInUser
			{
				IdToken = "gg-token-" + user,
				UserId = "gg-" + user,
				Email = user + "@example.com",
			});
		}

		public Task<GoogleSignInUser> SignInSilently()
		{
			return SignIn();
		}

		public void SignOut()
		{
		}

		/// <summary>
		/// Status holds a GoogleSignInStatusCode value as int: that enum is declared in the game's assembly,
		/// which this one can't see. The stand-in never fails, so none is thrown.
		/// </summary>
		public class SignInException : Exception
		{
			public int Status { get; private set; }
		}
	}

	public class GoogleSignInConfiguration
	{
		public string WebClientId;
		public bool RequestIdToken;
		public bool RequestEmail;
		public bool UseGameSignIn;
	}

	public class GoogleSignInUser
	{
		public string IdToken { get; internal set; }
		public string UserId { get; internal set; }
		public string Email { get; internal set; }
	}

	/// <summary>
	/// Named only by the game's ISignInImpl.
	/// </summary>
	public class Future<T>
	{
	}
}
