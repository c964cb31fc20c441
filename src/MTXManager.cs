/*
 * Loads per-item sale definitions from an asset bundle and works out which sale, if any, applies
 * to an item at the game clock's current time. BeginInitialization requests the "MTX" text asset.
 * Either callback reports readiness, but only the success path fills _mtx. GetCurrentSaleInfo
 * picks one active sale whose window contains GameState's Now. GetSaleText turns that sale into
 * display text with a countdown, and IsAvailableNow uses it to gate items marked limited-time.
 * Until the asset has loaded, every query acts as if there are no sales.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MTXManager : BaseManager
{
	private static MTXManager _instance = null;

	/// <summary>
	/// Deserialized sale table. It stays null until DefinitionsSuccess runs, and it stays null
	/// after a failed load.
	/// </summary>
	private MTXManager.mtxSettings	_mtx;

	public class mtxSettings
	{
		/// <summary>
		/// Keyed by the item string passed to GetCurrentSaleInfo and IsAvailableNow.
		/// </summary>
		public Dictionary<string, MTXManager.SaleList> sales;
	}

	public class SaleList
	{
		public bool limitedTimeOnly;
		public MTXManager.SaleDef[] sales;
	}

	public class SaleDef
	{
		/// <summary>
		/// GetCurrentSaleInfo skips inactive definitions whatever their dates are.
		/// </summary>
		public bool active = true;
		/// <summary>
		/// Parsed by Utils.ParseDateTime. An open start is DateTime.MinValue and an open end is
		/// DateTime.MaxValue, and the sale scoring tests for exactly these values.
		/// </summary>
		public string startDate;
		public string endDate;
		public int percentOff;
		public int salePrice;
	}

	protected MTXManager()
	{
	}

	public static string GetReceipt()
	{
		return "RECEIPT_KEY_PLACEHOLDER";
	}

	public static MTXManager GetInstance()
	{
		return MTXManager._instance;
	}

	protected void Awake()
	{
		// Keeps the first instance and destroys the whole game object of any later one.
		// GetInstance returns null until some instance has run Awake.
		if (MTXManager._instance != null && MTXManager._instance != this)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			return;
		}
		MTXManager._instance = this;
	}

	public override void BeginInitialization()
	{
		base.BeginInitialization();
		// Both callbacks call ReadyToComplete, so initialization finishes even when the asset
		// can't be loaded. In that case _mtx stays null, and every item reads as having no sale
		// and being available.
		BundleManager.GetInstance().RequestAsync("economy", "MTX", typeof(TextAsset), new BundleManager.RequestSuccess(this.DefinitionsSuccess), new BundleManager.RequestFailure(this.DefinitionsFailure), false, false);
	}

	private void DefinitionsFailure(int id, string bundle, string file, string error)
	{
		Debug.LogError("QuestManager: CRITICAL: unable to load definitions with error " + error);
		base.ReadyToComplete();
	}

	private void DefinitionsSuccess(int id, string bundle, string file, UnityEngine.Object asset)
	{
		TextAsset textAsset = (TextAsset)asset;
		this._mtx = ResourceManager.DeserializeFromBuffer<MTXManager.mtxSettings>(textAsset.text);
		base.ReadyToComplete();
	}

	public MTXManager.SaleDef GetCurrentSaleInfo(string item)
	{
		DateTime bestStart = DateTime.MinValue;
		DateTime bestEnd = DateTime.MaxValue;
		MTXManager.SaleDef result = null;
		// Starts at -1 so that the first in-window sale is always taken, even one that scores 0.
		int bestScore = -1;
		if (string.IsNullOrEmpty(item))
		{
			return null;
		}
		// _mtx is only assigned once the definitions load, so before then or after a failed load
		// there is no sale.
		if (this._mtx == null || this._mtx.sales == null)
		{
			return null;
		}
		if (!this._mtx.sales.ContainsKey(item))
		{
			return null;
		}
		MTXManager.SaleList saleList = this._mtx.sales[item];
		for (int i = 0; i < saleList.sales.Length; i++)
		{
			MTXManager.SaleDef saleDef = saleList.sales[i];
			if (saleDef.active)
			{
				DateTime start = DateTime.MinValue;
				DateTime end = DateTime.MaxValue;
				Utils.ParseDateTime(saleDef.startDate, out start, DateTime.MinValue);
				Utils.ParseDateTime(saleDef.endDate, out end, DateTime.MaxValue);
				// The window is inclusive at both ends.
				if (GameState.GetInstance().Now >= start && GameState.GetInstance().Now <= end)
				{
					// The score rates how bounded the window is: 0 for none, 1 for start only, 2
					// for end only, 3 for both. A higher score wins, so an end-only sale beats a
					// start-only one.
					int score = 0;
					if (start != DateTime.MinValue)
					{
						score++;
					}
					if (end != DateTime.MaxValue)
					{
						score += 2;
					}
					if (score > bestScore)
					{
						bestStart = start;
						bestEnd = end;
						bestScore = score;
						result = saleDef;
					}
					else if (score == bestScore)
					{
						// When two sales both score 0, the first one listed is kept.
						if (score == 0)
						{
							continue;
						}
						if (score == 2)
						{
							// Among end-only sales, the one ending soonest wins. For example, a
							// sale ending on the 3rd beats one ending on the 5th.
							if (end.CompareTo(bestEnd) < 0)
							{
								bestEnd = end;
								result = saleDef;
							}
						}
						else if (score == 1)
						{
							// Among start-only sales, the one that started most recently wins.
							if (start.CompareTo(bestStart) > 0)
							{
								bestStart = start;
								result = saleDef;
							}
						}
						else
						{
							// With both bounds, each branch below needs an earlier end, so the
							// sale ending soonest wins and its start is taken along with it.
							int startOrder = start.CompareTo(bestStart);
							int endOrder = end.CompareTo(bestEnd);
							if (startOrder > 0 && endOrder < 0)
							{
								bestStart = start;
								bestEnd = end;
								result = saleDef;
							}
							else if (endOrder < 0)
							{
								bestStart = start;
								bestEnd = end;
								result = saleDef;
							}
						}
					}
				}
			}
		}
		return result;
	}

	public string GetSaleText(string mtxItem, bool singleLine = false)
	{
		string result = null;
		MTXManager.SaleDef currentSaleInfo = this.GetCurrentSaleInfo(mtxItem);
		if (currentSaleInfo != null && currentSaleInfo.active)
		{
			DateTime start = DateTime.MinValue;
			DateTime end = DateTime.MaxValue;
			Utils.ParseDateTime(currentSaleInfo.startDate, out start, DateTime.MinValue);
			Utils.ParseDateTime(currentSaleInfo.endDate, out end, DateTime.MaxValue);
			if (start == DateTime.MinValue || GameState.GetInstance().Now >= start)
			{
				if (currentSaleInfo.percentOff > 0)
				{
					result = string.Format(Localization.Get("STR_PERCENT_OFF"), currentSaleInfo.percentOff);
				}
				// Example: percentOff 20, end 90 minutes away and singleLine true give the percent
				// text, a space, then FormatTime of 5400 seconds. If percentOff is 0, the
				// limited-time string is used in place of the percent text.
				if (end != DateTime.MaxValue && GameState.GetInstance().Now < end)
				{
					TimeSpan timeSpan = end - GameState.GetInstance().Now;
					if (currentSaleInfo.percentOff == 0)
					{
						result = Localization.Get("STR_LIMITED_TIME");
					}
					if (!singleLine)
					{
						result += "\n";
					}
					else
					{
						result += " ";
					}
					result += Utils.FormatTime(timeSpan.TotalSeconds, false);
				}
				else if (end != DateTime.MaxValue && GameState.GetInstance().Now >= end)
				{
					result = null;
				}
			}
		}
		return result;
	}

	public bool IsAvailableNow(string item)
	{
		// An item is always available if it isn't flagged limitedTimeOnly, isn't in the table, or
		// is queried before load. A flagged item is available only while GetCurrentSaleInfo finds
		// a sale for it.
		if (this._mtx != null && this._mtx.sales.ContainsKey(item) && this._mtx.sales[item].limitedTimeOnly)
		{
			return this.GetCurrentSaleInfo(item) != null;
		}
		return true;
	}
}
