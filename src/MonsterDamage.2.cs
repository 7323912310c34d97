using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;

namespace ConsolaCW;

/// <summary>
/// Hace que los monstruos mueran de verdad: un HP propio por monstruo; cuando llega a 0
/// el dueño lo mata con el RPC de muerte que ya usa el juego.
///
/// Mortal Enemies se detecta por nombre en runtime: no hay que tocar el proyecto
/// cuando aparezcan versiones nuevas.
/// </summary>
internal static class MonsterDamage
{
    public static bool Enabled = true;
    public static float HeadshotMult = 3f;     // daño ×3 si impacta en la cabeza
    public static float FallbackHealth = 100f; // VIDA de los zombis sin Mortal Enemies

    // Si está activo, OnHit no aplica el multiplicador de cabeza.
    public static bool SkipHeadshotCheck;

    private static Type mortalityType;
    private static MethodInfo mortalityDamage;
    private static bool searched;

    /// <summary>
    /// The lookup runs only once, so Mortal Enemies loaded after the first query is not seen.
    /// </summary>
    public static bool HasMortalEnemies { get { Find(); return mortalityType != null; } }
    public static Type MortalityType { get { Find(); return mortalityType; } }

    /// <summary>
    /// A missing entry means full health, taken from Infighting.HpFor.
    /// </summary>
    private static readonly Dictionary<int, float> hp = new Dictionary<int, float>();

    // Clave ESTABLE por viewID, nunca InstanceID: si cambia, el HP vuelve al máximo.
    private static int HpKey(Player p)
    {
        var view = p.refs != null ? p.refs.view : null;
        // Without a view, InstanceID is used, which holds only for that local object.
        return view != null ? view.ViewID : p.GetInstanceID();
    }

    public static void SetFallbackHp(Player p, float value) { hp[HpKey(p)] = value; }
    public static float GetFallbackHp(Player p) { return hp.TryGetValue(HpKey(p), out var v) ? v : Infighting.HpFor(p); }

    private static void Find()
    {
        if (searched) return;
        searched = true;
        foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
        {
            var t = asm.GetType("MortalEnemies.Mortality", false);
            if (t == null) continue;
            mortalityType = t;
            // Null if there is no Damage(float) overload.
            mortalityDamage = t.GetMethod("Damage", new Type[] { typeof(float) });
            return;
        }
    }

    /// <summary>Aplica daño si el objetivo es un monstruo. Devuelve true si era uno y lo llevó.</summary>
    public static bool Apply(Player p, float damage)
    {
        // Returns false for non-monsters, the dead, non-positive damage, or when disabled. HP goes
        // down on every client, but only the owner kills.
        if (!Enabled || p == null || !p.ai || p.data == null || p.data.dead || damage <= 0f) return false;
        HealthBars.Hit(p);
        var view = p.refs != null ? p.refs.view : null;

        var key = HpKey(p);
        if (!hp.TryGetValue(key, out var cur)) cur = Infighting.HpFor(p);
        cur -= damage;
        hp[key] = cur;
        if (cur <= 0f && (view == null || view.IsMine))
        {
            // El RPC solo lo manda el dueño; si no, cada cliente lo volvería a mandar.
            if (view != null && PhotonNetwork.InRoom) view.RPC(nameof(Player.RPCA_PlayerDie), RpcTarget.All);
            else p.RPCA_PlayerDie();
        }
        return true;
    }

    // Cabeza = BodypartType 3 y 4, y la cadena de Head_Head... los daños se atribuyen por
    // bodypartType a partir del colisionador que se golpea.
    public static bool IsHeadPart(BodypartType t)
    {
        return t == BodypartType.Head_Head || t == BodypartType.Head
            || t == BodypartType.Head_Head_001 || t == BodypartType.Head_Head_002
            || t == BodypartType.Head_Head_2001 || t == BodypartType.Head_Head_3001
            || t == BodypartType.Head_Head_4001;
    }

    /// <summary>
    /// Prefers the Head_Head rigidbody, then refs.headPos, then null.
    /// </summary>
    private static Vector3? HeadPos(Player p)
    {
        if (p.refs != null && p.refs.ragdoll != null)
        {
            var head = G.GetBodypart(p.refs.ragdoll, BodypartType.Head_Head);
            var rb = head != null ? G.Rig(head) : null;
            if (rb != null) return rb.position;
        }
        if (p.refs != null && p.refs.headPos != null) return p.refs.headPos.position;
        return null;
    }

    /// <summary>¿El disparo dio en la CABEZA de un monstruo?</summary>
    public static bool IsHeadshot(Player target, Vector3? impactPoint)
    {
        // A multiplier of zero or less turns headshot detection off entirely.
        if (HeadshotMult <= 0f || target == null || !target.ai) return false;
        var head = HeadPos(target);

        // 1) Con el punto de impacto: decisivo y gratis.
        if (impactPoint.HasValue && head.HasValue && Vector3.Distance(impactPoint.Value, head.Value) < 0.6f)
            return true;

        // 2) Si no lo hay: repito el rayo desde la cámara, solo justo después de un clic
        //    y hasta 500 m, ordenando los impactos del más cercano al más lejano.
        if (Time.time - LastClick > 0.35f || MainCamera.instance == null) return false;
        var cam = MainCamera.instance.transform;
        var hits = Physics.RaycastAll(cam.position, cam.forward, 500f, ~0, QueryTriggerInteraction.Ignore);
        Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));
        // The first hit that isn't the local player decides. If it belongs to anything other than
        // the target, the shot doesn't count.
        foreach (var h in hits)
        {
            var wp = h.collider.GetComponentInParent<Player>();
            if (wp == Player.localPlayer) continue;          // no contarte a ti
            if (wp != target) return false;                  // lo primero que toca no es él: no fue
            var bp = h.collider.GetComponentInParent<Bodypart>();
            if (bp != null && IsHeadPart(bp.bodypartType)) return true;
            // A non-head hit still counts if it lands within 0.45 m of the head.
            return head.HasValue && Vector3.Distance(h.point, head.Value) < 0.45f;
        }
        return false;
    }

    // Momento del último clic de disparo.
    public static float LastClick = -10f;

    /// <summary>Ajusta el daño del golpe según la parte impactada.</summary>
    public static void OnHit(Player target, ref float damage, Vector3? impactPoint)
    {
        if (!Enabled || SkipHeadshotCheck || target == null || !target.ai || target.data == null || target.data.dead) return;
        if (IsHeadshot(target, impactPoint))
        {
            // Example: 20 damage × 3 = 60.
            damage *= HeadshotMult;
            HitMarker.Show("HEADSHOT!  x" + HeadshotMult);
        }
    }
}
