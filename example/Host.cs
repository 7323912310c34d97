// The host's part, played on the stand-ins: the mod loader (paths, plug-in objects, PluginInfos, Awake) and the
// engine's frame loop with its keyboard. Program.cs reads standard input through it; the tests drive it directly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;

namespace ConsolaCW.Example
{
    public class Host
    {
        public const float Step = 1f / 30f;
        public readonly List<BaseUnityPlugin> Plugins = new List<BaseUnityPlugin>();
        int shown;

        // The other plug-ins the plug-in talks to (stand-ins), loaded after it as the mod loader would.
        public static readonly Assembly[] OtherPlugins =
        {
            typeof(CWRepoMonsters.Plugin).Assembly, typeof(MonsterSpawnerMod.Plugin).Assembly, typeof(CWSkate.SkatePlugin).Assembly,
            typeof(WeaponsPlugin).Assembly, typeof(Push.Plugin).Assembly, typeof(MortalEnemies.Mortality).Assembly,
        };

        // Starts the game's match, then loads the plug-ins found in these assemblies (the plug-in's first) and in BepInEx/plugins.
        public static Host Start(string dir, params Assembly[] others)
        {
            Engine.Reset();
            Paths.ConfigPath = Path.Combine(dir, "BepInEx", "config");
            Paths.PluginPath = Path.Combine(dir, "BepInEx", "plugins");
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);
            Chainloader.PluginInfos.Clear();
            Match.Start();
            var host = new Host();
            // The DLLs put in BepInEx/plugins are loaded too; the copies of assemblies already loaded resolve to those.
            IEnumerable<Assembly> installed = Directory.GetFiles(Paths.PluginPath, "*.dll").Select(Assembly.LoadFrom);
            foreach (Assembly a in new[] { typeof(Plugin).Assembly }.Concat(others).Concat(installed).Distinct())
                foreach (System.Type t in a.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                    host.Load(t);
            return host;
        }

        void Load(System.Type type)
        {
            var meta = type.GetCustomAttribute<BepInPlugin>();
            var go = new GameObject(type.Name);
            UnityEngine.Object.DontDestroyOnLoad(go);
            var plugin = (BaseUnityPlugin)typeof(GameObject).GetMethod("AddComponent", System.Type.EmptyTypes).MakeGenericMethod(type).Invoke(go, null);
            Chainloader.PluginInfos[meta.GUID] = new PluginInfo { Instance = plugin };
            Plugins.Add(plugin);
        }

        // One engine frame; the events reach OnGUI in order, then a Repaint.
        public void Frame(params Event[] events)
        {
            Engine.BeginFrame(Step);
            foreach (var b in Live()) Engine.Start(b);
            Send("Update");
            Engine.Physics();
            Send("FixedUpdate");
            Engine.RunCoroutines();
            Send("LateUpdate");
            foreach (Event e in events.Append(new Event { type = EventType.Repaint }))
            {
                Event.current = e;
                foreach (var b in Live()) if (e.type != EventType.Used) Engine.Send(b, "OnGUI");
            }
            Event.current = null;
        }

        // Each behaviour is checked as its turn comes: one before it may have switched it off or destroyed it.
        static IEnumerable<MonoBehaviour> Live() => Engine.Behaviours().Where(b => b != null && b.isActiveAndEnabled);
        static void Send(string message) { foreach (var b in Live()) Engine.Send(b, message); }

        public void Run(float seconds)
        {
            for (float t = 0; t < seconds; t += Step) Frame();
        }

        // A key pressed and let go in one frame: OnGUI gets KeyDown then KeyUp, and Input reports it.
        public void Press(KeyCode key, char character = '\0')
        {
            Input.Press(key);
            Frame(new Event { type = EventType.KeyDown, keyCode = key, character = character }, new Event { type = EventType.KeyUp, keyCode = key });
        }

        // A click aimed at the button with this label.
        public void Click(string label)
        {
            GUILayout.Click(label);
            Frame(new Event { type = EventType.Layout });
        }

        // A line of standard input: the console opened if closed, its keys pressed, Enter, one second of game time.
        // Returns the console lines printed since the last call, as the screen shows them.
        public List<string> Type(string line)
        {
            if (line.Length > 0)
            {
                if (!ConsoleUI.IsOpen) Press(Plugin.ToggleKey.Value);
                for (int i = 0; i < line.Length; i++)
                {
                    char c = line[i];
                    if (line.Substring(i).StartsWith("\u001b[A")) { Press(KeyCode.UpArrow); i += 2; }
                    else if (line.Substring(i).StartsWith("\u001b[B")) { Press(KeyCode.DownArrow); i += 2; }
                    else Press(KeyOf(c), c == '\u001b' ? '\0' : c);
                }
                Press(KeyCode.Return);
            }
            Run(1f);
            return NewLines();
        }

        static KeyCode KeyOf(char c)
        {
            if (c == '\u001b') return KeyCode.Escape;
            if (c == '\t') return KeyCode.Tab;
            if (c == ' ') return KeyCode.Space;
            if (char.IsDigit(c)) return (KeyCode)Enum.Parse(typeof(KeyCode), "Alpha" + c);
            return Enum.TryParse(char.ToUpperInvariant(c).ToString(), out KeyCode k) && char.IsLetter(c) ? k : KeyCode.None;
        }

        public List<string> NewLines()
        {
            var lines = (List<string>)typeof(ConsoleUI).GetField("lines", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ConsoleUI.Instance);
            if (shown > lines.Count) shown = 0;
            var list = lines.Skip(shown).Select(l => Regex.Replace(l, "</?(b|i|color|size)(=[^>]*)?>", "")).ToList();
            shown = lines.Count;
            return list;
        }
    }
}
