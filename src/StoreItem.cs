/*
 * Shows one store tile: quantity, preview, optional sale banner and a price for the selected
 * currency. ShowCurrency sets grind, premium or energy mode. UpdatePrice stores incoming prices by
 * comparing against the platform-formatted ids from SetMtxIdentifiers, so those ids must be set
 * first. While the active currency's price is missing, Update cycles dots in the price label every
 * quarter second. GetMTX returns the purchase id only when the active currency's price has
 * arrived, or in energy mode.
 */
using UnityEngine;
using System;

public class StoreItem : MonoBehaviour 
{
	private const float _updateDelay = 0.25f;

	public UILabel oQuantity;
	public UILabel oPrice;
	public UILabel oPremiumPrice;
	public UITexture oPreview;
	public UILabel oSale;
	public UISprite oSale1Line;
	public UISprite oSale2Lines;
	public UISprite oCurrencyIcon;

	private string _mtxId;
	private string _grindId;
	private string _premiumId;

	private bool _isGrind;
	private bool _isPremium;
	private bool _grindUpToDate;
	private bool _premiumUpToDate;
	private float _nextUpdate;

	private string _grindPrice = "...";
	private string _premiumPrice = "...";

//==============================================================================

	private void Start()
	{
	}
	
	private void Update()
	{
		// The dots are animated only while the currently shown currency still lacks its price.
		bool updateReady = (!_grindUpToDate && _isGrind) || (!_premiumUpToDate && _isPremium);
		if (updateReady)
		{
			if (_nextUpdate < Time.time)
			{
				// The text cycles "." to ".." to "..." and back. Any other text, such as a price,
				// becomes ".".
				string dots = oPrice.text;
				if (dots == ".")
					dots = "..";
				else if (dots == "..")
					dots = "...";
				else
					dots = ".";
				oPrice.text = dots;
				
				_nextUpdate = Time.time + _updateDelay;
			}
		}
		
		// Sale text with a line break is fetched again from MTXManager every frame. Single-line
		// sale text is not.
		if(oSale.text.Contains("\n"))
		{
			// Update based on promotion.
			SetSaleInfo(MTXManager.GetInstance().GetSaleText(_mtxId, false));
		}
	}

	public void SetMtxIdentifiers(string grind, string premium)
	{
		_grindId = grind;
		_premiumId = premium;
	}

	public void UpdateInfo(string mtx, string price, Texture2D preview, string sale)
	{
		int quantity = StoreKitListener.GetQuantity(mtx);

		oQuantity.text = Utils.FormatLargeInteger(quantity);
		oPreview.mainTexture = preview;
		
		_mtxId = mtx;
		SetSaleInfo(sale);
	}
	
	private void SetSaleInfo(string sale)
	{
		if(sale != null)
		{
			oSale.text = sale;
			
			// Two-line text uses the taller banner sprite, and one-line text uses the short one.
			bool twoLines = oSale.text.Contains("\n");
			oSale1Line.enabled = !twoLines;
			oSale2Lines.enabled = twoLines;
			oSale.gameObject.SetActive(true);
		}
		else
		{
			// With no sale the banner object is hidden entirely.
			oSale.text = sale;
			oSale.gameObject.SetActive(false);
		}
	}

	public string GetMTX()
	{
		if (_isGrind && _grindUpToDate)
		{
			return _mtxId;
		}
		else if (_isPremium && _premiumUpToDate)
		{
			return _mtxId;
		}
		else if (!_isGrind && !_isPremium)
		{
			// This is for energy. This would fire when Internet is not available.
			return _mtxId;
		}
		return null;
	}
	
	public void UpdatePrice(string mtx, string price)
	{
		// One incoming price can match both ids, and then both are marked up to date.
		string grindId = StoreKitListener.FormatItemForPlatform(_grindId);
		if (mtx == grindId)
		{
			_grindUpToDate = true;
			_grindPrice = price;
			// The price shows only when its currency is active. Otherwise it is kept for
			// ShowCurrency.
			if (_isGrind)
				oPrice.text = price;
		}
		
		string premiumId = StoreKitListener.FormatItemForPlatform(_premiumId);
		if (mtx == premiumId)
		{
			_premiumUpToDate = true;
			_premiumPrice = price;
			if (_isPremium)
				oPrice.text = price;
		}
	}
	
	public void SetEnergyPrice(string price)
	{
		oPremiumPrice.text = price;
	}
	
	public void ShowCurrency(bool premium, bool energy)
	{
		// Energy mode clears both flags, shows the currency icon and the energy price, and hides
		// the main price. Premium without energy selects premium mode.
		_isGrind = !premium && !energy;
		_isPremium = premium && !energy;
		
		oCurrencyIcon.enabled = energy;
		oPremiumPrice.enabled = energy;
		
		// A price that arrived earlier is shown at once. If none has arrived, Update keeps
		// animating the dots.
		if (_isGrind && _grindUpToDate)
			oPrice.text = _grindPrice;
		if (_isPremium && _premiumUpToDate)
			oPrice.text = _premiumPrice;
		
		oPrice.enabled = !energy;
	}
	
}
