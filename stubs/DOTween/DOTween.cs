// Replacement for DOTween (DG.Tweening), written for this project from the game's calls; not DOTween's code.
// DOTween.Sequence, the enums and delegates, and the manager stepping tweens on Engine.TweenStep.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    /// <summary>Easing curves; tweeners default to OutQuad, sequences to Linear.</summary>
    public enum Ease
    {
        Linear,
        OutQuad,
        OutQuint,
    }

    public enum RotateMode
    {
        /// <summary>Euler angles tweened straight from the current ones to the given ones, turning past 360.</summary>
        FastBeyond360,
        /// <summary>The given euler angles are added on the target's own axes.</summary>
        LocalAxisAdd,
    }

    public enum PathType
    {
        CatmullRom,
    }

    public static class DOTween
    {
        /// <summary>A new sequence; one still empty when it would start is killed.</summary>
        public static Sequence Sequence()
        {
            return TweenManager.Add(new Sequence());
        }
    }

    /// <summary>
    /// Steps the top-level tweens in creation order (those made during a step move from the next one). Hooks into the
    /// engine on first use and again after each Engine.Reset.
    /// </summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();
        private static bool _hooked;

        internal static T Add<T>(T tween) where T : Tween
        {
            if (!_hooked)
            {
                _hooked = true;
                Engine.TweenStep += Update;
                Engine.Resetting += Clear;
            }
            _tweens.Add(tween);
            return tween;
        }

        internal static int KillByTarget(object target, bool complete)
        {
            int killed = 0;
            // Completing can run callbacks that add tweens; only those present now are considered.
            int count = _tweens.Count;
            for (int i = 0; i < count && i < _tweens.Count; i++)
            {
                Tween t = _tweens[i];
                if (t.active && !t.isSequenced && ReferenceEquals(t.target, target))
                {
                    t.DoKill(complete);
                    killed++;
                }
            }
            return killed;
        }

        private static void Update(float deltaTime)
        {
            int count = _tweens.Count;
            for (int i = 0; i < count && i < _tweens.Count; i++)
            {
                Tween t = _tweens[i];
                if (!t.active || t.isSequenced)
                {
                    continue;
                }
                // A destroyed target ends its tween quietly, paused or not.
                if (t.HasLostTarget())
                {
                    t.Deactivate();
                    continue;
                }
                t.Step(deltaTime);
            }
            _tweens.RemoveAll(t => !t.active || t.isSequenced);
        }

        private static void Clear()
        {
            foreach (Tween t in _tweens)
            {
                t.Deactivate();
            }
            _tweens.Clear();
            Engine.TweenStep -= Update;
            Engine.Resetting -= Clear;
            _hooked = false;
        }

        internal static void Invoke(TweenCallback callback)
        {
            if (callback != null)
            {
                Guard(() => callback());
            }
        }

        internal static void Invoke(TweenCallback<int> callback, int value)
        {
            if (callback != null)
            {
                Guard(() => callback(value));
            }
        }

        /// <summary>An exception in a callback is logged and the tweens go on, as DOTween's safe mode does.</summary>
        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogError("DOTween: error inside a tween callback: " + e);
            }
        }

        internal static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f)
            {
                return 0f;
            }
            if (t >= 1f)
            {
                return 1f;
            }
            float r = 1f - t;
            switch (ease)
            {
                case Ease.OutQuad:
                    return 1f - r * r;
                case Ease.OutQuint:
                    return 1f - r * r * r * r * r;
                default:
                    return t;
            }
        }
    }
}
