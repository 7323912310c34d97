// Stand-in for the game's monsters (not the real game): bots that pick, chase, hit and drag players, the bot list, spawners, snails and their thrower, the blinking mime, the angler and its mimic, the ghost, the infiltrator spawner.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

// Moves its root toward a destination at walk or run speed, on a NavMesh only; targets the nearest living player in range.
public class Bot : MonoBehaviour
{
    public Player targetPlayer;
    public bool aggro, attacking;
    public float walkSpeed = 2f, runSpeed = 5f, lookRange = 30f;
    bool hasDestination;
    Vector3 destination;
    float speed;

    Player Body => GetComponentInParent<Player>();

    void Start()
    {
        BotHandler h = BotHandler.instance;
        if (h != null && !h.bots.Contains(this)) h.bots.Add(this);
    }

    void OnDestroy() { if (BotHandler.instance != null) BotHandler.instance.bots.Remove(this); }

    // As its agent does: stands on the NavMesh under it, and without one does not move.
    void Update()
    {
        Transform r = transform.root;
        if (!NavMesh.SamplePosition(r.position, out NavMeshHit on, 3f, NavMesh.AllAreas)) return;
        r.position = on.position;
        if (!hasDestination || speed <= 0f) return;
        Vector3 d = destination - Center();
        d.y = 0f;
        float step = speed * Time.deltaTime;
        if (d.magnitude <= step) { r.position += d; hasDestination = false; }
        else r.position += d.normalized * step;
    }

    public Vector3 Center() { Player p = Body; return p != null ? p.Center() : transform.position; }
    public void WorldMoveTo(Vector3 pos) { destination = pos; hasDestination = true; }
    public void Walk() => speed = walkSpeed;
    public void Run() => speed = runSpeed;
    public void StandStill() { speed = 0f; hasDestination = false; }

    public void LookAt(Vector3 pos, float speed)
    {
        Vector3 d = pos - Center();
        d.y = 0f;
        if (d.sqrMagnitude < 1e-6f) return;
        Transform r = transform.root;
        r.rotation = Quaternion.Slerp(r.rotation, Quaternion.LookRotation(d), speed * Time.deltaTime);
    }

    public void SetTargetPlayer(Player player) { targetPlayer = player; aggro = player != null; }

    public void GetTargetPlayer()
    {
        Player best = null;
        float bestDist = lookRange;
        if (PlayerHandler.instance != null)
            foreach (Player p in PlayerHandler.instance.playersAlive)
            {
                if (p == null || p.ai || p.data.dead) continue;
                float dist = Vector3.Distance(p.Center(), Center());
                if (dist < bestDist) { bestDist = dist; best = p; }
            }
        SetTargetPlayer(best);
    }

    // Keeps a target that is still among the living players, else looks for one.
    public bool LookForTarget()
    {
        if (targetPlayer == null || !PlayerHandler.instance.playersAlive.Contains(targetPlayer)) GetTargetPlayer();
        return targetPlayer != null;
    }

    public void LookForBetterTarget() => GetTargetPlayer();

    // Walks to one of the level's patrol points; true while a destination is set. Without patrol points it throws.
    public bool Patrol()
    {
        Transform[] pts = Level.currentLevel.patrolPoints;
        int n = pts.Length;
        if (!hasDestination) { WorldMoveTo(pts[Random.Range(0, n)].position); Walk(); }
        return hasDestination;
    }
}

// The common monster's hunt: after waking it looks for a target (patrols when none), runs to it and hits it when close, with a pause between hits.
public class Bot_Chase : MonoBehaviour
{
    public float reach = 2f, damage = 15f, pause = 1f, wake = 2f;
    Bot bot;
    float awake, nextHit, nextBetter;

    void Start() { bot = GetComponent<Bot>(); awake = Time.time + wake; }

    void FixedUpdate()
    {
        if (Time.time < awake) return;
        if (!bot.LookForTarget()) { bot.attacking = false; bot.Patrol(); return; }
        if (Time.time >= nextBetter) { nextBetter = Time.time + 3f; bot.LookForBetterTarget(); }
        Player t = bot.targetPlayer;
        if (t == null) return;
        bot.attacking = Vector3.Distance(bot.Center(), t.Center()) < reach;
        if (!bot.attacking) { bot.WorldMoveTo(t.Center()); bot.Run(); return; }
        bot.StandStill();
        bot.LookAt(t.Center(), 10f);
        if (Time.time < nextHit) return;
        nextHit = Time.time + pause;
        t.CallTakeDamage(damage);
    }
}

