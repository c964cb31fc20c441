/*
 * Shows an out-of-energy popup with yes, no and video choices. Each choice reports to the stored
 * callback once, clears it so it can't fire again, then has UIController unload the popup.
 */
using UnityEngine;
using BestHTTP;

public class EnergyOutPop : MonoBehaviour
{
    public delegate void EnergyOutCallback(Result result);

    public enum Result
    {
        YES,
        NO,
        VIDEO
    }

    public UIWidget oYesButton;
    public UIWidget oNoButton;
    public UIWidget oVideoButton;

    /// <summary>
    /// Set by the opener through SetCallback; null means no one listens.
    /// </summary>
    EnergyOutCallback Callback;

    public void SetCallback(EnergyOutCallback callback)
    {
        Callback = callback;
    }

    void ActionYes()
    {
        if (Callback != null)
        {
            Callback(Result.YES);
            Callback = null;
        }

        UIController.GetInstance().UnloadEnergyOut();
    }

    void ActionNo()
    {
        if (Callback != null)
        {
            Callback(Result.NO);
            Callback = null;
        }

        UIController.GetInstance().UnloadEnergyOut();
    }

    void ActionVideo()
    {
        if (Callback != null)
        {
            Callback(Result.VIDEO);
            Callback = null;
        }

        UIController.GetInstance().UnloadEnergyOut();
    }
}
