// Starts a fresh game and plug-in for each test through the example's host, in this one process: the plug-in's
// statics and Harmony patches from the test before are undone first, and its log is captured.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ConsolaCW.Example;
using HarmonyLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConsolaCW.Tests
{
    public static class Game
    {
        static StringWriter log;
        static Dictionary<FieldInfo, object> initial;
        static List<FieldInfo> collections;
        public static string Log => log.ToString();
        public static string Dir;

        public static Host New(string dir = null, params Assembly[] others)
        {
            new Harmony("tests").UnpatchAll();
            // A type initializer cannot run twice on .NET 10: the first values are kept and put back each time.
            if (initial == null)
            {
                initial = new Dictionary<FieldInfo, object>();
                collections = new List<FieldInfo>();
                foreach (Type t in typeof(Plugin).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
                {
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!f.IsLiteral && !f.IsInitOnly) initial[f] = f.GetValue(null);
                        else if (f.IsInitOnly && f.FieldType.GetMethod("Clear", Type.EmptyTypes) != null) collections.Add(f);
                }
            }
            foreach (var kv in initial) kv.Key.SetValue(null, kv.Value);
            foreach (FieldInfo f in collections) f.FieldType.GetMethod("Clear", Type.EmptyTypes).Invoke(f.GetValue(null), null); // the plug-in's readonly lists and maps start empty
            Console.SetError(log = new StringWriter());
            Dir = dir ?? Directory.CreateTempSubdirectory("consolacw").FullName;
            return Host.Start(Dir, others);
        }

        public static Player Me => Player.localPlayer;
        public static Player Other => PlayerHandler.instance.players.First(p => p != Me); // monsters are not in the players list
        // The copies of a monster prefab in the scene, in the order they were spawned.
        public static Player[] Bodies(string name) => UnityEngine.Object.FindObjectsOfType<Player>().Where(p => string.Equals(p.name, name + "(Clone)", StringComparison.OrdinalIgnoreCase)).OrderBy(p => p.refs.view.ViewID).ToArray();
        public static UnityEngine.Vector3 Vel(Player p) => p.refs.ragdoll.GetBodypart(BodypartType.Hip).rig.velocity;
        public static string ConfigFile(string name) => Path.Combine(Dir, "BepInEx", "config", name);

        // The game started and its loading time let pass, as the example does.
        public static Host Loaded(string dir = null, params Assembly[] others)
        {
            Host h = New(dir, others);
            h.Run(6f);
            h.NewLines();
            return h;
        }
    }
}
