// Stand-in for DOTween's shortcuts (DOMove, DOScale, DOColor, DOFade, DOAnchorPos, ...): each makes
// a tween of one value of its target (see DOTween.cs for how tweens run). Punch and shake end where
// they started; a path goes through its points in turn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>Unclamped interpolation: past 1 it goes on, as incremental loops need.</summary>
    internal static class Lerp
    {
        internal static float Float(float a, float b, float t) { return a + (b - a) * t; }

        internal static Vector2 Vector2(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }

        internal static Vector3 Vector3(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

        internal static Color Color(Color a, Color b, float t)
        {
            return new Color(Float(a.r, b.r, t), Float(a.g, b.g, t), Float(a.b, b.b, t), Float(a.a, b.a, t));
        }

        /// <summary>Euler angles: the short way round (Fast), or just as given (FastBeyond360).</summary>
        internal static Func<Vector3, Vector3, float, Vector3> Euler(RotateMode mode)
        {
            if (mode == RotateMode.FastBeyond360) return Vector3;
            return (a, b, t) => Vector3(a, a + new Vector3(Delta(a.x, b.x), Delta(a.y, b.y), Delta(a.z, b.z)), t);
        }

        private static float Delta(float from, float to) { return Mathf.Repeat(to - from + 180f, 360f) - 180f; }

        /// <summary>Out to the punch and back, ending at the start.</summary>
        internal static Func<Vector3, Vector3, float, Vector3> Punch(Vector3 punch)
        {
            return (a, b, t) => a + punch * (1f - Math.Abs(2f * (t - (float)Math.Floor(t)) - 1f));
        }
    }

    public static class ShortcutExtensions
    {
        private static Tweener<T> Make<T>(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            return DOTween.Play(new Tweener<T>(target, getter, setter, end, duration, lerp));
        }

        /// <summary>Kills the tweens made on this target; returns how many.</summary>
        public static int DOKill(this Component target)
        {
            return DOTween.Kill(target);
        }

        /// <summary>
        /// snapping is ignored here and in every other shortcut that takes it; in DOTween, true
        /// rounds each tweened value to whole numbers.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position, v => target.position = v, endValue, duration, Lerp.Vector3);
        }

        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.position.x, v => target.position = new Vector3(v, target.position.y, target.position.z), endValue, duration, Lerp.Float);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Lerp.Vector3);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition.x, v => target.localPosition = new Vector3(v, target.localPosition.y, target.localPosition.z), endValue, duration, Lerp.Float);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.localPosition.y, v => target.localPosition = new Vector3(target.localPosition.x, v, target.localPosition.z), endValue, duration, Lerp.Float);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp.Vector3);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Make(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, Lerp.Euler(mode));
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Make(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, Lerp.Euler(mode));
        }

        /// <summary>
        /// vibrato and elasticity are ignored, here and in DOPunchScale. The value goes once
        /// straight out to start + punch at half time and straight back. DOTween instead vibrates
        /// back and forth about the start, as many times as vibrato asks.
        /// </summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            return Make(target, () => target.localPosition, v => target.localPosition = v, Vector3.zero, duration, Lerp.Punch(punch));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return Make(target, () => target.localScale, v => target.localScale = v, Vector3.zero, duration, Lerp.Punch(punch));
        }

        /// <summary>Shakes in place: nothing random is drawn, so it holds its start and ends there.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength, int vibrato, float randomness, bool snapping, bool fadeOut)
        {
            // DOTween moves the position at random within strength. Here strength, vibrato,
            // randomness, snapping and fadeOut are all ignored and the punch is zero, so the
            // position never changes.
            return Make(target, () => target.localPosition, v => target.localPosition = v, Vector3.zero, duration, Lerp.Punch(Vector3.zero));
        }

        /// <summary>Through the points in turn, each leg an equal share of the time (straight legs).</summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType)
        {
            // pathType is ignored, so a curved type such as CatmullRom still runs in straight
            // legs, where DOTween draws a smooth curve through the points.
            return Make(target, () => target.localPosition, v => target.localPosition = v, Vector3.zero, duration, (a, b, t) =>
            {
                if (path.Length == 0) return a;
                float at = Mathf.Clamp01(t) * path.Length;
                int leg = Math.Min((int)at, path.Length - 1);
                return Lerp.Vector3(leg == 0 ? a : path[leg - 1], path[leg], at - leg);
            });
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Lerp.Vector2);
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.anchoredPosition.x, v => target.anchoredPosition = new Vector2(v, target.anchoredPosition.y), endValue, duration, Lerp.Float);
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, v), endValue, duration, Lerp.Float);
        }

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, Lerp.Vector2);
        }

        /// <summary>Any graphic: Image, Text, TextMesh Pro texts, Spine's SkeletonGraphic.</summary>
        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return Make(target, () => target.color, v => target.color = v, endValue, duration, Lerp.Color);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Make(target, () => target.color.a, v => target.color = new Color(target.color.r, target.color.g, target.color.b, v), endValue, duration, Lerp.Float);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return Make(target, () => target.fillAmount, v => target.fillAmount = Mathf.Clamp01(v), endValue, duration, Lerp.Float);
        }

        public static Tweener DOValue(this Slider target, float endValue, float duration, bool snapping = false)
        {
            return Make(target, () => target.value, v => target.value = v, endValue, duration, Lerp.Float);
        }
    }
}
