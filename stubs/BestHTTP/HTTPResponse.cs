// Stand-in for BestHTTP's HTTPResponse (the HTTP client plugin): status, message and body of an answer.
using System.Text;
using UnityEngine;

namespace BestHTTP
{
	public class HTTPResponse
	{
		private Texture2D _texture;

		public int StatusCode { get; private set; }
		public string Message { get; private set; }
		public byte[] Data { get; private set; }

		/// <summary>The bucket's GETs, the only requests that ask, answer 200 when the file is there.</summary>
		public bool IsSuccess
		{
			get { return StatusCode == 200; }
		}

		public string DataAsText
		{
			get { return Data == null ? null : Encoding.UTF8.GetString(Data).TrimStart('\uFEFF'); }
		}

		public Texture2D DataAsTexture2D
		{
			get
			{
				if (_texture == null && Data != null)
				{
					_texture = new Texture2D(1, 1);
					_texture.LoadImage(Data);
				}
				return _texture;
			}
		}

		public HTTPResponse(int statusCode, string message, byte[] data)
		{
			StatusCode = statusCode;
			Message = message;
			Data = data;
		}
	}
}
