using System;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// One looping layer of a piece of music.
/// </summary>
[Serializable]
public class MusicLayer
{
    public AudioClip Clip;
    public AudioMixerGroup Group;
    public float Volume = 1f;
}
