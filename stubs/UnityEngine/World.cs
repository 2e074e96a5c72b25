// Stand-in for the Unity engine's scene runtime: the live objects, message dispatch by reflection (most-derived
// method of the name, public or not), coroutines, destruction, and the prefab clone that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class World
    {
        internal static List<GameObject> All = new List<GameObject>();
        internal static List<GameObject> Prefabs = new List<GameObject>();
        internal static List<Object> PendingDestroy = new List<Object>();
        internal static List<Coroutine> Coroutines = new List<Coroutine>();
        internal static int BuildingAssets, Loading;
        static Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> Live() { return All.Where(g => !g._destroyed).ToList(); }
        internal static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Live().SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();
        }

        static MethodInfo Find(Type t, string name)
        {
            MethodInfo mi;
            if (sMethods.TryGetValue((t, name), out mi)) return mi;
            for (Type c = t; c != null && c != typeof(MonoBehaviour); c = c.BaseType)
            {
                mi = c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract);
                if (mi != null) break;
            }
            sMethods[(t, name)] = mi;
            return mi;
        }

        // Calls the message on the behaviour; false when it has no such method.
        internal static bool Send(MonoBehaviour mb, string name, object arg)
        {
            if (Object.IsNull(mb)) return false;
            MethodInfo mi = Find(mb.GetType(), name);
            if (mi == null) return false;
            try
            {
                object ret = mi.Invoke(mb, mi.GetParameters().Length == 0 ? null : new object[] { arg });
                if (ret is IEnumerator routine && name != "GetEnumerator") mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        internal static void Awaken(Component c)
        {
            if (c is AudioSource src && src.playOnAwake && src.enabled && src.clip != null) src.Play();
            if (c is MonoBehaviour mb && !mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake", null);
                if (mb.enabled && !mb._destroyed) Send(mb, "OnEnable", null);
            }
        }

        internal static void AwakenTree(GameObject root)
        {
            if (root._isAsset || Loading > 0 || !root.activeInHierarchy) return;
            foreach (GameObject g in root.transform.SelfAndDescendants().ToList())
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g._components.ToList())
                {
                    if (c is MonoBehaviour mb && mb._awoken) { if (mb.enabled) Send(mb, "OnEnable", null); }
                    else Awaken(c);
                }
            }
        }

        internal static void AwakenAll()
        {
            foreach (GameObject g in Live()) if (g.transform.parent == null) AwakenTree(g);
        }

        internal static void SendTree(GameObject root, string msg)
        {
            foreach (GameObject g in root.transform.SelfAndDescendants().ToList())
                foreach (MonoBehaviour mb in g._components.OfType<MonoBehaviour>().ToList())
                    if (mb._awoken) Send(mb, msg, null);
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsNull(o)) return;
            // Passing a Transform destroys its whole GameObject in this stub, unlike Unity, which
            // refuses to destroy a Transform component and logs an error instead.
            if (o is Transform tr) o = tr.gameObject;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform._children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go._components.ToList())
                {
                    // No OnDisable is sent before OnDestroy in this stub, unlike Unity, which
                    // calls OnDisable on an enabled behaviour of an active object as it is
                    // destroyed.
                    if (c is MonoBehaviour mb && mb._awoken) Send(mb, "OnDestroy", null);
                    c._destroyed = true;
                }
                go._destroyed = true;
                if (go.transform._parent != null) go.transform._parent._children.Remove(go.transform);
                All.Remove(go);
            }
            else if (o is Component comp)
            {
                if (comp is MonoBehaviour mb && mb._awoken) Send(mb, "OnDestroy", null);
                comp._destroyed = true;
                comp.gameObject._components.Remove(comp);
            }
            else o._destroyed = true;
        }

        internal static void FlushDestroyed()
        {
            while (PendingDestroy.Count > 0)
            {
                List<Object> list = PendingDestroy.ToList();
                PendingDestroy.Clear();
                foreach (Object o in list) DestroyNow(o);
            }
        }

        // One step of a coroutine: runs until its next yield that waits.
        internal static void StepCoroutine(Coroutine co)
        {
            while (co._stack.Count > 0)
            {
                if (Object.IsNull(co._owner) || !co._owner.gameObject.activeInHierarchy) { co._stack.Clear(); break; }
                if (co._wait is WaitForSeconds w) { if (Time.time < w._until) return; }
                else if (co._wait is WWW www) { if (!www.isDone) return; }
                co._wait = null;
                IEnumerator top = co._stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co._stack.Clear(); break; }
                if (!more) { co._stack.Pop(); continue; }
                object cur = top.Current;
                if (cur is IEnumerator nested) { co._stack.Push(nested); continue; }
                if (cur is WaitForSeconds ws) { ws._until = Time.time + ws._seconds; co._wait = ws; continue; }
                if (cur is WWW) { co._wait = cur; continue; }
                // Any other yielded value, a Coroutine included, resumes at the next step in this
                // stub, unlike Unity, which holds the outer coroutine until a yielded Coroutine
                // has finished.
                return; // null or anything else: next frame
            }
            Coroutines.Remove(co);
        }

        internal static void StepCoroutines()
        {
            foreach (Coroutine co in Coroutines.ToList()) StepCoroutine(co);
        }
    }

    // Unity's rules for what a clone copies: public or [SerializeField] fields of serializable types,
    // with references inside the cloned hierarchy pointed at the clones.
    internal static class Cloner
    {
        static readonly HashSet<Type> sEngineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(GameObject), typeof(Transform) };
        static Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

        internal static IEnumerable<FieldInfo> AllFields(Type t)
        {
            for (Type c = t; c != null && c != typeof(object) && !sEngineBases.Contains(c); c = c.BaseType)
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        internal static bool IsSerializableType(Type t, int depth = 0)
        {
            if (depth > 6) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            // An array or List whose element is itself an array or List counts as serializable
            // here, unlike Unity, which does not serialize nested arrays or lists, so such a field
            // is copied by a clone here but left at its default by Unity.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.IsValueType && t.Namespace == "UnityEngine") return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition;
        }

        internal static FieldInfo[] SerializedFields(Type t)
        {
            FieldInfo[] r;
            if (sFields.TryGetValue(t, out r)) return r;
            r = AllFields(t).Where(f => !f.IsStatic && !f.IsLiteral && !f.IsNotSerialized
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType)).ToArray();
            sFields[t] = r;
            return r;
        }

        internal static GameObject CloneHierarchy(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name);
            go.tag = src.tag; go.layer = src.layer; go.isStatic = src.isStatic;
            go.SetActiveSilently(src.activeSelf);
            map[src] = go; map[src.transform] = go.transform;
            go.transform._localPosition = src.transform._localPosition;
            go.transform._localRotation = src.transform._localRotation;
            go.transform._localScale = src.transform._localScale;
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Component c in src._components)
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._gameObject = go;
                Cloner.FillNulls(n);
                go._components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform._children.ToList()) CloneHierarchy(child.gameObject, go.transform, map);
            return go;
        }

        internal static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (KeyValuePair<Object, Object> kv in map.ToList())
            {
                if (!(kv.Key is Component src) || src is Transform) continue;
                Component dst = (Component)kv.Value;
                if (src is Behaviour sb) ((Behaviour)dst).SetEnabledSilently(sb.enabled);
                CopyInto(src, dst, map);
            }
        }

        internal static void CopyInto(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map));
        }

        internal static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (t.IsArray)
            {
                Array a = (Array)v, r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CloneValue(a.GetValue(i), map), i);
                return r;
            }
            if (v is IList list && t.IsGenericType)
            {
                IList r = (IList)Activator.CreateInstance(t);
                foreach (object e in list) r.Add(CloneValue(e, map));
                return r;
            }
            // The copy takes the value's runtime type, so a derived instance held in a base-typed
            // field stays derived in this stub, unlike Unity's serialization without
            // SerializeReference, which rebuilds it as the field's declared type.
            object copy = New(t);
            CopyInto(v, copy, map);
            return copy;
        }

        // Unity's serialization leaves no serialized field null: strings are empty, lists and serializable
        // classes are made.
        internal static void FillNulls(object o, int depth = 0)
        {
            if (depth > 4) return;
            foreach (FieldInfo f in SerializedFields(o.GetType()))
            {
                if (f.GetValue(o) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                Type t = f.FieldType;
                object v = t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0)
                    : (t.IsClass && !t.IsAbstract) ? New(t) : null;
                if (v == null) continue;
                f.SetValue(o, v);
                if (!(v is string) && !(v is IList)) FillNulls(v, depth + 1);
            }
        }

        internal static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }
    }

}
