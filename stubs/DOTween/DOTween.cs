// Stand-in for DOTween (DG.Tweening): tweens and sequences that run over game time. A hidden
// "[DOTween]" object (DontDestroyOnLoad, made on first use) advances them by Time.deltaTime each
// frame. Delay, duration, loops (Restart/Yoyo), easing, auto-kill, OnComplete, Complete, Restart and
// Kill work; the end value is set exactly. Tweens whose target was destroyed are dropped.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { InSine, OutSine, OutQuad, OutCirc, InBack, OutBack }

    public enum LoopType { Restart, Yoyo }

    public enum LogBehaviour { ErrorsOnly }

    public interface IDOTweenInit
    {
    }

    public class DOTween : IDOTweenInit
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static Core.DOTweenComponent driver;

        /// <summary>
        /// All three arguments are ignored in this stub, unlike DOTween, whose Init applies them as
        /// the recycling, safe-mode and logging settings; here it only makes sure the driver object
        /// exists.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null)
        {
            EnsureDriver();
            return new DOTween();
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        internal static void Add(Tween t)
        {
            EnsureDriver();
            tweens.Add(t);
        }

        static void EnsureDriver()
        {
            if (driver != null)
                return;
            var go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            driver = go.AddComponent<Core.DOTweenComponent>();
        }

        /// <summary>Advances every top-level tween; tweens made during the step start next step.</summary>
        internal static void Step(float dt)
        {
            var now = tweens.ToArray();
            foreach (var t in now)
            {
                if (t.active && !t.isSequenced)
                    t.Advance(dt);
            }
            tweens.RemoveAll(t => !t.active || t.isSequenced);
        }

        /// <summary>Completes the running tweens of one target (their OnComplete runs).</summary>
        internal static void Complete(UnityEngine.Object target)
        {
            foreach (var t in tweens.ToArray())
            {
                if (t is Tweener tweener && tweener.target == target)
                    t.DoComplete();
            }
        }

        internal static void DriverDestroyed(Core.DOTweenComponent c)
        {
            if (driver == c)
            {
                driver = null;
                tweens.Clear();
            }
        }
    }

    public abstract class Tween
    {
        internal bool active = true;
        internal bool isSequenced;
        internal bool autoKill = true;
        internal bool playing = true;
        internal bool completed;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onComplete;
        internal float elapsed;

        /// <summary>Moves the tween on by dt; returns the time left over after it completed.</summary>
        internal abstract float Advance(float dt);

        /// <summary>Jumps to the end (all loops) without callbacks of its own.</summary>
        internal abstract void GotoEnd();

        /// <summary>Back to the start, playing (Restart); a tweener keeps the start value it read.</summary>
        internal virtual void Rewind()
        {
            elapsed = 0f;
            completed = false;
            playing = true;
        }

        internal void Finish()
        {
            if (completed)
                return;
            completed = true;
            playing = false;
            if (onComplete != null)
                onComplete();
            if (autoKill && !isSequenced)
                active = false;
        }

        internal void DoComplete()
        {
            if (!active || completed)
                return;
            GotoEnd();
            Finish();
        }

        internal static float Evaluate(Ease ease, float p)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(p * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(p * Math.PI / 2);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (p - 1) * (p - 1));
                case Ease.InBack: return p * p * ((s + 1) * p - s);
                case Ease.OutBack: p -= 1; return p * p * ((s + 1) * p + s) + 1;
                default: return -p * (p - 2);
            }
        }
    }

    /// <summary>A tween of one value from its value at start to an end value.</summary>
    public class Tweener : Tween
    {
        internal float duration;
        internal readonly UnityEngine.Object target;
        readonly Action startup;
        readonly Action<float> apply;
        bool started;

        internal Tweener(UnityEngine.Object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = Math.Max(0f, duration);
            this.startup = startup;
            this.apply = apply;
        }

        bool TargetGone()
        {
            return (object)target != null && target == null;
        }

        internal override float Advance(float dt)
        {
            if (!active || completed)
                return dt;
            if (TargetGone())
            {
                active = false;
                return dt;
            }
            if (!playing)
                return 0f;
            elapsed += dt;
            if (elapsed < delay)
                return 0f;
            Start();
            float pos = elapsed - delay;
            float total = duration * loops;
            if (loops >= 0 && pos >= total)
            {
                GotoEnd();
                Finish();
                return pos - total;
            }
            int loop = duration > 0f ? (int)(pos / duration) : 0;
            float p = duration > 0f ? (pos - loop * duration) / duration : 1f;
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                p = 1f - p;
            apply(Evaluate(ease, p));
            return 0f;
        }

        internal override void GotoEnd()
        {
            if (TargetGone())
                return;
            Start();
            bool backAtStart = loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0;
            apply(backAtStart ? 0f : 1f);
        }

        void Start()
        {
            if (started)
                return;
            started = true;
            startup();
        }

        /// <summary>Makes a tween that reads its start value when it starts and sets lerp(start, end, p).</summary>
        internal static Tweener Make<T>(UnityEngine.Object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            T from = default(T);
            var t = new Tweener(target, duration,
                () => from = getter(),
                p => setter(p >= 1f ? endValue : p <= 0f ? from : lerp(from, endValue, p)));
            DOTween.Add(t);
            return t;
        }
    }

    /// <summary>Plays its appended tweens one after another (each with its own delay).</summary>
    public class Sequence : Tween
    {
        internal readonly List<Tween> items = new List<Tween>();
        int current;

        internal void Append(Tween t)
        {
            if (t == null || t == this || t.isSequenced)
                return;
            t.isSequenced = true;
            items.Add(t);
        }

        internal override float Advance(float dt)
        {
            if (!active || completed)
                return dt;
            if (!playing)
                return 0f;
            if (elapsed < delay)
            {
                elapsed += dt;
                if (elapsed < delay)
                    return 0f;
                dt = elapsed - delay;
            }
            while (current < items.Count)
            {
                Tween t = items[current];
                if (t.active && !t.completed)
                {
                    dt = t.Advance(dt);
                    if (t.active && !t.completed)
                        return 0f;
                }
                current++;
            }
            Finish();
            return dt;
        }

        internal override void GotoEnd()
        {
            for (; current < items.Count; current++)
                items[current].DoComplete();
        }

        internal override void Rewind()
        {
            base.Rewind();
            current = 0;
            foreach (var t in items)
                t.Rewind();
        }

        internal void KillItems()
        {
            foreach (var t in items)
            {
                if (t is Sequence s)
                    s.KillItems();
                t.active = false;
            }
        }
    }

    namespace Core
    {
        /// <summary>The hidden driver: advances all tweens once per frame.</summary>
        public class DOTweenComponent : MonoBehaviour
        {
            void Update()
            {
                DOTween.Step(Time.deltaTime);
            }

            void OnDestroy()
            {
                DOTween.DriverDestroyed(this);
            }
        }
    }
}
