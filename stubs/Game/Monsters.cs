// Stand-in for the game's monsters (not the real game): bots that pick, chase and drag players, the bot list, spawners, snails, the blinking mime, the angler and its mimic, the ghost, the infiltrator spawner.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

// Moves its root toward a destination at walk or run speed, on a NavMesh only; targets the nearest living player in range.
public class Bot : MonoBehaviour
{
    public Player targetPlayer;
    public bool aggro, attacking;
    public float walkSpeed = 2f, runSpeed = 5f, lookRange = 30f, patrolRadius = 8f;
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
        if (d.magnitude <= step) { transform.root.position += d; hasDestination = false; }
        else transform.root.position += d.normalized * step;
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

    public bool LookForTarget()
    {
        if (targetPlayer == null || targetPlayer.data.dead) GetTargetPlayer();
        return targetPlayer != null;
    }

    public void LookForBetterTarget() => GetTargetPlayer();

    // Wanders to a point around itself; true while a destination is set.
    public bool Patrol()
    {
        if (!hasDestination)
        {
            Vector2 r = Random.insideUnitCircle * patrolRadius;
            WorldMoveTo(Center() + new Vector3(r.x, 0f, r.y));
            Walk();
        }
        return hasDestination;
    }
}

// Grabs the target when close and drags it along; chases it otherwise.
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
        Vector3 toBot = bot.Center() - t.Center();
        bot.attacking = toBot.magnitude < grabRange;
        if (!bot.attacking) { bot.WorldMoveTo(t.Center()); bot.Run(); return; }
        bot.StandStill();
        t.refs.ragdoll.AddForce(toBot.normalized * dragForce, ForceMode.Acceleration);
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

public class Attacks_SnailSpawner : MonoBehaviour { }

// A snail that hurts, pushes and trips the first living player it touches, then goes away.
public class SnailDummy : MonoBehaviour
{
    public float damage = 10f, push = 3f, fallTime = 1f;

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

// The mime: starts hidden, then its renderers blink on and off every interval.
public class BlinkRenderer : MonoBehaviour
{
    public BlinkStep step = new BlinkStep();
    public float interval = 0.5f;
    float next;

    void Show(bool on) { foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) r.enabled = on; }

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
