/// <summary>
/// Wacky event, weight 2, that broadcasts the AVATAR_SCALE effect with "1.6,30", the same effect
/// EvTinyPlayers sends with "0.5,30"; it requires all clients.
/// </summary>
public class EvGiantPlayers : LuckyEvent
{
    public override string Id => "GiantPlayers"; public override string Label => "Growth Spurt — giant avatars for 30s";
    public override LuckyEventCategory Category => LuckyEventCategory.Wacky; public override float DefaultWeight => 2f;
    public override bool RequiresAllClients => true;
    public override void Execute(LuckyEventContext ctx) { LuckyFx.Broadcast(LuckyFx.AVATAR_SCALE, "1.6,30"); }
}
