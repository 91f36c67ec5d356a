// Replacement for DOTween (DG.Tweening), written for this project from the game's calls; not DOTween's code.
// The extension methods the game calls: shortcuts on Transform/Component, settings and controls on tweens.
using System;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Tweens on a transform, which is their target (for DOKill and the destroyed check).</summary>
    public static class ShortcutExtensions
    {
        private static readonly Func<float, float, float, float> LerpFloat = (a, b, f) => a + (b - a) * f;
        private static readonly Func<Vector3, Vector3, float, Vector3> LerpVector = (a, b, f) => a + (b - a) * f;

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, duration, () => target.position, v => target.position = v, endValue);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return Vector(target, duration, () => target.localPosition, v => target.localPosition = v, endValue);
        }

        /// <summary>Only x moves; y and z keep whatever they have each frame.</summary>
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return Float(target, duration, () => target.localPosition.x,
                v => target.localPosition = new Vector3(v, target.localPosition.y, target.localPosition.z), endValue);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Float(target, duration, () => target.localPosition.y,
                v => target.localPosition = new Vector3(target.localPosition.x, v, target.localPosition.z), endValue);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return Vector(target, duration, () => target.localScale, v => target.localScale = v,
                new Vector3(endValue, endValue, endValue));
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            return Float(target, duration, () => target.localScale.x,
                v => target.localScale = new Vector3(v, target.localScale.y, target.localScale.z), endValue);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            return Rotate(target, endValue, duration, mode, false);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            return Rotate(target, endValue, duration, mode, true);
        }

        /// <summary>Along the waypoints (local positions) in the given total time; see SetOptions and SetLookAt.</summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType)
        {
            return TweenManager.Add(new PathTweener(target, path, duration));
        }

        /// <summary>Kills the tweens whose target is this very object (not those of its transform).</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return TweenManager.KillByTarget(target, complete);
        }

        private static Tweener Vector(Transform target, float duration, Func<Vector3> getter, Action<Vector3> setter,
            Vector3 endValue)
        {
            return TweenManager.Add(new ValueTweener<Vector3>(target, duration, getter, setter, endValue, LerpVector));
        }

        private static Tweener Float(Transform target, float duration, Func<float> getter, Action<float> setter,
            float endValue)
        {
            return TweenManager.Add(new ValueTweener<float>(target, duration, getter, setter, endValue, LerpFloat));
        }

        private static Tweener Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode, bool local)
        {
            if (mode == RotateMode.LocalAxisAdd)
            {
                // Tweens the added angles from zero; the rotation at start is captured by the getter.
                Quaternion from = Quaternion.identity;
                return Vector(target, duration, () =>
                {
                    from = local ? target.localRotation : target.rotation;
                    return Vector3.zero;
                }, v => SetRotation(target, local, from * Quaternion.Euler(v)), endValue);
            }
            return Vector(target, duration, () => local ? target.localEulerAngles : target.eulerAngles,
                v => SetRotation(target, local, Quaternion.Euler(v)), endValue);
        }

        private static void SetRotation(Transform target, bool local, Quaternion rotation)
        {
            if (local)
            {
                target.localRotation = rotation;
            }
            else
            {
                target.rotation = rotation;
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (t != null && t.active)
            {
                t.autoKill = autoKillOnCompletion;
            }
            return t;
        }

        /// <summary>The object that DOKill finds the tween by.</summary>
        public static T SetTarget<T>(this T t, object target) where T : Tween
        {
            if (t != null && t.active)
            {
                t.target = target;
            }
            return t;
        }

        /// <summary>Number of loops, -1 forever; each loop restarts from the start values.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            if (t != null && t.active && !t.started)
            {
                t.loops = loops == 0 ? 1 : loops;
            }
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
            {
                t.ease = ease;
            }
            return t;
        }

        /// <summary>Wait before the first loop only; inside a sequence it shifts the tween's place instead.</summary>
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.started)
            {
                t.ApplyDelay(delay);
            }
            return t;
        }

        /// <summary>closePath: the path runs on from the last waypoint back to the first.</summary>
        public static Tweener SetOptions(this Tweener t, bool closePath)
        {
            if (t is PathTweener path && !path.started)
            {
                path.closed = closePath;
            }
            return t;
        }

        /// <summary>Turns the target's forward (z) axis to the point lookAhead (0..1 of the path) further on.</summary>
        public static Tweener SetLookAt(this Tweener t, float lookAhead)
        {
            if (t is PathTweener path)
            {
                path.lookAhead = Math.Clamp(lookAhead, 0.0001f, 0.9999f);
            }
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.active)
            {
                s.Add(t, false);
            }
            return s;
        }

        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && s.active)
            {
                s.Add(t, true);
            }
            return s;
        }
    }

    /// <summary>Controls; each does nothing on a null or killed tween.</summary>
    public static class TweenExtensions
    {
        /// <summary>complete: first jumps to the end and calls onComplete (not for infinite loops).</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            t?.DoKill(complete);
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            t?.DoPause();
            return t;
        }

        public static void PlayForward(this Tween t)
        {
            t?.DoPlayForward();
        }

        /// <summary>Back to the start values; no onComplete there, but an auto-kill tween dies.</summary>
        public static void PlayBackwards(this Tween t)
        {
            t?.DoPlayBackwards();
        }

        public static void Restart(this Tween t)
        {
            t?.DoRestart();
        }
    }
}
