/*
 * Keeps each player's robot look in step through Photon custom player properties. The local choice
 * is saved in the config, published as a bool and a style number on the local player, and read
 * back from each remote player's view owner. A driver component calls Tick every frame, and at
 * most twice a second it republishes any drift and adds or removes a SemibotRig on each player so
 * the rig matches the wanted state and style. A hidden object that survives scene loads runs late
 * in each frame and pulls the main camera toward the local rig's camera point. Tumble state is
 * published under its own key for other clients to read.
 */
using System;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace ConsolaCW
{
    internal static class Semibot
    {
        /// <summary>
        /// Custom property keys: Flag, StyleFlag, StyleOf and TumbleFlag read remote players under
        /// these same names.
        /// </summary>
        public const string Key = "ccw_semibot";
        public const string StyleKey = "ccw_semistyle";
        public const string TumbleKey = "ccw_tumble";
        internal static ConfigEntry<bool> Saved;
        /// <summary>
        /// Unscaled time before which Tick does nothing; setting it to zero makes the next Tick run
        /// a full pass at once.
        /// </summary>
        private static float _next;

        // 0 = semibot chico, 1 = alto articulado
        internal static ConfigEntry<int> SavedStyle;

        /// <summary>
        /// False until Bind has run, so anything asked before binding sees the look as off.
        /// </summary>
        public static bool LocalOn => Saved != null && Saved.Value;

        public static void Bind(ConfigFile cfg)
        {
            Saved = cfg.Bind("Semibot", "Enabled", false,
                "Modo semibot (robot de R.E.P.O.). Se cambia con el botón arriba del espejo o con el comando 'semibot'.");
            SavedStyle = cfg.Bind("Semibot", "Style", 0,
                "Forma del robot: 0 = semibot chico, 1 = robot alto articulado.");
        }

        /// <summary>
        /// A saved number outside 0..1 is clamped, so 5 gives style 1 and -3 gives style 0; before
        /// Bind it is 0.
        /// </summary>
        public static int Style => SavedStyle == null ? 0 : Mathf.Clamp(SavedStyle.Value, 0, 1);

        // ---------- estado: se lleva por propiedades de pun ----------

        public static void SetLocal(bool on)
        {
            // Requires Bind to have run, since Saved is used here without a null check.
            Saved.Value = on;
            Publish();
            // Resetting the throttle makes the next Tick rebuild the rigs right away instead of up
            // to half a second later.
            _next = 0;
            Plugin.Log.LogInfo("[Semibot] modo semibot " + (on ? "activado" : "desactivado"));
        }

        public static void SetLocal(bool on, int style)
        {
            SavedStyle.Value = Mathf.Clamp(style, 0, 1);
            // Tumble only runs with style 0, so choosing another style turns it off first.
            if (style != 0 && Tumble.On) Tumble.Toggle();
            SetLocal(on);
        }

        private static void Publish()
        {
            // Outside a room nothing is sent; once in a room, Tick sees the published values
            // differ from the config and publishes then.
            if (!PhotonNetwork.InRoom || PhotonNetwork.LocalPlayer == null) return;
            // Only these two keys are set, so other properties on the local player, such as the
            // tumble flag, stay as they were.
            var ht = new Hashtable();
            ht[Key] = LocalOn;
            ht[StyleKey] = Style;
            PhotonNetwork.LocalPlayer.SetCustomProperties(ht);
        }

        public static int StyleOf(Player p)
        {
            // The local player uses the config value directly instead of waiting for its own
            // property to come back.
            if (p.IsLocal) return Style;
            // Any missing link, or a value that is not an int, falls back to style 0.
            if (p.refs == null || p.refs.view == null || p.refs.view.Owner == null
                || p.refs.view.Owner.CustomProperties == null) return 0;
            if (!p.refs.view.Owner.CustomProperties.TryGetValue(StyleKey, out var f) || !(f is int)) return 0;
            return Mathf.Clamp((int)f, 0, 1);
        }

        private static int StyleFlag(Photon.Realtime.Player owner)
        {
            // Returns -1 when unset, which never equals Style (0 or 1), so Tick treats an unset
            // style as drift and publishes.
            if (owner == null || owner.CustomProperties == null) return -1;
            if (!owner.CustomProperties.TryGetValue(StyleKey, out var f) || !(f is int)) return -1;
            return (int)f;
        }

        private static bool Flag(Photon.Realtime.Player owner)
        {
            if (owner == null || owner.CustomProperties == null) return false;
            return owner.CustomProperties.TryGetValue(Key, out var f) && f is bool && (bool)f;
        }

        public static void PublishTumble(bool on)
        {
            if (!PhotonNetwork.InRoom || PhotonNetwork.LocalPlayer == null) return;
            var ht = new Hashtable();
            ht[TumbleKey] = on;
            PhotonNetwork.LocalPlayer.SetCustomProperties(ht);
        }

        public static bool TumbleFlag(Player p)
        {
            // There is no local shortcut here: the local player's tumble is also read from its
            // published property.
            if (p.refs == null || p.refs.view == null || p.refs.view.Owner == null
                || p.refs.view.Owner.CustomProperties == null) return false;
            return p.refs.view.Owner.CustomProperties.TryGetValue(TumbleKey, out var f)
                && f is bool && (bool)f;
        }

        private static bool Wants(Player p)
        {
            if (p.IsLocal) return LocalOn;
            // A remote player wants the rig only when its owner published true; a missing or
            // non-bool value counts as off.
            return p.refs != null && p.refs.view != null && Flag(p.refs.view.Owner);
        }

        public static void Tick()
        {
            // Uses unscaled time, so a paused or slowed time scale does not stop the sync.
            if (Time.unscaledTime < _next) return;
            _next = Time.unscaledTime + 0.5f;

            // Republishes when the room holds different values than the config, for example after
            // joining a room while the look was already on.
            if (PhotonNetwork.InRoom && PhotonNetwork.LocalPlayer != null
                && (Flag(PhotonNetwork.LocalPlayer) != LocalOn || StyleFlag(PhotonNetwork.LocalPlayer) != Style))
                Publish();

            if (PlayerHandler.instance != null)
                foreach (var p in PlayerHandler.instance.players)
                {
                    if (p == null || p.refs == null) continue;
                    bool want = Wants(p);
                    int style = StyleOf(p);
                    var rig = p.GetComponent<SemibotRig>();
                    // A style change is handled by destroying the rig and building a new one, not
                    // by changing it in place.
                    if (rig != null && (!want || rig.Style != style))
                    {
                        // DestroyImmediate removes the component now, so the AddComponent below
                        // never runs while the old rig is still attached.
                        UnityEngine.Object.DestroyImmediate(rig);
                        rig = null;
                    }
                    if (want && rig == null)
                    {
                        // An error while building one player's rig is logged, the half-built rig
                        // is removed so a later tick builds it again, and the loop goes on to the
                        // remaining players.
                        SemibotRig r = null;
                        try
                        {
                            r = p.gameObject.AddComponent<SemibotRig>();
                            r.Style = style;
                            r.Init(p);
                        }
                        catch (Exception e)
                        {
                            Plugin.Log.LogError("[Semibot] no se pudo armar: " + e);
                            if (r != null) UnityEngine.Object.DestroyImmediate(r);
                        }
                    }
                }

            SemibotMirror.Tick();

            // un hook en LateUpdate mueve la cámara hacia mi punto todos los frames
            // (ver FollowCamera)
            HookCamera();
        }

        private static bool _camHooked;

        // se crea una sola vez y sobrevive a los cambios de escena
        private static void HookCamera()
        {
            // The static flag means only one follow object is ever made, even across scene loads.
            if (_camHooked) return;
            _camHooked = true;
            var go = new GameObject("ConsolaCW Semibot Camera");
            UnityEngine.Object.DontDestroyOnLoad(go);
            // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes.
            go.hideFlags = HideFlags.HideAndDontSave;
            go.AddComponent<SemibotCamFollow>();
        }

        public static void FollowCamera()
        {
            // Exceptions are swallowed so a failure here never throws out of LateUpdate.
            try
            {
                // Any missing piece leaves the camera where the game put it this frame.
                if (MainCamera.instance == null) return;
                var cam = MainCamera.instance.GetComponent<Camera>();
                if (cam == null) return;
                var p = Player.localPlayer;
                if (p == null) return;
                var rig = p.GetComponent<SemibotRig>();
                // A rig that reports no camera point also leaves the camera alone; otherwise
                // TumbleBlend is the lerp factor, where 1 snaps to the target and smaller values
                // ease toward it each frame.
                if (rig == null || !rig.CameraPoint(out var target)) return;
                // lerp hacia mi punto, con el factor que da el rig
                cam.transform.position = Vector3.Lerp(cam.transform.position, target,
                    rig.TumbleBlend);
            }
            catch (Exception) { }
        }
    }

    // corre tarde (orden 32000) para mover la cámara después del LateUpdate del juego
    [UnityEngine.DefaultExecutionOrder(32000)]
    internal class SemibotCamFollow : MonoBehaviour
    {
        void LateUpdate() => Semibot.FollowCamera();
    }

    /// <summary>
    /// Per-frame entry point: Update runs the throttled sync and the tumble physics, and OnGUI
    /// passes keyboard events to Tumble.
    /// </summary>
    internal class SemibotDriver : MonoBehaviour
    {
        void Update()
        {
            // Semibot.Tick runs first so Tumble.Tick sees this frame's LocalOn and Style; an
            // exception in Semibot.Tick also skips Tumble.Tick for that frame.
            try { Semibot.Tick(); Tumble.Tick(); }
            catch (Exception e) { Plugin.Log.LogError("[Semibot] " + e); }
        }

        void OnGUI()
        {
            // OnGUI can run several times a frame for different events, so each event is passed on
            // and Tumble.Key filters by type.
            var e = Event.current;
            if (e == null) return;
            try { Tumble.Key(e); }
            catch (Exception ex) { Plugin.Log.LogError("[Semibot] tumble: " + ex); }
        }
    }
}
