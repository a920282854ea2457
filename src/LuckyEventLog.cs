/*
 * Reads the event log kept by RandomEventRoller and filters it for display, using three config
 * settings bound in BindConfig. GetVisible walks the log in its stored order and keeps entries no
 * older than Duration until MaxEntries is reached. When none qualify it falls back to the first
 * entry, so a non-empty log always yields at least one entry.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

public static class LuckyEventLog
{
    internal static ConfigEntry<bool> ConfigEnabled;
    internal static ConfigEntry<int> ConfigMaxEntries;
    internal static ConfigEntry<float> ConfigDuration;

    /// <summary>
    /// Before BindConfig runs, the log counts as enabled with 3 entries and 60 seconds; bound
    /// values are clamped to at least 1 entry and 1 second.
    /// </summary>
    public static bool Enabled => ConfigEnabled == null || ConfigEnabled.Value;
    public static int MaxEntries => ConfigMaxEntries != null ? Mathf.Max(1, ConfigMaxEntries.Value) : 3;
    public static float Duration => ConfigDuration != null ? Mathf.Max(1f, ConfigDuration.Value) : 60f;

    public static void BindConfig(ConfigFile config)
    {
        ConfigEnabled = config.Bind(
            "Event Log", "Enabled", true,
            "Keep a log of the most recent lucky block outcomes.");
        ConfigMaxEntries = config.Bind(
            "Event Log", "MaxEntries", 3,
            new ConfigDescription("How many recent events to keep at most.", new AcceptableValueRange<int>(1, 10)));
        ConfigDuration = config.Bind(
            "Event Log", "DurationSeconds", 60f,
            new ConfigDescription(
                "Events older than this drop off the log — except the newest one, which always stays.",
                new AcceptableValueRange<float>(5f, 300f)));
    }

    public static List<RandomEventRoller.EventLogEntry> GetVisible()
    {
        var visible = new List<RandomEventRoller.EventLogEntry>();
        var log = RandomEventRoller.EventLog;
        // An empty log returns an empty list, which is the only case that returns no entry.
        if (log.Count == 0) return visible;
        float now = Time.realtimeSinceStartup;
        foreach (var e in log)
        {
            // Stops once MaxEntries entries are collected; expired entries don't count toward the
            // cap.
            if (visible.Count >= MaxEntries) break;
            // Age is now minus TimeLogged, in real time since startup. With Duration at 60, an
            // entry logged at 100 and read at 170 is 70 seconds old and is skipped.
            if (now - e.TimeLogged <= Duration) visible.Add(e);
        }
        if (visible.Count == 0) visible.Add(log[0]); // the newest one never expires
        return visible;
    }
}
