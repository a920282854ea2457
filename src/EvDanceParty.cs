/// <summary>
/// Wacky event, weight 2.5, that broadcasts DANCE_PARTY with argument "15"; because it requires all
/// clients, non-private multiplayer never rolls it.
/// </summary>
public class EvDanceParty : LuckyEvent
{
    public override string Id => "DanceParty"; public override string Label => "Dance Party — everybody boogie 15s";
    public override LuckyEventCategory Category => LuckyEventCategory.Wacky; public override float DefaultWeight => 2.5f;
    public override bool RequiresAllClients => true;
    public override void Execute(LuckyEventContext ctx) { LuckyFx.Broadcast(LuckyFx.DANCE_PARTY, "15"); }
}
