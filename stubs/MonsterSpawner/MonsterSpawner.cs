// Stand-in for the MonsterSpawnerMod plug-in (not the real one): an on-screen list of the game's monsters (entries marked unused left out) with a button to spawn each in front of you and one to kill every monster.
using System.Linq;
using BepInEx;
using Photon.Pun;
using UnityEngine;

namespace MonsterSpawnerMod
{
    [BepInPlugin("com.monsterspawner.gui", "MonsterSpawner", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public class Monster
        {
            public string id, name, description;
            public int danger;
            public bool unused;
            public Monster(string id, string name, string description, int danger, bool unused)
            {
                this.id = id; this.name = name; this.description = description; this.danger = danger; this.unused = unused;
            }
        }

        Monster[] allMonsters =
        {
            new Monster("Mouthe", "Mouthe", "Drags you away", 5, false), new Monster("Wallo", "Wallo", "Walks the walls", 4, false),
            new Monster("Toolkit_Wisk", "Wisk", "A toolkit", 3, false), new Monster("BigSlap", "Big Slap", "Cut from the game", 6, true),
            new Monster("Zombie", "Zombie", "Cut from the game", 2, true),
        };
        Monster[] filtered;

        void Awake() => RefreshFiltered();

        void RefreshFiltered() => filtered = allMonsters.Where(m => !m.unused).ToArray();

        void OnGUI()
        {
            foreach (Monster m in filtered)
                if (GUILayout.Button(m.name) && MainCamera.instance != null)
                {
                    Transform cam = MainCamera.instance.transform;
                    PhotonNetwork.Instantiate(m.id, cam.position + cam.forward * 5f, Quaternion.LookRotation(-cam.forward));
                }
            if (GUILayout.Button("Kill all"))
                foreach (Bot b in FindObjectsOfType<Bot>()) DestroyGO(b.transform.root.gameObject);
        }

        void DestroyGO(GameObject go) => PhotonNetwork.Destroy(go);
    }
}
