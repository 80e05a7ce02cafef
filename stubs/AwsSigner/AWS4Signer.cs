// Replacement for the AWS Signature V4 request signer the game imports: computes the real SigV4 Authorization value
// (written from the AWS Signature Version 4 specification).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace com.guywald.examples.unity.awsv4signer.AWSSigners
{
	/// <summary>
	/// The parts of a SigV4 signature common to every request: endpoint, method, service, region and the hashing.
	/// </summary>
	public abstract class AWS4SignerBase
	{
		private const string Scheme = "AWS4";
		private const string Algorithm = "HMAC-SHA256";
		private const string Terminator = "aws4_request";

		public static HashAlgorithm CanonicalRequestHashAlgorithm = SHA256.Create();

		/// <summary>
		/// The clock the signature's date comes from; a test may fix it to check a published test vector.
		/// </summary>
		public static Func<DateTime> UtcNow = () => DateTime.UtcNow;

		public Uri EndpointUri { get; set; }
		public string HttpMethod { get; set; }
		public string Service { get; set; }
		public string Region { get; set; }

		public static string ToHexString(byte[] data, bool lowercase)
		{
			string hex = Convert.ToHexString(data);
			return lowercase ? hex.ToLowerInvariant() : hex;
		}

		/// <summary>
		/// The Authorization value for the headers present now; adds X-Amz-Date and Host to them first.
		/// </summary>
		protected string Sign(IDictionary<string, string> headers, string queryParameters, string bodyHash, string accessKey, string secretKey)
		{
			DateTime now = UtcNow();
			string dateTime = now.ToString("yyyyMMdd'T'HHmmss'Z'");
			string date = now.ToString("yyyyMMdd");
			headers["X-Amz-Date"] = dateTime;
			headers["Host"] = EndpointUri.IsDefaultPort ? EndpointUri.Host : EndpointUri.Host + ":" + EndpointUri.Port;

			List<KeyValuePair<string, string>> sorted = headers
				.Select(h => new KeyValuePair<string, string>(h.Key.ToLowerInvariant(), h.Value))
				.OrderBy(h => h.Key, StringComparer.Ordinal)
				.ToList();
			StringBuilder canonicalHeaders = new StringBuilder();
			foreach (KeyValuePair<string, string> h in sorted)
			{
				canonicalHeaders.Append(h.Key).Append(':').Append(string.Join(" ", h.Value.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries))).Append('\n');
			}
			string signedHeaders = string.Join(";", sorted.Select(h => h.Key));

			string canonicalRequest = HttpMethod + "\n"
				+ CanonicalUri(EndpointUri) + "\n"
				+ queryParameters + "\n"
				+ canonicalHeaders + "\n"
				+ signedHeaders + "\n"
				+ bodyHash;

			string scope = date + "/" + Region + "/" + Service + "/" + Terminator;
			string stringToSign = Scheme + "-" + Algorithm + "\n"
				+ dateTime + "\n"
				+ scope + "\n"
				+ ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(canonicalRequest)), true);

			byte[] key = Hmac(Encoding.UTF8.GetBytes(Scheme + secretKey), date);
			key = Hmac(key, Region);
			key = Hmac(key, Service);
			key = Hmac(key, Terminator);
			string signature = ToHexString(Hmac(key, stringToSign), true);

			return Scheme + "-" + Algorithm + " Credential=" + accessKey + "/" + scope
				+ ", SignedHeaders=" + signedHeaders + ", Signature=" + signature;
		}

		private static byte[] Hmac(byte[] key, string data)
		{
			return HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(data));
		}

		/// <summary>
		/// The URI-encoded path ("/" if empty), '/' and ':' kept: the same encoding as the game's
		/// AWSSignatureV4_S3_Sample.Util.HttpHelpers.UrlEncode(path, true), which lives in the game's assembly.
		/// </summary>
		private static string CanonicalUri(Uri endpoint)
		{
			string path = endpoint.AbsolutePath;
			if (string.IsNullOrEmpty(path))
			{
				return "/";
			}
			const string unreserved = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~/:";
			StringBuilder encoded = new StringBuilder(path.Length * 2);
			foreach (byte b in Encoding.UTF8.GetBytes(path))
			{
				if (unreserved.IndexOf((char)b) != -1)
				{
					encoded.Append((char)b);
				}
				else
				{
					encoded.Append('%').Append(b.ToString("X2"));
				}
			}
			return encoded.ToString();
		}
	}

	/// <summary>
	/// Signs a POST whose body hash the caller gives.
	/// </summary>
	public class AWS4SignerForPOST : AWS4SignerBase
	{
		public string ComputeSignature(IDictionary<string, string> headers, string queryParameters, string bodyHash, string accessKey, string secretKey)
		{
			return Sign(headers, queryParameters, bodyHash, accessKey, secretKey);
		}
	}
}
