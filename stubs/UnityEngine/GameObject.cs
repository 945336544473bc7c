// Stand-in for the Unity engine: GameObject, the node of the scene tree that holds components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, components.Contains(typeof(RectTransform)))
        {
            foreach (Type t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            _transform = rect ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            Engine.Register(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !_destroyed && (_transform.parent is null || _transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => Engine.SetActive(this, value);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type);

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

        IEnumerable<GameObject> Below(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform c in _transform._children.ToList())
                foreach (GameObject g in c.gameObject.Below(includeInactive)) yield return g;
        }
        /// <summary>The first on this object or one below it, depth first; inactive ones only when asked.</summary>
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => Below(includeInactive).SelectMany(g => g._components.OfType<T>()).FirstOrDefault();
        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; !(t is null); t = t.parent)
                if (t.gameObject.activeInHierarchy && t.gameObject._components.OfType<T>().Any()) return t.gameObject._components.OfType<T>().First();
            return default;
        }

        /// <summary>
        /// The options argument is ignored and each MonoBehaviour on this object is handed to
        /// Engine.SendMessage; with DontRequireReceiver, the only option defined here, Unity
        /// likewise stays silent when no component has the method.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            foreach (MonoBehaviour b in _components.OfType<MonoBehaviour>().ToList())
                Engine.SendMessage(b, methodName, value);
        }

        /// <summary>Finds an active object by name, or by a path of names from a root.</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split('/');
            foreach (GameObject g in Engine.AllObjects())
            {
                if (!g.activeInHierarchy || g.name != path[path.Length - 1]) continue;
                Transform t = g.transform;
                int i = path.Length - 1;
                while (i > 0 && !(t.parent is null) && t.parent.name == path[i - 1]) { t = t.parent; i--; }
                if (i == 0 && (!name.StartsWith("/") || t.parent is null)) return g;
            }
            return null;
        }
    }
}
