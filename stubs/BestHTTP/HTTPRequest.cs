// Stand-in for BestHTTP's HTTPRequest (the HTTP client plugin), over System.Net.Http.HttpClient.
// The callback runs on the engine's frame loop; a request that gets no answer calls back with a null
// response. Requests to the fixed S3 host go to the server stand-in named by the settings
// GAME_SERVER_HOST (default 127.0.0.1) and GAME_SERVER_PORT (default 8761).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Post,
		Put,
		Delete
	}

	public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

	public class HTTPRequest
	{
		private const string MappedHost = "s3.amazonaws.com";
		private static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = false }) { Timeout = Timeout.InfiniteTimeSpan };

		private Dictionary<string, string> _headers = new Dictionary<string, string>();

		private HTTPMethods _method;
		private OnRequestFinishedDelegate _callback;
		private int _sent;

		public Uri Uri { get; private set; }
		public byte[] RawData;
		public TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);
		public bool UseAlternateSSL;

		public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			_method = method;
			_callback = callback;
		}

		public void SetHeader(string name, string value)
		{
			_headers[name] = value;
		}

		/// <summary>Drops the answer of an earlier send, so the request can be sent again.</summary>
		public void Clear()
		{
			_sent++;
		}

		public HTTPRequest Send()
		{
			HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(_method.ToString().ToUpperInvariant()), Target(Uri));
			if (RawData != null)
			{
				message.Content = new ByteArrayContent(RawData);
			}
			foreach (KeyValuePair<string, string> header in _headers)
			{
				if (message.Headers.TryAddWithoutValidation(header.Key, header.Value))
				{
					continue;
				}
				if (message.Content != null)
				{
					message.Content.Headers.Remove(header.Key);
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			int sent = _sent, generation = Engine.Generation;
			Task.Run(() => Run(message, sent, generation));
			return this;
		}

		private async Task Run(HttpRequestMessage message, int sent, int generation)
		{
			HTTPResponse response = null;
			try
			{
				using (CancellationTokenSource cts = new CancellationTokenSource(ConnectTimeout + TimeSpan.FromSeconds(60)))
				using (HttpResponseMessage answer = await _client.SendAsync(message, cts.Token))
				{
					byte[] data = await answer.Content.ReadAsByteArrayAsync(cts.Token);
					response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, data);
				}
			}
			catch (Exception e)
			{
				Debug.Log("HTTPRequest: " + _method + " " + Uri + " failed: " + e.Message);
			}
			finally
			{
				message.Dispose();
			}
			Engine.Post(() =>
			{
				if (sent == _sent && generation == Engine.Generation && _callback != null)	// not for a game that was reset
				{
					_callback(this, response);
				}
			});
		}

		/// <summary>Points the fixed S3 host at the server stand-in; other addresses are left alone.</summary>
		private static Uri Target(Uri uri)
		{
			if (!string.Equals(uri.Host, MappedHost, StringComparison.OrdinalIgnoreCase))
			{
				return uri;
			}
			string host = Engine.Setting("GAME_SERVER_HOST", "127.0.0.1");
			string port = Engine.Setting("GAME_SERVER_PORT", "8761");
			return new Uri("http://" + host + ":" + port + uri.PathAndQuery);
		}
	}
}
