/// <summary>
/// Lucky event, weight 3, that can run when GetLooseValuables(true) returns anything; it multiplies
/// each such valuable's value by 1.25 and skips values of zero or less, so 200 becomes 250.
/// </summary>
public class EvGoldenTouch : LuckyEvent
{
    public override string Id => "GoldenTouch"; public override string Label => "Golden Touch — all loot +25% value"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky; public override float DefaultWeight => 3f;
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetLooseValuables(true).Count > 0;
    public override void Execute(LuckyEventContext ctx) { foreach (var v in EventHelpers.GetLooseValuables(true)) { float val = EventHelpers.GetValuableValue(v); if (val > 0f) EventHelpers.SetValuableValue(v, val * 1.25f); } }
}
