// Stand-in for the Tenjin attribution SDK: records and prints what the game sends it.
using System.Collections.Generic;
using UnityEngine;

public class Tenjin
{
	public class TenjinTransaction
	{
		public string productId;
		public string currencyCode;
		public int quantity;
		public double unitPrice;
	}

	static Dictionary<string, Tenjin> _instances = new Dictionary<string, Tenjin>();

	public static List<string> Events = new List<string>();
	public static List<TenjinTransaction> Transactions = new List<TenjinTransaction>();

	public string apiKey;
	public bool connected;

	public static Tenjin getInstance(string apiKey)
	{
		Tenjin instance;
		if (!_instances.TryGetValue(apiKey, out instance))
		{
			instance = new Tenjin();
			instance.apiKey = apiKey;
			_instances[apiKey] = instance;
		}
		return instance;
	}

	public void Connect()
	{
		connected = true;
		Debug.Log("Tenjin: Connect " + apiKey);
	}

	public void SendEvent(string eventName)
	{
		Events.Add(eventName);
		Debug.Log("Tenjin: SendEvent " + eventName);
	}

	public void Transaction(string productId, string currencyCode, int quantity, double unitPrice)
	{
		TenjinTransaction t = new TenjinTransaction();
		t.productId = productId;
		t.currencyCode = currencyCode;
		t.quantity = quantity;
		t.unitPrice = unitPrice;
		Transactions.Add(t);
		Debug.Log("Tenjin: Transaction " + productId + " " + quantity + " x " + unitPrice + " " + currencyCode);
	}
}
