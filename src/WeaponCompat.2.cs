using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Photon.Pun;

namespace ConsolaCW
{
    // ============================================================
    //  COMPATIBILIDAD CON LOS MODS DE ARMAS
    // ============================================================
    internal static class WeaponCompat
    {
        // Rifle sniper: ApplyBodypartKnockback y ApplyCulledKnockback.
        // A los jugadores reales solo se los empuja; a los monstruos
        // se les aplica el daño del rifle.
        static FieldInfo sniperDamageField;

        // Bates
        static Collider lastBatCollider;
        static FieldInfo batBreakableField;
        static FieldInfo batUsesField, batMaxUsesField;

        public static float BatDamage = 30f;
        public static float SniperKnock = 7f;
        public static float SniperFall = 1.6f;
        public static bool SolidBatUnbreakable = true;
        public static bool InfiniteWeapons = true;

        public static void Patch(Harmony h)
        {
            var sniper = AccessTools.TypeByName("SniperRifleItemBehaviour");
            if (sniper != null)
            {
                sniperDamageField = AccessTools.Field(sniper, "playerDamage");
                TryPatch(h, AccessTools.Method(sniper, "ApplyBodypartKnockback"), "SniperBodypartPostfix");
                TryPatch(h, AccessTools.Method(sniper, "ApplyCulledKnockback"), "SniperCulledPostfix");
            }

            // SurfaceDeathPatch: con monstruos se salta su PlayerDiePatch.
            var surface = AccessTools.TypeByName("SurfaceDeathPatch");
            if (surface != null)
                TryPatch(h, AccessTools.Method(surface, "PlayerDiePatch"),
                         "SkipUeDeathForMonsters", prefix: true);

            var bat = AccessTools.TypeByName("BatBehaviour");
            if (bat != null)
            {
                TryPatch(h, AccessTools.Method(bat, "ProcessHit"),
                         "BatProcessHitPrefix", prefix: true);
                TryPatch(h, AccessTools.Method(bat, "OnHitTarget"), "BatOnHitPostfix");
                batBreakableField = AccessTools.Field(bat, "isBreakable");
                TryPatch(h, AccessTools.Method(bat, "BreakBat"),
                         "BatBreakPrefix", prefix: true);
                batUsesField = AccessTools.Field(bat, "usesEntry");
                batMaxUsesField = AccessTools.Field(bat, "maxUses");
                TryPatch(h, AccessTools.Method(bat, "ProcessHit"),
                         "BatInfiniteUsesPrefix", prefix: true);
            }

            // Arsenal infinito: las armas con batería se recargan al
            // disparar y al configurarse.
            foreach (var tn in new[] { "SniperRifleItemBehaviour",
                    "FlamethrowerItemBehaviour", "TranqGunItemBehaviour" })
            {
                var t = AccessTools.TypeByName(tn);
                if (t == null) continue;
                var batt = AccessTools.Field(t, "m_batteryEntry");
                if (batt == null) continue;
                batteryFields[t] = batt;
                TryPatch(h, AccessTools.Method(t, "Fire"), "RefillAfterFire");
                TryPatch(h, AccessTools.Method(t, "ConfigItem"), "RefillAfterFire");
            }
        }

