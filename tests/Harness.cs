// Starts a fresh game and plug-in for each test through the example's host, in this one process: the plug-in's
// statics and Harmony patches from the test before are undone first, and its log is captured.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ConsolaCW.Example;
using HarmonyLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConsolaCW.Tests
{
    public static class Game
    {
        static StringWriter log;
        public static string Log => log.ToString();
        public static string Dir;

        public static Host New(string dir = null, params Assembly[] others)
        {
            new Harmony("tests").UnpatchAll();
            foreach (Type t in typeof(Plugin).Assembly.GetTypes())
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly && !t.ContainsGenericParameters) f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                if (!t.ContainsGenericParameters) t.TypeInitializer?.Invoke(null, null);
            }
            Console.SetError(log = new StringWriter());
            Dir = dir ?? Directory.CreateTempSubdirectory("consolacw").FullName;
            return Host.Start(Dir, others);
        }

        // The game started and its loading time let pass, as the example does.
        public static Host Loaded(string dir = null)
        {
            Host h = New(dir);
            h.Run(6f);
            h.NewLines();
            return h;
        }
    }
}
