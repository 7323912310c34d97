// Stand-in for the MortalEnemies plug-in (not the real one): puts a Mortality health pool on each monster as it starts; damage to it kills the monster at zero.
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace MortalEnemies
{
    [BepInPlugin("mortalenemies", "MortalEnemies", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        void Awake() => new Harmony("mortalenemies").Patch(AccessTools.Method(typeof(Bot), "Start"), postfix: new HarmonyMethod(typeof(Plugin), nameof(AddMortality)));

        static void AddMortality(Bot __instance)
        {
            GameObject root = __instance.transform.root.gameObject;
            if (root.GetComponentInChildren<Mortality>(true) == null) root.AddComponent<Mortality>();
        }
    }

    public class Mortality : MonoBehaviour
    {
        public float MaxHealth { get; set; } = 100f;
        public float Health { get; set; } = 100f;

        public void Damage(float amount)
        {
            Health -= amount;
            Player p = GetComponentInParent<Player>();
            if (Health <= 0f && p != null) p.Die();
        }
    }
}