// Grabs the target when close and drags it along, harder than the target's own walking force (only real players have a controller); chases it otherwise.
public class Bot_Drag : MonoBehaviour
{
    public float grabRange = 2f, dragForce = 6f;
    Bot bot;

    void FixedUpdate()
    {
        if (bot == null) bot = GetComponent<Bot>();
        if (!bot.LookForTarget()) { bot.attacking = false; bot.Patrol(); return; }
        bot.LookForBetterTarget();
        Player t = bot.targetPlayer;
        if (t == null) return;
        Vector3 toBot = bot.Center() - t.Center();
        bot.attacking = toBot.magnitude < grabRange;
        if (!bot.attacking) { bot.WorldMoveTo(t.Center()); bot.Run(); return; }
        bot.StandStill();
        t.refs.ragdoll.AddForce(toBot.normalized * (dragForce + t.refs.controller.movementForce), ForceMode.Acceleration);
    }
}

public class Bot_Angler : MonoBehaviour
{
    public DefaultNamespace.Bot_AnglerMimic mimic;
}

// Looks like mimicPlayer and goes after target.
public class Bot_Infiltrator : MonoBehaviour
{
    public Player target, mimicPlayer;

    public void Init(Player target, Player mimic)
    {
        this.target = target;
        mimicPlayer = mimic;
        Bot b = GetComponentInParent<Bot>() ?? GetComponentInChildren<Bot>();
        if (b != null) b.SetTargetPlayer(target);
    }
}

public class Bot_MimicInfiltrator : MonoBehaviour { }

public class Bot_Ghost : MonoBehaviour { }

public class InfiltratorSpawner : MonoBehaviour { }

public class BotHandler : MonoBehaviour
{
    public static BotHandler instance;
    public List<Bot> bots = new List<Bot>();
    void Awake() { instance = this; }

    public void DestroyAll()
    {
        foreach (Bot b in bots.ToArray()) if (b != null) Destroy(b.transform.root.gameObject);
        bots.Clear();
    }
}

public class RoundSpawner : MonoBehaviour
{
    public GameObject[] possibleSpawns = new GameObject[0];
}

// Throws a snail at its bot's target in range, with a pause between throws.
public class Attacks_SnailSpawner : MonoBehaviour
{
    public float range = 15f, pause = 3f, speed = 8f;
    float next;

    void FixedUpdate()
    {
        Bot bot = GetComponent<Bot>();
        if (Time.time < next || !bot.LookForTarget()) return;
        Vector3 from = bot.Center(), to = bot.targetPlayer.Center();
        if (Vector3.Distance(from, to) > range) return;
        next = Time.time + pause;
        var s = new GameObject("Snail");
        s.transform.position = from;
        s.transform.rotation = Quaternion.LookRotation(to - from);
        Collider c = s.AddComponent<Collider>();
        c.isTrigger = true;
        c.size = Vector3.one * 0.3f;
        s.AddComponent<Rigidbody>().velocity = (to - from).normalized * speed;
        s.AddComponent<SnailDummy>();
    }
}

// A snail that hurts, pushes and trips the first living player it touches, then goes away; unspent, it goes after a while.
public class SnailDummy : MonoBehaviour
{
    public float damage = 10f, push = 3f, fallTime = 1f, life = 5f;

    void Start() => life += Time.time;
    void Update() { if (Time.time > life) RemoveSnail(); }

    void OnTriggerEnter(Collider other)
    {
        Player p = other.transform.root.GetComponent<Player>();
        if (p == null || p.ai || p.data.dead) return;
        p.CallTakeDamageAndAddForceAndFall(damage, transform.forward * push, fallTime);
        RemoveSnail();
    }

    public void RemoveSnail() => Destroy(gameObject);
}

public class BlinkStep
{
    public bool step; // true: shown this interval
}

// The mime: starts hidden, then its body renderer blinks on and off every interval, as its step says.
public class BlinkRenderer : MonoBehaviour
{
    public BlinkStep step = new BlinkStep();
    public float interval = 0.5f;
    float next;

    void Show(bool on) => GetComponentInParent<Player>().refs.bodyMeshRenderer.enabled = on;

    void Start() { step.step = false; Show(false); next = Time.time + interval; }

    void Update()
    {
        if (Time.time < next) return;
        next = Time.time + interval;
        step.step = !step.step;
        Show(step.step);
    }
}

namespace DefaultNamespace
{
    public class Bot_AnglerMimic : MonoBehaviour
    {
        public Bot_Angler angler;
        public void AssignAngler(Bot_Angler angler) { this.angler = angler; angler.mimic = this; }
    }
}
