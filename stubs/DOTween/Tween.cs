// Replacement for DOTween (DG.Tweening), written for this project from the game's calls; not DOTween's code.
// Tween, Tweener and Sequence: timing, loops, delays, direction, completion and kill.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// A tween plays from the frame after it is made, waits its delay once, captures its start value when it starts,
    /// then runs its loops (-1 forever, each loop restarting from the start value). Reaching the end completes it
    /// (onComplete), reaching the start while playing backwards rewinds it; either way an auto-kill tween then dies.
    /// </summary>
    public abstract class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback<int> onWaypointChange;

        internal object target;
        internal bool active = true;
        internal bool isSequenced;
        internal float duration;
        internal float delay;
        internal int loops = 1;
        internal Ease ease = Ease.OutQuad;
        internal bool autoKill = true;
        internal bool started;
        // Place in a parent sequence and the local time last rendered there (-1: not yet).
        internal float seqStart;
        internal float seqTime = -1f;

        private bool _playing = true;
        private bool _backwards;
        private bool _complete;
        private float _delayLeft;
        private int _loop;
        private float _time;

        /// <summary>True once the tween has started playing (after its delay).</summary>
        public bool playedOnce { get; private set; }

        internal Tween(object target, float duration)
        {
            this.target = target;
            this.duration = Math.Max(duration, 0f);
        }

        /// <summary>Captures start values; false when there is nothing to play (the tween is then killed).</summary>
        internal abstract bool Startup();

        /// <summary>Applies the state at the given time within one loop (0..duration).</summary>
        internal abstract void Render(float time);

        internal virtual bool HasLostTarget() => target is UnityEngine.Object o && o == null;

        internal virtual void Deactivate() => active = false;

        internal float Eased(float time) => TweenManager.Evaluate(ease, duration > 0f ? time / duration : 1f);

        internal void ApplyDelay(float value) => delay = _delayLeft = Math.Max(value, 0f);

        internal bool EnsureStarted()
        {
            if (started)
            {
                return true;
            }
            if (!Startup())
            {
                Deactivate();
                return false;
            }
            started = true;
            playedOnce = true;
            return true;
        }

        internal void Step(float deltaTime)
        {
            if (!_playing)
            {
                return;
            }
            if (!_backwards && _delayLeft > 0f)
            {
                _delayLeft -= deltaTime;
                if (_delayLeft > 0f)
                {
                    return;
                }
                deltaTime = -_delayLeft;
                _delayLeft = 0f;
            }
            if (!EnsureStarted())
            {
                return;
            }
            if (_backwards)
            {
                StepBackward(deltaTime);
            }
            else
            {
                StepForward(deltaTime);
            }
        }

        private void StepForward(float deltaTime)
        {
            _time += deltaTime;
            // Each loop boundary passed: finish the loop, then restart from the start values.
            while (duration > 0f && _time >= duration && (loops < 0 || _loop < loops - 1))
            {
                Render(duration);
                _time -= duration;
                _loop++;
                if (!active)
                {
                    return;
                }
                Render(0f);
                if (!active)
                {
                    return;
                }
            }
            if (loops >= 0 && _time >= duration && (_loop >= loops - 1 || duration <= 0f))
            {
                _time = duration;
                _complete = true;
                _playing = false;
            }
            Render(_time);
            if (_complete && active)
            {
                TweenManager.Invoke(onComplete);
                // The callback may have restarted it.
                if (autoKill && _complete)
                {
                    Deactivate();
                }
            }
        }

        private void StepBackward(float deltaTime)
        {
            _time -= deltaTime;
            while (duration > 0f && _time < 0f && _loop > 0)
            {
                Render(0f);
                _time += duration;
                _loop--;
                if (!active)
                {
                    return;
                }
                Render(duration);
                if (!active)
                {
                    return;
                }
            }
            if (_time <= 0f)
            {
                _time = 0f;
                _complete = true;
                _playing = false;
            }
            Render(_time);
            if (_complete && autoKill && active)
            {
                Deactivate();
            }
        }

        internal void DoKill(bool complete)
        {
            if (!active)
            {
                return;
            }
            if (complete && loops >= 0 && EnsureStarted())
            {
                _loop = Math.Max(loops - 1, 0);
                _time = duration;
                _backwards = false;
                _complete = true;
                _playing = false;
                Render(duration);
                TweenManager.Invoke(onComplete);
            }
            Deactivate();
        }

        internal void DoPause() => _playing = false;

        internal void DoPlayForward()
        {
            if (!active || (_complete && !_backwards))
            {
                return;
            }
            _backwards = false;
            _complete = false;
            _playing = true;
        }

        internal void DoPlayBackwards()
        {
            if (!active || (_complete && _backwards))
            {
                return;
            }
            _backwards = true;
            _complete = false;
            _playing = true;
        }

        /// <summary>Back to the start values at once, delay included, then plays forward from the next frame.</summary>
        internal void DoRestart()
        {
            if (!active)
            {
                return;
            }
            _loop = 0;
            _time = 0f;
            _delayLeft = delay;
            _backwards = false;
            _complete = false;
            _playing = true;
            if (started)
            {
                Render(0f);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener(object target, float duration) : base(target, duration)
        {
        }
    }

    /// <summary>Tweens one value of a target between the value it has when the tween starts and an end value.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;
        private readonly Func<T, T, float, T> _lerp;
        private readonly T _end;
        private T _start;

        internal ValueTweener(UnityEngine.Object target, float duration, Func<T> getter, Action<T> setter, T end,
            Func<T, T, float, T> lerp) : base(target, duration)
        {
            _getter = getter;
            _setter = setter;
            _end = end;
            _lerp = lerp;
        }

        internal override bool Startup()
        {
            _start = _getter();
            return true;
        }

        internal override void Render(float time)
        {
            if (!HasLostTarget())
            {
                _setter(_lerp(_start, _end, Eased(time)));
            }
        }
    }

    /// <summary>
    /// Nested tweens placed on a timeline: Append puts one after everything so far (plus its own delay), Join at the
    /// same place as the last appended one. Nested tweens start (capture their start values) when the timeline first
    /// reaches them; going back, they are rewound in reverse order so the earliest start values win.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> _items = new List<Tween>();
        private float _lastStart;
        private float _renderedTime = -1f;

        internal Sequence() : base(null, 0f)
        {
            ease = Ease.Linear;
        }

        internal void Add(Tween tween, bool join)
        {
            if (tween == null || !tween.active || tween.isSequenced || tween == this || started)
            {
                return;
            }
            if (!join)
            {
                _lastStart = duration;
            }
            tween.isSequenced = true;
            tween.seqStart = _lastStart + tween.delay;
            tween.ApplyDelay(0f);
            _items.Add(tween);
            duration = Math.Max(duration, tween.seqStart + tween.duration);
        }

        internal override bool Startup() => _items.Count > 0;

        internal override bool HasLostTarget()
        {
            foreach (Tween item in _items)
            {
                if (item.HasLostTarget())
                {
                    return true;
                }
            }
            return false;
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            foreach (Tween item in _items)
            {
                item.Deactivate();
            }
        }

        internal override void Render(float time)
        {
            float t = Eased(time) * duration;
            bool forward = t >= _renderedTime;
            _renderedTime = t;
            for (int n = 0; n < _items.Count && active; n++)
            {
                Tween item = _items[forward ? n : _items.Count - 1 - n];
                if (!item.started && (!forward || t < item.seqStart || !item.EnsureStarted()))
                {
                    continue;
                }
                float local = Math.Clamp(t - item.seqStart, 0f, item.duration);
                if (local != item.seqTime)
                {
                    item.seqTime = local;
                    item.Render(local);
                }
            }
        }
    }

    /// <summary>
    /// Moves a transform's local position along a Catmull-Rom path at constant speed. The waypoints are the transform's
    /// position at start (only when it is not already on the first point) and the given points; a closed path runs on
    /// back to the first. onWaypointChange gets each waypoint's index as it is passed, 0 again at every lap start.
    /// </summary>
    internal sealed class PathTweener : Tweener
    {
        private const int Resolution = 10;

        private readonly Transform _transform;
        private readonly Vector3[] _path;
        private Vector3[] _wps;
        private float[] _lengths;
        private int _segments;
        private int _waypoint = -1;
        internal bool closed;
        internal float lookAhead = -1f;

        internal PathTweener(Transform target, Vector3[] path, float duration) : base(target, duration)
        {
            _transform = target;
            _path = path != null ? (Vector3[])path.Clone() : new Vector3[0];
        }

        internal override bool Startup()
        {
            List<Vector3> wps = new List<Vector3>();
            Vector3 start = _transform.localPosition;
            if (_path.Length == 0 || (_path[0] - start).sqrMagnitude > 1e-6f)
            {
                wps.Add(start);
            }
            wps.AddRange(_path);
            _wps = wps.ToArray();
            _segments = closed ? _wps.Length : _wps.Length - 1;
            // Cumulative length at each sample; sample s * Resolution is waypoint s.
            _lengths = new float[_segments * Resolution + 1];
            Vector3 prev = _wps[0];
            for (int i = 1; i < _lengths.Length; i++)
            {
                Vector3 p = PointOn((i - 1) / Resolution, (float)((i - 1) % Resolution + 1) / Resolution);
                _lengths[i] = _lengths[i - 1] + (p - prev).magnitude;
                prev = p;
            }
            return true;
        }

        internal override void Render(float time)
        {
            if (HasLostTarget())
            {
                return;
            }
            float total = _lengths[_lengths.Length - 1];
            float distance = Eased(time) * total;
            _transform.localPosition = PointAt(distance);
            if (lookAhead >= 0f && total > 0f)
            {
                LookAhead(distance, total);
            }
            int waypoint = 0;
            while (waypoint + 1 < _wps.Length && _lengths[(waypoint + 1) * Resolution] <= distance + 1e-4f)
            {
                waypoint++;
            }
            if (waypoint == _waypoint)
            {
                return;
            }
            // Forward: each waypoint passed, in order; back or a new lap: just the new one.
            int from = waypoint > _waypoint ? _waypoint + 1 : waypoint;
            _waypoint = waypoint;
            for (int i = from; i <= waypoint && active; i++)
            {
                TweenManager.Invoke(onWaypointChange, i);
            }
        }

        private void LookAhead(float distance, float total)
        {
            float ahead = distance + lookAhead * total;
            ahead = closed ? ahead % total : Math.Min(ahead, total);
            Vector3 look = PointAt(ahead);
            Transform parent = _transform.parent;
            if (parent != null)
            {
                look = parent.TransformPoint(look);
            }
            Vector3 direction = look - _transform.position;
            if (direction.sqrMagnitude > 1e-8f)
            {
                _transform.rotation = LookRotation(direction.normalized);
            }
        }

        /// <summary>As Unity's Quaternion.LookRotation(f, Vector3.up), which the core stand-in lacks.</summary>
        private static Quaternion LookRotation(Vector3 f)
        {
            Vector3 r = Vector3.Cross(Vector3.up, f);
            r = r.sqrMagnitude > 1e-8f ? r.normalized : Vector3.right;
            Vector3 u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
            }
            if (r.x > u.y && r.x > f.z)
            {
                float s = (float)Math.Sqrt(1f + r.x - u.y - f.z) * 2f;
                return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                float s = (float)Math.Sqrt(1f + u.y - r.x - f.z) * 2f;
                return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            float t = (float)Math.Sqrt(1f + f.z - r.x - u.y) * 2f;
            return new Quaternion((f.x + r.z) / t, (f.y + u.z) / t, 0.25f * t, (r.y - u.x) / t);
        }

        private Vector3 PointAt(float distance)
        {
            if (_segments <= 0)
            {
                return _wps[0];
            }
            int lo = 0;
            int hi = _lengths.Length - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (_lengths[mid] <= distance)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            float span = _lengths[hi] - _lengths[lo];
            float f = span > 0f ? Math.Clamp((distance - _lengths[lo]) / span, 0f, 1f) : 0f;
            float param = (lo + f) / Resolution;
            int segment = Math.Min((int)param, _segments - 1);
            return PointOn(segment, param - segment);
        }

        private Vector3 PointOn(int segment, float u)
        {
            Vector3 p0 = Waypoint(segment - 1);
            Vector3 p1 = Waypoint(segment);
            Vector3 p2 = Waypoint(segment + 1);
            Vector3 p3 = Waypoint(segment + 2);
            float u2 = u * u;
            float u3 = u2 * u;
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2
                + (3f * p1 - p0 - 3f * p2 + p3) * u3);
        }

        private Vector3 Waypoint(int i)
        {
            int n = _wps.Length;
            return closed ? _wps[((i % n) + n) % n] : _wps[Math.Clamp(i, 0, n - 1)];
        }
    }
}
