/*
 * Spawns valuables, items, weapons, explosives, potions and enemies for the mod's events, choosing
 * from REPOLib's global lists at call time so content added by other mods is included. Random
 * spawners filter a list, pick uniformly with UnityEngine.Random.Range, record LastSpawnedName and
 * LastStatus, then hand off to the Specific spawners. Those use REPOLib's spawn calls in
 * multiplayer and a local Instantiate in single-player. Positions come from downward raycasts in
 * front of or around the player. Enemy spawns run as a coroutine on EnemyDirector after a 3 s
 * delay; in single-player the enemy is wired up by hand while _spawning is true, which
 * EnemyParentDespawnPatch reads to skip EnemyParent.Despawn.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

/// <summary>
/// Spawn logic and name lookup. The pools are built dynamically from the
/// game's own content (REPOLib lists), so they pick up new valuables, items
/// and monsters from other mods and game updates.
///
/// Enemy groups are excluded; solo spawns were enough.
/// </summary>
internal static class SpawnUtils
{
    /// <summary>
    /// True only while the single-player setup in SpawnEnemyCoroutine runs; during that window
    /// EnemyParentDespawnPatch's prefix returns false, so EnemyParent.Despawn is skipped.
    /// </summary>
    internal static bool _spawning = false; // Also used by EnemyParentDespawnPatch.
    /// <summary>
    /// Readable outcome of the latest spawn attempt, failures included; whichever spawn method ran
    /// last overwrites it.
    /// </summary>
    internal static string LastStatus = "idle";
    /// <summary>
    /// Display name of the latest thing spawned, usually with a type prefix such as "Item " or
    /// "Valuable " stripped.
    /// </summary>
    internal static string LastSpawnedName = "";

    // ---- Lucky candidates --------------------------------------------------

    // Search terms for the one-time Lucky valuable pick, tried in order.
    private static readonly string[] LuckyValuableTerms =
    {
        "Arctic Sample Six Pack", "Sample Six Pack", "Six Pack", "SixPack"
    };

    // Search terms for the F9/F10/F12 test spawns, tried in order.
    private static readonly string[] ValuableSearchTerms = { "Boombox", "Museum Boombox", "Museum" };
    /// <summary>
    /// Each term list is tried in order, and the first entry whose name contains a term
    /// case-insensitively wins, so earlier terms take priority over later ones.
    /// </summary>
    private static readonly string[] ItemSearchTerms = { "Gun Laser", "Laser Gun", "Photon Blaster" };
    /// <summary>
    /// The enemy search also skips entries whose name starts with "Enemy Group".
    /// </summary>
    private static readonly string[] EnemySearchTerms = { "Robe" };

    // The "private edition" reward: a stock item resolved from REPOLib.
    internal const string PrivateBaseItem = "Drone Battery";
    /// <summary>
    /// Cached result of GetLuckyItem; stays null until a match is found.
    /// </summary>
    private static Item _luckyItem;

    /// <summary>
    /// A failed search is not cached, so every call searches again until a match exists.
    /// </summary>
    private static PrefabRef _luckyValuable; // cached after the text pick

    /// <summary>
    /// Returns the first valuable matching LuckyValuableTerms in order, so a name containing
    /// "Arctic Sample Six Pack" is preferred over a plain "Six Pack" match.
    /// </summary>
    internal static PrefabRef GetLuckyValuable()
    {
        if (_luckyValuable != null) return _luckyValuable;

        foreach (var term in LuckyValuableTerms)
        {
            var pick = SearchPrefabList(Valuables.AllValuables, term);
            if (pick != null)
            {
                _luckyValuable = pick;
                Debug.Log($"[LuckyBlock] Using valuable '{pick.PrefabName}' for lucky blocks.");
                return pick;
            }
        }

        // On a miss, logs every valuable whose name contains "Sample" or "Six" as a candidate,
        // then returns null; this logging repeats on each failing call.
        Debug.LogWarning("[LuckyBlock] Lucky valuable not found. Candidates with 'Sample'/'Six':");
        foreach (var v in Valuables.AllValuables)
        {
            string n = v.PrefabName;
            if (n.IndexOf("Sample", StringComparison.OrdinalIgnoreCase) >= 0 ||
                n.IndexOf("Six", StringComparison.OrdinalIgnoreCase) >= 0)
                Debug.LogWarning($"[LuckyBlock]   candidate: {n}");
        }
        return null;
    }

    /// <summary>
    /// Returns null without spawning anything when no lucky valuable is found, so callers must
    /// check the result.
    /// </summary>
    internal static GameObject SpawnLuckyValuable(Vector3 pos)
    {
        var prefab = GetLuckyValuable();
        if (prefab == null) return null;

        // Multiplayer goes through REPOLib's Valuables.SpawnValuable; single-player instantiates
        // the prefab locally.
        GameObject go = SemiFunc.IsMultiplayer()
            ? Valuables.SpawnValuable(prefab, pos, Quaternion.identity)
            : UnityEngine.Object.Instantiate(prefab.Prefab, pos, Quaternion.identity);

        // Unlike the random spawners, this keeps the raw prefab name and leaves LastStatus
        // untouched.
        LastSpawnedName = prefab.PrefabName;
        return go;
    }

    // ---- Positioning --------------------------------------------------------

    internal static Vector3 GetSpawnPositionOnPlayer(PlayerAvatar avatar)
    {
        // A missing avatar gives Vector3.zero, not a failure, so the spawn lands at the world
        // origin.
        if (avatar == null) return Vector3.zero;
        // Casts 5 units down from 2 above the player, reaching 3 below the feet. Example: feet at
        // y 10 on a floor at y 10 gives a hit at 10, returned as y 10.15.
        if (Physics.Raycast(avatar.transform.position + Vector3.up * 2f,
                            Vector3.down, out RaycastHit hit, 5f))
            return hit.point + Vector3.up * 0.15f;
        // No floor hit: half a unit above the avatar's position.
        return avatar.transform.position + Vector3.up * 0.5f;
    }

    internal static Vector3 GetSpawnPositionInFront(PlayerAvatar avatar, float dist = 3f)
    {
        if (avatar == null) return Vector3.zero;
        // Use camera forward instead of body forward so the spawn follows the aim.
        Vector3 fwd = Camera.main != null
            ? Camera.main.transform.forward
            : avatar.transform.forward;
        // Drops the vertical part so looking up or down does not shift the spawn. Example: forward
        // (0, -0.6, 0.8) becomes (0, 0, 0.8), normalised to (0, 0, 1), so with dist 3 the probe
        // sits 3 units ahead and 2 up.
        Vector3 horizontal = new Vector3(fwd.x, 0f, fwd.z);
        // Looking almost straight up or down leaves a near-zero vector that cannot be normalised,
        // so the body's forward is used instead.
        if (horizontal.sqrMagnitude < 0.001f) horizontal = avatar.transform.forward;
        horizontal.Normalize();
        if (Physics.Raycast(
                avatar.transform.position + horizontal * dist + Vector3.up * 2f,
                Vector3.down, out RaycastHit hit, 5f))
            return hit.point + Vector3.up * 0.15f;
        // No floor hit: the point dist units ahead, half a unit above the avatar's height.
        return avatar.transform.position + horizontal * dist + Vector3.up * 0.5f;
    }

    // ---- Random spawns ------------------------------------------------------

    internal static void SpawnRandomMonster(Vector3 pos, MonoBehaviour context)
    {
        var pool = new List<EnemySetup>();
        foreach (var e in Enemies.AllEnemies)
        {
            // Names starting with "Enemy Group" are left out so only single enemies are picked.
            if (!e.name.StartsWith("Enemy Group"))
                pool.Add(e);
        }
        if (pool.Count == 0) { LastStatus = "SpawnRandomMonster: no enemies available"; return; }

        // Random.Range with int bounds excludes the upper bound, so every index from 0 to Count-1
        // can be chosen.
        var chosen = pool[UnityEngine.Random.Range(0, pool.Count)];
        // "Enemy - X" becomes "X".
        LastSpawnedName = chosen.name.Replace("Enemy - ", "").Trim();
        LastStatus = $"Random monster: {chosen.name} at {pos:F0}";
        Debug.Log($"[SpawnUtils] {LastStatus}");
        // The enemy actually appears 3 s later in SpawnEnemyCoroutine, which overwrites this
        // status again.
        SpawnSpecificEnemy(chosen, pos, context);
    }

    internal static void SpawnRandomItem(Vector3 pos)
    {
        var pool = new List<Item>();
        foreach (var item in Items.AllItems)
        {
            if (item == null) continue;
            // Null and disabled entries never enter the pool.
            if (item.disabled) continue;
            // Solid items only — upgrades, grenades and mines are left out.
            switch (item.itemType)
            {
                // Any of these four types skips the item: continue inside the switch moves the
                // outer loop to the next item.
                case SemiFunc.itemType.item_upgrade:
                case SemiFunc.itemType.player_upgrade:
                case SemiFunc.itemType.grenade:
                case SemiFunc.itemType.mine:
                    continue;
            }
            // Name-based trap filter — no enable/disable flags touched.
            string lname = item.name.ToLowerInvariant();
            // Substring match, so any name containing these words is dropped even when its type
            // passed the switch.
            if (lname.Contains("grenade") || lname.Contains("mine") || lname.Contains("bomb"))
                continue;

            pool.Add(item);
        }

        // An empty pool only sets the status; nothing is spawned.
        if (pool.Count == 0) { LastStatus = "SpawnRandomItem: no items available"; return; }

        var chosen = pool[UnityEngine.Random.Range(0, pool.Count)];
        LastSpawnedName = chosen.name.Replace("Item ", "").Trim();
        LastStatus = $"Random item: {chosen.name} at {pos:F0}";
        Debug.Log($"[SpawnUtils] {LastStatus}");
        SpawnSpecificItem(chosen, pos);
    }

    internal static void SpawnRandomWeapon(Vector3 pos)
    {
        // Weapon types: gun, melee, powergun in the REPO item system.
        var pool = new List<Item>();
        foreach (var item in Items.AllItems)
        {
            if (item == null) continue;
            if (item.disabled) continue;

            // Only the gun, melee and powergun types count as weapons; unlike SpawnRandomItem
            // there is no name filter.
            if (item.itemType == SemiFunc.itemType.gun ||
                item.itemType == SemiFunc.itemType.melee ||
                item.itemType == SemiFunc.itemType.powergun)
            {
                pool.Add(item);
            }
        }

        if (pool.Count == 0)
        {
            LastStatus = "SpawnRandomWeapon: no weapon in item list — falling back to a random item";
            Debug.LogWarning($"[SpawnUtils] {LastStatus}");
            // SpawnRandomItem overwrites LastStatus and LastSpawnedName again, so the fallback's
            // result is what is reported.
            SpawnRandomItem(pos);
            return;
        }

        var chosen = pool[UnityEngine.Random.Range(0, pool.Count)];
        LastSpawnedName = chosen.name.Replace("Item ", "").Trim();
        LastStatus = $"Weapon: {chosen.name} at {pos:F0}";
        Debug.Log($"[SpawnUtils] {LastStatus}");
        SpawnSpecificItem(chosen, pos);
    }

    internal static void SpawnRandomExplosive(Vector3 pos)
    {
        // No "disabled" exclusions.
        // Filter purely by name: grenade / bomb, but not mine.
        var pool = new List<Item>();
        foreach (var item in Items.AllItems)
        {
            string n = item.name.ToLowerInvariant();
            if (n.Contains("grenade") || n.Contains("bomb"))
            {
                // A name containing both "bomb" and "mine" is still excluded.
                if (!n.Contains("mine")) pool.Add(item);
            }
        }

        if (pool.Count == 0)
        {
            LastStatus = "SpawnRandomExplosive: no grenade/bomb in item list";
            Debug.LogWarning($"[SpawnUtils] {LastStatus}");
            return;
        }

        var chosen = pool[UnityEngine.Random.Range(0, pool.Count)];
        LastSpawnedName = chosen.name.Replace("Item ", "").Trim();
        LastStatus = $"Explosive: {chosen.name} at {pos:F0}";
        Debug.Log($"[SpawnUtils] {LastStatus}");

        // Spawn directly, then arm it.
        GameObject go = SemiFunc.IsMultiplayer()
            ? Items.SpawnItem(chosen, pos, Quaternion.identity)
            : UnityEngine.Object.Instantiate(chosen.prefab.Prefab, pos, Quaternion.identity);

        // Game-owned fuse: shorten it to 0.5 s.
        if (go != null)
        {
            // ActivateIfExplosive switches the toggle on first; the fuse change below applies only
            // when an ItemGrenade is found.
            ActivateIfExplosive(go);
            var grenade = go.GetComponentInChildren<ItemGrenade>();
            if (grenade != null) grenade.tickTime = 0.5f;
        }
    }

    // ---- Potions ------------------------------------------------------------
    // Potions are valuables whose name contains "potion"; a dropped potion
    // is broken 0.6 s after it spawns, by the master client or in single-player.

    private static List<PrefabRef> _potions;

    /// <summary>
    /// The potion pool is built on the first call and reused afterwards, so valuables registered
    /// later are not added and an empty result stays empty.
    /// </summary>
    internal static void SpawnPotion(Vector3 groundPos)
    {
        if (_potions == null)
        {
            _potions = new List<PrefabRef>();
            foreach (var v in Valuables.AllValuables)
                if (v.PrefabName.IndexOf("potion", StringComparison.OrdinalIgnoreCase) >= 0)
                    _potions.Add(v);
        }
        if (_potions.Count == 0)
        {
            LastStatus = "SpawnPotion: no valuable containing 'potion' found";
            Debug.LogWarning($"[SpawnUtils] {LastStatus}");
            return;
        }

        var prefab = _potions[UnityEngine.Random.Range(0, _potions.Count)];
        // Starts 1.2 units above groundPos.
        Vector3 pos = groundPos + Vector3.up * 1.2f;
        GameObject go = SemiFunc.IsMultiplayer()
            ? Valuables.SpawnValuable(prefab, pos, Quaternion.identity)
            : UnityEngine.Object.Instantiate(prefab.Prefab, pos, Quaternion.identity);

        LastSpawnedName = prefab.PrefabName.Replace("Valuable ", "").Trim();
        LastStatus = $"Potion dropped: {prefab.PrefabName}";

        // The break is scheduled wherever this runs, but after the wait only the master client or
        // single-player acts on it.
        if (go != null)
            LuckyBlockPlugin.StartManagedCoroutine(BreakPotionAfter(go, 0.6f));
    }

    private static System.Collections.IEnumerator BreakPotionAfter(GameObject potion, float delay)
    {
        yield return new WaitForSeconds(delay);
        // A destroyed potion compares equal to null in Unity, so an object already gone simply
        // ends the coroutine.
        if (potion == null || !SemiFunc.IsMasterClientOrSingleplayer()) yield break;

        // BreakHeavy runs the game's own break path.
        var detector = potion.GetComponentInChildren<PhysGrabObjectImpactDetector>();
        // Without an impact detector the potion is destroyed outright instead of broken.
        if (detector != null)
            detector.BreakHeavy(potion.transform.position, true, 0f);
        else
            UnityEngine.Object.Destroy(potion);
    }

    // ---- Private-edition lucky reward (drone battery) -----------------------

    // Resolve the private-edition base item by searching REPOLib's loaded items
    // (case-insensitive match on itemName or asset name).
    internal static Item GetLuckyItem()
    {
        if (_luckyItem != null) return _luckyItem;

        foreach (var it in Items.AllItems)
        {
            if (it == null) continue;
            // Null names count as empty; a substring hit on either the display name or the asset
            // name matches, and the first match in AllItems order wins.
            bool match = (it.itemName ?? "").IndexOf(PrivateBaseItem, StringComparison.OrdinalIgnoreCase) >= 0
                      || (it.name ?? "").IndexOf(PrivateBaseItem, StringComparison.OrdinalIgnoreCase) >= 0;
            if (match)
            {
                _luckyItem = it;
                Debug.Log($"[LuckyBlock] Private edition base item: '{it.itemName}' (asset '{it.name}').");
                return it;
            }
        }
        return null;
    }

    // Spawn the private-edition base item at the given ground position.
    internal static GameObject SpawnLuckyItem(Vector3 pos)
    {
        Item item = GetLuckyItem();
        // Returns null without spawning when the base item cannot be resolved.
        if (item == null) return null;

        GameObject go = SemiFunc.IsMultiplayer()
            ? Items.SpawnItem(item, pos, Quaternion.identity)
            : UnityEngine.Object.Instantiate(item.prefab.Prefab, pos, Quaternion.identity);

        // Uses the display itemName, not the asset name with a prefix stripped as the random
        // spawners do.
        LastSpawnedName = item.itemName;
        return go;
    }

    // ---- Floor sampling -----------------------------------------------------
    // GetFloorRing: project a circle of `count` points radius `radius` at even
    // angles onto the floor with a raycast from 2 up (length 6), 0.5 above the
    // hit, falling back to the centre's height + 0.5 when nothing is hit.

    internal static List<Vector3> GetFloorRing(Vector3 centre, int count, float radius)
    {
        // count must not be negative, since List's capacity constructor throws on a negative
        // value; with count 0 the loop never runs and an empty list comes back.
        var pts = new List<Vector3>(count);
        for (int i = 0; i < count; i++)
        {
            // Example: count 4 gives 0, 90, 180 and 270 degrees; radius 2 around (0, 0, 0) puts
            // the first probe at (2, 2, 0).
            float a = i * (360f / count) * Mathf.Deg2Rad;
            Vector3 probe = centre + new Vector3(Mathf.Cos(a) * radius, 2f, Mathf.Sin(a) * radius);
            Vector3 pos;
            // A ray of length 6 from 2 above reaches 4 below the centre's height.
            if (Physics.Raycast(probe, Vector3.down, out RaycastHit hit, 6f))
                pos = hit.point + Vector3.up * 0.5f;
            else
                pos = centre + new Vector3(Mathf.Cos(a) * radius, 0.5f, Mathf.Sin(a) * radius);
            pts.Add(pos);
        }
        return pts;
    }

    // 3 explosives, 120 deg apart, r=2.0, floor ray = .y+2/5, rise 0.15 on hit.
    internal static void SpawnExplosiveCluster(PlayerAvatar avatar)
    {
        if (avatar == null) return;
        for (int i = 0; i < 3; i++)
        {
            // Angles 0, 120 and 240 degrees at radius 2. This uses ray length 5 and a 0.15 lift,
            // not GetFloorRing's 6 and 0.5; each point chooses its explosive independently, so
            // repeats are possible.
            float a = i * 120f * Mathf.Deg2Rad;
            Vector3 probe = avatar.transform.position + new Vector3(Mathf.Cos(a) * 2f, 2f, Mathf.Sin(a) * 2f);
            Vector3 pos = Physics.Raycast(probe, Vector3.down, out RaycastHit hit, 5f)
                ? hit.point + Vector3.up * 0.15f
                : avatar.transform.position + new Vector3(Mathf.Cos(a) * 2f, 0.5f, Mathf.Sin(a) * 2f);
            SpawnRandomExplosive(pos);
        }
        // Written after all three spawns, replacing their individual statuses.
        LastStatus = $"Explosive cluster x3 around {avatar.gameObject.name}";
        Debug.Log($"[SpawnUtils] {LastStatus}");
    }

    // 5 explosives, r=2.4, every 72 deg, floor ray = .y+2/6, rise 0.15 on hit.
    internal static void SpawnLargeExplosiveCluster(Vector3 centre)
    {
        for (int i = 0; i < 5; i++)
        {
            // Angles 0, 72, 144, 216 and 288 degrees at radius 2.4.
            float a = i * 72f * Mathf.Deg2Rad;
            Vector3 probe = centre + new Vector3(Mathf.Cos(a) * 2.4f, 2f, Mathf.Sin(a) * 2.4f);
            Vector3 pos = Physics.Raycast(probe, Vector3.down, out RaycastHit hit, 6f)
                ? hit.point + Vector3.up * 0.15f
                : centre + new Vector3(Mathf.Cos(a) * 2.4f, 0.5f, Mathf.Sin(a) * 2.4f);
            SpawnRandomExplosive(pos);
        }
        LastStatus = $"Large explosive cluster x5 at {centre:F0}";
        Debug.Log($"[SpawnUtils] {LastStatus}");
    }

    internal static void SpawnRandomValuable(Vector3 pos)
    {
        // Copies AllValuables into a List so it can be indexed.
        var pool = new List<PrefabRef>(Valuables.AllValuables);
        if (pool.Count == 0) { LastStatus = "SpawnRandomValuable: no valuables available"; return; }

        var chosen = pool[UnityEngine.Random.Range(0, pool.Count)];
        LastSpawnedName = chosen.PrefabName.Replace("Valuable ", "").Trim();
        LastStatus = $"Random valuable: {chosen.PrefabName} at {pos:F0}";
        Debug.Log($"[SpawnUtils] {LastStatus}");
        SpawnSpecificValuable(chosen, pos);
    }

    // ---- Specific spawns ----------------------------------------------------

    internal static void SpawnSpecificEnemy(EnemySetup setup, Vector3 pos, MonoBehaviour context)
    {
        // The coroutine is hosted on EnemyDirector, so without it no enemy can be spawned.
        if (EnemyDirector.instance == null) { LastStatus = "SpawnSpecificEnemy: EnemyDirector null"; return; }
        // _spawning is set only inside the single-player block of SpawnEnemyCoroutine, which
        // contains no yield, so calls made during the 3 s wait are not blocked and several enemies
        // can be queued.
        if (_spawning) { LastStatus = "SpawnSpecificEnemy: already spawning"; return; }

        var host = EnemyDirector.instance != null ? EnemyDirector.instance : context;
        host.StartCoroutine(SpawnEnemyCoroutine(setup, pos));
    }

    internal static void SpawnSpecificItem(Item item, Vector3 pos)
    {
        if (item == null) { LastStatus = "SpawnSpecificItem: item null"; return; }

        GameObject go;
        if (SemiFunc.IsMultiplayer())
        {
            go = Items.SpawnItem(item, pos, Quaternion.identity);
            LastStatus = $"Item '{item.name}' spawned at {pos:F0} (MP)";
        }
        else
        {
            go = UnityEngine.Object.Instantiate(item.prefab.Prefab, pos, Quaternion.identity);
            LastStatus = $"Item '{item.name}' spawned at {pos:F0} (SP)";
        }
        Debug.Log($"[SpawnUtils] {LastStatus}");

        // Top up batteries with fewer than 6 bars, and arm explosives.
        if (go != null)
        {
            // GetComponentInParent searches go itself and then upward. A battery under 6 bars is
            // set to full through SetBatteryLife(100).
            var battery = go.GetComponentInParent<ItemBattery>();
            if (battery != null && battery.batteryBars < 6)
                battery.SetBatteryLife(100);
            // Grenades and mines from ordinary item spawns also get their toggle switched on.
            ActivateIfExplosive(go);
        }
    }

    internal static void SpawnSpecificValuable(PrefabRef prefab, Vector3 pos)
    {
        if (prefab == null) { LastStatus = "SpawnSpecificValuable: prefab null"; return; }

        // The spawned object is not kept, so valuables get no post-spawn setup.
        if (SemiFunc.IsMultiplayer())
        {
            Valuables.SpawnValuable(prefab, pos, Quaternion.identity);
            LastStatus = $"Valuable '{prefab.PrefabName}' spawned at {pos:F0} (MP)";
        }
        else
        {
            UnityEngine.Object.Instantiate(prefab.Prefab, pos, Quaternion.identity);
            LastStatus = $"Valuable '{prefab.PrefabName}' spawned at {pos:F0} (SP)";
        }
        Debug.Log($"[SpawnUtils] {LastStatus}");
    }

    // ---- Search by name -----------------------------------------------------

    internal static void SpawnValuableByName(string _unused)
    {
        var list = Valuables.AllValuables;
        PrefabRef pick = null;
        string matchedTerm = null;
        // The first term with any match decides; a "Boombox" hit stops the loop before "Museum" is
        // tried.
        foreach (var term in ValuableSearchTerms)
        {
            pick = SearchPrefabList(list, term);
            if (pick != null) { matchedTerm = term; break; }
        }
        if (pick == null)
        {
            LastStatus = "Valuable not found. Tried: [" + string.Join(", ", ValuableSearchTerms) + "]";
            Debug.LogWarning($"[SpawnUtils] {LastStatus}");
            return;
        }

        // Spawns 3 units ahead of the local player's view, resting on the floor if the raycast
        // finds one.
        Vector3 pos = GetSpawnPositionInFront(PlayerAvatar.instance);
        SpawnSpecificValuable(pick, pos);
        // Overwrites the status SpawnSpecificValuable just set.
        LastStatus = $"[F9] Valuable '{pick.PrefabName}' via '{matchedTerm}'";
    }

    internal static void SpawnItemByName(string _unused)
    {
        var list = Items.AllItems;
        Item pick = null;
        string matchedTerm = null;
        foreach (var term in ItemSearchTerms)
        {
            // The break leaves only this inner loop; the check below then stops the term loop.
            foreach (var it in list)
                if (it.name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                { pick = it; matchedTerm = term; break; }
            if (pick != null) break;
        }
        if (pick == null)
        {
            LastStatus = "Item not found. Tried: [" + string.Join(", ", ItemSearchTerms) + "]";
            Debug.LogWarning($"[SpawnUtils] {LastStatus}");
            return;
        }

        Vector3 pos = GetSpawnPositionInFront(PlayerAvatar.instance);
        SpawnSpecificItem(pick, pos);
        // Overwrites the status SpawnSpecificItem just set.
        LastStatus = $"[F10] Item '{pick.name}' via '{matchedTerm}'";
    }

    internal static void SpawnEnemyByName(string _unused)
    {
        if (EnemyDirector.instance == null) { LastStatus = "Enemy: EnemyDirector.instance null"; return; }
        if (_spawning) { LastStatus = "Enemy: already spawning, wait"; return; }

        var list = Enemies.AllEnemies;
        EnemySetup pick = null;
        string matchedTerm = null;
        foreach (var term in EnemySearchTerms)
        {
            foreach (var e in list)
                if (e.name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0
                    && !e.name.StartsWith("Enemy Group"))
                { pick = e; matchedTerm = term; break; }
            if (pick != null) break;
        }
        if (pick == null)
        {
            LastStatus = "Enemy not found. Tried: [" + string.Join(", ", EnemySearchTerms) + "]";
            Debug.LogWarning($"[SpawnUtils] {LastStatus}");
            return;
        }

        // The enemy appears 3 s after this call, once SpawnEnemyCoroutine's wait ends.
        LastStatus = $"[F12] Enemy '{pick.name}' via '{matchedTerm}', spawning in 3s...";
        Debug.Log($"[SpawnUtils] {LastStatus}");

        Vector3 pos = GetSpawnPositionInFront(PlayerAvatar.instance);

        SpawnSpecificEnemy(pick, pos, EnemyDirector.instance);
    }

    private static System.Collections.IEnumerator SpawnEnemyCoroutine(EnemySetup setup, Vector3 pos)
    {
        // The 3 s delay applies in both multiplayer and single-player.
        yield return new WaitForSeconds(3f);

        if (SemiFunc.IsMultiplayer())
        {
            // Multiplayer hands the whole setup to REPOLib's Enemies.SpawnEnemy and skips the
            // manual wiring below.
            Enemies.SpawnEnemy(setup, pos, Quaternion.identity, false);
            LastStatus = $"Enemy '{setup.name}' spawned at {pos:F0} (MP)";
            Debug.Log($"[SpawnUtils] {LastStatus}");
            yield break;
        }

        // Single-player: manual instantiation.
        _spawning = true;
        // Sets LevelGenerator's private EnemiesSpawned field to -1 through reflection; if the
        // field is not found, the null-conditional call does nothing and spawning continues.
        try
        {
            // Bypass the enemy director's allowances.
            typeof(LevelGenerator)
                .GetField("EnemiesSpawned", BindingFlags.NonPublic | BindingFlags.Instance)
                ?.SetValue(LevelGenerator.Instance, -1);

            // Only the setup's first spawn object is instantiated; an empty spawnObjects list
            // throws here.
            GameObject go = UnityEngine.Object.Instantiate(setup.spawnObjects[0].Prefab, pos, Quaternion.identity);
            // If the prefab root has no EnemyParent, the object stays in the scene unregistered
            // and only the status reports it.
            var parent = go.GetComponent<EnemyParent>();
            // Sets the private SetupDone flag by reflection, teleports the Enemy to pos, registers
            // the parent in EnemyDirector's first spawn points and enemiesSpawned list, and then
            // tells the enemy about each player by PhotonView ID.
            if (parent != null)
            {
                typeof(EnemyParent)
                    .GetField("SetupDone", BindingFlags.NonPublic | BindingFlags.Instance)
                    ?.SetValue(parent, true);

                var enemy = go.GetComponentInChildren<Enemy>();
                enemy?.EnemyTeleported(pos);
                EnemyDirector.instance.FirstSpawnPointAdd(parent);
                EnemyDirector.instance.enemiesSpawned.Add(parent);
                foreach (var p in SemiFunc.PlayerGetAll())
                    enemy?.PlayerAdded(p.photonView.ViewID);

                LastStatus = $"Enemy '{setup.name}' spawned at {pos:F0} (SP)";
            }
            else
            {
                LastStatus = $"Enemy '{setup.name}': EnemyParent component missing";
            }

            Debug.Log($"[SpawnUtils] {LastStatus}");
        }
        finally
        {
            // Also cleared when the setup throws, so later spawns are not blocked.
            _spawning = false;
        }
    }

    /// <summary>
    /// Sets an ItemToggle's toggleState to true only when the object holds a grenade or a mine and
    /// also has an ItemToggle; anything else is left alone. Grenades are also flagged
    /// isSpawnedGrenade.
    /// </summary>
    private static void ActivateIfExplosive(GameObject spawned)
    {
        if (spawned == null) return;
        var grenade = spawned.GetComponentInChildren<ItemGrenade>();
        var mine = spawned.GetComponentInChildren<ItemMine>();
        if (grenade == null && mine == null) return;
        var toggle = spawned.GetComponentInChildren<ItemToggle>();
        if (toggle == null) return;
        if (grenade != null) grenade.isSpawnedGrenade = true;
        toggle.toggleState = true;
    }

    // ---- Helpers ------------------------------------------------------------

    private static PrefabRef SearchPrefabList(IEnumerable<PrefabRef> list, string term)
    {
        // Returns the first prefab in list order whose PrefabName contains term
        // case-insensitively, or null when none does.
        foreach (var pref in list)
            if (pref.PrefabName.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                return pref;
        return null;
    }
}
