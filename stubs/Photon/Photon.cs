// Stand-in for Photon PUN (not the real networking library): one local client, no server; RPCs run locally,
// network instantiation copies prefabs through a prefab pool and hands out view ids.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key] { get => TryGetValue(key, out var v) ? v : null; set => base[key] = value; }
    }
}

namespace Photon.Realtime
{
    using ExitGames.Client.Photon;
    using Photon.Pun;

    public class Player
    {
        public Player(string nickName, int actorNumber) { NickName = nickName; ActorNumber = actorNumber; }
        public string NickName { get; set; }
        public int ActorNumber { get; }
        public bool IsLocal => this == PhotonNetwork.LocalPlayer;
        public Hashtable CustomProperties { get; } = new Hashtable();

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (var kv in propertiesToSet)
                if (kv.Value == null) CustomProperties.Remove(kv.Key); else CustomProperties[kv.Key] = kv.Value;
            return true;
        }
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public interface IPunPrefabPool
    {
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
    }

    public class DefaultPool : IPunPrefabPool
    {
        public Dictionary<string, GameObject> ResourceCache = new Dictionary<string, GameObject>();

        public GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation)
        {
            if (!ResourceCache.TryGetValue(prefabId, out var prefab) || prefab == null)
            {
                prefab = Resources.Load<GameObject>(prefabId);
                if (prefab == null) { Console.Error.WriteLine("DefaultPool failed to load \"" + prefabId + "\""); return null; }
                ResourceCache[prefabId] = prefab;
            }
            return UnityEngine.Object.Instantiate(prefab, position, rotation);
        }

        public void Destroy(GameObject gameObject) => UnityEngine.Object.Destroy(gameObject);
    }

    public static class PhotonNetwork
    {
        static int lastViewId;
        static PhotonNetwork() { Engine.Resetting += Reset; Reset(); }

        static void Reset()
        {
            InRoom = IsMasterClient = false;
            LocalPlayer = null;
            PrefabPool = new DefaultPool();
            lastViewId = 0;
        }

        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; }
        public static Player LocalPlayer { get; set; }
        public static IPunPrefabPool PrefabPool { get; set; }

        /// <summary>
        /// The group and data arguments are ignored and InRoom is not checked here, unlike PUN,
        /// which refuses outside a room and gives data to each PhotonView as InstantiationData.
        /// </summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            GameObject go = PrefabPool.Instantiate(prefabName, position, rotation);
            if (go == null) return null;
            // View ids here count up from 1 across all objects, while PUN allocates them per
            // player from ranges tied to the actor number.
            foreach (var v in go.GetComponentsInChildren<PhotonView>(true)) { v.ViewID = ++lastViewId; v.Owner = LocalPlayer; }
            return go;
        }

        public static void Destroy(GameObject targetGo) => PrefabPool.Destroy(targetGo);
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID { get; set; }
        public Player Owner { get; set; }
        public bool IsMine => Owner == PhotonNetwork.LocalPlayer;

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            // No other clients: only targets that include this one run, at once.
            bool local = target == RpcTarget.MasterClient ? PhotonNetwork.IsMasterClient
                : target != RpcTarget.Others && target != RpcTarget.OthersBuffered;
            if (!local) return;
            parameters ??= new object[0];
            foreach (var c in gameObject.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!ReferenceEquals(c.gameObject, gameObject)) continue;
                MethodInfo m = null;
                // Any method with this name and argument count matches, marked [PunRPC] or not,
                // unlike PUN, which calls only methods carrying that attribute.
                for (Type t = c.GetType(); t != null && m == null; t = t.BaseType)
                    foreach (var x in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (x.Name == methodName && x.GetParameters().Length == parameters.Length) { m = x; break; }
                try { m?.Invoke(c, parameters); }
                catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
            }
        }
    }
}
