/*
 * Defines the Chaotic outcomes that rearrange the level: moving loot, players and enemies,
 * dropping grenades, launching physics objects and switching off gravity on loot. Each class
 * supplies an id, a label, a category and a base weight, an optional CanRun check against the
 * current level state, and an Execute that works through the shared helpers. CanRun and Execute
 * query the world separately, so Execute re-fetches its list rather than relying on what the check
 * saw.
 */
using System.Collections.Generic;
using UnityEngine;

public class EvTreasureMigration : LuckyEvent
{
    public override string Id => "TreasureMigration";
    public override string Label => "Treasure Migration — all loot scatters";
    public override LuckyEventCategory Category => LuckyEventCategory.Chaotic;
    public override float DefaultWeight => 2f;
    /// <summary>
    /// Needs at least three loose valuables outside carts; with only two, the event cannot be
    /// rolled.
    /// </summary>
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetLooseValuables(includeInCart: false).Count > 2;
    public override void Execute(LuckyEventContext ctx)
    {
        List<ValuableObject> valuables = EventHelpers.GetLooseValuables(includeInCart: false);
        // Targets are reachable level points, one requested per valuable. The loop is bounded by
        // both counts, so a shorter target list leaves the extra valuables where they are.
        List<Vector3> targets = EventHelpers.GetRandomLevelPoints(valuables.Count);
        for (int i = 0; i < valuables.Count && i < targets.Count; i++)
            EventHelpers.TeleportValuableSafe(valuables[i], targets[i]);
    }
}

public class EvPositionSwap : LuckyEvent
{
    public override string Id => "PositionSwap";
    public override string Label => "Musical Chairs — everyone swaps positions";
    public override LuckyEventCategory Category => LuckyEventCategory.Chaotic;
    public override float DefaultWeight => 3f;
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetAllPlayers().Count >= 2;
    public override void Execute(LuckyEventContext ctx)
    {
        List<PlayerAvatar> players = EventHelpers.GetAllPlayers();
        List<Vector3> positions = new List<Vector3>(players.Count);
        foreach (PlayerAvatar p in players) positions.Add(p.transform.position);
        // Each player moves to the next player's saved position, and the last wraps to the first.
        // With A, B and C, A lands where B stood, B where C stood and C where A stood. Positions
        // are captured before any move, so later teleports read the original spots.
        for (int i = 0; i < players.Count; i++)
            EventHelpers.TeleportPlayer(players[i], positions[(i + 1) % positions.Count]);
    }
}

public class EvMeteorShower : LuckyEvent
{
    public override string Id => "MeteorShower";
    public override string Label => "Meteor Shower — grenades rain on everyone";
    public override LuckyEventCategory Category => LuckyEventCategory.Chaotic;
    public override float DefaultWeight => 2.5f;
    public override void Execute(LuckyEventContext ctx)
    {
        foreach (PlayerAvatar p in EventHelpers.GetAllPlayers())
        {
            if (p == null) continue;
            Vector3 pos = p.transform.position;
            // Three grenades per player, each offset up to 2.5 units on both horizontal axes and
            // released 6 units above the player, with a fuse of 1.6 passed to SpawnGrenadeAt.
            for (int i = 0; i < 3; i++)
            {
                Vector3 offset = new Vector3(Random.Range(-2.5f, 2.5f), 0f, Random.Range(-2.5f, 2.5f));
                EventHelpers.SpawnGrenadeAt(pos + offset + Vector3.up * 6f, 1.6f);
            }
        }
    }
}

public class EvEarthquake : LuckyEvent
{
    public override string Id => "Earthquake";
    public override string Label => "Earthquake — everything gets launched";
    public override LuckyEventCategory Category => LuckyEventCategory.Chaotic;
    public override float DefaultWeight => 3f;
    public override void Execute(LuckyEventContext ctx)
    {
        foreach (PhysGrabObject obj in Object.FindObjectsOfType<PhysGrabObject>())
        {
            // Objects riding in a cart, and carts themselves, are left alone, as are kinematic
            // bodies, which AddForce would not move.
            if (obj == null || EventHelpers.IsInCart(obj)) continue;
            Rigidbody rb = obj.GetComponent<Rigidbody>();
            if (rb == null || rb.isKinematic) continue;
            // VelocityChange ignores mass, so every object gets the same kick: 2 to 4 upward and
            // up to 1.5 sideways on each axis.
            Vector3 force = new Vector3(Random.Range(-1.5f, 1.5f), Random.Range(2f, 4f), Random.Range(-1.5f, 1.5f));
            rb.AddForce(force, ForceMode.VelocityChange);
        }
        LuckyFx.Broadcast(LuckyFx.SHAKE, "5,1.5"); // shake for everyone
    }
}

public class EvVacuumPulse : LuckyEvent
{
    public override string Id => "VacuumPulse";
    public override string Label => "Vacuum Pulse — loot flies to the block";
    public override LuckyEventCategory Category => LuckyEventCategory.Chaotic;
    public override float DefaultWeight => 2f;
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetLooseValuables(includeInCart: false).Count > 1;
    public override void Execute(LuckyEventContext ctx)
    {
        List<ValuableObject> valuables = EventHelpers.GetLooseValuables(includeInCart: false);
        // The ring size is the valuable count but no less than three. The modulo wraps the index
        // in case the ring comes back shorter; for example, 2 valuables on a 3-slot ring use slots
        // 0 and 1.
        List<Vector3> floor = SpawnUtils.GetFloorRing(ctx.BlockPos, Mathf.Max(3, valuables.Count), 2.2f);
        int n = 0;
        foreach (ValuableObject v in valuables)
            EventHelpers.TeleportValuableSafe(v, floor[n++ % floor.Count]);
    }
}

public class EvEnemyScatter : LuckyEvent
{
    public override string Id => "EnemyScatter";
    public override string Label => "The Rapture — every enemy teleports away";
    public override LuckyEventCategory Category => LuckyEventCategory.Chaotic;
    public override float DefaultWeight => 2f;
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetSpawnedEnemies().Count > 0;
    public override void Execute(LuckyEventContext ctx)
    {
        List<Enemy> enemies = EventHelpers.GetSpawnedEnemies();
        // Each active enemy gets an independently drawn random point, so two enemies can land on
        // the same point.
        List<Vector3> targets = EventHelpers.GetRandomLevelPoints(enemies.Count);
        for (int i = 0; i < enemies.Count && i < targets.Count; i++)
            EventHelpers.TeleportEnemy(enemies[i], targets[i]);
    }
}

public class EvZeroGLoot : LuckyEvent
{
    public override string Id => "ZeroGLoot";
    public override string Label => "Zero-G Loot — valuables float for 15s";
    public override LuckyEventCategory Category => LuckyEventCategory.Chaotic;
    public override float DefaultWeight => 3f;
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetLooseValuables(includeInCart: false).Count > 0;
    public override void Execute(LuckyEventContext ctx)
    {
        foreach (ValuableObject v in EventHelpers.GetLooseValuables(includeInCart: false))
        {
            PhysGrabObject obj = v.GetComponent<PhysGrabObject>();
            if (obj == null) continue;
            // The gravity override lasts 15, matching the label; valuables without a
            // PhysGrabObject are skipped entirely.
            obj.OverrideZeroGravity(15f);
            // a gentle upward nudge so they look like they're drifting
            Rigidbody rb = obj.GetComponent<Rigidbody>();
            if (rb != null && !rb.isKinematic) rb.AddForce(Vector3.up * 1.2f, ForceMode.VelocityChange);
        }
    }
}
