// Stand-in for DOTween (DG.Tweening): the called tweens move their value over time, advanced once per engine frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public interface IPlugOptions { }
    public struct FloatOptions : IPlugOptions { }
    public struct VectorOptions : IPlugOptions { }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration;
        internal float elapsed;
        internal bool active = true;
        internal TweenCallback onComplete;

        /// <summary>Applies the value at this fraction (0..1, already eased).</summary>
        internal abstract void Apply(float t);

        public void Kill(bool complete = false)
        {
            if (!active) return;
            // Kill with complete set to true writes the end value here but never calls onComplete,
            // unlike DOTween, where completing a tween on kill also fires its OnComplete callback.
            if (complete) Apply(1f);
            active = false;
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>The running tweens, advanced by scaled time at the end of each engine frame.</summary>
    public static class DOTween
    {
        static readonly List<Tween> _tweens = new List<Tween>();
        static bool _subscribed;

        internal static T Play<T>(T tween) where T : Tween
        {
            if (!_subscribed)
            {
                _subscribed = true;
                EngineHost.OnFrame += Update;
            }
            _tweens.Add(tween);
            return tween;
        }

        static void Update()
        {
            foreach (var tween in _tweens.ToArray())
            {
                if (!tween.active || tween.target == null)
                {
                    tween.active = false;
                    _tweens.Remove(tween);
                    continue;
                }
                tween.elapsed += Time.deltaTime;
                float t = tween.duration <= 0f ? 1f : Mathf.Clamp01(tween.elapsed / tween.duration);
                tween.Apply(1f - (1f - t) * (1f - t));
                if (t >= 1f)
                {
                    tween.active = false;
                    _tweens.Remove(tween);
                    tween.onComplete?.Invoke();
                }
            }
        }

        internal static TweenerCore<T1, T2, TOptions> To<T1, T2, TOptions>(UnityEngine.Object target, Func<T1> getter, Action<T1> setter, Func<T1, T1, float, T1> lerp, T2 endValue, float duration)
            where TOptions : struct, IPlugOptions where T2 : T1
        {
            return Play(new TweenerCore<T1, T2, TOptions>(target, getter(), endValue, setter, lerp, duration));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => DOTween.To<Vector3, Vector3, VectorOptions>(target, () => target.localScale, v => target.localScale = v, Vector3.LerpUnclamped, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);
    }

    public static class DOTweenModuleUI
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.To<float, float, FloatOptions>(target, () => target.alpha, v => target.alpha = v, Mathf.LerpUnclamped, endValue, duration);
    }

    public static class DOTweenModuleAudio
    {
        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
            => DOTween.To<float, float, FloatOptions>(target, () => target.volume, v => target.volume = v, Mathf.LerpUnclamped, Mathf.Clamp01(endValue), duration);
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions where T2 : T1
    {
        readonly T1 _start;
        readonly T2 _end;
        readonly Action<T1> _setter;
        readonly Func<T1, T1, float, T1> _lerp;

        internal TweenerCore(UnityEngine.Object target, T1 start, T2 end, Action<T1> setter, Func<T1, T1, float, T1> lerp, float duration)
        {
            this.target = target;
            _start = start;
            _end = end;
            _setter = setter;
            _lerp = lerp;
            this.duration = duration;
        }

        internal override void Apply(float t) => _setter(_lerp(_start, _end, t));
    }
}
