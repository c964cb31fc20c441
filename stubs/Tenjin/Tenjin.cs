// Stand-in for the Tenjin attribution SDK: once connected, records and prints what the game sends it.
using System.Collections.Generic;
using UnityEngine;

public class Tenjin
{
	public class TenjinTransaction
	{
		public string productId;
		public string currencyCode;
	}

	static Dictionary<string, Tenjin> _instances = new Dictionary<string, Tenjin>();

	public static List<string> Events = new List<string>();
	public static List<TenjinTransaction> Transactions = new List<TenjinTransaction>();

	bool _connected;

	public static Tenjin getInstance(string apiKey)
	{
		Tenjin instance;
		if (!_instances.TryGetValue(apiKey, out instance))
		{
			instance = new Tenjin();
			_instances[apiKey] = instance;
		}
		return instance;
	}

	public void Connect()
	{
		_connected = true;
		Debug.Log("Tenjin: Connect");
	}

	public void SendEvent(string eventName)
	{
		if (!_connected)
		{
			Debug.Log("Tenjin: not connected, dropped " + eventName);
			return;
		}
		Events.Add(eventName);
		Debug.Log("Tenjin: SendEvent " + eventName);
	}

	/// <summary>
	/// Events and transactions are only kept in the static lists and printed, never sent; quantity
	/// and unitPrice are printed but not stored.
	/// </summary>
	public void Transaction(string productId, string currencyCode, int quantity, double unitPrice)
	{
		if (!_connected)
		{
			Debug.Log("Tenjin: not connected, dropped " + productId);
			return;
		}
		TenjinTransaction t = new TenjinTransaction();
		t.productId = productId;
		t.currencyCode = currencyCode;
		Transactions.Add(t);
		Debug.Log("Tenjin: Transaction " + productId + " " + quantity + " x " + unitPrice + " " + currencyCode);
	}
}
