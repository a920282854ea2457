/// <summary>
/// Unlucky event, weight 4, that forces a 3-second tumble lock on the opener through
/// RandomEventRoller and tags the call "[LuckyBlock]".
/// </summary>
public class EvTumble : LuckyEvent
{
    public override string Id => "Tumble"; public override string Label => "Knockdown — tumble lock 3s"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 4f;
    public override void Execute(LuckyEventContext ctx) { RandomEventRoller.ForceTumbleLock(ctx.Opener, 3f, "[LuckyBlock]"); }
}
