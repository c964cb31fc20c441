// Stand-in for NGUI's tweens (UITweener, TweenPosition, TweenScale, TweenAlpha, TweenRotation, TweenWidth,
// TweenHeight) and EventDelegate. An enabled tween moves its value from 'from' to 'to' (or back) over its
// duration after its delay, on the frame loop in real time; at the end it disables itself and calls its
// onFinished delegates once, then sends callWhenFinished to eventReceiver (how a view wires its callback).
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();
	Callback mCallback;

	public EventDelegate(Callback call)
	{
		mCallback = call;
	}

	public void Execute()
	{
		if (mCallback != null)
		{
			mCallback();
		}
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list != null)
		{
			foreach (EventDelegate d in list.ToArray())
			{
				d.Execute();
			}
		}
	}

	public static void Set(List<EventDelegate> list, Callback call)
	{
		list.Clear();
		Add(list, call);
	}

	public static void Add(List<EventDelegate> list, Callback call)
	{
		list.Add(new EventDelegate(call));
	}
}

public abstract class UITweener : MonoBehaviour
{
	public float delay, duration = 1;
	public int tweenGroup;
	public GameObject eventReceiver;
	public string callWhenFinished;
	[System.NonSerialized] public List<EventDelegate> onFinished = new List<EventDelegate>();

	float mFactor, mDirection = 1, mStartTime;
	bool mStarted;

	protected abstract void OnUpdate(float factor);

	void Update()
	{
		float now = RealTime.time;
		if (!mStarted)
		{
			mStarted = true;
			mStartTime = now + delay;
		}
		if (now < mStartTime)
		{
			return;
		}
		mFactor += duration > 0 ? mDirection * RealTime.deltaTime / duration : mDirection;
		if (mDirection > 0 ? mFactor >= 1 : mFactor <= 0)
		{
			mFactor = Mathf.Clamp01(mFactor);
			OnUpdate(mFactor);
			enabled = false;
			EventDelegate.Execute(onFinished);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			{
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
			OnUpdate(mFactor);
		}
	}

	public void SetOnFinished(EventDelegate.Callback call)
	{
		EventDelegate.Set(onFinished, call);
	}

	public void Play(bool forward)
	{
		mDirection = forward ? 1 : -1;
		enabled = true;
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	/// <summary>Back to the start of the current direction (from, or to when reversed); the delay counts again.</summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection > 0 ? 0 : 1;
		OnUpdate(mFactor);
	}
}

public class TweenPosition : UITweener
{
	public Vector3 from, to;

	public Vector3 value
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	protected override void OnUpdate(float f)
	{
		value = Vector3.Lerp(from, to, f);
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one, to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float f)
	{
		value = Vector3.Lerp(from, to, f);
	}
}

public class TweenRotation : UITweener
{
	public Vector3 from, to;

	public Quaternion value
	{
		get { return transform.localRotation; }
		set { transform.localRotation = value; }
	}

	protected override void OnUpdate(float f)
	{
		value = Quaternion.Euler(Vector3.Lerp(from, to, f));
	}
}

/// <summary>Fades the UIRect (widget or panel) on its object.</summary>
public class TweenAlpha : UITweener
{
	public float from = 1, to = 1;

	public float value
	{
		get
		{
			UIRect r = GetComponent<UIRect>();
			return r != null ? r.alpha : 1;
		}
		set
		{
			UIRect r = GetComponent<UIRect>();
			if (r != null)
			{
				r.alpha = value;
			}
		}
	}

	protected override void OnUpdate(float f)
	{
		value = Mathf.Lerp(from, to, f);
	}
}

public class TweenWidth : UITweener
{
	public int from = 100, to = 100;

	public int value
	{
		get { return GetComponent<UIWidget>().width; }
		set { GetComponent<UIWidget>().width = value; }
	}

	protected override void OnUpdate(float f)
	{
		value = Mathf.RoundToInt(Mathf.Lerp(from, to, f));
	}
}

public class TweenHeight : UITweener
{
	public int from = 100, to = 100;

	public int value
	{
		get { return GetComponent<UIWidget>().height; }
		set { GetComponent<UIWidget>().height = value; }
	}

	protected override void OnUpdate(float f)
	{
		value = Mathf.RoundToInt(Mathf.Lerp(from, to, f));
	}
}
