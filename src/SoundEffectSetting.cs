using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// A sound effect: one of Clips is played at Volume with a pitch between MinPitch and MaxPitch.
/// </summary>
[CreateAssetMenu(fileName = "Sound Effect", menuName = "Audio/Sound Effect")]
public class SoundEffectSetting : ScriptableObject
{
    public AudioClip[] Clips;
    public AudioMixerGroup Group;
    public float Volume = 1f;
    public float MinPitch = 1f;
    public float MaxPitch = 1f;
}
