// Stand-in for DOTween: tweens, sequences and delayed calls that advance with the engine's frame loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// Only five of DOTween's ease values exist in this stub.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        InQuad,
        OutQuad,
        InOutQuad
    }

    public enum LogBehaviour
    {
        Default,
        Verbose,
        ErrorsOnly
    }

    public interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    /// <summary>The active tweens, advanced once a frame after the coroutines.</summary>
    internal static class TweenManager
    {
        // Reaching the end within this much counts as reaching it, so float sums of 0.02 s land on their frame.
        internal const float EPSILON = 1e-4f;

        private static readonly List<Tween> _active = new List<Tween>();

        static TweenManager()
        {
            Engine.Ticked += Tick;
            Engine.Resetting += Clear;
        }

        internal static void Add(Tween tween) => _active.Add(tween);

        internal static void Remove(Tween tween) => _active.Remove(tween);

        internal static List<Tween> Playing() => _active.FindAll(t => !t.killed && !t.inSequence);

        internal static void Clear()
        {
            foreach (var tween in _active)
                tween.killed = true;
            _active.Clear();
        }

        private static void Tick()
        {
            foreach (var tween in _active.ToArray())
            {
                if (tween.killed || tween.inSequence)
                    continue;
                try
                {
                    tween.Advance(tween.independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
                }
                catch (Exception e)
                {
                    tween.killed = true;
                    Debug.LogException(e);
                    Engine.Exceptions.Add(e);
                }
            }
            _active.RemoveAll(t => t.killed || t.inSequence);
        }
    }

    internal sealed class TweenInit : IDOTweenInit
    {
        /// <summary>
        /// Both capacities are ignored and nothing is preallocated here, whereas DOTween's
        /// SetCapacity sizes its pools of tweeners and sequences.
        /// </summary>
        public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) => this;
    }

    public abstract class Tween
    {
        internal float duration;
        internal float elapsed;
        internal int loops = 1;
        internal int completedLoops;
        internal bool independentUpdate;
        internal bool killed;
        internal bool started;
        internal bool inSequence;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal TweenCallback onUpdate;

        internal Tween() => TweenManager.Add(this);

        internal virtual bool TargetLost => false;

        /// <summary>Moves to a position within one loop, applying values and calling OnUpdate.</summary>
        internal abstract void Goto(float position);

        internal virtual void Rewind()
        {
        }

        internal void Advance(float deltaTime)
        {
            if (TargetLost)
            {
                killed = true;
                return;
            }
            elapsed += deltaTime;
            while (!killed)
            {
                var ended = elapsed + TweenManager.EPSILON >= duration;
                Goto(ended ? duration : elapsed);
                if (killed || !ended)
                    return;
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops)
                {
                    Finish();
                    return;
                }
                elapsed = Math.Max(0f, elapsed - duration);
                Rewind();
                if (duration <= 0f)
                    return;
            }
        }

        internal void Finish()
        {
            killed = true;
            TweenManager.Remove(this);
            onComplete?.Invoke();
        }

        internal float Eased(float position)
        {
            var t = duration <= 0f ? 1f : Math.Min(1f, Math.Max(0f, position / duration));
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuad:
                    return t * t;
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
                default:
                    return t * (2f - t);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private readonly T _endValue;
        private readonly UnityEngine.Object _target;
        private T _startValue;

        internal ValueTweener(UnityEngine.Object target, Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T endValue, float duration)
        {
            _target = target;
            _getter = getter;
            _setter = setter;
            _lerp = lerp;
            _endValue = endValue;
            this.duration = duration;
        }

        internal override bool TargetLost => _target is not null && !_target;

        internal override void Goto(float position)
        {
            if (!started)
            {
                started = true;
                _startValue = _getter();
            }
            _setter(_lerp(_startValue, _endValue, Eased(position)));
            onUpdate?.Invoke();
        }
    }

    public sealed class Sequence : Tween
    {
        private sealed class Entry
        {
            internal float start;
            internal Tween tween;
            internal bool done;
        }

        private readonly List<Entry> _entries = new List<Entry>();
        private float _cursor;
        internal object target;

        internal Sequence()
        {
        }

        internal void Add(Tween tween)
        {
            if (tween == null || tween.killed || tween.inSequence)
                return;
            tween.inSequence = true;
            TweenManager.Remove(tween);
            _entries.Add(new Entry { start = _cursor, tween = tween });
            _cursor += tween.duration;
            duration = Math.Max(duration, _cursor);
        }

        internal void AddInterval(float interval)
        {
            _cursor = Math.Max(0f, _cursor + interval);
            duration = Math.Max(duration, _cursor);
        }

        internal override void Goto(float position)
        {
            started = true;
            foreach (var entry in _entries)
            {
                var child = entry.tween;
                if (child.killed || child.TargetLost || position < entry.start && !child.started)
                    continue;
                var local = Math.Min(child.duration, Math.Max(0f, position - entry.start));
                child.Goto(local);
                if (!entry.done && local + TweenManager.EPSILON >= child.duration)
                {
                    entry.done = true;
                    child.onComplete?.Invoke();
                }
            }
            onUpdate?.Invoke();
        }

        internal override void Rewind()
        {
            for (var i = _entries.Count - 1; i >= 0; i--)
            {
                var entry = _entries[i];
                entry.done = false;
                if (entry.tween.started && !entry.tween.killed && !entry.tween.TargetLost)
                    entry.tween.Goto(0f);
            }
        }
    }

    public static class DOTween
    {
        /// <summary>
        /// All three arguments are ignored in this stub, whereas DOTween's Init applies the
        /// recycling, safe-mode and logging settings they carry.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
            => new TweenInit();

        public static Sequence Sequence() => new Sequence();

        public static Sequence Sequence(object target) => new Sequence { target = target };

        public static int KillAll(bool complete = false)
        {
            var playing = TweenManager.Playing();
            foreach (var tween in playing)
                tween.Kill(complete);
            return playing.Count;
        }

        /// <summary>
        /// The destroy argument is ignored and only the playing tweens are killed, whereas
        /// DOTween's Clear also empties its pools and resets its settings, and with destroy true
        /// removes its own manager object.
        /// </summary>
        public static void Clear(bool destroy = false) => KillAll();

        /// <summary>
        /// This is empty because nothing is pooled in this stub, whereas DOTween's version clears
        /// its cached tweens.
        /// </summary>
        public static void ClearCachedTweens()
        {
        }
    }

    public static class DOVirtual
    {
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
            => DOTween.Sequence().AppendInterval(delay).OnComplete(callback).SetUpdate(ignoreTimeScale);

        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
            => new ValueTweener<float>(null, () => from, v => onVirtualUpdate?.Invoke(v), Lerp, to, duration);

        public static Tweener Int(int from, int to, float duration, TweenCallback<int> onVirtualUpdate)
            => new ValueTweener<float>(null, () => from, v => onVirtualUpdate?.Invoke(Mathf.RoundToInt(v)), Lerp, to, duration);

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;
    }

    public static class DOTweenModuleAudio
    {
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
            => new ValueTweener<float>(target, () => target.volume, v => target.volume = v, DOVirtual.Lerp, endValue, duration);
    }

    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => new ValueTweener<float>(target, () => target.alpha, v => target.alpha = v, DOVirtual.Lerp, endValue, duration);
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, Vector3.Lerp, Vector3.one * endValue, duration);
    }

    public static class TweenExtensions
    {
        public static void Complete(this Tween t)
        {
            if (t == null || t.killed)
                return;
            if (t.TargetLost)
            {
                t.Kill();
                return;
            }
            t.Goto(t.duration);
            if (!t.killed)
                t.Finish();
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed)
                return;
            if (complete)
            {
                t.Complete();
                return;
            }
            t.killed = true;
            TweenManager.Remove(t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            s.Add(t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AddInterval(interval);
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.independentUpdate = isIndependentUpdate;
            return t;
        }
    }
}
