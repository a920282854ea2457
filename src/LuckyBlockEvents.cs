/*
 * Turns the opening of a block into an event on the host. Both entry points stop on any other
 * client, build a context whose opener and position fall back to the local avatar, and pass it to
 * the registry, either for a weighted random pick or for one event chosen by index.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

// Host-side entry points into the event registry.
public static class LuckyBlockEvents
{
    private static LuckyEventContext MakeContext(PlayerAvatar player, Vector3 blockPos)
    {
        if (player == null) player = PlayerAvatar.instance;
        // A zero position counts as unset, so a caller that passes Vector3.zero gets the opener's
        // own position.
        if (blockPos == Vector3.zero && player != null)
            blockPos = player.transform.position;
        return new LuckyEventContext { Opener = player, BlockPos = blockPos };
    }

    // Random pick by weight.
    public static void Roll(PlayerAvatar opener, Vector3 blockPos)
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        LuckyEventContext ctx = MakeContext(opener, blockPos);
        if (ctx.Opener == null) return;
        LuckyEventRegistry.Roll(ctx);
    }

    // Specific event by index.
    public static void TriggerSpecific(int eventIdx, PlayerAvatar player, Vector3 blockPos)
    {
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        LuckyEventContext ctx = MakeContext(player, blockPos);
        if (ctx.Opener == null) return;

        IReadOnlyList<LuckyEvent> all = LuckyEventRegistry.All;
        // Any index outside the list, such as -1, falls back to a random roll.
        if (eventIdx >= 0 && eventIdx < all.Count)
            LuckyEventRegistry.Fire(all[eventIdx], ctx);
        else
            LuckyEventRegistry.Roll(ctx);   // out-of-range index -> random
    }
}
