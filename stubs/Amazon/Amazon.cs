// Stand-in for the AWS SDK for Unity's core (Amazon, Amazon.Runtime): regions, settings and credential/result types, no network.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Amazon
{
	public static class UnityInitializer
	{
		/// <summary>
		/// Nothing to attach: the stand-ins answer without the SDK's main-thread dispatcher.
		/// </summary>
		public static void AttachToGameObject(GameObject gameObject)
		{
		}
	}

	public static class AWSConfigs
	{
		public enum HttpClientOption
		{
			UnityWebRequest,
		}

		public static HttpClientOption HttpClient { get; set; }
	}

	public class RegionEndpoint
	{
		private static readonly Dictionary<string, RegionEndpoint> regions = new Dictionary<string, RegionEndpoint>();

		public static readonly RegionEndpoint APNortheast2 = GetBySystemName("ap-northeast-2");

		private RegionEndpoint(string systemName)
		{
			SystemName = systemName;
		}

		public string SystemName { get; private set; }

		public static RegionEndpoint GetBySystemName(string systemName)
		{
			if (!regions.TryGetValue(systemName, out RegionEndpoint region))
			{
				region = new RegionEndpoint(systemName);
				regions.Add(systemName, region);
			}
			return region;
		}

		public override string ToString()
		{
			return SystemName;
		}
	}
}

namespace Amazon.Runtime
{
	public abstract class AWSCredentials
	{
	}

	public class ImmutableCredentials
	{
		public ImmutableCredentials(string accessKey, string secretKey, string token)
		{
			AccessKey = accessKey;
			SecretKey = secretKey;
			Token = token;
		}

		public string AccessKey { get; private set; }
		public string SecretKey { get; private set; }
		public string Token { get; private set; }
	}

	public class AmazonServiceResult<TRequest, TResponse>
	{
		public AmazonServiceResult(TResponse response, Exception exception)
		{
			Response = response;
			Exception = exception;
		}

		public TResponse Response { get; private set; }
		public Exception Exception { get; private set; }
	}

	public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject);
}
