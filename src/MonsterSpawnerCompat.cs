/*
 * MonsterSpawnerCompat reshapes a separately loaded monster-spawner plugin through reflection. Its
 * Apply patches DestroyGO so living AI die and leave a body, re-enables discarded list entries that
 * have a template or resource, and appends an Infiltrator entry when none is listed. It also hooks
 * PhotonNetwork.Instantiate to set up spawned Infiltrators and asks the plugin to refresh its list.
 * Done makes this run at most once, and stays false only while the plugin type exists but no
 * instance is found yet.
 */
using System;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace ConsolaCW
{
    /// <summary>Compatibilidad con el mod Monster Spawner: habilita sus monstruos
    /// descartados, agrega el Infiltrator y hace que su Kill deje cuerpo.</summary>
    internal static class MonsterSpawnerCompat
    {
        /// <summary>
        /// Used for the plugin's private and public instance members.
        /// </summary>
        private const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        // morir de verdad: queda el mismo cuerpo acostado de los que matás pegándoles,
        // y el RPCA_PlayerDie al que el juego engancha su sonido de muerte
        public static bool KillLeavesCorpse = true;
        /// <summary>
        /// Set before any patching, so Apply never patches twice.
        /// </summary>
        public static bool Done;

        public static void Apply()
        {
            if (Done) return;
            // A null result from AccessTools.TypeByName means no loaded assembly defines the
            // plugin class, so all compatibility work is abandoned.
            Type monsterSpawner = AccessTools.TypeByName("MonsterSpawnerMod.Plugin");
            if (monsterSpawner == null)
            {
                Done = true; // no instalado: no gastar reintentos
                return;
            }

            UnityEngine.Object modRoot = null;
            // Looks up the plugin instance by GUID through the BepInEx chainloader, then falls
            // back to any loaded object of that type.
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.TryGetValue("com.monsterspawner.gui", out PluginInfo mi)
                && mi.Instance != null) modRoot = mi.Instance;
            // Resources.FindObjectsOfTypeAll also returns inactive objects, and only the first
            // match is taken.
            if (modRoot == null) foreach (UnityEngine.Object o in Resources.FindObjectsOfTypeAll(monsterSpawner)) { modRoot = o; break; }
            // No instance yet: return without setting Done so a later call can retry.
            if (modRoot == null) return;
            // From here on, every early return, including an unrecognized list, is final, because
            // Apply will not run again.
            Done = true;

            // Each hook has its own try, so a failure in one still lets the list changes and the
            // later hooks proceed.
            try
            {
                // Because BF has no Static flag, DestroyGO is found only as an instance method. If
                // it is missing, the kill patch is skipped without a warning.
                MethodInfo destroy = monsterSpawner.GetMethod("DestroyGO", BF);
                if (destroy != null)
                    Plugin.HarmonyInstance.Patch(destroy,
                        prefix: new HarmonyMethod(typeof(MonsterSpawnerCompat).GetMethod(nameof(KillInsteadOfDestroy), BindingFlags.NonPublic | BindingFlags.Static)));
            }
            catch (Exception e) { Plugin.Log.LogWarning("Monster Spawner kill: " + e.Message); }

            // --- su lista: descartados como habilitados ------------------------------
            FieldInfo allField = monsterSpawner.GetField("allMonsters", BF);
            // GetNestedType takes only visibility flags, so a private nested Monster type is found
            // too.
            Type monsterType = monsterSpawner.GetNestedType("Monster", BindingFlags.NonPublic | BindingFlags.Public);
            if (allField == null || monsterType == null)
            {
                Plugin.Log.LogWarning("Monster Spawner: no reconocí su lista");
                return;
            }
            // The cast yields null when allMonsters is not an array. The return below then also
            // skips the Instantiate hook and the list refresh, since both come later.
            Array all = allField.GetValue(modRoot) as Array;
            if (all == null) return;
            FieldInfo idField = monsterType.GetField("id", BF);
            FieldInfo unusedField = monsterType.GetField("unused", BF);
            int enabled = 0;
            // hasInfiltrator is set by a case-insensitive substring match, so any id containing
            // Infiltrator counts as already listed.
            bool hasInfiltrator = false;
            for (int i = 0; i < all.Length; i++)
            {
                object m = all.GetValue(i);
                // An id that is not a string reads as null, so it neither marks the Infiltrator
                // nor can be re-enabled.
                string id = idField.GetValue(m) as string;
                if (id != null && id.IndexOf("Infiltrator", StringComparison.OrdinalIgnoreCase) >= 0)
                    hasInfiltrator = true;
                // A discarded entry is re-enabled only when its id has a template in
                // Discarded.Templates or a prefab loadable from Resources under that name.
                bool discarded = (bool)unusedField.GetValue(m);
                // Entries that are already enabled, and discarded ones with neither a template nor
                // a prefab, are left untouched and not counted.
                if (discarded && id != null
                    && (Discarded.Templates.ContainsKey(id) || Resources.Load<GameObject>(id) != null))
                {
                    unusedField.SetValue(m, false);
                    // When Monster is a value type, GetValue returns a boxed copy, so the changed
                    // copy must be written back into the array.
                    all.SetValue(m, i); // la copia modificada vuelve a la lista
                    // enabled counts only entries switched from discarded to enabled, and it is
                    // used only for the log line at the end.
                    enabled++;
                }
            }
            // si su lista no trae el Infiltrator, se agrega
            if (!hasInfiltrator)
            {
                // Nothing is added when no Infiltrator2 prefab can be loaded from Resources.
                GameObject prefab = Resources.Load<GameObject>("Infiltrator2");
                if (prefab != null)
                {
                    try
                    {
                        // Built with the plugin's constructor that takes three strings, an int and
                        // a bool.
                        object added = Activator.CreateInstance(monsterType,
                            "Infiltrator2", "Infiltrator", "Mimic Infiltrator Impostor", 7, false);
                        // Arrays have a fixed length, so the entries are copied into one slot
                        // longer and the field is replaced.
                        Array wider = Array.CreateInstance(monsterType, all.Length + 1);
                        // Every existing entry, including those re-enabled above, is carried over
                        // before the new entry fills the last slot.
                        Array.Copy(all, wider, all.Length);
                        wider.SetValue(added, all.Length);
                        all = wider;
                        // The wider array must be stored back into allMonsters on the plugin
                        // instance, because the old array object keeps its old length.
                        allField.SetValue(modRoot, all);
                    }
                    catch (Exception e) { Plugin.Log.LogWarning("Monster Spawner: no pude agregar el Infiltrator: " + e.Message); }
                }
            }

            // --- preparar al Infiltrator que se instancie por red -------------------
            try
            {
                // Picks the overload taking a prefab name, position, rotation, group byte and
                // instantiation data.
                MethodInfo inst = typeof(PhotonNetwork).GetMethod("Instantiate",
                    new Type[] { typeof(string), typeof(Vector3), typeof(Quaternion),
                                 typeof(byte), typeof(object[]) });
                // The postfix runs after every call to this overload, not only the spawner's
                // calls, so AfterInstantiate filters for Infiltrators itself.
                if (inst != null)
                    Plugin.HarmonyInstance.Patch(inst,
                        postfix: new HarmonyMethod(typeof(MonsterSpawnerCompat).GetMethod(nameof(AfterInstantiate), BindingFlags.NonPublic | BindingFlags.Static)));
            }
            catch (Exception e) { Plugin.Log.LogWarning("No pude enganchar Instantiate: " + e.Message); }

            // --- refrescar el dropdown para que aparezcan los nuevos ----------------
            MethodInfo refresh = monsterSpawner.GetMethod("RefreshFiltered", BF);
            // A failed refresh is ignored; the list changes already stand.
            if (refresh != null) { try { refresh.Invoke(modRoot, null); } catch { } }

            // The log line is written even when a step above failed, since those exceptions were
            // caught and only logged as warnings.
            Plugin.Log.LogInfo("Monster Spawner: " + enabled + " descartados habilitados"
                + (hasInfiltrator ? "" : " + Infiltrator agregado"));
        }

        // DestroyGO del Spawner: con KillLeavesCorpse el monstruo vivo muere de verdad
        // (cuerpo acostado + RPCA_PlayerDie) en vez de borrarse.
        private static bool KillInsteadOfDestroy(GameObject __0)
        {
            // __0 is DestroyGO's first argument; returning true lets the plugin destroy the object
            // as usual.
            if (!KillLeavesCorpse || __0 == null) return true;
            // The search includes inactive children, so a Player anywhere under the destroyed
            // object is found, and the first one found decides the path.
            Player p = __0.GetComponentInChildren<Player>(true);
            // Non-players, human players and dead AI take the plugin's normal path.
            if (p == null || !p.ai || p.data == null || p.data.dead) return true; // jugador/muerto: su camino
            // A missing refs or view sends the death down the local branch, the same as being
            // outside a room.
            PhotonView view = p.refs != null ? p.refs.view : null;
            // In a room the owner sends the death RPC to everyone, while a non-owner deals 99999
            // damage instead. Offline, RPCA_PlayerDie is called directly.
            if (view != null && PhotonNetwork.InRoom)
            {
                // el dueño se lo manda a todos; si es ajeno, se le hace daño mortal
                if (view.IsMine) view.RPC("RPCA_PlayerDie", RpcTarget.All);
                else p.CallTakeDamage(99999f);
            }
            else p.RPCA_PlayerDie();
            // Returning false makes Harmony skip DestroyGO itself, so the object stays in the
            // scene as a body.
            return false; // no lo borro: murió
        }

        /// <summary>
        /// While true, AfterInstantiate skips its setup.
        /// </summary>
        public static bool InOwnSpawn;

        // cada Infiltrator instanciado recibe su preparación
        private static void AfterInstantiate(GameObject __result)
        {
            // Harmony passes Instantiate's return value as __result. A null result is ignored.
            if (InOwnSpawn || __result == null) return;
            // Only objects with a Bot_Infiltrator somewhere below them, including inactive
            // children, are set up.
            if (__result.GetComponentInChildren<Bot_Infiltrator>(true) == null) return;
            // Any exception from the setup is logged and swallowed, so the original Instantiate
            // call still returns its object to the caller.
            try { Commands.SetupInfiltratorPublic(__result); }
            catch (Exception e) { Plugin.Log.LogWarning("Infiltrator: " + e.Message); }
        }
    }
}
