// Stand-in for the game's player code (not the real game): health, death and revival through the player's view, ragdoll of bodyparts, visor, held item, player lists, death overlay.
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player localPlayer;
    public PlayerData data = new PlayerData();
    public PlayerInput input = new PlayerInput();
    public PlayerRefs refs = new PlayerRefs();
    public bool ai;

    public class PlayerData
    {
        public static float maxHealth = 100f;
        public float health = 100f;
        public bool dead, talkingToDead;
        public ItemInstance currentItem;
        public int selectedItemSlot = -1;
        public Vector3 lookDirection = Vector3.forward, movementVector;
        public bool isGrounded = true, isCrouching, isSprinting, staminaDepleated;
        public bool hookedIntoTerminal, isInCostomizeTerminal, isInTitleCardTerminal;
        public float currentStamina = 10f, fallTime, sinceGrounded, microphoneValue;
        public float maxOxygen = 500f, remainingOxygen = 500f;
    }

    public class PlayerInput
    {
        public Vector2 movementInput;
        public bool clickIsPressed, clickWasPressed, jumpWasPressed;
        // The only device here is the stand-in keyboard; other fields keep what the host put there.
        public void SampeInput() { jumpWasPressed = Input.GetKeyDown(KeyCode.Space); }
        public void ResetInput() { movementInput = Vector2.zero; clickIsPressed = clickWasPressed = jumpWasPressed = false; }
    }

    public bool IsLocal => !ai && (refs.view != null ? refs.view.IsMine : this == localPlayer);

    void Start()
    {
        PlayerHandler h = PlayerHandler.instance;
        if (ai) return; // monsters' bodies are not in the player lists
        if (h != null && !h.players.Contains(this)) h.players.Add(this);
        if (h != null && !data.dead && !h.playersAlive.Contains(this)) h.playersAlive.Add(this);
    }

    void OnDestroy()
    {
        PlayerHandler h = PlayerHandler.instance;
        if (h != null) { h.players.Remove(this); h.playersAlive.Remove(this); }
    }

    void Update()
    {
        if (!IsLocal) return;
        if (HasLockedInput() || !GlobalInputHandler.CanTakeInput()) input.ResetInput();
        else input.SampeInput();
    }

    public bool HasLockedInput() => data.hookedIntoTerminal || data.isInCostomizeTerminal || data.isInTitleCardTerminal;

    public Vector3 Center()
    {
        Bodypart hip = refs.ragdoll != null ? refs.ragdoll.GetBodypart(BodypartType.Hip) : null;
        return hip != null ? hip.transform.position : transform.position;
    }

    public Vector3 HeadPosition() => refs.headPos != null ? refs.headPos.position : Center();

    // Turns the player to face rot (flattened) and moves it so its hip lands on pos, at rest.
    public void Teleport(Vector3 pos, Vector3 rot)
    {
        Vector3 flat = new Vector3(rot.x, 0f, rot.z);
        if (flat.sqrMagnitude > 1e-6f) { transform.rotation = Quaternion.LookRotation(flat); data.lookDirection = rot.normalized; }
        transform.position += pos - Center();
        foreach (Rigidbody rb in GetComponentsInChildren<Rigidbody>(true)) rb.velocity = Vector3.zero;
    }

    public void CallTakeDamage(float damage) => refs.view.RPC("RPCA_TakeDamage", RpcTarget.All, damage);
    public void CallTakeDamageAndTase(float damage, float taseTime) => refs.view.RPC("RPCA_TakeDamageAndTase", RpcTarget.All, damage, taseTime);
    public void CallTakeDamageAndAddForceAndFall(float damage, Vector3 force, float fallTime) =>
        refs.view.RPC("RPCA_TakeDamageAndAddForceAndFall", RpcTarget.All, damage, force, fallTime);

    // Damage, push and fall fade linearly from full at pos to nothing at range.
    public void CallTakeDamageAndAddForceAndFallWithFallof(float damage, Vector3 force, float fallTime, Vector3 pos, float range)
    {
        float k = range > 0f ? Mathf.Clamp01(1f - Vector3.Distance(Center(), pos) / range) : 1f;
        if (k > 0f) refs.view.RPC("RPCA_TakeDamageAndAddForceAndFall", RpcTarget.All, damage * k, force * k, fallTime * k);
    }

    [PunRPC] void RPCA_TakeDamage(float damage) => TakeDamage(damage);
    [PunRPC] void RPCA_TakeDamageAndTase(float damage, float taseTime) { TakeDamage(damage); refs.ragdoll.Fall(taseTime); }
    [PunRPC]
    void RPCA_TakeDamageAndAddForceAndFall(float damage, Vector3 force, float fallTime)
    {
        TakeDamage(damage);
        refs.ragdoll.AddForce(force, ForceMode.VelocityChange);
        refs.ragdoll.Fall(fallTime);
    }

    public void TakeDamage(float damage)
    {
        if (data.dead) return;
        data.health -= damage;
        if (data.health <= 0f) { data.health = 0f; Die(); }
    }

    public void Die() { if (!data.dead) CallDie(); }
    public void CallDie() => refs.view.RPC("RPCA_PlayerDie", RpcTarget.All);
    public static void KillLocal() { if (localPlayer != null) localPlayer.Die(); }

    [PunRPC]
    public void RPCA_PlayerDie()
    {
        if (data.dead) return;
        data.dead = true;
        data.health = 0f;
        if (PlayerHandler.instance != null) PlayerHandler.instance.playersAlive.Remove(this);
        if (refs.visor != null) refs.visor.Dead();
        StartCoroutine(DelayDropItems());
        StartCoroutine(DelayThenTalkToDead());
        if (UI_Feedback.instance != null) UI_Feedback.instance.Die(); // on any death, not only the local one
    }

    public void CallRevive() => refs.view.RPC("RPCA_PlayerRevive", RpcTarget.All);

    [PunRPC]
    public void RPCA_PlayerRevive()
    {
        data.dead = data.talkingToDead = false;
        data.health = PlayerData.maxHealth;
        data.remainingOxygen = data.maxOxygen;
        data.currentStamina = refs.controller != null ? refs.controller.maxStamina : data.currentStamina;
        data.staminaDepleated = false;
        data.fallTime = 0f;
        PlayerHandler h = PlayerHandler.instance;
        if (h != null && !h.playersAlive.Contains(this)) h.playersAlive.Add(this);
        if (IsLocal && UI_Feedback.instance != null) UI_Feedback.instance.Revive();
    }

    // The held item drops where the body lies.
    IEnumerator DelayDropItems()
    {
        yield return new WaitForSeconds(1f);
        ItemInstance it = data.currentItem;
        if (it == null || it.item == null) yield break;
        RequestCreatePickup(it.item, it.instanceData, Center(), Quaternion.identity);
        PlayerItems items = GetComponentInChildren<PlayerItems>(true);
        if (items != null) items.Unequip(); else data.currentItem = null;
    }

    // After a while a dead player talks on the dead channel.
    IEnumerator DelayThenTalkToDead()
    {
        yield return new WaitForSeconds(3f);
        if (data.dead) data.talkingToDead = true;
    }

    public void RequestCreatePickup(Item item, ItemInstanceData instanceData, Vector3 pos, Quaternion rot)
    {
        var go = new GameObject(item.name) { layer = LayerMask.NameToLayer("Interactable") };
        go.transform.position = pos;
        go.transform.rotation = rot;
        go.AddComponent<Collider>().size = Vector3.one * 0.3f;
        ItemPickup pickup = go.AddComponent<ItemPickup>();
        pickup.item = item;
        pickup.instanceData = instanceData;
    }
}

