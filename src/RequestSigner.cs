using System;
using System.Text;

using BestHTTP;

/// <summary>
/// Builds the requests to the game server: the server address, then path and query, with an
/// optional JSON body. The address comes from the settings GAME_SERVER_HOST and GAME_SERVER_PORT.
/// No signature is added. Requests are returned unsent.
/// </summary>
public class RequestSigner
{
	/// <summary>
	/// Seconds a request may wait for the server to answer.
	/// </summary>
	public static int _serverTimeout = 20;

	private static string ServerAddress()
	{
		string host = Environment.GetEnvironmentVariable("GAME_SERVER_HOST");
		string port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		return "http://" + (String.IsNullOrEmpty(host) ? "127.0.0.1" : host) + ":" + (String.IsNullOrEmpty(port) ? "8761" : port);
	}

	public static HTTPRequest createHTTPRequest(HTTPMethods method, string path, string query, OnRequestFinishedDelegate callback)
	{
		return createHTTPRequest(method, path, query, null, callback);
	}

	public static HTTPRequest createHTTPRequest(HTTPMethods method, string path, string query, string jsonBody, OnRequestFinishedDelegate callback)
	{
		string url = ServerAddress() + path;
		if (!String.IsNullOrEmpty(query))
		{
			url += "?" + query;
		}

		HTTPRequest request = new HTTPRequest(new Uri(url), method, callback);
		request.SetHeader("Accept", "application/json");
		if (jsonBody != null)
		{
			request.SetHeader("Content-Type", "application/json; charset=UTF-8");
			request.RawData = Encoding.UTF8.GetBytes(jsonBody);
		}
		request.ConnectTimeout = TimeSpan.FromSeconds(_serverTimeout);

		return request;
	}
}
