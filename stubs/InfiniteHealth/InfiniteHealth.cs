// Stand-in for the Infinite Health plug-in (not the real one): keeps the local player's health full each frame.
using BepInEx;

namespace InfiniteHealth
{
    [BepInPlugin("infinitehealth", "InfiniteHealth", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        void Update()
        {
            Player p = Player.localPlayer;
            if (p != null && p.data != null) p.data.health = Player.PlayerData.maxHealth;
        }
    }
}
