/// <summary>
/// Wacky event, weight 3, that broadcasts FALSE_ALARM with no argument; RequiresAllClients keeps it
/// out of non-private multiplayer rolls.
/// </summary>
public class EvFalseAlarm : LuckyEvent
{
    public override string Id => "FalseAlarm"; public override string Label => "False Alarm — something is coming...";
    public override LuckyEventCategory Category => LuckyEventCategory.Wacky; public override float DefaultWeight => 3f;
    public override bool RequiresAllClients => true;
    public override void Execute(LuckyEventContext ctx) { LuckyFx.Broadcast(LuckyFx.FALSE_ALARM, ""); }
}
