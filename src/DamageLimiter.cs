/*
 * Scales incoming damage per victim: human players' hits are multiplied by PlayerMult, and hits
 * that land within Window seconds of the victim's last full-strength hit are reduced. A shared
 * static dictionary keeps those timestamps across all calls, and the public static fields are read
 * fresh on every call, so changing them takes effect at once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ConsolaCW
{
    /// <summary>
    /// Limita el daño repetido: un golpe que entra antes de pasar Window segundos desde
    /// el último golpe contado sobre la misma víctima se multiplica por RepeatFactor.
    /// A los jugadores se les aplica además PlayerMult.
    /// </summary>
    internal static class DamageLimiter
    {
        public static bool Enabled = true;
        public static float Window = 0.4f;
        public static float RepeatFactor = 0.25f;
        public static float PlayerMult = 1f;

        /// <summary>
        /// Keyed by Unity instance ID; holds the time of each victim's last counted hit and is
        /// never pruned.
        /// </summary>
        private static readonly Dictionary<int, float> lastHit = new Dictionary<int, float>();

        /// <summary>
        /// Null victims and non-positive damage pass unchanged, and PlayerMult applies even when
        /// disabled. With Window 0.4 and RepeatFactor 0.25, a hit at t=1.0 counts fully and is
        /// stored. A 40-damage hit at t=1.3 deals 10 and leaves the stamp at 1.0, and a hit at
        /// t=1.5 counts fully again.
        /// </summary>
        public static float Filter(Player victim, float damage)
        {
            if (victim == null || damage <= 0f) return damage;
            // PlayerMult is applied before the Enabled check and before RepeatFactor, so a
            // repeated hit on a human player gets both multipliers.
            if (!victim.ai) damage *= PlayerMult;
            if (!Enabled) return damage;
            int id = victim.GetInstanceID();
            float prev;
            // The comparison is strict, so a hit exactly Window seconds after the stamp counts as
            // fresh. A victim with no entry is never treated as a repeat.
            bool repeat = lastHit.TryGetValue(id, out prev) && Time.time - prev < Window;
            if (!repeat) lastHit[id] = Time.time;
            if (!repeat) return damage;
            return damage * RepeatFactor;
        }
    }
}
