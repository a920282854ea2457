/*
 * Fires each of the 44 outcomes through LuckyBlockEvents.TriggerSpecific on one prepared level,
 * then checks the announced label, the outcome's own effect, and that timed effects have worn off
 * 31 s later. The setup builds everything the checks compare against: a second player 8 m away,
 * one enemy spawned with F12, four vases worth 100, 200, 300 and 400 with the first one held, and
 * both players hurt by 60. It also takes counts of loose valuables, items, grenades and blocks
 * just before the trigger, so each case can assert a difference rather than an absolute count.
 */
using System.Collections.Generic;
using System.Linq;
using REPOLib.Modules;
using UnityEngine;
using Xunit;

/// <summary>Each of the 44 outcomes, fired on a level with two players, an enemy and four loose valuables.</summary>
public class OutcomeTests
{
    /// <summary>
    /// Each id becomes one theory case. Every id except the six Upgrade ones has its own switch
    /// case, and those six fall to the default branch.
    /// </summary>
    public static IEnumerable<object[]> Ids() => new[]
    {
        "Valuable", "Jackpot", "Item", "Potion", "ToolChest", "WeaponDrop", "LuckyCluster", "HealingWave", "UpgradeSpeed",
        "UpgradeJump", "UpgradeStamina", "UpgradeHealth", "UpgradeStrength", "UpgradeRange", "EnemyFreeze", "GoldenTouch",
        "LuckyDiscount", "ScavengerHunt", "Monster", "MonsterPack", "ExplosiveFeet", "ClusterSmall", "ClusterLarge", "Tumble",
        "TeleportRoulette", "PiedPiper", "Taxman", "ReversePayday", "HoardersCurse", "TreasureMigration", "PositionSwap",
        "MeteorShower", "Earthquake", "VacuumPulse", "EnemyScatter", "ZeroGLoot", "Blackout", "LowGravity", "RaveLights",
        "FalseAlarm", "ButterFingers", "TinyPlayers", "GiantPlayers", "DanceParty",
    }.Select(id => new object[] { id });

    private static int Count<T>() where T : Object => Object.FindObjectsOfType<T>().Length;
    /// <summary>
    /// Objects with a LuckyBlock component are left out, so spawned blocks are not counted as loot.
    /// </summary>
    private static int Valuables() => Object.FindObjectsOfType<ValuableObject>().Count(v => v.GetComponent<LuckyBlock>() == null);

    [Theory]
    [MemberData(nameof(Ids))]
    public void Outcome_DoesWhatItsLabelSays(string id)
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        PlayerAvatar other = Program.CreatePlayer("Player 2");
        other.transform.position = new Vector3(0f, 0f, 8f);
        Input.Press(KeyCode.F12);
        Engine.Run(3.1f);
        Enemy enemy = Object.FindObjectOfType<Enemy>();
        GameObject vase = REPOLib.Modules.Valuables.AllValuables.First(v => v.PrefabName.Contains("Vase")).Prefab;
        List<ValuableObject> loot = new[] { 100f, 200f, 300f, 400f }.Select((value, i) =>
        {
            var v = Object.Instantiate(vase, new Vector3(30f + 2f * i, 0f, 5f), Quaternion.identity).GetComponent<ValuableObject>();
            v.dollarValueCurrent = value;
            return v;
        }).ToList();
        // Both players lose 60, which gives HealingWave room to show that it brings each of them
        // to 90.
        player.playerHealth.HurtOther(60, Vector3.zero, false, -1, false);
        other.playerHealth.HurtOther(60, Vector3.zero, false, -1, false);
        // The local grabber holds the first vase, so ButterFingers has a grab to break.
        PhysGrabber.instance.Grab(loot[0].GetComponent<PhysGrabObject>());
        Light light = Object.FindObjectOfType<Light>();
        Vector3 playerAt = player.transform.position, otherAt = other.transform.position, enemyAt = enemy.transform.position;
        Vector3 blockPos = new Vector3(20f, 0f, 0f);
        int valuables = Valuables(), items = Count<ItemAttributes>(), grenades = Count<ItemGrenade>(), blocks = Count<LuckyBlock>();
        Color ambient = RenderSettings.ambientLight;

        LuckyBlockEvents.TriggerSpecific(Host.IndexOf(id), player, blockPos);

