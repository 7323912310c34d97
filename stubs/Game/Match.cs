// Stand-in only (no game counterpart): builds the surface match the example plays — room, two players with ragdolls and visors, camera, overlay, item database.
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Match
{
    // Bone, parent, local offset, bodypart type.
    static readonly (string name, string parent, float x, float y, BodypartType type)[] Bones =
    {
        ("Hip", null, 0f, 1f, BodypartType.Hip), ("Spine", "Hip", 0f, 0.2f, BodypartType.Belly),
        ("Torso", "Spine", 0f, 0.25f, BodypartType.Torso), ("Neck", "Torso", 0f, 0.25f, BodypartType.Neck),
        ("Head", "Neck", 0f, 0.15f, BodypartType.Head),
        ("Arm_L", "Torso", -0.25f, 0.15f, BodypartType.UpperLeftArm), ("Elbow_L", "Arm_L", -0.25f, 0f, BodypartType.LowerLeftArm),
        ("Hand_L", "Elbow_L", -0.25f, 0f, BodypartType.LeftHand),
        ("Arm_R", "Torso", 0.25f, 0.15f, BodypartType.UpperRightArm), ("Elbow_R", "Arm_R", 0.25f, 0f, BodypartType.LowerRightArm),
        ("Hand_R", "Elbow_R", 0.25f, 0f, BodypartType.RightHand),
        ("Leg_L", "Hip", -0.12f, -0.05f, BodypartType.UpperLeftLeg), ("Knee_L", "Leg_L", 0f, -0.45f, BodypartType.LowerLeftLeg),
        ("Foot_L", "Knee_L", 0f, -0.45f, BodypartType.LeftFoot),
        ("Leg_R", "Hip", 0.12f, -0.05f, BodypartType.UpperRightLeg), ("Knee_R", "Leg_R", 0f, -0.45f, BodypartType.LowerRightLeg),
        ("Foot_R", "Knee_R", 0f, -0.45f, BodypartType.RightFoot),
    };

    public static void Start()
    {
        var me = new Photon.Realtime.Player("Jugador1", 1);
        var other = new Photon.Realtime.Player("Jugador2", 2);
        PhotonNetwork.InRoom = true;
        PhotonNetwork.IsMasterClient = true;
        PhotonNetwork.LocalPlayer = me;
        PhotonGameLobbyHandler.IsSurface = true;
        SurfaceNetworkHandler.RoomStats = new RoomStatsHolder { Money = 500 };

        var ground = new GameObject("Ground");
        Collider floor = ground.AddComponent<Collider>();
        floor.center = new Vector3(0f, -0.5f, 0f);
        floor.size = new Vector3(200f, 1f, 200f);
        new GameObject("Level").AddComponent<Level>();
        new GameObject("PlayerHandler").AddComponent<PlayerHandler>();
        new GameObject("UI_Feedback").AddComponent<UI_Feedback>();
        new GameObject("CursorHandler").AddComponent<CursorHandler>();
        Items();
        MonsterPrefabs.Build();
        Customizer.Make();
        ShopStand.Build();

        Player p1 = MakePlayer(me, 1001, Vector3.zero, new Color(1f, 0.5f, 0f));
        Player p2 = MakePlayer(other, 2001, new Vector3(3f, 0f, 2f), new Color(0f, 0.8f, 1f));
        Player.localPlayer = p1;
        foreach (Player p in new[] { p1, p2 }) { PlayerHandler.instance.players.Add(p); PlayerHandler.instance.playersAlive.Add(p); }

        var cam = new GameObject("MainCamera");
        cam.AddComponent<Camera>();
        cam.AddComponent<MainCamera>();
        cam.transform.position = p1.HeadPosition();

        SceneManager.LoadScene("SurfaceScene"); // the scene's objects are in place when it reports loaded
    }

    static void Items()
    {
        var db = ScriptableObject.CreateInstance<ItemDatabase>();
        db.name = "ItemDatabase";
        db.Objects = new[]
        {
            NewItem(1, "Flashlight", true, true, 20, ShopItemCategory.Lights),
            NewItem(2, "Camera", true, true, 100, ShopItemCategory.Gadgets),
            NewItem(3, "Defibrillator", true, true, 150, ShopItemCategory.Medical),
            NewItem(4, "Skull", false, true, 0, ShopItemCategory.Invalid),
            NewItem(5, "Gold Bar", false, true, 0, ShopItemCategory.Invalid),
            NewItem(6, "Debug Cube", false, false, 0, ShopItemCategory.Invalid),
        };
        Resources.Add("ItemDatabase", db);
    }

    internal static Item NewItem(int id, string name, bool purchasable, bool spawnable, int price, ShopItemCategory category)
    {
        var it = ScriptableObject.CreateInstance<Item>();
        it.name = name;
        it.id = id;
        it.displayName = name;
        it.purchasable = purchasable;
        it.spawnable = spawnable;
        it.price = price;
        it.Category = category;
        return it;
    }

    // Built inactive, then switched on, so every component wakes with its references in place.
    internal static Player MakePlayer(Photon.Realtime.Player owner, int viewId, Vector3 pos, Color visorColor)
    {
        int layer = LayerMask.NameToLayer("Player");
        var go = new GameObject("Player") { layer = layer };
        go.SetActive(false);
        go.transform.position = pos;
        Player p = go.AddComponent<Player>();
        PhotonView view = go.AddComponent<PhotonView>();
        view.Owner = owner;
        view.ViewID = viewId;

        var rig = new GameObject("Rig") { layer = layer };
        rig.transform.SetParent(go.transform, false);
        var bones = new Dictionary<string, Transform>();
        var order = new List<Transform>();
        foreach (var b in Bones)
        {
            var bone = new GameObject(b.name) { layer = layer };
            bone.transform.SetParent(b.parent == null ? rig.transform : bones[b.parent], false);
            bone.transform.localPosition = new Vector3(b.x, b.y, 0f);
            Rigidbody rb = bone.AddComponent<Rigidbody>();
            rb.isKinematic = b.parent != null; // the hip carries the rest of the body
            bone.AddComponent<Collider>().size = Vector3.one * 0.2f;
            Bodypart part = bone.AddComponent<Bodypart>();
            part.bodypartType = b.type;
            part.rig = rb;
            bones[b.name] = bone.transform;
            order.Add(bone.transform);
        }

        var body = new GameObject("BasicBody") { layer = layer };
        body.transform.SetParent(rig.transform, false);
        SkinnedMeshRenderer skin = body.AddComponent<SkinnedMeshRenderer>();
        skin.bones = order.ToArray();
        skin.rootBone = bones["Hip"];
        skin.sharedMaterial = new Material(Shader.Find("Standard"));

        var visorGo = new GameObject("Visor") { layer = layer };
        visorGo.transform.SetParent(bones["Head"], false);
        visorGo.transform.localPosition = new Vector3(0f, 0.05f, 0.12f);
        MeshRenderer visorRenderer = visorGo.AddComponent<MeshRenderer>();
        visorRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
        var faceGo = new GameObject("Face");
        faceGo.transform.SetParent(visorGo.transform, false);
        TextMeshPro face = faceGo.AddComponent<TextMeshPro>();
        face.text = ":)";
        PlayerVisor visor = visorGo.AddComponent<PlayerVisor>();
        visor.visorRenderer = visorRenderer;
        visor.visorFaceText = face;
        visor.visorColor = new VisorColor { Value = visorColor, IsSome = true };

        var animator = new GameObject("Animator");
        animator.transform.SetParent(go.transform, false);

        p.refs.view = view;
        p.refs.ragdoll = go.AddComponent<PlayerRagdoll>();
        p.refs.controller = go.AddComponent<PlayerController>();
        go.AddComponent<PlayerItems>();
        p.refs.visor = visor;
        p.refs.rigRoot = rig;
        p.refs.bodyMeshRenderer = skin;
        p.refs.animatorTransform = animator.transform;
        p.refs.headPos = bones["Head"];
        go.SetActive(true);
        return p;
    }
}
