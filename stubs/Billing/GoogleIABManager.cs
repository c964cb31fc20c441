// Stand-in for the Google in-app billing event manager: tells the game whether billing is available
// (it is, once set up with a license key).
using System;

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;

	internal static void OnBillingSetup(string licenseKey)
	{
		if (string.IsNullOrEmpty(licenseKey))
		{
			if (billingNotSupportedEvent != null)
			{
				billingNotSupportedEvent("No license key");
			}
		}
		else if (billingSupportedEvent != null)
		{
			billingSupportedEvent();
		}
	}
}
