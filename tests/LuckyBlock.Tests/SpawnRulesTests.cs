/*
 * Checks block spawning against levels whose path points are moved, disconnected or removed after
 * loading. QuietLevel loads a level with spawning turned off and then turns it back on. Spawn
 * clears the once-per-level flag, spawns, and returns every block position, so each test compares
 * positions against its own layout.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Where and how many blocks spawn.</summary>
public class SpawnRulesTests
{
    // A level loaded with spawning off, so a test can reshape it before it spawns.
    private static PlayerAvatar QuietLevel(int rooms)
    {
        Host.Start();
        // With spawning off, LoadLevel spawns no blocks of its own before the test reshapes the
        // level.
        LuckyBlockSpawner.ConfigEnabled.Value = false;
        PlayerAvatar player = Program.LoadLevel(rooms);
        LuckyBlockSpawner.ConfigEnabled.Value = true;
        return player;
    }

    private static List<Vector3> Spawn()
    {
        // Without this reset, a second spawn for the same level is refused.
        LuckyBlockSpawner.ResetSpawnFlag();
        LuckyBlockSpawner.SpawnForCurrentLevel("test");
        return Program.LuckyBlocks().Select(b => b.transform.position).ToList();
    }

    [Fact]
    public void SpawningDisabled_SpawnsNothing()
    {
        QuietLevel(rooms: 10);
        Assert.Empty(Program.LuckyBlocks());
    }

    [Fact]
    public void CrowdedPoints_FillUpWithASecondPassHalfAMetreApart()
    {
        QuietLevel(rooms: 2);
        float[] xs = { 5f, 6f, 7f, 7.2f };
        // Only non-truck points are moved, because those are where blocks go.
        List<LevelPoint> points = LevelGenerator.Instance.LevelPathPoints.Where(p => !p.Truck).ToList();
        for (int i = 0; i < 4; i++) points[i].transform.position = new Vector3(xs[i], 0f, 0f);
        LuckyBlockSpawner.ConfigDensityPercent.Value = 200f;   // 4 blocks wanted

        List<Vector3> blocks = Spawn();

        Assert.Equal(3, blocks.Count);   // 7 and 7.2 are too close for two
        // Each block sits 0.5 above its point.
        Assert.Contains(new Vector3(5f, 0.5f, 0f), blocks);
        Assert.Contains(new Vector3(6f, 0.5f, 0f), blocks);
        // With the flag still set from Spawn, a second call only logs "already spawned".
        Assert.Contains("already spawned", Host.Console(() => LuckyBlockSpawner.SpawnForCurrentLevel("again")));
    }

    [Fact]
    public void BlocksStayWithinTheTruckDistanceEvenWhenTheGraphIsBroken()
    {
        QuietLevel(rooms: 10);
        LuckyBlockSpawner.ConfigDensityPercent.Value = 1000f;   // 100 blocks wanted
        // With a 20 m cap, only the points at x = 5, 10, 15 and 20 qualify.
        LuckyBlockSpawner.ConfigMaxSpawnDistance.Value = 20f;

        Assert.Equal(new[] { 5f, 10f, 15f, 20f }, Spawn().Select(p => p.x).OrderBy(x => x));

        // Clearing every connection breaks the graph. The spawner must warn about this but still
        // keep the distance cap.
        foreach (LevelPoint p in LevelGenerator.Instance.LevelPathPoints) p.ConnectedPoints.Clear();
        // The first blocks are removed so that only the second spawn is counted.
        Program.LuckyBlocks().ForEach(Object.Destroy);
        List<Vector3> blocks = null;
        Assert.Contains("graph looks incomplete", Host.Console(() => blocks = Spawn()));
        Assert.Equal(new[] { 5f, 10f, 15f, 20f }, blocks.Select(p => p.x).OrderBy(x => x));
    }

    [Fact]
    public void NoLevelPoints_RingAroundThePlayerWithTheFallbackCount()
    {
        PlayerAvatar player = QuietLevel(rooms: 3);
        // Removing every non-truck point forces the fallback ring around the player.
        LevelGenerator.Instance.LevelPathPoints.Where(p => !p.Truck).ToList().ForEach(p => Object.Destroy(p.gameObject));

        List<Vector3> blocks = Spawn();

        Assert.InRange(blocks.Count, 1, 3);   // level 1 of the fallback curve: 2, give or take 1
        for (int i = 0; i < blocks.Count; i++)
            Assert.Contains(blocks, b => System.Math.Abs(Vector3.Distance(b, player.transform.position + Vector3.up * 0.4f) - (6f + 1.5f * i)) < 1e-3f);
    }
}
