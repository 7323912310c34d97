/*
 * Keeps dead AI-controlled players in place. Corpses.Tick scans every Player every 0.4 s and adds
 * a Corpse to each dead AI player that has none. On start, Corpse disables bot, attack and
 * navigation behaviours. Then on every physics step it holds fallTime at 0.5 or more, zeroes
 * movement and the controller's force and jump, and removes itself if the player revives or loses
 * its data. On infiltrator-type monsters it also finishes the visor once.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.AI;

namespace ConsolaCW
{
    // El cuerpo de un monstruo muerto se queda: para de disolverse y no se mueve mas.
    public class Corpse : MonoBehaviour
    {
        private Player player;
        private bool visorDone;

        private void Start()
        {
            player = GetComponent<Player>();
            // Apagar cerebros, ataques y el agente de navegacion para que el cadaver no se mueva.
            foreach (MonoBehaviour m in transform.root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (m == null) continue;
                // Matching is by type name: every Bot_ type except Bot_Nav_Navmesh, every Attacks_
                // type, and exactly Bot and PassiveWander are disabled; everything else stays
                // enabled.
                string t = m.GetType().Name;
                if ((t.StartsWith("Bot_") && t != "Bot_Nav_Navmesh") ||
                    t.StartsWith("Attacks_") || t == "Bot" || t == "PassiveWander")
                    m.enabled = false;
            }
            NavMeshAgent agent = transform.root.GetComponentInChildren<NavMeshAgent>(true);
            if (agent != null) agent.enabled = false;
            TurnOffVisor();
        }

        private void FixedUpdate()
        {
            if (player == null || player.data == null) { Destroy(this); return; }
            // Si revive, abandonamos.
            if (!player.data.dead) { Destroy(this); return; }
            // No dejarle disolverse.
            player.data.fallTime = Mathf.Max(player.data.fallTime, 0.5f);
            // Cuerpo muerto tirado: sin avance, gravedad ni salto del controlador; solo la inercia lo mueve.
            player.data.movementVector = Vector3.zero;
            if (player.refs != null && player.refs.controller != null)
            {
                // Both values are rewritten every step rather than saved, so anything that
                // restores them is overridden while the body stays dead.
                player.refs.controller.movementForce = 0f;
                player.refs.controller.jumpImpulse = 0f;
            }
            if (!visorDone) TurnOffVisor();
        }

        private void TurnOffVisor()
        {
            // Roots without either infiltrator type are marked done at once, so FixedUpdate stops
            // retrying.
            if (transform.root.GetComponentInChildren<Bot_Infiltrator>(true) == null &&
                transform.root.GetComponentInChildren<Bot_MimicInfiltrator>(true) == null)
            { visorDone = true; return; }
            bool seen = false;
            foreach (PlayerVisor visor in transform.root.GetComponentsInChildren<PlayerVisor>(true))
            {
                seen = true;
                // m_playedDeadAnim is set in both branches, so each visor is handled once. The
                // dead coroutine starts only when a visor material exists and the visor is active;
                // otherwise the face text is just cleared.
                if (!visor.m_playedDeadAnim)
                {
                    IEnumerator anim = G.VisorMaterial(visor) != null && visor.isActiveAndEnabled
                        ? G.DeadAnim(visor) : null;
                    if (anim != null) { visor.StartCoroutine(anim); visor.m_playedDeadAnim = true; }
                    else { if (visor.visorFaceText != null) visor.visorFaceText.text = ""; visor.m_playedDeadAnim = true; }
                }
            }
            // An infiltrator root with no PlayerVisor instead has emission set to black on every
            // material that has the property.
            if (!seen)
            {
                // Sin visor: apagarle la emision para que quede como el resto
                foreach (Renderer r in transform.root.GetComponentsInChildren<Renderer>(true))
                    foreach (Material m in r.materials)
                        if (m != null && m.HasProperty("_EmissionColor")) m.SetColor("_EmissionColor", Color.black);
            }
            visorDone = true;
        }
    }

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
