/*
 * Runs each job of the mod end to end the way a player meets it: loading, spawning blocks,
 * grabbing and opening them, firing chosen outcomes, FX payloads and their network relay, the F6
 * menu, profiles, the on-screen log, player effects, the saved edition and the test spawn keys.
 * Every test starts with Host.Start, which resets the engine, removes Harmony patches, clears the
 * announced list and points the config at a new temporary folder. Because of that, no test depends
 * on what an earlier one left behind. Time only moves through Engine.Step and Engine.Run, so each
 * delay a test waits for is explicit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>One test a job of the mod, each run the way its user meets it.</summary>
public class JobTests
{
    [Fact]
    public void Load_BindsEverySectionBuildsTheRegistryAndPatches()
    {
        LuckyBlockPlugin plugin = null;
        // Output is captured around Host.Start because the load message is checked only through
        // what is written to the console.
        string log = Host.Console(() => plugin = Host.Start());

        Assert.Contains("Plugin loaded — Manager alive: True", log);
        foreach (string section in new[] { "General", "Profiles", "Menu", "Category Weights", "Events - Lucky",
                     "Events - Unlucky", "Events - Chaotic", "Events - Wacky", "Event Log" })
            Assert.Contains($"[{section}]", Host.ConfigText);
        // 44 is the same count as the outcome list that OutcomeTests iterates.
        Assert.Equal(44, LuckyEventRegistry.All.Count);
        // Exactly one postfix is expected after the unpatch in Host.Start, so loading patches the
        // level-done hook once and does not stack.
        Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(SemiFunc), "OnLevelGenDone")).Postfixes);
        Assert.NotNull(plugin.GetComponent<LuckyConfigWatcher>());
    }

    [Fact]
    public void Level_SpawnsBlocksByDensityOnceAndTheNextSceneClearsThem()
    {
        Host.Start();
        string log = Host.Console(() => Program.LoadLevel(rooms: 10));

        List<GameObject> blocks = Program.LuckyBlocks();
        Assert.Equal(3, blocks.Count);   // 30 % of 10 rooms
        // This log line shows that a second spawn attempt for the same level was turned away,
        // which keeps the block count at 3.
        Assert.Contains("already spawned for level 1", log);
        // Every pair of blocks must sit at least 4 m apart.
        foreach (GameObject a in blocks)
            Assert.All(blocks.Where(b => b != a), b => Assert.True(Vector3.Distance(a.transform.position, b.transform.position) >= 4f));

        Object.DontDestroyOnLoad(blocks[0]);   // a block the scene change would not take
        // A single-mode scene load is expected to remove even the block kept with
        // DontDestroyOnLoad, so clearing does not depend on the old scene unloading.
        SceneManager.LoadScene("Level - Arctic", LoadSceneMode.Single);
        Assert.All(blocks, b => Assert.True(b == null));
    }

    [Fact]
    public void PublicBlock_GrabbedRollsOnceForTheGrabberAndIsDestroyed()
    {
        Host.Start();
        Program.LoadLevel(rooms: 10);
        PlayerAvatar other = Program.CreatePlayer("Player 2");
        // Only Tumble has weight, so any roll lands on it.
        Host.OnlyWeights(("Tumble", 1f));
        GameObject block = Program.LuckyBlocks()[0];
        // In the public edition a block is a spawned valuable that carries a LuckyBlockSkin child.
        Assert.Equal("Valuable Arctic Sample Six Pack(Clone)", block.name);
        Assert.NotNull(block.transform.Find("LuckyBlockSkin"));

        other.GetComponent<PhysGrabber>().Grab(block.GetComponent<PhysGrabObject>());
        Engine.Run(1f);

        // The second player grabbed the block, so the category label and the effect line are
        // announced, only that player tumbles, and the block is gone.
        Assert.Equal(new[] { "[Unlucky] Knockdown — tumble lock 3s", "Tumble lock 3s" }, Host.Announced);
        Assert.True(other.isTumbling);
        Assert.False(PlayerAvatar.instance.isTumbling);
        // Unity's overloaded == returns true for a destroyed object, which Assert.Null would not
        // detect.
        Assert.True(block == null);
    }

    [Fact]
    public void PrivateItem_OpensWithInteractOnceAndIsInertInPublic()
    {
        Host.Start();
        // The edition is set before the level loads, so the three spawns come out as items rather
        // than valuables.
        ModeManager.SetEdition(LuckyBlockMode.PrivateServer);
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        Host.OnlyWeights(("Valuable", 1f));
        List<GameObject> items = Program.LuckyBlocks();
        Assert.Equal(3, items.Count);
        Assert.All(items, i => Assert.StartsWith("Item Drone Battery", i.name));
        // The skin's world height is expected to be 0.63 / 6 = 0.105, to three decimals.
        Assert.Equal(0.63f / 6f, items[0].transform.Find("LuckyBlockSkin").lossyScale.y, 3);

        player.GetComponent<PhysGrabber>().Grab(items[0].GetComponent<PhysGrabObject>());
        Engine.Run(1f);
        // Holding does nothing on its own. Then E is pressed twice a frame apart, and the single
        // announcement that follows shows the item opens once and is destroyed.
        Assert.Empty(Host.Announced);   // held, not opened
        Input.Press(KeyCode.E);
        Engine.Step();
        Input.Press(KeyCode.E);
        Engine.Run(1f);
        Assert.Single(Host.Announced);
        Assert.True(items[0] == null);

        // Back in the public edition, Program.Open on an item neither announces nor destroys it.
        ModeManager.SetEdition(LuckyBlockMode.PublicServer);
        Program.Open(player, items[1]);
        Assert.Single(Host.Announced);
        Assert.True(items[1] != null);
    }

    [Fact]
    public void TriggerSpecific_FiresTheChosenOutcomeAndRollsOutOfRange()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        Host.OnlyWeights(("Item", 1f));

        // An index picks its outcome regardless of weight, so Jackpot fires at weight 0. An index
        // equal to the count is out of range and falls back to a weighted roll, which here can
        // only give Item.
        LuckyBlockEvents.TriggerSpecific(Host.IndexOf("Jackpot"), player, new Vector3(40f, 0f, 0f));
        LuckyBlockEvents.TriggerSpecific(LuckyEventRegistry.All.Count, player, Vector3.zero);

        Assert.Equal(new[] { "[Lucky] Random Item", "[Lucky] Jackpot — 3 Valuables" }, Host.Announced);
    }

    [Fact]
    public void Fx_PayloadsRunTheirEffectsAndPrivateMultiplayerSendsThemOn()
    {
        Host.Start();
        Program.LoadLevel(rooms: 10);
        Light light = Object.FindObjectOfType<Light>();

        // A blackout of 2 s drops the light to 0.02, and 2.1 s later it is back at 1.
        LuckyFx.Run("blackout|2");
        Assert.Equal(0.02f, light.intensity);
        Engine.Run(2.1f);
        Assert.Equal(1f, light.intensity);
        // An unknown id is reported on the console rather than thrown.
        Assert.Contains("Unknown FX id 'fireworks'", Host.Console(() => LuckyFx.Run("fireworks|1")));

        PhotonNetwork.InRoom = true;
        ModeManager.SetEdition(LuckyBlockMode.PrivateServer);
        // In a room on the private edition, Broadcast raises the payload as a network event, and
        // with an empty argument string the payload is the bare id with no separator.
        LuckyFx.Broadcast("falsealarm", "");
        Assert.Equal(new object[] { "falsealarm" }, LuckyBlockPlugin.FxEvent.Raised);

        // Receive runs the payload locally: gravity becomes -9.81 × 0.25 = -2.4525 and returns to
        // -9.81 once the 1 s has passed.
        LuckyBlockPlugin.FxEvent.Receive("lowgrav|1");
        Assert.Equal(-9.81f * 0.25f, Physics.gravity.y, 3);
        Engine.Run(1.1f);
        Assert.Equal(-9.81f, Physics.gravity.y, 3);

        GameObject vase = Object.Instantiate(Valuables.AllValuables.First(v => v.PrefabName.Contains("Vase")).Prefab, Vector3.zero, Quaternion.identity);
        // A received view ID puts the skin on that network object.
        LuckyBlockPlugin.SkinEvent.Receive(vase.GetComponent<PhotonView>().ViewID);
        Assert.NotNull(vase.transform.Find("LuckyBlockSkin"));
    }

    [Fact]
    public void Menu_F6OpensItAndArrowsTuneTheLiveConfig()
    {
        Host.Start();
        Program.LoadLevel(rooms: 10);

        // F6 opens the menu, and the cursor starts on the Profile row.
        Input.Press(KeyCode.F6);
        Engine.Step();
        Assert.Contains("<b>[ LUCKY BLOCK SETTINGS ]</b>", GUI.Labels);
        Assert.Contains("► Profile: ◀ Default ▶", GUI.Labels);

        Host.Press(KeyCode.DownArrow, 3);
        // Two right presses move 100 to 120, so each press steps 10 m, and the change reaches the
        // config file straight away.
        Host.Press(KeyCode.RightArrow, 2);   // max spawn distance 100 -> 120 m
        Assert.Equal(120f, LuckyBlockSpawner.MaxSpawnDistance);
        Assert.Contains("MaxSpawnDistanceFromTruck = 120", Host.ConfigText);

        Host.Press(KeyCode.DownArrow, 3);
        Host.Press(KeyCode.Return, 1);   // → Events
        Host.Press(KeyCode.DownArrow, 2);
        Host.Press(KeyCode.Return, 1);   // the Lucky list
        Assert.Contains("<b>[ Events — Lucky ]</b>", GUI.Labels);
        // After 19 rows down a cursor row must still be among the drawn labels, which shows the
        // list scrolled to keep the selection in view.
        Host.Press(KeyCode.DownArrow, 19);   // the last event, scrolled into view
        Assert.Contains(GUI.Labels, l => l.StartsWith("► "));

        Input.Press(KeyCode.F6);
        Engine.Step();
        // A second F6 closes the menu, so none of its labels are drawn.
        Assert.DoesNotContain(GUI.Labels, l => l.Contains("Events"));
    }

    [Fact]
    public void Profiles_SwitchOverwritesAndSaveFillsTheCustomSlot()
    {
        Host.Start();
        // The switch is expected to be picked up within 0.6 s of engine time, and Chill sets
        // Valuable's weight to 16.
        LuckyProfileStore.ActiveProfile.Value = "Chill";
        Engine.Run(0.6f);
        Assert.Equal(16f, LuckyEventRegistry.All.First(e => e.Id == "Valuable").BaseWeight);

        LuckyProfileStore.ActiveProfile.Value = "Custom 2";
        Engine.Run(0.6f);   // an empty slot leaves the weights as they are
        // The slot holds no file, so the weights stay at Chill's values; the density change and
        // the save flag are then made on top of that.
        LuckyBlockSpawner.ConfigDensityPercent.Value = 55f;
        LuckyProfileStore.SaveCurrentAsProfile.Value = true;
        Engine.Run(0.6f);

        // The save flag switches itself back off after one save.
        Assert.False(LuckyProfileStore.SaveCurrentAsProfile.Value);
        string saved = Path.Combine(Paths.ConfigPath, "LuckyBlock", "Profiles", "Custom 2.json");
        Assert.Contains("Saved to Custom 2.", Host.Announced);
        // The file is read back with LuckyProfile.FromJson and holds the live Valuable weight of
        // 16 and the density of 55.
        LuckyProfile profile = LuckyProfile.FromJson(File.ReadAllText(saved), "?");
        Assert.Equal(16f, profile.WeightFor(LuckyEventRegistry.All.First(e => e.Id == "Valuable")));
        Assert.Equal(55f, profile.GeneralFor("DensityPercent", 0f));
    }

    [Fact]
    public void EventLog_KeepsAnnouncedOutcomesNewestFirstUpToMaxEntries()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        // A limit of 2 keeps only the two newest of the three announced outcomes, newest first.
        LuckyEventLog.ConfigMaxEntries.Value = 2;

        foreach (string id in new[] { "Valuable", "Item", "Jackpot" })
            LuckyBlockEvents.TriggerSpecific(Host.IndexOf(id), player, Vector3.zero);

        Engine.Step();
        Assert.Equal(new[] { "[Lucky] Jackpot — 3 Valuables", "[Lucky] Random Item" }, GUI.Labels);

        LuckyEventLog.ConfigEnabled.Value = false;
        Engine.Step();
        // With the log disabled, nothing is drawn on the next frame.
        Assert.Empty(GUI.Labels);
    }

    [Fact]
    public void PlayerEffects_HurtTumbleAndDanceThePlayer()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);

        // The expected health goes 50, then 40 after the -10 loss, then 39 once the tumble lock
        // takes 1. The announced list runs newest first, so the earliest call comes last.
        RandomEventRoller.ApplySustainedPenalty(player.playerHealth, "p");
        Assert.Equal(50, Host.Health(player));
        RandomEventRoller.ForceHPLoss(player.playerHealth, "p");
        Assert.Equal(40, Host.Health(player));
        RandomEventRoller.ForceTumble(player, "p");
        Assert.True(player.isTumbling);
        // The second tumble adds no entry, so "Tumble" appears once.
        RandomEventRoller.ForceTumble(player, "p");   // already tumbling: left alone
        Assert.Equal(new[] { "Tumble", "[DEV] HP -10", "SUSTAINED -50 HP (50%)" }, Host.Announced);
        RandomEventRoller.ForceTumbleLock(player, 5f, "p");
        Assert.Equal(39, Host.Health(player));
        Assert.Equal(5f, player.tumble.tumbleOverrideTime);
        RandomEventRoller.ForceBoomboxDance(player, 1f, LuckyBlockPlugin.Instance, "p");
        Engine.Step();
        // The dance shows as expression 4 one frame after it starts.
        Assert.Equal(4, player.playerExpression.overrideExpression);
        RandomEventRoller.KillPlayer(player.playerHealth, "p");
        Assert.Equal(0, Host.Health(player));
        // Killing announces the newest entry, which pushes Boombox Dance to index 1.
        Assert.Equal("Boombox Dance", Host.Announced[1]);
    }

    [Fact]
    public void Edition_IsSavedInTheConfigAndKeptOverARestart()
    {
        Host.Start();
        Assert.Equal(LuckyBlockMode.PublicServer, ModeManager.CurrentEdition);

        ModeManager.SetEdition(LuckyBlockMode.PrivateServer);
        Assert.Contains("Edition = PrivateServer", Host.ConfigText);
        // A restart on the same folder reads the saved edition back.
        Host.Start(Paths.ConfigPath);
        Assert.True(ModeManager.IsPrivate);
    }

    [Fact]
    public void TestSpawnKeys_SpawnAValuableAnItemAndAnEnemyInFrontOfThePlayer()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);

        Host.Press(KeyCode.F9, 1);
        // The status string names both the spawned prefab and the name it was looked up by.
        Assert.Equal("[F9] Valuable 'Valuable Museum Boombox' via 'Boombox'", SpawnUtils.LastStatus);
        Assert.Single(Object.FindObjectsOfType<ValuableBoombox>());
        Host.Press(KeyCode.F10, 1);
        Assert.Equal("[F10] Item 'Item Gun Laser' via 'Gun Laser'", SpawnUtils.LastStatus);
        Host.Press(KeyCode.F12, 1);
        // The F12 enemy appears between 2.9 and 3.1 s after the key.
        Engine.Run(2.9f);
        Assert.Empty(EnemyDirector.instance.enemiesSpawned);
        Engine.Run(0.2f);

        EnemyParent enemy = Assert.Single(EnemyDirector.instance.enemiesSpawned);
        // A setup that throws must still leave _spawning false once the delay is over.
        SpawnUtils.SpawnSpecificEnemy(new EnemySetup(), Vector3.zero, null);   // no spawn object: the setup throws
        Engine.Run(3.1f);
        Assert.False(SpawnUtils._spawning);
        // The enemy is placed at the player's position offset by (0, 0.5, 3).
        Assert.Equal(player.transform.position + new Vector3(0f, 0.5f, 3f), enemy.GetComponentInChildren<Enemy>().transform.position);
        // While _spawning is set, Despawn leaves the enemy active. Once it is cleared, Despawn
        // deactivates it.
        SpawnUtils._spawning = true;   // as during the single-player setup
        enemy.Despawn();
        Assert.True(enemy.gameObject.activeSelf);
        SpawnUtils._spawning = false;
        enemy.Despawn();
        Assert.False(enemy.gameObject.activeSelf);
    }
}
