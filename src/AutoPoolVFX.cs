using UnityEngine;
using System.Collections;

/// <summary>
/// Automatically pools the gameobject when it is no longer alive.
/// 
/// NOTE: This must be placed on the root parent of the particle object, because
/// that is how we find it in the pool and mark it free.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class AutoPoolVFX : MonoBehaviour
{

    // Use this for initialization
    void OnEnable()
    {
        StartCoroutine("CheckIfAlive");
    }

    /// <summary>
    /// Polls every half second, not every frame, to keep the check cheap on many active effects.
    /// </summary>
    IEnumerator CheckIfAlive()
    {
        ParticleSystem ps = GetComponent<ParticleSystem>();

        while (ps != null)
        {
            yield return new WaitForSeconds(0.5f);
            // Passing true includes child systems, so the object is pooled only when every part
            // has finished.
            if (!ps.IsAlive(true))
            {
                ObjectPool.GetInstance().PoolObject(transform.gameObject);
            }
        }
    }
}
