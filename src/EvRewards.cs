/*
 * Defines the Lucky outcomes: spawning valuables, items, potions, weapons or more blocks, healing
 * everyone, and granting an upgrade. Single spawns appear 2.5 units in front of the player who
 * opened the block, while multi-spawns are laid out on a floor ring around the block position.
 * Weights are relative within the category: Valuable at 14 rolls fourteen times as often as
 * WeaponDrop at 1, since the category multiplier scales both equally.
 */
using UnityEngine;

public class EvValuable : LuckyEvent
{
    public override string Id => "Valuable";
    public override string Label => "Random Valuable";
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky;
    public override float DefaultWeight => 14f;
    public override void Execute(LuckyEventContext ctx)
    {
        SpawnUtils.SpawnRandomValuable(SpawnUtils.GetSpawnPositionInFront(ctx.Opener, 2.5f));
    }
}

public class EvJackpot : LuckyEvent
{
    public override string Id => "Jackpot";
    public override string Label => "Jackpot — 3 Valuables";
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky;
    public override float DefaultWeight => 4f;
    public override void Execute(LuckyEventContext ctx)
    {
        // A ring of three points at radius 1.8 around the opened block; each point receives its
        // own random valuable.
        foreach (Vector3 p in SpawnUtils.GetFloorRing(ctx.BlockPos, 3, 1.8f))
            SpawnUtils.SpawnRandomValuable(p);
    }
}

public class EvItem : LuckyEvent
{
    public override string Id => "Item";
    public override string Label => "Random Item";
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky;
    public override float DefaultWeight => 10f;
    public override void Execute(LuckyEventContext ctx)
    {
        SpawnUtils.SpawnRandomItem(SpawnUtils.GetSpawnPositionInFront(ctx.Opener, 2.5f));
    }
}

public class EvPotion : LuckyEvent
{
    public override string Id => "Potion";
    public override string Label => "Potion (breaks on floor)";
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky;
    public override float DefaultWeight => 6f;
    public override void Execute(LuckyEventContext ctx)
    {
        SpawnUtils.SpawnPotion(SpawnUtils.GetSpawnPositionInFront(ctx.Opener, 2.5f));
    }
}

public class EvToolChest : LuckyEvent
{
    public override string Id => "ToolChest";
    public override string Label => "Tool Chest — 2 Items";
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky;
    public override float DefaultWeight => 3f;
    public override void Execute(LuckyEventContext ctx)
    {
        // Two points at radius 1.5 place the two items side by side at the block.
        foreach (Vector3 p in SpawnUtils.GetFloorRing(ctx.BlockPos, 2, 1.5f))
            SpawnUtils.SpawnRandomItem(p);
    }
}

public class EvWeaponDrop : LuckyEvent
{
    public override string Id => "WeaponDrop";
    public override string Label => "Armory — Random Weapon";
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky;
    public override float DefaultWeight => 1.0f;
    public override void Execute(LuckyEventContext ctx)
    {
        SpawnUtils.SpawnRandomWeapon(SpawnUtils.GetSpawnPositionInFront(ctx.Opener, 2.5f));
    }
}

public class EvLuckyCluster : LuckyEvent
{
    public override string Id => "LuckyCluster";
    public override string Label => "Lucky Cluster — 3 New Blocks";
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky;
    public override float DefaultWeight => 6f;
    public override void Execute(LuckyEventContext ctx)
    {
        // If no manager instance exists, the event does nothing. Otherwise three new blocks appear
        // on a ring of radius 2 around the opened one.
        LuckyBlockManager.Instance?.SpawnBlocks(SpawnUtils.GetFloorRing(ctx.BlockPos, 3, 2f));
    }
}

public class EvHealingWave : LuckyEvent
{
    public override string Id => "HealingWave";
    public override string Label => "Healing Wave — +50 HP everyone";
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky;
    public override float DefaultWeight => 5f;
    public override void Execute(LuckyEventContext ctx)
    {
        // Heals every non-null player by 50, not just the opener.
        foreach (PlayerAvatar p in EventHelpers.GetAllPlayers()) EventHelpers.HealPlayer(p, 50);
    }
}

/// <summary>
/// Base for upgrade outcomes: subclasses give the upgrade name and the weight, and Execute grants
/// one level of that upgrade to the opener through UpgradePlayer.
/// </summary>
public abstract class EvUpgradeBase : LuckyEvent
{
    public override LuckyEventCategory Category => LuckyEventCategory.Lucky;
    protected abstract string UpgradeName { get; }
    public override void Execute(LuckyEventContext ctx)
    {
        EventHelpers.UpgradePlayer(ctx.Opener, UpgradeName);
    }
}

public class EvUpgradeSpeed : EvUpgradeBase
{
    public override string Id => "UpgradeSpeed";
    public override string Label => "Adrenaline — Sprint Speed +1";
    public override float DefaultWeight => 2.5f;
    /// <summary>
    /// Passed as the upgrade name to the tester upgrade RPC.
    /// </summary>
    protected override string UpgradeName => "Speed";
}
