/*
 * Checks how a profile overwrites the live config, how slot files are written and read back, and
 * how the F6 menu moves, clamps, repeats a held key, resets weights and autosaves. Weight reads an
 * event's live base weight, and SlotFile builds the path of a custom slot under the config folder.
 * Most tests call ApplyIfChanged directly, so a switch takes effect at once without waiting on
 * engine time.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

/// <summary>Profiles, their files and the settings menu that tunes them.</summary>
public class ProfileRulesTests
{
    private static float Weight(string id) => LuckyEventRegistry.All.First(e => e.Id == id).BaseWeight;
    private static string SlotFile(int slot) => Path.Combine(Paths.ConfigPath, "LuckyBlock", "Profiles", $"Custom {slot}.json");

    [Fact]
    public void Switching_OverwritesWeightsMultipliersAndGeneralSettings()
    {
        Host.Start();
        CategoryWeights.Lucky.Value = 2f;
        LuckyBlockSpawner.ConfigDensityPercent.Value = 99f;
        ModeManager.SetEdition(LuckyBlockMode.PrivateServer);

        // Cruel sets the Lucky multiplier back to 1 and density back to 30, and it also returns
        // the edition to public.
        LuckyProfileStore.ActiveProfile.Value = "Cruel";
        LuckyProfileStore.ApplyIfChanged();

        Assert.Equal((12f, 8f, 0f, 3f), (Weight("Monster"), Weight("Valuable"), Weight("UpgradeSpeed"), Weight("Blackout")));
        Assert.Equal(1f, CategoryWeights.Get(LuckyEventCategory.Lucky));
        Assert.Equal(30f, LuckyBlockSpawner.DensityPercent);
        Assert.False(ModeManager.IsPrivate);
    }

    [Fact]
    public void HandEditUnderTheSameProfile_SurvivesARestart()
    {
        Host.Start();
        LuckyEventRegistry.All.First(e => e.Id == "Item").ConfigWeight.Value = 7f;

        // A restart on the same folder keeps the hand-edited 7.
        Host.Start(Paths.ConfigPath);
        Assert.Equal(7f, Weight("Item"));

        File.Delete(Path.Combine(Paths.ConfigPath, "LuckyBlock", "applied.txt"));   // no record of the applied profile
        // Without applied.txt the start applies Default again, which puts Item back to 10.
        Host.Start(Paths.ConfigPath);
        Assert.Equal(10f, Weight("Item"));
    }

    [Fact]
    public void Saving_IsRefusedOnABuiltInAndASavedSlotLoadsAtTheNextStart()
    {
        Host.Start();
        // Saving on a built-in returns a refusal message and writes no file.
        Assert.Contains("'Default' is a built-in preset", LuckyProfileStore.SaveCurrentProfileNow());
        Assert.False(Directory.EnumerateFiles(Path.GetDirectoryName(SlotFile(1))).Any());

        LuckyProfileStore.ActiveProfile.Value = "Custom 4";
        LuckyProfileStore.ApplyIfChanged();
        LuckyEventRegistry.All.First(e => e.Id == "Item").ConfigWeight.Value = 9f;
        Assert.Equal("Saved to Custom 4.", LuckyProfileStore.SaveCurrentProfileNow());

        // After a restart, switching away and back loads the 9 from the slot's file.
        Host.Start(Paths.ConfigPath);
        LuckyProfileStore.ActiveProfile.Value = "Default";
        LuckyProfileStore.ApplyIfChanged();
        Assert.Equal(10f, Weight("Item"));
        LuckyProfileStore.ActiveProfile.Value = "Custom 4";
        LuckyProfileStore.ApplyIfChanged();
        Assert.Equal(9f, Weight("Item"));
    }

    [Fact]
    public void ProfileJson_RoundTripsAndRejectsMalformedText()
    {
        var profile = new LuckyProfile("Custom 1", false,
            new Dictionary<string, float> { { "Item", 4f } },
            new Dictionary<LuckyEventCategory, float> { { LuckyEventCategory.Wacky, 0.5f } },
            new Dictionary<string, float> { { "DensityPercent", 70f } });

        LuckyProfile back = LuckyProfile.FromJson(profile.ToJson(), "?");

        Assert.Equal(("Custom 1", 4f, 0.5f, 70f), (back.Name, back.Overrides["Item"], back.CategoryWeightFor(LuckyEventCategory.Wacky), back.GeneralFor("DensityPercent", 0f)));
        // A negative weight in the file is loaded as 0.
        Assert.Equal(0f, LuckyProfile.FromJson("{\"ids\":[\"Item\"],\"weights\":[-3]}", "Custom 2").Overrides["Item"]);
        // Text that is not valid JSON gives null.
        Assert.Null(LuckyProfile.FromJson("{ not json", "Custom 3"));
    }

    [Fact]
    public void Menu_WrapsClampsAndRepeatsAHeldKey()
    {
        Host.Start();
        Program.LoadLevel(rooms: 10);
        Host.Press(KeyCode.F6);

        Host.Press(KeyCode.UpArrow);   // from the first row to the last
        Assert.Contains("► → Events (category weights + every event)", GUI.Labels);
        Host.Press(KeyCode.UpArrow, 2);   // block density
        LuckyBlockSpawner.ConfigDensityPercent.Value = 3f;
        // From 3, one left press stops at the floor of 1 rather than going below it.
        Host.Press(KeyCode.LeftArrow);
        Assert.Equal(1f, LuckyBlockSpawner.DensityPercent);

        // From 1 the first press gives 6, a step of 5. Holding for 0.5 s leaves 0.2 s after the
        // 0.3 s delay, which allows 3 to 5 repeats at 0.05 s and gives 21 to 31.
        Input.Press(KeyCode.RightArrow, hold: true);
        Engine.Run(0.5f);
        Input.Release(KeyCode.RightArrow);
        Assert.InRange(LuckyBlockSpawner.DensityPercent, 6f + 5f * 3f, 6f + 5f * 5f);   // the press, then a repeat every 0.05 s after 0.3 s
    }

    [Fact]
    public void MenuResets_ZeroEveryWeightOrOneCategory()
    {
        Host.Start();
        Program.LoadLevel(rooms: 10);
        Host.Press(KeyCode.F6);
        Host.Press(KeyCode.UpArrow);
        Host.Press(KeyCode.Return);   // → Events
        Host.Press(KeyCode.DownArrow, 3);
        Host.Press(KeyCode.Return);   // the Unlucky list
        Host.Press(KeyCode.DownArrow);
        Host.Press(KeyCode.Return);   // reset Unlucky

        // Only Unlucky weights become 0, and every other weight stays non-zero.
        Assert.All(LuckyEventRegistry.All, e => Assert.Equal(e.Category == LuckyEventCategory.Unlucky, e.BaseWeight == 0f));
        Host.Press(KeyCode.LeftArrow);   // back to the Events page
        Host.Press(KeyCode.DownArrow);
        Host.Press(KeyCode.Return);   // reset all
        Assert.All(LuckyEventRegistry.All, e => Assert.Equal(0f, e.BaseWeight));
        Assert.Contains("All event weights reset to 0.", GUI.Labels);
    }

    [Fact]
    public void MenuAutoSave_WritesOnlyACustomSlotOnceTheKeysRest()
    {
        Host.Start();
        Program.LoadLevel(rooms: 10);
        Host.Press(KeyCode.F6);
        Host.Press(KeyCode.DownArrow);
        // Default is built in, so no slot file is written even after 1 s.
        Host.Press(KeyCode.Return);   // blocks off, on Default
        Engine.Run(1f);
        Assert.False(File.Exists(SlotFile(1)));

        LuckyProfileStore.ActiveProfile.Value = "Custom 1";
        LuckyProfileStore.ApplyIfChanged();
        Host.Press(KeyCode.Return);   // blocks on, on Custom 1
        // On a custom slot the save waits for the keys to rest: there is no file at 0.4 s, and it
        // exists by 0.6 s.
        Engine.Run(0.4f);
        Assert.False(File.Exists(SlotFile(1)));
        Engine.Run(0.2f);
        Assert.True(File.Exists(SlotFile(1)));
        Assert.Contains("Saved to Custom 1.", GUI.Labels);
    }
}
