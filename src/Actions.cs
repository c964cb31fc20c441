using UnityEngine;

public class Actions
{
    const int currencyWeight = 40;
    const int energyWeight = 10;

    private class RewardDistribution
    {
        public string rewardID;
        public int weight;
    }

    /// <summary>
    /// Weights sum to 100. The null rewardID is the no-reward outcome.
    /// </summary>
    static RewardDistribution [] _rewards = new RewardDistribution [] {
        new RewardDistribution () { rewardID = null,  weight = 50},
        new RewardDistribution () { rewardID = "Inv_Energy",  weight = energyWeight},
        new RewardDistribution () { rewardID = "Inv_GrindCurrency",  weight = currencyWeight},
    };

    /// <summary>
    /// The way this works - ENergy has a weight of 10, currency has a weight of 40, others are 50. We generate our random number
    /// Based on the totals, not 100 which allows us to have significanlty more AND accurate control over the drops.
    /// </summary>
    /// <returns>The action reward.</returns>
    /// <param name="level">Level.</param>
    public static TapReward GetActionReward(int level)
    {
        int Total = 0 ;
        int Current = 0 ;

        TapReward reward = null;
        int[] currencys = GameSettings.GetInstance().actionCurrency;
        int[] units = GameSettings.GetInstance().activityUnitsToComplete;

        if (currencys == null || units == null)
            return reward;
        
        RewardDistribution dropOutcome = null;
        for(int i = 0; i < _rewards.Length; i++)
        {
            Total += _rewards[i].weight;
        }

        // The upper bound is exclusive, so outcome is 0..Total-1, here 0..99.
        int outcome = Random.Range(0, Total);

        for(int i = 0; i < _rewards.Length; i++)
        {
            Current += _rewards[i].weight;

            if(Current > outcome)
            {
                dropOutcome = _rewards[i];
                break;
            }
        }

        // Added a clause here - if our energy is maxed, give the player their Currency
        string rewardID = dropOutcome.rewardID;
        int currEnergy = EnergyManager.GetInstance().currentAmount;
        // Full energy turns every outcome into currency, including the no-reward one, so the
        // result is then never null.
        if (currEnergy >= EnergyManager.GetInstance().maxEnergy) {
            rewardID = "Inv_GrindCurrency";
        }

        if (rewardID == "Inv_GrindCurrency")
        {
            // level is treated as 1-based. It is clamped to both arrays, so a level past either
            // table uses its last entry.
            level--;
            level = Mathf.Clamp(level, 0, currencys.Length-1);
            level = Mathf.Clamp(level, 0, units.Length - 1);

            // Float division keeps the fraction: currency 100 and units 30 give 100/30*5 = 16.
            int currencyAmount = (int)((float)currencys[level]/units[level] * 2.5f * 2.0f);
            reward = new TapReward("Inv_GrindCurrency", 1, currencyAmount);
        }
        else if (rewardID == "Inv_Energy")
        {
            reward = new TapReward("Inv_Energy", 1, 1); // We can just hardcode this, doesn't matter
        }

        // Null when either settings array is missing, or when no-reward is drawn while energy is
        // below max.
        return reward;
    }

    /// <summary>
    /// Same thing as the Actions, but just limited range
    /// </summary>
    /// <returns>The tappable reward.</returns>
    public static TapReward GetTappableReward()
    {
        int Total = 0 ;
        int Current = 0 ;

        TapReward reward = null;
        int[] currencys = GameSettings.GetInstance().actionCurrency;
        int[] units = GameSettings.GetInstance().activityUnitsToComplete;

        if (currencys == null || units == null)
            return reward;

        RewardDistribution dropOutcome = null;
        for (int i = 0; i < _rewards.Length; i++) {
            // Skips the no-reward entry, so Total is 50 and only energy or currency can be drawn.
            if (_rewards [i].rewardID != null) {
                Total += _rewards [i].weight;
            }
        }

        int outcome = Random.Range(0, Total);

        for (int i = 0; i < _rewards.Length; i++) {
            if (_rewards [i].rewardID != null) {
                Current += _rewards [i].weight;

                if (Current > outcome) {
                    dropOutcome = _rewards [i];
                    break;
                }
            }
        }

        string rewardID = dropOutcome.rewardID;
        int currEnergy = EnergyManager.GetInstance().currentAmount;
        if (currEnergy >= EnergyManager.GetInstance().maxEnergy) {
            rewardID = "Inv_GrindCurrency";
        }

        if (rewardID == "Inv_GrindCurrency")
        {
            // Float division, as GetActionReward: 100/30 times 4 gives 13.
            int currencyAmount = (int)((float)currencys[0]/units[0] * 2 * 2.0f);
            reward = new TapReward("Inv_GrindCurrency", 1, currencyAmount);
            
        }
        else if (rewardID == "Inv_Energy")
        {
            reward = new TapReward("Inv_Energy", 1, 1);
        }

        return reward;
    }

    public class TapReward
    {
        public string rewardID;
        public int rewardMin;
        public int rewardMax;

        public TapReward(string ID, int min, int max)
        {
            rewardID = ID;
            rewardMin = min;
            rewardMax = max;
        }
    }
}
