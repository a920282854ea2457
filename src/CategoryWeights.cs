/*
 * Binds one float setting per outcome category under a shared config section and turns a category
 * into a non-negative multiplier. Until BindConfig has run, every entry is null and Get falls back
 * to 1 for every category.
 */
using BepInEx.Configuration;
using UnityEngine;

/// <summary>
/// Global "category volume" knobs: how often each family of outcomes rolls,
/// relative to the others. Per-event weights stay available for fine tuning;
/// the effective weight is event.DefaultWeight * category multiplier.
/// </summary>
internal static class CategoryWeights
{
    internal static ConfigEntry<float> Lucky, Unlucky, Chaotic, Wacky;

    internal static void BindConfig(ConfigFile config)
    {
        Lucky = Bind(config, "Lucky", "good outcomes: loot, items, upgrades, heals");
        Unlucky = Bind(config, "Unlucky", "bad outcomes: monsters, explosives, quota hikes");
        Chaotic = Bind(config, "Chaotic", "level scramblers: loot scatter, meteors, earthquakes");
        Wacky = Bind(config, "Wacky", "silly client-side effects (Private edition only)");
    }

    private static ConfigEntry<float> Bind(ConfigFile config, string key, string what) =>
        config.Bind("Category Weights",
            key,
            1f,
            new ConfigDescription(
                $"How often {what} roll, relative to the other categories. 1 = normal, 0.5 = half as often, 0 = never, 2 = twice as often.",
                new AcceptableValueRange<float>(0f, 3f)));

    internal static float Get(LuckyEventCategory category)
    {
        ConfigEntry<float> entry = EntryFor(category);
        // The config range caps values at 0 to 3, and Max still guards against a negative value. A
        // null entry, from an unbound config or an unmapped category, yields the neutral 1 rather
        // than 0, so that category still rolls at its default rate.
        return entry == null ? 1f : Mathf.Max(0f, entry.Value);
    }

    internal static ConfigEntry<float> EntryFor(LuckyEventCategory category)
    {
        switch (category)
        {
            case LuckyEventCategory.Lucky: return Lucky;
            case LuckyEventCategory.Unlucky: return Unlucky;
            case LuckyEventCategory.Chaotic: return Chaotic;
            case LuckyEventCategory.Wacky: return Wacky;
            // Categories without a bound entry map to null, which Get reads as weight 1.
            default: return null;
        }
    }
}
