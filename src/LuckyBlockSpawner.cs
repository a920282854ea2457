using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Configuration = BepInEx.Configuration;

// Thin coordinator only — all graph knowledge lives in LevelPointUtils.
internal static class LuckyBlockSpawner
{
    // SpawningEnabled + MaxSpawnDistanceFromTruck in config. BindConfig is called once
    // from LuckyBlockPlugin.Awake before the first spawn.
    internal static Configuration.ConfigEntry<bool> ConfigEnabled;
    internal static Configuration.ConfigEntry<float> ConfigMaxSpawnDistance;
    internal static Configuration.ConfigEntry<float> ConfigDensityPercent;

    // De-dupe: OnLevelGenDone_Patch and the backup coroutine can
    // both run within the same loading moment — the first one through wins.
    private static int _spawnedForLevel = -1;
    /// <summary>
    /// Minimum gap in metres between blocks in the first placement pass.
    /// </summary>
    private const float MIN_BLOCK_SPACING = 4f;   // nothing spawns within 4 m of another Lucky Block
    private const int NO_LEVEL = -1;

    /// <summary>
    /// A null entry means config is not bound yet, so each property falls back to its default.
    /// </summary>
    public static bool Enabled =>
        ConfigEnabled == null || ConfigEnabled.Value;

    public static float MaxSpawnDistance =>
        ConfigMaxSpawnDistance == null ? 100f : ConfigMaxSpawnDistance.Value;

    public static float DensityPercent =>
        ConfigDensityPercent == null ? 30f : Mathf.Clamp(ConfigDensityPercent.Value, 1f, 1000f);

    internal static void BindConfig(Configuration.ConfigFile config)
    {
        ConfigEnabled = config.Bind("General", "SpawningEnabled", true,
            "Master on/off switch. When false, no Lucky Blocks spawn — the mod stays installed but does nothing.");
        ConfigMaxSpawnDistance = config.Bind("General", "MaxSpawnDistanceFromTruck", 100f,
            new Configuration.ConfigDescription(
                "Blocks never spawn further than this many metres from the truck. Stops one showing up " +
                "somewhere nobody will ever walk to.",
                new Configuration.AcceptableValueRange<float>(20f, 400f)));
        ConfigDensityPercent = config.Bind("General", "DensityPercent", 30f,
            new Configuration.ConfigDescription(
                "How many Lucky Blocks spawn per level, as a percentage of that level's room count " +
                "(rounded, minimum 1 block). E.g. 10 rooms at 30% = 3 blocks; at 1000% = 100 blocks " +
                "(10 per room) for maximum chaos. 1% is the floor on purpose — use SpawningEnabled to " +
                "turn the mod off entirely instead of setting this to 0.",
                new Configuration.AcceptableValueRange<float>(1f, 1000f)));
    }

    // Called on every SceneManager.sceneLoaded Single-load so the next level spawns fresh.
    internal static void ResetSpawnFlag() => _spawnedForLevel = NO_LEVEL;

    /// <summary>
    /// Waits for the level graph (LevelPointUtils.WaitForGraph), then re-checks
    /// RunIsLevel/IsMasterClientOrSingleplayer in case the run ended mid-wait before spawning.
    /// </summary>
    internal static IEnumerator SpawnWhenGraphReady(string caller)
    {
        // Waits at most 20 seconds; after that, placement goes ahead with whatever points exist.
        yield return LevelPointUtils.WaitForGraph(20f);
        if (RunManager.instance == null) yield break;
        if (!SemiFunc.RunIsLevel()) yield break;
        if (!SemiFunc.IsMasterClientOrSingleplayer()) yield break;
        try { SpawnForCurrentLevel(caller); }
        catch (System.Exception e) { Debug.LogError($"[LuckyBlock] Spawn ({caller}) failed (ignored): {e}"); }
    }

