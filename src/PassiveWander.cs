/*
 * Makes a Bot decorative by switching off every component on it whose type name starts with Bot_
 * or Attacks_, except Bot_Nav_Navmesh and Bot_RagdollCharacter. Only the owning client then moves
 * it around. Each frame it clears the Bot's target, aggro and attacking flags. It picks a new
 * random NavMesh point when the current one is reached, when a 6 to 12 second timer runs out, or
 * when the Bot has barely moved for three seconds.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using Photon.Pun;

namespace ConsolaCW
{
    // Hace decorativo a un Bot: desactiva toda su IA salvo la navegación.
    // Se paran los componentes Bot_ y Attacks_ del Bot y se deja solo el
    // agente, que se mueve a destinos aleatorios.
    public class PassiveWander : MonoBehaviour
    {
        private Bot bot;
        private PhotonView view;
        private Vector3 dest;
        private float nextPick;
        private Vector3 lastPos;
        private float stuckFor;

        private void Start()
        {
            // Searches children including inactive ones, so a disabled Bot or PhotonView is still
            // found.
            bot = GetComponentInChildren<Bot>(true);
            view = GetComponentInChildren<PhotonView>(true);
            foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb == null || mb == this) continue;
                string n = mb.GetType().Name;
                if ((n.StartsWith("Bot_") && n != "Bot_Nav_Navmesh" && n != "Bot_RagdollCharacter")
                    || n.StartsWith("Attacks_"))
                    mb.enabled = false;
            }
            PickDestination();
        }

        public static bool IsPassive(Bot b)
        {
            // Checks the root object, so the test works on a Bot that sits in a child object.
            return b != null && b.transform.root.GetComponent<PassiveWander>() != null;
        }

        private void PickDestination()
        {
            Vector3 center = bot != null ? G.Center(bot) : transform.position;
            // Up to ten random points within 14 units on each axis are tried, and each must lie
            // within 4 units of the NavMesh; if all ten miss, the old destination is kept.
            for (int i = 0; i < 10; i++)
            {
                Vector3 p = center + new Vector3(UnityEngine.Random.Range(-14f, 14f), 0f, UnityEngine.Random.Range(-14f, 14f));
                NavMeshHit h;
                if (NavMesh.SamplePosition(p, out h, 4f, NavMesh.AllAreas))
                {
                    dest = h.position;
                    break;
                }
            }
            nextPick = Time.time + UnityEngine.Random.Range(6f, 12f);
        }

        private void Update()
        {
            if (bot == null) return;
            // Only the owner drives the Bot, so remote copies are not steered against the network
            // state.
            if (view != null && !view.IsMine) return;

            // Sin objetivo ni ataque: solo pasea.
            bot.targetPlayer = null;
            bot.aggro = false;
            bot.attacking = false;

            Vector3 toDest = dest - G.Center(bot);
            toDest.y = 0;
            // Height is ignored, so arriving within 1.5 units horizontally is enough to pick a new
            // point.
            if (toDest.magnitude < 1.5f || Time.time > nextPick) PickDestination();

            // Anti-atasco: si no avanza, recalcula.
            if ((G.Center(bot) - lastPos).sqrMagnitude < 0.0004f) stuckFor += Time.deltaTime;
            else stuckFor = 0f;
            lastPos = G.Center(bot);
            if (stuckFor > 3f) { stuckFor = 0f; PickDestination(); }

            G.WorldMoveTo(bot, dest);
            bot.Walk();
        }
    }
}
