/*
 * Animator state behaviour that, on each entry, gives every idle clip a random deadline between
 * its min and max seconds from now. On update it fires the trigger of the first clip whose
 * deadline has passed, then stays quiet until the state is entered again.
 */
using UnityEngine;

public class Idler : StateMachineBehaviour 
{
	[System.Serializable]
	public class IdleClip
	{
		public float idleSwitchMin = 2f;
		public float idleSwitchMax = 10f;
	}
	public IdleClip[] idleClips;
	
	private float[] _idleSwitchTime;
	private bool _switchPending;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		_idleSwitchTime = new float[idleClips.Length];
		
		for( int i = 0; i < _idleSwitchTime.Length; ++i )
		{
			_idleSwitchTime[i] = Time.time + Random.Range( idleClips[i].idleSwitchMin, idleClips[i].idleSwitchMax );
		}
		
		_switchPending = false;
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if( !_switchPending )
		{
			for( int i = 0; i < _idleSwitchTime.Length; ++i )
			{
				if( Time.time >= _idleSwitchTime[i] )
				{
					// Clip index i maps to the trigger "switchIdle0" plus i+1, so index 0 fires
					// switchIdle01.
					animator.SetTrigger( "switchIdle0" + (i+1) );
					
					_switchPending = true;
					break;
				}
			}
		}
	}
}
