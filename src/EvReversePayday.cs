/*
 * Unlucky event, weight 2, the mirror of the discount: with an active extraction and a positive
 * haul goal it raises the goal to 115% and rounds, so 1000 becomes 1150.
 */
using UnityEngine;

public class EvReversePayday : LuckyEvent
{
    public override string Id => "ReversePayday"; public override string Label => "Reverse Payday — quota +15%"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 2f;
    public override bool CanRun(LuckyEventContext ctx) { var e = EventHelpers.GetActiveExtraction(); return e != null && e.haulGoal > 0; }
    public override void Execute(LuckyEventContext ctx) { var e = EventHelpers.GetActiveExtraction(); if (e == null) return; EventHelpers.SetHaulGoal(e, Mathf.RoundToInt(e.haulGoal * 1.15f)); }
}
