// Stand-in for the in-app billing plugin (IAP, IAPProduct, GooglePurchase). Product data answers the requested
// SKUs that the store console's catalogue (Catalogue.txt) lists; every purchase answers unpaid unless a test's own
// call sets PurchaseSucceeds. Answers come on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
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
	static List<IAPProduct> _catalogue;
	public static List<string> Purchases = new List<string>();
	public static List<GooglePurchase> androidPurchasedItems = new List<GooglePurchase>();

	public static void init(string androidPublicKey)
	{
		Debug.Log("IAP: init");
		Engine.Post(() => GoogleIABManager.OnBillingSetup(androidPublicKey));
	}

	static List<IAPProduct> Catalogue
	{
		get
		{
			if (_catalogue == null)
			{
				_catalogue = new List<IAPProduct>();
				using (StreamReader reader = new StreamReader(typeof(IAP).Assembly.GetManifestResourceStream("Billing.Catalogue.txt")))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						string[] fields = line.Split('\t');
						if (line.StartsWith("#") || fields.Length < 4)
						{
							continue;
						}
						IAPProduct product = new IAPProduct();
						product.productId = fields[0];
						product.price = fields[1];
						product.currencyCode = fields[2];
						product.formattedPrice = fields[3];
						_catalogue.Add(product);
					}
				}
			}
			return _catalogue;
		}
	}

	/// <summary>
	/// iosProductIdentifiers is ignored and only androidSkus found in the catalogue come back,
	/// whereas the plugin asks the platform store.
	/// </summary>
	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
	{
		List<IAPProduct> found = Catalogue.FindAll(p => Array.IndexOf(androidSkus, p.productId) >= 0);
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

	/// <summary>
	/// No store dialog or payment takes place: unlike the plugin, which waits for the store's
	/// answer, the result depends only on PurchaseSucceeds and the catalogue.
	/// </summary>
	static void Purchase(string productId, Action<bool, string> completionHandler, bool keep)
	{
		Purchases.Add(productId);
		string error = null;
		if (!PurchaseSucceeds)
		{
			error = "Purchase not paid";
		}
		else if (!Catalogue.Exists(p => p.productId == productId))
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
