/// <summary>
/// Unlucky event, weight 7, that spawns a random explosive at the spawn position SpawnUtils
/// computes on the opener.
/// </summary>
public class EvExplosiveFeet : LuckyEvent
{
    public override string Id => "ExplosiveFeet"; public override string Label => "Explosive at Feet"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 7f;
    public override void Execute(LuckyEventContext ctx) { SpawnUtils.SpawnRandomExplosive(SpawnUtils.GetSpawnPositionOnPlayer(ctx.Opener)); }
}
