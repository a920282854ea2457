/*
 * Unlucky event, weight 2, that can run while enemies are spawned and gathers every spawned enemy
 * onto a floor ring around the opener.
 */
using UnityEngine;

public class EvPiedPiper : LuckyEvent
{
    public override string Id => "PiedPiper"; public override string Label => "Pied Piper — every enemy comes to YOU"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 2f;
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetSpawnedEnemies().Count > 0;
    public override void Execute(LuckyEventContext ctx)
    {
        var enemies = EventHelpers.GetSpawnedEnemies();
        if (ctx.Opener == null) return;
        // Asks for one ring point per enemy, and at least one point; the modulo below reuses
        // points if the ring comes back with fewer.
        var ring = SpawnUtils.GetFloorRing(ctx.Opener.transform.position, Mathf.Max(1, enemies.Count), 4f);
        int i = 0;
        foreach (var e in enemies) EventHelpers.TeleportEnemy(e, ring[i++ % ring.Count]);
    }
}
