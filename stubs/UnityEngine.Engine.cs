// Stand-in for the Unity engine's runtime (object lifecycle, frame loop, coroutines, Instantiate, scene loads),
// written from the game's callers, not from Unity's source. Engine itself is the host-facing part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        // Called by SceneManager.LoadScene(name) after the current scene's objects are destroyed.
        public static Action<string> SceneLoader;

        private const BindingFlags InstanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<GameObject> pendingDestroy = new List<GameObject>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private static bool building;
        private static int frame;
        private static double now;

        // ---- host-facing API ----

        public static void Reset()
        {
            foreach (GameObject go in objects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            foreach (Coroutine c in coroutines) c.done = true;
            objects.Clear();
            behaviours.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            building = false;
            frame = 0;
            now = 0;
            Time.time = 0;
            Time.deltaTime = 0;
            SceneLoader = null;
            PlayerPrefs.Clear();
            Unity.Services.Lobbies.LobbyService.Instance.Clear();
            Unity.Services.Authentication.AuthenticationService.Instance.SignOut();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            lock (Debug.Lines) Debug.Lines.Clear();
        }

        public static void BeginScene() => building = true;

        public static void EndScene()
        {
            building = false;
            Wake(behaviours.ToList());
        }

        /// <summary>
        /// Each frame runs Start, Update, the due coroutines and then the queued destroys;
        /// LateUpdate and FixedUpdate are never called here, unlike Unity.
        /// </summary>
        public static void Frame(float dt = 0.05f)
        {
            frame++;
            now += dt;
            Time.deltaTime = dt;
            Time.time = (float)now;

            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && mb.ActiveAndEnabled) Call(mb, "Update");
            }
            RunCoroutines();
            ApplyDestroys();
        }

        // The object and everything under it becomes an asset: never woken, not found, not destroyed by scene loads.
        public static void MarkPrefab(GameObject prefab) => prefab.prefab = true;

        // Sets a field by name (private [SerializeField] ones too), searching base classes.
        public static void Set(object target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, InstanceMembers);
                if (f != null) { f.SetValue(target, value); return; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        // ---- objects and components ----

        internal static void Register(GameObject go) => objects.Add(go);

        internal static bool IsPrefab(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parentTransform)
            {
                if (t.go.prefab) return true;
            }
            return false;
        }

        private static void Attach(GameObject go, Component c)
        {
            c.go = go;
            go.components.Add(c);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            // Every object already has its (Rect)Transform.
            if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            if (c is MonoBehaviour mb) Wake(new List<MonoBehaviour> { mb });
            return c;
        }

        internal static void SetParent(Transform t, Transform parent, bool worldPositionStays)
        {
            Vector3 world = t.position;
            t.parentTransform?.children.Remove(t);
            t.parentTransform = parent;
            parent?.children.Add(t);
            if (worldPositionStays) t.position = world;
            Refresh(t.go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            Transform root = go.transform;
            while (root.parentTransform != null) root = root.parentTransform;
            root.go.dontDestroyOnLoad = true;
        }

        internal static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy || IsPrefab(go)) continue;
                if (go is T self) found.Add(self);
                foreach (Component c in go.components) if (c is T t) found.Add(t);
            }
            return found.ToArray();
        }

        private static List<GameObject> Subtree(GameObject root)
        {
            var list = new List<GameObject> { root };
            for (int i = 0; i < list.Count; i++)
            {
                foreach (Transform child in list[i].transform.children) list.Add(child.go);
            }
            return list;
        }

        // ---- lifecycle ----

        private static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethod(name, InstanceMembers, null, Type.EmptyTypes, null);
            }
            methods[(type, name)] = found;
            return found;
        }

        // Calls the most derived parameterless method of that name (private ones too); a virtual one once.
        internal static object Call(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void LogException(Exception e) => Debug.LogError(e.ToString());

        internal static void Refresh(GameObject root)
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Subtree(root))
            {
                foreach (Component c in go.components) if (c is MonoBehaviour mb) list.Add(mb);
            }
            Wake(list);
        }

        // Awake for every component whose object is active (all Awakes first), then OnEnable/OnDisable
        // where the enabled state changed. Nothing happens while a scene is being built.
        internal static void Wake(List<MonoBehaviour> list)
        {
            if (building) return;
            // Sorting by creation id makes Awake and OnEnable follow creation order across
            // objects, where Unity guarantees no order between objects.
            list.Sort((a, b) => a.id.CompareTo(b.id));
            foreach (MonoBehaviour mb in list)
            {
                if (!mb.awoken && !mb.destroyed && mb.go.activeInHierarchy && !IsPrefab(mb.go))
                {
                    mb.awoken = true;
                    Call(mb, "Awake");
                }
            }
            foreach (MonoBehaviour mb in list)
            {
                if (!mb.awoken || mb.destroyed) continue;
                bool wanted = mb.ActiveAndEnabled;
                if (wanted && !mb.enableCalled)
                {
                    mb.enableCalled = true;
                    Call(mb, "OnEnable");
                }
                else if (!wanted && mb.enableCalled)
                {
                    mb.enableCalled = false;
                    Call(mb, "OnDisable");
                }
                if (!mb.go.activeInHierarchy) StopAllCoroutines(mb);
            }
        }

        private static void RunStarts()
        {
            while (true)
            {
                List<MonoBehaviour> due = behaviours.Where(mb => mb.awoken && !mb.started && mb.ActiveAndEnabled).ToList();
                if (due.Count == 0) return;
                foreach (MonoBehaviour mb in due)
                {
                    if (mb.started || !mb.ActiveAndEnabled) continue;
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(GameObject obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed || pendingDestroy.Contains(obj)) return;
            pendingDestroy.Add(obj);
        }

        private static void ApplyDestroys()
        {
            while (pendingDestroy.Count > 0)
            {
                GameObject[] batch = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (GameObject go in batch) DestroyNow(go);
            }
            Prune();
        }

        private static void Prune()
        {
            objects.RemoveAll(go => go.destroyed);
            behaviours.RemoveAll(mb => mb.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        private static void DestroyBehaviours(List<MonoBehaviour> list)
        {
            foreach (MonoBehaviour mb in list) StopAllCoroutines(mb);
            foreach (MonoBehaviour mb in list)
            {
                if (!mb.enableCalled) continue;
                mb.enableCalled = false;
                Call(mb, "OnDisable");
            }
            foreach (MonoBehaviour mb in list)
            {
                if (mb.awoken) Call(mb, "OnDestroy");
            }
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            List<GameObject> tree = Subtree(go);
            DestroyBehaviours(tree.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList());
            go.transform.parentTransform?.children.Remove(go.transform);
            foreach (GameObject g in tree)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
        }

        internal static void LoadScene(string sceneName)
        {
            // Objects are destroyed at once and SceneLoader builds the new scene within this call,
            // whereas Unity's LoadScene finishes loading in the next frame.
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentTransform == null && !go.prefab && !go.dontDestroyOnLoad) DestroyNow(go);
            }
            Prune();
            SceneLoader?.Invoke(sceneName);
        }

        // ---- coroutines ----

        private static bool Alive(MonoBehaviour owner) => !owner.destroyed && owner.go != null && !owner.go.destroyed && owner.go.activeInHierarchy;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null || !Alive(owner))
            {
                Debug.LogError($"{owner.name}: no coroutine runs on a hidden or destroyed object.");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c == null || c.done) return;
            c.done = true;
            // Whoever waited on a stopped coroutine goes on at the next frame.
            foreach (Coroutine waiter in c.waiters)
            {
                if (waiter.done || waiter.waitingOn != c) continue;
                waiter.waitingOn = null;
                waiter.resumeFrame = frame + 1;
            }
            c.waiters.Clear();
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (ReferenceEquals(c.owner, owner)) StopCoroutine(c);
            }
        }

        private static void Step(Coroutine c)
        {
            if (c.done || c.running) return;
            bool more;
            c.running = true;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                LogException(e);
                more = false;
            }
            c.running = false;
            if (c.done) return;
            if (more) WaitFor(c, c.routine.Current);
            else Finish(c);
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
            // A coroutine waiting on this one goes on at once.
            foreach (Coroutine waiter in c.waiters.ToArray())
            {
                if (waiter.done || waiter.waitingOn != c) continue;
                waiter.waitingOn = null;
                if (Alive(waiter.owner)) Step(waiter);
                else StopCoroutine(waiter);
            }
            c.waiters.Clear();
        }

        // Every yield waits at least until the next frame.
        private static void WaitFor(Coroutine c, object yielded)
        {
            c.resumeFrame = frame + 1;
            c.resumeTime = 0;
            c.operation = null;
            // Any other yielded value, such as null or a bare IEnumerator, only waits one frame
            // here; Unity instead runs a yielded IEnumerator as a nested coroutine.
            switch (yielded)
            {
                case WaitForSeconds wait:
                    c.resumeTime = now + wait.seconds;
                    break;
                case Coroutine child:
                    if (!child.done) { c.waitingOn = child; child.waiters.Add(c); }
                    break;
                case AsyncOperation operation:
                    c.operation = operation;
                    break;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!Alive(c.owner)) { StopCoroutine(c); continue; }
                if (c.waitingOn != null || frame < c.resumeFrame || now + 1e-6 < c.resumeTime) continue;
                // Real I/O (a web request) is waited for here, so it is done within one frame of virtual time.
                c.operation?.WaitUntilDone();
                Step(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        // ---- Instantiate ----

        internal static GameObject Instantiate(GameObject source, Transform parent, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject root = CloneTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            // All components exist before any field is copied, so references can point at any part of the clone.
            foreach ((Component from, Component to) in pairs) CopyFields(from, to, map);
            if (parent != null)
            {
                root.transform.parentTransform = parent;
                parent.children.Add(root.transform);
            }
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rot = rotation.Value;
            Refresh(root);
            return root;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(source.name) { activeSelfFlag = source.activeSelfFlag };
            var from = (RectTransform)source.transform;
            var to = (RectTransform)clone.transform;
            to.localPos = from.localPos;
            to.scale = from.scale;
            to.rot = from.rot;
            map[source] = clone;
            map[from] = to;
            foreach (Component component in source.components)
            {
                if (component is Transform) continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                Attach(clone, copy);
                map[component] = copy;
                pairs.Add((component, copy));
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneTree(child.go, map, pairs);
                childClone.transform.parentTransform = to;
                to.children.Add(childClone.transform);
            }
            return clone;
        }

        // Copies what Unity would serialize: public or [SerializeField] instance fields, not readonly,
        // not [NonSerialized], of a serializable type. Other fields keep what the constructor made.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceMembers))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    object value = f.GetValue(from);
                    if (IsNetworkVariable(f.FieldType))
                    {
                        // The clone keeps its own fresh NetworkVariable; only the value is copied.
                        object fresh = f.GetValue(to);
                        PropertyInfo valueProperty = f.FieldType.GetProperty("Value");
                        if (fresh != null && value != null) valueProperty.SetValue(fresh, valueProperty.GetValue(value));
                        continue;
                    }
                    if (!IsSerializable(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(value, f.FieldType, map));
                }
            }
        }

        private static bool IsNetworkVariable(Type t) => t.IsGenericType && t.GetGenericTypeDefinition().Name == "NetworkVariable`1";

        private static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // Arrays of arrays and lists of lists pass these checks, though Unity does not
            // serialize such nested collections.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || t.IsGenericType || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (type.IsArray)
            {
                var source = (Array)value;
                Type elementType = type.GetElementType();
                Array copy = Array.CreateInstance(elementType, source.Length);
                for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), elementType, map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                Type elementType = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(CopyValue(item, elementType, map));
                return copy;
            }
            if (type.IsValueType || value is string) return value;
            // A [Serializable] plain class: a shallow copy whose references into the original point into the clone.
            object shallow = memberwiseClone.Invoke(value, null);
            for (Type t = shallow.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceMembers))
                {
                    if (f.GetValue(shallow) is Object r && map.TryGetValue(r, out Object m)) f.SetValue(shallow, m);
                }
            }
            return shallow;
        }
    }
}
