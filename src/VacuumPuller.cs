/*
 * Drives a monster whose tube, a chain of at least three bones, bends toward a chosen player and
 * pulls nearby bodies in. Update picks a target every 0.3 s and, on the owning client only, walks
 * the bot toward it. LateUpdate rewrites the tube bones every frame: it first solves a bend toward
 * the target and then adds a per-segment spring and shake. FixedUpdate applies the pull to the
 * local player and to AI bodies this client owns. Suck chooses, by distance, between a drag, a
 * limp trip and a grab-and-throw. The shared pausedUntil timer stops all pulling while it lasts;
 * throws, hits through OnHit and falls all set it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using Zorro.Core;

namespace ConsolaCW
{
    /// <summary>
    /// Aspiradora.  El tubo está hecho de los huesos Extra_1..Extra_6 del mesh del monstruo.
    /// No es animación: cada frame el tubo se dobla hacia lo que aspira y se sacude.
    /// </summary>
    [DefaultExecutionOrder(32000)]
    public class VacuumPuller : MonoBehaviour
    {
        /// <summary>
        /// Detection is measured from the body centre and pulling from the tube tip, with GrabRange
        /// &lt; RagdollRange &lt; PullRange &lt; DetectRange. Suck divides by PullRange -
        /// GrabRange, so those two must never be equal.
        /// </summary>
        public static float DetectRange = 25f;
        public static float PullRange = 16f;
        public static float RagdollRange = 7f;
        public static float GrabRange = 2.5f;
        public static float PullForce = 26f;       // fuerza que jalan a los que están lejos
        /// <summary>
        /// Each throw picks medium or strong with even odds, then scales the speed by a random
        /// factor from 0.85 to 1.15, so a default medium throw lands between 12.75 and 17.25.
        /// </summary>
        public static float ThrowMedium = 15f;     // velocidad del lanzamiento "medio"
        public static float ThrowStrong = 24f;     // velocidad del lanzamiento "fuerte"
        public static float PauseAfterThrow = 5f;  // segundos que deja de jalar después de lanzar
        public static float ConeAngle = 40f;       // abertura del cilindro, en grados
        public static float PauseAfterHit = 3f;    // segundos que deja en paz a quien lo lastimaron
        public static float DamageMedium = 10f;    // daño del lanzamiento medio
        public static float DamageStrong = 20f;    // daño del lanzamiento fuerte

        /// <summary>
        /// Registry of live instances, filled in Start and emptied in OnDestroy, so OnHit can find
        /// the puller whose own Player was struck.
        /// </summary>
        public static readonly List<VacuumPuller> All = new List<VacuumPuller>();

        /// <summary>
        /// Optional bones set in the prefab, ordered base to tip. If fewer than three usable ones
        /// are present, Start falls back to bones named Extra_1 to Extra_6.
        /// </summary>
        public Transform[] tube;

        /// <summary>
        /// Per victim, the earliest time the next limp trip may fire. This keeps a body inside
        /// RagdollRange from being tripped more than once every 0.4 s.
        /// </summary>
        private readonly Dictionary<Player, float> nextLimp = new Dictionary<Player, float>();
        /// <summary>
        /// AI bodies near the mouth, refreshed every 0.5 s in FixedUpdate instead of being searched
        /// on every physics step.
        /// </summary>
        private readonly List<Player> nearby = new List<Player>();

        private Bot bot;
        private Player self;
        private PhotonView view;
        private Player target;
        /// <summary>
        /// Both hold Time.time deadlines: nextTarget gates PickTarget and nextScan gates the nearby
        /// scan.
        /// </summary>
        private float nextTarget, nextScan;
        /// <summary>
        /// aim ramps between 0 and 1 to blend the tip goal toward the target. lastSeen keeps a lost
        /// target for 3 s. pausedUntil stops movement and pulling while Time.time is below it.
        /// </summary>
        private float aim, lastSeen, pausedUntil;

        // El tubo
        private Transform[] chain;
        /// <summary>
        /// Local rotations captured in Start and restored at the start of every LateUpdate, so
        /// bends never accumulate across frames.
        /// </summary>
        private Quaternion[] rest;
        /// <summary>
        /// Slot i holds the simulated end of the segment from chain[i] to chain[i+1], so the last
        /// slot is never used.
        /// </summary>
        private Vector3[] simPos;     // posición simulada (dinámica) de cada articulación
        private Vector3[] simVel;
        /// <summary>
        /// Stays false until the first LateUpdate with a positive frame time seeds simPos from the
        /// solved pose.
        /// </summary>
        private bool simInit;
        private float seed;           // ruido del cabeceo
        /// <summary>
        /// Set once the first target is logged, so that line appears only once per instance.
        /// </summary>
        private bool logged;
        /// <summary>
        /// Shake strength from 0 to 1, eased toward 1 while sucking and back toward 0 otherwise.
        /// </summary>
        private float shake;

        // ¿Lo tocaron? → deja de jalar un rato
        public static void OnHit(Player p)
        {
            if (p == null) return;
            foreach (VacuumPuller vp in All)
            {
                // Mathf.Max extends the pause and never shortens it, so a longer pause from a
                // throw survives a later hit.
                if (vp != null && vp.self == p)
                    vp.pausedUntil = Mathf.Max(vp.pausedUntil, Time.time + PauseAfterHit);
            }
        }

        /// <summary>
        /// Keeps All from holding destroyed pullers.
        /// </summary>
        private void OnDestroy() { All.Remove(this); }

        private void Start()
        {
            // The Bot, Player and PhotonView may sit on inactive child objects, hence the true
            // flag.
            bot = GetComponentInChildren<Bot>(true);
            self = GetComponentInChildren<Player>(true);
            view = GetComponentInChildren<PhotonView>(true);
            // Random offset into the Perlin noise so that several pullers don't sway in step.
            seed = UnityEngine.Random.value * 100f;

            // La boca no camina como los demás bots: solo persigue y aspira.  Se apagan los
            // motores Bot_* salvo la navegación y el ragdoll.
            if (view == null || view.IsMine)
            {
                // Only the owner, or an instance without a view, disables the other Bot_
                // components; remote copies keep theirs.
                foreach (MonoBehaviour m in GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (m == null || m == this) continue;
                    string tn = m.GetType().Name;
                    if (tn.StartsWith("Bot_") && tn != "Bot_Nav_Navmesh" && tn != "Bot_RagdollCharacter")
                        m.enabled = false;
                }
            }

            All.Add(this);

            // Preferimos los huesos asignados en el prefab; si no, se buscan Extra_1..6.
            List<Transform> chainList = new List<Transform>();
            // Null entries in the prefab array are dropped before counting.
            if (tube != null)
                foreach (Transform t in tube) if (t != null) chainList.Add(t);

            // The chain must have at least three bones; otherwise the prefab list is thrown away
            // in favour of a name search.
            if (chainList.Count < 3)
            {
                chainList.Clear();
                Transform[] all = GetComponentsInChildren<Transform>(true);
                for (int i = 1; i <= 6; i++)
                {
                    // Matches names exactly and stops at the first missing number, so bones
                    // Extra_1 to Extra_3 plus Extra_5 yield three bones.
                    Transform t = all.FirstOrDefault(x => x.name == "Extra_" + i);
                    if (t == null) break;
                    chainList.Add(t);
                }
            }
            // With fewer than three bones, chain stays null: Mouth and MouthDir fall back and
            // LateUpdate does nothing.
            if (chainList.Count >= 3)
            {
                chain = chainList.ToArray();
                rest = chain.Select(t => t.localRotation).ToArray();
                simPos = new Vector3[chain.Length];
                simVel = new Vector3[chain.Length];

                // Total tube length, used only for the log line.
                float len = 0f;
                for (int i = 0; i < chain.Length - 1; i++)
                    len += Vector3.Distance(chain[i].position, chain[i + 1].position);

                Plugin.Log.LogInfo("[Aspiradora] tubo con " + chain.Length + " huesos, largo " + len.ToString("0.0") + " m");
            }
            else
            {
                Plugin.Log.LogWarning("[Aspiradora] no encontré los huesos del tubo (Extra_1..6): solo " + chainList.Count);
            }
        }

        private bool Dead { get { return self != null && self.data != null && self.data.dead; } }

        private bool Paused
        {
            get
            {
                // Reading Paused has a side effect. While the body's fallTime is positive, it
                // pushes pausedUntil one second ahead, so the pause outlasts the fall by up to a
                // second.
                if (Time.time < pausedUntil) return true;
                // En cuanto cae (lo golpearon, resbaló) para todo: aspirar en el suelo es imposible.
                if (self != null && self.data != null && self.data.fallTime > 0f)
                {
                    pausedUntil = Time.time + 1f;
                    return true;
                }
                return false;
            }
        }

        /// <summary>El centro del cuerpo (torso), no los pies.</summary>
        private Vector3 Center { get { return bot != null ? G.Center(bot) : transform.position; } }

        /// <summary>
        /// La boca: la punta del tubo, no el aire al frente.
        /// </summary>
        private Vector3 Mouth
        {
            get
            {
                // Without a tube, the mouth is taken as 1.5 m above the body centre.
                if (chain == null) return Center + Vector3.up * 1.5f;
                return chain[chain.Length - 1].position;
            }
        }

        private Vector3 MouthDir
        {
            get
            {
                if (chain == null)
                {
                    // Without a tube, the pull direction points at the target, or forward if there
                    // is none.
                    Vector3 f = target != null ? G.Center(target) - Center : transform.forward;
                    return f.normalized;
                }
                // Direction of the last segment as LateUpdate left it, so the cone test in Suck
                // follows where the tip actually points.
                return (chain[chain.Length - 1].position - chain[chain.Length - 2].position).normalized;
            }
        }

        // ---------------- Objetivo ----------------

        /// <summary>
        /// ¿Hay línea de vista?  Sin esto "aspira" a quien esté al otro lado de una pared.
        /// </summary>
        private bool Sees(Player p)
        {
            // Eye point half a metre above the centre. A target closer than 0.5 m (0.25 squared)
            // counts as seen without casting a ray.
            Vector3 eye = Center + Vector3.up * 0.5f;
            Vector3 to = G.Center(p);
            if ((to - eye).sqrMagnitude < 0.25f) return true;
            try
            {
                // Any collider returned by the line check blocks sight; an exception from the
                // check counts as visible.
                RaycastHit hit = HelperFunctions.LineCheck(eye, to, HelperFunctions.LayerType.All);
                return hit.collider == null;
            }
            catch { return true; }
        }

        private Player PickTarget()
        {
            if (PlayerHandler.instance == null) return null;

            // Quien ya engancha conserva su lock incluso si se va detrás de una esquina 3 segundos
            if (target != null && !target.ai && target.data != null && !target.data.dead &&
                Vector3.Distance(G.Center(target), Center) < DetectRange + 5f)
            {
                // A human target within DetectRange + 5 keeps its lock while it was seen in the
                // last 3 s. Each successful sight check refreshes lastSeen.
                if (Sees(target)) lastSeen = Time.time;
                if (Time.time - lastSeen < 3f) return target;
            }

            Player best = null;
            // The nearest visible living human inside DetectRange wins; bestD shrinks as closer
            // candidates are found.
            float bestD = DetectRange;
            foreach (Player p in PlayerHandler.instance.playersAlive)
            {
                if (p == null || p.ai || p.data == null || p.data.dead) continue;
                float d = Vector3.Distance(G.Center(p), Center);
                if (d >= bestD) continue;
                if (!Sees(p)) continue;
                bestD = d; best = p;
            }

            // infight: también aspira a los otros monstruos (y son distintos entre sí)
            if (best == null)
            {
                // Runs only when no human qualifies. It considers other AI bodies, skipping this
                // puller's own Player and anything under the same root.
                bestD = DetectRange;
                foreach (Player a in UnityEngine.Object.FindObjectsOfType<Player>())
                {
                    if (a == null || !a.ai || a == self) continue;
                    if (a.data == null || a.data.dead) continue;
                    if (a.transform.root == transform.root) continue;
                    float d = Vector3.Distance(G.Center(a), Center);
                    if (d >= bestD) continue;
                    if (!Sees(a)) continue;
                    bestD = d; best = a;
                }
            }

            if (best != null) lastSeen = Time.time;
            return best;
        }

        // ---------------- Movimiento: persigue hasta donde quiera llegar ----------------

        private void Update()
        {
            if (bot == null || Dead) { target = null; return; }

            // Target selection runs on every client so each one can animate the tube, but only at
            // 0.3 s intervals.
            if (Time.time > nextTarget) { target = PickTarget(); nextTarget = Time.time + 0.3f; }

            // Movement is left to the view owner; remote copies stop here.
            if (view != null && !view.IsMine) return;

            // Clears the bot's own targeting every frame so that only this script steers it.
            bot.targetPlayer = null;
            bot.aggro = false;

            if (target == null) { bot.StandStill(); return; }

            float d = Vector3.Distance(G.Center(target), Center);

            // La boca se viene a su paso y se para al alcance: no "odia de cerca" ni salta a la cara
            if (d > PullRange * 0.6f && !Paused)
            {
                // Chases while the target is farther than 60% of PullRange (9.6 m with the
                // defaults) and not paused. Closer than that, it stands still and turns toward the
                // target.
                G.WorldMoveTo(bot, G.Center(target));
                bot.Walk();
            }
            else
            {
                bot.StandStill();
                bot.LookAt(G.Center(target), 4f);
            }
        }

        // ---------------- El tubo ----------------

        private void LateUpdate()
        {
            if (chain == null) return;

            // Parte siempre de la pose de reposo
            for (int i = 0; i < chain.Length; i++)
                if (chain[i] != null) chain[i].localRotation = rest[i];

            // The tube bends toward a target up to PullRange + 4 from the body centre, 20 m by
            // default.
            bool sucking = !Dead && !Paused && target != null &&
                           Vector3.Distance(G.Center(target), Center) <= PullRange + 4f;

            if (!logged && target != null)
            {
                logged = true;
                Plugin.Log.LogInfo("[Aspiradora] vio a: " + (target.ai ? target.name
                    : (target.refs != null && target.refs.view != null && target.refs.view.Owner != null
                        ? target.refs.view.Owner.NickName : "jugador"))
                    + " a " + Vector3.Distance(G.Center(target), Center).ToString("0.0") + " m");
            }

            // shake eases at 2 per second, so it reaches full strength in 0.5 s. aim rises at 1.2
            // per second (about 0.83 s) and falls at 0.6 (about 1.67 s), so the tube bends in
            // faster than it relaxes.
            shake = Mathf.MoveTowards(shake, sucking ? 1f : 0f, Time.deltaTime * 2f);
            aim = Mathf.MoveTowards(aim, sucking ? 1f : 0f, Time.deltaTime * (sucking ? 1.2f : 0.6f));

            // A dónde va la punta: en reposo flota sobre la base con un cabeceo lento,
            // al aspirar se dobla hacia el objetivo.
            Transform tip = chain[chain.Length - 1];
            // Perlin noise sampled at half of game time plus seed. After centring and scaling by
            // 3, each horizontal offset stays roughly within -1.5 to 1.5 m.
            float tn = Time.time * 0.5f + seed;
            Vector3 sway = new Vector3(Mathf.PerlinNoise(tn, 0.3f) - 0.5f, 0f, Mathf.PerlinNoise(0.7f, tn) - 0.5f) * 3f;
            // The idle goal floats 8 m above the base bone, plus the sway.
            Vector3 idle = chain[0].position + Vector3.up * 8f + sway;
            Vector3 goal = idle;
            // SmoothStep eases the blend; at aim 0.5 the goal sits halfway between the idle point
            // and the target centre.
            if (target != null && aim > 0f)
                goal = Vector3.Lerp(idle, G.Center(target), Mathf.SmoothStep(0f, 1f, aim));

            // Cada articulación gira un poco para acercar la punta a la meta
            for (int iter = 0; iter < 8; iter++)
            {
                // Cyclic coordinate descent, eight passes per frame. From the joint nearest the
                // tip back to the base, each joint turns so its vector to the tip points more
                // toward the goal.
                for (int i = chain.Length - 2; i >= 0; i--)
                {
                    Transform joint = chain[i];
                    Vector3 toTip = tip.position - joint.position;
                    Vector3 toGoal = goal - joint.position;
                    // Skips near-zero vectors, for which FromToRotation has no meaningful axis.
                    if (toTip.sqrMagnitude < 0.0001f || toGoal.sqrMagnitude < 0.0001f) continue;

                    float angle;
                    Vector3 axis;
                    Quaternion.FromToRotation(toTip, toGoal).ToAngleAxis(out angle, out axis);
                    // ToAngleAxis gives 0 to 360 degrees; mapping values above 180 to negative
                    // ones keeps the turn on the short side before the clamp.
                    if (angle > 180f) angle -= 360f;
                    // Each step covers 60% of the needed turn, capped at 40 degrees. A 100 degree
                    // error gives 60, which is clamped to a 40 degree turn this pass.
                    angle = Mathf.Clamp(angle * 0.6f, -40f, 40f);
                    joint.rotation = Quaternion.AngleAxis(angle, axis) * joint.rotation;
                }
            }

            // Caps the step at 0.05 s so that a long frame can't blow up the spring. A zero frame
            // time leaves the solved pose without spring.
            float dt = Mathf.Min(Time.deltaTime, 0.05f);
            if (dt <= 0f) return;

            if (!simInit)
            {
                for (int i = 0; i < chain.Length - 1; i++)
                {
                    // Seeds each segment end at its solved position, so the spring starts at rest.
                    simPos[i] = chain[i + 1].position;
                    simVel[i] = Vector3.zero;
                }
                simInit = true;
            }

            // Resorte por articulación: el tubo va detrás de la pose y tiembla mientras aspira
            for (int i = 0; i < chain.Length - 1; i++)
            {
                Transform from = chain[i];
                Transform next = chain[i + 1];
                Vector3 want = next.position;
                float len = (want - from.position).magnitude;
                if (len < 0.0001f) continue;

                // Stiffness falls from 18 at the base toward 8 at the tip. With six bones, segment
                // 4 uses a lerp factor of 4/5, which gives 10.
                float stiffness = Mathf.Lerp(18f, 8f, (float)i / (float)(chain.Length - 1));
                // Semi-implicit Euler. Velocity gains a pull toward the solved point, plus random
                // shake scaled by segment length. It is then damped by 1 - 2.5 dt (0.95 at dt
                // 0.02) before the position moves.
                simVel[i] += (want - simPos[i]) * stiffness * dt;
                if (shake > 0f)
                    simVel[i] += UnityEngine.Random.insideUnitSphere * shake * len * 6f * dt;
                simVel[i] *= Mathf.Clamp01(1f - 2.5f * dt);
                simPos[i] += simVel[i] * dt;

                // Puts the simulated point back at the segment length so bones never stretch. A
                // point that has collapsed onto the joint falls back to the solved direction.
                Vector3 dir = simPos[i] - from.position;
                if (dir.sqrMagnitude < 0.0001f) dir = want - from.position;
                simPos[i] = from.position + dir.normalized * len;

                // Rotates the joint from the solved direction to the simulated one. Its children
                // move with it, so later segments read positions that already include earlier
                // corrections.
                from.rotation = Quaternion.FromToRotation(want - from.position, simPos[i] - from.position) * from.rotation;
            }
        }

        // ---------------- Jalar ----------------

        private void FixedUpdate()
        {
            // Nothing is pulled while dead, paused or without a target. Bodies other than the
            // target are pulled too.
            if (bot == null || Dead || target == null || Paused) return;

            Vector3 mouth = Mouth;
            Vector3 dir = MouthDir;

            // Each client pulls only bodies it controls: the local player on every step, plus AI
            // bodies whose view it owns.
            Player me = Player.localPlayer;
            if (me != null && me.data != null && !me.data.dead) Suck(me, mouth, dir);

            if (Time.time > nextScan)
            {
                nextScan = Time.time + 0.5f;
                nearby.Clear();
                foreach (Player p in UnityEngine.Object.FindObjectsOfType<Player>())
                {
                    // Lists other living AI bodies within PullRange + 2 of the mouth. Suck
                    // rechecks the exact distance on every step.
                    if (p != null && p.ai && p != self && p.data != null && !p.data.dead &&
                        Vector3.Distance(G.Center(p), mouth) < PullRange + 2f) nearby.Add(p);
                }
            }

            foreach (Player p in nearby)
            {
                // A throw inside Suck sets pausedUntil, so the rest of the list is skipped on that
                // step.
                if (Paused) break;
                if (p == null || p.refs == null || p.refs.view == null || !p.refs.view.IsMine || p.data.dead) continue;
                Suck(p, mouth, dir);
            }
        }

        private void Suck(Player p, Vector3 mouth, Vector3 dir)
        {
            if (p.refs == null || p.refs.ragdoll == null) return;

            Vector3 toBot = G.Center(p) - mouth;
            float dist = toBot.magnitude;
            // Bodies beyond PullRange are ignored. A body almost exactly at the mouth is skipped
            // so that a near-zero vector is never normalized.
            if (dist > PullRange || dist < 0.05f) return;

            // Inside RagdollRange the direction doesn't matter. Farther out, the body must lie
            // within ConeAngle of the tube direction.
            bool inCone = dist <= RagdollRange || Vector3.Angle(dir, toBot) <= ConeAngle;
            if (!inCone) return;

            // True for the local player and for AI bodies; only these get G.Fall here, while the
            // force and damage calls happen either way.
            bool mine = (p == Player.localPlayer) || p.ai;

            if (dist <= GrabRange)
            {
                // Lo agarra: lo lanza lejos del cuerpo y hacia arriba
                // "A veces en medio y a veces fuerte"
                bool strong = UnityEngine.Random.value < 0.5f;
                float spd = strong ? UnityEngine.Random.Range(ThrowStrong * 0.85f, ThrowStrong * 1.15f)
                                   : UnityEngine.Random.Range(ThrowMedium * 0.85f, ThrowMedium * 1.15f);

                // The throw points horizontally away from the body centre, tilted up by 0.6 before
                // normalizing, which is about 31 degrees above the horizon.
                Vector3 f = G.Center(p) - Center; f.y = 0f;
                if (f.sqrMagnitude < 0.01f) f = transform.forward;
                Vector3 launch = (f.normalized + Vector3.up * 0.6f).normalized;

                if (mine) G.Fall(p.refs.ragdoll, strong ? 2.5f : 1.8f);
                // Lanzamiento
                G.AddForce(p.refs.ragdoll, launch * spd, ForceMode.VelocityChange);

                // Daño: medio y fuerte
                float dmg = strong ? DamageStrong : DamageMedium;
                if (dmg > 0f) G.CallTakeDamage(p, dmg);

                // Each grab stops pulling on every victim for PauseAfterThrow seconds, 5 by
                // default.
                pausedUntil = Time.time + PauseAfterThrow;
                return;
            }

            // Entre el alcance de la boca y hasta donde lo jala: lo va arrastrando el camino
            float limpAt;
            if (dist <= RagdollRange)
            {
                if (mine)
                {
                    // The limp trip fires the first time a body is inside RagdollRange, then at
                    // most every 0.4 s.
                    if (!nextLimp.TryGetValue(p, out limpAt) || Time.time > limpAt)
                    {
                        nextLimp[p] = Time.time + 0.4f;
                        G.Fall(p.refs.ragdoll, 0.6f);
                    }
                }
            }

            // k is 0 at PullRange and 1 at GrabRange, and the multiplier runs from 0.3 to 1. At
            // 9.25 m with the defaults, k = 0.5 and the pull is 26 * 0.65 = 16.9 toward the mouth.
            float k = 1f - Mathf.Clamp01((dist - GrabRange) / (PullRange - GrabRange));
            G.AddForce(p.refs.ragdoll, -toBot.normalized * PullForce * Mathf.Lerp(0.3f, 1f, k),
                       ForceMode.Acceleration);
        }
    }
}