public class PlayerRefs
{
    public PhotonView view;
    public PlayerController controller;
    public PlayerRagdoll ragdoll;
    public PlayerVisor visor;
    public GameObject rigRoot;
    public SkinnedMeshRenderer bodyMeshRenderer;
    public Transform animatorTransform, headPos;
}

public enum BodypartType
{
    Hip, Belly, Torso, Neck, Head, UpperLeftArm, LowerLeftArm, LeftHand, UpperRightArm, LowerRightArm, RightHand,
    UpperLeftLeg, LowerLeftLeg, LeftFoot, UpperRightLeg, LowerRightLeg, RightFoot
}

public class Bodypart : MonoBehaviour
{
    public BodypartType bodypartType;
    public Rigidbody rig;
}

// Bodyparts in hierarchy order (ids are indices); velocity decays with drag, a fall counts down.
public class PlayerRagdoll : MonoBehaviour
{
    public List<Bodypart> bodypartList = new List<Bodypart>();
    public float drag = 2f;
    Player player;

    Player P => player != null ? player : player = GetComponentInParent<Player>();
    List<Bodypart> Parts()
    {
        if (bodypartList.Count == 0) bodypartList.AddRange(GetComponentsInChildren<Bodypart>(true));
        return bodypartList;
    }

    public Bodypart GetBodypart(BodypartType type) => Parts().Find(b => b != null && b.bodypartType == type);
    public Bodypart GetBodypartFromID(int id) => id >= 0 && id < Parts().Count ? Parts()[id] : null;

