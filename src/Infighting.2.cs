using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Photon.Pun;

namespace ConsolaCW
{
    internal static class Infighting
    {
        // ---------- luchas entre monstruos ----------
        public static bool Enabled = true;
        public static float Range = 45f;                 // metros de detección
        public static int MinHp = 100;
        public static int MaxHp = 180;
        private static float nextTick;

        // ---------- HP de monstruos ----------
        private static readonly HashSet<int> hpInitialized = new HashSet<int>();

        public static readonly HashSet<Bot> Incompatible = new HashSet<Bot>();
        // Bots con Bot_Drag: la luña interfiere con su arrastre

        // ==================================================
        //  PELEAS ENTRE MONSTRUOS
        // ==================================================
        public static bool FightingMonster(Bot b)
        {
            if (!Enabled || b == null || b.targetPlayer == null || !b.targetPlayer.ai)
                return false;
            if (b.targetPlayer.data == null || b.targetPlayer.data.dead) return false;
            var pv = b.GetComponentInParent<PhotonView>();
            return pv == null || pv.IsMine;
        }

        public static float HpFor(Player p)
        {
            // vida fija por monstruo: mismo indicador, mismas estadísticas de combate
            int id = p.refs != null && p.refs.view != null ? p.refs.view.ViewID : p.GetInstanceID();
            int span = Math.Max(1, MaxHp - MinHp + 1);
            uint h = (uint)id * 2654435761u;
            int offset = (int)(h % (uint)span);
            return MinHp + offset;
        }

        static List<Player> Monsters()
        {
            return UnityEngine.Object.FindObjectsOfType<Player>()
                .Where(p => p != null && p.ai && p.data != null && !p.data.dead).ToList();
        }

        public static void Tick()
        {
            if (Time.time < nextTick) return;
            nextTick = Time.time + 0.5f;

            var monsters = Monsters();
            foreach (var m in monsters) InitHp(m);

            // ---- luchas entre monstruos ----
            if (!Enabled) return;
            foreach (var me in monsters)
            {
                if (me.refs == null || me.refs.view == null || !me.refs.view.IsMine) continue;
                var meRoot = me.transform.root;
                if (meRoot.GetComponent<PassiveWander>() != null) continue;
                if (meRoot.GetComponent<FanBlower>() != null) continue;
                var b = meRoot.GetComponentInChildren<Bot>();
                if (b == null || !b.enabled) continue;
                if (Incompatible.Contains(b)) continue;   // ya se decidió: no se mete
                if (meRoot.GetComponentInChildren<Bot_Drag>(true) != null)
                {                                         // marcar ANTES de forzar un target:
                    Incompatible.Add(b);                  // las otras mods dejan de tocarlo
                    continue;
                }
                Player best = null; float bestD = Range;
                foreach (var other in monsters)
                {
                    if (other == me || other.transform.root == meRoot) continue;
                    float d = Vector3.Distance(G.Center(other), G.Center(me));
                    if (d < bestD) { bestD = d; best = other; }
                }
                if (best != null && b.targetPlayer != best)
                {
                    b.SetTargetPlayer(best);
                    b.aggro = true;
                }
            }
        }

        // ==================================================
        //  VIDA FIJA POR MONSTRUO
        //  Cada monstruo recibe una vida fija entre MinHp y MaxHp,
        //  solo la primera vez que se lo ve.
        // ==================================================
        static void InitHp(Player m)
        {
            int id = m.GetInstanceID();
            if (hpInitialized.Contains(id)) return;
            hpInitialized.Add(id);

            float wanted = HpFor(m);
            MonsterDamage.SetFallbackHp(m, wanted);

            Type mortType = MonsterDamage.MortalityType;
            if (mortType == null) return;
            var mort = m.transform.root.GetComponentInChildren(mortType);
            if (mort == null) return;

            if (mortMax == null)
            {
                mortMax = mortType.GetProperty("MaxHealth");
                mortHealth = mortType.GetProperty("Health");
            }
            try
            {
                if (mortMax != null && mortMax.CanWrite) mortMax.SetValue(mort, wanted, null);
                if (mortHealth != null && mortHealth.CanWrite) mortHealth.SetValue(mort, wanted, null);
            }
            catch (Exception e) { Plugin.Log.LogWarning("No se pudo poner vida a " + m.name + ": " + e.Message); }
        }

        public static float CurrentHp(Player m)
        {
            // misma fuente de vida que usa la barra
            return MonsterDamage.GetFallbackHp(m);
        }

        private static PropertyInfo mortMax, mortHealth;
        public static void ResetHp() { hpInitialized.Clear(); }
    }
}
