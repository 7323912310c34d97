using UnityEngine;

namespace ConsolaCW
{
    // A los monstruos muertos se les agrega el componente Corpse.
    internal static class Corpses
    {
        public static bool Enabled = true;
        private static float nextScan;

        public static void Tick()
        {
            if (!Enabled || Time.time < nextScan) return;
            nextScan = Time.time + 0.4f;

            foreach (var p in Object.FindObjectsOfType<Player>())
            {
                if (p == null || !p.ai || p.data == null || !p.data.dead) continue;
                if (p.GetComponent<Corpse>() != null) continue;
                p.gameObject.AddComponent<Corpse>();
            }
        }
    }
}
