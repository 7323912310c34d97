// Stand-in for Unity's UnityEngine object model (not the real engine): live objects with fake null, GameObjects, components, behaviours, cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

[Flags]
public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

public class Object
{
    internal static List<Object> all = new List<Object>();
    static bool dirty;
    static int ids;
    internal int id;
    internal bool dead, isAsset;
    string nm = "";
    public Object() { Register(); }
    internal void Register() { id = ++ids; all.Add(this); }

    public string name
    {
        get => this is Component c && c.go is not null ? c.go.nm : nm;
        set { if (this is Component c && c.go is not null) c.go.nm = value; else nm = value; }
    }
    public HideFlags hideFlags { get; set; }
    public int GetInstanceID() => id;
    public override string ToString() => name + " (" + GetType().FullName + ")";
    public override bool Equals(object o) => o is Object x ? this == x : o == null && dead;
    public override int GetHashCode() => id;
    public static bool operator ==(Object a, Object b)
    {
        bool an = a is null || a.dead, bn = b is null || b.dead;
        return an || bn ? an && bn : ReferenceEquals(a, b);
    }
    public static bool operator !=(Object a, Object b) => !(a == b);

    internal bool InScene => !(this is Component c && c.go is not null ? c.go.isAsset : isAsset);
    internal static IEnumerable<Object> Live()
    {
        if (dirty) { all.RemoveAll(o => o.dead); dirty = false; }
        return all.ToArray();
    }
    // Live scene objects: GameObjects and components only when active in hierarchy.
    internal static IEnumerable<Object> Scene() => Live().Where(o => o.InScene && (o is GameObject g ? g.activeInHierarchy : o is Component c ? c.go is not null && c.go.activeInHierarchy : true));

    public static T FindObjectOfType<T>() where T : Object => Scene().OfType<T>().FirstOrDefault();
    public static T[] FindObjectsOfType<T>() where T : Object => Scene().OfType<T>().ToArray();

    /// <summary>
    /// Destroy takes effect at once in this stub, exactly as DestroyImmediate does, unlike Unity,
    /// which delays the actual destruction until after the current Update loop, so the object still
    /// compares non-null for the rest of that frame there.
    /// </summary>
    public static void Destroy(Object obj) => Kill(obj);
    public static void DestroyImmediate(Object obj) => Kill(obj);
    public static void DontDestroyOnLoad(Object target) { } // no scene loads here: everything already survives
    internal static void Kill(Object o)
    {
        if (o == null) return;
        dirty = true;
        if (o is GameObject g)
        {
            foreach (Transform t in g.transform.kids.ToArray()) Kill(t.go);
            foreach (Component c in g.comps.ToArray()) { if (c is MonoBehaviour m) m.Down(); c.dead = true; }
            g.transform.parentT?.kids.Remove(g.transform);
            g.dead = true;
        }
        else if (o is Component c)
        {
            if (c is Transform) { Console.Error.WriteLine("Destroying the transform component is not allowed."); return; }
            if (c is MonoBehaviour m) m.Down();
            c.go.comps.Remove(c);
            c.dead = true;
        }
        else o.dead = true;
    }

    public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null);
    public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => Clone(original, parent, instantiateInWorldSpace, null);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, false, (position, rotation));

    static T Clone<T>(T original, Transform parent, bool world, (Vector3 p, Quaternion r)? place) where T : Object
    {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject src = original as GameObject ?? (original as Component)?.go;
        if (src is null)
        {
            var o = Copier.Shell(original, map);
            Copier.Fill(original, o, map);
            o.name = original.name + "(Clone)";
            return (T)o;
        }
        var pairs = new List<(Object, Object)>();
        foreach (GameObject g in src.Tree())
        {
            pairs.Add((g, Copier.Shell(g, map)));
            foreach (Component c in g.comps) pairs.Add((c, Copier.Shell(c, map)));
        }
        foreach (var (a, b) in pairs) Copier.Fill(a, b, map);
        var root = (GameObject)map[src];
        root.nm = src.nm + "(Clone)";
        Transform rt = root.transform, st = src.transform;
        rt.parentT = null;
        if (place is { } pl) { rt.lp = pl.p; rt.lr = pl.r; }
        else if (world) { rt.lp = st.position; rt.lr = st.rotation; rt.ls = st.lossyScale; }
        if (parent != null) rt.Reparent(parent, world);
        root.RefreshTree();
        return (T)map[original];
    }
}

