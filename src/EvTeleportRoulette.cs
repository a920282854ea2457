/*
 * Unlucky event, weight 3, that teleports the opener to one random level point; if no point comes
 * back, nothing happens.
 */
using UnityEngine;

public class EvTeleportRoulette : LuckyEvent
{
    public override string Id => "TeleportRoulette"; public override string Label => "Teleport Roulette — opener sent somewhere"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 3f;
    public override void Execute(LuckyEventContext ctx)
    {
        var pts = EventHelpers.GetRandomLevelPoints(1);
        if (pts.Count > 0) EventHelpers.TeleportPlayer(ctx.Opener, pts[0]);
    }
}
