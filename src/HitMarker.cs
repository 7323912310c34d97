/*
 * Shows a large red banner with the given text for 1.2 seconds after Show is called, drawn by Draw
 * during GUI passes with a dark shadow offset by 2 px. A new Show replaces the text and restarts
 * the timer.
 */
using UnityEngine;

namespace ConsolaCW
{
    // Aviso grande en pantalla cuando el golpe conecta con un monstruo.
    internal static class HitMarker
    {
        private static string text;
        private static float until;
        private static GUIStyle style;

        public static void Show(string t)
        {
            text = t;
            until = Time.time + 1.2f;
        }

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
            // Fades only during the last 0.4 s: with 0.2 s left, alpha is 0.5.
            float a = Mathf.Clamp01((until - Time.time) / 0.4f);
            // A band 60 px tall spanning the full width, with its top at 38% of the screen height.
            Rect r = new Rect(0, Screen.height * 0.38f, Screen.width, 60f);
            style.normal.textColor = new Color(0f, 0f, 0f, a * 0.8f);
            GUI.Label(new Rect(r.x + 2, r.y + 2, r.width, r.height), text, style);
            style.normal.textColor = new Color(1f, 0.25f, 0.2f, a);
            GUI.Label(r, text, style);
        }
    }
}
