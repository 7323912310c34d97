using UnityEngine;

namespace ConsolaCW
{
    internal static class HitMarker
    {
        private static string text;
        private static float until;
        private static GUIStyle style;

        public static void Show(string t) { text = t; until = Time.time + 1.2f; }

        public static void Draw()
        {
            if (text == null || Time.time > until) return;
            if (style == null)
            {
                style = new GUIStyle(GUI.skin.label);
                style.fontSize = 34;
                style.fontStyle = FontStyle.Bold;
                style.alignment = TextAnchor.MiddleCenter;
            }
            float a = Mathf.Clamp01((until - Time.time) / 0.4f);
            var r = new Rect(0, Screen.height * 0.38f, Screen.width, 60);
            style.normal.textColor = new Color(0, 0, 0, a * 0.8f);
            GUI.Label(new Rect(r.x + 2, r.y + 2, r.width, r.height), text, style);
            style.normal.textColor = new Color(1f, 0.25f, 0.2f, a);
            GUI.Label(r, text, style);
        }
    }
}
