/*
 * Runs LuckyBlockEvents.Roll and the RandomEventRoller spike helpers against a level loaded
 * through Host and Program, then checks the results through spawned objects, chat lines, console
 * output and Host.Announced. Each test calls Host.Start and loads a 10-room level before it
 * changes weights, edition or player state. The spike tests pass the cooldown by ref so that the
 * test can see when a spawn roll started it.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

/// <summary>The weighted roll and the player effects of RandomEventRoller.</summary>
public class RollRulesTests
{
    [Fact]
    public void Roll_PicksByWeightTimesCategoryMultiplier()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        Host.OnlyWeights(("Item", 3f), ("FalseAlarm", 1f));
        CategoryWeights.Wacky.Value = 3f;
        Random.InitState(7);

        for (int i = 0; i < 400; i++) LuckyBlockEvents.Roll(player, Vector3.zero);
        // Each FalseAlarm is counted here as two possess lines.
        int alarms = ChatManager.instance.possessLines.Count / 2;
        // The range is centred on 200 of 400, which means equal odds: Item's weight of 3 against
        // FalseAlarm's weight of 1 times the Wacky multiplier of 3.
        Assert.InRange(alarms, 160, 240);
        // Every roll that was not a false alarm must have left exactly one item.
        Assert.Equal(400 - alarms, Object.FindObjectsOfType<ItemAttributes>().Length);

        // A Lucky multiplier of zero must keep Item from being picked, so the item count below
        // stays the same.
        CategoryWeights.Lucky.Value = 0f;
        for (int i = 0; i < 20; i++) LuckyBlockEvents.Roll(player, Vector3.zero);
        Assert.Equal(400 - alarms, Object.FindObjectsOfType<ItemAttributes>().Length);
    }

    [Fact]
    public void Roll_WithNothingEligibleGivesAValuableInFrontOfTheOpener()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        Host.OnlyWeights(("EnemyFreeze", 1f), ("Blackout", 1f));   // no enemy; Blackout needs every client
        PhotonNetwork.InRoom = true;

        // Host.Console captures the log written during the roll, so the fallback message can be
        // checked.
        string log = Host.Console(() => LuckyBlockEvents.Roll(player, Vector3.zero));

        Assert.Contains("no eligible events — falling back to a valuable", log);
        Assert.Empty(Host.Announced);
        ValuableObject valuable = Assert.Single(Object.FindObjectsOfType<ValuableObject>(), v => v.GetComponent<LuckyBlock>() == null);
        // The fallback valuable lands 2.5 ahead of the opener and 0.5 up.
        Assert.Equal(player.transform.position + new Vector3(0f, 0.5f, 2.5f), valuable.transform.position);

        // In the PrivateServer edition Blackout becomes eligible, so the same roll now announces
        // it.
        ModeManager.SetEdition(LuckyBlockMode.PrivateServer);
        LuckyBlockEvents.Roll(player, Vector3.zero);
        Assert.Equal(new[] { "[Wacky] Blackout — lights out for 30s" }, Host.Announced);
        // Running past the 30 s blackout lets it end before the test finishes.
        Engine.Run(31f);
    }

    [Fact]
    public void Roll_AnOutcomeThatThrowsIsLoggedAndNotAnnounced()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        // With the tumble's avatar reference set to null, the Tumble outcome throws when it runs.
        player.tumble.playerAvatar = null;

        string log = Host.Console(() => LuckyBlockEvents.TriggerSpecific(Host.IndexOf("Tumble"), player, Vector3.zero));

        Assert.Contains("Event 'Tumble' failed", log);
        Assert.DoesNotContain(Host.Announced, l => l.StartsWith("[Unlucky]"));
    }

    [Fact]
    public void SpikeDamage_GrowsWithTheDecibelsOverTheThresholdAndSparesGodMode()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        float cooldown = 1f;

        // Spike damage depends on a roll, so the loop repeats until health first drops.
        while (Host.Health(player) == 100)
            RandomEventRoller.RollOnSpikeStart(player, player.playerHealth, 83.2f, 80f, ref cooldown, player, true);
        Assert.Equal(56, Host.Health(player));   // 4 dB over: 44 %
        Assert.Equal(1f, cooldown);   // no spawn roll while cooling down

        Host.SetPrivate(player.playerHealth, "godMode", true);
        // With god mode on, neither the spikes nor the penalty and kill calls below may change
        // health.
        for (int i = 0; i < 50; i++)
            RandomEventRoller.RollOnSpikeStart(player, player.playerHealth, 99f, 80f, ref cooldown, player, false);
        RandomEventRoller.ApplySustainedPenalty(player.playerHealth, "p");
        RandomEventRoller.KillPlayer(player.playerHealth, "p");
        Assert.Equal(56, Host.Health(player));
        RandomEventRoller.ForceHPLoss(player.playerHealth, "p");   // ignores god mode
        // ForceHPLoss takes 10 here, from 56 down to 46.
        Assert.Equal(46, Host.Health(player));
    }

    [Fact]
    public void SpikeSpawnRoll_OnTheMasterStartsTheCooldown()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        // God mode keeps the repeated spikes from killing the player while the spawn roll is being
        // waited for.
        Host.SetPrivate(player.playerHealth, "godMode", true);
        float cooldown = 0f;

        // With the last argument false, 100 spikes never start the cooldown.
        for (int i = 0; i < 100 && cooldown <= 0f; i++)
            RandomEventRoller.RollOnSpikeStart(player, player.playerHealth, 90f, 80f, ref cooldown, player, false);
        Assert.Equal(0f, cooldown);
        // With true, the loop runs until a spawn roll succeeds and sets the cooldown.
        while (cooldown <= 0f)
            RandomEventRoller.RollOnSpikeStart(player, player.playerHealth, 90f, 80f, ref cooldown, player, true);
        Assert.Equal(RandomEventRoller.SPAWN_COOLDOWN, cooldown);
    }
}
