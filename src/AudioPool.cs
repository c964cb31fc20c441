/*
 * Plays one clip picked at random from its array through SoundManager, skipping when empty.
 */
using UnityEngine;

public class AudioPool : MonoBehaviour {
    public AudioClip[] clips;

    public void PlayRandomClip(float volume = 1f) {
        if (clips != null && clips.Length > 0) {
            // Integer Range excludes the upper bound, so every index is valid.
            SoundManager.PlaySfx(clips[UnityEngine.Random.Range(0, clips.Length)], volume);
        }
    }
}
