// Stand-in for Unity's physics (not the real engine): box colliders from center/size, rigidbodies moved by velocity, ray/box tests.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

public class Collider : Component
{
    public Vector3 center; // stand-in: local box
    public Vector3 size = Vector3.one;
    public bool enabled { get; set; } = true;
    public bool isTrigger { get; set; }
    internal Bounds bounds => Physics.World(transform, new Bounds(center, size));
}

public class Rigidbody : Component
{
    public Vector3 position { get => transform.position; set => transform.position = value; }
    public Vector3 velocity { get; set; }
    public bool isKinematic { get; set; }
    public Vector3 worldCenterOfMass => transform.position;
}

public struct RaycastHit
{
    internal RaycastHit(Collider c, Vector3 p, float d) { collider = c; point = p; distance = d; }
    public Collider collider { get; }
    public Vector3 point { get; }
    public float distance { get; }
}

public struct LayerMask
{
    static readonly Dictionary<int, string> names = new Dictionary<int, string> { { 0, "Default" }, { 8, "Player" }, { 9, "Interactable" }, { 10, "LocalDontSee" } };
    public static int NameToLayer(string layerName)
    {
        foreach (var p in names) if (p.Value == layerName) return p.Key;
        return -1;
    }
    public static string LayerToName(int layer) => names.TryGetValue(layer, out var n) ? n : "";
}

public class Physics
{
    internal static Bounds World(Transform t, Bounds local)
    {
        Vector3 mn = local.min, mx = local.max, lo = default, hi = default;
        for (int i = 0; i < 8; i++)
        {
            Vector3 p = t.TransformPoint(new Vector3((i & 1) == 0 ? mn.x : mx.x, (i & 2) == 0 ? mn.y : mx.y, (i & 4) == 0 ? mn.z : mx.z));
            lo = i == 0 ? p : Vector3.Min(lo, p); hi = i == 0 ? p : Vector3.Max(hi, p);
        }
        return Bounds.MinMax(lo, hi);
    }
    // Slab test; a ray starting inside a box does not hit it (as in Unity).
    static bool Hit(Bounds b, Vector3 o, Vector3 d, out float t)
    {
        float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
        Vector3 mn = b.min, mx = b.max;
        t = 0;
        for (int i = 0; i < 3; i++)
        {
            if (MathF.Abs(d[i]) < 1e-9f) { if (o[i] < mn[i] || o[i] > mx[i]) return false; continue; }
            float a = (mn[i] - o[i]) / d[i], c = (mx[i] - o[i]) / d[i];
            t0 = MathF.Max(t0, MathF.Min(a, c)); t1 = MathF.Min(t1, MathF.Max(a, c));
        }
        t = t0;
        return t0 >= 0 && t0 <= t1;
    }
    static IEnumerable<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, bool triggers)
    {
        Vector3 d = direction.normalized;
        if (d.sqrMagnitude == 0) yield break;
        foreach (var c in Object.Scene().OfType<Collider>().ToList())
            if (c.enabled && (triggers || !c.isTrigger) && (layerMask & (1 << c.go.layer)) != 0 && Hit(c.bounds, origin, d, out float t) && t <= maxDistance)
                yield return new RaycastHit(c, origin + d * t, t);
    }
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
    {
        hitInfo = Cast(origin, direction, maxDistance, ~(1 << 2), true).OrderBy(h => h.distance).FirstOrDefault();
        return hitInfo.collider != null;
    }
    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
        Cast(origin, direction, maxDistance, layerMask, queryTriggerInteraction != QueryTriggerInteraction.Ignore).ToArray();
}
