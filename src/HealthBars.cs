/*
 * Draws an IMGUI health bar with a name and HP label above monsters that were hit recently. Hit
 * stamps the current time per Player. Draw projects each stamped player to the screen, draws a
 * frame, a background and a fill, and drops entries that have expired or whose player or data is
 * gone. Draw uses GUI calls, so it only works from an OnGUI pass. Current and maximum HP come from
 * Infighting.CurrentHp and Infighting.HpFor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ConsolaCW
{
    // Barra de vida sobre la cabeza al pegar a un monstruo: aparece arriba del monstruo al acertarle
    // y se va tras unos segundos.
    internal static class HealthBars
    {
        public static bool Enabled = true;
        public static float ShowSeconds = 6f;
        /// <summary>
        /// Time of the last hit per player; another hit on the same player only restarts its timer.
        /// </summary>
        private static readonly Dictionary<Player, float> shown = new Dictionary<Player, float>();
        /// <summary>
        /// Reused buffer, because entries can't be removed from the dictionary while it is being
        /// enumerated.
        /// </summary>
        private static readonly List<Player> remove = new List<Player>();
        private static Texture2D white;
        private static GUIStyle label;

        public static void Hit(Player p) { if (p != null) shown[p] = Time.time; }

        private static Vector3 Top(Player p)
        {
            if (p.refs != null && p.refs.headPos != null) return p.refs.headPos.position + Vector3.up * 0.9f;
            return G.Center(p) + Vector3.up * 2.2f;
        }

        private static void Rect(Rect r, Color c)
        {
            Color prev = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, white);
            GUI.color = prev;
        }

        public static void Draw()
        {
            if (!Enabled || shown.Count == 0) return;
            Camera cam = Camera.main;
            if (cam == null) return;
            // The 1x1 white texture and the label style are built lazily on the first draw;
            // colours are applied through GUI.color.
            if (white == null) { white = new Texture2D(1, 1); white.SetPixel(0, 0, Color.white); white.Apply(); }
            if (label == null)
            {
                label = new GUIStyle(GUI.skin.label);
                label.fontSize = 12;
                label.alignment = TextAnchor.MiddleCenter;
                label.fontStyle = FontStyle.Bold;
                label.normal.textColor = Color.white;
            }
            remove.Clear();
            foreach (var kv in shown)
            {
                Player p = kv.Key;
                float age = Time.time - kv.Value;
                if (p == null || p.data == null || age > ShowSeconds) { remove.Add(p); continue; }
                Vector3 w = Top(p), s = cam.WorldToScreenPoint(w);
                // A negative z means the point is behind the camera: it is skipped this frame but
                // stays listed until it expires.
                if (s.z <= 0f) continue;
                float dist = s.z;
                if (dist > 60f) continue;
                float max = Infighting.HpFor(p);
                float cur = p.data.dead ? 0f : Mathf.Clamp(Infighting.CurrentHp(p), 0f, max);
                // Example: cur 30 and max 120 give frac 0.25, so the fill is a quarter of the
                // width and mostly red.
                float frac = max > 0f ? cur / max : 0f;
                // Example: with ShowSeconds 6, an age of 5.5 gives alpha 0.5.
                float alpha = Mathf.Clamp01((ShowSeconds - age) / 1f);              // desvanecido los ultimos 1 s
                // Example: at 30 units the width is 80 px; beyond 60 units the bar was already
                // skipped.
                float width = Mathf.Lerp(110f, 50f, dist / 60f);                    // mas fina y pequena con la distancia
                // GUI y grows downward while screen y grows upward, hence the flip; the bar sits
                // just above the projected point.
                float h = 9f, x = s.x - width / 2f, y = Screen.height - s.y - h;
                Rect(new Rect(x - 1f, y - 1f, width + 2f, h + 2f), new Color(0f, 0f, 0f, 0.75f * alpha)); // marco
                Rect(new Rect(x, y, width, h), new Color(0.25f, 0.05f, 0.05f, 0.9f * alpha));              // fondo rojo
                Color fill = Color.Lerp(new Color(0.9f, 0.15f, 0.1f), new Color(0.2f, 0.85f, 0.25f), frac);
                fill.a = alpha;
                Rect(new Rect(x, y, width * frac, h), fill);                             // relleno: vida restante
                string name = p.transform.root.name.Replace("(Clone)", "").Trim();     // nombre + vida encima, siempre
                label.normal.textColor = new Color(1f, 1f, 1f, alpha);
                GUI.Label(new Rect(x - 40f, y - 17f, width + 80f, 16f),
                          name + "  " + (p.data.dead ? "muerto" : Mathf.CeilToInt(cur) + "/" + Mathf.RoundToInt(max)), label);
            }
            foreach (Player r in remove) shown.Remove(r);
        }
    }
}
