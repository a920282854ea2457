/*
 * Spawns lucky blocks on the host and keeps them so they can be removed later. SpawnBlocks rejects
 * non-host clients and then picks by edition: the private edition spawns lucky items, each marked
 * through its own component, and the public edition spawns lucky valuables, skinned here and,
 * through a network event, on the other clients. Every object that spawns goes both into the
 * returned list and into _blocks, which ClearBlocks empties. Update handles the keyboard test
 * spawns, and OnGUI draws the visible event log.
 */
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Pun;
using REPOLib.Modules;

public class LuckyBlockManager : MonoBehaviour
{
    public static LuckyBlockManager Instance { get; private set; }
    private readonly List<GameObject> _blocks = new List<GameObject>();

    private void Awake()
    {
        // Only the first instance becomes Instance; later ones still run but can't be reached
        // through it.
        if (Instance == null) Instance = this;
    }

    /// <summary>Spawn a lucky block at each position. Returns the spawned
    /// blocks so they can be removed later.</summary>
    internal List<GameObject> SpawnBlocks(List<Vector3> positions)
    {
        var spawned = new List<GameObject>();
        // Null or empty input spawns nothing and leaves _blocks unchanged.
        if (positions == null || positions.Count == 0) return spawned;

        // Edition gate (host only):
        //   Private -> lucky battery item
        //   Public  -> lucky valuable
        if (SemiFunc.IsMultiplayer() && !SemiFunc.IsMasterClientOrSingleplayer())
        {
            // Only a multiplayer client that isn't the host is refused; single player and the host
            // go on.
            Debug.LogWarning("[LuckyBlock] Only the host can spawn lucky blocks.");
            return spawned;
        }

        // Both helpers fill and return the same spawned list, so _blocks gets exactly what the
        // caller gets back, and failed spawns reach neither.
        _blocks.AddRange(!ModeManager.IsPrivate ? SpawnPublic(positions, spawned) : SpawnPrivate(positions, spawned));
        return spawned;
    }

    // The F9/F10/F12 test spawns.
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F9)) SpawnUtils.SpawnValuableByName(null);
        if (Input.GetKeyDown(KeyCode.F10)) SpawnUtils.SpawnItemByName(null);
        if (Input.GetKeyDown(KeyCode.F12)) SpawnUtils.SpawnEnemyByName(null);
    }

    // The recent outcomes and profile saves, top-left above the F6 menu's window.
    private void OnGUI()
    {
        if (!LuckyEventLog.Enabled)
            return;
        // Each entry takes one 22-pixel row starting at y=10, so the third entry is drawn at y=54.
        float y = 10f;
        foreach (RandomEventRoller.EventLogEntry entry in LuckyEventLog.GetVisible())
        {
            GUI.Label(new Rect(10f, y, 420f, 22f), entry.Label, GUI.skin.label);
            y += 22f;
        }
    }

    private List<GameObject> SpawnPrivate(List<Vector3> positions, List<GameObject> spawned)
    {
        // Without the base item no spawn in the batch can succeed, so the whole batch is dropped
        // before the loop.
        if (SpawnUtils.GetLuckyItem() == null)
        {
            Debug.LogError("[LuckyBlock] PRIVATE mode: base item 'Drone Battery' not found. Switch back to Public mode (F6 menu).");
            return spawned;
        }

        for (int i = 0; i < positions.Count; i++)
        {
            GameObject item = SpawnUtils.SpawnLuckyItem(positions[i]);
            if (item == null) continue;

            var lbi = item.GetComponentInChildren<LuckyBlockItem>();
            // SetLucky marks the item and, in multiplayer, buffers the mark for the other clients;
            // an item without the component is still added to the list.
            if (lbi != null)
                lbi.SetLucky();
            else
                Debug.LogError("[LuckyBlock] spawned item has no LuckyBlockItem component.");
            spawned.Add(item);
            Debug.Log($"[LuckyBlock] Lucky ITEM spawned at {positions[i]:F1} (private edition).");
        }
        return spawned;
    }

    private List<GameObject> SpawnPublic(List<Vector3> positions, List<GameObject> spawned)
    {
        for (int i = 0; i < positions.Count; i++)
        {
            GameObject spawnedObject = SpawnUtils.SpawnLuckyValuable(positions[i]);
            if (spawnedObject == null)
            {
                Debug.LogError($"[LuckyBlock] Failed to spawn lucky valuable at {positions[i]:F1}.");
                continue;
            }

            // The component is added only when it is missing, so the object never carries two
            // LuckyBlock components.
            if (spawnedObject.GetComponent<LuckyBlock>() == null)
                spawnedObject.AddComponent<LuckyBlock>();
            // Full skin strength here, compared with the 1/6 that lucky items get.
            LuckyBlockSkin.Apply(spawnedObject, 1f);

            // Tell the other clients to skin this view as well.
            if (SemiFunc.IsMultiplayer())
            {
                PhotonView view = spawnedObject.GetComponent<PhotonView>();
                // Other clients find the object by its view id, so an unassigned id of 0 or a
                // missing event skips the broadcast; the host has already applied its own skin.
                if (view != null && view.ViewID != 0 && LuckyBlockPlugin.SkinEvent != null)
                {
                    LuckyBlockPlugin.SkinEvent.RaiseEvent(
                        view.ViewID,
                        NetworkingEvents.RaiseOthers,
                        SendOptions.SendReliable);
                }
            }

            spawned.Add(spawnedObject);
            Debug.Log($"[LuckyBlock] Lucky six-pack spawned at {positions[i]:F1}.");
        }
        return spawned;
    }

    internal void ClearBlocks()
    {
        // Blocks destroyed elsewhere compare equal to null under Unity's object rules and are
        // skipped.
        foreach (GameObject block in _blocks)
            if (block != null) Destroy(block);
        _blocks.Clear();
    }

}
