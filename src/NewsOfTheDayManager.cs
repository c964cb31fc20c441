/*
 * Shows at most one downloaded news item per fetch, and each item only once per device. Start
 * counts app launches in PlayerPrefs. startDownload, called from elsewhere, fetches the news JSON
 * through a signed request, but only after enough launches and once the set delay since the last
 * successful fetch has passed. OnJSONRequestComplete picks the first unseen, active, in-date item
 * and stores its text and layout. It then either downloads the item's image or flags the item for
 * display at once. Update opens the "newsoftheday" screen once the UI reaches the main menu, and
 * that screen reads the stored text, rect and image through the public properties.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using Newtonsoft.Json;


public class NewsOfTheDayManager : MonoBehaviour
{
	private const string S3_FOLDER = "/news/";
	private const string S3_NEWS_JSON_URL = "/news/news2.json";
	/// <summary>
	/// When true, item selection ignores the active flag and the date range. Start resets it to
	/// false, so it only has an effect if set after Start has run.
	/// </summary>
	[Tooltip("Ignore date restrictions when running in the editor (KATSUDEV only).")]
	public bool IgnoreDatesInEditor;

	public class NewsImage
	{
		/// <summary>
		/// Position and size are copied into ImageOrigin and ImageSize. Width and height default to
		/// 400 when the JSON leaves them out.
		/// </summary>
		public string file = string.Empty;
		public int x;
		public int y;
		public int width = 400;
		public int height = 400;
	}

	public class NewsObject
	{
		public string id = string.Empty;
		public bool active;
		public string fromDateTime = string.Empty;
		public string toDateTime = string.Empty;
		public Dictionary<string, string> text;
		/// <summary>
		/// Read by the keys x, y, width and height. Each pair is used only when both of its keys
		/// are present.
		/// </summary>
		public Dictionary<string, int> rect;
		public NewsImage image;
	}

	public class NewsFile
	{
		public NewsObject[] news;
	}

	/// <summary>
	/// Set when content is ready and read by Update, which clears it after opening the screen.
	/// </summary>
	private bool _showNews;
	/// <summary>
	/// Set only in Start. startDownload does nothing while it is false.
	/// </summary>
	private bool _enoughAppStarts;
	private string _localizedText = string.Empty;
	private Rect _textRect = new Rect();
	private Texture2D _imageTexture2D;
	private Vector2 _imageOrigin = new Vector2(0, 0);
	private Vector2 _imageSize = new Vector2(0, 0);
	
	public string LocalizedText 
	{ 
		get { return _localizedText; }
	}

	public Rect TextRect 
	{ 
		get { return _textRect; }
	}

	public Vector2 ImageOrigin 
	{ 
		get { return _imageOrigin; }
	}

	public Vector2 ImageSize 
	{ 
		get { return _imageSize; }
	}

	public Texture2D ImageTexture2D 
	{ 
		get { return _imageTexture2D; }
	}

	protected NewsOfTheDayManager()
	{
	}

	private static NewsOfTheDayManager _instance = null;
	public static NewsOfTheDayManager GetInstance()
	{
		return _instance;
	}

	protected void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
	}

	public void startDownload()
	{
		if (!_enoughAppStarts)
		{
			return;
		}

		// Seconds since the Unix epoch, in local time, taken from the game clock.
		// PlayerPrefs.GetInt returns 0 for a missing key, so the first fetch is never delayed.
		// Example: a last fetch at 1000 with newsDelay 3600 means no request is sent until 4600.
		TimeSpan span = GameState.GetInstance().Now - new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
		int epochTimeSeconds = Convert.ToInt32(span.TotalSeconds);
		if (epochTimeSeconds < (PlayerPrefs.GetInt("NewsEpochTime") + GameSettings.GetInstance().newsDelay))
		{
			return;
		}

		Debug.Log("NOTD: starting download of news file from S3");
		AWSSigner aws = URLManager.GetAWSSigner();
		HTTPRequest request = aws.createHTTPRequest(HTTPMethods.Get, S3_NEWS_JSON_URL, OnJSONRequestComplete);
		request.Send();
	}

	private void Start()
	{
		int newsAppStarts = PlayerPrefs.GetInt("NewsAppStarts");
		newsAppStarts++;
		PlayerPrefs.SetInt("NewsAppStarts", newsAppStarts);
		// The counter persists across launches. With newsAppStartMin 3, the third launch is the
		// first one that allows a download.
		if (newsAppStarts >= GameSettings.GetInstance().newsAppStartMin)
		{
			_enoughAppStarts = true;
		}
		IgnoreDatesInEditor = false;
	}

	private void Update()
	{
		// Waits for the main menu state, then clears the flag so the screen opens only once.
		if (_showNews && UIController.GetInstance().currentState == UIController.State.InMainMenu)
		{
			UIController.GetInstance().MoveForward("newsoftheday");
			_showNews = false;
		}
	}

	private void OnJSONRequestComplete(HTTPRequest request, HTTPResponse response)
	{
		if (response != null)
		{
			// A 304 is handled like a 200 and its body is parsed.
			if (response.StatusCode == 200 || response.StatusCode == 304)
			{
				_showNews = false;
				NewsFile newsFile = JsonConvert.DeserializeObject<NewsFile>(response.DataAsText);
				if (newsFile != null)
				{
					TimeSpan span = GameState.GetInstance().Now - new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
					// The fetch time is stored as soon as the file parses, even if no item ends up
					// shown, so the delay in startDownload starts over.
					PlayerPrefs.SetInt("NewsEpochTime", Convert.ToInt32(span.TotalSeconds));
					Debug.Log("There are " + newsFile.news.Length + " news items in the news2.json file");

					NewsObject firstAvailableNews = null;
					for (int i = 0; i < newsFile.news.Length; i++)
					{
						// Any stored NewsID key marks the item as already shown, whatever its
						// value.
						if (!PlayerPrefs.HasKey("NewsID:" + newsFile.news[i].id))
						{
							if (IgnoreDatesInEditor || newsFile.news[i].active)
							{
								bool available = true;
								if (!IgnoreDatesInEditor)
								{
									if (!string.IsNullOrEmpty(newsFile.news[i].fromDateTime))
									{
										// Date bounds are compared with the system clock,
										// DateTime.Now, not the game clock used for the fetch
										// delay. An empty bound is open.
										DateTime from = DateTime.Parse(newsFile.news[i].fromDateTime, null, System.Globalization.DateTimeStyles.AssumeLocal);
										if (from > System.DateTime.Now)
										{
											available = false;
										}
									}
									if (available && !string.IsNullOrEmpty(newsFile.news[i].toDateTime))
									{
										DateTime to = DateTime.Parse(newsFile.news[i].toDateTime, null, System.Globalization.DateTimeStyles.AssumeLocal);
										if (to < System.DateTime.Now)
										{
											available = false;
										}
									}
								}
								if (available)
								{
									firstAvailableNews = newsFile.news[i];
									// Only the first item that qualifies, in file order, is used.
									break;
								}
							}
						}
					}
					if (firstAvailableNews != null)
					{
						// The item is marked as seen before its image loads, so a failed image
						// download still keeps it from being offered again.
						PlayerPrefs.SetInt("NewsID:" + firstAvailableNews.id, 0);
						// Clears the previous item's text and texture so neither carries over.
						_localizedText = string.Empty;
						_imageTexture2D = null;
						// Falls back to the English entry, and then to empty text.
						if (firstAvailableNews.text != null && firstAvailableNews.text.ContainsKey(Localization.language))
						{
							_localizedText = firstAvailableNews.text[Localization.language];
						}
						else if (firstAvailableNews.text != null && firstAvailableNews.text.ContainsKey("English"))
						{
							_localizedText = firstAvailableNews.text["English"];
						}
						if (firstAvailableNews.rect != null && firstAvailableNews.rect.ContainsKey("x") && firstAvailableNews.rect.ContainsKey("y"))
						{
							_textRect.x = firstAvailableNews.rect["x"];
							_textRect.y = firstAvailableNews.rect["y"];
						}
						else
						{
							_textRect.x = 0;
							_textRect.y = 0;
						}
						if (firstAvailableNews.rect != null && firstAvailableNews.rect.ContainsKey("width") && firstAvailableNews.rect.ContainsKey("height"))
						{
							_textRect.width = firstAvailableNews.rect["width"];
							_textRect.height = firstAvailableNews.rect["height"];
						}
						else
						{
							// Default text box size, used when width or height is missing.
							_textRect.width = 720;
							_textRect.height = 400;
						}
						if (firstAvailableNews.image != null && !string.IsNullOrEmpty(firstAvailableNews.image.file))
						{
							_imageOrigin.x = firstAvailableNews.image.x;
							_imageOrigin.y = firstAvailableNews.image.y;
							_imageSize.x = firstAvailableNews.image.width;
							_imageSize.y = firstAvailableNews.image.height;
							AWSSigner aws = URLManager.GetAWSSigner();
							// The image path is the news folder plus the file name. Display waits
							// for OnImageRequestComplete.
							HTTPRequest imageRequest = aws.createHTTPRequest(HTTPMethods.Get, S3_FOLDER + firstAvailableNews.image.file, OnImageRequestComplete);
							imageRequest.Send();
						}
						else
						{
							// Without an image, the news is shown only if it has text.
							if (!string.IsNullOrEmpty(_localizedText))
							{
								_showNews = true;
							}
							else
							{
								Debug.LogError("NOTD: No text to display in news2.json and no image file referenced.");
							}
						}
					}
					else
					{
						if (newsFile.news.Length > 0)
						{
							Debug.Log("NOTD: None of the news items in news2.json are active or in their date range");
						}
					}
				}
				else
				{
					Debug.LogError("NOTD: Error parsing news2.json file.");
				}
			}
			else
			{
				Debug.Log("NOTD: Response code " + response.StatusCode + " when downloading news from S3.");
			}
		}
		else
		{
			Debug.Log("NOTD: S3 could not be reached for downloading news.");
		}
	}


	private void OnImageRequestComplete(HTTPRequest request, HTTPResponse response)
	{
		if (response != null)
		{
			if (response.StatusCode == 200 || response.StatusCode == 304)
			{
				// Only a successful image download sets _showNews here. If the image fails,
				// nothing is shown even when text exists.
				_imageTexture2D = response.DataAsTexture2D;
				_showNews = true;
			}
			else
			{
				Debug.Log("NOTD: Response code " + response.StatusCode + " when downloading news image file from S3.");
			}
		}
		else
		{
			Debug.Log("NOTD: S3 could not be reached for downloading news image fle.");
		}
	}
}
