/*
 * Regenerates an energy item over time up to a maximum that grows with level. The energy count
 * itself is held by InventoryManager under a name taken from GameSettings. This class keeps only
 * the last recharge time, mirrored as a string in GameState.lastEnergy. Once
 * CompleteInitialization has read the settings and parsed the saved time, Update turns elapsed
 * time into whole units every frame. The other public methods consume energy, refill it, or
 * shorten the wait.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

public class EnergyManager : BaseManager
{
	float _unitRechargeTime = 0;
	DateTime _lastRechargeTime;
	int _maxEnergyBase = 0;
	string _energyItemName;
	
	private static EnergyManager _instance = null;

	protected EnergyManager() 
	{
	}
	
	public static string GetEnergyKey()
	{
		return "iEMMBEDJ";
	}
	
	public TimeSpan timeToRecharge
	{
		get
		{
			// Can be negative once a whole unit has elapsed but Update has not yet applied it.
			return TimeSpan.FromSeconds(_unitRechargeTime) - (GameState.GetInstance().Now - _lastRechargeTime);
		}
	}
	
	public int maxEnergy
	{
		get
		{
			return _maxEnergyBase + GetLevelBonus();
		}
	}
	
	public int currentAmount
	{
		get
		{
			return InventoryManager.GetInstance().GetItemCount(_energyItemName);
		}
	}
	
	public static EnergyManager GetInstance()
	{
		return _instance;
	}

	protected void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);
			return;
		}
		_instance = this;
	}
	
	void Start()
	{
		
	}
	
	public override void BeginInitialization()
	{
		base.BeginInitialization();
		ReadyToComplete();
	}
	
	public override void CompleteInitialization()
	{
		ValidateDependency(GameState.GetInstance());
		ValidateDependency(GameSettings.GetInstance());
		ValidateDependency(InventoryManager.GetInstance());
		
		GameSettings.gameSettingsUpdatedEvent += OnGameSettingsUpdated;
		// Subscribes first, then pulls once, so the current values are cached and later settings
		// updates also reach them.
		OnGameSettingsUpdated();
		
		// make sure the date is valid
		bool valid = Utils.ParseDateTime(GameState.GetInstance().lastEnergy, out _lastRechargeTime, GameState.GetInstance().Now);
		
		// in case the date was invalid
		if (!valid)
		{
			// Writes back the value the parse left in _lastRechargeTime, so the saved string is
			// readable from then on.
			GameState.GetInstance().lastEnergy = _lastRechargeTime.ToString();
		}
		
		base.CompleteInitialization();
	}
	
	void Update()
	{
		// Update does nothing until CompleteInitialization has set the unit time, item name and
		// parsed recharge time.
		if (IsComplete())
		{
			TimeSpan delta = GameState.GetInstance().Now - _lastRechargeTime;
			
			int currentEnergy = InventoryManager.GetInstance().GetItemCount(_energyItemName);
			
			// The comparison in the loop is strictly greater. With 300 s units, 700 s gives 2
			// units and leaves 100 s, but exactly 600 s gives 1 unit and leaves 300 s.
			int unitsToApply = 0;
			
			// keep chopping up the delta until less than unit recharge time
			for (; delta.TotalSeconds > _unitRechargeTime; delta -= TimeSpan.FromSeconds(_unitRechargeTime))
			{
				unitsToApply++;
			}
			
			// if anything to update, update here...
			if (unitsToApply > 0)
			{
				int newEnergy = unitsToApply;

				if ((currentEnergy + newEnergy) > maxEnergy)
				{
					// Clamps to the cap: 18 of 20 with 5 units earned adds 2, and at or above the
					// cap it adds 0. The clock below still advances, so the surplus time is lost.
					newEnergy = Math.Max(0, maxEnergy - currentEnergy);
				}
			
				InventoryManager.GetInstance().AddItem(_energyItemName, newEnergy);
				
				// Backdates by the leftover so that partial progress toward the next unit carries
				// over.
				_lastRechargeTime = GameState.GetInstance().Now - delta;
				
				// save
				GameState.GetInstance().lastEnergy = _lastRechargeTime.ToString();

                // send a reminder to come back and finish recharging
                RemindersManager.ScheduleEnergyReminder();
			}
		}
	}
	
	public TimeSpan timeToFullRecharge()
	{
		TimeSpan time = TimeSpan.Zero;
		
		int needed = maxEnergy - currentAmount;
		
		// if energy needed, calculate remaining time
		if (needed > 0)
		{
			// Example: 3 units missing, 120 s until the next unit and 300 s units gives 120 + 2 ×
			// 300 = 720 s.
			time = timeToRecharge;
			
			// subtract 1 because one unit time is timeToRecharge
			time = time.Add(TimeSpan.FromSeconds((needed - 1) * _unitRechargeTime));
			
			return time;
		}
			
		return time;
	}
	
	public void ConsumeEnergy(int unitsToConsume)
	{
		// The amount is clamped to the current count, so the inventory never drops below zero. The
		// empty event fires whenever the count is 0 afterwards, even if it was already 0.
		InventoryManager.GetInstance().ConsumeItem(_energyItemName, Math.Min(unitsToConsume, currentAmount));

        // send a reminder to come back and finish recharging
        RemindersManager.ScheduleEnergyReminder();
        if(currentAmount == 0)
        {
            FlurryListener.onEnergyEmpty();
        }
	}
	
	public void DecreaseWaitTime(float decreaseSeconds)
	{
		// Moves the reference time back, so the next Update counts more elapsed time. Nothing is
		// saved until Update applies a unit.
		_lastRechargeTime = _lastRechargeTime.AddMilliseconds(-decreaseSeconds * 1000.0f);
	}
	
	public void OnGameSettingsUpdated()
	{
		_unitRechargeTime = GameSettings.GetInstance().energyUnitRechargeTime;
		_maxEnergyBase = GameSettings.GetInstance().baseEnergyMax;
		_energyItemName = GameSettings.GetInstance().energyItemName;
	}
	
	public void OnDestroy()
	{
		GameSettings.gameSettingsUpdatedEvent -= OnGameSettingsUpdated;
	}
	
	int GetLevelBonus()
	{
		// A negative cumulative level gives no bonus rather than lowering the cap.
		return Mathf.Max(0, InventoryManager.GetInstance().GetCumulativeAttributeLevel());
	}
	
	public void RechargeToMax() 
	{
		int currentEnergy = currentAmount;
		
		if (currentEnergy < maxEnergy)
		{
			int newEnergy = maxEnergy - currentEnergy;
			
			InventoryManager.GetInstance().AddItem(_energyItemName, newEnergy);
			
			// Resets the clock to now, which discards any partial progress toward the next unit.
			_lastRechargeTime = GameState.GetInstance().Now;

            // send a reminder to come back and finish recharging
            RemindersManager.ScheduleEnergyReminder();
		}
	}
}
