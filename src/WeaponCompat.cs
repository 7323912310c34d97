/*
 * Links the game's weapons to monsters through Harmony patches installed by Patch, which looks up
 * every target type, method and field by name and skips the ones that are absent. The sniper and
 * bat postfixes act only on the holder's own client: human players hit by the sniper are pushed,
 * and AI players take damage through HitMonster, which applies the headshot multiplier and sets
 * MonsterDamage.SkipHeadshotCheck around the damage call. Prefixes on the death patch keep AI
 * deaths off the player death path and hold back the hospital reboot while the local player is
 * alive. Further patches refill batteries, keep bat use counts above their maximum and stop bats
 * breaking, under the static switches.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using HarmonyLib;

namespace ConsolaCW
{
    /// <summary>
    /// Les da a los monstruos el trato de los jugadores frente a las armas: el rifle de
    /// francotirador y el bate les hacen daño (con bonus a la cabeza), a los jugadores el
    /// rifle solo los empuja, el hospital no se abre si murió otro y las armas con batería
    /// o usos pueden quedar infinitas.
    /// </summary>
    internal static class WeaponCompat
    {
        // Daño del bate a los monstruos y empujón del rifle a los jugadores.
        public static float BatDamage = 30f;
        /// <summary>
        /// Force along the shot direction given to human players hit by the sniper.
        /// </summary>
        public static float SniperKnock = 7f;
        /// <summary>
        /// Passed as the fall argument of CallTakeDamageAndAddForceAndFall.
        /// </summary>
        public static float SniperFall = 1.6f;
        /// <summary>
        /// Read only by BatBreakPrefix, and only when InfiniteWeapons is false.
        /// </summary>
        public static bool SolidBatUnbreakable = true;
        /// <summary>
        /// Governs battery refills and bat use counts, and when true, bats never break, whatever
        /// SolidBatUnbreakable says.
        /// </summary>
        public static bool InfiniteWeapons = true;

        /// <summary>
        /// Read on each sniper hit by SniperDamage, which falls back to 60.
        /// </summary>
        private static FieldInfo sniperDamageField;

        // el bate calcula el daño dentro de ProcessHit: se guarda el collider para leer
        // a qué parte pegó en el postfix
        private static Collider lastBatCollider;
        private static FieldInfo batBreakableField;
        private static FieldInfo batUsesField;
        private static FieldInfo batMaxUsesField;

        // cualquier cosa con batería (rifle de francotirador, lanzallamas, escopeta de
        // dardos): se vuelve a llenar después de disparar
        private static readonly Dictionary<Type, FieldInfo> batteryFields = new Dictionary<Type, FieldInfo>();

        /// <summary>
        /// Any missing type, method or field just leaves its feature off; TryPatch ignores null
        /// targets.
        /// </summary>
        public static void Patch(Harmony h)
        {
            Type sniper = AccessTools.TypeByName("SniperRifleItemBehaviour");
            if (sniper != null)
            {
                sniperDamageField = AccessTools.Field(sniper, "playerDamage");
                TryPatch(h, AccessTools.Method(sniper, "ApplyBodypartKnockback"), "SniperBodypartPostfix");
                TryPatch(h, AccessTools.Method(sniper, "ApplyCulledKnockback"), "SniperCulledPostfix");
            }
            Type death = AccessTools.TypeByName("SurfaceDeathPatch");
            if (death != null)
            {
                TryPatch(h, AccessTools.Method(death, "PlayerDiePatch"), "SkipUeDeathForMonsters", true);
                TryPatch(h, AccessTools.Method(death, "RebootAtHospitalAfterDelay"), "HospitalOnlyIfLocalDead", true);
            }
            Type bat = AccessTools.TypeByName("BatBehaviour");
            if (bat != null)
            {
                // ProcessHit gets two prefixes: this one records the hit collider, and the one
                // added below tops up the use count before the hit runs.
                TryPatch(h, AccessTools.Method(bat, "ProcessHit"), "BatProcessHitPrefix", true);
                TryPatch(h, AccessTools.Method(bat, "OnHitTarget"), "BatOnHitPostfix");
                batBreakableField = AccessTools.Field(bat, "isBreakable");
                TryPatch(h, AccessTools.Method(bat, "BreakBat"), "BatBreakPrefix", true);
                batUsesField = AccessTools.Field(bat, "usesEntry");
                batMaxUsesField = AccessTools.Field(bat, "maxUses");
                TryPatch(h, AccessTools.Method(bat, "ProcessHit"), "BatInfiniteUsesPrefix", true);
            }
            // Each type with an m_batteryEntry field is registered, so RefillAfterFire can find
            // its battery from the instance's runtime type.
            foreach (string name in new[] { "SniperRifleItemBehaviour", "FlamethrowerItemBehaviour", "TranqGunItemBehaviour" })
            {
                Type t = AccessTools.TypeByName(name);
                if (t == null) continue;
                FieldInfo f = AccessTools.Field(t, "m_batteryEntry");
                if (f == null) continue;
                batteryFields[t] = f;
                // Refilled after firing and after ConfigItem, so the weapon is full both after
                // each shot and after it is configured.
                TryPatch(h, AccessTools.Method(t, "Fire"), "RefillAfterFire");
                TryPatch(h, AccessTools.Method(t, "ConfigItem"), "RefillAfterFire");
            }
        }

        /// <summary>
        /// A failed patch only logs a warning, so the other patches still install.
        /// </summary>
        private static void TryPatch(Harmony h, MethodInfo target, string patchName, bool prefix = false)
        {
            if (target == null) return;
            try
            {
                HarmonyMethod pm = new HarmonyMethod(typeof(WeaponCompat).GetMethod(patchName,
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
                if (prefix) h.Patch(target, prefix: pm);
                else h.Patch(target, postfix: pm);
                Plugin.Log.LogInfo("Compatibilidad armas: " + target.DeclaringType.Name + "." + target.Name);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("No se pudo parchear " + target.Name + ": " + e.Message);
            }
        }

        private static Player Holder(Component item)
        {
            return item == null ? null : item.GetComponentInParent<Player>();
        }

        /// <summary>
        /// Any failure to read the field, or a missing field, gives 60.
        /// </summary>
        private static float SniperDamage(object inst)
        {
            try
            {
                if (sniperDamageField != null) return Convert.ToSingle(sniperDamageField.GetValue(inst));
            }
            catch { }
            return 60f;
        }

        /// <summary>
        /// Null, human or dead targets are ignored. With HeadshotMult 2, a bat hit on the head
        /// deals 30 × 2 = 60; the finally block clears the flag even if the damage call throws.
        /// </summary>
        private static void HitMonster(Player target, float damage, bool head)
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

        /// <summary>
        /// Any exception, such as a missing ragdoll reference, counts as not a head.
        /// </summary>
        private static bool IsHeadId(Player p, int bodypartId)
        {
            try
            {
                Bodypart part = p.refs.ragdoll.GetBodypartFromID(bodypartId);
                return part != null && MonsterDamage.IsHeadPart(part.bodypartType);
            }
            catch { return false; }
        }

        /// <summary>
        /// Only other living human players are pushed, with zero damage. A near-zero direction
        /// leaves only the upward 1.5, otherwise the force is dir × 7 + up × 1.5.
        /// </summary>
        private static void KnockPlayer(Player hitPlayer, Vector3 dir)
        {
            if (hitPlayer == null || hitPlayer.ai || hitPlayer == Player.localPlayer || hitPlayer.data == null || hitPlayer.data.dead) return;
            Vector3 d = dir.sqrMagnitude > 0.001f ? dir.normalized : Vector3.zero;
            hitPlayer.CallTakeDamageAndAddForceAndFall(0f, d * SniperKnock + Vector3.up * 1.5f, SniperFall);
        }

        /// <summary>
        /// Runs after the game's own knockback. AI targets and null both go to HitMonster, which
        /// ignores null.
        /// </summary>
        private static void SniperBodypartPostfix(MonoBehaviour __instance, Player hitPlayer, int primaryBodypartId, Vector3 forceDirection)
        {
            if (Holder(__instance) != Player.localPlayer) return;
            if (hitPlayer != null && !hitPlayer.ai)
            {
                KnockPlayer(hitPlayer, forceDirection);
                return;
            }
            HitMonster(hitPlayer, SniperDamage(__instance), IsHeadId(hitPlayer, primaryBodypartId));
        }

        private static void SniperCulledPostfix(MonoBehaviour __instance, Player hitPlayer, Vector3 forceDirection)
        {
            if (Holder(__instance) != Player.localPlayer) return;
            if (hitPlayer != null && !hitPlayer.ai)
            {
                KnockPlayer(hitPlayer, forceDirection);
                return;
            }
            // There is no bodypart ID on this path, so the head check falls to
            // MonsterDamage.IsHeadshot with null.
            HitMonster(hitPlayer, SniperDamage(__instance), MonsterDamage.IsHeadshot(hitPlayer, null));
        }

        /// <summary>
        /// Humans return true and the original runs. An AI player is marked dead, removed from
        /// playersAlive, and given a false result while the original is skipped.
        /// </summary>
        private static bool SkipUeDeathForMonsters(Player __0, ref bool __result)
        {
            // PlayerDiePatch es estático: el jugador llega como su primer argumento (__0).
            if (__0 == null || !__0.ai) return true;
            // marcado local: queda muerto sin abrir la escena ni el hospital
            __0.data.dead = true;
            if (PlayerHandler.instance != null)
                PlayerHandler.instance.playersAlive.Remove(__0);
            __result = false;
            return false;
        }

        /// <summary>
        /// While the local player is known and alive, the reboot coroutine is replaced with an
        /// empty enumerator. If the local player or its data is null, the original runs.
        /// </summary>
        private static bool HospitalOnlyIfLocalDead(ref System.Collections.IEnumerator __result)
        {
            Player local = Player.localPlayer;
            if (local != null && local.data != null && !local.data.dead)
            {
                Plugin.Log.LogInfo("Hospital bloqueado: murió otro (monstruo/jugador), no tú");
                __result = new object[0].GetEnumerator(); // IEnumerator vacío: no hace nada
                return false;
            }
            return true;
        }

        private static void BatProcessHitPrefix(Collider other)
        {
            lastBatCollider = other;
        }

        /// <summary>
        /// Only registered types refill, and nothing happens when the max charge is not positive or
        /// the battery is already full, so SetDirty is not called needlessly.
        /// </summary>
        private static void RefillAfterFire(MonoBehaviour __instance)
        {
            if (!InfiniteWeapons || __instance == null) return;
            FieldInfo f;
            if (!batteryFields.TryGetValue(__instance.GetType(), out f)) return;
            BatteryEntry b = f.GetValue(__instance) as BatteryEntry;
            if (b == null || b.m_maxCharge <= 0f || b.m_charge >= b.m_maxCharge) return;
            b.m_charge = b.m_maxCharge;
            b.SetDirty();
        }

        /// <summary>
        /// Whenever uses is at or below the maximum it becomes max + 1, for example 10 becomes 11.
        /// The maximum defaults to 10 if the field is missing or the cast fails.
        /// </summary>
        private static void BatInfiniteUsesPrefix(MonoBehaviour __instance)
        {
            if (!InfiniteWeapons || batUsesField == null) return;
            IntEntry uses = batUsesField.GetValue(__instance) as IntEntry;
            if (uses == null) return;
            int max = 10;
            try { if (batMaxUsesField != null) max = (int)batMaxUsesField.GetValue(__instance); } catch { }
            if (uses.i <= max)
            {
                uses.i = max + 1;
                uses.SetDirty();
            }
        }

        /// <summary>
        /// Returning false skips BreakBat. InfiniteWeapons always skips it. Otherwise, with
        /// SolidBatUnbreakable on, only bats whose isBreakable is true break, and a failed read
        /// lets the bat break.
        /// </summary>
        private static bool BatBreakPrefix(MonoBehaviour __instance)
        {
            if (InfiniteWeapons) return false;
            if (!SolidBatUnbreakable || batBreakableField == null) return true;
            bool breakable = false;
            try { breakable = (bool)batBreakableField.GetValue(__instance); }
            catch { return true; }
            return breakable;
        }

        /// <summary>
        /// The head check uses the collider stored by the most recent ProcessHit prefix, looking
        /// for a Bodypart above it.
        /// </summary>
        private static void BatOnHitPostfix(MonoBehaviour __instance, Player hitPlayer)
        {
            if (Holder(__instance) != Player.localPlayer) return;
            bool head = false;
            if (lastBatCollider != null)
            {
                Bodypart part = lastBatCollider.GetComponentInParent<Bodypart>();
                head = part != null && MonsterDamage.IsHeadPart(part.bodypartType);
            }
            HitMonster(hitPlayer, BatDamage, head);
        }
    }
}
