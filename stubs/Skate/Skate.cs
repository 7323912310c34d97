// Stand-in for the CWSkate plug-in (not the real one): gives the local player a rocket skateboard whose wear runs down, under its config switches and dev tools that refill it.
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace CWSkate
{
    [BepInPlugin("cwskate", "CWSkate", "1.0.0")]
    public class SkatePlugin : BaseUnityPlugin
    {
        public static ConfigEntry<bool> WearEnabled, DevTools, DevInfiniteFuel, DevNoWear;
        static SkatePlugin() { Engine.Resetting += () => WearEnabled = DevTools = DevInfiniteFuel = DevNoWear = null; }

        void Awake()
        {
            WearEnabled = Config.Bind("Board", "WearEnabled", true, "The board wears out while ridden");
            DevTools = Config.Bind("Dev", "DevTools", false, "Enables the dev options below");
            DevInfiniteFuel = Config.Bind("Dev", "DevInfiniteFuel", false, "The rocket burns no fuel");
            DevNoWear = Config.Bind("Dev", "DevNoWear", false, "The board takes no wear");
        }

        // The local player gets a board once the match has one.
        void Update()
        {
            if (Player.localPlayer == null || BoardWear.LocalData() != null) return;
            var board = new GameObject("Skateboard");
            board.transform.SetParent(Player.localPlayer.transform, false);
            board.AddComponent<BoardWear>();
        }
    }

    // A board's state: wear 1 = new, 0 = broken; the rocket's fuel.
    public class BoardWear : MonoBehaviour
    {
        public const float MaxFuel = 100f;
        public float wear = 1f, fuel = MaxFuel;

        public static BoardWear LocalData()
        {
            foreach (BoardWear b in FindObjectsOfType<BoardWear>())
                if (Player.localPlayer != null && b.GetComponentInParent<Player>() == Player.localPlayer) return b;
            return null;
        }

        void Update()
        {
            if (SkatePlugin.WearEnabled.Value && !(SkatePlugin.DevTools.Value && SkatePlugin.DevNoWear.Value)) wear = Mathf.Max(0f, wear - 0.01f * Time.deltaTime);
            if (wear <= 0f) Destroy(gameObject);
        }
    }

    public static class DevTools
    {
        public static void SetWear(float wear) { BoardWear b = BoardWear.LocalData(); if (b != null) b.wear = wear; }
        public static void FillFuel() { BoardWear b = BoardWear.LocalData(); if (b != null) b.fuel = BoardWear.MaxFuel; }
    }
}
