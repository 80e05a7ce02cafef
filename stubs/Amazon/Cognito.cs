// Stand-in for Amazon Cognito (Amazon.CognitoIdentity, Amazon.CognitoSync): fresh random credentials and an identity id
// derived from the login, so the same user keeps one identity; no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Amazon.CognitoIdentity;
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
	public class AmazonCognitoIdentityResult<T>
	{
		public AmazonCognitoIdentityResult(T response, Exception exception)
		{
			Response = response;
			Exception = exception;
		}

		public T Response { get; private set; }
		public Exception Exception { get; private set; }
	}

	public delegate void AmazonCognitoIdentityCallback<T>(AmazonCognitoIdentityResult<T> result);

	/// <summary>
	/// Holds the logins; the identity id is "region:GUID", the GUID hashed from the logins (provider and token).
	/// </summary>
	public class CognitoAWSCredentials : AWSCredentials
	{
		private readonly RegionEndpoint region;
		private readonly SortedDictionary<string, string> logins = new SortedDictionary<string, string>(StringComparer.Ordinal);

		public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
		{
			this.region = region;
		}

		public string GetIdentityId()
		{
			string login = string.Join("\n", logins.Select(l => l.Key + "=" + l.Value));
			return region.SystemName + ":" + new Guid(MD5.HashData(Encoding.UTF8.GetBytes(login)));
		}

		/// <summary>
		/// Nothing is cached here: each fetch gives fresh credentials and the id follows the logins.
		/// </summary>
		public void Clear()
		{
		}

		public void AddLogin(string providerName, string token)
		{
			logins[providerName] = token;
		}

		public void RemoveLogin(string providerName)
		{
			logins.Remove(providerName);
		}

		/// <summary>
		/// Calls back at once with fresh random credentials.
		/// </summary>
		public void GetCredentialsAsync(AmazonCognitoIdentityCallback<ImmutableCredentials> callback)
		{
			ImmutableCredentials credentials = new ImmutableCredentials(
				"ASIA" + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)),
				Convert.ToBase64String(RandomNumberGenerator.GetBytes(30)),
				Convert.ToBase64String(RandomNumberGenerator.GetBytes(96)));
			callback(new AmazonCognitoIdentityResult<ImmutableCredentials>(credentials, null));
		}
	}
}

namespace Amazon.CognitoIdentity.Model
{
	/// <summary>
	/// Placeholder: the game imports this namespace and uses nothing of it.
	/// </summary>
	internal static class NamespacePlaceholder
	{
	}
}

namespace Amazon.CognitoSync
{
	public class AmazonCognitoSyncConfig
	{
		public RegionEndpoint RegionEndpoint { get; set; }
	}
}

namespace Amazon.CognitoSync.SyncManager
{
	/// <summary>
	/// Created by the game and never asked to sync.
	/// </summary>
	public class CognitoSyncManager
	{
		public CognitoSyncManager(CognitoAWSCredentials cognitoCredentials, AmazonCognitoSyncConfig config)
		{
		}
	}

	public class Record
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}

	public class SyncSuccessEventArgs : EventArgs
	{
		public List<Record> UpdatedRecords { get; set; }
	}

	public class SyncFailureEventArgs : EventArgs
	{
		public Exception Exception { get; set; }
	}
}

namespace Amazon.CognitoSync.SyncManager.Internal
{
	/// <summary>
	/// Placeholder: the game imports this namespace and uses nothing of it.
	/// </summary>
	internal static class NamespacePlaceholder
	{
	}
}
