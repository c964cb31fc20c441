/*
 * Base class for screens. It hooks ActionBack to the back-button event on Start and unhooks it on
 * destroy. By default a back press asks UIController to move backward. TransitionIn and
 * TransitionOut just call the overridable start hooks, which do nothing here.
 */
using UnityEngine;

public class ScreenBase : MonoBehaviour {
	
	//==========================================================================
	private void Start()
	{
		// The handler is hooked in Start, so a screen does not react to back presses before its
		// first frame.
		InputManager.backPressedEvent += ActionBack;
	}
	
	//==========================================================================
	public virtual void StartAnimatingIn()
	{	
	}
	
	//==========================================================================
	public virtual void FinishAnimatingIn()
	{
	}
	
	//==========================================================================
	public virtual void StartAnimatingOut()
	{
	}
	
	//==========================================================================
	public virtual void FinishAnimatingOut()
	{
	}
	
	//==========================================================================
	public void TransitionIn()
	{
		StartAnimatingIn();
	}
	
	//==========================================================================
	public void TransitionOut()
	{
		StartAnimatingOut();
	}

	//==========================================================================
	public void MoveForward(string whereTo = "")
	{
		UIController.GetInstance().MoveForward(whereTo);
	}
	
	//==========================================================================
	public void MoveBackward()
	{
		UIController.GetInstance().MoveBackward();
	}
	
	/// <summary>
	/// ActionBack is virtual and the event is bound through it, so an override receives the back
	/// presses instead of the default backward move.
	/// </summary>
	public virtual void ActionBack()
	{
		MoveBackward();
	}
	
	//==========================================================================
	private void OnDestroy()
	{
		// De Register.
		InputManager.backPressedEvent -= ActionBack;
	}
}
