// Stand-in for Unity's WWW (URL loader): file:// URLs are read from disk, http(s) URLs go through the
// BestHTTP stand-in. `yield return www` waits until it is done.
using System;
using System.IO;
using System.Text;
using BestHTTP;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private byte[] _bytes;
		private AssetBundle _assetBundle;

		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = LocalPath(url);
				if (File.Exists(path))
				{
					_bytes = File.ReadAllBytes(path);
				}
				else
				{
					error = "no file " + path;
				}
				isDone = true;
				return;
			}
			new HTTPRequest(new Uri(url), HTTPMethods.Get, OnFinished).Send();
		}

		private void OnFinished(HTTPRequest request, HTTPResponse response)
		{
			if (response == null)
			{
				error = "no answer from " + url;
			}
			else if (!response.IsSuccess)
			{
				error = response.StatusCode + " " + response.Message;
			}
			else
			{
				_bytes = response.Data;
			}
			isDone = true;
		}

		/// <summary>"file:///" + "/abs/path" gives "/abs/path"; "file:///C:/x" gives "C:/x".</summary>
		private static string LocalPath(string url)
		{
			string path = url.Substring("file://".Length);
			while (path.StartsWith("//"))
			{
				path = path.Substring(1);
			}
			if (path.Length > 2 && path[0] == '/' && path[2] == ':')
			{
				path = path.Substring(1);
			}
			return path;
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public float progress
		{
			// Jumps from 0 to 1, unlike Unity's WWW, which reports fractional progress while
			// downloading.
			get { return isDone ? 1f : 0f; }
		}

		public byte[] bytes
		{
			get { return _bytes ?? new byte[0]; }
		}

		public string text
		{
			get { return _bytes == null ? string.Empty : Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); }
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (_assetBundle == null && _bytes != null)
				{
					_assetBundle = AssetBundle.FromBytes(_bytes, Path.GetFileName(url));
				}
				return _assetBundle;
			}
		}

		public void Dispose()
		{
			_bytes = null;
		}
	}
}
