using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using Zorro.Core;

namespace ConsolaCW
{
    // Deja tieso al cadáver: apaga la IA y el NavMeshAgent al empezar, y en
    // cada FixedUpdate anula el movimiento y termina de apagar el visor.
    // Se destruye solo cuando el jugador deja de estar muerto.
    public class Corpse : MonoBehaviour
    {
        private Player player;
        private bool visorDone;

        private void Start()
        {
            player = GetComponent<Player>();
            // Apaga los behaviours Bot_* (salvo Bot_Nav_Navmesh), Attacks_*,
            // Bot y PassiveWander de todo el personaje.
            foreach (MonoBehaviour b in transform.root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (b == null) continue;
                string n = b.GetType().Name;
                if ((n.StartsWith("Bot_") && n != "Bot_Nav_Navmesh")
                    || n.StartsWith("Attacks_")
                    || n == "Bot" || n == "PassiveWander")
                    b.enabled = false;
            }
            NavMeshAgent agent = transform.root.GetComponentInChildren<NavMeshAgent>(true);
            if (agent != null) agent.enabled = false;
            TurnOffVisor();
        }

        // Mientras siga muerto, el cadáver no se mueve ni salta.
        private void FixedUpdate()
        {
            if (player == null || player.data == null || !player.data.dead)
            {
                // Destroy(this) removes only this component, so the body stays and stops being
                // held once the player is no longer dead.
                Destroy(this);
                return;
            }
            // Max only raises fallTime to 0.5 and never lowers a larger value.
            player.data.fallTime = Mathf.Max(player.data.fallTime, 0.5f);
            player.data.movementVector = Vector3.zero;
            if (player.refs != null && player.refs.controller != null)
            {
                // These are overwritten every physics step, so any other code that restores them
                // is undone on the next step.
                player.refs.controller.movementForce = 0;
                player.refs.controller.jumpImpulse = 0;
            }
            if (!visorDone) TurnOffVisor();
        }

        private void TurnOffVisor()
        {
            // Solo los infectados (Bot_Infiltrator / Bot_MimicInfiltrator)
            // necesitan apagar el visor; para el resto no hay nada que hacer.
            bool isInfected =
                transform.root.GetComponentInChildren<Bot_Infiltrator>(true) != null
                || transform.root.GetComponentInChildren<Bot_MimicInfiltrator>(true) != null;
            if (!isInfected)
            {
                visorDone = true;
                return;
            }
            bool hadVisor = false;
            foreach (PlayerVisor v in transform.root.GetComponentsInChildren<PlayerVisor>(true))
            {
                hadVisor = true;
                // Visors already marked as played are skipped, so the death animation never starts
                // twice.
                if (v.m_playedDeadAnim) continue;
                IEnumerator anim = G.VisorMaterial(v) != null
                    && v.isActiveAndEnabled ? G.DeadAnim(v) : null;
                if (anim != null)
                {
                    // The coroutine runs on the visor itself, so this requires the visor to be
                    // active and enabled.
                    v.StartCoroutine(anim);
                    v.m_playedDeadAnim = true;
                }
                else
                {
                    if (v.visorFaceText != null) v.visorFaceText.text = "";
                    // The visor is still marked as played here, so the blank text is not retried.
                    v.m_playedDeadAnim = true;
                }
            }
            if (!hadVisor)
            {
                // Sin PlayerVisor: apagar el emissive de todos los materiales.
                foreach (Renderer r in transform.root.GetComponentsInChildren<Renderer>(true))
                    foreach (Material m in r.materials)
                        if (m != null && m.HasProperty("_EmissionColor"))
                            m.SetColor("_EmissionColor", Color.black);
            }
            visorDone = true;
        }
    }
}
