/// <summary>
/// Unlucky event, weight 8, the highest shown, that spawns one random monster at the position
/// SpawnUtils computes 2.5 in front of the opener.
/// </summary>
public class EvMonster : LuckyEvent
{
    public override string Id => "Monster"; public override string Label => "Random Monster"; public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 8f;
    public override void Execute(LuckyEventContext ctx) { SpawnUtils.SpawnRandomMonster(SpawnUtils.GetSpawnPositionInFront(ctx.Opener, 2.5f), LuckyBlockPlugin.Instance); }
}
