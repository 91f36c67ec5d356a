// Stand-in for Unity's Coroutine and yield instructions (UnityEngine); written for this project, not
// Unity's code. A coroutine runs at once up to its first yield; the frame loop (Engine.Step) resumes
// it when what it waits for is over: null (next frame), WaitForSeconds (game time),
// WaitForSecondsRealtime, WaitForEndOfFrame, a nested IEnumerator, a Coroutine or an AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSecondsRealtime(float time) => Seconds = time;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>An operation that completes on a later frame; a coroutine yielding it resumes once isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        readonly List<IEnumerator> _stack = new List<IEnumerator>();
        readonly List<Coroutine> _waiters = new List<Coroutine>();
        object _wait;
        int _waitFrame;
        float _waitStart;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Add(routine);
        }

        internal bool Done { get; private set; }
        internal bool WaitsForEndOfFrame => _wait is WaitForEndOfFrame;
        internal void Stop() => Done = true;

        /// <summary>Whether what it waits for is over (checked from the frame after the yield on).</summary>
        internal bool Ready()
        {
            switch (_wait)
            {
                case var _ when Time.frameCount <= _waitFrame:
                    return false;
                case WaitForSeconds w:
                    return Time.time - _waitStart >= w.Seconds;
                case WaitForSecondsRealtime r:
                    return Time.realtimeSinceStartup - _waitStart >= r.Seconds;
                case Coroutine c:
                    return c.Done;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return true;
            }
        }

        /// <summary>Runs the routine (and nested ones) until the next yield that waits, or the end.</summary>
        internal void Advance()
        {
            while (!Done)
            {
                var top = _stack[_stack.Count - 1];
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Done = true;
                    return;
                }
                if (Done)
                {
                    return;
                }
                if (!more)
                {
                    _stack.RemoveAt(_stack.Count - 1);
                    if (_stack.Count == 0)
                    {
                        Finish();
                    }
                }
                else if (top.Current is IEnumerator nested)
                {
                    _stack.Add(nested);
                }
                else
                {
                    _wait = top.Current;
                    _waitFrame = Time.frameCount;
                    _waitStart = Time.time;
                    (_wait as Coroutine)?._waiters.Add(this);
                    return;
                }
            }
        }

        /// <summary>Coroutines waiting for this one go on at once, in the same frame.</summary>
        void Finish()
        {
            Done = true;
            foreach (var w in _waiters.FindAll(w => !w.Done && w._wait == this))
            {
                w.Advance();
            }
            _waiters.Clear();
        }
    }
}
