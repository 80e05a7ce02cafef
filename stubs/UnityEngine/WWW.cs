// Stand-in for UnityEngine.WWW: real HTTP through a shared HttpClient, optionally redirected to a base address.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	/// <summary>
	/// Starts the request when constructed (POST when postData is given, else GET); a coroutine
	/// that yields it waits until the reply is in.
	/// </summary>
	public class WWW : CustomYieldInstruction
	{
		private static readonly HttpClient client = new HttpClient();

		/// <summary>
		/// When set (e.g. "http://127.0.0.1:5123"), every request goes to this scheme, host and
		/// port, keeping its own path and query. Starts from the ELLALOR_WWW_BASE environment variable.
		/// </summary>
		public static string baseAddress { get; set; } = Environment.GetEnvironmentVariable("ELLALOR_WWW_BASE");

		private volatile bool done;
		private readonly Task sending;
		private string errorText;
		private byte[] body = new byte[0];

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			sending = Task.Run(() => Send(url, postData, headers));
		}

		/// <summary>Null on success, else "code reason" or the transport error.</summary>
		public string error { get { return done ? errorText : null; } }

		public string text { get { return done ? Encoding.UTF8.GetString(body) : ""; } }

		/// <summary>
		/// The reply is awaited here (up to 30 s), so a request takes one frame whatever the machine's speed and runs
		/// stay deterministic.
		/// </summary>
		public override bool keepWaiting { get { sending.Wait(TimeSpan.FromSeconds(30)); return !done; } }

		public static string EscapeURL(string s)
		{
			return HttpUtility.UrlEncode(s, Encoding.UTF8);
		}

		private static string Redirect(string url)
		{
			if (string.IsNullOrEmpty(baseAddress))
			{
				return url;
			}
			Uri uri = new Uri(url);
			return baseAddress.TrimEnd('/') + uri.PathAndQuery;
		}

		private async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, Redirect(url));
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
				}
				bool hasContentType = false;
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> header in headers)
					{
						if (header.Key.StartsWith("content-", StringComparison.OrdinalIgnoreCase))
						{
							// HttpClient sets Content-Length itself.
							if (request.Content == null || header.Key.Equals("content-length", StringComparison.OrdinalIgnoreCase))
							{
								continue;
							}
							request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
							hasContentType |= header.Key.Equals("content-type", StringComparison.OrdinalIgnoreCase);
						}
						else
						{
							request.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
					}
				}
				if (request.Content != null && !hasContentType)
				{
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				using (HttpResponseMessage response = await client.SendAsync(request))
				{
					body = await response.Content.ReadAsByteArrayAsync();
					if (!response.IsSuccessStatusCode)
					{
						errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e)
			{
				errorText = e.Message;
			}
			done = true;
		}
	}
}
