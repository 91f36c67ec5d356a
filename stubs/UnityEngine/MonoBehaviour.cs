// Stand-in for Unity's MonoBehaviour (UnityEngine); written for this project, not Unity's code.
// Lifecycle methods (Awake, OnEnable, Start, Update, OnDisable, OnDestroy, OnApplicationFocus) are
// found by name, public or private, as Unity does; the frame loop in Engine calls them.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo[]> _methods = new ConcurrentDictionary<(Type, string), MethodInfo[]>();

        internal bool _awoken;
        internal bool _started;
        bool _onEnableCalled;

        /// <summary>Runs the routine at once up to its first yield; the frame loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (_destroyed || !_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Engine.Coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.Owner == this)
            {
                routine.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            Engine.Coroutines.Where(c => c.Owner == this).ToList().ForEach(c => c.Stop());
        }

        /// <summary>Awake once, then OnEnable when enabled; called as the object becomes active.</summary>
        internal void Activate()
        {
            if (!_awoken)
            {
                _awoken = true;
                Call("Awake");
                if (_destroyed || !_gameObject._activeCached)
                {
                    return;
                }
            }
            if (enabled)
            {
                CallOnEnable();
            }
        }

        /// <summary>OnDisable, and the coroutines end, as the object becomes inactive.</summary>
        internal void Deactivate()
        {
            CallOnDisable();
            StopAllCoroutines();
        }

        internal void CallOnEnable()
        {
            if (!_onEnableCalled)
            {
                _onEnableCalled = true;
                Call("OnEnable");
            }
        }

        internal void CallOnDisable()
        {
            if (_onEnableCalled)
            {
                _onEnableCalled = false;
                Call("OnDisable");
            }
        }

        /// <summary>Start, run as a coroutine when it returns IEnumerator.</summary>
        internal void CallStart()
        {
            _started = true;
            if (Call("Start") is IEnumerator routine)
            {
                StartCoroutine(routine);
            }
        }

        /// <summary>Calls the script's method of that name taking these arguments, if it has one.</summary>
        internal object Call(string method, params object[] args)
        {
            var m = Methods(GetType(), method).FirstOrDefault(x => x.GetParameters().Length == args.Length);
            return m == null ? null : Invoke(m, args);
        }

        /// <summary>SendMessage's receiving end: a method of that name taking the value, or nothing.</summary>
        internal bool Receive(string method, object value)
        {
            var all = Methods(GetType(), method);
            var m = all.FirstOrDefault(x => x.GetParameters().Length == 1 && (value == null ? !x.GetParameters()[0].ParameterType.IsValueType : x.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
            if (m != null)
            {
                Invoke(m, new[] { value });
                return true;
            }
            m = all.FirstOrDefault(x => x.GetParameters().Length == 0);
            if (m != null)
            {
                Invoke(m, Array.Empty<object>());
            }
            return m != null;
        }

        object Invoke(MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        /// <summary>Instance methods of that name on the type and its bases up to MonoBehaviour, most derived first.</summary>
        static MethodInfo[] Methods(Type type, string name)
        {
            return _methods.GetOrAdd((type, name), key =>
            {
                var found = Enumerable.Empty<MethodInfo>();
                for (var t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = found.Concat(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(m => m.Name == key.Item2 && !m.IsGenericMethodDefinition && !m.IsAbstract));
                }
                return found.ToArray();
            });
        }
    }
}
