// Stand-in for the Unity Serializer plug-in: the capture and restore of stored state behind LevelSerializer and
// RoomManager. Objects are matched by hierarchical name; fields follow the storage attributes (SerializeAll: every
// field; otherwise public ones and [SerializeThis]; never [DoNotSerialize], nor public ones under
// [DoNotSerializePublic]; components under [DontStore] are not stored).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;

internal static class StoredState
{
    static Dictionary<Type, FieldInfo[]> sFields = new Dictionary<Type, FieldInfo[]>();

    internal static List<GameObject> SceneRoots(bool includeKept)
    {
        return World.Live().Where(g => g.transform.parent == null && (includeKept || !g._keepOnLoad)).ToList();
    }

    /// <summary>
    /// Objects are keyed by name, with a #k suffix counting earlier same-named siblings, so the
    /// third "Enemy" under one parent is "Enemy#2". The plug-in instead keys stored objects by an
    /// identifier held on the object. Here, renaming or reordering siblings between a save and a
    /// load changes the keys that a restore matches against.
    /// </summary>
    static string Segment(GameObject go)
    {
        IEnumerable<GameObject> siblings = go.transform.parent != null
            ? go.transform.parent._children.Select(t => t.gameObject)
            : World.Live().Where(g => g.transform.parent == null);
        int k = siblings.TakeWhile(g => g != go).Count(g => g.name == go.name);
        return k == 0 ? go.name : go.name + "#" + k;
    }
    internal static string PathOf(GameObject go)
    {
        return go.transform.parent == null ? Segment(go) : PathOf(go.transform.parent.gameObject) + "/" + Segment(go);
    }
    static string TypeName(Type t) { return t.FullName + ", " + t.Assembly.GetName().Name; }

    static FieldInfo[] StoredFields(Type t)
    {
        FieldInfo[] r;
        if (sFields.TryGetValue(t, out r)) return r;
        bool all = t.IsDefined(typeof(SerializeAll), true), noPublic = t.IsDefined(typeof(DoNotSerializePublicAttribute), true);
        r = Cloner.AllFields(t).Where(f => !f.IsStatic && !f.IsLiteral && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
            && !f.IsDefined(typeof(DoNotSerialize), true)
            && (f.IsDefined(typeof(SerializeThis), true) || all || (f.IsPublic && !noPublic))).ToArray();
        sFields[t] = r;
        return r;
    }

    // ---- capture ----
    // The objects that carry StoreInformation (a whole tree for SaveObjectTree, where no level is given).
    internal static JsonData Capture(IEnumerable<GameObject> roots, string level)
    {
        JsonData d = new JsonData(), objs = new JsonData();
        objs.SetJsonType(JsonType.Array);
        if (level != null) d["level"] = level;
        foreach (GameObject r in roots) Walk(r, objs, level == null);
        d["objects"] = objs;
        return d;
    }

    static void Walk(GameObject go, JsonData objs, bool all)
    {
        if (all || go.GetComponent<StoreInformation>() != null) Record(go, objs);
        foreach (Transform child in go.transform._children.ToList()) Walk(child.gameObject, objs, all);
    }

    static void Record(GameObject go, JsonData objs)
    {
        JsonData rec = new JsonData();
        rec["path"] = PathOf(go);
        rec["active"] = go.activeSelf;
        if (go._prefab != null && go.GetComponent<PrefabIdentifier>() != null) rec["prefab"] = go._prefab.name;
        Transform t = go.transform;
        rec["t"] = Encode(new[] { t.localPosition.x, t.localPosition.y, t.localPosition.z, t.localRotation.x, t.localRotation.y, t.localRotation.z, t.localRotation.w, t.localScale.x, t.localScale.y, t.localScale.z }, 0);
        JsonData comps = new JsonData(); comps.SetJsonType(JsonType.Array);
        foreach (Component c in go._components)
        {
            Type ct = c.GetType();
            if (c is Transform || ct.IsDefined(typeof(DontStoreAttribute), true)) continue;
            JsonData cr = new JsonData();
            cr["type"] = TypeName(ct);
            cr["i"] = go._components.Where(x => x.GetType() == ct).ToList().IndexOf(c);
            if (c is Behaviour b) cr["enabled"] = b.enabled;
            JsonData fields = new JsonData(); fields.SetJsonType(JsonType.Object);
            foreach (FieldInfo f in StoredFields(ct)) fields[f.Name] = Encode(f.GetValue(c), 0);
            cr["fields"] = fields;
            comps.Add(cr);
        }
        rec["comps"] = comps;
        objs.Add(rec);
    }