// Deep copy for Instantiate: Unity objects map to their copies (or stay), plain data is copied.
static class Copier
{
    static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
    static readonly Dictionary<Type, bool> refs = new Dictionary<Type, bool>();
    static readonly FieldInfo nmF = typeof(Object).GetField("nm", BindingFlags.Instance | BindingFlags.NonPublic);

    internal static Object Shell(Object o, Dictionary<object, object> map)
    {
        var c = (Object)RuntimeHelpers.GetUninitializedObject(o.GetType());
        c.Register();
        c.hideFlags = o.hideFlags;
        nmF.SetValue(c, nmF.GetValue(o));
        map[o] = c;
        return c;
    }
    static FieldInfo[] Fields(Type t)
    {
        if (fields.TryGetValue(t, out var fs)) return fs;
        var l = new List<FieldInfo>();
        for (Type b = t; b != null && b != typeof(Object) && b != typeof(object); b = b.BaseType)
            l.AddRange(b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
        if (typeof(MonoBehaviour).IsAssignableFrom(t)) l.RemoveAll(f => f.DeclaringType == typeof(MonoBehaviour));
        return fields[t] = l.ToArray();
    }
    internal static void Fill(object from, object to, Dictionary<object, object> map)
    {
        foreach (var f in Fields(from.GetType())) f.SetValue(to, Val(f.GetValue(from), map));
    }
    static readonly Dictionary<Type, bool> plain = new Dictionary<Type, bool>();
    // Shared, not copied: Unity objects, strings, delegates, reflection objects, comparers.
    static bool Plain(Type t)
    {
        if (plain.TryGetValue(t, out bool p)) return p;
        return plain[t] = t.IsPrimitive || t.IsEnum || t.IsPointer || t == typeof(decimal) || t == typeof(string)
            || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || typeof(MemberInfo).IsAssignableFrom(t)
            || t.GetInterfaces().Any(i => i == typeof(IEqualityComparer) || i == typeof(IComparer) || i.IsGenericType
                && (i.GetGenericTypeDefinition() == typeof(IEqualityComparer<>) || i.GetGenericTypeDefinition() == typeof(IComparer<>)));
    }
    static bool HasRefs(Type t)
    {
        if (refs.TryGetValue(t, out bool r)) return r;
        refs[t] = false;
        r = Fields(t).Any(f => !f.FieldType.IsValueType || (!Plain(f.FieldType) && HasRefs(f.FieldType)));
        return refs[t] = r;
    }
    static object Val(object v, Dictionary<object, object> map)
    {
        if (v == null) return null;
        Type t = v.GetType();
        if (t.IsValueType)
        {
            if (Plain(t) || !HasRefs(t)) return v;
            Fill(v, v, map); // v is a fresh box
            return v;
        }
        if (map.TryGetValue(v, out var m)) return m;
        if (Plain(t)) return v;
        if (v is Array a)
        {
            var c = (Array)a.Clone();
            map[v] = c;
            Type et = t.GetElementType();
            if (a.Rank == 1 && !(et.IsValueType && (Plain(et) || !HasRefs(et))))
                for (int i = 0; i < a.Length; i++) c.SetValue(Val(a.GetValue(i), map), i);
            return c;
        }
        object o = RuntimeHelpers.GetUninitializedObject(t);
        map[v] = o;
        Fill(v, o, map);
        return o;
    }
}

public sealed class GameObject : Object
{
    internal List<Component> comps = new List<Component>();
    internal Transform tr;
    internal bool self = true;
    public GameObject(string name) { this.name = name; tr = new Transform { go = this }; comps.Add(tr); }
    public GameObject(string name, params Type[] components) : this(name) { foreach (var t in components) Add(t); }

