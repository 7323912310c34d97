/*
 * Keeps dead AI-controlled players in place. Corpses.Tick scans every Player every 0.4 s and adds
 * a Corpse (Corpse.cs) to each dead AI player that has none.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

namespace ConsolaCW
{
    internal static class Corpses
    {
        public static bool Enabled = true;
        private static float nextScan;

        public static void Tick()
        {
            if (!Enabled || Time.time < nextScan) return;
            nextScan = Time.time + 0.4f;
            Player[] players = Object.FindObjectsOfType<Player>();
            foreach (Player p in players)
            {
                if (p == null || !p.ai || p.data == null || !p.data.dead) continue;
                // Added on the object that holds Player, the same object where Corpse.Start looks
                // the Player up.
                if (p.GetComponent<Corpse>() == null) p.gameObject.AddComponent<Corpse>();
            }
        }
    }
}
