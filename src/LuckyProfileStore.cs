/*
 * Manages the weight presets for the lucky block events. A fixed set of built-in profiles is built
 * in memory, and up to fifteen custom slots are kept as JSON files under the BepInEx config
 * folder. Discover must run before BindConfig, because BindConfig uses the first built-in name as
 * the default and offers every built-in name plus every slot name as allowed values.
 * ApplyIfChanged compares the selected ActiveProfile with a marker file that records the last
 * applied name. Only when they differ does it push the profile's event weights, category weights
 * and general settings into the live config entries. Saving works the other way: the live values
 * are copied into the selected Custom slot's file, and the marker is updated so that profile is
 * not applied again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

internal static class LuckyProfileStore
{
    /// <summary>
    /// Custom slots are numbered 1 through this value, and TryGetCustomSlot, Discover, BindConfig
    /// and GetAllProfileNames all loop or range-check against it.
    /// </summary>
    internal const int MaxCustomSlots = 15;

    /// <summary>
    /// Stays null until BindConfig runs, which is why ApplyIfChanged and SaveCurrentProfileNow both
    /// check it before use.
    /// </summary>
    internal static ConfigEntry<string> ActiveProfile;
    /// <summary>
    /// Works as a one-shot trigger: HandleSaveRequest sets it back to false as soon as it sees it
    /// on.
    /// </summary>
    internal static ConfigEntry<bool> SaveCurrentAsProfile;

    // The "general" knobs (spawning on/off, edition, max spawn distance, teleporting's
    // value-loss, block density) are per-PROFILE, same as event weights: tuning a profile
    // includes dialing how many blocks spawn and how far. A profile that never recorded one
    // just uses the default below.
    private const string GK_SpawningEnabled = "SpawningEnabled";
    /// <summary>
    /// SaveCurrentProfileNow stores the general values under these keys and ApplyGeneral reads them
    /// back with the same strings, so both sides must match for a saved value to be found.
    /// </summary>
    private const string GK_Edition = "Edition";
    private const string GK_MaxDistance = "MaxSpawnDistanceFromTruck";
    private const string GK_Density = "DensityPercent";
    private const string GK_TeleportLoss = "TeleportValueLoss";

    /// <summary>
    /// The trailing space is part of the name format, so slot 3 becomes "Custom 3" and
    /// TryGetCustomSlot strips exactly this prefix before parsing.
    /// </summary>
    private const string CustomPrefix = "Custom ";
    /// <summary>
    /// Keeps insertion order; index 0 (Default) is the ActiveProfile default in BindConfig.
    /// </summary>
    private static readonly List<LuckyProfile> _builtIn = new List<LuckyProfile>();
    /// <summary>
    /// Keyed by slot name. An empty slot has no entry, so Find returns null for it.
    /// </summary>
    private static readonly Dictionary<string, LuckyProfile> _custom = new Dictionary<string, LuckyProfile>();
    /// <summary>
    /// The category weights that are applied and saved, in this fixed order.
    /// </summary>
    private static readonly LuckyEventCategory[] AllCategories =
        { LuckyEventCategory.Lucky, LuckyEventCategory.Unlucky, LuckyEventCategory.Chaotic, LuckyEventCategory.Wacky };

    /// <summary>
    /// Recomputed from BepInEx's config path on every access; the marker file lives one level above
    /// the profile files.
    /// </summary>
    private static string ProfileDir => Path.Combine(Paths.ConfigPath, "LuckyBlock", "Profiles");
    private static string AppliedMarkerPath => Path.Combine(Paths.ConfigPath, "LuckyBlock", "applied.txt");

    internal static string SlotName(int slot) => CustomPrefix + slot;

    /// <summary>
    /// Turns "Custom N" back into N, accepting only 1 to MaxCustomSlots. "Custom 15" gives true
    /// with 15, while "Default" fails the prefix check.
    /// </summary>
    internal static bool TryGetCustomSlot(string name, out int slot)
    {
        slot = 0;
        if (string.IsNullOrEmpty(name) || !name.StartsWith(CustomPrefix)) return false;
        // A number out of range still returns false but leaves the parsed value in slot, so
        // "Custom 16" returns false with slot 16; callers should trust only the bool.
        return int.TryParse(name.Substring(CustomPrefix.Length), out slot) && slot >= 1 && slot <= MaxCustomSlots;
    }

    /// <summary>
    /// Rebuilds the custom map from disk each time it is called, while the built-ins are created
    /// only once.
    /// </summary>
    internal static void Discover()
    {
        BuildBuiltIns();
        _custom.Clear();
        try
        {
            // A missing directory is created and the method returns early, leaving no custom
            // profiles loaded.
            if (!Directory.Exists(ProfileDir)) { Directory.CreateDirectory(ProfileDir); return; }
            for (var slot = 1; slot <= MaxCustomSlots; slot++)
            {
                var path = SlotPath(slot);
                if (!File.Exists(path)) continue;
                // The slot name is passed in as the profile's name; a null result from FromJson
                // leaves that slot empty.
                var profile = LuckyProfile.FromJson(File.ReadAllText(path), SlotName(slot));
                if (profile != null) _custom[SlotName(slot)] = profile;
            }
        }
        catch (Exception e) { Debug.LogWarning("[LuckyBlock] Could not read custom profiles: " + e.Message); }
        // A read error skips the rest of the loop and is logged as a warning; slots read before it
        // stay loaded.
        Debug.Log($"[LuckyBlock] Profiles: {_builtIn.Count} built-in, {_custom.Count} custom.");
    }

    /// <summary>
    /// Every slot name is listed even when its file does not exist, so empty slots can be selected,
    /// and ApplyIfChanged handles that case.
    /// </summary>
    internal static void BindConfig(ConfigFile config)
    {
        var names = new List<string>();
        foreach (var p in _builtIn) names.Add(p.Name);
        for (var slot = 1; slot <= MaxCustomSlots; slot++) names.Add(SlotName(slot));

        // Indexing _builtIn[0] requires Discover to have filled the built-ins first.
        ActiveProfile = config.Bind(
            "Profiles", "ActiveProfile", _builtIn[0].Name,
            new ConfigDescription(
                "Preset that decides how often each event (and each category) rolls, PLUS its own copy of " +
                "the general settings (spawning on/off, edition, max spawn distance, block density, teleport " +
                "value loss) — those are per-profile too, not global. Picking one OVERWRITES everything " +
                "below, so save your tuning to a Custom slot first if you want it back. Default = the " +
                "original balance. Chill = calmer, no loot scattering. Greedy = loot rush. Cruel = punishing. " +
                "Mayhem = maximum chaos. Custom 1-15 are empty until you tune one and save it (see " +
                "SaveCurrentAsProfile) — select the slot here FIRST, then save into it.",
                new AcceptableValueList<string>(names.ToArray())));

        SaveCurrentAsProfile = config.Bind(
            "Profiles", "SaveCurrentAsProfile", false,
            "REPOConfig only: turn this on to save the CURRENT weights into whichever Custom slot is " +
            "selected above (ActiveProfile must be a Custom slot, not a built-in preset). Switches itself " +
            "back off once saved. Note: this is different from REPOConfig's own 'Save Changes' button — " +
            "that one just keeps your edits; this one files them away under a name so you can return to " +
            "them later, after trying something else. The F6 in-game menu does not need this — it saves " +
            "to the selected Custom slot automatically as you adjust things.");
    }

    private static void BuildBuiltIns()
    {
        // This guard keeps repeated Discover calls from adding the presets twice.
        if (_builtIn.Count > 0) return;

        // Default — no overrides. The baked-in balance, exactly as it shipped.
        _builtIn.Add(new LuckyProfile("Default", true, null, null, null));

        // Chill — calm: nothing airborne, nothing scattered, no wealth wipe, no upgrade rigs,
        // rarer wipes/scatters, more free pickups and targeted gifts.
        _builtIn.Add(new LuckyProfile("Chill", true, new Dictionary<string, float>
        {
            { "HoardersCurse", 0f }, { "TreasureMigration", 0f }, { "VacuumPulse", 0f },
            { "Monster", 5f }, { "MonsterPack", 1f }, { "ExplosiveFeet", 3f },
            { "ClusterSmall", 2f }, { "ClusterLarge", 1f }, { "Tumble", 2f },
            { "TeleportRoulette", 1f }, { "PiedPiper", 1f },
            { "Taxman", 1f }, { "ReversePayday", 1f },
            { "Earthquake", 1f }, { "MeteorShower", 1f }, { "EnemyScatter", 1f},
            { "PositionSwap", 2f }, { "ZeroGLoot", 2f },
            { "Valuable", 16f }, { "Item", 12f }, { "Jackpot", 5f }, { "ToolChest", 4f },
            { "HealingWave", 6f }, { "WeaponDrop", 2f },
            { "UpgradeSpeed", 0f }, { "UpgradeJump", 0f }, { "UpgradeStamina", 0f },
            { "UpgradeHealth", 0f }, { "UpgradeStrength", 0f }, { "UpgradeRange", 0f },
        }, null, null));

        // Greedy — a haul run: good hiding spots everywhere, a loot rush on top, a few lobbed
        // monsters in, and the risk minimum wherever scattering, mercury or upgrade rigs were.
        _builtIn.Add(new LuckyProfile("Greedy", true, new Dictionary<string, float>
        {
            { "Valuable", 18f }, { "Jackpot", 7f }, { "Item", 12f }, { "ToolChest", 5f },
            { "GoldenTouch", 6f }, { "ScavengerHunt", 5f }, { "LuckyCluster", 8f },
            { "WeaponDrop", 3f },
            { "HoardersCurse", 0f }, { "TreasureMigration", 0f }, { "VacuumPulse", 0f },
            { "Earthquake", 0f },
            { "Taxman", 0f }, { "LuckyDiscount", 0f}, { "ReversePayday", 0f},
            { "Monster", 4f }, { "MonsterPack", 1f }, { "ExplosiveFeet", 3f},
            { "ClusterSmall", 2f }, { "ClusterLarge", 1f },
            { "UpgradeSpeed", 0f }, { "UpgradeJump", 0f }, { "UpgradeStamina", 0f },
            { "UpgradeHealth", 0f }, { "UpgradeStrength", 0f }, { "UpgradeRange", 0f },
        }, null, null));

        // Cruel — a worse run than base: enemies in bulk (including the ones that tax you for
        // being near them), every theft and scatter event, every punishing buff, and very
        // little loot back. Still a game — bad luck, not a lockout.
        _builtIn.Add(new LuckyProfile("Cruel", true, new Dictionary<string, float>
        {
            { "Monster", 12f }, { "MonsterPack", 6f }, { "ExplosiveFeet", 9f },
            { "ClusterSmall", 7f }, { "ClusterLarge", 5f }, { "Tumble", 6f },
            { "TeleportRoulette", 5f}, { "PiedPiper", 5f},
            { "Taxman", 5f}, { "ReversePayday", 5f },
            { "HoardersCurse", 3f },
            { "Valuable", 8f }, { "Item", 6f }, { "Jackpot", 2f }, { "ToolChest", 1f },
            { "Potion", 3f }, { "HealingWave", 2f },
            { "LuckyCluster", 3f }, { "EnemyFreeze", 2f }, { "GoldenTouch", 1f },
            { "ScavengerHunt", 2f }, { "LuckyDiscount", 0f}, { "WeaponDrop", 2f },
            { "UpgradeSpeed", 0f }, { "UpgradeJump", 0f }, { "UpgradeStamina", 0f },
            { "UpgradeHealth", 0f }, { "UpgradeStrength", 0f }, { "UpgradeRange", 0f },
        }, null, null));

        // Mayhem — the chaos preset: scattering, body swaps, sky and gravity shows, blackouts,
        // false alarms, lag and giants turned up — alongside plenty of lucky pulls so the run
        // keeps some swing instead of being a pure wipe-out.
        _builtIn.Add(new LuckyProfile("Mayhem", true, new Dictionary<string, float>
        {
            { "TreasureMigration", 6f }, { "PositionSwap", 8f },
            { "MeteorShower", 7f }, { "Earthquake", 8f }, { "VacuumPulse", 6f },
            { "EnemyScatter", 6f }, { "ZeroGLoot", 8f }, { "Blackout", 7f },
            { "LowGravity", 7f }, { "RaveLights", 6f }, { "FalseAlarm", 5f},
            { "ButterFingers", 6f }, { "TinyPlayers", 6f }, { "GiantPlayers", 6f },
            { "DanceParty", 6f }, { "LuckyCluster", 10f }, { "Valuable", 8f },
            { "Item", 8f},
        }, null, null));
    }

    /// <summary>
    /// Uses the same order and contents as the allowed values in BindConfig, whether or not each
    /// slot is filled.
    /// </summary>
    internal static List<string> GetAllProfileNames()
    {
        var names = new List<string>();
        foreach (var p in _builtIn) names.Add(p.Name);
        for (var slot = 1; slot <= MaxCustomSlots; slot++) names.Add(SlotName(slot));
        return names;
    }

    /// <summary>
    /// Built-in names are checked first. Custom profiles are found only by their exact slot name,
    /// and an empty slot or empty name gives null.
    /// </summary>
    internal static LuckyProfile Find(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (var p in _builtIn) if (p.Name == name) return p;
        return _custom.TryGetValue(name, out var custom) ? custom : null;
    }

    /// <summary>
    /// The marker makes applying a one-time step per selection. With marker "Chill" and
    /// ActiveProfile "Chill" it returns at once, so hand-tuned values survive restarts; switching
    /// to "Greedy" applies that profile and then writes "Greedy".
    /// </summary>
    internal static void ApplyIfChanged()
    {
        if (ActiveProfile == null) return;
        var name = ActiveProfile.Value;
        // A missing or unreadable marker reads as null, so the first run applies whatever profile
        // is selected.
        if (name == ReadAppliedMarker()) return;

        var profile = Find(name);
        if (profile == null)
        {
            Debug.Log($"[LuckyBlock] Profile '{name}' is an empty slot — weights left as they are. Tune them and turn SaveCurrentAsProfile on to fill it.");
            // The empty slot is still recorded so this message is not logged again on later calls
            // until the selection changes.
            WriteAppliedMarker(name);
            return;
        }
        Apply(profile);
        // Mark it applied even if it was already in sync, so a later manual edit isn't clobbered.
        WriteAppliedMarker(name);
    }

    /// <summary>
    /// Writes event weights, then category weights, then general settings, counting only values
    /// that actually differ.
    /// </summary>
    private static void Apply(LuckyProfile profile)
    {
        // Batch the writes: set every entry's value but save ONCE at the end — otherwise a
        // profile switch does one full config rewrite per entry.
        var cfgFile = ActiveProfile.ConfigFile;
        // SaveOnConfigSet is switched off for the batch and restored in the finally block even if
        // a setter throws.
        var previousSave = cfgFile.SaveOnConfigSet;
        cfgFile.SaveOnConfigSet = false;
        var changed = 0;
        try
        {
            foreach (var evt in LuckyEventRegistry.All)
            {
                // Events without a bound weight entry are skipped.
                if (evt.ConfigWeight == null) continue;
                var target = profile.WeightFor(evt);
                // Mathf.Approximately keeps float noise from counting as a change and triggering a
                // save.
                if (Mathf.Approximately(evt.ConfigWeight.Value, target)) continue;
                evt.ConfigWeight.Value = target;
                changed++;
            }
            foreach (var category in AllCategories)
            {
                var entry = CategoryWeights.EntryFor(category);
                if (entry == null) continue;
                var target = profile.CategoryWeightFor(category);
                if (Mathf.Approximately(entry.Value, target)) continue;
                entry.Value = target;
                changed++;
            }
            ApplyGeneral(profile, ref changed);
        }
        finally
        {
            cfgFile.SaveOnConfigSet = previousSave;
            // The file is written only when at least one value changed, so re-applying a profile
            // that is already in sync does no disk write.
            if (changed > 0) cfgFile.Save();
        }
        Debug.Log($"[LuckyBlock] Applied profile '{profile.Name}' ({changed} value(s) changed).");
    }

    /// <summary>The per-profile general knobs, written the same way the weights are.
    /// A general field missing from the profile falls back to a fixed default.</summary>
    private static void ApplyGeneral(LuckyProfile profile, ref int changed)
    {
        // Each setting is skipped when its entry is not bound. Booleans are stored as floats and
        // read with a 0.5 threshold, so 1 means on and 0 means off; a missing value defaults to
        // on.
        if (LuckyBlockSpawner.ConfigEnabled != null)
        {
            var target = profile.GeneralFor(GK_SpawningEnabled, 1f) >= 0.5f;
            if (LuckyBlockSpawner.ConfigEnabled.Value != target)
            {
                LuckyBlockSpawner.ConfigEnabled.Value = target;
                changed++;
            }
        }

        if (ModeManager.EditionConfig != null)
        {
            // A missing value defaults to 0, which gives PublicServer; 1 gives PrivateServer.
            var target = profile.GeneralFor(GK_Edition, 0f) >= 0.5f ? LuckyBlockMode.PrivateServer : LuckyBlockMode.PublicServer;
            if (ModeManager.EditionConfig.Value != target)
            {
                ModeManager.EditionConfig.Value = target;
                changed++;
            }
        }

        if (LuckyBlockSpawner.ConfigMaxSpawnDistance != null)
        {
            // Default applied to a profile that never recorded one.
            var target = profile.GeneralFor(GK_MaxDistance, 100f);
            // The fallbacks are 100 for this setting, 30 for density and 0.05 for teleport value
            // loss.
            if (!Mathf.Approximately(LuckyBlockSpawner.ConfigMaxSpawnDistance.Value, target))
            {
                LuckyBlockSpawner.ConfigMaxSpawnDistance.Value = target;
                changed++;
            }
        }

        if (LuckyBlockSpawner.ConfigDensityPercent != null)
        {
            // Uses the same compare-then-count pattern as the weights, so an unchanged density
            // adds nothing to changed.
            var target = profile.GeneralFor(GK_Density, 30f);
            if (!Mathf.Approximately(LuckyBlockSpawner.ConfigDensityPercent.Value, target))
            {
                LuckyBlockSpawner.ConfigDensityPercent.Value = target;
                changed++;
            }
        }

        if (EventHelpers.ConfigTeleportValueLoss != null)
        {
            // The teleport value loss falls back to 0.05 when the profile never recorded it.
            var target = profile.GeneralFor(GK_TeleportLoss, 0.05f);
            if (!Mathf.Approximately(EventHelpers.ConfigTeleportValueLoss.Value, target))
            {
                EventHelpers.ConfigTeleportValueLoss.Value = target;
                changed++;
            }
        }
    }

    internal static void HandleSaveRequest()
    {
        // Does nothing unless the switch is bound and turned on.
        if (SaveCurrentAsProfile == null || !SaveCurrentAsProfile.Value) return;
        SaveCurrentAsProfile.Value = false;   // flip the switch back; pressing Save is an action
        // The switch is already off before this call, so a refused or failed save leaves it off
        // too, and the returned message is dropped here.
        SaveCurrentProfileNow();
    }

    /// <summary>Overwrite the selected Custom slot with the current weights and general settings.</summary>
    internal static string SaveCurrentProfileNow(bool announce = true)
    {
        // Problems come back as message strings instead of exceptions, so callers can show them to
        // the player.
        if (ActiveProfile == null) return "No active profile entry.";

        // Only slots 1 to MaxCustomSlots pass; built-in names and any other text are refused.
        if (!TryGetCustomSlot(ActiveProfile.Value, out var slot))
        {
            var reason = $"'{ActiveProfile.Value}' is a built-in preset — pick a Custom slot in ActiveProfile first, then save.";
            Debug.LogWarning($"[LuckyBlock] Save refused: {reason}");
            return reason;
        }

        var eventWeights = new Dictionary<string, float>();
        // Only events with a bound weight entry are recorded, using each event's BaseWeight.
        foreach (var evt in LuckyEventRegistry.All)
            if (evt.ConfigWeight != null) eventWeights[evt.Id] = evt.BaseWeight;
        var categoryWeights = new Dictionary<LuckyEventCategory, float>();
        // Reads each category's current weight through CategoryWeights.Get.
        foreach (var category in AllCategories) categoryWeights[category] = CategoryWeights.Get(category);

        // Booleans are stored as 1 or 0 to match the 0.5 threshold ApplyGeneral uses when reading
        // them back.
        var general = new Dictionary<string, float>
        {
            { GK_SpawningEnabled, LuckyBlockSpawner.Enabled ? 1f : 0f },
            { GK_Edition, ModeManager.IsPrivate ? 1f : 0f },
            { GK_MaxDistance, LuckyBlockSpawner.MaxSpawnDistance },
            { GK_Density, LuckyBlockSpawner.DensityPercent },
            { GK_TeleportLoss, EventHelpers.TeleportValueLoss },
        };
        // Passes false as the second argument, where every built-in passes true.
        var profile = new LuckyProfile(SlotName(slot), false, eventWeights, categoryWeights, general);
        try
        {
            Directory.CreateDirectory(ProfileDir);
            // The whole slot file is overwritten, and the in-memory map is updated only after the
            // write succeeds.
            File.WriteAllText(SlotPath(slot), profile.ToJson());
            _custom[profile.Name] = profile;
            WriteAppliedMarker(profile.Name);   // already live — don't re-apply it right back
            var result = $"Saved to {profile.Name}.";
            Debug.Log($"[LuckyBlock] {result} ({SlotPath(slot)})");
            // Confirm in-game that the profile was saved, without a look at the console.
            if (announce) EventHelpers.Announce(result);
            return result;
        }
        catch (Exception e)
        {
            // On failure the in-memory map and the marker stay as they were.
            var msg = $"Could not save to {SlotName(slot)}: {e.Message}";
            Debug.LogError($"[LuckyBlock] {msg}");
            return msg;
        }
    }

    /// <summary>
    /// For example, slot 2 maps to "Custom 2.json" in the Profiles folder.
    /// </summary>
    private static string SlotPath(int slot) => Path.Combine(ProfileDir, SlotName(slot) + ".json");

    private static string ReadAppliedMarker()
    {
        // The text is trimmed before ApplyIfChanged compares it, and any read error counts as no
        // marker.
        try { return File.Exists(AppliedMarkerPath) ? File.ReadAllText(AppliedMarkerPath).Trim() : null; }
        catch { return null; }
    }

    private static void WriteAppliedMarker(string name)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(AppliedMarkerPath));
            // A null name is written as an empty string.
            File.WriteAllText(AppliedMarkerPath, name ?? "");
        }
        catch (Exception e)
        {
            Debug.LogWarning($"[LuckyBlock] Could not record the applied profile: {e.Message}");
        }
    }
}
