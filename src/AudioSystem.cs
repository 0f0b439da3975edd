using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sound effects on pooled audio sources under one object that survives scene loads. Each
/// play picks a random clip of the effect, its volume, a random pitch between MinPitch and
/// MaxPitch and its mixer group, and puts the source at the given position. Click sounds (of
/// selected occupants) use their own sources so StopAllClickSounds can cut them off.
/// </summary>
public static class AudioSystem
{
    private static GameObject _root;
    private static readonly List<AudioSource> _effectSources = new List<AudioSource>();
    private static readonly List<AudioSource> _clickSources = new List<AudioSource>();

    public static void PlaySoundEffect(SoundEffectSetting soundEffect, Vector3 position)
    {
        Play(soundEffect, position, _effectSources);
    }

    public static void PlayClickSoundEffect(SoundEffectSetting soundEffect, Vector3 position)
    {
        Play(soundEffect, position, _clickSources);
    }

    public static void StopAllClickSounds()
    {
        foreach (AudioSource source in _clickSources)
        {
            if (source != null && source.isPlaying)
            {
                source.Stop();
            }
        }
    }

    private static void Play(SoundEffectSetting soundEffect, Vector3 position, List<AudioSource> pool)
    {
        if (soundEffect == null || soundEffect.Clips == null || soundEffect.Clips.Length == 0)
        {
            return;
        }
        AudioClip clip = soundEffect.Clips[Random.Range(0, soundEffect.Clips.Length)];
        if (clip == null)
        {
            return;
        }
        AudioSource source = GetFreeSource(pool);
        source.transform.position = position;
        source.clip = clip;
        source.outputAudioMixerGroup = soundEffect.Group;
        source.volume = soundEffect.Volume;
        source.pitch = Random.Range(Mathf.Min(soundEffect.MinPitch, soundEffect.MaxPitch), Mathf.Max(soundEffect.MinPitch, soundEffect.MaxPitch));
        source.loop = false;
        source.Play();
    }

    private static AudioSource GetFreeSource(List<AudioSource> pool)
    {
        if (_root == null)
        {
            // The old root went with its scene (or never existed); its sources are gone too.
            _effectSources.Clear();
            _clickSources.Clear();
            _root = new GameObject("AudioSystem");
            Object.DontDestroyOnLoad(_root);
        }
        for (int i = pool.Count - 1; i >= 0; i--)
        {
            if (pool[i] == null)
            {
                pool.RemoveAt(i);
            }
            else if (!pool[i].isPlaying)
            {
                return pool[i];
            }
        }
        GameObject child = new GameObject(pool == _clickSources ? "ClickSound" : "SoundEffect");
        child.transform.SetParent(_root.transform, false);
        AudioSource source = child.AddComponent<AudioSource>();
        pool.Add(source);
        return source;
    }
}
