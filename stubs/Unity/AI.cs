// Stand-in for Unity's navigation (UnityEngine.AI, not the real engine): built nav data are flat walkable boxes (top faces of the collected colliders, or the build bounds' floor when none); SamplePosition snaps to the nearest one.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }

    public struct NavMeshBuildMarkup { }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
    }

    public struct NavMeshBuildSource
    {
        public Component component { get; set; }
    }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }

    public struct NavMeshDataInstance
    {
        internal int id;
        public bool valid => id != 0 && NavMesh.added.ContainsKey(id);
    }

    public sealed class NavMeshData : Object
    {
        internal int agentTypeID;
        internal readonly List<Bounds> surfaces = new List<Bounds>(); // flat boxes: walkable at max.y
    }

    public sealed class NavMeshAgent : Behaviour
    {
        public int agentTypeID { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal static readonly Dictionary<int, NavMeshData> added = new Dictionary<int, NavMeshData>();
        static int lastId;
        const int AgentTypes = 2; // agent types 0 and 1 exist

        public static NavMeshBuildSettings GetSettingsByID(int agentTypeID) =>
            new NavMeshBuildSettings { agentTypeID = agentTypeID >= 0 && agentTypeID < AgentTypes ? agentTypeID : -1 };
        /// <summary>
        /// The index is treated as an agent type ID, so only indices 0 and 1 give settings here. In
        /// Unity, index and ID differ: agent type IDs after the first are not list positions.
        /// </summary>
        public static NavMeshBuildSettings GetSettingsByIndex(int index) => GetSettingsByID(index);

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            if (navMeshData == null) return default;
            added[++lastId] = navMeshData;
            return new NavMeshDataInstance { id = lastId };
        }
        public static void RemoveNavMeshData(NavMeshDataInstance handle) => added.Remove(handle.id);

        /// <summary>
        /// Only the filter's agent type narrows the search and its areaMask is ignored, while Unity
        /// also keeps only hits on areas in that mask.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter) =>
            Sample(sourcePosition, out hit, maxDistance, filter.agentTypeID);
        /// <summary>
        /// The area mask is ignored and every agent type's data is searched, while Unity's overload
        /// keeps only hits on areas in areaMask.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) =>
            Sample(sourcePosition, out hit, maxDistance, null);

        static bool Sample(Vector3 p, out NavMeshHit hit, float maxDistance, int? agentType)
        {
            hit = default;
            float best = float.MaxValue;
            foreach (NavMeshData d in added.Values)
            {
                if (agentType != null && d.agentTypeID != agentType) continue;
                foreach (Bounds s in d.surfaces)
                {
                    Vector3 mn = s.min, mx = s.max;
                    Vector3 q = new Vector3(Mathf.Clamp(p.x, mn.x, mx.x), mx.y, Mathf.Clamp(p.z, mn.z, mx.z));
                    float dist = Vector3.Distance(p, q);
                    if (dist <= maxDistance && dist < best) { best = dist; hit = new NavMeshHit { position = q }; }
                }
            }
            return best < float.MaxValue;
        }

        internal static void ResetState() => added.Clear();
    }

    public static class NavMeshBuilder
    {
        // Sources are the enabled, non-trigger colliders on the included layers whose world bounds touch the given bounds.
        public static void CollectSources(Bounds includedWorldBounds, int includedLayerMask, NavMeshCollectGeometry geometry,
            int defaultArea, List<NavMeshBuildMarkup> markups, List<NavMeshBuildSource> results)
        {
            // geometry, defaultArea and markups are ignored. Colliders are collected even for
            // RenderMeshes, where Unity takes render meshes, and no markup can exclude an object
            // or change its area.
            results.Clear();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && !c.isTrigger && (includedLayerMask & (1 << c.gameObject.layer)) != 0 && c.bounds.Intersects(includedWorldBounds))
                    results.Add(new NavMeshBuildSource { component = c });
        }

        // The bounds are placed by position/rotation; each collider source gives its top face clipped to them.
        public static NavMeshData BuildNavMeshData(NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources,
            Bounds localBounds, Vector3 position, Quaternion rotation)
        {
            if (buildSettings.agentTypeID < 0) return null;
            // rotation only moves the box centre, and the box stays axis-aligned at its local
            // size, while Unity treats localBounds as lying in the rotated frame.
            Bounds area = new Bounds(position + rotation * localBounds.center, localBounds.size);
            Vector3 amn = area.min, amx = area.max;
            NavMeshData data = new NavMeshData { agentTypeID = buildSettings.agentTypeID };
            foreach (NavMeshBuildSource src in sources)
            {
                if (!(src.component is Collider c) || c == null || !c.bounds.Intersects(area)) continue;
                Vector3 mn = c.bounds.min, mx = c.bounds.max;
                float top = Mathf.Min(mx.y, amx.y);
                data.surfaces.Add(Bounds.MinMax(new Vector3(Mathf.Max(mn.x, amn.x), top, Mathf.Max(mn.z, amn.z)),
                    new Vector3(Mathf.Min(mx.x, amx.x), top, Mathf.Min(mx.z, amx.z))));
            }
            if (data.surfaces.Count == 0) data.surfaces.Add(Bounds.MinMax(amn, new Vector3(amx.x, amn.y, amx.z)));
            return data;
        }
    }
}
