/*
 * Unit checks with no boot. A small FiniteStateMachine subclass logs its Start, Update and End
 * methods, which are bound by the name of each state, so the log records the call order. The Utils
 * checks cover time and number formatting, stepping towards a target and colour encoding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CoreRulesTests : GameTest
{
	public enum Step
	{
		Idle,
		Walk
	}

	public class Machine : FiniteStateMachine<Step>
	{
		public List<string> Log = new List<string>();
		public bool leave;

		IEnumerator Idle_Start()
		{
			Log.Add("Idle_Start");
			yield return null;
			Log.Add("Idle_Start resumed");
		}

		void Idle_Update()
		{
			Log.Add("Idle_Update");
			if (leave)
			{
				currentState = Step.Walk;
				Log.Add("asked");
			}
		}

		IEnumerator Idle_End()
		{
			Log.Add("Idle_End");
			yield break;
		}

		void Walk_Start()
		{
			Log.Add("Walk_Start");
		}
	}

	[Fact]
	public void StateMachine_RunsBoundStateMethods_AndQueuesChangesAskedInsideThem()
	{
		Machine m = new GameObject("Machine").AddComponent<Machine>();
		m.currentState = Step.Idle;
		Engine.Step();
		m.currentState = Step.Idle;	// same state: nothing restarts
		// Idle_Start runs to its yield, Idle_Update runs in the same step, and the coroutine
		// resumes after it. Setting the current state again restarts nothing.
		Assert.Equal(new[] { "Idle_Start", "Idle_Update", "Idle_Start resumed" }, m.Log);

		m.leave = true;
		Engine.Step();
		Engine.Step();
		// The change asked inside Idle_Update is queued: "asked" comes first, then Idle_End, then
		// Walk_Start on a later step, and lastState records Idle.
		Assert.Equal(new[] { "Idle_Start", "Idle_Update", "Idle_Start resumed", "Idle_Update", "asked", "Idle_End", "Walk_Start" }, m.Log);
		Assert.Equal(Step.Walk, m.currentState);
		Assert.Equal(Step.Idle, m.lastState);
	}

	[Fact]
	public void Utils_FormatTime_EachRange()
	{
		LoadLocalization();
		// 59.6 s rounds up to a full minute; 3725 s is 1 h, 2 min and 5 s.
		Assert.Equal("1:00", Utils.FormatTime(59.6));
		Assert.Equal("1:02:05", Utils.FormatTime(3725));
		Assert.Equal("1 day", Utils.FormatTime(90000));
		Assert.Equal("2 days", Utils.FormatTime(2 * 86400));
		Assert.Equal("1d 1h", Utils.FormatTime(90000, false));
		Assert.Equal("1h 2m", Utils.FormatTime(3720, false));
		Assert.Equal("1m 5s", Utils.FormatTime(65, false));
		Assert.Equal("<1m", Utils.FormatTime(30, false));
		Assert.Equal(new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc), Utils.FromServerTime(86400));
		DateTime parsed;
		Assert.False(Utils.ParseDateTime(null, out parsed, new DateTime(2000, 1, 1)));
		Assert.Equal(new DateTime(2000, 1, 1), parsed);
	}

	[Fact]
	public void Utils_Numbers_SeparatorsAndStepsTowardsATarget()
	{
		LoadLocalization();
		Assert.Equal("1,234,005", Utils.FormatLargeInteger(1234005));
		Assert.Equal("999", Utils.FormatLargeInteger(999));
		Engine.Step();	// a frame of 1/30 s
		// At 30 units a second, a 1/30 s frame moves 1 unit; the next two calls stop at the target
		// instead of passing it.
		Assert.Equal(1f, Utils.MoveTowardsTarget(0, 10, 30), 3);
		Assert.Equal(0.5f, Utils.MoveTowardsTarget(0, 0.5f, 30));
		Assert.Equal(0f, Utils.MoveTowardsTarget(1, 0, 30));
	}

	[Fact]
	public void Utils_Colours_DecodeAndEncodeIn256ths()
	{
		// Each channel is divided by 256: 128 gives 0.5 and 64 gives 0.25. Alpha is 1 when
		// missing, a part that doesn't parse gives white, and encoding alpha 1 writes 256.
		Assert.Equal(new Color(0.5f, 0.25f, 0, 1), Utils.DecodeColor("128,64,0"));
		Assert.Equal(new Color(0.5f, 0.25f, 0, 0.5f), Utils.DecodeColor("128,64,0,128"));
		Assert.Equal(Color.white, Utils.DecodeColor("128,x,0"));
		Assert.Equal("128,64,0,256", Utils.EncodeColor(new Color(0.5f, 0.25f, 0, 1)));
	}
}
