/// <summary>
/// Wacky event, weight 3, that broadcasts the BLACKOUT effect with argument "30"; because it
/// requires all clients, the registry skips it in non-private multiplayer.
/// </summary>
public class EvBlackout : LuckyEvent
{
    public override string Id => "Blackout"; public override string Label => "Blackout — lights out for 30s";
    public override LuckyEventCategory Category => LuckyEventCategory.Wacky; public override float DefaultWeight => 3f;
    public override bool RequiresAllClients => true;
    public override void Execute(LuckyEventContext ctx) { LuckyFx.Broadcast(LuckyFx.BLACKOUT, "30"); }
}
