/*
 * Loads the console mod under BepInEx and installs its Harmony patches one by one, so a game type
 * or method that is absent only skips that patch. Awake binds the configuration, including the
 * entries of ShopPages, Semibot and Tumble, applies every patch method found on Patches, then
 * creates a hidden persistent GameObject that carries ConsoleUI and SemibotDriver. The patches
 * fall into groups: input blocking while ConsoleUI.IsOpen, god mode and damage filtering on Player
 * damage and death methods, snail and target-selection hooks for infighting and passive monsters,
 * and finalizers that swallow exceptions in PlayerItems, Bot_Drag and Bot.Patrol. Shared state
 * lives in static classes such as GodMode, Infighting, MonsterDamage and PassiveWander.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Photon.Pun;
using Photon.Realtime;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Reflection;

namespace ConsolaCW
{
    [BepInPlugin(GUID, NAME, VERSION)]
    [ContentWarningPlugin(GUID, VERSION, false)]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id, so all patches are registered under this one
        /// owner.
        /// </summary>
        public const string GUID = "consolacw.console";
        public const string NAME = "ConsolaCW";
        public const string VERSION = "1.14.1";

        internal static ConfigEntry<KeyCode> ToggleKey;
        internal static ConfigEntry<bool> HostOnly;
        internal static ManualLogSource Log;
        internal static Harmony HarmonyInstance;

        private void Awake()
        {
            Log = Logger;
            // Config.Bind reads the entry from the BepInEx config file, or creates it with F2 as
            // the default.
            ToggleKey = Config.Bind("General", "ToggleKey", KeyCode.F2, "Tecla para abrir/cerrar la consola");
            HostOnly = Config.Bind("General", "HostOnlySpawns", true,
                "Si es true, spawnear monstruos y dar dinero solo funciona siendo host (recomendado en lobbies públicos)");
            ShopPages.Bind(Config);
            Semibot.Bind(Config);
            Tumble.Bind(Config);

            // Patches are applied by hand instead of with PatchAll, because PatchAll would stop at
            // the first target that cannot be resolved.
            HarmonyInstance = new Harmony(GUID);
            ApplyPatchesSafely(HarmonyInstance);

            var go = new GameObject(NAME);
            // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes, and
            // DontDestroyOnLoad keeps it and its components alive across scene loads.
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            go.AddComponent<ConsoleUI>();
            go.AddComponent<SemibotDriver>();

            Log.LogInfo("ConsolaCW " + VERSION + " cargado. Abre la consola con " + ToggleKey.Value);
        }

        // Aplica cada parche por separado. Si un tipo o método no existe en esta versión del juego,
        // solo se omite ese parche y el resto sigue funcionando.
        private static void ApplyPatchesSafely(Harmony harmony)
        {
            int applied = 0, skipped = 0;
            // Every static method of Patches is inspected, including helpers such as FixHand and
            // HandFinalizer; these have no HarmonyPatch attribute and are skipped.
            foreach (MethodInfo method in typeof(Patches).GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
            {
                HarmonyPatch attr;
                // Reading the attribute can throw when its typeof names a game type that cannot be
                // loaded, so that failure is counted as skipped instead of aborting Awake.
                try { attr = (HarmonyPatch)Attribute.GetCustomAttribute(method, typeof(HarmonyPatch)); }
                catch (Exception e) { Log.LogWarning("Parche omitido " + method.Name + " (tipo inexistente): " + e.Message); skipped++; continue; }
                if (attr == null || attr.info == null || attr.info.declaringType == null) continue;

                string where = attr.info.declaringType.Name + "." + attr.info.methodName;
                try
                {
                    // The target is looked up by declaring type and method name only, with no
                    // parameter types.
                    MethodInfo target = AccessTools.Method(attr.info.declaringType, attr.info.methodName);
                    if (target == null) { Log.LogWarning("Parche omitido (no existe en esta versión): " + where); skipped++; continue; }

                    // Only HarmonyPrefix and HarmonyFinalizer are checked; any other patch method
                    // becomes a postfix. For example, BlockPlayerInput becomes a postfix and
                    // MimeNoHide a prefix.
                    bool isPrefix = Attribute.IsDefined(method, typeof(HarmonyPrefix));
                    bool isFinalizer = Attribute.IsDefined(method, typeof(HarmonyFinalizer));
                    if (isFinalizer)
                        harmony.Patch(target, finalizer: new HarmonyMethod(method));
                    else
                        harmony.Patch(target, prefix: isPrefix ? new HarmonyMethod(method) : null, postfix: isPrefix ? null : new HarmonyMethod(method));
                    applied++;
                }
                catch (Exception e)
                {
                    Log.LogWarning("Parche omitido " + where + ": " + e.Message);
                    skipped++;
                }
            }
            Log.LogInfo("Parches aplicados: " + applied + (skipped > 0 ? ", omitidos: " + skipped : ""));
        }
    }

    internal static class Patches
    {
        /// <summary>
        /// Damage dealt to a monster by each snail hit in SnailHitsMonsters.
        /// </summary>
        public static float SnailDamage = 12f;
        /// <summary>
        /// While true, BlinkRenderer.Start and BlinkRenderer.Update are skipped entirely.
        /// </summary>
        public static bool MimeSmooth = true;

        // Con la consola abierta, el jugador no recibe entrada.
        [HarmonyPostfix, HarmonyPatch(typeof(Player.PlayerInput), "SampeInput")]
        private static void BlockPlayerInput(Player.PlayerInput __instance)
        {
            // Runs after the game has sampled input and clears what was just read, so no movement
            // or action reaches the player while the console is open.
            if (ConsoleUI.IsOpen) G.ResetInput(__instance);
        }

        [HarmonyPostfix, HarmonyPatch(typeof(GlobalInputHandler), "CanTakeInput")]
        private static void BlockGlobalInput(ref bool __result)
        {
            if (ConsoleUI.IsOpen) __result = false;
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Player), "HasLockedInput")]
        private static void LockInput(Player __instance, ref bool __result)
        {
            // Only the local player is locked; the result for every other Player is left as the
            // game computed it.
            if (ConsoleUI.IsOpen && __instance == Player.localPlayer) __result = true;
        }

        // Modo dios, límite de daño y daño a monstruos.
        [HarmonyPrefix, HarmonyPatch(typeof(Player), "TakeDamage")]
        private static bool MonsterTakeDamage(Player __instance, ref float damage)
        {
            // A protected player skips TakeDamage entirely and is refilled to maximum health.
            if (GodMode.Protects(__instance))
            {
                __instance.data.health = Player.PlayerData.maxHealth;
                return false;
            }
            // The damage is first limited, then offered to MonsterDamage.Apply; if Apply returns
            // true, the original TakeDamage is skipped.
            damage = DamageLimiter.Filter(__instance, damage);
            return !MonsterDamage.Apply(__instance, damage);
        }

        [HarmonyPrefix, HarmonyPatch(typeof(Player), "Die")]
        private static bool GodNoDie(Player __instance) { return !GodMode.Protects(__instance); }

        [HarmonyPrefix, HarmonyPatch(typeof(Player), "CallDie")]
        private static bool GodNoCallDie(Player __instance) { return !GodMode.Protects(__instance); }

        /// <summary>
        /// KillLocal has no instance parameter here, so protection is checked against
        /// Player.localPlayer.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(Player), "KillLocal")]
        private static bool GodNoKillLocal() { return !GodMode.Protects(Player.localPlayer); }

        /// <summary>
        /// RPCA_PlayerDie also has the MonsterRpcDie prefix; the original runs only if neither
        /// prefix returns false.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(Player), "RPCA_PlayerDie")]
        private static bool GodNoRpcDie(Player __instance)
        {
            if (!GodMode.Protects(__instance)) return true;
            GodMode.ResyncAlive(__instance);
            return false;
        }

        /// <summary>
        /// These run before each damage-sending variant, and OnHit may change the damage by ref;
        /// only the falloff variant passes a hit position, the others pass null.
        /// </summary>
        [HarmonyPrefix, HarmonyPatch(typeof(Player), "CallTakeDamage")]
        private static void HS1(Player __instance, ref float damage) { MonsterDamage.OnHit(__instance, ref damage, null); }
        [HarmonyPrefix, HarmonyPatch(typeof(Player), "CallTakeDamageAndTase")]
        private static void HS2(Player __instance, ref float damage) { MonsterDamage.OnHit(__instance, ref damage, null); }
        [HarmonyPrefix, HarmonyPatch(typeof(Player), "CallTakeDamageAndAddForceAndFall")]
        private static void HS3(Player __instance, ref float damage) { MonsterDamage.OnHit(__instance, ref damage, null); }
        [HarmonyPrefix, HarmonyPatch(typeof(Player), "CallTakeDamageAndAddForceAndFallWithFallof")]
        private static void HS4(Player __instance, ref float damage, Vector3 pos) { MonsterDamage.OnHit(__instance, ref damage, pos); }

        // INFIGHTING: los caracoles también dañan a los monstruos (salvo al que los lanza).
        [HarmonyPrefix, HarmonyPatch(typeof(SnailDummy), "OnTriggerEnter")]
        private static bool SnailHitsMonsters(SnailDummy __instance, Collider __0)
        {
            // __0 is the collider that entered the trigger; trigger colliders are ignored and the
            // game's own handling runs.
            if (!Infighting.Enabled || __0 == null || __0.isTrigger) return true;
            PhotonView view = __instance.GetComponent<PhotonView>();
            // Only the owner of the snail's PhotonView applies the hit, so one snail is not
            // counted once per client; a snail with no PhotonView still continues.
            if (view != null && !view.IsMine) return true;
            Player target = __0.transform.root.GetComponent<Player>();
            // Only live AI players (monsters) are handled here; real players fall through to the
            // game's normal snail behaviour.
            if (target == null || !target.ai || target.data == null || target.data.dead) return true;
            // Any monster carrying an Attacks_SnailSpawner, including one on an inactive child, is
            // spared and the original code runs.
            if (target.transform.root.GetComponentInChildren<Attacks_SnailSpawner>(true) != null) return true;
            target.CallTakeDamage(SnailDamage);
            // The snail is removed and the original is skipped, so one contact deals SnailDamage
            // only once.
            __instance.RemoveSnail();
            return false;
        }

        // No dejar al jugador local sin la mano: si los datos del objeto están corruptos quita el objeto.
        private static int handErrors;
        private static float handErrorsSince;

        public static bool FixHand(Player p)
        {
            if (p == null || p.data == null) return false;
            ItemInstance item = p.data.currentItem;
            // Un objeto declarado pero descargado deja en la mano un GameObject "fantasma" (null artificial):
            // hay que quitárselo al jugador.
            bool ghost = !ReferenceEquals(item, null) && (item == null || item.gameObject == null);
            if (!ghost) return false;
            p.data.currentItem = null;
            if (p == Player.localPlayer) Plugin.Log.LogInfo("Mano destrabada: el objeto en la mano ya no existía");
            return true;
        }

        // Finalizador: los NullReferenceException de PlayerItems se descartan. Si el objeto en la mano es fantasma
        // se quita; si el jugador local falla más de 40 veces en 2 s con el mismo objeto, también se quita.
        private static Exception HandFinalizer(PlayerItems __instance, Exception __exception)
        {
            // Returning null tells Harmony the exception is swallowed; exceptions other than
            // NullReferenceException are rethrown unchanged.
            if (__exception == null) return null;
            if (!(__exception is NullReferenceException)) return __exception;
            try
            {
                Player p = __instance.GetComponentInParent<Player>();
                if (!FixHand(p) && p != null && p == Player.localPlayer && p.data.currentItem != null)
                {
                    // The window only restarts when an error arrives more than 2 s after it began.
                    // If 41 errors arrive within those 2 s, the 41st passes the > 40 check and
                    // clears the item.
                    if (Time.time - handErrorsSince > 2f) { handErrorsSince = Time.time; handErrors = 0; }
                    if (++handErrors > 40) { p.data.currentItem = null; handErrors = 0; Plugin.Log.LogInfo("Mano destrabada: el objeto en la mano estaba roto"); }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// All three finalizers share one error counter and one window.
        /// </summary>
        [HarmonyFinalizer, HarmonyPatch(typeof(PlayerItems), "FixedUpdate")]
        private static Exception HandFix1(PlayerItems __instance, Exception __exception) { return HandFinalizer(__instance, __exception); }
        [HarmonyFinalizer, HarmonyPatch(typeof(PlayerItems), "Update")]
        private static Exception HandFix2(PlayerItems __instance, Exception __exception) { return HandFinalizer(__instance, __exception); }
        [HarmonyFinalizer, HarmonyPatch(typeof(PlayerItems), "Unequip")]
        private static Exception HandFix3(PlayerItems __instance, Exception __exception) { return HandFinalizer(__instance, __exception); }

        // MIMO SUAVE: impide la desaparición repetida y el alboroto, pero NO desactiva el renderer:
        // así el mimo nunca queda a medias (cara invisible / cuerpo visible).
        [HarmonyPatch(typeof(BlinkRenderer), "Start")]
        [HarmonyPrefix]
        private static bool MimeNoHide() { return !MimeSmooth; }

        [HarmonyPatch(typeof(BlinkRenderer), "Update")]
        [HarmonyPrefix]
        private static bool MimeNoBlink(BlinkRenderer __instance)
        {
            if (!MimeSmooth) return true;
            // Si el cuerpo quedó apagado, se vuelve a encender.
            Player p = __instance.GetComponentInParent<Player>();
            if (p != null && p.refs != null && p.refs.bodyMeshRenderer != null && !p.refs.bodyMeshRenderer.enabled)
                p.refs.bodyMeshRenderer.enabled = true;
            if (__instance.step != null) __instance.step.step = true; // bloquea el pasito y el alboroto
            return false; // no parpadea ni se esconde
        }

        // Si Bot_Drag falla, se descarta la excepción, el bot se marca incompatible con el infighting
        // y se le quita el objetivo si era un monstruo.
        [HarmonyPatch(typeof(Bot_Drag), "FixedUpdate")]
        [HarmonyFinalizer]
        private static Exception DragNoCrash(Bot_Drag __instance, Exception __exception)
        {
            if (__exception == null) return null;
            try
            {
                // The Bot is looked for on the same object first, then on its parents.
                Bot b = __instance.GetComponent<Bot>() ?? __instance.GetComponentInParent<Bot>();
                if (b != null)
                {
                    Infighting.Incompatible.Add(b);
                    // Only a monster target is cleared; a real player stays targeted.
                    if (b.targetPlayer != null && b.targetPlayer.ai) b.targetPlayer = null;
                }
            }
            catch { }
            return null;
        }

        // Los monstruos no sueltan objetos al morir: la corrutina se sustituye por una vacía.
        [HarmonyPatch(typeof(Player), "DelayDropItems")]
        [HarmonyPrefix]
        private static bool MonsterNoDrop(Player __instance, ref IEnumerator __result)
        {
            if (__instance == null || !__instance.ai) return true;
            // An empty enumerator acts as a coroutine that finishes at once, so whatever starts it
            // still gets a valid IEnumerator.
            __result = new object[0].GetEnumerator();
            return false;
        }

        // Los monstruos tampoco ejecutan DelayThenTalkToDead.
        [HarmonyPatch(typeof(Player), "DelayThenTalkToDead")]
        [HarmonyPrefix]
        private static bool MonsterNoTalkToDead(Player __instance, ref IEnumerator __result)
        {
            if (__instance == null || !__instance.ai) return true;
            __result = new object[0].GetEnumerator();
            return false;
        }

        // Para monstruos, la muerte por RPC solo los marca como muertos y los saca de playersAlive.
        [HarmonyPatch(typeof(Player), "RPCA_PlayerDie")]
        [HarmonyPrefix]
        private static bool MonsterRpcDie(Player __instance)
        {
            if (__instance == null || !__instance.ai) return true;
            __instance.data.dead = true;
            // The player is not removed from any other list, and none of the game's death handling
            // runs for monsters.
            if (PlayerHandler.instance != null) PlayerHandler.instance.playersAlive.Remove(__instance);
            return false;
        }

        // El visor de muerte solo se muestra si el jugador local está muerto.
        [HarmonyPatch(typeof(UI_Feedback), "Die")]
        [HarmonyPrefix]
        private static bool DeathVisorOnlyIfLocalDead()
        {
            Player lp = Player.localPlayer;
            // The death visor is blocked whenever the local player exists and is alive; with no
            // local player or no data, it is shown as normal.
            if (lp != null && lp.data != null && !lp.data.dead)
            {
                Plugin.Log.LogInfo("Visor de muerte bloqueado: murió otro (monstruo/jugador), no tú");
                return false;
            }
            return true;
        }

        // Un NullReferenceException en Patrol() se descarta y devuelve false.
        [HarmonyPatch(typeof(Bot), "Patrol")]
        [HarmonyFinalizer]
        private static Exception PatrolNoCrash(Exception __exception, ref bool __result)
        {
            // Patrol reports false for that call, and the same exception will be swallowed again
            // on the next call if the cause remains.
            if (__exception is NullReferenceException) { __result = false; return null; }
            return __exception;
        }

        // ---------- IDLE PASIVO: el monstruo no busca jugador ----------
        [HarmonyPatch(typeof(Bot), "GetTargetPlayer")]
        [HarmonyPrefix]
        private static bool PassiveNoTarget(Bot __instance)
        {
            if (!PassiveWander.IsPassive(__instance)) return true;
            // The target is cleared and the game's own search is skipped, so a passive monster
            // keeps no target.
            __instance.targetPlayer = null;
            return false;
        }

        [HarmonyPatch(typeof(Bot), "LookForTarget")]
        [HarmonyPrefix]
        private static bool PassiveNoLook(Bot __instance, ref bool __result)
        {
            if (PassiveWander.IsPassive(__instance)) { __result = false; return false; }
            // INFIGHTING: si el monstruo está peleando con otro monstruo, cuenta como objetivo encontrado.
            if (Infighting.FightingMonster(__instance)) { __result = true; return false; }
            return true;
        }

        // Mientras pelea con otro monstruo no busca un objetivo mejor.
        [HarmonyPatch(typeof(Bot), "LookForBetterTarget")]
        [HarmonyPrefix]
        private static bool FightNoBetterTarget(Bot __instance)
        {
            return !Infighting.FightingMonster(__instance);
        }

        // Al abrir la consola se libera el cursor para poder clicar.
        [HarmonyPatch(typeof(CursorHandler), "Update")]
        [HarmonyPostfix]
        private static void FreeCursor()
        {
            // As a postfix this runs after the game's cursor logic every frame and overrides it
            // while the console is open.
            if (ConsoleUI.IsOpen)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
        }
    }
}
