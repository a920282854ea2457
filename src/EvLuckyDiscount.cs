/*
 * Lucky event, weight 2, that can run only with an active extraction whose haul goal is positive;
 * it sets the goal to 85% and rounds, so 1000 becomes 850 and 7 becomes 6.
 */
using UnityEngine;

public class EvLuckyDiscount : LuckyEvent
{
    public override string Id => "LuckyDiscount"; public override string Label => "Lucky Discount — quota −15%"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky; public override float DefaultWeight => 2f;
    public override bool CanRun(LuckyEventContext ctx) { var e = EventHelpers.GetActiveExtraction(); return e != null && e.haulGoal > 0; }
    public override void Execute(LuckyEventContext ctx) { var e = EventHelpers.GetActiveExtraction(); if (e == null) return; EventHelpers.SetHaulGoal(e, Mathf.RoundToInt(e.haulGoal * 0.85f)); }
}
