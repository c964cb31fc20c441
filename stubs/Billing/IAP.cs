// Stand-in for the in-app billing plugin (IAP, IAPProduct, GooglePurchase). A purchase answers unpaid and
// the product data is empty unless a test sets PurchaseSucceeds / Products itself. Answers come on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class IAPProduct
{
	public string productId;
	public string price;
	public string currencyCode;
	public string formattedPrice;
}

public class GooglePurchase
{
	public string productId;
}

public static class IAP
{
	public static bool PurchaseSucceeds = false;
	public static List<IAPProduct> Products = new List<IAPProduct>();
	public static List<string> Purchases = new List<string>();
	public static List<GooglePurchase> androidPurchasedItems = new List<GooglePurchase>();
	public static string LicenseKey;

	public static void init(string androidPublicKey)
	{
		LicenseKey = androidPublicKey;
		Debug.Log("IAP: init");
		Engine.Post(() => GoogleIABManager.OnBillingSetup(androidPublicKey));
	}

	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
	{
		List<IAPProduct> found = Products.FindAll(p => Array.IndexOf(androidSkus, p.productId) >= 0);
		Debug.Log("IAP: requestProductData " + string.Join(",", androidSkus) + " -> " + found.Count + " products");
		Engine.Post(() => completionHandler(found));
	}

	public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
	{
		Purchase(productId, completionHandler, false);
	}

	public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
	{
		Purchase(productId, completionHandler, true);
	}

	static void Purchase(string productId, Action<bool, string> completionHandler, bool keep)
	{
		Purchases.Add(productId);
		string error = null;
		if (!PurchaseSucceeds)
		{
			error = "Purchase not paid";
		}
		else if (!Products.Exists(p => p.productId == productId))
		{
			error = "Item unavailable: " + productId;
		}
		else if (keep)
		{
			GooglePurchase purchase = new GooglePurchase();
			purchase.productId = productId;
			androidPurchasedItems.Add(purchase);
		}
		Debug.Log("IAP: purchase " + productId + " -> " + (error == null ? "paid" : error));
		Engine.Post(() => completionHandler(error == null, error));
	}
}
