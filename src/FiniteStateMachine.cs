/*
 * Runs a state machine whose per-state Start, Update and End methods are found by reflection and
 * bound to delegates. Setting currentState starts the old state's End coroutine, looks up or
 * lazily registers the new state, then starts its Start coroutine; Update calls the current
 * state's Update each frame. State code runs inside the _isInStateCall flag, so a change requested
 * from it is queued and applied when that call returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class FiniteStateMachine<EnumType> : MonoBehaviour
{
	//Member Data
	//========================================
	private Dictionary<EnumType, StateData> _cachedStates = new Dictionary<EnumType, StateData>();
	private StateData _currentStateData = null;
	
	private bool _isInStateCallInternal = false;
	private bool _needsStateChange = false;
	private EnumType _nextState;

	private bool _isInStateCall
	{
		get
		{
			return _isInStateCallInternal;
		}
		set
		{
			if (_isInStateCallInternal != value)
			{
				_isInStateCallInternal = value;
				// Only the true-to-false edge applies the queued state, so it runs after the
				// triggering state code returns.
				if (_isInStateCallInternal == false && _needsStateChange)
				{
					_needsStateChange = false;
					currentState = _nextState;
				}
			}
		}
	}
	
	private EnumType _currentState;
	private EnumType _lastState;
	
	public EnumType currentState
	{
		get
		{
			return _currentState;
		}
		set
		{
			// Assigning the current state again does nothing once its data is loaded; the
			// null-data check lets a first assignment equal to the default value through.
			if (_currentState == null || !_currentState.Equals(value) || _currentStateData == null)
			{
				if (_isInStateCall) //In Middle of State Transition (Queue This Transition)
				{
					_needsStateChange = true;
					_nextState = value;
				}
				else
				{
					_lastState = _currentState;
					_currentState = value;
					TransitionState();
				}
			}
		}
	}
	
	public EnumType lastState
	{
		get
		{
			return _lastState;
		}
	}

	//No State (User Can Override)
	//========================================
	private static void DoNothing() {}
	private static IEnumerator DoNothingCoroutine() { yield break; }
	private static IEnumerator DoActionCoroutine(Action a) { a(); yield break; }
	
	//MonoBehavior Functions
	//========================================
	protected virtual void Start() {}
	
	protected virtual void Update()
	{
		//Update State
		if (_currentStateData != null)
		{
			_isInStateCall = true;
			_currentStateData.UpdateState();
			_isInStateCall = false;
		}
	}
	
	//Protected Functions
	//========================================	
	public class StateData
	{
		//Member Data
		//========================================
		public Func<IEnumerator> StartState = null;
		public Action UpdateState = null;
		public Func<IEnumerator> EndState = null;
	}
	
	//Handles Updating the State Machine
	private void TransitionState()
	{
		//Finish Old State
		if (_currentStateData != null && _currentStateData.EndState != null)
		{
			_isInStateCall = true;
			StartCoroutine(_currentStateData.EndState());
			_isInStateCall = false;
		}
		
		//Handle New State
		if (_currentState == null)
		{
			_currentStateData = null;
			return;
		}
		else if (!_cachedStates.TryGetValue(_currentState, out _currentStateData))
		{
			// Unregistered states are bound lazily to this machine's own methods.
			RegisterState(_currentState, this);
			_currentStateData = _cachedStates[_currentState];
		}
		
		//Start Next
		_isInStateCall = true;
		// StartCoroutine runs the coroutine up to its first yield at once, so that code also runs
		// inside the flag.
		StartCoroutine(_currentStateData.StartState());
		_isInStateCall = false;
	}
	
	public void RegisterState(EnumType stateVal, System.Object stateObj)
	{
		//State Container
		StateData state;
		if (!_cachedStates.TryGetValue(stateVal, out state))
		{
			state = new StateData();
			_cachedStates[stateVal] = state;
		}
		
		//Configure Delegates
		state.StartState = ConfigureDelegate<Func<IEnumerator>>(stateVal, stateObj, "Start", DoNothingCoroutine);
		state.UpdateState = ConfigureDelegate<Action>(stateVal, stateObj, "Update", DoNothing);
		state.EndState = ConfigureDelegate<Func<IEnumerator>>(stateVal, stateObj, "End", DoNothingCoroutine);
	}
	
	private T ConfigureDelegate<T>(EnumType stateVal, System.Object stateObj, string methodRoot, T Default) where T : class
	{
		//State vs Global State
		BindingFlags flags = BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
		// On the machine itself names are prefixed by the state, e.g. state Idle gives
		// Idle_Update; another object uses StartState, UpdateState and EndState.
		string methodName = stateObj == this ? stateVal.ToString() + "_" + methodRoot : methodRoot + "State";
		
		//Bind Start Coroutine
		MethodInfo info = stateObj.GetType().GetMethod(methodName, flags);
		if (info != null)
		{
			// A Start or End method not returning IEnumerator is bound as a parameterless Action,
			// wrapped in a coroutine that calls it once.
			if (typeof(T) == typeof(Func<IEnumerator>) && info.ReturnType != typeof(IEnumerator))
			{
				var action = Delegate.CreateDelegate(typeof(Action), stateObj, info) as Action;
				Func<IEnumerator> act = () => { return DoActionCoroutine(action); };
				return act as T;
			}
			else
			{
				return Delegate.CreateDelegate(typeof(T), stateObj, info) as T;
			}
		}
		return Default;
	}
}
