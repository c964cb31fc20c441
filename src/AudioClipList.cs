/*
 * Serializable wrapper holding one array of audio clips.
 */
using UnityEngine;

[System.Serializable()]
public class AudioClipList
{
    public AudioClip[] ClipList;
}
