/// <summary>
/// Unlucky event, weight 3, that hands the block's position, not the opener, to the large explosive
/// cluster spawner.
/// </summary>
public class EvClusterLarge : LuckyEvent
{
    public override string Id => "ClusterLarge"; public override string Label => "Large Cluster — 5 bombs around block"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 3f;
    public override void Execute(LuckyEventContext ctx) { SpawnUtils.SpawnLargeExplosiveCluster(ctx.BlockPos); }
}
