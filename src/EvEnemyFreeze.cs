/// <summary>
/// Lucky event, weight 4, that is eligible only while spawned enemies exist, then fetches the list
/// again and calls Freeze(10f) on each enemy in it.
/// </summary>
public class EvEnemyFreeze : LuckyEvent
{
    public override string Id => "EnemyFreeze"; public override string Label => "Deep Freeze — enemies frozen 10s"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky; public override float DefaultWeight => 4f;
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetSpawnedEnemies().Count > 0;
    public override void Execute(LuckyEventContext ctx) { foreach (var e in EventHelpers.GetSpawnedEnemies()) e.Freeze(10f); }
}
