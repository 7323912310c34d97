// Stand-in for the CWRepoMonsters plug-in (not the real one): a catalogue of extra monsters built on the game's monster bodies, spawned, cleared and sent in hordes over the network.
using System.Collections.Generic;
using BepInEx;
using Photon.Pun;
using UnityEngine;

namespace CWRepoMonsters
{
    [BepInPlugin("cwrepomonsters", "CWRepoMonsters", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        public static MonsterCache Cache;
        static Plugin() { Engine.Resetting += () => { Cache = null; MonsterNet.Instance = null; }; }

        void Awake()
        {
            Cache = new MonsterCache();
            MonsterNet.Instance = new MonsterNet();
        }
    }

    public class MonsterDef
    {
        public string Id, Name, Body; // Body: the game prefab it is built on
        public MonsterDef(string id, string name, string body) { Id = id; Name = name; Body = body; }
    }

    public class MonsterCache
    {
        public List<MonsterDef> Monsters = new List<MonsterDef>
        {
            new MonsterDef("hunter", "Hunter", "Mouthe"), new MonsterDef("bigslime", "Big Slime", "BigSlap"),
            new MonsterDef("spider", "Spider", "Wallo"), new MonsterDef("clown", "Clown", "Toolkit_Wisk"),
        };
    }

    // Marks a monster this plug-in spawned.
    public class RepoMonster : MonoBehaviour
    {
        public string Id;
    }

    public class MonsterNet
    {
        public static MonsterNet Instance;
        public const int HordeSize = 5;

        public void RequestSpawn(int index, Vector3 pos, float yaw, float spread) => Spawn(index, pos, yaw, spread);

        GameObject Spawn(int index, Vector3 pos, float yaw, float spread)
        {
            MonsterDef def = Plugin.Cache.Monsters[index];
            Vector2 r = Random.insideUnitCircle * spread;
            GameObject go = PhotonNetwork.Instantiate(def.Body, pos + new Vector3(r.x, 0f, r.y), Quaternion.Euler(0f, yaw, 0f));
            if (go != null) go.AddComponent<RepoMonster>().Id = def.Id;
            return go;
        }

        public void RequestClear(Vector3 center, float radius)
        {
            foreach (RepoMonster m in Object.FindObjectsOfType<RepoMonster>())
                if (Vector3.Distance(m.transform.position, center) <= radius) PhotonNetwork.Destroy(m.gameObject);
        }

        // Monsters come from all sides, 15 m around the local player, and run at it.
        public void RequestHorde()
        {
            Player target = Player.localPlayer;
            for (int i = 0; i < HordeSize; i++)
            {
                Vector3 at = target.Center() + Quaternion.Euler(0f, i * 360f / HordeSize, 0f) * Vector3.forward * 15f;
                GameObject go = Spawn(i % Plugin.Cache.Monsters.Count, at, i * 360f / HordeSize + 180f, 0f);
                Bot b = go != null ? go.GetComponent<Bot>() : null;
                if (b == null) continue;
                b.SetTargetPlayer(target);
                b.WorldMoveTo(target.Center());
                b.Run();
            }
        }
    }
}
