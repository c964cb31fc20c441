/*
 * Tappable object that grants a random number of taps, from 1 to maxTaps. Each tap with a valid
 * tappable reward plays the scale tween and spawns a kibble with a random amount. When the taps
 * run out, it waits rechargeDelay seconds and then refills.
 */
using UnityEngine;

[RequireComponent(typeof(TweenScale))]
public class KibbleEjector : MonoBehaviour
{
	public int maxTaps = 3;
	public float rechargeDelay = 120f;
	
	private int _numTaps = 0;
	private float _rechargeTime = 0f;

	void Awake()
	{
		Recharge();
	}
	
	void Start()
	{
	}
	
	void Update()
	{
		if( _numTaps <= 0 && Time.time >= _rechargeTime )
		{
			Recharge();
		}
	}
	
	void OnClick()
	{
		if( _numTaps <= 0 )
			return;
		
		Actions.TapReward reward = Actions.GetTappableReward();
		
		if( reward != null && !string.IsNullOrEmpty( reward.rewardID ) )
		{
			TweenScale tScale = GetComponent<TweenScale>();
			if( tScale != null )
			{
				tScale.ResetToBeginning();
				tScale.PlayForward();
			}

			// Random.Range on ints excludes its maximum, so the +1 makes rewardMax possible; the
			// same holds for maxTaps + 1 in Recharge.
			int amount = Random.Range( reward.rewardMin, reward.rewardMax + 1 );
			
			GameObject kibble = ObjectPool.GetInstance().GetObjectForType("Kibble");
			kibble.GetComponent<Kibble>().Trigger(this.transform.position, reward.rewardID, Kibble.MEDIUM, amount);
		}
		
		// A tap is used up even when no reward is available.
		_numTaps--;

		if( _numTaps <= 0 )
		{
			_rechargeTime = Time.time + rechargeDelay;
		}
	}
	
	void Recharge()
	{
		_numTaps = Random.Range(1, maxTaps + 1);
	}
}
