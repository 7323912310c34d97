// Stand-in for a weapons plug-in (not the real one): battery guns (sniper rifle, flamethrower, tranquilizer gun) and bats held by players, and its own Harmony patch on surface deaths that later reboots the dead at the hospital.
using System.Collections;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

[BepInPlugin("weapons", "Weapons", "1.0.0")]
public class WeaponsPlugin : BaseUnityPlugin
{
    public static WeaponsPlugin Instance;
    internal bool rebootAsked;

    void Awake()
    {
        Instance = this;
        new Harmony("weapons").CreateClassProcessor(typeof(SurfaceDeathPatch)).Patch();
    }

    // Once a surface death has gone through, the hospital reboot is asked for.
    void Update()
    {
        if (!rebootAsked) return;
        rebootAsked = false;
        StartCoroutine(SurfaceDeathPatch.RebootAtHospitalAfterDelay());
    }
}

[HarmonyPatch(typeof(Player), "RPCA_PlayerDie")]
public static class SurfaceDeathPatch
{
    public static Vector3 Hospital = new Vector3(0f, 0f, -60f);

    // A death on the surface asks for the hospital reboot; the game's death goes on.
    [HarmonyPrefix, HarmonyPriority(Priority.First)]
    public static bool PlayerDiePatch(Player __instance)
    {
        if (PhotonGameLobbyHandler.IsSurface && !__instance.data.dead && WeaponsPlugin.Instance != null) WeaponsPlugin.Instance.rebootAsked = true;
        return true;
    }

    // After a while every dead player wakes up, revived, at the hospital.
    public static IEnumerator RebootAtHospitalAfterDelay()
    {
        yield return new WaitForSeconds(5f);
        foreach (Player p in PlayerHandler.instance.players.ToArray())
            if (p != null && !p.ai && p.data.dead) { p.CallRevive(); p.Teleport(Hospital, Vector3.forward); }
    }
}

// A gun held by a player: each Fire spends battery; ConfigItem takes the battery its item data holds.
public abstract class BatteryGun : MonoBehaviour
{
    public BatteryEntry m_batteryEntry = new BatteryEntry { m_charge = 100f, m_maxCharge = 100f };
    public float shotCost = 20f, range = 100f;

    // One shot: spends its charge and hits the first other body in the holder's view.
    protected void Shot()
    {
        if (m_batteryEntry.m_charge < shotCost) return;
        m_batteryEntry.m_charge -= shotCost;
        m_batteryEntry.SetDirty();
        Player me = GetComponentInParent<Player>();
        Vector3 from = me.HeadPosition(), dir = me.data.lookDirection.normalized;
        RaycastHit hit = Physics.RaycastAll(from, dir, range, ~0, QueryTriggerInteraction.Ignore)
            .Where(h => h.collider.GetComponentInParent<Player>() != me).OrderBy(h => h.distance).FirstOrDefault();
        Player target = hit.collider != null ? hit.collider.GetComponentInParent<Player>() : null;
        if (target != null && !target.data.dead) Shoot(target, hit.collider, dir);
    }

    protected abstract void Shoot(Player target, Collider part, Vector3 dir);
}

public class SniperRifleItemBehaviour : BatteryGun
{
    public void Fire() => Shot();
    public void ConfigItem(BatteryEntry battery) => m_batteryEntry = battery;
    public float playerDamage = 60f, knockback = 8f;

    protected override void Shoot(Player target, Collider part, Vector3 dir)
    {
        Bodypart b = part.GetComponent<Bodypart>();
        if (b != null && target.refs.ragdoll != null)
            ApplyBodypartKnockback(target, System.Array.IndexOf(target.refs.ragdoll.GetComponentsInChildren<Bodypart>(true), b), dir * knockback);
        else ApplyCulledKnockback(target, dir * knockback);
    }

    public void ApplyBodypartKnockback(Player hitPlayer, int primaryBodypartId, Vector3 forceDirection)
    {
        Bodypart b = hitPlayer.refs.ragdoll.GetBodypartFromID(primaryBodypartId);
        if (b != null && b.rig != null) b.rig.velocity += forceDirection;
    }

    // A body seen without its bodyparts is pushed whole.
    public void ApplyCulledKnockback(Player hitPlayer, Vector3 forceDirection)
    {
        if (hitPlayer.refs.ragdoll != null) hitPlayer.refs.ragdoll.AddForce(forceDirection, ForceMode.VelocityChange);
    }
}

public class FlamethrowerItemBehaviour : BatteryGun
{
    public void Fire() => Shot();
    public void ConfigItem(BatteryEntry battery) => m_batteryEntry = battery;
    public float burn = 5f;
    protected override void Shoot(Player target, Collider part, Vector3 dir) => target.CallTakeDamage(burn);
}

public class TranqGunItemBehaviour : BatteryGun
{
    public void Fire() => Shot();
    public void ConfigItem(BatteryEntry battery) => m_batteryEntry = battery;
    public float sleep = 8f;
    protected override void Shoot(Player target, Collider part, Vector3 dir) => target.CallTakeDamageAndTase(0f, sleep);
}

// A bat: a trigger that hits the bodies it swings into, pushing them; each hit spends a use and the last one breaks it.
public class BatBehaviour : MonoBehaviour
{
    public bool isBreakable;
    public int maxUses = 10;
    public IntEntry usesEntry = new IntEntry { i = 10 };
    public float push = 6f;

    void Awake()
    {
        Collider c = gameObject.AddComponent<Collider>();
        c.isTrigger = true;
        c.size = Vector3.one * 0.05f;
    }

    void OnTriggerEnter(Collider other) => ProcessHit(other);

    public void ProcessHit(Collider other)
    {
        Player me = GetComponentInParent<Player>(), hit = other.GetComponentInParent<Player>();
        if (hit == null || hit == me || hit.data.dead) return;
        usesEntry.i--;
        usesEntry.SetDirty();
        OnHitTarget(hit);
        if (usesEntry.i <= 0) BreakBat();
    }

    public void OnHitTarget(Player hitPlayer)
    {
        Vector3 d = hitPlayer.Center() - transform.position;
        d.y = 0f;
        if (hitPlayer.refs.ragdoll != null) hitPlayer.refs.ragdoll.AddForce(d.normalized * push + Vector3.up, ForceMode.VelocityChange);
    }

    public void BreakBat() => Destroy(gameObject);
}
