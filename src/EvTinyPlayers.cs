/// <summary>
/// Wacky event, weight 2, that broadcasts AVATAR_SCALE with "0.5,30", the same effect the giant
/// event sends with "1.6,30"; it requires all clients.
/// </summary>
public class EvTinyPlayers : LuckyEvent
{
    public override string Id => "TinyPlayers"; public override string Label => "Honey I Shrunk the Crew — tiny for 30s";
    public override LuckyEventCategory Category => LuckyEventCategory.Wacky; public override float DefaultWeight => 2f;
    public override bool RequiresAllClients => true;
    public override void Execute(LuckyEventContext ctx) { LuckyFx.Broadcast(LuckyFx.AVATAR_SCALE, "0.5,30"); }
}
