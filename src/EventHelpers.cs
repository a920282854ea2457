/*
 * Collects the world queries and mutations the outcomes share: listing players, enemies and loose
 * valuables, moving them, healing, upgrading, changing loot value and haul goals, spawning armed
 * grenades and dropping the local grab. Private game fields are read through reflection that is
 * looked up once, lazily, by EnsureReflection; callers tolerate a missing field by returning zero
 * or null. In multiplayer, changes others must see are sent as Photon RPCs named after the game's
 * own, while single player calls the same method directly with an empty message info.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using REPOLib.Modules;
using UnityEngine;

/// <summary>
/// Shared building blocks for outcome scripts: bulk enumeration,
/// safe teleports, grenades, upgrades, and valuable-value reflection.
/// All gameplay calls are host-run; mutations that every client must see
/// go through an RPC mirroring the game's own.
/// </summary>
internal static class EventHelpers
{
    internal static ConfigEntry<float> ConfigTeleportValueLoss;
    /// <summary>
    /// Falls back to 5% before BindConfig runs, and clamps to 0 to 0.5 even if the file holds a
    /// wider value; for example, 0.8 becomes 0.5.
    /// </summary>
    internal static float TeleportValueLoss =>
        ConfigTeleportValueLoss == null ? 0.05f : Mathf.Clamp(ConfigTeleportValueLoss.Value, 0f, 0.5f);

    /// <summary>
    /// Seconds of impact immunity given to teleported loot, so the drop after a move cannot break
    /// it.
    /// </summary>
    private const float IMPACT_GRACE_SECONDS = 4f;

    internal static void BindConfig(ConfigFile config)
    {
        ConfigTeleportValueLoss = config.Bind("General",
            "TeleportValueLoss",
            0.05f,
            new ConfigDescription(
                "How much value loot loses when an event moves it (Hoarder's Curse, Treasure Migration, Vacuum Pulse). 0.05 = 5%. The fall itself no longer breaks anything.",
                new AcceptableValueRange<float>(0f, 0.5f)));
    }

    // ----- ValuableObject.dollarValueCurrent reflection (no public API) -----

    private static FieldInfo _fValCurrent, _fValOriginal, _fValSet;

    private static void EnsureReflection()
    {
        // The flag is set before the lookups, so a field that is not found stays null for good and
        // is never searched for again.
        if (_reflected) return;
        _reflected = true;
        Type t = typeof(ValuableObject);
        const BindingFlags anyInstance = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
        _fValCurrent = t.GetField("dollarValueCurrent", anyInstance);
        _fValOriginal = t.GetField("dollarValueOriginal", anyInstance);
        _fValSet = t.GetField("dollarValueSet", anyInstance);
        _fExtCurrent = typeof(RoundDirector).GetField("extractionPointCurrent", anyInstance);
        _fGrabbedObj = typeof(PhysGrabber).GetField("grabbedPhysGrabObject", anyInstance);
    }

    private static FieldInfo _fExtCurrent, _fGrabbedObj;

    private static bool _reflected;

    internal static void Announce(string label) => LuckyFx.Broadcast(LuckyFx.ANNOUNCE, label);

    internal static List<PlayerAvatar> GetAllPlayers()
    {
        List<PlayerAvatar> result = new List<PlayerAvatar>();
        foreach (PlayerAvatar p in SemiFunc.PlayerGetAll())
            if (p != null) result.Add(p);
        return result;
    }

    internal static void TeleportPlayer(PlayerAvatar avatar, Vector3 pos)
    {
        if (avatar == null) return;
        avatar.Spawn(pos, avatar.transform.rotation);
        // For the local avatar, the controller is moved directly and nothing is broadcast. For a
        // remote avatar in a multiplayer Private session, the view ID and coordinates go out as a
        // TELEPORT message. It is formatted with the invariant culture so the decimal separator is
        // a dot, for example "1001,3.50,0.00,-2.25".
        if (avatar == PlayerAvatar.instance) { TeleportLocalController(pos); return; }
        if (SemiFunc.IsMultiplayer() && ModeManager.IsPrivate)
        {
            Photon.Pun.PhotonView pv = avatar.GetComponent<Photon.Pun.PhotonView>();
            if (pv != null)
                LuckyFx.Broadcast(LuckyFx.TELEPORT,
                    string.Format(CultureInfo.InvariantCulture, "{0},{1:F2},{2:F2},{3:F2}", pv.ViewID, pos.x, pos.y, pos.z));
        }
    }

    internal static void TeleportLocalController(Vector3 pos)
    {
        PlayerController pc = PlayerController.instance;
        if (pc == null) return;
        if (pc.rb != null)
        {
            // Zeroing velocity stops leftover momentum from carrying the player off the target.
            // Both the rigidbody and the transform are written, so neither keeps the old position.
            pc.rb.velocity = Vector3.zero;
            pc.rb.position = pos;
        }
        pc.transform.position = pos;
    }


    internal static void UpgradePlayer(PlayerAvatar avatar, string upgradeName, int amount = 1)
    {
        if (avatar == null || PunManager.instance == null) return;
        string steamId = SemiFunc.PlayerGetSteamID(avatar);
        // Upgrades are keyed by Steam ID, so an avatar without one gets nothing.
        if (string.IsNullOrEmpty(steamId)) return;
        if (SemiFunc.IsMultiplayer())
        {
            Photon.Pun.PhotonView pv = PunManager.instance.GetComponent<Photon.Pun.PhotonView>();
            if (pv != null)
                pv.RPC("TesterUpgradeCommandRPC", Photon.Pun.RpcTarget.All,
                    steamId, upgradeName, amount);
        }
        else
        {
            PunManager.instance.TesterUpgradeCommandRPC(steamId, upgradeName, amount, default(Photon.Pun.PhotonMessageInfo));
        }
    }

    internal static void HealPlayer(PlayerAvatar avatar, int amount)
    {
        if (avatar != null && avatar.playerHealth != null) avatar.playerHealth.HealOther(amount, true);
    }

    internal static List<Enemy> GetSpawnedEnemies()
    {
        List<Enemy> result = new List<Enemy>();
        if (EnemyDirector.instance == null) return result;
        foreach (EnemyParent p in EnemyDirector.instance.enemiesSpawned)
        {
            if (p == null) continue;
            // The Enemy component may sit on a child and is searched for even when inactive, but
            // only enemies whose object is active in the hierarchy are returned.
            Enemy e = p.GetComponentInChildren<Enemy>(true);
            if (e != null && e.gameObject.activeInHierarchy) result.Add(e);
        }
        return result;
    }


    /// <summary>Enemies move locally on every client (the game's own position
    /// snapshots keep them synced), so no RPC is needed for a teleport.</summary>
    internal static void TeleportEnemy(Enemy enemy, Vector3 pos)
    {
        if (enemy != null) enemy.EnemyTeleported(pos);
    }

    // ----- valuables -----

    internal static List<ValuableObject> GetLooseValuables(bool includeInCart = true)
    {
        List<ValuableObject> result = new List<ValuableObject>();
        List<GameObject> haul = RoundDirector.instance != null ? RoundDirector.instance.dollarHaulList : null;
        foreach (ValuableObject v in UnityEngine.Object.FindObjectsOfType<ValuableObject>())
        {
            if (v == null) continue;
            if (v.GetComponent<LuckyBlock>() != null) continue; // skip lucky blocks
            // Lucky block items are kept only when IsLucky is false. With includeInCart false,
            // IsInCart also drops carts themselves and anything riding in them.
            LuckyBlockItem lbItem = v.GetComponent<LuckyBlockItem>();
            if (lbItem != null && lbItem.IsLucky) continue;
            if (haul != null && haul.Contains(v.gameObject)) continue; // in the extraction zone
            if (!includeInCart && IsInCart(v)) continue;
            result.Add(v);
        }
        return result;
    }


    internal static bool IsInCart(Component c)
    {
        if (c == null) return false;
        PhysGrabObjectImpactDetector det = c.GetComponent<PhysGrabObjectImpactDetector>();
        // True both for objects riding in a cart and for the cart itself; components without an
        // impact detector count as not in a cart.
        return det != null && (det.inCart || det.isCart);
    }


    internal static float GetValuableValue(ValuableObject v)
    {
        EnsureReflection();
        if (v == null || _fValCurrent == null) return 0f;
        // Returns 0 when the valuable is null or the field was not found, which
        // TeleportValuableSafe treats as nothing to reduce.
        return (float)_fValCurrent.GetValue(v);
    }

    /// <summary>Sets and syncs the value to everyone (mirrors DollarValueSetRPC).</summary>
    internal static void SetValuableValue(ValuableObject v, float value)
    {
        EnsureReflection();
        if (v == null || _fValCurrent == null) return;
        // The value is rounded to a whole number and floored at zero: 95.6 becomes 96 and -3
        // becomes 0. Current and original values are both overwritten and the set flag is raised.
        // Only Others receive the RPC, since this client already holds the value.
        value = Mathf.Max(0f, Mathf.Round(value));
        _fValCurrent.SetValue(v, value);
        if (_fValOriginal != null) _fValOriginal.SetValue(v, value);
        if (_fValSet != null) _fValSet.SetValue(v, true);
        if (SemiFunc.IsMultiplayer())
        {
            Photon.Pun.PhotonView pv = v.GetComponent<Photon.Pun.PhotonView>();
            if (pv != null && pv.ViewID != 0)
                pv.RPC("DollarValueSetRPC", Photon.Pun.RpcTarget.Others, value);
        }
    }


    /// <summary>Teleports an object, keeping its rotation.</summary>
    internal static void TeleportPhysObject(PhysGrabObject o, Vector3 pos)
    {
        if (o != null) o.Teleport(pos, o.transform.rotation);
    }

    /// <summary>Valuable-specific variant: clears the rigidbody's motion,
    /// raycasts down to the floor, and grants the new position spawn-grace so
    /// falling loot can't shatter its value.</summary>
    internal static void TeleportValuableSafe(ValuableObject v, Vector3 pos, bool snapToFloor = true)
    {
        if (v == null) return;
        PhysGrabObject o = v.GetComponent<PhysGrabObject>();
        if (o == null) return;

        PhysGrabObjectImpactDetector det = v.GetComponent<PhysGrabObjectImpactDetector>();
        if (det != null) det.ImpactDisable(IMPACT_GRACE_SECONDS); // spawn-grace: no breakage on landing

        Rigidbody rb = o.rb;
        // Kinematic bodies are left untouched; a moving body is stopped so it does not keep its
        // pre-teleport speed at the new spot.
        if (rb != null && !rb.isKinematic)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        o.Teleport(snapToFloor ? FloorBelow(pos) : pos, o.transform.rotation);

        // Moving loot costs it value.
        float loss = TeleportValueLoss;
        if (loss > 0f)
        {
            float value = GetValuableValue(v);
            // A valuable worth 1000 with the default 0.05 loss becomes 950 after SetValuableValue
            // rounds it; loot worth zero is skipped.
            if (value > 0f) SetValuableValue(v, value * (1f - loss));
        }
    }

    private static Vector3 FloorBelow(Vector3 pos)
    {
        // Casts from 1.5 above the target, 6 units down against every layer, ignoring triggers,
        // and places the object 0.35 above the hit. A target with no floor within 4.5 below it is
        // returned unchanged.
        if (Physics.Raycast(pos + Vector3.up * 1.5f, Vector3.down, out RaycastHit hit, 6f,
                ~0, QueryTriggerInteraction.Ignore))
            return hit.point + Vector3.up * 0.35f;
        return pos;
    }


    /// <summary>Destroys a valuable with the game's own routine (module cleanup + sync).</summary>
    internal static void DestroyValuable(ValuableObject v)
    {
        if (v == null) return;
        PhysGrabObjectImpactDetector det = v.GetComponent<PhysGrabObjectImpactDetector>();
        // The impact detector's own destroy routine is used when present; a plain Destroy of the
        // game object is the fallback.
        if (det != null) det.DestroyObject(true);
        else UnityEngine.Object.Destroy(v.gameObject);
    }

    // ----- extraction / haul goal -----


    internal static ExtractionPoint GetActiveExtraction()
    {
        EnsureReflection();
        if (RoundDirector.instance == null || _fExtCurrent == null) return null;
        // Null when no round director exists, the field was not found, or it holds no extraction
        // point.
        return _fExtCurrent.GetValue(RoundDirector.instance) as ExtractionPoint;
    }

    /// <summary>Sets the extraction's haul goal and syncs it (mirrors HaulGoalSetRPC).</summary>
    internal static void SetHaulGoal(ExtractionPoint ep, int value)
    {
        if (ep == null) return;
        // The goal is floored at 1, so a request of 0 or below becomes 1.
        value = Mathf.Max(1, value);
        if (SemiFunc.IsMultiplayer())
        {
            Photon.Pun.PhotonView pv = ep.GetComponent<Photon.Pun.PhotonView>();
            if (pv != null && pv.ViewID != 0)
                pv.RPC("HaulGoalSetRPC", Photon.Pun.RpcTarget.All, value);
        }
        else
        {
            ep.HaulGoalSetRPC(value, default(Photon.Pun.PhotonMessageInfo));
        }
    }


    internal static List<Vector3> GetRandomLevelPoints(int count)
    {
        // When no reachable points exist, a ring of radius 5 around the local player, or around
        // the world origin if there is no local player, is used instead.
        List<LevelPoint> points = LevelPointUtils.GetReachablePoints(LuckyBlockSpawner.MaxSpawnDistance);
        List<Vector3> result = new List<Vector3>(count);
        if (points.Count == 0)
        {
            PlayerAvatar localPlayer = PlayerAvatar.instance;
            return SpawnUtils.GetFloorRing(localPlayer != null ? localPlayer.transform.position : Vector3.zero, count, 5f);
        }
        for (int i = 0; i < count; i++)
        {
            // Points are drawn with replacement, so the same point can be returned more than once.
            LevelPoint p = points[UnityEngine.Random.Range(0, points.Count)];
            result.Add(LevelPointUtils.ToSpawnPosition(p));
        }
        return result;
    }

    // ----- grenades -----

    private static Item _grenadeItem;

    private static Item FindGrenadeItem()
    {
        // The result is cached after the first match. The search picks the first item whose
        // lowercased name contains "grenade" but neither "mine" nor "human"; when none matches,
        // the search repeats on every call.
        if (_grenadeItem != null) return _grenadeItem;
        foreach (Item it in Items.AllItems)
        {
            string n = it.name.ToLowerInvariant();
            if (n.Contains("grenade") && !n.Contains("mine") && !n.Contains("human"))
            {
                _grenadeItem = it;
                break;
            }
        }
        return _grenadeItem;
    }

    internal static void SpawnGrenadeAt(Vector3 pos, float fuse)
    {
        Item gItem = FindGrenadeItem();
        if (gItem == null) return;
        GameObject grenade;
        // Multiplayer spawns go through the library's network spawn; single player instantiates
        // the prefab locally.
        if (SemiFunc.IsMultiplayer())
            grenade = Items.SpawnItem(gItem, pos, Quaternion.identity);
        else
            grenade = UnityEngine.Object.Instantiate(gItem.prefab.Prefab, pos, Quaternion.identity);
        if (grenade == null) return;
        ItemGrenade comp = grenade.GetComponentInChildren<ItemGrenade>();
        if (comp != null)
        {
            comp.isSpawnedGrenade = true;
            // Flags the grenade as spawned and sets its timer to the given fuse, for example 1.6
            // from the meteor shower.
            comp.tickTime = fuse;
        }
        ItemToggle tog = grenade.GetComponentInChildren<ItemToggle>();
        if (tog != null) tog.toggleState = true; // arm the pin
    }

    /// <summary>Releases the local player's held object so a teleport isn't fought back
    /// by the grab-follow every frame (which would yank it back to the grabber).
    /// No-op when nothing is held.</summary>
    internal static void ReleaseLocalGrab()
    {
        EnsureReflection();
        PhysGrabber grabber = PhysGrabber.instance;
        if (grabber == null || !grabber.grabbed || _fGrabbedObj == null) return;
        PhysGrabObject held = _fGrabbedObj.GetValue(grabber) as PhysGrabObject;
        if (held == null) return;
        Photon.Pun.PhotonView pv = held.GetComponent<Photon.Pun.PhotonView>();
        // A held object without a PhotonView is released with view ID 0.
        int viewId = pv != null ? pv.ViewID : 0;
        grabber.OverrideGrabRelease(viewId, 1.0f);
    }

}
