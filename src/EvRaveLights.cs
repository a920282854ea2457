/// <summary>
/// Wacky event, weight 2.5, that broadcasts RAVE with argument "20"; because it requires all
/// clients, non-private multiplayer leaves it out.
/// </summary>
public class EvRaveLights : LuckyEvent
{
    public override string Id => "RaveLights"; public override string Label => "Rave — rainbow lighting for 20s";
    public override LuckyEventCategory Category => LuckyEventCategory.Wacky; public override float DefaultWeight => 2.5f;
    public override bool RequiresAllClients => true;
    public override void Execute(LuckyEventContext ctx) { LuckyFx.Broadcast(LuckyFx.RAVE, "20"); }
}
