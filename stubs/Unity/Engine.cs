// Stand-in only (no real Unity counterpart): the engine internals a host drives — reset, frames, messages, coroutines, physics step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public static class Engine
{
    public static event Action Resetting;
    internal static List<Coroutine> coroutines = new List<Coroutine>();
    static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
    static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

    public static void Reset()
    {
        Resetting?.Invoke();
        foreach (var o in Object.all) o.dead = true;
        Object.all.Clear();
        Resources.reg.Clear();
        Resources.builtin.Clear();
        Shader.shaders.Clear();
        coroutines.Clear();
        touching.Clear();
        Time.time = Time.deltaTime = Time.unscaledTime = Time.realtimeSinceStartup = 0;
        Time.frameCount = 0;
        RenderSettings.ambientLight = new Color(0.212f, 0.227f, 0.259f);
        RenderSettings.ambientMode = Rendering.AmbientMode.Skybox;
        RenderSettings.ambientIntensity = 1f;
        GUI.ResetState(); GUIUtility.ResetState(); Input.ResetState(); Cursor.ResetState(); Screen.ResetState();
        AI.NavMesh.ResetState(); SceneManagement.SceneManager.ResetState();
    }

    public static void BeginFrame(float dt)
    {
        Time.deltaTime = dt;
        Time.time += dt; Time.unscaledTime += dt; Time.realtimeSinceStartup += dt;
        Time.frameCount++;
        GUI.Drawn.Clear(); Input.pressed.Clear(); Input.pressed.UnionWith(Input.next); Input.next.Clear();
    }

    public static List<MonoBehaviour> Behaviours() =>
        Object.Live().OfType<MonoBehaviour>().Where(b => b.en && b.InScene && b.go.activeInHierarchy).ToList();

    public static void Start(MonoBehaviour b)
    {
        if (b.started) return;
        b.started = true;
        Call(b, "Start", null);
    }

    // A component added during the frame starts before its first Update, FixedUpdate or LateUpdate, as in Unity.
    public static void Send(MonoBehaviour b, string message)
    {
        if (message.EndsWith("Update")) Start(b);
        Call(b, message, null);
    }

    // Calls the instance method of that name (any access, on the type or a base) with these arguments; a returned IEnumerator runs as a coroutine.
    internal static void Call(object target, string name, object[] args)
    {
        int n = args?.Length ?? 0;
        var key = (target.GetType(), name, n);
        if (!methods.TryGetValue(key, out var m))
        {
            for (Type t = target.GetType(); m == null && t != null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == n);
            methods[key] = m;
        }
        if (m == null) return;
        try
        {
            if (m.Invoke(target, args) is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
        }
        catch (TargetInvocationException ex) { Console.Error.WriteLine(ex.InnerException); }
        catch (Exception ex) { Console.Error.WriteLine(ex); }
    }

    public static void RunCoroutines()
    {
        foreach (var c in coroutines.ToArray()) Step(c);
        coroutines.RemoveAll(c => c.done);
    }

    // Runs c until it yields for a frame, for time, or for another coroutine.
    internal static void Step(Coroutine c)
    {
        if (c.done) return;
        if (c.owner == null || !c.owner.go.activeInHierarchy) { c.done = true; return; }
        if (c.wait != null && !c.wait.done) return;
        c.wait = null;
        if (c.until > Time.time) return;
        while (c.stack.Count > 0)
        {
            IEnumerator top = c.stack.Peek();
            bool more;
            try { more = top.MoveNext(); }
            catch (Exception ex) { Console.Error.WriteLine(ex); c.done = true; return; }
            if (!more) { c.stack.Pop(); continue; }
            switch (top.Current)
            {
                case IEnumerator e: c.stack.Push(e); continue;
                case Coroutine w: if (w.done) continue; c.wait = w; return;
                case WaitForSeconds s: c.until = Time.time + s.seconds; return;
                default: return;
            }
        }
        c.done = true;
    }

    public static void Physics()
    {
        // Velocity is integrated with no gravity, drag or collision response, and the trigger pass
        // below needs no Rigidbody on either collider, unlike Unity.
        foreach (var rb in Object.Scene().OfType<Rigidbody>().ToList())
            if (!rb.isKinematic) rb.transform.position += rb.velocity * Time.deltaTime;
        var cols = Object.Scene().OfType<Collider>().Where(c => c.enabled).ToList();
        var now = new HashSet<(Collider, Collider)>();
        foreach (var t in cols.Where(c => c.isTrigger))
            foreach (var o in cols)
            {
                if (o == t || !t.bounds.Intersects(o.bounds)) continue;
                now.Add((t, o));
                if (touching.Contains((t, o)) || t == null || o == null) continue;
                // Only OnTriggerEnter is sent, and only to the trigger's own object. Unity also
                // sends it to the other collider's object, and sends OnTriggerStay and
                // OnTriggerExit as well.
                foreach (var mb in t.go.comps.OfType<MonoBehaviour>().ToArray()) Call(mb, "OnTriggerEnter", new object[] { o });
            }
        touching.Clear();
        touching.UnionWith(now);
    }
}
