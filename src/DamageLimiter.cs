using System.Collections.Generic;
using UnityEngine;

namespace ConsolaCW
{
    internal static class DamageLimiter
    {
        public static bool Enabled = true;
        public static float Window = 0.4f;       // ventana anti multi-hit
        public static float RepeatFactor = 0.25f; // golpes repetidos al mismo = 25%
        public static float PlayerMult = 1f;     // multiplicador para jugadores reales

        private static readonly Dictionary<int, float> lastHit = new Dictionary<int, float>();

        /// <summary>
        /// Devuelve el daño que se aplica: a jugadores reales se les aplica
        /// PlayerMult, y los golpes repetidos dentro de la ventana se reducen.
        /// </summary>
        public static float Filter(Player victim, float damage)
        {
            if (victim == null || damage <= 0f) return damage;

            if (!victim.ai) damage *= PlayerMult;

            if (!Enabled) return damage;

            int id = victim.GetInstanceID();
            float now = Time.time;
            bool rapid = lastHit.TryGetValue(id, out var last) && (now - last) < Window;
            if (!rapid) lastHit[id] = now;

            return rapid ? damage * RepeatFactor : damage;
        }
    }
}
