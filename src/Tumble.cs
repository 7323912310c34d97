/*
 * Runs a local tumble mode that drops the player's ragdoll and keeps pushing it, toggled by a
 * configured key read from IMGUI events. Toggle and Set guard the state, publish it through
 * Semibot.PublishTumble and start the fall. Tick, called every frame by the driver, keeps renewing
 * the fall, steers with movement input up to a speed cap, and adds a jump burst with a cooldown.
 * The mode turns itself off when the local player is missing or dead, or the small semibot is not
 * active.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace ConsolaCW
{
    // el modo "te tirás al piso y rodás": la tecla lo prende y lo apaga.
    // No es cosmético: empuja el ragdoll de verdad. Solo anda con el semibot chico (estilo 0).
    internal static class Tumble
    {
        internal static ConfigEntry<KeyCode> KeyBind;

        /// <summary>
        /// Holds only the local state; other clients read it through the published tumble property.
        /// </summary>
        public static bool On;
        private static float _nextFall;
        private static float _nextLaunch;
        /// <summary>
        /// Last frame's jump input, so a burst needs a fresh press.
        /// </summary>
        private static bool _jumpHeld;
        /// <summary>
        /// The Rigidbody cache is refilled whenever Speed is called for a different player than the
        /// cached one.
        /// </summary>
        private static Player _rigOwner;
        private static Rigidbody[] _rigs;           // cache: el ragdoll es estático, no lo busco por frame
        private static bool _keyHeld;

        public static void Bind(ConfigFile cfg)
        {
            KeyBind = cfg.Bind("Semibot", "TumbleKey", KeyCode.Q,
                "Tecla del modo tumble (tirarte y rodar como en R.E.P.O.). Solo funciona con el modo semibot prendido.");
        }

        private static Player Me()
        {
            var p = Player.localPlayer;
            // Null when there is no local player or ragdoll, or the player is dead; every caller
            // treats that as tumble not possible.
            if (p == null || p.refs == null || p.refs.ragdoll == null || p.data.dead) return null;
            return p;
        }

        public static void Toggle()
        {
            var r = Me();
            // With no usable player the flag is cleared directly, without publishing.
            if (r == null) { On = false; return; }
            // sin el semibot chico no se puede prender
            if (!On && (!Semibot.LocalOn || Semibot.Style != 0)) return;
            Set(!On);
        }

        private static void Set(bool on)
        {
            // Repeated calls with the same value do nothing, so the property is sent only on real
            // changes.
            if (On == on) return;
            On = on;
            Semibot.PublishTumble(on);
            if (on)
            {
                _nextFall = 0;
                _jumpHeld = true;   // que un salto que ya traías apretado no me impulse de una
                var p = Me();
                if (p != null) G.CallFall(p.refs.ragdoll, 0.6f);
            }
            Plugin.Log.LogInfo("[Semibot] tumble " + (on ? "activado" : "desactivado"));
        }

        /// <summary>
        /// Average horizontal speed of the ragdoll's bodies: for velocities (2,1,0) and (0,-1,2)
        /// the mean is (1,0,1), y is dropped and the result is about 1.41; destroyed bodies are
        /// skipped.
        /// </summary>
        private static float Speed(Player p)
        {
            if (_rigOwner != p || _rigs == null)
            {
                _rigOwner = p;
                _rigs = p.refs.ragdoll.GetComponentsInChildren<Rigidbody>();
            }
            var rbs = _rigs;
            if (rbs.Length == 0) return 0;
            var v = Vector3.zero; int n = 0;
            foreach (var rb in rbs)
                if (rb != null) { v += rb.velocity; n++; }
            if (n == 0) return 0;
            v /= n;
            v.y = 0;
            return v.magnitude;
        }

        // llamado por el driver cada frame
        public static void Tick()
        {
            if (!On) return;
            var p = Me();
            // Any of these conditions turns tumble off and publishes that, for example when the
            // style changes to 1 or the player dies.
            if (p == null || !Semibot.LocalOn || Semibot.Style != 0) { Set(false); return; }

            // mantenerlo caído
            if (Time.time > _nextFall) { G.CallFall(p.refs.ragdoll, 0.6f); _nextFall = Time.time + 0.35f; }

            var fwd = Vector3.ProjectOnPlane(p.data.lookDirection, Vector3.up);
            fwd = fwd.sqrMagnitude < 0.001f ? Vector3.forward : fwd.normalized;   // mirando derecho arriba = adelante fijo
            // Cross(up, fwd) gives the right-hand direction: forward (0,0,1) yields right (1,0,0).
            var right = Vector3.Cross(Vector3.up, fwd);

            // empuje hasta una velocidad tope
            var mv = p.input.movementInput;
            // The push stops while the average speed is 3 or more, so holding a direction speeds
            // up to about that cap; the input is normalised, so diagonals are no stronger.
            if (mv.sqrMagnitude > 0.01f && Speed(p) < 3f)
                G.AddForce(p.refs.ragdoll, ((fwd * mv.y + right * mv.x).normalized) * 7f, ForceMode.Acceleration);

            // un espasmo al tocar Espacio: los giros locos
            var jp = p.input.jumpWasPressed;
            // Needs a fresh press, and presses during the 1.2 s cooldown are dropped.
            if (jp && !_jumpHeld && Time.time > _nextLaunch)
            {
                _nextLaunch = Time.time + 1.2f;
                G.AddForce(p.refs.ragdoll, fwd * 4f + Vector3.up * 3.5f, ForceMode.VelocityChange);
            }
            _jumpHeld = jp;
        }

        // tecla leída desde OnGUI; ignora la repetición mientras sigue apretada
        public static void Key(Event e)
        {
            if (KeyBind == null || e.keyCode != KeyBind.Value) return;
            if (e.type == EventType.KeyUp) { _keyHeld = false; return; }
            if (e.type != EventType.KeyDown || _keyHeld) return;
            _keyHeld = true;
            // _keyHeld is still updated while the console is open, so closing it mid-press does
            // not toggle.
            if (ConsoleUI.IsOpen) return;
            var me = Player.localPlayer;
            // Also ignored while the local player's data reports the customize terminal flag.
            if (me != null && me.data != null && me.data.isInCostomizeTerminal) return;
            Toggle();
        }
    }
}