        LuckyEvent ev = LuckyEventRegistry.All[Host.IndexOf(id)];
        // The announcement is the category in brackets followed by the event's label, for example
        // "[Lucky] Jackpot — 3 Valuables".
        Assert.Contains($"[{ev.Category}] {ev.Label}", Host.Announced);
        IEnumerable<float> values = loot.Select(v => v.dollarValueCurrent);
        switch (id)
        {
            case "Valuable": Assert.Equal(valuables + 1, Valuables()); break;
            case "Jackpot": Assert.Equal(valuables + 3, Valuables()); break;
            case "Item": Assert.Equal(items + 1, Count<ItemAttributes>()); break;
            case "Potion":
                Assert.Single(Object.FindObjectsOfType<ValuableObject>(), v => v.name.Contains("Potion"));
                Engine.Run(0.7f);
                Assert.DoesNotContain(Object.FindObjectsOfType<ValuableObject>(), v => v.name.Contains("Potion"));
                break;
            case "ToolChest": Assert.Equal(items + 2, Count<ItemAttributes>()); break;
            case "WeaponDrop": Assert.Single(Object.FindObjectsOfType<ItemAttributes>(), a => a.item.itemType == SemiFunc.itemType.gun); break;
            case "LuckyCluster": Assert.Equal(blocks + 3, Count<LuckyBlock>()); break;
            case "HealingWave": Assert.Equal(new[] { 90, 90 }, new[] { Host.Health(player), Host.Health(other) }); break;
            case "EnemyFreeze": Assert.Equal(10f, enemy.freezeTime); break;
            // Each vase rises by a quarter: 100 becomes 125 and 400 becomes 500.
            case "GoldenTouch": Assert.Equal(new[] { 125f, 250f, 375f, 500f }, values); break;
            case "LuckyDiscount": Assert.Equal(1700, RoundDirector.instance.extractionPointCurrent.haulGoal); break;
            case "ReversePayday": Assert.Equal(2300, RoundDirector.instance.extractionPointCurrent.haulGoal); break;
            // Exactly one vase must end up with a new value, and that value is a multiple of 1000.
            case "ScavengerHunt": Assert.Single(values.Except(new[] { 100f, 200f, 300f, 400f }), v => v % 1000f == 0f); break;
            case "Monster":
            case "MonsterPack":
                Engine.Run(3.1f);
                Assert.Equal(id == "Monster" ? 2 : 3, EnemyDirector.instance.enemiesSpawned.Count);
                break;
            case "ExplosiveFeet":
            case "ClusterSmall":
            case "ClusterLarge":
                // The three grenade outcomes add 1, 3 and 5 grenades, and every grenade present
                // must be armed with a 0.5 s tick.
                Assert.Equal(grenades + (id == "ExplosiveFeet" ? 1 : id == "ClusterSmall" ? 3 : 5), Count<ItemGrenade>());
                Assert.All(Object.FindObjectsOfType<ItemGrenade>(), g => Assert.True(g.GetComponent<ItemToggle>().toggleState && g.tickTime == 0.5f));
                break;
            case "MeteorShower": Assert.Equal(grenades + 6, Count<ItemGrenade>()); break;
            case "Tumble": Assert.True(player.isTumbling); break;
            case "TeleportRoulette":
                // The player must stand exactly 0.5 m above one of the level's path points.
                Assert.Contains(LevelGenerator.Instance.LevelPathPoints, p => p.transform.position + Vector3.up * 0.5f == player.transform.position);
                break;
            // The enemy must end 4 m from the player's starting point raised by 0.5 m.
            case "PiedPiper": Assert.Equal(4f, Vector3.Distance(enemy.transform.position, playerAt + Vector3.up * 0.5f), 3); break;
            // Only the first vase, the held one, is removed.
            case "Taxman": Assert.Equal(new[] { true, false, false, false }, loot.Select(v => v == null)); break;
            case "HoardersCurse": Assert.All(loot, v => Assert.True(Vector3.Distance(v.transform.position, loot[0].transform.position) < 4f)); break;
            case "TreasureMigration":
                // Each value drops by 5 %, so 100 becomes 95 and 400 becomes 380, and every vase
                // is moved 0.5 m above a path point.
                Assert.Equal(new[] { 95f, 190f, 285f, 380f }, values);
                Assert.All(loot, v => Assert.Contains(LevelGenerator.Instance.LevelPathPoints, p => p.transform.position + Vector3.up * 0.5f == v.transform.position));
                break;
            case "PositionSwap": Assert.Equal((otherAt, playerAt), (player.transform.position, other.transform.position)); break;
            case "Earthquake":
                Assert.All(loot, v => Assert.True(v.GetComponent<Rigidbody>().velocity.y >= 2f));
                Assert.True(Object.FindObjectOfType<CameraShake>().shakes > 0);
                break;
            // Every vase is pulled to 2.2 m from the block position raised by 0.5 m.
            case "VacuumPulse": Assert.All(loot, v => Assert.Equal(2.2f, Vector3.Distance(v.transform.position, blockPos + Vector3.up * 0.5f), 3)); break;
            case "EnemyScatter": Assert.NotEqual(enemyAt, enemy.transform.position); break;
            case "ZeroGLoot": Assert.All(loot, v => Assert.Equal(15f, v.GetComponent<PhysGrabObject>().zeroGravityTime)); break;
            case "Blackout": Assert.Equal(0.02f, light.intensity); break;
            case "LowGravity": Assert.Equal(-9.81f / 4f, Physics.gravity.y, 3); break;
            case "RaveLights":
                Engine.Run(0.5f);
                Assert.NotEqual(ambient, RenderSettings.ambientLight);
                break;
            case "FalseAlarm": Assert.Equal(2, ChatManager.instance.possessLines.Count); break;
            case "ButterFingers": Assert.False(PhysGrabber.instance.grabbed || loot[0].GetComponent<PhysGrabObject>().grabbed); break;
            case "TinyPlayers":
            case "GiantPlayers":
                // The second player is checked, so the scale must reach players other than the one
                // who opened the block.
                Assert.Equal(id == "TinyPlayers" ? 0.5f : 1.6f, other.playerAvatarVisuals.transform.localScale.x, 3);
                break;
            case "DanceParty":
                Engine.Step();
                Assert.Equal(new[] { 4, 4 }, new[] { player.playerExpression.overrideExpression, other.playerExpression.overrideExpression });
                break;
            default:
                // UpgradeJump maps to ExtraJump, and the other ids drop the "Upgrade" prefix, so
                // UpgradeRange becomes Range; that upgrade must then be at 1 for the player.
                string upgrade = id == "UpgradeJump" ? "ExtraJump" : id.Substring("Upgrade".Length);
                Assert.Equal(1, PunManager.instance.upgrades[(player.steamID, upgrade)]);
                break;
        }
        // 31 s passes the 30 s durations seen in the FX tests, after which light, gravity and
        // ambient must be back to their starting values.
        Engine.Run(31f);   // every timed effect ends
        Assert.Equal(1f, light.intensity);
        Assert.Equal(-9.81f, Physics.gravity.y, 3);
        Assert.Equal(ambient, RenderSettings.ambientLight);
    }
}
