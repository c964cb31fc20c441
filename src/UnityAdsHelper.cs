using UnityEngine;

/// <summary>
/// Manager for the rewarded video service. The store and the action buttons show the videos
/// themselves; this manager only takes its place in the boot's manager list and completes.
/// </summary>
public class UnityAdsHelper : BaseManager
{
	private static UnityAdsHelper _instance = null;

	protected UnityAdsHelper()
	{
	}

	public static UnityAdsHelper GetInstance()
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

	public override void BeginInitialization()
	{
		base.BeginInitialization();
		ReadyToComplete();
	}
}
