// Stand-in for the Unity engine: the engine's loop, run by the host. There is no renderer.
//
// Host-facing calls (the example program and the tests use them):
//   Engine.LoadScene(string name, Action build)  builds a scene in code, as Unity loads one: the objects made
//       in build are awakened (Awake, OnEnable) once build returns; SceneManager.LoadScene(name) unloads the
//       current scene and runs build again at the start of the next frame.
//   Engine.RunFrame() / Engine.RunFrames(int n)  runs frames: Start, Update, Invoke, coroutines, LateUpdate,
//       queued Destroy, WaitForEndOfFrame coroutines. Each frame lasts Engine.FrameTime seconds of game time.
//   Engine.Click / PointerEnter / PointerExit(GameObject)  the mouse, as the EventSystem sends it.
//   Engine.Type(GameObject, string)  types into an InputField or TMP_InputField.
//   Engine.PressKey(KeyCode) / HoldKey(KeyCode, bool)  the keyboard (PressKey is down for the next frame).
//   Engine.HasQuit  true once Application.Quit has run; Engine.OpenedURLs  what Application.OpenURL opened.
//   Engine.Reset()  destroys everything and starts time again.
//   Also: UnityEventBase.AddPersistentListener(target, method[, argument]) for listeners set in the inspector,
//   and Application.dataPath / streamingAssetsPath, which the host may set.
// The engine state is static: one scene at a time per process.
// A message that throws is logged and the frame goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Keeps every object, asset, coroutine, queued Destroy and scheduled Invoke in static lists
    /// and sends Unity's messages by reflection, looking each one up by name. Scripts are woken
    /// when their object becomes active and put to sleep when it goes inactive. Instantiate
    /// rebuilds a hierarchy's components, then copies their serialized fields through a map from
    /// each original to its copy.
    /// </summary>
    public static class Engine
    {
        internal const BindingFlags AnyInstance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<Object> _assets = new List<Object>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<Object> _destroyQueue = new List<Object>();
        static readonly List<Invocation> _invokes = new List<Invocation>();
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static readonly Dictionary<string, MethodInfo> _messages = new Dictionary<string, MethodInfo>();
        static int _building;
        static bool _inFrame, _inEndOfFrame, _quitAsked;
        internal static string _pendingScene;
        internal static Scene _activeScene = new Scene("");

        public static float FrameTime = 1f / 60f;
        public static bool HasQuit { get; private set; }
        public static readonly List<string> OpenedURLs = new List<string>();

        class Invocation { public MonoBehaviour owner; public string method; public float at; }

        // ---- scenes and frames ----

        public static void LoadScene(string name, Action build)
        {
            _scenes[name] = build;
            OpenScene(name);
        }

        internal static bool SceneExists(string name) => _scenes.ContainsKey(name);

        static void OpenScene(string name)
        {
            foreach (GameObject g in _objects.Where(g => g.transform.parent is null && !g._dontDestroyOnLoad).ToList()) DestroyNow(g);
            _activeScene = new Scene(name);
            _building++;
            try { _scenes[name]?.Invoke(); }
            finally { _building--; }
            foreach (GameObject g in _objects.ToList()) if (g.activeInHierarchy) Wake(g, false);
        }

        public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }

        public static void RunFrame()
        {
            if (HasQuit) return;
            _inFrame = true;
            try
            {
                if (_pendingScene != null) { string s = _pendingScene; _pendingScene = null; OpenScene(s); }
                Time.Advance(FrameTime);
                Input.BeginFrame();
                // Unity also sends FixedUpdate on its fixed time step, and OnGUI; this loop sends
                // neither.
                foreach (MonoBehaviour b in Behaviours()) if (b._live && !b._started) { b._started = true; Message(b, "Start"); }
                foreach (MonoBehaviour b in Behaviours()) if (b._live && b._started) Message(b, "Update");
                RunInvokes();
                StepCoroutines();
                foreach (MonoBehaviour b in Behaviours()) if (b._live && b._started) Message(b, "LateUpdate");
                // Enabled cameras render (clear) into their target texture each frame.
                foreach (Camera c in _objects.SelectMany(g => g._components.OfType<Camera>()).ToList()) if (c.isActiveAndEnabled) c.Render();
                ProcessDestroys();
                _inEndOfFrame = true;
                StepCoroutines();
                _inEndOfFrame = false;
                ProcessDestroys();
                Input.EndFrame();
            }
            finally { _inFrame = _inEndOfFrame = false; }
            if (_quitAsked) DoQuit();
        }

        static List<MonoBehaviour> Behaviours() => _objects.SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();
        internal static IEnumerable<GameObject> AllObjects() => _objects.ToList();

        internal static IEnumerable<Object> FindObjects(System.Type type)
        {
            foreach (GameObject g in _objects.ToList())
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g._components.ToList()) if (type.IsInstanceOfType(c)) yield return c;
            }
            foreach (Object a in _assets.ToList()) if (type.IsInstanceOfType(a)) yield return a;
        }

        public static void Reset()
        {
            foreach (GameObject g in _objects.Where(g => g.transform.parent is null).ToList()) DestroyNow(g);
            _objects.Clear(); _assets.Clear(); _coroutines.Clear(); _destroyQueue.Clear(); _invokes.Clear();
            _scenes.Clear();
            _pendingScene = null; _activeScene = new Scene("");
            HasQuit = _quitAsked = false;
            OpenedURLs.Clear();
            Time.Reset();
            Input.Reset();
            EventSystem.current = null;
        }

        internal static void Quit()
        {
            _quitAsked = true;
            if (!_inFrame) DoQuit();
        }

        static void DoQuit()
        {
            if (HasQuit) return;
            foreach (MonoBehaviour b in Behaviours()) if (b._live) Message(b, "OnApplicationQuit");
            foreach (GameObject g in _objects.Where(g => g.transform.parent is null).ToList()) DestroyNow(g);
            HasQuit = true;
        }

        // ---- messages ----

        static MethodInfo FindMethod(System.Type type, string name, System.Type arg)
        {
            string key = type.FullName + ":" + name + ":" + arg;
            if (_messages.TryGetValue(key, out MethodInfo found)) return found;
            for (System.Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).Where(m => m.Name == name))
                {
                    ParameterInfo[] p = m.GetParameters();
                    if (p.Length == 0 && found == null) found = m;
                    if (arg != null && p.Length == 1 && p[0].ParameterType.IsAssignableFrom(arg)) { found = m; break; }
                }
                if (found != null) break;
            }
            return _messages[key] = found;
        }

        internal static void Message(MonoBehaviour b, string name) { if (!b._destroyed) SendMessage(b, name); }

        /// <summary>Calls a method by name on a script, with the value when it takes one; logs what it throws.</summary>
        internal static bool SendMessage(Object target, string name, object value = null)
        {
            MethodInfo m = FindMethod(target.GetType(), name, value?.GetType());
            if (m == null) return false;
            try
            {
                object r = m.Invoke(target, m.GetParameters().Length == 1 ? new[] { value } : null);
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            return true;
        }

        // ---- objects, activation and components ----

        internal static void Register(GameObject g) => _objects.Add(g);

        internal static void RegisterAsset(Object o) => _assets.Add(o);

        static void Wake(GameObject g, bool withChildren)
        {
            foreach (MonoBehaviour b in g._components.OfType<MonoBehaviour>().ToList()) Wake(b);
            if (withChildren)
                foreach (Transform c in g.transform._children.ToList()) if (c.gameObject._activeSelf) Wake(c.gameObject, true);
        }

        static void Wake(MonoBehaviour b)
        {
            if (_building > 0 || b._destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b._awoken) { b._awoken = true; Message(b, "Awake"); }
            if (b._enabled && !b._live && !b._destroyed && b.gameObject.activeInHierarchy) { b._live = true; Message(b, "OnEnable"); }
        }

        static void Sleep(GameObject g)
        {
            foreach (MonoBehaviour b in g._components.OfType<MonoBehaviour>().ToList()) Sleep(b, true);
            foreach (Transform c in g.transform._children.ToList()) if (c.gameObject._activeSelf) Sleep(c.gameObject);
        }

        static void Sleep(MonoBehaviour b, bool stopCoroutines)
        {
            if (stopCoroutines) StopCoroutines(c => c._owner == b);
            if (!b._live) return;
            b._live = false;
            Message(b, "OnDisable");
        }

        internal static void SetActive(GameObject g, bool value)
        {
            if (g._activeSelf == value) return;
            bool before = g.activeInHierarchy;
            g._activeSelf = value;
            if (before != g.activeInHierarchy) ActivationChanged(g, !before);
        }

        static void ActivationChanged(GameObject g, bool active) { if (active) Wake(g, true); else Sleep(g); }

        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (!(b is MonoBehaviour mb)) return;
            if (enabled) Wake(mb); else Sleep(mb, false);
        }

        internal static void SetParent(Transform t, Transform p)
        {
            if (!(p is null) && p.IsChildOf(t)) { Debug.LogError("Cannot parent an object to itself or to one of its children."); return; }
            bool before = t.gameObject.activeInHierarchy;
            t._parent?._children.Remove(t);
            t._parent = p;
            p?._children.Add(t);
            if (before != t.gameObject.activeInHierarchy) ActivationChanged(t.gameObject, !before);
        }

        internal static Component AddComponent(GameObject g, System.Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(g.transform is RectTransform)) ReplaceTransform(g, new RectTransform());
                return g.transform;
            }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (g.GetComponent(r.m_Type0) is null) AddComponent(g, r.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = g;
            g._components.Add(c);
            if (c is MonoBehaviour b) Wake(b);
            return c;
        }

        static void ReplaceTransform(GameObject g, Transform t)
        {
            Transform old = g.transform;
            t._gameObject = g;
            t._parent = old._parent;
            t._children.AddRange(old._children);
            foreach (Transform c in t._children) c._parent = t;
            if (!(old._parent is null)) old._parent._children[old._parent._children.IndexOf(old)] = t;
            t.m_LocalRotation = old.m_LocalRotation;
            g._components[g._components.IndexOf(old)] = t;
            g._transform = t;
            old._destroyed = true;
        }

        // ---- Destroy ----

        internal static void QueueDestroy(Object o)
        {
            if (!(o is null) && !o._destroyed) _destroyQueue.Add(o);
        }

        static void ProcessDestroys()
        {
            foreach (Object o in _destroyQueue.ToList())
            {
                _destroyQueue.Remove(o);
                DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o._destroyed) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy) Sleep(g);
                DestroyTree(g);
                g.transform._parent?._children.Remove(g.transform);
                g.transform._parent = null;
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour b) { Sleep(b, true); if (b._awoken) Message(b, "OnDestroy"); }
                c.gameObject?._components.Remove(c);
                c._destroyed = true;
            }
            else
            {
                if (o is ScriptableObject) { SendMessage(o, "OnDisable"); SendMessage(o, "OnDestroy"); }
                _assets.Remove(o);
                o._destroyed = true;
            }
        }

        static void DestroyTree(GameObject g)
        {
            foreach (Component c in g._components.ToList())
                if (c is MonoBehaviour b) { StopCoroutines(x => x._owner == b); if (b._awoken) Message(b, "OnDestroy"); }
            foreach (Transform t in g.transform._children.ToList()) DestroyTree(t.gameObject);
            foreach (Component c in g._components) c._destroyed = true;
            g._destroyed = true;
            _objects.Remove(g);
        }

        // ---- Instantiate ----

        /// <summary>
        /// Copies an object: a GameObject with its whole hierarchy, or the hierarchy of a component, then the
        /// serialized fields of every component; references into the copied hierarchy point into the copy.
        /// </summary>
        internal static Object Clone(Object original, Transform parent)
        {
            if (original is null || original._destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                // Copies an asset field by field, so its arrays, lists and class fields are shared
                // with the original; only a Texture2D's pixels get their own array. Unity's
                // Instantiate gives the copy its own serialized data.
                var copy = (Object)typeof(object).GetMethod("MemberwiseClone", AnyInstance).Invoke(original, null);
                copy.name = original.name + "(Clone)";
                if (copy is Texture2D tex) tex._pixels = (Color32[])tex._pixels.Clone();
                _assets.Add(copy);
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component from) CopyFields(from, pair.Value, from.GetType(), map, 0);
            if (!(parent is null)) { parent._children.Add(root.transform); root.transform._parent = parent; }
            if (root.activeInHierarchy) Wake(root, true);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, src.transform is RectTransform);
            g._activeSelf = src._activeSelf;
            map[src] = g;
            map[src.transform] = g.transform;
            foreach (Component c in src._components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy._gameObject = g;
                g._components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform._children)
            {
                GameObject cc = CopyTree(child.gameObject, map);
                cc.transform._parent = g.transform;
                g.transform._children.Add(cc.transform);
            }
            return g;
        }

        static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType);

        static bool Serializable(System.Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
            return (t.IsValueType || !t.IsAbstract) && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
        }

        static bool Element(System.Type t) => Serializable(t) && !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        static void CopyFields(object from, object to, System.Type type, Dictionary<Object, Object> map, int depth)
        {
            for (System.Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
                    if (Serialized(f))
                        f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return v;
                case Array a:
                    Array arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l) list.Add(CopyValue(e, map, depth));
                    return list;
            }
            System.Type type = v.GetType();
            // A serialized class nested inside eight others is not copied: the original instance
            // goes into the copy, so both share it. Unity never shares a plain serialized class
            // between an object and its clone.
            if (type.IsPrimitive || type.IsEnum || depth > 7) return v;
            object copy = type.IsValueType ? v : type.GetConstructor(AnyInstance, null, System.Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : FormatterServices.GetUninitializedObject(type);
            CopyFields(v, copy, type, map, depth + 1);
            return copy;
        }

        // ---- coroutines and Invoke ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            _coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in _coroutines.Where(which).ToList()) { c._done = true; _coroutines.Remove(c); }
        }

        static void Step(Coroutine c)
        {
            while (!c._done)
            {
                IEnumerator top = c._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; c._stack.Clear(); }
                if (c._done) return;
                if (!more)
                {
                    if (c._stack.Count > 0) c._stack.Pop();
                    if (c._stack.Count == 0) { c._done = true; _coroutines.Remove(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c._stack.Push(nested); continue; }
                c._wait = y;
                c._frame = Time.frameCount;
                c._endFrame = _inEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                if (y is WaitForSecondsRealtime wr) c._resumeAt = Time.realtimeSinceStartup + wr.waitTime;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c._done) return false;
            if (_inEndOfFrame) return c._wait is WaitForEndOfFrame && Time.frameCount >= c._endFrame;
            if (c._wait is WaitForEndOfFrame || Time.frameCount <= c._frame) return false;
            switch (c._wait)
            {
                case WaitForSecondsRealtime _: return Time.realtimeSinceStartup >= c._resumeAt;
                case Coroutine other: return other._done;
                default: return true;
            }
        }

        static void StepCoroutines()
        {
            foreach (Coroutine c in _coroutines.ToList()) if (Ready(c)) Step(c);
        }

        internal static void ScheduleInvoke(MonoBehaviour b, string method, float time) =>
            _invokes.Add(new Invocation { owner = b, method = method, at = Time.time + time });

        static void RunInvokes()
        {
            foreach (Invocation i in _invokes.Where(i => i.at <= Time.time).ToList())
            {
                _invokes.Remove(i);
                if (!i.owner._destroyed && !SendMessage(i.owner, i.method))
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
            }
        }

        // ---- input from the host ----

        public static void PressKey(KeyCode key) => Input.Press(key);
        public static void HoldKey(KeyCode key, bool held) => Input.Hold(key, held);

        static void Handle<T>(GameObject g, Action<T> send, bool bubble) where T : class
        {
            for (Transform t = g.transform; !(t is null); t = t.parent)
            {
                var handlers = t.gameObject._components.OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
                foreach (T h in handlers) send(h);
                if (handlers.Count > 0 && bubble) return;
            }
        }

        /// <summary>A click on the object: selects its Selectable, then sends OnPointerClick up to the first handler.</summary>
        public static void Click(GameObject g)
        {
            if (!g.activeInHierarchy) return;
            var data = new PointerEventData();
            Selectable s = g.GetComponentInParent<Selectable>();
            EventSystem.current?.SetSelectedGameObject(s != null && s.IsInteractable() ? s.gameObject : null);
            Handle<IPointerClickHandler>(g, h => h.OnPointerClick(data), true);
        }

        public static void PointerEnter(GameObject g)
        {
            if (g.activeInHierarchy) Handle<IPointerEnterHandler>(g, h => h.OnPointerEnter(new PointerEventData()), false);
        }

        public static void PointerExit(GameObject g)
        {
            if (g.activeInHierarchy) Handle<IPointerExitHandler>(g, h => h.OnPointerExit(new PointerEventData()), false);
        }

        /// <summary>Typing into an input field: selects it and sets the text (onValueChanged).</summary>
        public static void Type(GameObject g, string text)
        {
            // Sets the whole text in one assignment, replacing what was there. In Unity, keyboard
            // typing edits at the caret one character at a time, and each change raises
            // onValueChanged.
            EventSystem.current?.SetSelectedGameObject(g);
            InputField f = g.GetComponent<InputField>();
            if (f != null && f.IsInteractable()) f.text = text;
            TMPro.TMP_InputField t = g.GetComponent<TMPro.TMP_InputField>();
            if (t != null && t.IsInteractable()) t.text = text;
        }
    }
}
