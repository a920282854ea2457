/// <summary>
/// Wacky event, weight 3, that broadcasts LOW_GRAVITY with argument "20"; because it requires all
/// clients, it never rolls in non-private multiplayer.
/// </summary>
public class EvLowGravity : LuckyEvent
{
    public override string Id => "LowGravity"; public override string Label => "Low Gravity — 20s of moon physics";
    public override LuckyEventCategory Category => LuckyEventCategory.Wacky; public override float DefaultWeight => 3f;
    public override bool RequiresAllClients => true;
    public override void Execute(LuckyEventContext ctx) { LuckyFx.Broadcast(LuckyFx.LOW_GRAVITY, "20"); }
}
