// Stand-in for the Facebook SDK (Facebook.Unity): signs in the one local user, with no network, and keeps the login in the data
// folder until logout.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using StandIns;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	/// <summary>
	/// A successful answer: ResultDictionary, and the same as JSON in RawResult.
	/// </summary>
	internal class Result : ILoginResult, IGraphResult
	{
		public Result(IDictionary<string, object> resultDictionary)
		{
			ResultDictionary = resultDictionary;
			RawResult = JsonConvert.SerializeObject(resultDictionary);
		}

		public string Error { get { return null; } }
		public bool Cancelled { get { return false; } }
		public string RawResult { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
	}

	public class AccessToken
	{
		/// <summary>Kept on the device (the data folder), as the SDK keeps it, until logout: the login's user name.</summary>
		static string TokenFile { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "facebook_login"); } }

		public static AccessToken CurrentAccessToken
		{
			get
			{
				if (!File.Exists(TokenFile))
				{
					return null;
				}
				string user = File.ReadAllText(TokenFile);
				return new AccessToken { TokenString = "fb-token-" + user, UserId = "fb-" + user };
			}
		}

		internal static void Keep(string user)
		{
			if (user == null)
			{
				File.Delete(TokenFile);
			}
			else
			{
				File.WriteAllText(TokenFile, user);
			}
		}

		public string TokenString { get; internal set; }
		public string UserId { get; internal set; }
	}

	/// <summary>
	/// Init and login answer at once; the login is the local user's (ids and token derived from the user's name).
	/// </summary>
	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(string appId, string clientToken, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests,
			string authResponse, string javascriptSDKLocale, HideUnityDelegate onHideUnity, InitDelegate onInitComplete)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			AccessToken.Keep(LocalUser.Name);
			callback?.Invoke(new Result(new Dictionary<string, object>
			{
				{ "access_token", AccessToken.CurrentAccessToken.TokenString },
				{ "user_id", AccessToken.CurrentAccessToken.UserId },
			}));
		}

		/// <summary>
		/// Answers the "me" query with the local user's id, first_name and email.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			string user = LocalUser.Name;
			callback?.Invoke(new Result(new Dictionary<string, object>
			{
				{ "id", "fb-" + user },
				{ "first_name", user },
				{ "email", user + "@example.com" },
			}));
		}

		public static void LogOut()
		{
			AccessToken.Keep(null);
		}
	}

	public static class Utilities
	{
		/// <summary>
		/// True only if the key exists and its value is a T.
		/// </summary>
		public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
		{
			if (dictionary != null && dictionary.TryGetValue(key, out object found) && found is T typed)
			{
				value = typed;
				return true;
			}
			value = default(T);
			return false;
		}
	}
}
