/// <summary>
/// Wacky event, weight 3, that broadcasts the BUTTERFINGERS effect with an empty argument;
/// RequiresAllClients keeps it out of non-private multiplayer rolls.
/// </summary>
public class EvButterFingers : LuckyEvent
{
    public override string Id => "ButterFingers"; public override string Label => "Butter Fingers — everyone drops their grab";
    public override LuckyEventCategory Category => LuckyEventCategory.Wacky; public override float DefaultWeight => 3f;
    public override bool RequiresAllClients => true;
    public override void Execute(LuckyEventContext ctx) { LuckyFx.Broadcast(LuckyFx.BUTTERFINGERS, ""); }
}
