// Stand-in for Unity's GameObject (UnityEngine); written for this project, not Unity's code.
// Every GameObject's transform is a RectTransform, as everything in this game is UI.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _activeCached;
        internal bool _inScene;
        internal bool _dontDestroyOnLoad;
        readonly RectTransform _transform = new RectTransform();

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>An object outside the scene (a prefab template, or a copy being built) when inScene is false.</summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            _inScene = inScene;
            _activeCached = inScene;
            _transform._gameObject = this;
            _components.Add(_transform);
            Engine.Objects.Add(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                var parent = _transform._parent;
                return !_destroyed && _activeSelf && (parent == null ? _inScene : parent.gameObject.activeInHierarchy);
            }
        }

        internal bool InScene => _transform._parent == null ? _inScene : _transform._parent.gameObject.InScene;

        public void SetActive(bool value)
        {
            if (_activeSelf != value && !_destroyed)
            {
                _activeSelf = value;
                Engine.RefreshActivation(this);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the component; on an active object its Awake and OnEnable run at once.</summary>
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return _transform;
            }
            var component = AddComponentQuiet(type);
            if (component is MonoBehaviour mb && activeInHierarchy)
            {
                mb.Activate();
            }
            return component;
        }

        /// <summary>Adds the component without any lifecycle call (for copies and templates being built).</summary>
        internal Component AddComponentQuiet(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component._gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour mb)
            {
                Engine.Behaviours.Add(mb);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default;
        }

        public Component GetComponent(Type type) => _components.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>() => _components.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

        /// <summary>Depth first from this object; only active objects unless includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            if (includeInactive || go.activeInHierarchy)
            {
                list.AddRange(go.GetComponents<T>());
                foreach (var child in go._transform._children)
                {
                    Collect(child.gameObject, includeInactive, list);
                }
            }
        }

        /// <summary>Calls the named method (0 or 1 parameter, any access) on every MonoBehaviour of the object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool received = false;
            foreach (var c in _components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb._destroyed)
                {
                    received |= mb.Receive(methodName, value);
                }
            }
            if (!received)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>The first active object with that name, or at that path ("root/child/...").</summary>
        public static GameObject Find(string name)
        {
            int slash = name.TrimStart('/').IndexOf('/');
            foreach (var go in Engine.Objects.ToArray())
            {
                if (slash < 0 ? go.name == name : go._transform._parent == null && go.name == name.TrimStart('/').Substring(0, slash))
                {
                    var found = slash < 0 ? go : go.transform.Find(name.TrimStart('/').Substring(slash + 1))?.gameObject;
                    if (found != null && found.activeInHierarchy)
                    {
                        return found;
                    }
                }
            }
            return null;
        }
    }
}
