/// <summary>
/// Unlucky event, weight 5, that passes the opener avatar, not the block position, to the small
/// explosive cluster spawner.
/// </summary>
public class EvClusterSmall : LuckyEvent
{
    public override string Id => "ClusterSmall"; public override string Label => "Small Cluster — 3 bombs around player"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 5f;
    public override void Execute(LuckyEventContext ctx) { SpawnUtils.SpawnExplosiveCluster(ctx.Opener); }
}
