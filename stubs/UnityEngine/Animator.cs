// Stand-in for Unity's UnityEngine.Animator: keeps parameters and the current state of each layer, advancing the
// state's normalized time with game time. Nothing is animated. The state graph of an animator controller asset is
// given in plain form by RuntimeAnimatorController (states and trigger/exit-time transitions); without one the
// animator only holds what Play sets (the real engine is not available here).
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public class AnimatorControllerState
    {
        public string Name;
        public int Layer;
        public float Length = 1f;   // seconds for normalized time 0..1 at speed 1
    }

    [Serializable]
    public class AnimatorControllerTransition
    {
        public int Layer;
        public string From;         // null or "" = any state (list these first, as Unity checks them first)
        public string To;
        public string Trigger;      // null = no trigger needed
        public float ExitTime = -1; // normalized time to wait for; < 0 = none
    }

    // Plain form of an animator controller asset: the first state of each layer is its default state.
    public class RuntimeAnimatorController : Object
    {
        public string[] LayerNames = { "Base Layer" };
        public List<AnimatorControllerState> States = new List<AnimatorControllerState>();
        public List<AnimatorControllerTransition> Transitions = new List<AnimatorControllerTransition>();
    }

    public struct AnimatorStateInfo
    {
        internal int m_FullPath, m_Name;
        internal float m_NormalizedTime;
        public int fullPathHash => m_FullPath;
        public float normalizedTime => m_NormalizedTime;
        public bool IsName(string name) { var h = Animator.StringToHash(name); return h == m_FullPath || h == m_Name; }
    }

    public class Animator : Behaviour
    {
        private class LayerState { public AnimatorControllerState State; public int ShortHash, FullHash; public float Time, Length = 1f; }

        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly HashSet<int> _triggers = new HashSet<int>();
        private readonly List<LayerState> _layers = new List<LayerState>();
        private RuntimeAnimatorController _controller;
        private int _lastFrame = -1;
        private float _lastTime;

        [SerializeField] private float m_Speed = 1f;
        public float speed { get => m_Speed; set => m_Speed = value; }
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set { _controller = value; _layers.Clear(); }
        }

        public static int StringToHash(string name) => (int)Png.Crc(Encoding.UTF8.GetBytes(name));

        public void SetTrigger(string name) => _triggers.Add(StringToHash(name));
        public void ResetTrigger(string name) => _triggers.Remove(StringToHash(name));
        public void SetBool(string name, bool value) => _bools[StringToHash(name)] = value;
        public bool GetBool(string name) => _bools.TryGetValue(StringToHash(name), out var v) && v;
        public void SetFloat(string name, float value) => _floats[StringToHash(name)] = value;

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Advance();
            if (layer < 0) layer = 0;
            var l = Layer(layer);
            // As Unity: hash 0 keeps the current state; an unknown state is reported and ignored.
            if (stateNameHash != 0)
            {
                var state = _controller?.States.Find(s => s.Layer == layer && (StringToHash(s.Name) == stateNameHash || FullHash(s) == stateNameHash));
                if (state != null) Enter(l, state);
                else if (_controller == null) { l.State = null; l.ShortHash = l.FullHash = stateNameHash; }
                else { Debug.LogWarning("Animator.GotoState: State could not be found"); return; }
            }
            l.Time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Advance();
            var l = Layer(layerIndex);
            return new AnimatorStateInfo { m_FullPath = l.FullHash, m_Name = l.ShortHash, m_NormalizedTime = l.Time };
        }

        // Transitions here are immediate.
        public bool IsInTransition(int layerIndex) => false;

        private string LayerName(int layer) => _controller != null && layer < _controller.LayerNames.Length ? _controller.LayerNames[layer] : layer == 0 ? "Base Layer" : "Layer " + layer;
        private int FullHash(AnimatorControllerState s) => StringToHash(LayerName(s.Layer) + "." + s.Name);

        private LayerState Layer(int index)
        {
            while (_layers.Count <= index)
            {
                var l = new LayerState();
                var first = _controller?.States.Find(s => s.Layer == _layers.Count);
                if (first != null) Enter(l, first);
                _layers.Add(l);
            }
            return _layers[index];
        }

        private void Enter(LayerState l, AnimatorControllerState s)
        {
            l.State = s; l.ShortHash = StringToHash(s.Name); l.FullHash = FullHash(s); l.Time = 0f; l.Length = s.Length > 0 ? s.Length : 1f;
        }

        // Runs once per frame when the animator is read: advances time with scaled game time, then takes transitions.
        private void Advance()
        {
            if (_lastFrame == Time.frameCount) return;
            float dt = _lastFrame < 0 ? 0f : Time.time - _lastTime;
            _lastFrame = Time.frameCount; _lastTime = Time.time;
            if (m_GameObject != null && !(enabled && m_GameObject.activeInHierarchy)) return;
            for (int i = 0; i < _layers.Count; i++)
            {
                var l = _layers[i];
                l.Time += dt * speed / l.Length;
                if (_controller == null) continue;
                foreach (var t in _controller.Transitions)
                {
                    if (t.Layer != i || (!string.IsNullOrEmpty(t.From) && (l.State == null || l.State.Name != t.From))) continue;
                    if (t.ExitTime >= 0 && l.Time < t.ExitTime) continue;
                    if (!string.IsNullOrEmpty(t.Trigger) && !_triggers.Remove(StringToHash(t.Trigger))) continue;
                    if (string.IsNullOrEmpty(t.Trigger) && t.ExitTime < 0) continue;
                    var to = _controller.States.Find(s => s.Layer == i && s.Name == t.To);
                    if (to != null) { Enter(l, to); break; }
                }
            }
        }
    }
}
