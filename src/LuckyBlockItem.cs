using HarmonyLib;
using Photon.Pun;
using UnityEngine;

/// <summary>Phantom-item edition entry point (LuckyBlockMode.PrivateServer). The active edition is
/// ModeManager.CurrentEdition — LuckyBlock.cs still holds the public valuable.</summary>
public class LuckyBlockItem : MonoBehaviour
{
    private bool _isLucky;
    internal bool _consumed;
    private bool _activatedLocal;
    private PhysGrabObject _grab;
    private PhotonView _view;

    internal bool IsLucky => _isLucky;

    private void Awake()
    {
        RandomEventRoller.Init();
        _grab = GetComponent<PhysGrabObject>() ?? GetComponentInParent<PhysGrabObject>();
        _view = GetComponent<PhotonView>() ?? GetComponentInParent<PhotonView>();
    }

    // Marks the item lucky here and, buffered, on every other client.
    internal void SetLucky()
    {
        MakeLucky();
        // OthersBuffered lets clients joining later also get the skin; view ID 0 is unassigned so
        // no RPC is sent.
        if (SemiFunc.IsMultiplayer() && _view != null && _view.ViewID != 0)
            _view.RPC("SetLuckyRPC", RpcTarget.OthersBuffered);
    }

    [PunRPC]
    private void SetLuckyRPC() { MakeLucky(); }

    private void MakeLucky()
    {
        _isLucky = true;
        // Scale 1/6, unlike the valuable's 1.
        LuckyBlockSkin.Apply(gameObject, 1f / 6f);
    }

    // Open = grabbed + input. Gated by edition (private only).
    private void Update()
    {
        if (!_isLucky || _activatedLocal || _grab == null) return;
        // Gate by edition: inert outside the private edition.
        if (!ModeManager.IsPrivate) return;
        // Only the client holding the item reacts to its own input.
        if (_grab.grabbedLocal && SemiFunc.InputDown(InputKey.Interact))
            Activate();
    }

    private void Open() { Activate(); }

    private void Activate()
    {
        if (_activatedLocal) return;
        // Set before the RPC so repeated input sends one request; the host's _consumed flag still
        // blocks duplicates from several clients.
        _activatedLocal = true;

        int localViewID = SemiFunc.PhotonViewIDPlayerAvatarLocal();
        if (SemiFunc.IsMasterClientOrSingleplayer())
            ActivateOnHost(gameObject, localViewID);
        else if (_view != null && _view.ViewID != 0)
            _view.RPC("ActivateRPC", RpcTarget.MasterClient, localViewID);
    }

    [PunRPC]
    private void ActivateRPC(int playerViewID) { ActivateOnHost(gameObject, playerViewID); }

    // Host only: roll, then remove item (+ network object). Idempotent via
    // the consumed flag.
    internal static void ActivateOnHost(GameObject item, int playerViewID)
    {
        if (item == null || !SemiFunc.IsMasterClientOrSingleplayer()) return;

        LuckyBlockItem lbi = item.GetComponent<LuckyBlockItem>();
        if (lbi != null)
        {
            // Consumed before rolling so a second activation never rolls twice.
            if (lbi._consumed) return;
            lbi._consumed = true;
        }

        PlayerAvatar player = ResolvePlayer(playerViewID);
        Vector3 pos = item.transform.position;
        LuckyBlockEvents.Roll(player, pos);

        // PhotonNetwork.Destroy removes it for everyone in multiplayer.
        if (SemiFunc.IsMultiplayer())
            PhotonNetwork.Destroy(item);
        else
            Object.Destroy(item);
    }

    // PlayerAvatar by viewID so the roll targets the actual player; falls back
    // to the local avatar.
    private static PlayerAvatar ResolvePlayer(int viewID)
    {
        // View IDs of 0 or below are never looked up.
        if (viewID > 0)
        {
            PhotonView v = PhotonView.Find(viewID);
            PlayerAvatar pa = v != null ? v.GetComponent<PlayerAvatar>() : null;
            if (pa != null) return pa;
        }
        return PlayerAvatar.instance;
    }
}

/// <summary>Attaches LuckyBlockItem to every Drone Battery item as it wakes.</summary>
[HarmonyPatch(typeof(ItemAttributes), "Awake")]
internal static class LuckyBlockItem_AttachPatch
{
    private static void Postfix(ItemAttributes __instance)
    {
        if (__instance == null) return;
        string itemName = __instance.item != null ? __instance.item.itemName : null;
        const string pattern = "Drone Battery";
        // Name match ignores case on item name or object name.
        bool isBattery =
            (itemName != null && itemName.IndexOf(pattern, System.StringComparison.OrdinalIgnoreCase) >= 0) ||
            __instance.gameObject.name.IndexOf(pattern, System.StringComparison.OrdinalIgnoreCase) >= 0;
        if (!isBattery) return;

        if (__instance.gameObject.GetComponent<LuckyBlockItem>() == null)
            __instance.gameObject.AddComponent<LuckyBlockItem>();
    }
}

/// <summary>Renames lucky items.</summary>
[HarmonyPatch(typeof(ItemAttributes), "GetItemNameLocalized")]
internal static class LuckyBlockItem_NamePatch
{
    /// <summary>Lucky battery reads "Lucky Block" in grab text.</summary>
    private static void Postfix(ItemAttributes __instance, ref string __result)
    {
        LuckyBlockItem lbi = __instance != null ? __instance.GetComponent<LuckyBlockItem>() : null;
        if (lbi != null && lbi.IsLucky)
            __result = "Lucky Block";
    }
}
