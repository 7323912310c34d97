// Stand-in only (no game counterpart): the match's monster prefabs in Resources (ragdoll Players with ai, Bot, PhotonView, NavMeshAgent and their Bot_ parts), the mime and the snail thrower, the round spawner listing some, the bot list.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.AI;

public static class MonsterPrefabs
{
    public static void Build()
    {
        new GameObject("BotHandler").AddComponent<BotHandler>();
        var made = new List<GameObject>();
        GameObject Monster(string name)
        {
            // A body built as a player's (no owner yet: Instantiate gives its view one), driven by a Bot.
            Player p = Match.MakePlayer(null, 0, Vector3.zero, Color.white);
            p.ai = true;
            p.name = name;
            p.gameObject.AddComponent<Bot>();
            p.gameObject.AddComponent<NavMeshAgent>();
            Object.DestroyImmediate(p.refs.controller); // walked by its Bot, not by a player's controller
            p.refs.controller = null;
            made.Add(p.gameObject);
            return p.gameObject;
        }

        GameObject mouthe = Monster("Mouthe"), wallo = Monster("Wallo"), wisk = Monster("Toolkit_Wisk");
        mouthe.AddComponent<Bot_Drag>();
        wallo.AddComponent<Bot_Chase>();
        Monster("BigSlap").AddComponent<Bot_Chase>();
        GameObject mime = Monster("Mime");
        mime.AddComponent<BlinkRenderer>();
        mime.AddComponent<Bot_Chase>();
        Monster("SnailSpawner").AddComponent<Attacks_SnailSpawner>();
        Monster("Infiltrator2").AddComponent<Bot_Infiltrator>();
        Monster("Angler").AddComponent<Bot_Angler>();
        Monster("AnglerMimic").AddComponent<DefaultNamespace.Bot_AnglerMimic>();
        Monster("Ghost").AddComponent<Bot_Ghost>();

        // The toolkit's rig is its Visual, with a visp in each hand.
        wisk.GetComponent<Player>().refs.rigRoot.name = "Visual";
        foreach (Bodypart b in wisk.GetComponentsInChildren<Bodypart>(true))
            if (b.bodypartType == BodypartType.LeftHand || b.bodypartType == BodypartType.RightHand)
            {
                var visp = new GameObject("Visp");
                visp.transform.SetParent(b.transform, false);
                visp.AddComponent<MeshRenderer>();
            }

        var spawner = new GameObject("InfiltratorSpawner");
        spawner.AddComponent<PhotonView>();
        spawner.AddComponent<InfiltratorSpawner>();
        var round = new GameObject("RoundSpawner");
        round.AddComponent<RoundSpawner>().possibleSpawns = new[] { mouthe, wallo, wisk };
        made.Add(spawner);
        made.Add(round);
        foreach (GameObject go in made) Resources.Add(go.name, go);
    }
}
