using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Chooses level points for lucky blocks: waits for the connection pass, then walks the graph from
/// the truck.
/// </summary>
internal static class LevelPointUtils
{
    // Reachable points below this share of the level's total => the graph walk
    // found a broken island, not a real maze. Fall back to distance-from-truck.
    private const float MIN_REACHABLE_SHARE = 0.25f;
    private const float GRAPH_POLL_SECONDS = 0.25f;

    private static FieldInfo _fModuleConnected;
    private static bool _reflected;

    // ---- graph readiness -------------------------------------------------------

    // A level is ready when generation is finished and every active connectable
    // point has been connected.
    internal static bool IsGraphReady()
    {
        LevelGenerator generator = LevelGenerator.Instance;
        if (generator == null || !generator.Generated) return false;

        EnsureReflection();
        // Without the reflected field, readiness rests only on generation being finished.
        if (_fModuleConnected == null) return true;
        foreach (LevelPoint lp in generator.LevelPathPoints)
        {
            if (lp == null || !lp.ModuleConnect || !lp.gameObject.activeInHierarchy) continue;
            if (!((bool)_fModuleConnected.GetValue(lp))) return false; // pass incomplete
        }
        return true;
    }

    // Waits until the graph is ready or `timeout`, then one extra settling wait.
    internal static IEnumerator WaitForGraph(float timeout = 20f)
    {
        // Polls every 0.25s until ready or timeout, so a graph that never settles still continues
        // after about 20s.
        for (float waited = 0f; !IsGraphReady() && waited < timeout; waited += GRAPH_POLL_SECONDS)
            yield return new WaitForSecondsRealtime(GRAPH_POLL_SECONDS);
        yield return new WaitForSecondsRealtime(GRAPH_POLL_SECONDS);
    }

    // ---- point collection -------------------------------------------------------

    // Points reachable from the truck along ConnectedPoints, filtered by
    // distance-from-truck so a broken link can't strand half the level.
    internal static List<LevelPoint> GetReachablePoints(float maxDistanceFromTruck)
    {
        var points = new List<LevelPoint>();
        LevelGenerator generator = LevelGenerator.Instance;
        if (generator == null) return points;

        var allUsable = new List<LevelPoint>();
        foreach (LevelPoint lp in generator.LevelPathPoints)
        {
            if (IsUsable(lp)) allUsable.Add(lp);
        }

        LevelPoint truck = generator.LevelPathTruck;
        if (truck == null)
        {
            Debug.LogWarning("[LuckyBlock] No truck level point — using the distance-free fallback filter.");
            return allUsable;
        }

        Vector3 truckPos = truck.transform.position;
        // Breadth-first walk; marking on enqueue visits each point once even in cyclic graphs.
        var visited = new Dictionary<LevelPoint, bool> { { truck, true } };
        var queue = new Queue<LevelPoint>();
        queue.Enqueue(truck);
        while (queue.Count > 0)
        {
            LevelPoint lp = queue.Dequeue();
            if (lp == null || lp.ConnectedPoints == null) continue;
            foreach (LevelPoint connected in lp.ConnectedPoints)
            {
                if (connected == null || visited.ContainsKey(connected)) continue;
                visited[connected] = true;
                queue.Enqueue(connected);
                // Unusable points stay in the walk so points past them can still be reached; they
                // just aren't returned.
                if (!IsUsable(connected)) continue;
                if (Vector3.Distance(connected.transform.position, truckPos) > maxDistanceFromTruck) continue;
                points.Add(connected);
            }
        }

        // Graph walk found far less than the level really has -> broken links.
        if (allUsable.Count > 0 && points.Count < allUsable.Count * MIN_REACHABLE_SHARE)
        {
            var distanceFiltered = new List<LevelPoint>();
            foreach (LevelPoint lp in allUsable)
            {
                if (lp.Room == null) continue;
                if (Vector3.Distance(lp.transform.position, truckPos) <= maxDistanceFromTruck)
                    distanceFiltered.Add(lp);
            }
            Debug.LogWarning(
                $"[LuckyBlock] Only {points.Count}/{allUsable.Count} points reachable from the truck — " +
                $"graph looks incomplete, using {distanceFiltered.Count} distance-filtered point(s) instead.");
            // If the fallback is empty too, the few graph points are still returned.
            if (distanceFiltered.Count > 0) return distanceFiltered;
        }

        Debug.Log($"[LuckyBlock] Reachable level points: {points.Count}/{allUsable.Count} " +
                  $"(within {maxDistanceFromTruck:F0}m of the truck).");
        return points;
    }

    // How many distinct rooms the generated level contains.
    internal static int CountRooms()
    {
        LevelGenerator generator = LevelGenerator.Instance;
        if (generator == null) return 0;
        var rooms = new Dictionary<RoomVolume, bool>();
        foreach (LevelPoint lp in generator.LevelPathPoints)
        {
            if (lp != null && lp.Room != null) rooms[lp.Room] = true;
        }
        return rooms.Count;
    }

    // Snaps a point down onto real ground so items land on
    // the floor instead of inside level geometry.
    internal static Vector3 ToSpawnPosition(LevelPoint lp)
    {
        // Casts from 1.5m above down to 6m, so ground up to 4.5m below counts; it lands 0.4m above
        // the hit, else 0.5m above the point.
        if (Physics.Raycast(lp.transform.position + Vector3.up * 1.5f, Vector3.down,
                            out RaycastHit hit, 6f, ~0, QueryTriggerInteraction.Ignore))
            return hit.point + Vector3.up * 0.4f;
        return lp.transform.position + Vector3.up * 0.5f;
    }

    private static bool IsUsable(LevelPoint lp)
    {
        if (lp == null) return false;
        if (!lp.gameObject.activeInHierarchy) return false;
        if (lp.Truck) return false;
        // Truck and start-room points are excluded.
        if (lp.GetComponentInParent<StartRoom>() != null) return false;
        return true;
    }

    private static void EnsureReflection()
    {
        if (_reflected) return;
        // Set before the lookup so a missing field is searched for once only.
        _reflected = true;
        _fModuleConnected = typeof(LevelPoint).GetField("ModuleConnected",
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
    }
}
