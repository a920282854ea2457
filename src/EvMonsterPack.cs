/// <summary>
/// Unlucky event, weight 2.5, that asks GetFloorRing for 2 points with 3f around the block position
/// and spawns a random monster at each point returned.
/// </summary>
public class EvMonsterPack : LuckyEvent
{
    public override string Id => "MonsterPack"; public override string Label => "Monster Pack — 2 Monsters"; public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 2.5f;
    public override void Execute(LuckyEventContext ctx) { foreach (var p in SpawnUtils.GetFloorRing(ctx.BlockPos, 2, 3f)) SpawnUtils.SpawnRandomMonster(p, LuckyBlockPlugin.Instance); }
}
