/*
 * Reflectively switches a set of static config entries on the CWSkate plugin and remembers each
 * entry's earlier value, so that switching off puts it back. It also tops up board fuel and wear
 * from time to time. Apply marks the integration ready and calls Set with the current Infinite
 * flag. Set also caches the LocalData, SetWear and FillFuel methods that Refill invokes. Tick is
 * meant to be called repeatedly and runs Refill at most every 3 seconds, only after Apply has set
 * Done and while Infinite is true.
 */
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ConsolaCW
{
    // Integracion con "Skate" (CWSkate): la tabla WEAR gasta la patineta en TODAS las casillas y
    // DevTools te la borra. Ambos son estaticos: con BoardWear.LocalData()==null no pasa nada.
    // Infinito = desactivar ese gasto (siempre local) + repostar con cariño: llena y setea wear 1.
    internal static class SkateCompat
    {
        private const BindingFlags SBF = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        public static bool Infinite = true;   // por defecto activo mientras este presente
        public static bool Done;

        /// <summary>
        /// Keyed by entry name, it holds the value an entry had before it was first forced ON.
        /// Repeated ON calls therefore never overwrite it with the forced value, and OFF restores
        /// the value and forgets it.
        /// </summary>
        private static readonly Dictionary<string, object> original = new Dictionary<string, object>();
        private static MethodInfo localData, setWear, fillFuel;
        private static float nextRefill;

        public static void Apply()              // llamado por la comprobacion retardada del Plugin
        {
            Done = true;
            Set(Infinite);
        }

        private static ConfigEntryBase Entry(Type t, string name)
        {
            var f = t.GetField(name, SBF);
            // Only static fields whose value is a BepInEx ConfigEntryBase count; a missing field
            // or any other type gives null.
            return f == null ? null : f.GetValue(null) as ConfigEntryBase;
        }

        private static bool SetEntry(Type t, string name, object value, bool on)
        {
            var e = Entry(t, name);
            if (e == null) return false;
            // Example: if WearEnabled is true, calling Set(true) twice stores true once and writes
            // false both times, and Set(false) writes true back. OFF with no earlier ON changes
            // nothing but still reports the entry as found.
            if (on) { if (!original.ContainsKey(name)) original[name] = e.BoxedValue; e.BoxedValue = value; }
            else if (original.ContainsKey(name)) { e.BoxedValue = original[name]; original.Remove(name); }
            return true;
        }

        public static string Set(bool on)
        {
            var plugin = AccessTools.TypeByName("CWSkate.SkatePlugin");
            if (plugin == null) return "CW Skate no está instalado";
            // Counts how many of the four entries exist on this plugin build, shown as "n/4" in
            // the returned text.
            int optional = 0;
            if (SetEntry(plugin, "WearEnabled", false, on)) optional++;      // dejar de gastar la tabla
            if (SetEntry(plugin, "DevTools", true, on)) optional++;
            if (SetEntry(plugin, "DevInfiniteFuel", true, on)) optional++;   // gasolina infinita
            if (SetEntry(plugin, "DevNoWear", true, on)) optional++;         // sin desgaste
            Type devTools = AccessTools.TypeByName("CWSkate.DevTools"), bw = AccessTools.TypeByName("CWSkate.BoardWear");
            if (bw != null)
                localData = bw.GetMethod("LocalData", SBF);
            if (devTools != null)
            {
                setWear = devTools.GetMethod("SetWear", SBF);
                fillFuel = devTools.GetMethod("FillFuel", SBF);
            }
            // The method lookups above run first, so the very first ON can already refill a board
            // that exists.
            if (on) Refill();
            string info = "CW Skate infinito (" + optional + "/4 opciones): " + (on ? "ON" : "OFF");
            Plugin.Log.LogInfo(info);
            return info;
        }

        // Solo repostamos si ya hay tabla local (BoardWear.LocalData() distinto de null).
        public static void Refill()
        {
            if (localData == null) return;
            try
            {
                // Any exception from the reflected calls is swallowed, so a changed signature or a
                // missing board only skips this refill.
                if (localData.Invoke(null, null) == null) return;   // no hay tabla local: nada que llenar
                if (setWear != null) setWear.Invoke(null, new object[] { 1f });
                if (fillFuel != null) fillFuel.Invoke(null, null);
            }
            catch { }
        }

        public static void Tick()
        {
            if (!Infinite || !Done || Time.time < nextRefill) return;
            nextRefill = Time.time + 3f;
            Refill();
        }
    }
}
