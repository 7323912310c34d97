/*
 * Builds a text report about scene lighting: the ambient mode, colour and intensity, and every
 * ChangeShaderOnObjectSpawn in the scene with its source and target shaders. It also lists the
 * renderer/material/shader entries on the local player and on one AI-controlled Player. Report can
 * be called directly. Tick logs the report automatically at most once per scene name, polling
 * every 2 seconds and only once an AI player exists, so a scene without monsters keeps being
 * rechecked until one appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ConsolaCW
{
    // Volcado de lo que hay/vale la luz en la escena y los shaders que llevan encima
    // (jugador y monstruo) para saber por que los infiltradores se ven sobreiluminados.
    internal static class LightDiag
    {
        private static string loggedScene;
        private static float nextCheck;

        /// <summary>
        /// Collects distinct "renderer:material[shader]" strings over all child renderers, inactive
        /// ones included, and tags disabled renderers with "(off)". It returns as soon as max
        /// entries are gathered, so max 6 keeps the first six unique entries in hierarchy order.
        /// </summary>
        private static string Shaders(GameObject go, int max)
        {
            List<string> list = new List<string>();
            foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
            {
                if (r == null) continue;
                foreach (Material m in r.sharedMaterials)
                {
                    if (m == null) continue;
                    string s = r.name + ":" + m.name + "[" + (m.shader != null ? m.shader.name : "?") + "]" +
                               (r.enabled ? "" : "(off)");
                    if (!list.Contains(s)) list.Add(s);
                    if (list.Count >= max) return string.Join(" | ", list.ToArray());
                }
            }
            return string.Join(" | ", list.ToArray());
        }

        public static string Report()
        {
            StringBuilder sb = new StringBuilder();
            Scene scene = SceneManager.GetActiveScene();
            sb.Append("[Luz] escena=" + scene.name + " superficie=" + PhotonGameLobbyHandler.IsSurface +
                      " ambient=" + RenderSettings.ambientMode + "/" + RenderSettings.ambientLight +
                      " intensity=" + RenderSettings.ambientIntensity);
            foreach (ChangeShaderOnObjectSpawn c in UnityEngine.Object.FindObjectsOfType<ChangeShaderOnObjectSpawn>())
            {
                string from = c.from != null ? c.from.name : "-";
                string fromList = c.fromList != null
                    ? string.Join(",", c.fromList.Where(x => x != null).Select(x => x.name).ToArray()) : "";
                sb.Append("\n[Luz] ChangeShaderOnObjectSpawn en '" + c.name + "': from=" + from +
                          " fromList=[" + fromList + "] to=" + (c.to != null ? c.to.name : "-"));
            }
            if (Player.localPlayer != null)
                sb.Append("\n[Luz] jugador: " + Shaders(Player.localPlayer.gameObject, 6));
            // Only the first AI Player found is reported, taken from its root object so that every
            // renderer of the whole rig is included.
            Player ai = UnityEngine.Object.FindObjectsOfType<Player>().FirstOrDefault(p => p != null && p.ai);
            if (ai != null)
                sb.Append("\n[Luz] monstruo " + ai.transform.root.name + ": " + Shaders(ai.transform.root.gameObject, 8));
            return sb.ToString();
        }

        // Una vez por escena (cada 2 s): util para encontrar con que nombre de escena carga el trigger.
        public static void Tick()
        {
            if (Time.time < nextCheck) return;
            nextCheck = Time.time + 2f;
            string now = SceneManager.GetActiveScene().name;
            // Only the scene name is compared, so reloading a scene with the same name does not
            // log again.
            if (now == loggedScene) return;
            if (!UnityEngine.Object.FindObjectsOfType<Player>().Any(p => p != null && p.ai)) return;
            loggedScene = now;
            Plugin.Log.LogInfo(Report());
        }
    }
}