        static void TryPatch(Harmony h, MethodInfo target, string patchName,
            bool prefix = false)
        {
            if (target == null) return;
            try
            {
                var hm = new HarmonyMethod(typeof(WeaponCompat)
                    .GetMethod(patchName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
                if (prefix) h.Patch(target, prefix: hm, postfix: null);
                else h.Patch(target, postfix: hm);
                Plugin.Log.LogInfo("Compatibilidad armas: " + target.DeclaringType.Name
                    + "." + target.Name);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("No se pudo parchear " + target.Name + ": " + e.Message);
            }
        }

        // ---------------- Rifle sniper ----------------
        static Player Holder(Component item)
        {
            if (item == null) return null;
            return item.GetComponentInParent<Player>();
        }

        static float SniperDamage(object inst)
        {
            try
            {
                if (sniperDamageField != null)
                    return Convert.ToSingle(sniperDamageField.GetValue(inst));
            }
            catch { }
            return 60f;
        }

        static void HitMonster(Player target, float damage, bool head)
        {
            if (target == null || !target.ai || target.data == null || target.data.dead) return;
            if (head && MonsterDamage.HeadshotMult > 0f)
            {
                damage *= MonsterDamage.HeadshotMult;
                HitMarker.Show("HEADSHOT!  x" + MonsterDamage.HeadshotMult);
            }
            MonsterDamage.SkipHeadshotCheck = true;
            try { target.CallTakeDamage(damage); }
            finally { MonsterDamage.SkipHeadshotCheck = false; }
        }

        static bool IsHeadId(Player p, int bodypartId)
        {
            try
            {
                var bp = G.GetBodypartFromID(p.refs.ragdoll, bodypartId);
                return bp != null && MonsterDamage.IsHeadPart(bp.bodypartType);
            }
            catch { return false; }
        }

        static void KnockPlayer(Player hitPlayer, Vector3 dir)
        {
            if (hitPlayer == null || hitPlayer.ai || hitPlayer == Player.localPlayer
                || hitPlayer.data == null || hitPlayer.data.dead) return;
            var d = dir.sqrMagnitude > 0.001f ? dir.normalized : Vector3.zero;
            G.CallTakeDamageAndAddForceAndFall(hitPlayer, 0f,
                d * SniperKnock + Vector3.up * 1.5f, SniperFall);
        }

        // ApplyBodypartKnockback(Player hitPlayer, int primaryBodypartId, Vector3 forceDirection)
        static void SniperBodypartPostfix(MonoBehaviour __instance, Player hitPlayer,
            int primaryBodypartId, Vector3 forceDirection)
        {
            if (Holder(__instance) != Player.localPlayer) return;   // ajeno: no es mío
            if (hitPlayer != null && !hitPlayer.ai)
                KnockPlayer(hitPlayer, forceDirection);
            else
                HitMonster(hitPlayer, SniperDamage(__instance),
                    IsHeadId(hitPlayer, primaryBodypartId));
        }

        // ApplyCulledKnockback(Player hitPlayer, Vector3 forceDirection)
        static void SniperCulledPostfix(MonoBehaviour __instance, Player hitPlayer, Vector3 forceDirection)
        {
            if (Holder(__instance) != Player.localPlayer) return;
            if (hitPlayer != null && !hitPlayer.ai)
                KnockPlayer(hitPlayer, forceDirection);
            else
                HitMonster(hitPlayer, SniperDamage(__instance), MonsterDamage.IsHeadshot(hitPlayer));
        }

        // ---------------- Muerte por superficie ----------------
        // Con un monstruo se lo marca muerto, se lo saca de los vivos
        // y se salta el parche original.
        static bool SkipUeDeathForMonsters(Player __instance, ref bool __result)
        {
            if (__instance == null || !__instance.ai) return true;
            __instance.data.dead = true;
            if (PlayerHandler.instance != null)
                PlayerHandler.instance.playersAlive.Remove(__instance);
            __result = false;
            return false;
        }

        // ---------------- Bate de béisbol ----------------
        // Se guarda el collider tocado para saber si el golpe fue en la cabeza.
        static void BatProcessHitPrefix(Collider other)
        {
            lastBatCollider = other;
        }

        // ---------------- Armas con batería ----------------
        static readonly Dictionary<Type, FieldInfo> batteryFields =
            new Dictionary<Type, FieldInfo>();

        // Arsenal infinito: después de Fire / ConfigItem la batería
        // vuelve a la carga máxima.
        static void RefillAfterFire(MonoBehaviour __instance)
        {
            if (!InfiniteWeapons || __instance == null) return;
            if (!batteryFields.TryGetValue(__instance.GetType(), out var fld)) return;
            var be = fld.GetValue(__instance) as BatteryEntry;
            if (be == null || be.m_maxCharge <= 0f) return;
            if (be.m_charge >= be.m_maxCharge) return;
            be.m_charge = be.m_maxCharge;
            be.SetDirty();
        }

        // Usos del bate: con arsenal infinito, usesEntry pasa de maxUses.
        static void BatInfiniteUsesPrefix(MonoBehaviour __instance)
        {
            if (!InfiniteWeapons || batUsesField == null) return;
            var ie = batUsesField.GetValue(__instance) as IntEntry;
            if (ie == null) return;
            int max = 10;
            try { if (batMaxUsesField != null) max = (int)batMaxUsesField.GetValue(__instance); }
            catch { }
            if (ie.i <= max) { ie.i = max + 1; ie.SetDirty(); }
        }

        // Bate irrompible: con arsenal infinito nunca se rompe; si no,
        // solo se rompen los que tienen isBreakable.
        static bool BatBreakPrefix(MonoBehaviour __instance)
        {
            if (InfiniteWeapons) return false;
            if (!SolidBatUnbreakable || batBreakableField == null) return true;
            bool breakable = false;
            try { breakable = (bool)batBreakableField.GetValue(__instance); }
            catch { return true; }
            // los bates con isBreakable se rompen, los demás nunca
            return breakable;
        }

        static void BatOnHitPostfix(MonoBehaviour __instance, Player hitPlayer)
        {
            if (Holder(__instance) != Player.localPlayer) return;   // ajeno: no es mío
            bool head = false;
            if (lastBatCollider != null)
            {
                var bp = lastBatCollider.GetComponentInParent<Bodypart>();
                head = bp != null && MonsterDamage.IsHeadPart(bp.bodypartType);
            }
            HitMonster(hitPlayer, BatDamage, head);
        }
    }
}
