// Stand-in for Unity's Component and Behaviour (UnityEngine); written for this project, not Unity's code.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;

        internal override string GetName() => _gameObject != null ? _gameObject.name : base.GetName();

        internal override void SetName(string value)
        {
            if (_gameObject != null)
            {
                _gameObject.name = value;
            }
            base.SetName(value);
        }

        /// <summary>
        /// This stub offers only these two lookups, while Unity's Component also has
        /// GetComponentInParent, TryGetComponent, CompareTag and more.
        /// </summary>
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        /// <summary>Turning a MonoBehaviour on or off on an active object calls its OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (this is MonoBehaviour mb && _gameObject != null && _gameObject._activeCached && mb._awoken)
                {
                    if (value)
                    {
                        mb.CallOnEnable();
                    }
                    else
                    {
                        mb.CallOnDisable();
                    }
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && !_destroyed && _gameObject != null && _gameObject.activeInHierarchy;
    }
}
