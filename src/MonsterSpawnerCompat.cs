using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace ConsolaCW
{
    // ============================================================
    //  COMPATIBILIDAD CON MONSTER SPAWNER (MonsterSpawnerMod)
    //  - Habilita los monstruos marcados como "unused" que sí existen.
    //  - Agrega una entrada para el Infiltrator si la lista no la trae.
    //  - Configura los Infiltrator que se instancian por la red.
    // ============================================================
    internal static class MonsterSpawnerCompat
    {
        const BindingFlags BF = BindingFlags.Public | BindingFlags.NonPublic
            | BindingFlags.Instance;
        public static bool Done;
        public static bool InOwnSpawn;

        public static void Apply()
        {
            if (Done) return;
            var plType = AccessTools.TypeByName("MonsterSpawnerMod.Plugin");
            if (plType == null) { Done = true; return; }
            var inst = UnityEngine.Object.FindObjectOfType(plType);
            if (inst == null) return;     // todavía no arrancó: se reintenta después
            Done = true;

            var allField = plType.GetField("allMonsters", BF);
            var monType = plType.GetNestedType("Monster", BindingFlags.Public
                | BindingFlags.NonPublic);
            if (allField == null || monType == null)
            { Plugin.Log.LogWarning("Monster Spawner: no reconocí su lista"); return; }
            var arr = allField.GetValue(inst) as Array;
            if (arr == null) return;

            var nameF = monType.GetField("id", BF);
            var unusedF = monType.GetField("unused", BF);
            int habilitados = 0;
            bool hasInf = false;
            for (int i = 0; i < arr.Length; i++)
            {
                var ent = arr.GetValue(i);
                var name = nameF.GetValue(ent) as string;
                if (name != null && name.IndexOf("Infiltrator", StringComparison.OrdinalIgnoreCase) >= 0)
                    hasInf = true;
                // los "unused" se habilitan si existen por plantilla o por recurso
                bool unused = (bool)unusedF.GetValue(ent);
                if (unused && name != null)
                {
                    bool ok = Discarded.Templates.ContainsKey(name)
                        || Resources.Load<GameObject>(name) != null;
                    if (ok)
                    {
                        unusedF.SetValue(ent, false);
                        arr.SetValue(ent, i);
                        habilitados++;
                    }
                }
            }
            // Si la lista no trae el Infiltrator, se le agrega una entrada.
            if (!hasInf && Resources.Load<GameObject>("Infiltrator2") != null)
            {
                try
                {
                    var newEnt = Activator.CreateInstance(monType,
                        "Infiltrator2", "Infiltrator", "Mimic Infiltrator Impostor", 7, false);
                    var bigger = Array.CreateInstance(monType, arr.Length + 1);
                    Array.Copy(arr, bigger, arr.Length);
                    bigger.SetValue(newEnt, arr.Length);
                    arr = bigger;
                    allField.SetValue(inst, arr);
                }
                catch (Exception e) { Plugin.Log.LogWarning("Monster Spawner: no pude agregar el Infiltrator: " + e.Message); }
            }

            // postfijo en PhotonNetwork.Instantiate
            try
            {
                var mi = typeof(PhotonNetwork).GetMethod("Instantiate",
                    new[] { typeof(string), typeof(Vector3), typeof(Quaternion), typeof(byte), typeof(object[]) });
                if (mi != null)
                    Plugin.HarmonyInstance.Patch(mi, postfix: new HarmonyMethod(typeof(MonsterSpawnerCompat)
                        .GetMethod("AfterInstantiate", BindingFlags.Static | BindingFlags.NonPublic)));
            }
            catch (Exception e)
            { Plugin.Log.LogWarning("No pude enganchar Instantiate: " + e.Message); }

            var refresh = plType.GetMethod("RefreshFiltered", BF);
            if (refresh != null) { try { refresh.Invoke(inst, null); } catch { } }
            Plugin.Log.LogInfo("Monster Spawner: " + habilitados
                + " descartados habilitados" + (hasInf ? "" : " + Infiltrator agregado"));
        }

        // Configura cada Infiltrator instanciado fuera de los spawns propios.
        static void AfterInstantiate(GameObject __result)
        {
            if (InOwnSpawn || __result == null) return;
            if (__result.GetComponentInChildren<Bot_Infiltrator>(true) == null) return;
            try { Commands.SetupInfiltratorPublic(__result); }
            catch (Exception e) { Plugin.Log.LogWarning("Infiltrator: " + e.Message); }
        }
    }

    // ============================================================
    //  COMPATIBILIDAD CON CW SKATE
    //  Pone DevInfiniteFuel / DevNoWear de su config según el toggle.
    // ============================================================
    internal static class SkateCompat
    {
        public static bool Infinite = true;
        public static bool Done;

        public static void Apply()
        {
            Done = true;
            Set(Infinite);
        }

        public static string Set(bool on)
        {
            var t = AccessTools.TypeByName("CWSkate.SkatePlugin");
            if (t == null) return "CW Skate no está instalado";
            int n = 0;
            foreach (var name in new[] { "DevInfiniteFuel", "DevNoWear" })
            {
                var f = t.GetField(name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                var entry = f != null ? f.GetValue(null) as BepInEx.Configuration.ConfigEntryBase : null;
                if (entry != null) { entry.BoxedValue = on; n++; }
            }
            string msg = "CW Skate infinito (" + n + "/2 opciones): " + (on ? "ON" : "OFF");
            Plugin.Log.LogInfo(msg);
            return msg;
        }
    }
}
