// Stand-in for the Unity engine API (UnityEngine objects, components, transforms, coroutine yieldables),
// written from the game's callers, not from Unity's source. The runtime rules live in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        internal readonly int id = Interlocked.Increment(ref nextId);
        internal bool destroyed;
        private string objectName = "";

        public virtual string name { get => objectName; set => objectName = value; }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().Name})";

        public static GameObject Instantiate(GameObject original, Transform parent) => Engine.Instantiate(original, parent, null, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
            => Engine.Instantiate(original, parent, position, rotation);

        /// <summary>
        /// Takes only a GameObject, unlike Unity's Destroy(Object), which can also remove a single
        /// component; removal waits for the end of the next Engine.Frame call.
        /// </summary>
        public static void Destroy(GameObject obj) => Engine.QueueDestroy(obj);
        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjectsOfType<T>();
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, enableCalled, started;

        /// <summary>
        /// There is no per-component enabled flag, so this depends only on the object and its
        /// parents being active, unlike Unity's isActiveAndEnabled, which also needs
        /// Behaviour.enabled.
        /// </summary>
        internal bool ActiveAndEnabled => !destroyed && go != null && go.activeInHierarchy;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true, prefab, dontDestroyOnLoad;
        private readonly Transform transformComponent;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, unlike Unity, where a plain GameObject gets a
            // Transform and only UI objects get a RectTransform.
            transformComponent = new RectTransform { go = this };
            components.Add(transformComponent);
            Engine.Register(this);
        }

        public Transform transform => transformComponent;
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => activeSelfFlag && (transformComponent.parentTransform == null || transformComponent.parentTransform.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)Engine.AddComponent(this, typeof(T));

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components) if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }
    }

    // Positions ignore rotation and scale: position = parent's position + localPosition.
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Vector3 scale = Vector3.one;
        internal Quaternion rot = Quaternion.identity;

        internal Transform() { }

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Vector3 localScale { get => scale; set => scale = value; }

        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.position + localPos;
            set => localPos = parentTransform == null ? value : value - parentTransform.position;
        }

        public int childCount => children.Count;

        // The first direct child with that name, or null.
        public Transform Find(string n)
        {
            foreach (Transform child in children)
            {
                if (child.go.name == n) return child;
            }
            return null;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays) => Engine.SetParent(this, p, worldPositionStays);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    // anchoredPosition is the x and y of localPosition (anchors and pivot in the middle).
    public class RectTransform : Transform
    {
        internal RectTransform() { }

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPos.x, localPos.y);
            set => localPos = new Vector3(value.x, value.y, localPos.z);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = Activator.CreateInstance<T>();
            Engine.Call(instance, "Awake");
            Engine.Call(instance, "OnEnable");
            return instance;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        // Stand-in helper: a blank placeholder sprite that only has a name.
        public static Sprite Create(string name) => new Sprite { name = name };
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped, unlike Unity, which keeps it in the attribute's header
        /// field.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// Has no isDone, progress or completed event, unlike Unity's AsyncOperation.
    /// </summary>
    public class AsyncOperation
    {
        private readonly Task task;

        // Stand-in helper for other stubs: the operation is done when the task has completed.
        public AsyncOperation(Task task) { this.task = task; }

        internal void WaitUntilDone()
        {
            try { task?.Wait(); } catch (Exception) { }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done, running;
        internal int resumeFrame;
        internal double resumeTime;
        internal Coroutine waitingOn;
        internal AsyncOperation operation;
        internal readonly List<Coroutine> waiters = new List<Coroutine>();

        internal Coroutine() { }
    }
}
