/*
 * Runs named visual and gameplay effects from a text payload, either a bare id or id|args, where
 * args are numbers separated by commas. Broadcast runs the payload locally and, in a
 * private-edition multiplayer session, also raises the same string as a network event to the other
 * clients. Timed effects run as coroutines started through the plugin. Each timed effect has a
 * static flag, so a second copy started while one is running ends at once. Blackout and rave also
 * share _savedAmbient and check each other's flag before they save or restore it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Photon.Pun;
using UnityEngine;
using ExitGames.Client.Photon;
using REPOLib.Modules;

public static class LuckyFx
{
    /// <summary>
    /// These ids form the text that is sent between clients, so a string changed on one side stops
    /// matching the switch in Run.
    /// </summary>
    public const string ANNOUNCE = "announce";
    public const string BLACKOUT = "blackout";
    public const string LOW_GRAVITY = "lowgrav";
    public const string SHAKE = "shake";
    public const string RAVE = "rave";
    public const string FALSE_ALARM = "falsealarm";
    public const string BUTTERFINGERS = "butterfingers";
    public const string AVATAR_SCALE = "avatarscale";
    public const string DANCE_PARTY = "danceparty";
    public const string TELEPORT = "teleport";

    private static bool _blackoutActive;
    private static bool _lowGravActive;
    private static bool _raveActive;
    private static bool _scaleActive;
    // The level's own ambient light, saved by whichever of blackout and rave starts first and
    // restored when the last of them ends.
    private static Color _savedAmbient;

    public static void Broadcast(string id, string args)
    {
        // Null or empty args send the bare id; for example, Broadcast(SHAKE, "4,2") produces
        // "shake|4,2".
        string payload = (args != null && args.Length > 0) ? id + "|" + args : id;
        Run(payload);
        // Run goes first, so the sender sees the effect even when no event is raised.
        if (SemiFunc.IsMultiplayer() && ModeManager.IsPrivate && LuckyBlockPlugin.FxEvent != null)
        {
            LuckyBlockPlugin.FxEvent.RaiseEvent(
                payload,
                NetworkingEvents.RaiseOthers,
                SendOptions.SendReliable);
        }
    }

    public static void Run(string payload)
    {
        if (string.IsNullOrEmpty(payload)) return;
        // Only the first bar splits the payload: "teleport|12,1,2,3" gives id "teleport" and args
        // "12,1,2,3".
        int barIdx = payload.IndexOf('|');
        string id = barIdx >= 0 ? payload.Substring(0, barIdx) : payload;
        string args = barIdx >= 0 ? payload.Substring(barIdx + 1) : "";
        // An exception from any effect is logged with its id and caught here, so it never reaches
        // the caller of Run or Broadcast.
        try
        {
            switch (id)
            {
            case ANNOUNCE:
                RandomEventRoller.LogEvent(args, "[LuckyBlock]");
                break;
            case BLACKOUT:
                StartManagedCoroutine(Blackout(ParseF(args, 0, 30f)));
                break;
            case LOW_GRAVITY:
                StartManagedCoroutine(LowGravity(ParseF(args, 0, 20f)));
                break;
            case SHAKE:
                StartManagedCoroutine(Shake(ParseF(args, 0, 6f), ParseF(args, 1, 1.5f)));
                break;
            case RAVE:
                StartManagedCoroutine(Rave(ParseF(args, 0, 20f)));
                break;
            case FALSE_ALARM:
                FalseAlarm();
                break;
            case BUTTERFINGERS:
                EventHelpers.ReleaseLocalGrab();
                break;
            case AVATAR_SCALE:
                StartManagedCoroutine(AvatarScale(ParseF(args, 0, 0.5f), ParseF(args, 1, 30f)));
                break;
            case DANCE_PARTY:
                DanceParty(ParseF(args, 0, 15f));
                break;
            case TELEPORT:
                TeleportSelf(args);
                break;
            default:
                Debug.LogWarning($"[LuckyBlock] Unknown FX id '{id}'.");
                break;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"[LuckyBlock] FX '{id}' failed: {ex.Message}");
        }
    }

    private static void StartManagedCoroutine(IEnumerator routine)
    {
        LuckyBlockPlugin.StartManagedCoroutine(routine);
    }

    private static float ParseF(string args, int index, float fallback)
    {
        // Each field falls back on its own: with "6,x", index 0 gives 6 and index 1 gives the
        // fallback. Invariant culture makes "1.5" read the same on every client's locale.
        if (string.IsNullOrEmpty(args)) return fallback;
        string[] parts = args.Split(',');
        if (index >= parts.Length) return fallback;
        return float.TryParse(parts[index], NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : fallback;
    }

    // ===================================================================
    // FX coroutines (run locally; broadcast keeps them in sync for everyone)
    // ===================================================================

    private static IEnumerator Blackout(float duration)
    {
        // Returning before the flag is set keeps a second blackout from recording lights that are
        // already dimmed as their originals.
        if (_blackoutActive) yield break;
        _blackoutActive = true;
        var dimmed = new List<KeyValuePair<Light, float>>();
        foreach (Light l in UnityEngine.Object.FindObjectsOfType<Light>())
        {
            // Lights at 0.01 or below are neither dimmed nor recorded, so the restore touches only
            // lights this call changed.
            if (l == null || l.intensity <= 0.01f) continue;
            dimmed.Add(new KeyValuePair<Light, float>(l, l.intensity));
            l.intensity = 0.02f;
        }
        if (!_raveActive) _savedAmbient = RenderSettings.ambientLight;
        RenderSettings.ambientLight = Color.black;
        yield return new WaitForSeconds(duration);
        foreach (KeyValuePair<Light, float> kv in dimmed)
        {
            if (kv.Key != null) kv.Key.intensity = kv.Value;
        }
        // While a rave is running it controls the ambient colour and restores the saved value
        // itself when it ends.
        if (!_raveActive) RenderSettings.ambientLight = _savedAmbient;
        _blackoutActive = false;
    }

    private static IEnumerator LowGravity(float duration)
    {
        if (_lowGravActive) yield break;
        _lowGravActive = true;
        // Gravity is captured at the start and restored exactly; for example, -9.81 becomes about
        // -2.45 while the effect lasts.
        Vector3 original = Physics.gravity;
        Physics.gravity = original * 0.25f;
        yield return new WaitForSeconds(duration);
        Physics.gravity = original;
        _lowGravActive = false;
    }

    private static IEnumerator Shake(float duration, float strength)
    {
        CameraShake shaker = UnityEngine.Object.FindObjectOfType<CameraShake>();
        float elapsed = 0f;
        while (elapsed < duration)
        {
            if (shaker != null) shaker.Shake(strength, 0.3f);
            // Elapsed advances by the fixed step, not by measured time, so the default 6 seconds
            // gives 24 shake calls.
            elapsed += 0.25f;
            yield return new WaitForSeconds(0.25f);
        }
    }

    private static IEnumerator Rave(float duration)
    {
        if (_raveActive) yield break;
        _raveActive = true;
        if (!_blackoutActive) _savedAmbient = RenderSettings.ambientLight;
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // The hue goes once around the colour wheel every two seconds: at 0.5 s it is 0.25,
            // and at 2.0 s it wraps back to 0.
            RenderSettings.ambientLight = Color.HSVToRGB(Mathf.Repeat(elapsed * 0.5f, 1f), 0.9f, 0.8f);
            elapsed += Time.deltaTime;
            yield return null;
        }
        // A blackout still running keeps the level dark.
        RenderSettings.ambientLight = _blackoutActive ? Color.black : _savedAmbient;
        _raveActive = false;
    }

    private static void FalseAlarm()
    {
        ChatManager chat = ChatManager.instance;
        if (chat == null) return;
        chat.PossessChatScheduleStart(9);
        chat.PossessChat(ChatManager.PossessChatID.None, "something is coming . . .",
            0.06f, new Color(0.9f, 0.1f, 0.1f));
        chat.PossessChat(ChatManager.PossessChatID.None, "nevermind. probably nothing",
            0.05f, new Color(0.6f, 0.6f, 0.6f), 3f);
        chat.PossessChatScheduleEnd();
    }

    private static IEnumerator AvatarScale(float scale, float duration)
    {
        if (_scaleActive) yield break;
        _scaleActive = true;
        // Original scales are stored per transform, so the restore doesn't depend on the factor.
        // Avatars that appear during the effect aren't in the list and keep their scale.
        var scaled = new List<KeyValuePair<Transform, Vector3>>();
        foreach (PlayerAvatar p in EventHelpers.GetAllPlayers())
        {
            if (p == null || p.playerAvatarVisuals == null) continue;
            Transform t = p.playerAvatarVisuals.transform;
            scaled.Add(new KeyValuePair<Transform, Vector3>(t, t.localScale));
            // For example, the default factor of 0.5 halves each avatar's visuals, and they stay
            // that size for 30 seconds unless args say otherwise.
            t.localScale = t.localScale * scale;
        }
        yield return new WaitForSeconds(duration);
        foreach (KeyValuePair<Transform, Vector3> kv in scaled)
        {
            if (kv.Key != null) kv.Key.localScale = kv.Value;
        }
        _scaleActive = false;
    }

    private static void TeleportSelf(string args)
    {
        PlayerAvatar mine = PlayerAvatar.instance;
        if (mine == null) return;
        PhotonView mv = mine.GetComponent<PhotonView>();
        // Args carry the target view id followed by x, y and z. Every client runs this, but only
        // the one whose avatar's view id matches moves; a missing id parses to -1.
        if (mv == null || (int)ParseF(args, 0, -1f) != mv.ViewID) return;
        EventHelpers.TeleportLocalController(new Vector3(
            ParseF(args, 1, 0f), ParseF(args, 2, 0f), ParseF(args, 3, 0f)));
    }

    // Every player (including the host) gets routed to the whole-server dance party, wherever
    // they are.
    private static void DanceParty(float duration)
    {
        // The plugin instance is passed on to each dance as its MonoBehaviour host; without it, no
        // player is sent.
        MonoBehaviour host = LuckyBlockPlugin.Instance;
        if (host == null) return;
        foreach (PlayerAvatar p in EventHelpers.GetAllPlayers())
        {
            RandomEventRoller.ForceBoomboxDance(
                p, duration, host, "[LuckyBlock]");
        }
    }
}
