// A plain stand-in for the Unity engine, written for this project so that the scripts in src/ build
// and run under Mono without Unity. It holds only what those scripts use, plus the host interface
// UnityEngine.StandIn.Engine through which the player in example/ builds scenes and runs frames.
// Nothing is rendered: the screen's state is read back from the objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = "";

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : objectName; }
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject.name = value; else objectName = value; }
        }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        public static void DontDestroyOnLoad(Object target) => Engine.DontDestroyOnLoad(target);

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is Component c)
            {
                Engine.Instantiate(c.gameObject, out var map);
                return (T)map[c];
            }
            if (original is GameObject g)
                return (T)(Object)Engine.Instantiate(g, out _);
            // Other objects get a shallow MemberwiseClone that shares every reference field with
            // the original, where Unity copies an object's serialized data.
            return (T)original.MemberwiseClone();
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject g in Engine.SceneObjects())
            {
                if (!g.activeInHierarchy)
                    continue;
                if (g is T self)
                    return self;
                foreach (Component c in g.components)
                {
                    if (c is T t && !c.destroyed && (!(c is Behaviour b) || b.enabled))
                        return t;
                }
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool prefab;
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            // Every object gets a RectTransform as its first component, where Unity gives a plain
            // Transform to objects not made for UI; transform relies on it sitting at index 0.
            Attach(new RectTransform());
            if (inScene)
                Engine.AddRoot(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            // Turning an object off only clears the flag and reports nothing to Engine, where
            // Unity would call OnDisable on its scripts.
            if (value)
                Engine.Activated(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Engine.Added(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        // Self first, then depth first; inactive objects are skipped unless asked for.
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !g.activeInHierarchy)
                return;
            found.AddRange(g.components.Where(c => !c.destroyed).OfType<T>());
            foreach (Transform child in g.transform.children.ToList())
                Collect(child.gameObject, includeInactive, found);
        }

        /// <summary>
        /// A tag that no active object carries, or that is not defined, gives null here; Unity
        /// throws for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.SceneObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain flag: setting it calls nothing, where Unity runs OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(this, routine?.routine);
    }

    /// <summary>
    /// Positions, rotations and scales compose with the parent's by adding and scaling only: a
    /// parent's rotation does not turn its children's positions here.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        Vector3 localEuler;

        public Vector3 localEulerAngles
        {
            get { return localEuler; }
            set { localEuler = new Vector3(Mathf.Repeat(value.x, 360), Mathf.Repeat(value.y, 360), Mathf.Repeat(value.z, 360)); }
        }

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition); }
            set { localPosition = parent == null ? value : Vector3.Unscale(value - parent.position, parent.lossyScale); }
        }

        public Vector3 eulerAngles
        {
            get { return parent == null ? localEulerAngles : Add(parent.eulerAngles, localEulerAngles); }
            set { localEulerAngles = parent == null ? value : value - parent.eulerAngles; }
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        static Vector3 Add(Vector3 a, Vector3 b) => new Vector3(Mathf.Repeat(a.x + b.x, 360), Mathf.Repeat(a.y + b.y, 360), Mathf.Repeat(a.z + b.z, 360));

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, rot = eulerAngles, scale = lossyScale;
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            else
                Engine.RemoveRoot(gameObject);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            else
                Engine.AddRoot(gameObject);
            if (worldPositionStays)
            {
                position = pos;
                eulerAngles = rot;
                localScale = parent == null ? scale : Vector3.Unscale(scale, parent.lossyScale);
            }
            if (newParent != null && gameObject.activeInHierarchy)
                Engine.Activated(gameObject);
        }

        public void SetAsFirstSibling()
        {
            if (parentTransform == null)
                return;
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(0, this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingFor;
        internal float resumeTime;
        internal int waitTick;
        internal int waitFrame;
        internal bool done;
    }

    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