    static JsonData Encode(object v, int depth)
    {
        if (v == null || depth > 12) return null;
        if (v is UnityEngine.Object o)
        {
            if (UnityEngine.Object.IsNull(o)) return null;
            JsonData r = new JsonData();
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go == null || go._isAsset) { r["asset"] = o.name; return r; }
            r["ref"] = PathOf(go);
            if (o is Component c) { r["c"] = TypeName(c.GetType()); r["i"] = go._components.Where(x => x.GetType() == c.GetType()).ToList().IndexOf(c); }
            return r;
        }
        switch (v)
        {
            case bool b: return new JsonData(b);
            case string s: return new JsonData(s);
            case int i: return new JsonData(i);
            case float f: return new JsonData((double)f);
            case double db: return new JsonData(db);
            case DateTime dt: return new JsonData(dt.Ticks);
        }
        Type t = v.GetType();
        if (t.IsEnum || t.IsPrimitive) return new JsonData(Convert.ToDouble(v));
        JsonData res = new JsonData();
        if (v is IDictionary dict)
        {
            res.SetJsonType(JsonType.Array);
            foreach (DictionaryEntry e in dict) { JsonData pair = new JsonData(); pair.SetJsonType(JsonType.Array); pair.Add(Encode(e.Key, depth + 1)); pair.Add(Encode(e.Value, depth + 1)); res.Add(pair); }
            return res;
        }
        if (v is IList list)
        {
            res.SetJsonType(JsonType.Array);
            foreach (object e in list) res.Add(Encode(e, depth + 1));
            return res;
        }
        res.SetJsonType(JsonType.Object);
        res["$t"] = TypeName(t);
        IEnumerable<FieldInfo> fields = t.IsValueType ? t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : StoredFields(t);
        foreach (FieldInfo f in fields) res[f.Name] = Encode(f.GetValue(v), depth + 1);
        return res;
    }

    // ---- restore ----
    static Dictionary<string, GameObject> Index(IEnumerable<GameObject> roots)
    {
        Dictionary<string, GameObject> idx = new Dictionary<string, GameObject>();
        foreach (GameObject r in roots) foreach (GameObject g in r.transform.SelfAndDescendants()) idx[PathOf(g)] = g;
        return idx;
    }

    internal static void Restore(JsonData d, bool includeKept)
    {
        List<JsonData> recs = ((IList)d["objects"]).Cast<JsonData>().ToList();
        Dictionary<string, GameObject> idx = Index(SceneRoots(includeKept));
        HashSet<string> saved = new HashSet<string>(recs.Select(r => (string)r["path"]));
        foreach (JsonData rec in recs)
        {
            string path = (string)rec["path"];
            if (idx.ContainsKey(path)) continue;
            int cut = path.LastIndexOf('/');
            GameObject parent = null;
            if (cut >= 0 && !idx.TryGetValue(path.Substring(0, cut), out parent)) continue;
            string name = path.Substring(cut + 1); int hash = name.LastIndexOf('#'); if (hash >= 0) name = name.Substring(0, hash);
            GameObject prefab = rec.ContainsKey("prefab") ? World.Prefabs.FirstOrDefault(p => p.name == (string)rec["prefab"]) : null;
            if (prefab == null) continue;
            GameObject go = UnityEngine.Object.Instantiate(prefab);
            go.name = name;
            if (parent != null) go.transform.SetParent(parent.transform, false);
            foreach (GameObject g in go.transform.SelfAndDescendants()) idx[PathOf(g)] = g;
        }
        foreach (KeyValuePair<string, GameObject> kv in idx.ToList())
            if (kv.Value._fromScene && !saved.Contains(kv.Key) && !UnityEngine.Object.IsNull(kv.Value) && kv.Value.GetComponent<StoreInformation>() != null)
                World.DestroyNow(kv.Value);
        foreach (JsonData rec in recs)
        {
            GameObject go;
            if (!idx.TryGetValue((string)rec["path"], out go) || UnityEngine.Object.IsNull(go)) continue;
            JsonData t = rec["t"];
            Func<int, float> F = i => (float)Num<double>(t[i]);
            go.transform._localPosition = new Vector3(F(0), F(1), F(2));
            go.transform._localRotation = new Quaternion(F(3), F(4), F(5), F(6));
            go.transform._localScale = new Vector3(F(7), F(8), F(9));
            foreach (JsonData cr in (IList)rec["comps"])
            {
                Type ct = Type.GetType((string)cr["type"]);
                if (ct == null) continue;
                List<Component> same = go._components.Where(x => x.GetType() == ct).ToList();
                int i = Num<int>(cr["i"]);
                Component c = i < same.Count ? same[i] : go.AddComponentInternal(ct);
                if (c is Behaviour b && cr.ContainsKey("enabled")) b.SetEnabledSilently((bool)cr["enabled"]);
                JsonData fields = cr["fields"];
                foreach (FieldInfo f in StoredFields(ct))
                    if (fields.ContainsKey(f.Name)) f.SetValue(c, Decode(fields[f.Name], f.FieldType, f.GetValue(c), idx));
            }
        }
        foreach (JsonData rec in recs)
        {
            GameObject go;
            if (idx.TryGetValue((string)rec["path"], out go) && !UnityEngine.Object.IsNull(go)) go.SetActive((bool)rec["active"]);
        }
        World.AwakenAll();
    }

    static object Decode(JsonData j, Type type, object existing, Dictionary<string, GameObject> idx)
    {
        if (j == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            if (!j.ContainsKey("ref")) return existing;
            GameObject go;
            if (!idx.TryGetValue((string)j["ref"], out go)) return null;
            if (!j.ContainsKey("c")) return go;
            Type ct = Type.GetType((string)j["c"]);
            return go._components.Where(x => x.GetType() == ct).ElementAtOrDefault(Num<int>(j["i"]));
        }
        if (type == typeof(string)) return (string)j;
        if (type == typeof(bool)) return (bool)j;
        if (type == typeof(DateTime)) return new DateTime(Num<long>(j));
        if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(Num<double>(j)));
        if (type.IsPrimitive) return Convert.ChangeType(Num<double>(j), type);
        if (type.IsArray)
        {
            Type et = type.GetElementType();
            Array a = Array.CreateInstance(et, j.Count);
            for (int i = 0; i < j.Count; i++) a.SetValue(Decode(j[i], et, null, idx), i);
            return a;
        }
        if (j.IsArray && typeof(IDictionary).IsAssignableFrom(type))
        {
            IDictionary dict = (IDictionary)Activator.CreateInstance(type);
            Type[] ga = type.IsGenericType ? type.GetGenericArguments() : new[] { typeof(object), typeof(object) };
            foreach (JsonData pair in (IList)j) dict[Decode(pair[0], ga[0], null, idx)] = Decode(pair[1], ga[1], null, idx);
            return dict;
        }
        if (j.IsArray && typeof(IList).IsAssignableFrom(type))
        {
            IList list = (IList)Activator.CreateInstance(type);
            Type et = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
            foreach (JsonData e in (IList)j) list.Add(Decode(e, et, null, idx));
            return list;
        }
        if (!j.IsObject) return existing;
        Type vt = j.ContainsKey("$t") ? Type.GetType((string)j["$t"]) ?? type : type;
        object obj = existing != null && existing.GetType() == vt && !vt.IsValueType ? existing : Cloner.New(vt);
        IEnumerable<FieldInfo> fields = vt.IsValueType ? vt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : StoredFields(vt);
        foreach (FieldInfo f in fields)
            if (j.ContainsKey(f.Name)) f.SetValue(obj, Decode(j[f.Name], f.FieldType, f.GetValue(obj), idx));
        return obj;
    }

    static T Num<T>(JsonData j)
    {
        object v = j.IsDouble ? (object)(double)j : j.IsLong ? (object)(long)j : (object)(int)j;
        return (T)Convert.ChangeType(v, typeof(T));
    }
}