    public Transform transform => tr;
    public int layer { get; set; }
    public bool activeSelf => self;
    public bool activeInHierarchy => self && (tr.parentT is null || tr.parentT.go.activeInHierarchy);
    public void SetActive(bool value) { if (self == value) return; self = value; RefreshTree(); }

    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        var g = new GameObject(type.ToString());
        Vector3 s = type == PrimitiveType.Cylinder || type == PrimitiveType.Capsule ? new Vector3(1, 2, 1) : Vector3.one;
        // Every primitive type gets only a box of eight corner vertices here, spheres included,
        // with no triangles, normals or UVs, unlike Unity, whose primitives come with their full
        // built-in mesh geometry.
        var mesh = new Mesh { name = type.ToString() };
        mesh.vertices = Enumerable.Range(0, 8).Select(i => new Vector3(((i & 1) - .5f) * s.x, ((i >> 1 & 1) - .5f) * s.y, ((i >> 2 & 1) - .5f) * s.z)).ToArray(); // its box corners
        g.AddComponent<MeshFilter>().sharedMesh = mesh;
        g.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        // A plain Collider sized to the box is added for every primitive type, unlike Unity, which
        // adds a BoxCollider, SphereCollider, CapsuleCollider or MeshCollider depending on the
        // primitive.
        g.AddComponent<Collider>().size = s;
        return g;
    }

    public T AddComponent<T>() where T : Component => (T)Add(typeof(T));
    internal Component Add(Type t)
    {
        if (typeof(Transform).IsAssignableFrom(t))
        {
            if (tr.GetType() == t) return tr;
            var n = (Transform)Activator.CreateInstance(t, true);
            n.go = this; n.lp = tr.lp; n.lr = tr.lr; n.ls = tr.ls; n.parentT = tr.parentT; n.kids = tr.kids;
            foreach (var k in n.kids) k.parentT = n;
            if (n.parentT is not null) n.parentT.kids[n.parentT.kids.IndexOf(tr)] = n;
            comps[comps.IndexOf(tr)] = n;
            tr.dead = true; tr = n;
            return n;
        }
        if (t == typeof(TextMesh) && GetComponent<MeshRenderer>() == null) Add(typeof(MeshRenderer)); // a TextMesh requires its renderer
        var c = (Component)Activator.CreateInstance(t, true);
        c.go = this;
        comps.Add(c);
        (c as MonoBehaviour)?.Refresh();
        return c;
    }
    internal IEnumerable<GameObject> Tree()
    {
        yield return this;
        foreach (var k in tr.kids.ToArray()) foreach (var g in k.go.Tree()) yield return g;
    }
    internal void RefreshTree()
    {
        foreach (var g in Tree().ToList()) foreach (var c in g.comps.ToArray()) (c as MonoBehaviour)?.Refresh();
    }

    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    internal IEnumerable<Component> Down(bool inactive) =>
        Tree().Where(g => inactive || g.activeInHierarchy).SelectMany(g => g.comps);
    internal IEnumerable<Component> Up(bool inactive)
    {
        for (Transform t = tr; t is not null; t = t.parentT)
            if (inactive || t.go.activeInHierarchy) foreach (var c in t.go.comps) yield return c;
    }
    public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => Down(includeInactive).OfType<T>().FirstOrDefault();
    public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => Down(includeInactive).OfType<T>().ToArray();
    public T GetComponentInParent<T>() => Up(false).OfType<T>().FirstOrDefault();
}

public class Component : Object
{
    internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go.tr;
    public T GetComponent<T>() => go.GetComponent<T>();
    public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
    public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
    public Component GetComponentInChildren(Type t) => go.Down(false).FirstOrDefault(t.IsInstanceOfType);
    public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
    public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
}

