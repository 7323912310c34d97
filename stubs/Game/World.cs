// Stand-in for the game's world and systems (not the real game): level (its NavMesh off the surface) and surface state, room money, camera, input and cursor gates, interactables, mirrors, shader swap, the plug-in attribute, the debug console.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class Level : MonoBehaviour
{
    public static Level currentLevel;
    public Transform[] patrolPoints; // none on the surface
    NavMeshDataInstance nav; // the level's own NavMesh over its floors, there only off the surface
    void Awake() { currentLevel = this; }

    void Update()
    {
        if (PhotonGameLobbyHandler.IsSurface != nav.valid) return;
        if (nav.valid) { NavMesh.RemoveNavMeshData(nav); return; }
        var area = new Bounds(Vector3.zero, Vector3.one * 400f);
        var sources = new List<NavMeshBuildSource>();
        NavMeshBuilder.CollectSources(area, ~(1 << LayerMask.NameToLayer("Player")), NavMeshCollectGeometry.PhysicsColliders, 0, new List<NavMeshBuildMarkup>(), sources);
        nav = NavMesh.AddNavMeshData(NavMeshBuilder.BuildNavMeshData(NavMesh.GetSettingsByID(0), sources, area, Vector3.zero, Quaternion.identity));
    }
}

public class PhotonGameLobbyHandler : MonoBehaviour
{
    public static bool IsSurface;
    static PhotonGameLobbyHandler() { Engine.Resetting += () => IsSurface = false; }
}

public class SurfaceNetworkHandler : MonoBehaviour
{
    public static RoomStatsHolder RoomStats; // null off the surface
    static SurfaceNetworkHandler() { Engine.Resetting += () => RoomStats = null; }
}

public class RoomStatsHolder
{
    public int Money;
    public void AddMoney(int amount) { Money += amount; }
    public void RemoveMoney(int amount) { Money -= amount; }
}

public class HelperFunctions
{
    public enum LayerType { All }

    // First hit of the map on the segment from..to (default hit: nothing); bodies on the Player layer don't block it.
    public static RaycastHit LineCheck(Vector3 from, Vector3 to, LayerType layerType) =>
        Physics.RaycastAll(from, to - from, Vector3.Distance(from, to), ~(1 << LayerMask.NameToLayer("Player")), QueryTriggerInteraction.Ignore)
            .OrderBy(h => h.distance).FirstOrDefault();
}

// Follows the local player's head and look direction.
public class MainCamera : MonoBehaviour
{
    public static MainCamera instance;
    void Awake() { instance = this; }

    void Update()
    {
        Player p = Player.localPlayer;
        if (p == null) return;
        transform.position = p.HeadPosition();
        if (p.data.lookDirection.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(p.data.lookDirection);
    }
}

public class GlobalInputHandler : MonoBehaviour
{
    // Gameplay input is off while the debug console is open.
    public static bool CanTakeInput()
    {
        Zorro.Core.CLI.DebugUIHandler d = FindObjectOfType<Zorro.Core.CLI.DebugUIHandler>();
        return d == null || !d.IsOpen;
    }
}

// Locks and hides the cursor while gameplay takes input.
public class CursorHandler : MonoBehaviour
{
    void Update()
    {
        bool play = GlobalInputHandler.CanTakeInput();
        Cursor.lockState = play ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !play;
    }
}

public class Interactable : MonoBehaviour
{
    public string hoverText;
    public virtual void Interact(Player player) { }
}

public class Mirror : MonoBehaviour { }
public class MirrorToggler : MonoBehaviour { }
public class PlayerCustomizer : MonoBehaviour { }

// Swaps the shader of its renderers' materials from `from` (or any of fromList) to `to`.
public class ChangeShaderOnObjectSpawn : MonoBehaviour
{
    public Shader from, to;
    public Shader[] fromList = new Shader[0];

    void Start()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            foreach (Material m in r.sharedMaterials)
                if (m != null && (m.shader == from || Array.IndexOf(fromList, m.shader) >= 0)) m.shader = to;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class ContentWarningPlugin : Attribute
{
    public string ID, Version;
    public bool VanillaCompatible;
    public ContentWarningPlugin(string id, string version, bool vanillaCompatible) { ID = id; Version = version; VanillaCompatible = vanillaCompatible; }
}

namespace Zorro.Core.CLI
{
    public class DebugUIHandler : MonoBehaviour
    {
        public bool IsOpen;
        public void Hide() { IsOpen = false; }
    }
}
