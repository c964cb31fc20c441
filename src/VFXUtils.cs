using UnityEngine;

/// <summary>
/// Helpers for visual effects.
/// </summary>
public static class VFXUtils
{
	/// <summary>
	/// Plays every ParticleSystem on the object and its children, inactive ones included.
	/// </summary>
	public static void PlayFVX(GameObject go)
	{
		ParticleSystem[] systems = go.GetComponentsInChildren<ParticleSystem>(true);
		for (int i = 0; i < systems.Length; i++)
		{
			systems[i].Play();
		}
	}
}
