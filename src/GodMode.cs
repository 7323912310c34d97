/*
 * Keeps the local player alive. GodMode is active when the God cheat is on, or when
 * UseInfiniteHealthMod is set and an assembly whose name contains "InfiniteHealth" is loaded.
 * Cheats.Tick runs for the local player: it records attack clicks, runs GodMode.Tick, then applies
 * oxygen, stamina and the speed and jump multipliers. Away from the surface, a Y position beyond
 * ±100 opens AllowDeath and kills the player once. The pass closes again once the player is alive
 * and more than 3 seconds have passed since the kill.
 */
using System;
using System.Linq;
using Photon.Pun;
using UnityEngine;

namespace ConsolaCW
{
    // Dios: revivir y rellenar la vida del jugador local cada tick, salvo al caer al vacio.
    // Si esta cargado el mod Infinite Health, se activa igual.
    internal static class GodMode
    {
        public static bool UseInfiniteHealthMod = true; // respetar a Infinite Health
        private static int infHealthMod = -1; // 0/1, comprobado de forma diferida

        public static bool InfiniteHealthModLoaded
        {
            get
            {
                // The assembly scan runs once on first read and is cached, so an assembly loaded
                // later is not detected.
                if (infHealthMod < 0)
                    infHealthMod = AppDomain.CurrentDomain.GetAssemblies()
                        .Any(a => a.GetName().Name.IndexOf("InfiniteHealth", StringComparison.OrdinalIgnoreCase) >= 0) ? 1 : 0;
                return infHealthMod == 1;
            }
        }

        public static bool Active
        {
            get { return Cheats.God || (UseInfiniteHealthMod && InfiniteHealthModLoaded); }
        }

        public static bool AllowDeath;      // paso libre para morir de verdad (vacio/OOB, etc.)
        public static float KillTime = -10f;

        public static bool Protects(Player p)
        {
            // AI players and every player other than the local one are never protected.
            return Active && !AllowDeath && p != null && p == Player.localPlayer && !p.ai;
        }

        private static float nextResync;

        // Avisar al resto de que seguimos vivos (como mucho una vez por segundo).
        public static void ResyncAlive(Player p)
        {
            // Limits the RPC to once per second; an exception thrown by the RPC call is swallowed.
            if (Time.time < nextResync || p.refs == null || p.refs.view == null) return;
            nextResync = Time.time + 1f;
            try { p.refs.view.RPC("RPCA_PlayerRevive", RpcTarget.Others); }
            catch { }
        }

        // El vacío SÍ mata.
        public static void Tick(Player p)
        {
            if (p == null || p.data == null) return;
            if (AllowDeath)
            {
                // Example: if killed at time 50, the pass stays open while the player is dead and
                // closes on the first alive tick after 53.
                if (!p.data.dead && Time.time - KillTime > 3f) AllowDeath = false;
                return;
            }
            if (!Protects(p)) return;

            // Reviving comes before the health refill, so the refill lands on a living player.
            if (p.data.dead) p.CallRevive();
            p.data.health = Player.PlayerData.maxHealth; // la barra de la UI se queda al tope

            if (!PhotonGameLobbyHandler.IsSurface)
            {
                float y = G.Center(p).y;
                // Example: a centre at y = -130 is past the -100 limit and triggers the one
                // allowed death.
                if (y < -100f || y > 100f)
                {
                    // The dead check, together with AllowDeath short-circuiting later ticks, makes
                    // the kill happen only once.
                    if (!p.data.dead)
                    {
                        AllowDeath = true;
                        KillTime = Time.time;
                        G.CallDie(p);
                        ConsoleUI.Print("<color=#f77>Caíste al vacío: el vacío mata incluso con god.</color>");
                    }
                }
            }
        }
    }

    // ---------------- Cheats ----------------
    internal static class Cheats
    {
        public static bool God, InfStamina, InfOxygen;
        public static float SpeedMult = 1f, JumpMult = 1f;

        /// <summary>
        /// -1 until the first controller is seen; both are then taken from that controller.
        /// </summary>
        private static float baseSpeed = -1f, baseJump = -1f;
        private static PlayerController lastController;

        public static void Tick()
        {
            Player p = Player.localPlayer;
            if (p == null || p.data == null) return;

            // registrar el ultimo clic de ataque
            if (p.input != null && (p.input.clickWasPressed || p.input.clickIsPressed))
                MonsterDamage.LastClick = Time.time;

            GodMode.Tick(p);
            if (InfOxygen) p.data.remainingOxygen = p.data.maxOxygen;

            PlayerController c = (p.refs != null) ? p.refs.controller : null;
            if (c == null) return;
            // Base values are captured when a controller is first seen or replaced, and then
            // multiplied on every tick. Multiplying the live value instead would compound: base 10
            // with SpeedMult 1.5 stays at 15 rather than growing to 22.5 and beyond.
            if (c != lastController)
            {
                lastController = c;
                baseSpeed = c.movementForce;
                baseJump = c.jumpImpulse;
            }

            // Keeps stamina full and clears the depleted flag every tick.
            if (InfStamina) { p.data.currentStamina = c.maxStamina; p.data.staminaDepleated = false; }

            c.movementForce = baseSpeed * SpeedMult;
            c.jumpImpulse = baseJump * JumpMult;
        }
    }
}
