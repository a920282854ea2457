/*
 * Finds every concrete LuckyEvent subclass in the assembly, binds a configurable weight for each,
 * and performs the weighted roll when a lucky block opens. Build must run before BindConfig,
 * because binding walks the built list; an event that was never bound keeps its default weight.
 * Roll runs only on the master client or in singleplayer. It filters events by weight, client
 * requirement and CanRun, then picks one with probability proportional to its weight and hands it
 * to Fire.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

public static class LuckyEventRegistry
{
    private static readonly List<LuckyEvent> _events = new List<LuckyEvent>();
    private static bool _built;

    public static IReadOnlyList<LuckyEvent> All => _events;

    public static void Build()
    {
        // Guard so that repeated calls don't add duplicate instances.
        if (_built) return;
        _built = true;
        foreach (var t in Assembly.GetExecutingAssembly().GetTypes())
        {
            // Skips abstract types and anything not derived from LuckyEvent; CreateInstance needs
            // a parameterless constructor.
            if (t.IsAbstract || !typeof(LuckyEvent).IsAssignableFrom(t)) continue;
            // A type whose construction throws is logged and left out, and the scan goes on.
            try { _events.Add((LuckyEvent)Activator.CreateInstance(t)); }
            catch (Exception ex) { Debug.LogError("[LuckyBlock] Failed to create event '" + t.Name + "': " + ex.Message); }
        }
        // Sorts by category enum value, then by Id in ordinal order, so config binding and the
        // roll walk the events in the same fixed order.
        _events.Sort((a, b) =>
        {
            int c = a.Category.CompareTo(b.Category);
            return c != 0 ? c : string.CompareOrdinal(a.Id, b.Id);
        });
        Debug.Log($"[LuckyBlock] Event registry built: {_events.Count} events.");
    }

    public static void BindConfig(ConfigFile config)
    {
        BindCategory(config, LuckyEventCategory.Lucky);
        BindCategory(config, LuckyEventCategory.Unlucky);
        BindCategory(config, LuckyEventCategory.Chaotic);
        BindCategory(config, LuckyEventCategory.Wacky);
    }

    private static void BindCategory(ConfigFile config, LuckyEventCategory category)
    {
        // Each category gets its own config section, such as "Events - Wacky", keyed by event Id
        // and limited to 0 through 20.
        string section = $"Events - {category}";
        foreach (var ev in _events)
        {
            if (ev.Category != category) continue;
            string note = ev.RequiresAllClients ? " Only rolls in Private edition or singleplayer." : "";
            ev.ConfigWeight = config.Bind(
                section, ev.Id, ev.DefaultWeight,
                new ConfigDescription(ev.Label + " — how often it rolls. 0 = never." + note,
                    new AcceptableValueRange<float>(0f, 20f)));
        }
    }

    public static void Roll(LuckyEventContext ctx)
    {
        // Only the master client or singleplayer rolls; other clients return without firing
        // anything.
        if (!SemiFunc.IsMasterClientOrSingleplayer()) return;
        var eligible = new List<LuckyEvent>();
        float totalWeight = 0f;
        foreach (var ev in _events)
        {
            if (!IsEligible(ev, ctx)) continue;
            eligible.Add(ev);
            totalWeight += ev.Weight;
        }
        // When nothing is eligible, a random valuable spawns 2.5 in front of the opener instead.
        if (eligible.Count == 0 || totalWeight <= 0f)
        {
            Debug.LogWarning("[LuckyBlock] Roll: no eligible events — falling back to a valuable.");
            SpawnUtils.SpawnRandomValuable(SpawnUtils.GetSpawnPositionInFront(ctx.Opener, 2.5f));
            return;
        }
        // Picks by cumulative weight: with weights 4, 2 and 2 (total 8), a pick of 5.3 passes 4,
        // falls under 6 and chooses the second event.
        float pick = UnityEngine.Random.value * totalWeight;
        float acc = 0f;
        // Random.value can return 1, which makes pick equal the total; the last event then wins by
        // default.
        LuckyEvent chosen = eligible[eligible.Count - 1];
        foreach (var ev in eligible)
        {
            acc += ev.Weight;
            if (pick < acc) { chosen = ev; break; }
        }
        Fire(chosen, ctx);
    }

    /// <summary>
    /// Executes the event and announces its category and label; if Execute throws, the exception is
    /// logged and nothing is announced. Callers of this public method skip the eligibility checks
    /// and the master-client guard.
    /// </summary>
    public static void Fire(LuckyEvent ev, LuckyEventContext ctx)
    {
        try
        {
            ev.Execute(ctx);
            EventHelpers.Announce($"[{ev.Category}] {ev.Label}");
        }
        catch (Exception ex) { Debug.LogError($"[LuckyBlock] Event '{ev.Id}' failed: {ex}"); }
    }

    private static bool IsEligible(LuckyEvent ev, LuckyEventContext ctx)
    {
        // A zero weight, whether from config or from the category multiplier, disables the event.
        if (ev.Weight <= 0f) return false;
        // Events that require all clients are still allowed in singleplayer or when
        // ModeManager.IsPrivate is true.
        if (ev.RequiresAllClients && SemiFunc.IsMultiplayer() && !ModeManager.IsPrivate) return false;
        // A CanRun that throws counts as not eligible, so one failing check can't abort the roll.
        try { return ev.CanRun(ctx); } catch { return false; }
    }
}
