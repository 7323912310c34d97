using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

namespace ConsolaCW
{
    // Cobertura de NavMesh para zonas que no la traen, para que los monstruos
    // puedan moverse allí. Se descarta al cargar otra escena.
    internal static class SurfaceNav
    {
        /// <summary>
        /// Filled together in Build and emptied together in Clear.
        /// </summary>
        private static readonly List<NavMeshDataInstance> built = new List<NavMeshDataInstance>();
        private static readonly HashSet<int> builtAgents = new HashSet<int>();
        private static bool hooked;

        private static void Hook()
        {
            // Subscribes only once, and the handler is never removed.
            if (hooked) return;
            hooked = true;
            // Runs on every scene load, additive ones included.
            SceneManager.sceneLoaded += (s, m) => Clear();
        }

        public static void Clear()
        {
            foreach (NavMeshDataInstance inst in built)
                if (inst.valid) NavMesh.RemoveNavMeshData(inst);
            built.Clear();
            builtAgents.Clear();
        }

        private static bool HasNavMesh(int agentType, Vector3 pos)
        {
            NavMeshHit h;
            // Looks for this agent type's mesh within 6 m.
            return NavMesh.SamplePosition(pos, out h, 6f, new NavMeshQueryFilter { agentTypeID = agentType, areaMask = NavMesh.AllAreas });
        }

        // Devuelve cuántos tipos de agente se añadieron. force=true construye aunque
        // el punto ya tenga cobertura (para sustituir mallas escasas que aparecen solo
        // cerca del jugador).
        public static int EnsureFor(GameObject prefab, Vector3 pos, bool force = false)
        {
            Hook();
            HashSet<int> types = new HashSet<int>();
            if (prefab != null)
                foreach (NavMeshAgent a in prefab.GetComponentsInChildren<NavMeshAgent>(true))
                    types.Add(a.agentTypeID);
            // A prefab with no agents falls back to agent type 0.
            if (types.Count == 0) types.Add(0);

            int added = 0;
            foreach (int t in types)
            {
                // Without force, each agent type is built at most once per scene, even at a
                // different position.
                if (force || (!builtAgents.Contains(t) && !HasNavMesh(t, pos)))
                {
                    Build(t, pos);
                    added++;
                }
            }
            return added;
        }

        private static void Build(int agentType, Vector3 center)
        {
            NavMeshBuildSettings settings = NavMesh.GetSettingsByID(agentType);
            // An unknown id falls back to the first registered settings.
            if (settings.agentTypeID != agentType) settings = NavMesh.GetSettingsByIndex(0);

            // That is 110 m each way horizontally and 45 m up and down from center.
            Bounds bounds = new Bounds(center, new Vector3(220f, 90f, 220f));
            List<NavMeshBuildSource> sources = new List<NavMeshBuildSource>();
            int mask = ~0;
            int playerLayer = LayerMask.NameToLayer("Player");
            // Player colliders are left out of the walkable geometry.
            if (playerLayer >= 0) mask &= ~(1 << playerLayer);
            NavMeshBuilder.CollectSources(bounds, mask, NavMeshCollectGeometry.PhysicsColliders, 0,
                new List<NavMeshBuildMarkup>(), sources);

            // Las piezas con Rigidbody no cinemático se mueven, así que no sirven
            // como fuente de la malla.
            sources.RemoveAll(s => s.component != null && s.component.GetComponentInParent<Rigidbody>() != null
                && !s.component.GetComponentInParent<Rigidbody>().isKinematic);

            // The zero position and identity rotation keep the bounds in world space.
            NavMeshData data = NavMeshBuilder.BuildNavMeshData(settings, sources, bounds, Vector3.zero, Quaternion.identity);
            // Throws to the caller. Types built earlier in the same call stay added.
            if (data == null) throw new Exception("No se pudo generar el NavMesh.");
            NavMeshDataInstance inst = NavMesh.AddNavMeshData(data);
            built.Add(inst);
            builtAgents.Add(agentType);
        }
    }
}
