// Stand-in for DOTween's extension methods: the Transform shortcuts, the tk2d colour shortcuts
// (DOTween Pro's tk2d module), tween control (DOComplete, Complete, Kill, Restart, Play) and
// settings (Append, OnComplete, SetAutoKill, SetDelay, SetEase, SetLoops).
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Tweener.Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration,
                (a, b, p) => Snap(new Vector3(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p, a.z + (b.z - a.z) * p), snapping));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Tweener.Make(target, () => target.localPosition.x,
                x => { Vector3 v = target.localPosition; v.x = x; target.localPosition = v; }, endValue, duration,
                (a, b, p) => snapping ? Mathf.Round(a + (b - a) * p) : a + (b - a) * p);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Tweener.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration,
                (a, b, p) => new Vector3(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p, a.z + (b.z - a.z) * p));
        }

        /// <summary>
        /// This stub returns nothing and runs the OnComplete callback of each tween it completes,
        /// unlike DOTween, whose DOComplete returns the number of tweens completed and skips
        /// callbacks unless withCallbacks is true.
        /// </summary>
        public static void DOComplete(this Transform target)
        {
            DOTween.Complete(target);
        }

        static Vector3 Snap(Vector3 v, bool snapping)
        {
            return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
        }

        internal static Color LerpColor(Color a, Color b, float p)
        {
            return new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p);
        }
    }

    public static class ShortcutExtensionsTk2d
    {
        public static Tweener DOColor(this tk2dBaseSprite target, Color endValue, float duration)
        {
            return Tweener.Make(target, () => target.color, c => target.color = c, endValue, duration, ShortcutExtensions.LerpColor);
        }

        public static Tweener DOColor(this tk2dTextMesh target, Color endValue, float duration)
        {
            return Tweener.Make(target, () => target.color, c => target.color = c, endValue, duration, ShortcutExtensions.LerpColor);
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Goes to the end value at once and runs OnComplete (nested tweens' too).</summary>
        public static void Complete(this Tween t)
        {
            if (t != null)
                t.DoComplete();
        }

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
                return;
            if (complete)
                t.DoComplete();
            if (t is Sequence s)
                s.KillItems();
            t.active = false;
        }

        public static void Restart(this Tween t)
        {
            if (t != null && t.active)
                t.Rewind();
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.completed)
                t.playing = true;
            return t;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null)
                s.Append(t);
            return s;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null)
                t.onComplete = action;
            return t;
        }

        public static T SetAutoKill<T>(this T t) where T : Tween
        {
            return t.SetAutoKill(true);
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null)
                t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null)
                t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null)
                t.ease = ease;
            return t;
        }

        /// <summary>loops = -1 repeats for ever. Loops of a Sequence are not supported (one pass).</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null)
            {
                t.loops = loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }
    }
}
