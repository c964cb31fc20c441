using System;
using UnityEngine;
using Prime31; //EtceteraAndroid

public class RemindersManager {
    //Constant Enums
    public const int ENERGY_FULL    = 1;

    //Constructor
    public RemindersManager() {}

    //Scheduling Functions
    public static void ScheduleEnergyReminder()
    {
        //NOTE: This guarantees there is only a single energy notifcaiton scheduled
        EtceteraAndroid.cancelNotification(ENERGY_FULL);

        TimeSpan rechargeTime = EnergyManager.GetInstance().timeToFullRecharge();
		// Fractional seconds are truncated, so 90.7 seconds schedules at 90.
		int timeSeconds = (int)rechargeTime.TotalSeconds;

        string title = Localization.Get("STR_NOTIFICATION_TITLE");
        string text = Localization.Get("STR_NOTIFICATION_ENERGY_FULL");

        string ticker = "energyFull";
        EtceteraAndroid.scheduleNotification(timeSeconds, title, text, text, ticker, ENERGY_FULL);
    }
}
