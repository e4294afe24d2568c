// Stand-in for DOTween, on the frame clock (UnityEngine.Engine): each frame every playing tween
// advances by Time.deltaTime. A tween waits out its delay, then moves its target's value from the
// value it found there to the end value (linearly: eases are accepted, not applied) and, once its
// duration has passed, sets the end value and runs OnComplete. Loops (Restart, Yoyo, Incremental,
// -1 for ever) and OnStepComplete as DOTween has them. A Sequence runs its parts (Append, Join,
// Insert) at their places in its own time line. Kill stops a tween without completing it; a tween
// whose target object is destroyed is killed. Callbacks that throw are logged, as DOTween's safe
// mode does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum LogBehaviour { ErrorsOnly }

    public enum Ease { Linear, InSine, OutSine, InCubic, OutCubic, InOutCubic, OutQuart, InOutCirc, OutBounce, Flash }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360 }

    public enum PathType { CatmullRom }

    public delegate void TweenCallback();

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween
    {
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType;
        internal object id;
        internal object target;
        internal TweenCallback onComplete;
        internal TweenCallback onStepComplete;
        internal bool killed;
        internal bool completed;
        internal bool sequenced;
        private bool started;
        private float position;
        private int completedLoops;

        /// <summary>The length of one loop, without the delay.</summary>
        internal abstract float LoopDuration { get; }

        /// <summary>Takes the start values from the target, once, when the delay has passed.</summary>
        internal virtual void Startup() { }

        /// <summary>Shows the state at a fraction (0..1) of the given loop.</summary>
        internal abstract void Render(int loop, float fraction);

        /// <summary>Back to before the start, for a sequence that loops again.</summary>
        internal virtual void Rewind()
        {
            position = 0f;
            completedLoops = 0;
            completed = false;
            if (started) Render(0, 0f);
        }

        internal bool TargetGone { get { return target is UnityEngine.Object o && o == null; } }

        /// <summary>Moves to the given time since the tween was started (its delay included).</summary>
        internal void Goto(float time)
        {
            if (killed || completed) return;
            position = time;
            if (time < delay) return;
            if (TargetGone) { killed = true; return; }
            if (!started)
            {
                started = true;
                Startup();
            }
            float local = time - delay;
            float d = LoopDuration;
            while (!completed && !killed)
            {
                float inLoop = local - completedLoops * d;
                if (inLoop < d - 1e-5f)
                {
                    Render(completedLoops, d <= 0f ? 1f : inLoop / d);
                    return;
                }
                Render(completedLoops, 1f);
                completedLoops++;
                DOTween.Run(onStepComplete);
                if (loops >= 0 && completedLoops >= loops)
                {
                    completed = true;
                    DOTween.Run(onComplete);
                }
                else if (d <= 0f) return;
                else OnNewLoop(completedLoops);
            }
        }

        internal virtual void OnNewLoop(int loop) { }

        internal void Advance(float deltaTime) { Goto(position + deltaTime); }

        /// <summary>The whole length: delay and every loop (infinite for endless loops).</summary>
        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : delay + LoopDuration * loops; } }

    }

    public abstract class Tweener : Tween
    {
        /// <summary>Starts from the given value instead of the one the target holds.</summary>
        public abstract Tweener ChangeStartValue(object newStartValue, float newDuration = -1);
    }

    /// <summary>A value read with a getter and written with a setter, from its start to its end.</summary>
    internal sealed class Tweener<T> : Tweener
    {
        private readonly Func<T> getter;
        private readonly Action<T> setter;
        private readonly T end;
        private readonly Func<T, T, float, T> lerp;
        private float duration;
        private T start;
        private bool startFixed;

        internal Tweener(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override float LoopDuration { get { return duration; } }

        internal override void Startup()
        {
            if (!startFixed) start = getter();
        }

        /// <summary>Incremental loops go on past the end value by one step a loop.</summary>
        internal override void Render(int loop, float fraction)
        {
            if (loopType == LoopType.Yoyo && loop % 2 == 1) fraction = 1f - fraction;
            setter(lerp(start, end, loopType == LoopType.Incremental ? loop + fraction : fraction));
        }

        public override Tweener ChangeStartValue(object newStartValue, float newDuration = -1)
        {
            start = (T)newStartValue;
            startFixed = true;
            if (newDuration >= 0) duration = newDuration;
            return this;
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<KeyValuePair<float, Tween>> parts = new List<KeyValuePair<float, Tween>>();
        private float length;
        private float lastAppendAt;

        internal override float LoopDuration { get { return length; } }

        private Sequence Add(float at, Tween tween)
        {
            tween.sequenced = true;
            length = Math.Max(length, at + tween.FullDuration);
            parts.Add(new KeyValuePair<float, Tween>(at, tween));
            return this;
        }

        public Sequence Append(Tween t)
        {
            lastAppendAt = length;
            return Add(length, t);
        }

        public Sequence Join(Tween t) { return Add(lastAppendAt, t); }

        public Sequence Insert(float atPosition, Tween t) { return Add(atPosition, t); }

        internal override void OnNewLoop(int loop)
        {
            foreach (KeyValuePair<float, Tween> p in Enumerable.Reverse(parts)) p.Value.Rewind();
        }

        internal override void Render(int loop, float fraction)
        {
            float time = fraction * length;
            foreach (KeyValuePair<float, Tween> p in parts) if (time >= p.Key) p.Value.Goto(time - p.Key);
        }
    }

    public static class DOTween
    {
        private static readonly List<Tween> playing = new List<Tween>();
        private static bool hooked;

        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            Hook();
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            Engine.Updating += Update;
            Engine.Resetting += playing.Clear;
        }

        internal static T Play<T>(T tween) where T : Tween
        {
            Hook();
            playing.Add(tween);
            return tween;
        }

        private static void Update()
        {
            foreach (Tween t in playing.ToList())
            {
                if (!t.sequenced) t.Advance(Time.deltaTime);
            }
            playing.RemoveAll(t => t.killed || t.completed || t.sequenced);
        }

        internal static void Run(TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public static Sequence Sequence() { return Play(new Sequence()); }

        /// <summary>A float from startValue to endValue, handed to the setter.</summary>
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Play(new Tweener<float>(null, () => startValue, x => setter(x), endValue, duration, Lerp.Float));
        }

        /// <summary>A float from the getter's value to endValue, handed to the setter.</summary>
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Play(new Tweener<float>(null, () => getter(), x => setter(x), endValue, duration, Lerp.Float));
        }

        /// <summary>Kills the tweens with this id or target; returns how many.</summary>
        public static int Kill(object targetOrId)
        {
            List<Tween> found = playing.Where(t => !t.killed && (Equals(t.id, targetOrId) || Equals(t.target, targetOrId))).ToList();
            foreach (Tween t in found) t.Kill();
            return found.Count;
        }

        /// <summary>Kills every tween.</summary>
        public static void Clear()
        {
            foreach (Tween t in playing.ToList()) t.killed = true;
            playing.Clear();
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete, first moves it to its end (not for endless loops).
        /// As in DOTween, a null tween is let pass.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null) return;
            if (complete && !t.killed && t.loops >= 0) t.Goto(t.FullDuration);
            t.killed = true;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { return t; }

        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { return t; }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStepComplete = action;
            return t;
        }

        /// <summary>Tweens play on their own from the next frame; this only hands the tween back.</summary>
        public static T Play<T>(this T t) where T : Tween { return t; }
    }
}
