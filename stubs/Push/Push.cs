// Stand-in for the Push plug-in (not the real one): a key that shoves the player in front of you, with its force and targets in its config.
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace Push
{
    [BepInPlugin("push", "Push", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public static ModConfig BoundConfig { get; private set; }

        void Awake()
        {
            BoundConfig = new ModConfig(Config);
            gameObject.AddComponent<Input.PushInput>();
        }
    }

    public class ModConfig
    {
        public ConfigEntry<float> pushForce;
        public ConfigEntry<bool> canPushMonsters, canPushPlayers;

        public ModConfig(ConfigFile cfg)
        {
            pushForce = cfg.Bind("Push", "pushForce", 5f, "Force of a push");
            canPushMonsters = cfg.Bind("Push", "canPushMonsters", false, "Monsters can be pushed");
            canPushPlayers = cfg.Bind("Push", "canPushPlayers", true, "Players can be pushed");
        }
    }
}

namespace Push.Input
{
    public class PushInput : MonoBehaviour
    {
        public const KeyCode Key = KeyCode.F;

        void Update()
        {
            if (GlobalInputHandler.CanTakeInput() && UnityEngine.Input.GetKeyDown(Key)) OnKeyDown();
        }

        // Shoves the first body within 3 m of the view, when it is a living player and players may be pushed.
        void OnKeyDown()
        {
            Player me = Player.localPlayer;
            ModConfig c = Plugin.BoundConfig;
            if (me == null || me.data.dead || MainCamera.instance == null || !c.canPushPlayers.Value) return;
            Transform cam = MainCamera.instance.transform;
            foreach (RaycastHit h in Physics.RaycastAll(cam.position, cam.forward, 3f, ~0, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance))
            {
                Player p = h.collider.GetComponentInParent<Player>();
                if (p == me) continue;
                if (p != null && !p.ai && !p.data.dead) p.CallTakeDamageAndAddForceAndFall(0f, cam.forward * c.pushForce.Value, 1f);
                return;
            }
        }
    }
}
