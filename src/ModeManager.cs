using BepInEx.Configuration;
using UnityEngine;

/// <summary>
/// Edition selection, backed by a BepInEx config value.
/// </summary>
public static class ModeManager
{
    internal static ConfigEntry<LuckyBlockMode> EditionConfig;

    /// <summary>The active edition; public when no config is bound.</summary>
    public static LuckyBlockMode CurrentEdition =>
        EditionConfig != null ? EditionConfig.Value : LuckyBlockMode.PublicServer;

    public static bool IsPrivate => CurrentEdition == LuckyBlockMode.PrivateServer;

    /// <summary>Edition switch.</summary>
    public static void SetEdition(LuckyBlockMode mode)
    {
        if (EditionConfig != null) EditionConfig.Value = mode;
    }
}
