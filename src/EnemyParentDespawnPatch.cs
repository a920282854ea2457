using HarmonyLib;
using UnityEngine;

/// <summary>
/// Blocca il Despawn dell'EnemyParent durante la nostra setup manuale.
/// </summary>
[HarmonyPatch(typeof(EnemyParent), "Despawn")]
class EnemyParentDespawnPatch
{
    static bool Prefix()
    {
        // Returning false skips the original Despawn while a manual enemy setup is in progress.
        return !SpawnUtils._spawning;
    }
}
