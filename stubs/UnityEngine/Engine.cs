// Stand-in for the Unity player's frame loop (UnityEngine); written for this project, not Unity's code.
// The host (player, tests) advances frames with Step; nothing runs on its own.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
        static readonly ConcurrentQueue<Action> _messages = new ConcurrentQueue<Action>();
        static readonly List<(float at, Object obj)> _destroys = new List<(float, Object)>();

        /// <summary>Every live GameObject (scene objects and prefab templates) in creation order.</summary>
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        /// <summary>Raised once a frame, after messages and before Updates, with Time.deltaTime.</summary>
        public static event Action<float> TweenStep;

        /// <summary>Raised first by Reset, so other stand-ins clear their statics.</summary>
        public static event Action Resetting;

        /// <summary>The scene's root objects in creation order.</summary>
        public static IEnumerable<GameObject> RootObjects => Objects.Where(go => go.transform._parent == null && go._inScene).ToList();

        /// <summary>Runs the action at the start of the next Step, on the main thread (thread-safe).</summary>
        public static void Post(Action action) => _posted.Enqueue(action);

        /// <summary>At the next Step, SendMessage(methodName, arg) to the active object of that name (thread-safe).</summary>
        public static void QueueSendMessage(string objectName, string methodName, string arg)
        {
            _messages.Enqueue(() =>
            {
                var go = GameObject.Find(objectName);
                if (go == null)
                {
                    Debug.LogWarning("SendMessage " + methodName + ": no active object named " + objectName);
                }
                go?.SendMessage(methodName, arg);
            });
        }

        /// <summary>One frame: posted actions and messages, tweens, Start/Update, coroutines, end of frame, destroys.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            foreach (var queue in new[] { _posted, _messages })
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var action); n--)
                {
                    Run(action);
                }
            }
            var tweens = TweenStep;
            if (tweens != null)
            {
                Run(() => tweens(Time.deltaTime));
            }
            var behaviours = Behaviours.ToArray();
            foreach (var b in behaviours.Where(b => !b._started && b.isActiveAndEnabled))
            {
                b.CallStart();
            }
            foreach (var b in behaviours.Where(b => b._started && b.isActiveAndEnabled))
            {
                b.Call("Update");
            }
            foreach (var c in Coroutines.ToArray().Where(c => !c.Done && !c.WaitsForEndOfFrame && c.Ready()))
            {
                c.Advance();
            }
            foreach (var c in Coroutines.ToArray().Where(c => !c.Done && c.WaitsForEndOfFrame))
            {
                c.Advance();
            }
            for (var due = TakeDueDestroys(); due.Count > 0; due = TakeDueDestroys())
            {
                due.ForEach(DestroyNow);
            }
            Coroutines.RemoveAll(c => c.Done);
        }

        /// <summary>Calls OnApplicationFocus(focus) on every active and enabled MonoBehaviour.</summary>
        public static void Focus(bool focus)
        {
            foreach (var b in Behaviours.ToArray().Where(b => b.isActiveAndEnabled))
            {
                b.Call("OnApplicationFocus", focus);
            }
        }

        /// <summary>Destroys every object at once and clears queues, time and the engine's statics (a fresh launch).</summary>
        public static void Reset()
        {
            Resetting?.Invoke();
            Objects.Where(go => go.transform._parent == null).ToList().ForEach(DestroyNow);
            Objects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            _destroys.Clear();
            _posted.Clear();
            _messages.Clear();
            Time.Reset();
            Application.Reset();
            PlayerPrefs.Unload();
            Resources.Clear();
            Random.ResetSeed();
            Debug.unityLogger.logEnabled = true;
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void QueueDestroy(Object obj, float delay) => _destroys.Add((Time.time + delay, obj));

        static List<Object> TakeDueDestroys()
        {
            var due = _destroys.Where(d => d.at <= Time.time).Select(d => d.obj).ToList();
            _destroys.RemoveAll(d => d.at <= Time.time);
            return due.Where(o => o).ToList();
        }

        /// <summary>OnDisable (if active) and OnDestroy (if awoken) on the object and its children, then marks them destroyed.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj is Transform || !obj)
            {
                return;
            }
            if (!(obj is GameObject root))
            {
                if (obj is Component c)
                {
                    Kill(c.gameObject, c);
                    c.gameObject._components.Remove(c);
                }
                obj._destroyed = true;
                return;
            }
            var all = new List<GameObject>();
            CollectTree(root, all);
            foreach (var go in all.Where(go => go._activeCached))
            {
                go._activeCached = false;
                go._components.OfType<MonoBehaviour>().ToList().ForEach(mb => mb.Deactivate());
            }
            all.ForEach(go => go._components.ToList().ForEach(c => Kill(go, c)));
            root.transform.Attach(null);
            foreach (var go in all)
            {
                Objects.Remove(go);
                go._destroyed = true;
                go._components.ForEach(c => c._destroyed = true);
            }
        }

        static void Kill(GameObject go, Component c)
        {
            if (c is MonoBehaviour mb && !mb._destroyed)
            {
                if (go._activeCached)
                {
                    mb.Deactivate();
                }
                mb.StopAllCoroutines();
                if (mb._awoken)
                {
                    mb.Call("OnDestroy");
                }
                Behaviours.Remove(mb);
            }
        }

        static void CollectTree(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            go.transform._children.ToList().ForEach(child => CollectTree(child.gameObject, all));
        }

        /// <summary>
        /// After a change that may turn objects on or off (SetActive, SetParent, a new copy), calls
        /// Awake/OnEnable on what became active and OnDisable (ending coroutines) on what became inactive.
        /// </summary>
        internal static void RefreshActivation(GameObject go)
        {
            bool now = go.activeInHierarchy;
            if (now != go._activeCached)
            {
                go._activeCached = now;
                foreach (var mb in go._components.OfType<MonoBehaviour>().ToList())
                {
                    if (!mb._destroyed && go._activeCached == now)
                    {
                        if (now)
                        {
                            mb.Activate();
                        }
                        else
                        {
                            mb.Deactivate();
                        }
                    }
                }
            }
            foreach (var child in go.transform._children.ToList().Where(c => c._parent == go.transform))
            {
                RefreshActivation(child.gameObject);
            }
        }
    }
}
