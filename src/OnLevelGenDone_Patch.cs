using HarmonyLib;
using UnityEngine;

// Spawns once level generation is done; the actual spawn waits for the level graph
// in a coroutine instead of running synchronously here.
[HarmonyPatch(typeof(SemiFunc), "OnLevelGenDone")]
internal static class OnLevelGenDone_Patch
{
    private static void Postfix()
    {
        try
        {
            // Only the host or single player spawns; clients receive blocks through the manager.
            if (RunManager.instance == null) return;
            if (!SemiFunc.RunIsLevel()) return;
            if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
            // The guard inside SpawnForCurrentLevel means whichever other trigger
            // ALSO still fires won't double-spawn.
            LuckyBlockPlugin.StartManagedCoroutine(LuckyBlockSpawner.SpawnWhenGraphReady("OnLevelGenDone"));
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[LuckyBlock] Spawn postfix failed (ignored): {e}");
        }
    }
}