    internal static void SpawnForCurrentLevel(string caller = "?")
    {
        if (!Enabled)
        {
            Debug.Log($"[LuckyBlock] SpawnForCurrentLevel({caller}): spawning disabled in config — skip.");
            return;
        }

        // The level is derived from levels completed and capped at 20, so levels past 20 share one
        // guard key.
        int level = GetCurrentLevel();
        // Guard first — several callers can fire inside the same loading moment.
        if (_spawnedForLevel == level)
        {
            Debug.Log($"[LuckyBlock] SpawnForCurrentLevel({caller}): already spawned for level {level} — skip.");
            return;
        }

        if (LuckyBlockManager.Instance == null)
        {
            Debug.LogError("[LuckyBlock] LuckyBlockManager.Instance is null — cannot spawn.");
            return;
        }
        // The flag is set before placement, so a failure later in this method is not retried for
        // the same level.
        _spawnedForLevel = level;

        int blockCount = GetBlockCount();

        Debug.Log($"[LuckyBlock] Spawning {blockCount} block(s) for level {level} (caller: {caller}).");

        var points = LevelPointUtils.GetReachablePoints(MaxSpawnDistance);
        // With no reachable points, blocks are placed in a ring around the player instead.
        if (points.Count == 0) { FallbackSpawn(blockCount); return; }

        // Shuffle so blocks don't cluster at the first points in list order.
        for (int i = points.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            var tmp = points[i]; points[i] = points[j]; points[j] = tmp;
        }

        // Pass 1: at least 4 m from every other Lucky Block, so pickups read as distinct finds.
        var pos = new List<Vector3>();
        var taken = new List<Vector3>();
        foreach (var p in points)
        {
            if (pos.Count >= blockCount) break;
            Vector3 v = LevelPointUtils.ToSpawnPosition(p);
            bool tooClose = false;
            foreach (var q in taken)
                if (Vector3.Distance(v, q) < MIN_BLOCK_SPACING) { tooClose = true; break; }
            if (tooClose) continue;
            pos.Add(v); taken.Add(v);
        }
        // Pass 2 (only if pass 1 came up short): fill the rest with no spacing rule, but still
        // insist on a clear point (>0.5 m from any block) so nothing is stacked inside another.
        if (pos.Count < blockCount)
        {
            foreach (var p in points)
            {
                if (pos.Count >= blockCount) break;
                Vector3 v = LevelPointUtils.ToSpawnPosition(p);
                bool tooClose = false;
                foreach (var q in taken)
                    if (Vector3.Distance(v, q) < 0.5f) { tooClose = true; break; }
                if (tooClose) continue;
                pos.Add(v); taken.Add(v);
            }
        }

        LuckyBlockManager.Instance.SpawnBlocks(pos);
        Debug.Log($"[LuckyBlock] Sent {pos.Count}/{blockCount} block position(s) to manager.");
    }

    // Spawns a single block outside of level setup, so the per-level guard does not apply.
    // Returns the spawned block, or null if the manager won't allow it.
    internal static GameObject SpawnOne(Vector3 pos)
    {
        if (LuckyBlockManager.Instance == null)
        {
            Debug.LogError("[LuckyBlock] SpawnOne: LuckyBlockManager.Instance is null.");
            return null;
        }
        var spawned = LuckyBlockManager.Instance.SpawnBlocks(new List<Vector3> { pos });
        return spawned.Count > 0 ? spawned[0] : null;
    }

    /// <summary>
    /// E.g. 2 levels completed gives level 3.
    /// </summary>
    internal static int GetCurrentLevel() =>
        Mathf.Clamp(SemiFunc.RunGetLevelsCompleted() + 1, 1, 20);

    // Share of this level's room count (LevelPointUtils.CountRooms).
    private static int GetBlockCount()
    {
        int rooms = LevelPointUtils.CountRooms();
        if (rooms > 0)
            return Mathf.Max(1, Mathf.RoundToInt(rooms * (DensityPercent / 100f)));
        Debug.LogWarning("[LuckyBlock] GetBlockCount: could not read the room count — using the fallback formula.");
        return FallbackBlockCount(GetCurrentLevel());
    }

    private static int FallbackBlockCount(int level)
    {
        int[] curve = { 2, 5, 7, 9 };
        // E.g. level 2 gives 5 and level 6 gives 9 + 2×2 = 13, each then varied by −1 to +1 with a
        // floor of 1.
        int baseCount = level <= curve.Length
            ? curve[level - 1]
            : curve[curve.Length - 1] + ((level - curve.Length) * 2); // +2 per level past 4
        return Mathf.Max(1, baseCount + Random.Range(-1, 2));
    }

    private static void FallbackSpawn(int count)
    {
        Debug.LogWarning("[LuckyBlock] No interior LevelPathPoints — using fallback ring.");
        var player = PlayerAvatar.instance;
        if (player == null || LuckyBlockManager.Instance == null) return;
        var positions = new List<Vector3>(count);
        for (int i = 0; i < count; i++)
        {
            // Evenly spaced angles with the distance growing by 1.5 m per block, starting at 6 m,
            // so blocks do not overlap.
            float angle = (360f / count) * i * Mathf.Deg2Rad;
            float dist = 6f + i * 1.5f;
            Vector3 intended = new Vector3(Mathf.Cos(angle) * dist, 0, Mathf.Sin(angle) * dist);
            Vector3 spawnPos;
            // Casts down from 5 m above to find the floor; on a miss the point stays at player
            // height plus 0.4 m.
            if (Physics.Raycast(player.transform.position + intended + Vector3.up * 5f,
                    Vector3.down, out var hit, 12f))
                spawnPos = hit.point + Vector3.up * 0.4f;
            else
                spawnPos = player.transform.position + intended + Vector3.up * 0.4f;
            positions.Add(spawnPos);
        }
        LuckyBlockManager.Instance.SpawnBlocks(positions);
    }
}
