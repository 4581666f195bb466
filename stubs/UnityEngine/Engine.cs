// Not Unity API: the part of the Unity engine that runs the scripts, standing in for the player loop.
// The host and the tests drive it: register scenes, step frames, set the mouse and keys, send pointer events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal sealed class SceneData
        {
            public string Name;
            public Action Builder;
            public bool Loaded;
        }

        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Behaviour> _pendingStart = new List<Behaviour>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();
        private static readonly List<(float time, Action action)> _timers = new List<(float, Action)>();
        private static readonly List<Action> _pendingLoads = new List<Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<SceneData> _scenes = new List<SceneData>();
        internal static readonly SceneData _dontDestroyScene = new SceneData { Name = "DontDestroyOnLoad", Loaded = true };
        internal static SceneData _activeScene = new SceneData { Name = "", Loaded = true };
        private static SceneData _buildingScene;
        private static List<GameObject> _deferred;
        private static bool _inFrame;

        /// <summary>Unity's Application.dataPath: the folder whose Resources folders Resources.Load reads.</summary>
        public static string DataPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>Number of frames stepped so far.</summary>
        public static int FrameCount { get; private set; }

        /// <summary>Set once <see cref="Application.Quit"/> was called.</summary>
        public static bool QuitRequested { get; internal set; }

        #region Driver

        /// <summary>Registers a scene as Unity's build settings do: its build index is the order of registration.</summary>
        public static void RegisterScene(string name, Action builder) =>
            _scenes.Add(new SceneData { Name = name, Builder = builder });

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds, in Unity's order.</summary>
        public static void Step(float deltaTime)
        {
            _inFrame = true;
            FrameCount++;
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            RunStarts();
            // FixedUpdate runs exactly once per step, whatever deltaTime is; Unity runs it zero or
            // more times a frame at its fixed timestep.
            CallAll("FixedUpdate");
            CallAll("Update");
            // Blocks the frame, for up to ten seconds each, on every unfinished WWW that a
            // coroutine waits on, so that coroutine resumes in this same frame; Unity never blocks
            // a frame on a web request.
            foreach (var co in _coroutines.Where(c => c._www != null && !c._done).ToList())
                co._www.Wait();
            foreach (var co in _coroutines.ToList())
                if (!co._done && !co._atEndOfFrame && co._frame != FrameCount && (co._waiting == null || co._waiting()))
                    Advance(co);
            foreach (var timer in _timers.Where(t => t.time <= Time.time).ToList())
            {
                _timers.Remove(timer);
                timer.action();
            }
            CallAll("LateUpdate");
            foreach (var co in _coroutines.Where(c => c._atEndOfFrame).ToList())
                Advance(co);
            _coroutines.RemoveAll(c => c._done);
            _inFrame = false;
            while (_pendingDestroy.Count > 0)
            {
                var list = _pendingDestroy.ToList();
                _pendingDestroy.Clear();
                list.ForEach(DestroyNow);
            }
            var loads = _pendingLoads.ToList();
            _pendingLoads.Clear();
            loads.ForEach(load => load());
        }

        /// <summary>Runs frames of <paramref name="deltaTime"/> for <paramref name="seconds"/> of game time, calling <paramref name="afterFrame"/> after each.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 30f, Action afterFrame = null)
        {
            for (var t = 0f; t < seconds - 1e-4f && !QuitRequested; t += deltaTime)
            {
                Step(deltaTime);
                afterFrame?.Invoke();
            }
        }

        /// <summary>Calls <paramref name="action"/> after <paramref name="seconds"/> of game time.</summary>
        public static void Schedule(float seconds, Action action) => _timers.Add((Time.time + seconds, action));

        /// <summary>Ends the run as Unity does on quit: OnApplicationQuit to every script.</summary>
        public static void Quit()
        {
            QuitRequested = true;
            foreach (var b in _behaviours.ToList())
                Call(b, "OnApplicationQuit");
        }

        /// <summary>The application gains or loses the focus (and pauses while it has none), as Unity tells every script.</summary>
        public static void Focus(bool hasFocus)
        {
            foreach (var b in _behaviours.ToList())
            {
                Call(b, "OnApplicationFocus", hasFocus);
                Call(b, "OnApplicationPause", !hasFocus);
            }
        }

        /// <summary>The device runs low on memory, as Unity reports it to Application.lowMemory.</summary>
        public static void LowMemory() => Application.RaiseLowMemory();

        public static void SetMousePosition(float x, float y) => Input._mousePosition = new Vector3(x, y, 0);

        public static void SetMouseButton(int button, bool down) => Input._buttons[button] = down;

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
                Input._keys.Add(key);
            else
                Input._keys.Remove(key);
        }

        /// <summary>Sends a pointer event to <paramref name="target"/>, bubbling up to the first object that handles it.</summary>
        public static bool SendPointerEvent(GameObject target, EventTriggerType type)
        {
            for (var t = target.transform; !(t is null); t = t._parent)
            {
                var go = t.gameObject;
                if (!go.activeInHierarchy)
                    return false;
                var handled = false;
                var data = new PointerEventData();
                foreach (var c in go._components.ToList())
                {
                    if (c is Button button && type == EventTriggerType.PointerClick && button.enabled)
                    {
                        handled = true;
                        if (button.interactable)
                            button.onClick.Invoke();
                    }
                    if (c is EventTrigger trigger && trigger.enabled)
                        foreach (var entry in trigger.triggers.Where(e => e.eventID == type).ToList())
                        {
                            handled = true;
                            entry.callback.Invoke(data);
                        }
                    if (c is IPointerClickHandler clickHandler && type == EventTriggerType.PointerClick)
                    {
                        handled = true;
                        clickHandler.OnPointerClick(data);
                    }
                }
                if (handled)
                    return true;
            }
            return false;
        }

        /// <summary>All live objects of every loaded scene, active or not.</summary>
        public static IEnumerable<GameObject> AllGameObjects => _gameObjects.Where(go => !go._destroyed);

        #endregion

        #region Objects

        internal static void Register(GameObject go)
        {
            go._scene = _buildingScene ?? _activeScene;
            _gameObjects.Add(go);
            _deferred?.Add(go);
        }

        internal static Component Add(GameObject go, Component c)
        {
            c._gameObject = go;
            if (c is Transform t && go._components.Count > 0)
            {
                var old = go.transform;
                t._parent = old._parent;
                t.localPosition = old.localPosition;
                t.localRotation = old.localRotation;
                t.localScale = old.localScale;
                t._children.AddRange(old._children);
                t._children.ForEach(child => child._parent = t);
                if (!(t._parent is null))
                    t._parent._children[t._parent._children.IndexOf(old)] = t;
                go._components[0] = t;
                return t;
            }
            go._components.Add(c);
            if (c is MonoBehaviour mb)
                _behaviours.Add(mb);
            if (_deferred == null && go.activeInHierarchy)
                Activate(c);
            return c;
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject root, bool includeInactive)
        {
            yield return root;
            foreach (var child in root.transform._children.ToList())
                if (includeInactive || child.gameObject.activeInHierarchy)
                    foreach (var go in Hierarchy(child.gameObject, includeInactive))
                        yield return go;
        }

        internal static IEnumerable<T> InChildren<T>(GameObject root) => Hierarchy(root, false).SelectMany(go => go._components).OfType<T>();

        internal static void SetScene(GameObject root, SceneData scene)
        {
            foreach (var go in Hierarchy(root, true))
                go._scene = scene;
        }

        internal static bool IsLive(Behaviour b) => b._awoken && b.enabled && b.gameObject.activeInHierarchy && !b._destroyed;

        internal static void ChangeActivation(GameObject root, Action change)
        {
            var subtree = Hierarchy(root, true).ToList();
            var before = subtree.Select(go => go.activeInHierarchy).ToList();
            change();
            if (_deferred != null)
                return;
            for (var i = 0; i < subtree.Count; i++)
            {
                var now = subtree[i].activeInHierarchy;
                if (now == before[i])
                    continue;
                foreach (var c in subtree[i]._components.ToList())
                    if (now)
                        Activate(c);
                    else
                        Deactivate(c);
            }
        }

        private static void Activate(Component c)
        {
            if (!c._awoken)
            {
                c._awoken = true;
                Call(c, "Awake");
            }
            if (c is Behaviour b && !b._onEnabled && IsLive(b))
            {
                b._onEnabled = true;
                Call(b, "OnEnable");
                if (!b._started && !_pendingStart.Contains(b))
                    _pendingStart.Add(b);
            }
        }

        private static void Deactivate(Component c)
        {
            if (c is Behaviour b)
                Disable(b);
            if (c is MonoBehaviour mb)
                StopCoroutines(mb);
        }

        private static void Disable(Behaviour b)
        {
            if (!b._onEnabled)
                return;
            b._onEnabled = false;
            Call(b, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b, bool wasLive)
        {
            if (_deferred != null)
                return;
            if (IsLive(b))
                Activate(b);
            else if (wasLive)
                Disable(b);
        }

        /// <summary>Runs <paramref name="create"/> with Awake/OnEnable held back, then wakes what it made, as a scene load or Instantiate does.</summary>
        private static void Deferred(Action create)
        {
            var outer = _deferred;
            var made = _deferred = new List<GameObject>();
            try
            {
                create();
            }
            finally
            {
                _deferred = outer;
            }
            if (outer != null)
                outer.AddRange(made);
            else
                foreach (var go in made.Where(g => g.activeInHierarchy && !g._destroyed))
                    foreach (var c in go._components.ToList())
                        Activate(c);
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj._destroyed || _pendingDestroy.Contains(obj))
                return;
            _pendingDestroy.Add(obj);
            // Outside a frame and before the first step, the object is destroyed at once; Unity's
            // Destroy always waits until the end of the current frame.
            if (!_inFrame && FrameCount == 0)
                DestroyNow(obj);
        }

        private static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
                return;
            // Destroying a Transform here destroys its whole game object; Unity refuses with an
            // error and destroys nothing.
            if (obj is Component c && !(obj is Transform))
            {
                Deactivate(c);
                if (c._awoken)
                    Call(c, "OnDestroy");
                c.gameObject._components.Remove(c);
                Forget(c);
            }
            else if (obj is GameObject || obj is Transform)
            {
                var root = obj is Transform t ? t.gameObject : (GameObject)obj;
                var subtree = Hierarchy(root, true).ToList();
                foreach (var go in subtree)
                    foreach (var comp in go._components.ToList())
                        Deactivate(comp);
                foreach (var go in subtree)
                    foreach (var comp in go._components.Where(x => x._awoken).ToList())
                        Call(comp, "OnDestroy");
                root.transform._parent?._children.Remove(root.transform);
                root.transform._parent = null;
                foreach (var go in subtree)
                {
                    go._destroyed = true;
                    _gameObjects.Remove(go);
                    go._components.ForEach(Forget);
                }
            }
            else
                obj._destroyed = true;
        }

        private static void Forget(Component c)
        {
            c._destroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                _behaviours.Remove(mb);
            }
            _pendingStart.Remove(c as Behaviour);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            if (go is null)
                return;
            while (go.transform._parent is object)
                go = go.transform._parent.gameObject;
            SetScene(go, _dontDestroyScene);
        }

        internal static IEnumerable<T> FindObjectsOfType<T>() where T : Object =>
            _gameObjects.Where(go => go.activeInHierarchy && go._scene.Loaded).SelectMany(go => go._components).OfType<T>().ToList();

        internal static Object Instantiate(Object original)
        {
            var source = original is Component oc ? oc.gameObject : original as GameObject;
            if (source is null)
            {
                // An object that is neither a GameObject nor a Component is copied field by field,
                // private and non-serialized fields included; Unity's Instantiate copies only its
                // serialized data.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, original.GetType(), new Dictionary<object, object>(), true);
                return copy;
            }
            var map = new Dictionary<object, object>();
            Deferred(() =>
            {
                CloneHierarchy(source, null, map).name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from)
                        CopyFields(from, pair.Value, from.GetType(), map, from.GetType().Assembly == typeof(Object).Assembly);
            });
            return (Object)map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name) { _activeSelf = source._activeSelf, hideFlags = source.hideFlags };
            map[source] = clone;
            if (!(parent is null))
            {
                clone.transform._parent = parent;
                parent._children.Add(clone.transform);
                clone._scene = parent.gameObject._scene;
            }
            foreach (var c in source._components)
                map[c] = c is Transform && c == source._components[0] && c.GetType() == typeof(Transform)
                    ? clone.transform
                    : Add(clone, (Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var child in source.transform._children)
                CloneHierarchy(child.gameObject, clone.transform, map);
            return clone;
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, bool allFields)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var own = t == typeof(Component) || t == typeof(MonoBehaviour) || (t == typeof(Behaviour) && f.Name != "_enabled") || (t == typeof(Transform) && (f.Name == "_parent" || f.Name == "_children"));
                    var serialized = allFields || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)));
                    if (!own && serialized && Copyable(f.FieldType))
                        f.SetValue(to, Map(f.GetValue(from), map));
                }
        }

        private static bool Copyable(Type type) =>
            !typeof(Delegate).IsAssignableFrom(type) && !typeof(IDictionary).IsAssignableFrom(type) &&
            (type.IsValueType || type == typeof(string) || type.IsArray || typeof(Object).IsAssignableFrom(type) || typeof(IList).IsAssignableFrom(type) ||
             type.IsDefined(typeof(SerializableAttribute), false) || type.IsInterface);

        private static object Map(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++)
                        newArray.SetValue(Map(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        newList.Add(Map(item, map));
                    return newList;
                case string _:
                    return value;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || !type.IsDefined(typeof(SerializableAttribute), false))
                return value;
            var copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, type, map, true);
            return copy;
        }

        #endregion

        #region Messages

        private static MethodInfo Method(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var method))
                return method;
            for (var t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
            return _methods[(type, name)] = method;
        }

        internal static void Call(Component c, string name, object argument = null)
        {
            var method = Method(c.GetType(), name);
            if (method == null)
                return;
            try
            {
                var result = method.Invoke(c, method.GetParameters().Length == 0 ? null : new[] { argument });
                if (result is IEnumerator routine && c is MonoBehaviour mb)
                    StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static void CallAll(string name)
        {
            foreach (var b in _behaviours.ToList())
                if (b._started && IsLive(b))
                    Call(b, name);
        }

        private static void RunStarts()
        {
            for (var round = 0; round < 10 && _pendingStart.Count > 0; round++)
            {
                var list = _pendingStart.ToList();
                _pendingStart.Clear();
                foreach (var b in list.Where(x => !x._started && IsLive(x)))
                {
                    b._started = true;
                    Call(b, "Start");
                }
            }
        }

        internal static void SendMessage(GameObject go, string name)
        {
            // Calls the method on every component and says nothing when none has it; Unity's
            // SendMessage by default logs an error when no receiver is found.
            foreach (var c in go._components.ToList())
                Call(c, name);
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            _coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var co in _coroutines.Where(c => c._owner == (object)owner))
                co._done = true;
        }

        private static void Advance(Coroutine co)
        {
            co._waiting = null;
            co._www = null;
            co._atEndOfFrame = false;
            co._frame = FrameCount;
            while (!co._done)
            {
                var top = co._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co._done = true;
                    return;
                }
                if (co._done)
                    return;
                if (!moved)
                {
                    co._stack.Pop();
                    co._done = co._stack.Count == 0;
                    continue;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w:
                        var until = Time.time + w._seconds;
                        co._waiting = () => Time.time >= until;
                        return;
                    case WaitForEndOfFrame _:
                        co._atEndOfFrame = true;
                        return;
                    case WaitUntil u:
                        co._waiting = u._predicate;
                        return;
                    case IEnumerator nested:
                        co._stack.Push(nested);
                        continue;
                    case Coroutine other:
                        co._waiting = () => other._done;
                        return;
                    case WWW www:
                        co._www = www;
                        co._waiting = () => www.isDone;
                        return;
                    case AsyncOperation operation:
                        co._waiting = () => operation.isDone;
                        return;
                    default:
                        return;
                }
            }
        }

        #endregion

        #region Scenes

        internal static SceneData FindScene(string name) => _scenes.FirstOrDefault(s => s.Name == name);

        internal static AsyncOperation LoadScene(SceneData scene, LoadSceneMode mode)
        {
            var operation = new AsyncOperation();
            if (scene == null)
            {
                Debug.LogError("Scene couldn't be loaded because it has not been added to the build settings.");
                return operation;
            }
            void Load()
            {
                if (mode == LoadSceneMode.Single)
                {
                    DestroyRoots(s => s != _dontDestroyScene);
                    _scenes.ForEach(s => s.Loaded = false);
                }
                scene.Loaded = true;
                if (mode == LoadSceneMode.Single)
                    _activeScene = scene;
                _buildingScene = scene;
                try
                {
                    Deferred(scene.Builder);
                }
                finally
                {
                    _buildingScene = null;
                }
                operation._done = true;
            }
            if (_inFrame || FrameCount > 0)
                _pendingLoads.Add(Load);
            else
                Load();
            return operation;
        }

        internal static AsyncOperation UnloadScene(SceneData scene)
        {
            var operation = new AsyncOperation();
            _pendingLoads.Add(() =>
            {
                DestroyRoots(s => s == scene);
                scene.Loaded = false;
                operation._done = true;
            });
            return operation;
        }

        private static void DestroyRoots(Func<SceneData, bool> ofScene)
        {
            foreach (var go in _gameObjects.Where(g => ofScene(g._scene) && g.transform._parent is null).ToList())
                DestroyNow(go);
        }

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            if (scene == null || !scene.Loaded)
                throw new ArgumentException("Scene to move to is invalid.");
            SetScene(go, scene);
        }

        #endregion
    }
}
