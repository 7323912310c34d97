using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

namespace ConsolaCW;

/// <summary>
/// Fan (Discarded): el bot se acerca al jugador más cercano y sopla en CONO frente a él.
///  - a tu alcance: empuje fuerte estando cerca, más flojo al lejos.
///  - contra otro bot: lo aleja y lo tumba.
/// Gira por más fuerza. Si el bot no carga, el fan se queda quieto pero sin romper el juego.
/// </summary>
public class FanBlower : MonoBehaviour
{
    /// <summary>
    /// These settings are static, so changing one affects every fan at once.
    /// </summary>
    public static float BlowRange = 14f;    // alcance del chorro
    public static float CloseRange = 4.5f;  // "de cerca" -> golpe brusco
    public static float PushForce = 30f;    // empuje (suavizado)
    public static float BlastForce = 14f;   // golpe de cerca (pierdes el equilibrio, sin explotar)
    public static float ConeAngle = 35f;    // medio-ángulo del cono frente al fan

    private Bot bot;
    private Player self;
    private PhotonView view;
    private Spinner spinner;
    private Player target;
    private float nextTarget;
    private float nextScan;
    private readonly Dictionary<Player, float> blastCooldown = new Dictionary<Player, float>();
    private readonly List<Player> nearby = new List<Player>();

    /// <summary>
    /// Only the owner (or an object without a view) disables the Bot_* behaviours; navmesh movement
    /// and ragdoll stay on.
    /// </summary>
    private void Start()
    {
        bot = GetComponentInChildren<Bot>(true);
        self = GetComponentInChildren<Player>(true);
        view = GetComponentInChildren<PhotonView>(true);
        spinner = GetComponentInChildren<Spinner>(true);

        // Desactivo la IA propia del bot (salvo navegación y ragdoll) para moverlo a mano;
        // nos quedamos con la rotación + el cono de soplo.
        if (view == null || view.IsMine)
        {
            foreach (var mb in GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb == null || mb == this) continue;
                var name = mb.GetType().Name;
                if (name.StartsWith("Bot_") && name != "Bot_Nav_Navmesh" && name != "Bot_RagdollCharacter")
                    mb.enabled = false;
            }
        }
    }

    private bool Dead => self != null && self.data != null && self.data.dead;

    private Vector3 Center => bot != null ? G.Center(bot) : transform.position;

    /// <summary>
    /// Only living human players within 70 m count. On a tie, the first one in the list is kept.
    /// </summary>
    private Player NearestPlayer()
    {
        if (PlayerHandler.instance == null) return null;
        Player best = null;
        var bestDist = 70f;
        foreach (var p in PlayerHandler.instance.playersAlive)
        {
            if (p == null || p.ai || p.data == null || p.data.dead) continue;
            var d = Vector3.Distance(G.Center(p), Center);
            if (d < bestDist) { bestDist = d; best = p; }
        }
        return best;
    }

    private void Update()
    {
        if (bot == null || Dead)
        {
            if (spinner != null) spinner.speed = 0f;
            return;
        }

        // The target is refreshed every 0.5 s, not every frame.
        if (Time.time > nextTarget)
        {
            target = NearestPlayer();
            nextTarget = Time.time + 0.5f;
        }
        var idle = target == null || Vector3.Distance(G.Center(target), Center) > BlowRange;

        // El FAN gira más rápido cuando tiene a alguien a tiro.
        if (spinner != null)
            spinner.speed = Mathf.MoveTowards(spinner.speed, idle ? 500f : 2200f, 1500f * Time.deltaTime);

        // Solo el dueño mueve al bot; los demás solo ven la rotación.
        if (view != null && !view.IsMine) return;

        bot.targetPlayer = null;
        bot.aggro = false;

        if (target == null)
        {
            bot.StandStill();
            return;
        }
        var dist = Vector3.Distance(G.Center(target), Center);
        // The fan closes in until 0.8 × 14 = 11.2 m, leaving margin inside the blow range, and
        // runs when farther than 30 m.
        if (dist > BlowRange * 0.8f)
        {
            G.WorldMoveTo(bot, G.Center(target));
            if (dist > 30f) bot.Run(); else bot.Walk();
        }
        else
        {
            bot.StandStill();
            bot.LookAt(G.Center(target), 4f);
        }
    }

    // El SOPLO va en FixedUpdate, junto a la física del ragdoll.
    private void FixedUpdate()
    {
        // Runs on every client. Each one pushes only its own local player and the bots it owns, so
        // every body is pushed exactly once, by its owner.
        if (bot == null || Dead || target == null) return;

        var origin = Center;
        var to = G.Center(target) - origin;
        to.y = 0f;
        // Skipped when the target is almost straight above or below (under 0.1 m apart
        // horizontally).
        if (to.sqrMagnitude < 0.01f) return;
        var dir = to.normalized;

        var me = Player.localPlayer;
        if (me != null && !me.data.dead)
            Blow(me, origin, dir);

        // El soplo a OTROS BOTS se calcula sólo en el cliente DUEÑO de cada uno.
        if (Time.time > nextScan)
        {
            nextScan = Time.time + 0.5f;
            nearby.Clear();
            foreach (var pl in Object.FindObjectsOfType<Player>())
                if (pl != null && pl.ai && pl != self && pl.data != null && !pl.data.dead && Vector3.Distance(G.Center(pl), origin) < BlowRange + 2f)
                    nearby.Add(pl);
        }
        foreach (var pl in nearby)
        {
            if (pl != null && pl.refs != null && pl.refs.view != null && pl.refs.view.IsMine && !pl.data.dead)
                Blow(pl, origin, dir);
        }
    }

    /// <summary>
    /// Hits only inside a 35° half-angle cone (70° wide) and between 0.1 m and BlowRange.
    /// </summary>
    private void Blow(Player p, Vector3 origin, Vector3 dir)
    {
        var to = G.Center(p) - origin;
        var dist = to.magnitude;
        if (dist > BlowRange || dist < 0.1f) return;

        // solo lo que está dentro del CONO frente al fan
        var flat = to;
        flat.y = 0f;
        if (Vector3.Angle(dir, flat) > ConeAngle) return;
        if (p.refs == null || p.refs.ragdoll == null) return;

        // Un poco hacia arriba -> levanta los pies y arrastra por el suelo.
        var blowDir = (flat.normalized + Vector3.up * 0.15f).normalized;

        if (dist <= CloseRange)
        {
            // A quemarropa: GOLPE BRUSCO, no una explosión. Pierde el equilibrio y cae un ratito.
            // Con cooldown, para no crear una animación de caída nueva cada fotograma.
            if (blastCooldown.TryGetValue(p, out var cooldownUntil) && Time.time < cooldownUntil) return;
            // A 2.5 s cooldown per player, and entries are never removed.
            blastCooldown[p] = Time.time + 2.5f;
            G.AddForce(p.refs.ragdoll, blowDir * BlastForce + Vector3.up * 4f, ForceMode.VelocityChange);
            if (p == Player.localPlayer || p.ai)
                G.Fall(p.refs.ragdoll, 1.6f);   // yo y los bots: pierden el equilibrio y caen
        }
        else
        {
            // a distancia: fuerte estando cerca, más flojo al lejos
            var f = 1f - (dist - CloseRange) / (BlowRange - CloseRange); // 1 cerca -> 0 lejos
            // Empuje continuo; Acceleration no depende de la masa.
            G.AddForce(p.refs.ragdoll, blowDir * PushForce * Mathf.Lerp(0.35f, 1f, f), ForceMode.Acceleration);
        }
    }
}
