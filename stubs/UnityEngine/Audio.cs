// Stand-in for Unity's AudioSource, AudioClip, AudioSettings and UnityEngine.Audio's AudioMixer/AudioMixerGroup:
// they keep what is set on them and follow time; nothing is heard (the real engine is not available here).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public static class AudioSettings
    {
        // The audio clock follows the frame-stepped unscaled time.
        public static double dspTime => Time.unscaledTime;
    }

    public sealed class AudioClip : Object
    {
        // Serialized as the data gives it (assets are read field by field).
        [SerializeField] private float m_Length;
        public float length => m_Length;
        internal AudioClip() { }
    }

    public class AudioSource : Behaviour
    {
        private double _start = double.NaN, _end = double.PositiveInfinity;
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        [SerializeField] private bool m_Loop;
        [SerializeField] private float m_Volume = 1f, m_Pitch = 1f;
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float volume { get => m_Volume; set => m_Volume = value; }
        public float pitch { get => m_Pitch; set => m_Pitch = value; }

        public void Play() => PlayScheduled(AudioSettings.dspTime);
        public void PlayScheduled(double time) { _start = time; _end = double.PositiveInfinity; }
        public void SetScheduledEndTime(double time) => _end = time;
        public void Stop() => _start = double.NaN;

        private double Elapsed => AudioSettings.dspTime - _start;
        // Playing from the scheduled start until stopped, the scheduled end or the clip's end (unless looping).
        public bool isPlaying => !double.IsNaN(_start) && clip != null && AudioSettings.dspTime >= _start && AudioSettings.dspTime < _end
                                 && (loop || Elapsed * Math.Abs(pitch) < clip.length);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _params = new Dictionary<string, float>();
        // As Unity: only exposed parameters can be set; here every name is taken as exposed.
        public bool SetFloat(string name, float value) { _params[name] = value; return true; }
    }
}
