// Stand-in for Unity's UnityEngine.ParticleSystem: keeps its settings and play state, its time follows game time;
// no particles are simulated or drawn (the real engine is not available here).
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private bool _playing;
        private float _startTime;
        private float _stoppedAt;
        // Serialized so that Instantiate copies them, as Unity does.
        [SerializeField] private Color _startColor = Color.white;
        [SerializeField] private float _duration = 5f;
        [SerializeField] private bool _loop = true;
        [SerializeField] private int _maxParticles = 1000;
        [SerializeField] private bool _emissionEnabled = true;

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _ps;
            internal MainModule(ParticleSystem ps) { _ps = ps; }
            public MinMaxGradient startColor { get => _ps._startColor; set => _ps._startColor = value.color; }
            public float duration { get => _ps._duration; set => _ps._duration = value; }
            public int maxParticles { get => _ps._maxParticles; set => _ps._maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _ps;
            internal EmissionModule(ParticleSystem ps) { _ps = ps; }
            public bool enabled { get => _ps._emissionEnabled; set => _ps._emissionEnabled = value; }
        }

        // The engine wakes it when its object first becomes active in the scene: playOnAwake.
        private void Awake() { _playing = true; _startTime = Time.time; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        private float Elapsed => (_playing ? Time.time : _stoppedAt) - _startTime;
        // As Unity: wraps while looping, stops at the duration otherwise.
        public float time => _loop ? Elapsed % _duration : Math.Min(Elapsed, _duration);
        public bool isPlaying => _playing && (_loop || Elapsed < _duration);

        public void Play() { if (!isPlaying) { _playing = true; _startTime = Time.time; } }
        public void Play(bool withChildren) => Play();
        public void Stop() { if (_playing) { _stoppedAt = Time.time; _playing = false; } }
        public void Stop(bool withChildren) => Stop();

        // No particles are simulated.
        public int GetParticles(Particle[] particles) => 0;
        public void SetParticles(Particle[] particles, int size) { }
    }
}
