using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using Xunit;

// The plugin keeps static state, so every test runs in one collection, one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test's session of the game, through example/'s host code.</summary>
internal static class Host
{
    internal const string Guid = "com.tonnom.luckyblock";
    private static bool _contentRegistered;

    /// <summary>The world emptied and the plugin loaded anew, with its config in a new folder or in the given one (a restart).</summary>
    internal static LuckyBlockPlugin Start(string configPath = null)
    {
        if (!_contentRegistered) { Program.RegisterContent(); _contentRegistered = true; }
        Engine.Reset();
        new Harmony(Guid).UnpatchAll(Guid);
        PhotonNetwork.InRoom = false;
        PhotonNetwork.IsMasterClient = true;
        RandomEventRoller.EventLog.Clear();
        foreach (FieldInfo running in typeof(LuckyFx).GetFields(BindingFlags.Static | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(bool)))
            running.SetValue(null, false);   // effects cut short by the previous session
        Paths.ConfigPath = configPath ?? Directory.CreateTempSubdirectory("luckyblock").FullName;
        return Program.LoadPlugin();
    }

    internal static string ConfigText => File.ReadAllText(Path.Combine(Paths.ConfigPath, Guid + ".cfg"));

    internal static string[] Announced => RandomEventRoller.EventLog.Select(e => e.Label).ToArray();

    internal static int Health(PlayerAvatar player) =>
        (int)typeof(PlayerHealth).GetField("health", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(player.playerHealth);

    internal static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    internal static int IndexOf(string id) => LuckyEventRegistry.All.ToList().FindIndex(e => e.Id == id);

    /// <summary>Every event weight 0 but the given ones.</summary>
    internal static void OnlyWeights(params (string id, float weight)[] weights)
    {
        foreach (LuckyEvent e in LuckyEventRegistry.All)
            e.ConfigWeight.Value = weights.FirstOrDefault(w => w.id == e.Id).weight;
    }

    /// <summary>The key tapped, a frame each time.</summary>
    internal static void Press(KeyCode key, int times = 1)
    {
        for (int i = 0; i < times; i++) { Input.Press(key); Engine.Step(); }
    }

    /// <summary>What the action wrote to the console.</summary>
    internal static string Console(Action action)
    {
        TextWriter previous = System.Console.Out;
        var writer = new StringWriter();
        System.Console.SetOut(writer);
        try { action(); }
        finally { System.Console.SetOut(previous); }
        return writer.ToString();
    }
}
