/*
 * Tracks health per AI body and kills the body when Apply drives its health to zero or below.
 * Apply also notifies HealthBars and any vacuum puller whose own Player was hit. OnHit, run before
 * the damage is applied, multiplies it by HeadshotMult when IsHeadshot accepts the hit. IsHeadshot
 * decides either by distance from the impact to the head or, just after a local shot stamped in
 * LastClick, by a camera ray. An optional MortalEnemies type is looked up once by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Photon.Pun;
using Zorro.Core;

namespace ConsolaCW
{
    /// <summary>
    /// Daño a los monstruos: lleva la vida de cada monstruo, lo mata al llegar a cero y
    /// multiplica el daño de los tiros a la cabeza.
    /// </summary>
    internal static class MonsterDamage
    {
        public static bool Enabled = true;

        // Multiplicador del daño en la cabeza.
        public static float HeadshotMult = 3f;

        // Momento del último disparo del jugador local.
        public static float LastClick = -10f;

        // MortalEnemies (si está instalado) se busca por reflexión.
        private static Type mortalityType;
        /// <summary>
        /// Set by Find on first use of either property. It stays null if no loaded assembly has
        /// MortalEnemies.Mortality with a Damage(float) overload.
        /// </summary>
        private static MethodInfo mortalityDamage;
        /// <summary>
        /// Set before the scan, so a miss is remembered and assemblies loaded later are never
        /// searched.
        /// </summary>
        private static bool searched;
        public static bool HasMortalEnemies { get { Find(); return mortalityType != null; } }
        public static Type MortalityType { get { Find(); return mortalityType; } }

        // Vida de cada monstruo; si no hay registro, la inicial sale de Infighting.HpFor
        private static readonly Dictionary<int, float> hp = new Dictionary<int, float>();
        public static float FallbackHealth = 100f;

        /// <summary>
        /// Uses the PhotonView ID when there is one, so all clients share the key; otherwise it
        /// uses the instance ID, which differs between clients.
        /// </summary>
        private static int HpKey(Player p)
        {
            PhotonView v = p.refs != null ? p.refs.view : null;
            return v != null ? v.ViewID : p.GetInstanceID();
        }

        public static void SetFallbackHp(Player p, float value) { hp[HpKey(p)] = value; }

        // La vida actual del monstruo.
        public static float GetFallbackHp(Player p)
        {
            // Falls back to Infighting.HpFor without storing the result, so reading never creates
            // an entry.
            if (!hp.TryGetValue(HpKey(p), out float v)) v = Infighting.HpFor(p);
            return v;
        }


        private static void Find()
        {
            if (searched) return;
            searched = true;
            // The first assembly that defines the type wins.
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType("MortalEnemies.Mortality", false);
                if (t == null) continue;
                mortalityType = t;
                mortalityDamage = t.GetMethod("Damage", new Type[] { typeof(float) });
                return;
            }
        }

        /// <summary>
        /// Le baja la vida al monstruo; al llegar a cero lo mata (por RPC si hay sala).
        /// </summary>
        public static bool Apply(Player p, float damage)
        {
            // Only living AI bodies take damage. Humans, dead bodies and amounts of zero or less
            // return false with no side effects.
            if (!Enabled || p == null || !p.ai || p.data == null || p.data.dead || damage <= 0f) return false;

            // Feedback del golpe y pausa a la aspiradora
            HealthBars.Hit(p);
            VacuumPuller.OnHit(p);

            PhotonView v = p.refs != null ? p.refs.view : null;
            int key = HpKey(p);
            // The first hit seeds from Infighting.HpFor. For example, starting at 100, three hits
            // of 30 store 70, 40 and 10, and a fourth stores -20 and kills.
            if (!hp.TryGetValue(key, out float cur)) cur = Infighting.HpFor(p);
            cur -= damage;
            hp[key] = cur;
            // Only the owner, or an object without a view, triggers death; other clients just
            // lower their local value. In a room the death goes to all clients by RPC; otherwise
            // it runs locally.
            if (cur <= 0f && (v == null || v.IsMine))
            {
                if (v != null && PhotonNetwork.InRoom)
                    v.RPC("RPCA_PlayerDie", RpcTarget.All);
                else
                    p.RPCA_PlayerDie();
            }
            return true;
        }

        // ---------------- Headshot ----------------

        /// <summary>Partes del cuerpo que cuentan como cabeza.</summary>
        public static bool IsHeadPart(BodypartType t)
        {
            return t == BodypartType.Head;
        }

        private static Vector3? HeadPos(Player p)
        {
            if (p.refs != null && p.refs.ragdoll != null)
            {
                Bodypart head = G.GetBodypart(p.refs.ragdoll, BodypartType.Head);
                Rigidbody hb = head != null ? G.Rig(head) : null;
                if (hb != null) return hb.position;
            }
            if (p.refs != null && p.refs.headPos != null) return p.refs.headPos.position;
            return null;
        }

        /// <summary>
        /// ¿El impacto fue en la cabeza del monstruo?
        /// </summary>
        public static bool IsHeadshot(Player target, Vector3? impactPoint)
        {
            // A multiplier of zero or less turns headshots off.
            if (HeadshotMult <= 0f || target == null || !target.ai) return false;

            Vector3? head = HeadPos(target);
            // Any impact within 0.6 m of the head counts, whatever collider it struck.
            if (impactPoint.HasValue && head.HasValue)
            {
                // Cerca de la cabeza cuenta, sea de donde sea.
                if (Vector3.Distance(impactPoint.Value, head.Value) < 0.6f) return true;
            }

            // Si no, decide por dónde apunta la cámara, solo justo después de un disparo
            // del jugador local.
            if (Time.time - LastClick <= 0.35f && MainCamera.instance != null)
            {
                // Casts from the camera through all layers for up to 500 m, ignoring triggers. The
                // hits are sorted by distance because RaycastAll returns them unordered.
                Transform cam = MainCamera.instance.transform;
                RaycastHit[] hs = Physics.RaycastAll(cam.position, cam.forward, 500f, ~0,
                                                     QueryTriggerInteraction.Ignore);
                Array.Sort(hs, (x, y) => x.distance.CompareTo(y.distance));
                foreach (RaycastHit h in hs)
                {
                    // Nearest hit first: the local player's own body is skipped, and the first
                    // other collider decides. Another Player, or a collider without one, means no
                    // headshot.
                    Player hitPlayer = h.collider.GetComponentInParent<Player>();
                    if (hitPlayer == Player.localPlayer) continue;       // mi propio cuerpo no cuenta
                    if (hitPlayer != target) return false;               // pegó antes en otra cosa
                    Bodypart bp = h.collider.GetComponentInParent<Bodypart>();
                    // A body part accepted by IsHeadPart counts; otherwise the hit point must lie
                    // within 0.45 m of the head.
                    if (bp != null && IsHeadPart(bp.bodypartType)) return true;
                    return head.HasValue && Vector3.Distance(h.point, head.Value) < 0.45f;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Multiplica el daño si el impacto fue en la cabeza.
        /// </summary>
        public static void OnHit(Player target, ref float damage, Vector3? impactPoint)
        {
            // SkipHeadshotCheck lets a caller keep the raw damage.
            if (!Enabled || SkipHeadshotCheck || target == null) return;
            if (!target.ai || target.data == null || target.data.dead) return;
            if (IsHeadshot(target, impactPoint))
            {
                // With the default multiplier of 3, a 12 damage hit becomes 36.
                damage = damage * HeadshotMult;
                HitMarker.Show("HEADSHOT!  x" + HeadshotMult);
            }
        }

        /// <summary>
        /// Si está activa, OnHit no revisa si fue en la cabeza.
        /// </summary>
        public static bool SkipHeadshotCheck;
    }
}