    public void AddForce(Vector3 force, ForceMode mode)
    {
        Vector3 dv = mode == ForceMode.VelocityChange || mode == ForceMode.Impulse ? force : force * Time.deltaTime;
        foreach (Bodypart b in Parts()) if (b != null && b.rig != null) b.rig.velocity += dv;
    }

    public void CallFall(float seconds) => Fall(seconds);
    public void Fall(float seconds) => P.data.fallTime = Mathf.Max(P.data.fallTime, seconds);

    void Update()
    {
        Player.PlayerData d = P.data;
        if (d.fallTime > 0f) d.fallTime = Mathf.Max(0f, d.fallTime - Time.deltaTime);
        float k = Mathf.Clamp01(1f - drag * Time.deltaTime);
        foreach (Bodypart b in Parts()) if (b != null && b.rig != null) b.rig.velocity *= k;
    }
}

/// <summary>
/// The controller here holds only tuning numbers and nothing reads input or moves the body, unlike
/// the game's PlayerController, which drives the player's movement, jumping and stamina.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public float movementForce = 10f, jumpImpulse = 7f, maxStamina = 10f;
}

// Keeps the held item in front of the head; the HUD name comes from the held item's data.
public class PlayerItems : MonoBehaviour
{
    public string heldItemName;
    Player player;
    Player P => player != null ? player : player = GetComponentInParent<Player>();

    void FixedUpdate()
    {
        ItemInstance it = P.data.currentItem;
        if (!ReferenceEquals(it, null)) it.transform.position = P.HeadPosition() + P.data.lookDirection * 0.5f;
    }

    void Update()
    {
        ItemInstance it = P.data.currentItem;
        heldItemName = ReferenceEquals(it, null) ? null : it.item.name;
    }

    public void Unequip()
    {
        ItemInstance it = P.data.currentItem;
        P.data.currentItem = null;
        P.data.selectedItemSlot = -1;
        if (!ReferenceEquals(it, null)) Destroy(it.gameObject);
    }
}

public struct VisorColor
{
    public Color Value;
    public bool IsSome;
}

// Face text and emissive visor; it goes dark through its player's death and lights up again on revival.
public class PlayerVisor : MonoBehaviour
{
    public TMP_Text visorFaceText;
    public Renderer visorRenderer;
    public VisorColor visorColor;
    public bool m_playedDeadAnim;
    Material m_material;
    string face;
    Player player;

    Color Lit => visorColor.IsSome ? visorColor.Value : Color.white;

    void Awake()
    {
        player = GetComponentInParent<Player>();
        if (visorRenderer != null) m_material = visorRenderer.sharedMaterial;
        if (visorFaceText != null) face = visorFaceText.text;
        if (m_material != null) m_material.SetColor("_EmissionColor", Lit);
    }

    void Update()
    {
        if (player == null) return;
        if (!player.data.dead && m_playedDeadAnim)
        {
            m_playedDeadAnim = false;
            if (m_material != null) m_material.SetColor("_EmissionColor", Lit);
            if (visorFaceText != null) visorFaceText.text = face;
        }
    }

    internal void Dead() { if (!m_playedDeadAnim && isActiveAndEnabled) { m_playedDeadAnim = true; StartCoroutine(DeadAnim()); } }

    IEnumerator DeadAnim()
    {
        if (visorFaceText != null) visorFaceText.text = "";
        for (float t = 0f; t < 1f; t += Time.deltaTime)
        {
            if (m_material != null) m_material.SetColor("_EmissionColor", Color.Lerp(Lit, Color.black, t));
            yield return null;
        }
        if (m_material != null) m_material.SetColor("_EmissionColor", Color.black);
    }
}

public class PlayerHandler : MonoBehaviour
{
    public static PlayerHandler instance;
    public List<Player> players = new List<Player>();
    public List<Player> playersAlive = new List<Player>();
    void Awake() { instance = this; }
}

// The death overlay is a flag here.
public class UI_Feedback : MonoBehaviour
{
    public static UI_Feedback instance;
    public bool deathVisor;
    void Awake() { instance = this; }
    public void Die() { deathVisor = true; }
    public void Revive() { deathVisor = false; }
}
