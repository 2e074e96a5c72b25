// Stand-in for the Unity engine's object model: Object (destroyed-is-null), GameObject, Component, Behaviour,
// MonoBehaviour and Transform, with Unity's lifetime rules (Awake/Start/OnDestroy, prefabs as assets,
// Instantiate by deep clone, deferred Destroy, DontDestroyOnLoad).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        internal bool _destroyed;
        [SerializeField] string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object x ? this == x : (o == null && IsNull(this)); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object o) { if (!IsNull(o)) World.PendingDestroy.Add(o); }
        public static void DestroyImmediate(Object o) { World.DestroyNow(o); }
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._keepOnLoad = true;
        }
        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return (T[])FindObjectsOfType(typeof(T)); }
        public static Object[] FindObjectsOfType(Type t)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in World.Live())
            {
                if (!go.activeInHierarchy) continue;
                if (t.IsInstanceOfType(go)) found.Add(go);
                // as Unity, a disabled component of an active object is found too
                foreach (Component c in go._components)
                    if (t.IsInstanceOfType(c)) found.Add(c);
            }
            Array arr = Array.CreateInstance(t, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return (Object[])arr;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // The copy is woken inside the plain Instantiate call and only then moved, so its
            // Awake sees the original's position and rotation, whereas Unity creates the copy at
            // the given pose before Awake runs.
            Object o = Instantiate(original);
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) { go.transform.position = position; go.transform.rotation = rotation.Safe; }
            return o;
        }
        public static T Instantiate<T>(T original) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // Objects with no GameObject are copied shallowly, so a cloned Material shares its
                // color and float dictionaries with the original and a change to one shows on
                // both; Unity gives the copy its own values.
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = Cloner.CloneHierarchy(src, null, map);
            clone.name = src.name + "(Clone)";
            if (src._isAsset && src.transform.parent == null) clone._prefab = src;
            Cloner.CopyFields(map);
            World.AwakenTree(clone);
            return (T)map[original];
        }
    }

    public class GameObject : Object
    {
        internal List<Component> _components = new List<Component>();
        internal bool _isAsset, _keepOnLoad, _fromScene;
        internal GameObject _prefab;
        [SerializeField] bool _activeSelf = true;
        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            _isAsset = World.BuildingAssets > 0;
            _fromScene = World.Loading > 0;
            AddComponentInternal(typeof(Transform));
            if (!_isAsset) World.All.Add(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)_components[0]; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        internal void SetActiveSilently(bool value) { _activeSelf = value; }
        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (!was && activeInHierarchy) World.AwakenTree(this);
            else if (was && !activeInHierarchy) World.SendTree(this, "OnDisable");
        }

        internal Component AddComponentInternal(Type t)
        {
            foreach (RequireComponent rc in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.type) == null) AddComponentInternal(rc.type);
            Component c = (Component)Activator.CreateInstance(t, true);
            c._gameObject = this;
            Cloner.FillNulls(c);
            _components.Add(c);
            return c;
        }
        public Component AddComponent(Type t)
        {
            Component c = AddComponentInternal(t);
            if (!_isAsset && World.Loading == 0 && activeInHierarchy) World.Awaken(c);
            return c;
        }
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component GetComponent(Type t) { return _components.FirstOrDefault(c => t.IsInstanceOfType(c)); }
        public T GetComponent<T>() { foreach (Component c in _components) if (c is T t) return t; return default(T); }
        public T[] GetComponents<T>() { return _components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
        /// <summary>
        /// Children are gathered whether active or not, so GetComponentInChildren can return a
        /// component on an inactive child; Unity's overload without includeInactive skips inactive
        /// objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            List<T> r = new List<T>();
            foreach (GameObject g in transform.SelfAndDescendants()) r.AddRange(g.GetComponents<T>());
            return r.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent) { T c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return default(T);
        }

        public static GameObject Find(string name)
        {
            // Only a plain name is matched, so a path with '/' finds nothing, while Unity's Find
            // also follows such a path.
            return World.Live().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array here, unlike Unity, which throws.
            return World.Live().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

        public void SendMessage(string method, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in _components.ToArray())
                if (c is MonoBehaviour mb) received |= World.Send(mb, method, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver!");
        }
        public void BroadcastMessage(string method, object value, SendMessageOptions options)
        {
            // The options argument is ignored, so RequireReceiver never logs an error, unlike
            // Unity, which logs when no object in the tree receives the message.
            foreach (GameObject g in transform.SelfAndDescendants()) g.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;
        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Component GetComponent(Type t) { return gameObject.GetComponent(t); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public void SendMessage(string method, object value, SendMessageOptions options) { gameObject.SendMessage(method, value, options); }
        public void BroadcastMessage(string method, object value, SendMessageOptions options) { gameObject.BroadcastMessage(method, value, options); }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool _enabled = true;
        internal bool _awoken, _started;
        internal void SetEnabledSilently(bool value) { _enabled = value; }
        internal virtual void EnabledChanged(bool value) { }
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                EnabledChanged(value);
                if (_awoken && gameObject.activeInHierarchy) World.Send(this as MonoBehaviour, value ? "OnEnable" : "OnDisable", null);
            }
        }
    }

    public class Coroutine
    {
        internal Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal MonoBehaviour _owner;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine { _owner = this };
            co._stack.Push(routine);
            World.Coroutines.Add(co);
            World.StepCoroutine(co);
            return co;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value.Safe; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        internal Transform root { get { Transform t = this; while (t._parent != null) t = t._parent; return t; } }
        public int childCount { get { return _children.Count; } }

        /// <summary>
        /// Only world position and rotation are kept; local scale is left as it is, while Unity
        /// also changes it to keep the world scale.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            if (_parent != null) _parent._children.Remove(this);
            _parent = p;
            if (p != null) p._children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { localRotation = _parent == null ? value : _parent.rotation.Inverse * value.Safe; }
        }
        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.localToWorldMatrix.MultiplyPoint(_localPosition); }
            set { _localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint(value); }
        }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        internal Vector3 lossyScale { get { Vector3 s = _localScale; for (Transform t = _parent; t != null; t = t._parent) s = new Vector3(s.x * t._localScale.x, s.y * t._localScale.y, s.z * t._localScale.z); return s; } }
        public Matrix4x4 localToWorldMatrix
        {
            get { Matrix4x4 m = Matrix4x4.TRS(_localPosition, _localRotation, _localScale); return _parent == null ? m : _parent.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix
        {
            get { Matrix4x4 m = Matrix4x4.InverseTRS(_localPosition, _localRotation, _localScale); return _parent == null ? m : m * _parent.worldToLocalMatrix; }
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint(p); }

        public Transform Find(string name)
        {
            Transform cur = this;
            foreach (string part in name.Split('/'))
            {
                cur = cur._children.FirstOrDefault(c => c.gameObject.name == part && !c._destroyed);
                if (cur == null) return null;
            }
            return cur;
        }
        public Transform FindChild(string name) { return Find(name); }
        public IEnumerator GetEnumerator() { return _children.ToList().GetEnumerator(); }
        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return gameObject;
            foreach (Transform c in _children.ToList()) foreach (GameObject g in c.SelfAndDescendants()) yield return g;
        }
    }
}
