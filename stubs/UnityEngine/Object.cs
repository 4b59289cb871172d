// Stand-in for Unity's engine (UnityEngine): objects, components and behaviours, only what the
// game's scripts call. The frame loop that drives them is in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? (object)a == b : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject clone = ((original as GameObject) ?? (original as Component).gameObject).Clone(null);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return original is GameObject ? clone as T : clone.GetComponent(original.GetType()) as T;
        }

        /// <summary>
        /// Unlike Unity, which destroys at the end of the frame, this marks the whole tree
        /// destroyed and unlinks it at once.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject go)
            {
                foreach (MonoBehaviour b in go.Tree().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray()) Engine.Call(b, "OnDestroy");
                go.transform.parent = null;
                Engine.roots.Remove(go);
                foreach (GameObject g in go.Tree()) { g.destroyed = true; g.components.ForEach(c => c.destroyed = true); }
            }
            else if (o is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
        }

        public static void DontDestroyOnLoad(Object o) => Engine.kept.Add(o as GameObject ?? (o as Component).gameObject);

        public static T FindObjectOfType<T>() where T : Component =>
            Engine.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<T>()).FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        bool active = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.roots.Add(this);
        }

        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag here; Unity would also call OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public static GameObject Find(string name) =>
            Engine.roots.ToArray().SelectMany(r => r.Tree()).FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        internal IEnumerable<GameObject> Tree() =>
            new[] { this }.Concat(transform.children.ToArray().SelectMany(t => t.gameObject.Tree()));

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T GetComponent<T>() where T : Component => GetComponent(typeof(T)) as T;
        public T GetComponentInChildren<T>() where T : Component => GetComponentsInChildren<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>() where T : Component => Tree().SelectMany(g => g.components.OfType<T>()).ToArray();

        internal GameObject Clone(Transform parent)
        {
            GameObject clone = new GameObject(name) { active = active };
            clone.transform.parent = parent;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localScale = transform.localScale;
            foreach (Component c in components.Where(c => !(c is Transform)))
                clone.components.Add(c.CloneFor(clone));
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.Clone(clone.transform);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() where T : Component => gameObject.GetComponentsInChildren<T>();

        internal virtual Component CloneFor(GameObject owner)
        {
            Component c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition, localScale = new Vector3(1, 1, 1);
        public Quaternion rotation;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                if (value == null) { if (!Engine.roots.Contains(gameObject)) Engine.roots.Add(gameObject); }
                else Engine.roots.Remove(gameObject);
            }
        }

        public Vector3 position
        {
            // Adds offsets only, ignoring parent rotation and scale, which Unity applies.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        /// <summary>
        /// Matches direct children by name only; Unity also takes a slash-separated path.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal List<Coroutine> routines = new List<Coroutine>();

        internal override Component CloneFor(GameObject owner)
        {
            MonoBehaviour b = (MonoBehaviour)base.CloneFor(owner);
            b.started = false;
            b.routines = new List<Coroutine>();
            return b;
        }

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(routine);
            routines.Add(c);
            if (!c.Advance()) routines.Remove(c);
            return c;
        }

        public void StopAllCoroutines() => routines.Clear();

        internal void StepCoroutines()
        {
            foreach (Coroutine c in routines.ToArray())
                if (this && routines.Contains(c) && c.Ready() && !Engine.Guard(c.Advance))
                    routines.Remove(c);
        }
    }

    public class Coroutine
    {
        readonly IEnumerator routine;
        float resumeAt;
        int frame;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        internal bool Ready()
        {
            if (routine.Current is WWW www) www.Wait();
            return Engine.frame > frame && Time.time >= resumeAt;
        }

        internal bool Advance()
        {
            frame = Engine.frame;
            if (!routine.MoveNext()) return false;
            if (routine.Current is WaitForSeconds wait) resumeAt = Time.time + wait.seconds;
            return true;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
}

namespace UnityEngine.UI { }
