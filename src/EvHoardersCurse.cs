/*
 * Unlucky event, weight 2, that can run with more than two loose valuables; it takes one random
 * level point and teleports every loose valuable into a stacked grid around it.
 */
using UnityEngine;

public class EvHoardersCurse : LuckyEvent
{
    public override string Id => "HoardersCurse"; public override string Label => "Hoarder's Curse — all loot piles up in one room"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 2f;
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetLooseValuables(false).Count > 2;
    public override void Execute(LuckyEventContext ctx)
    {
        var pts = EventHelpers.GetRandomLevelPoints(1);
        if (pts.Count == 0) return;
        var center = pts[0];
        int i = 0;
        float off = 1.35f;
        foreach (var v in EventHelpers.GetLooseValuables(false))
        {
            int n = i++;
            // The grid holds 16 valuables per layer in a 4x4 square with 0.9 spacing, shifted by
            // 1.35 so the columns sit at -1.35, -0.45, 0.45 and 1.35; each layer is 0.8 higher.
            // For example, n=21 gives layer 1 and col 5, which is an offset of (-0.45, 0.8,
            // -0.45).
            int col = n % 16; int layer = n / 16;
            var delta = new Vector3((col % 4) * 0.9f - off, layer * 0.8f, (col / 4) * 0.9f - off);
            EventHelpers.TeleportValuableSafe(v, center + delta, false);
        }
    }
}