public class Behaviour : Component
{
    internal bool en = true;
    public bool enabled { get => en; set { if (en == value) return; en = value; (this as MonoBehaviour)?.Refresh(); } }
    public bool isActiveAndEnabled => en && go.activeInHierarchy && InScene;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started, onEn;
    // Runs Awake on first activation, then OnEnable/OnDisable as the enabled-and-active state changes.
    internal void Refresh()
    {
        if (dead || go is null) return;
        if (!awoken && go.activeInHierarchy && InScene) { awoken = true; Engine.Call(this, "Awake", null); if (dead) return; }
        bool e = awoken && en && go.activeInHierarchy && InScene;
        if (e && !onEn) { onEn = true; Engine.Call(this, "OnEnable", null); }
        else if (!e && onEn) { onEn = false; Engine.Call(this, "OnDisable", null); }
    }
    internal void Down()
    {
        if (onEn) { onEn = false; Engine.Call(this, "OnDisable", null); }
        if (awoken) { awoken = false; Engine.Call(this, "OnDestroy", null); } // once, even if OnDestroy destroys its own object
    }
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (routine == null) throw new NullReferenceException("routine is null");
        if (!go.activeInHierarchy) { Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + name + "' is inactive!"); return null; }
        var c = new Coroutine { owner = this };
        c.stack.Push(routine);
        Engine.coroutines.Add(c);
        Engine.Step(c);
        return c;
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        var o = (T)Activator.CreateInstance(typeof(T), true);
        Engine.Call(o, "Awake", null);
        Engine.Call(o, "OnEnable", null);
        return o;
    }
}

public sealed class Coroutine
{
    internal MonoBehaviour owner;
    internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
    internal float until;
    internal Coroutine wait;
    internal bool done;
}

public sealed class WaitForSeconds
{
    internal float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class DefaultExecutionOrder : Attribute
{
    public DefaultExecutionOrder(int order) { this.order = order; }
    public int order { get; }
}

public class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float unscaledTime { get; internal set; }
    public static float realtimeSinceStartup { get; internal set; }
    public static int frameCount { get; internal set; }
}

public sealed class Resources
{
    internal static List<(string path, Object asset)> reg = new List<(string, Object)>();
    internal static Dictionary<(Type, string), Object> builtin = new Dictionary<(Type, string), Object>();
    // Stand-in only: registers an asset under a path; a GameObject leaves the scene with its hierarchy.
    public static void Add(string path, Object asset)
    {
        reg.Add((path, asset));
        if (asset is GameObject g) { foreach (var x in g.Tree()) x.isAsset = true; g.self = true; g.RefreshTree(); }
        else asset.isAsset = true;
    }
    static T As<T>(Object o) where T : Object => o as T ?? (o is GameObject g && typeof(Component).IsAssignableFrom(typeof(T)) ? g.GetComponent<T>() : null);
    public static T Load<T>(string path) where T : Object =>
        reg.Where(e => e.asset != null && string.Equals(e.path, path, StringComparison.OrdinalIgnoreCase)).Select(e => As<T>(e.asset)).FirstOrDefault(o => o != null);
    public static T[] LoadAll<T>(string path) where T : Object
    {
        string p = path.TrimEnd('/');
        return reg.Where(e => e.asset != null && (p == "" || string.Equals(e.path, p, StringComparison.OrdinalIgnoreCase) || e.path.StartsWith(p + "/", StringComparison.OrdinalIgnoreCase)))
            .Select(e => As<T>(e.asset)).Where(o => o != null).ToArray();
    }
    public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live().OfType<T>().ToArray();
    public static Object[] FindObjectsOfTypeAll(Type type) => Object.Live().Where(type.IsInstanceOfType).ToArray();
    public static T GetBuiltinResource<T>(string path) where T : Object
    {
        if (builtin.TryGetValue((typeof(T), path), out var o) && o != null) return (T)o;
        // An unknown built-in resource is never looked up here: a new empty instance of T is
        // created through its constructor, named after the file part of the path and cached per
        // type and path, unlike Unity, which returns its real built-in asset with that asset's
        // data.
        var n = (T)Activator.CreateInstance(typeof(T), true);
        n.name = System.IO.Path.GetFileNameWithoutExtension(path);
        n.isAsset = true;
        builtin[(typeof(T), path)] = n;
        return n;
    }
}
