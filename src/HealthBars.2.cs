using System.Collections.Generic;
using UnityEngine;

namespace ConsolaCW
{
    internal static class HealthBars
    {
        private static readonly Dictionary<Player, float> shown = new Dictionary<Player, float>();
        private static readonly List<Player> remove = new List<Player>();
        private static Texture2D white;
        private static GUIStyle label;

        public static bool Enabled = true;
        public static float ShowSeconds = 6f;

        public static void Hit(Player p)
        {
            if (p != null) shown[p] = Time.time;
        }

        // ---- drawing (OnGUI) ----

        private static Vector3 Top(Player p)
        {
            if (p.refs != null && p.refs.headPos != null)
                return p.refs.headPos.position + Vector3.up * 0.9f;
            return G.Center(p) + Vector3.up * 2.2f;
        }

        private static void Rect(Rect r, Color c)
        {
            var o = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, white);
            GUI.color = o;
        }

        public static void Draw()
        {
            if (!Enabled || shown.Count == 0) return;
            var cam = Camera.main;
            if (cam == null) return;

            if (white == null)
            {
                white = new Texture2D(1, 1);
                white.SetPixel(0, 0, Color.white);
                white.Apply();
            }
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
                var p = kv.Key;
                float age = Time.time - kv.Value;
                if (p == null || p.data == null || age > ShowSeconds) { remove.Add(p); continue; }
                var scr = cam.WorldToScreenPoint(Top(p));
                if (scr.z <= 0f) continue;
                float depth = scr.z;
                if (depth > 60f) continue; // achicar = nomás se lee de cerca

                float max = Infighting.HpFor(p);  // fija por monstruo (igual que el combate)
                float hp = p.data.dead ? 0f : Mathf.Clamp(Infighting.CurrentHp(p), 0f, max);
                float frac = max > 0 ? hp / max : 0f;
                float fade = Mathf.Clamp01((ShowSeconds - age) / 1f);
                float w = Mathf.Lerp(110f, 50f, depth / 60f);
                float h = 9f;
                float x = scr.x - w / 2f;
                float y = Screen.height - scr.y - h;

                Rect(new Rect(x - 1f, y - 1f, w + 2f, h + 2f), new Color(0, 0, 0, 0.75f * fade));
                Rect(new Rect(x, y, w, h), new Color(0.25f, 0.05f, 0.05f, 0.9f * fade));
                var col = Color.Lerp(new Color(0.9f, 0.15f, 0.1f), new Color(0.2f, 0.85f, 0.25f), frac);
                col.a = fade;
                Rect(new Rect(x, y, w * frac, h), col);

                var name = p.transform.root.name.Replace("(Clone)", "").Trim();
                label.normal.textColor = new Color(1f, 1f, 1f, fade);
                GUI.Label(new Rect(x - 40f, y - 17f, w + 80f, 16f),
                    name + "  " + (p.data.dead ? "muerto"
                        : Mathf.CeilToInt(hp) + "/" + Mathf.RoundToInt(max)), label);
            }
            foreach (var p in remove) shown.Remove(p);
        }
    }
}
