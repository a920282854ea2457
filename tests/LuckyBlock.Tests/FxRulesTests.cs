/*
 * Drives LuckyFx payload strings and the event log's time window through a fresh Host session,
 * moving simulated time forward with Engine.Run and reading the effects back from the scene.
 * Host.Start at the top of each test clears LuckyFx's static running flags, so an effect cut short
 * earlier cannot block the next one.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Effect payloads and the event log's window.</summary>
public class FxRulesTests
{
    [Fact]
    public void Payloads_TakeTheirDefaultsForMissingArguments()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        CameraShake shake = Object.FindObjectOfType<CameraShake>();

        // With no argument the shake lasts 6 s, and 6 / 0.25 gives 24 pulses, so 7 s lets it run
        // out at exactly 24.
        LuckyFx.Run("shake");   // 6 s, a pulse every 0.25 s
        Engine.Run(7f);
        Assert.Equal(24, shake.shakes);
        // The argument 1 sets one second, which is 1 / 0.25 = 4 more pulses, so the count goes
        // from 24 to 28.
        LuckyFx.Run("shake|1");
        Engine.Run(2f);
        Assert.Equal(28, shake.shakes);

        LuckyFx.Run("avatarscale");   // half size for 30 s
        Assert.Equal(0.5f, player.playerAvatarVisuals.transform.localScale.x);
        // At 29.5 s the default 30 s has not elapsed, and one more second passes it, which puts
        // the scale back to 1.
        Engine.Run(29.5f);
        Assert.Equal(0.5f, player.playerAvatarVisuals.transform.localScale.x);
        Engine.Run(1f);
        Assert.Equal(1f, player.playerAvatarVisuals.transform.localScale.x);

        Color ambient = RenderSettings.ambientLight;
        LuckyFx.Run("rave");   // 20 s, overlapped by a 30 s blackout that ends last
        Engine.Run(1f);
        LuckyFx.Run("blackout");
        // At 21 s the rave is over but the blackout started at 1 s still holds ambient black, so
        // the rave ending must not bring the color back. By 32 s the blackout is over too and the
        // saved color has to return.
        Engine.Run(20f);
        Assert.Equal(Color.black, RenderSettings.ambientLight);
        Engine.Run(11f);
        Assert.Equal(ambient, RenderSettings.ambientLight);
    }

    [Fact]
    public void Teleport_MovesOnlyThePlayerItNames()
    {
        Host.Start();
        PlayerAvatar player = Program.LoadLevel(rooms: 10);
        int viewId = player.photonView.ViewID;

        // A view ID one above the player's matches no local avatar, so the player stays at the
        // origin.
        LuckyFx.Run($"teleport|{viewId + 1},9,9,9");
        Assert.Equal(Vector3.zero, PlayerController.instance.transform.position);
        LuckyFx.Run($"teleport|{viewId},1.5,2,-3");
        Assert.Equal(new Vector3(1.5f, 2f, -3f), PlayerController.instance.transform.position);
        // The transform and the rigidbody are both checked, so both positions have to be moved.
        Assert.Equal(new Vector3(1.5f, 2f, -3f), PlayerController.instance.rb.position);
    }

    [Fact]
    public void EventLog_ShowsOnlyEntriesInsideTheWindowButAlwaysTheNewest()
    {
        Host.Start();
        // With a 5 s window, at 3 s both entries show, newest first. At 6 s "first" is 6 s old and
        // drops out. At 16 s "second" is also past the window but still shows, because it is the
        // newest entry.
        LuckyEventLog.ConfigDuration.Value = 5f;

        EventHelpers.Announce("first");
        Engine.Run(3f);
        EventHelpers.Announce("second");
        Assert.Equal(new[] { "second", "first" }, LuckyEventLog.GetVisible().Select(e => e.Label));
        Engine.Run(3f);
        Assert.Equal(new[] { "second" }, LuckyEventLog.GetVisible().Select(e => e.Label));
        Engine.Run(10f);
        Assert.Equal(new[] { "second" }, LuckyEventLog.GetVisible().Select(e => e.Label));
    }
}
