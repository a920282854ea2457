/*
 * Lucky event, weight 3, that multiplies the value of one randomly chosen loose valuable by ten,
 * so 150 becomes 1500; values of zero or less stay as they are.
 */
using UnityEngine;

public class EvScavengerHunt : LuckyEvent
{
    public override string Id => "ScavengerHunt"; public override string Label => "Scavenger Hunt — one hidden valuable ×10"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky; public override float DefaultWeight => 3f;
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetLooseValuables(true).Count > 0;
    public override void Execute(LuckyEventContext ctx)
    {
        var vals = EventHelpers.GetLooseValuables(false);
        // Eligibility checks GetLooseValuables(true), so when the false list is empty the true
        // list is tried before giving up.
        if (vals.Count == 0) vals = EventHelpers.GetLooseValuables(true);
        if (vals.Count == 0) return;
        var pick = vals[Random.Range(0, vals.Count)];
        float val = EventHelpers.GetValuableValue(pick);
        if (val > 0f) EventHelpers.SetValuableValue(pick, val * 10f);
    }
}
