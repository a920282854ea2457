using BepInEx;
using BepInEx.Configuration;
using ExitGames.Client.Photon;
using HarmonyLib;
using REPOLib;
using REPOLib.Modules;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

[BepInPlugin("com.tonnom.luckyblock", "REPO_lucky_block", "1.2.0")]
[BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
public class LuckyBlockPlugin : BaseUnityPlugin
{
    public static LuckyBlockPlugin Instance { get; private set; }
    private static MonoBehaviour _coroutineHost;
    // Networked events: one applies the block skin on every client, one runs an effect on every client.
    internal static NetworkedEvent SkinEvent { get; private set; }
    internal static NetworkedEvent FxEvent { get; private set; }
    private static void OnSkinEvent(EventData e)
    {
        if (e?.CustomData is int viewId) StartManagedCoroutine(SkinWhenReady(viewId));
    }
    private static IEnumerator SkinWhenReady(int viewID)
    {
        // The view may not exist yet on this client when the event arrives; poll for up to 120
        // frames, then give up silently.
        for (int i = 0; i < 120; i++)
        {
            var pv = Photon.Pun.PhotonView.Find(viewID);
            // Stops at the first match, so the skin is applied once per event even if the view
            // appears later.
            if (pv != null) { LuckyBlockSkin.Apply(pv.gameObject); yield break; }
            yield return null;
        }
    }
    private static void OnFxEvent(EventData e)
    {
        if (e?.CustomData is string tag) LuckyFx.Run(tag);   // runs the graphic on every client
    }
    private Harmony _harmony;

    private void Awake()
    {
        Instance = this;
        _coroutineHost = this;
        gameObject.AddComponent<LuckyBlockManager>();

        _harmony = new Harmony("com.tonnom.luckyblock");
        _harmony.PatchAll();
        SkinEvent = new NetworkedEvent("LuckyBlock Skin", OnSkinEvent);
        FxEvent = new NetworkedEvent("LuckyBlock FX", OnFxEvent);

        // The registry must exist before any config binding, because LuckyEventRegistry.BindConfig
        // later gives its entries their weights.
        LuckyEventRegistry.Build();              // BEFORE BindConfig
        LuckyProfileStore.Discover();
        // The version this build was shipped with.
        string modVersion = Info.Metadata.Version.ToString();
        // The list accepts only the current version, so a stale value in the file is replaced by
        // this build's version.
        Config.Bind("Profiles", "ModVersion", modVersion,
            new ConfigDescription("Currently installed REPO_lucky_block version.",
                new AcceptableValueList<string>(modVersion)));
        LuckyProfileStore.BindConfig(Config);
        LuckySettingsMenu.BindConfig(Config);

        // Edition = which build you're running.
        ModeManager.EditionConfig = Config.Bind("General", "Edition", LuckyBlockMode.PublicServer,
            "PublicServer = host-only, no client install needed (lucky block is a valuable, grab it). " +
            "PrivateServer = everyone must install the mod (lucky block is a custom item, press E).");
        LuckyBlockSpawner.BindConfig(Config);
        EventHelpers.BindConfig(Config);
        CategoryWeights.BindConfig(Config);
        LuckyEventLog.BindConfig(Config);
        LuckyEventRegistry.BindConfig(Config);   // per-entry chance — gives the entries their weights
        // Runs after every BindConfig call so the profile can overwrite entries that already
        // exist.
        LuckyProfileStore.ApplyIfChanged();      // apply saved (or just-discovered) settings

        // Picks up a changed config without a restart or a rejoin — see LuckyConfigWatcher.
        gameObject.AddComponent<LuckyConfigWatcher>();

        SceneManager.sceneLoaded += OnSceneLoaded;

        Logger.LogInfo($"[LuckyBlock] Plugin loaded — Manager alive: {LuckyBlockManager.Instance != null}.");
    }

    // COROUTINE HOST
    // Coroutines run on the plugin itself so they are not tied to whatever object
    // happened to be running when they were started.
    internal static void StartManagedCoroutine(IEnumerator routine)
    {
        if (_coroutineHost != null)
            _coroutineHost.StartCoroutine(routine);
        else
            Debug.LogWarning("[LuckyBlock] CoroutineHost missing — coroutine dropped.");
    }

    // SCENE LIFECYCLE
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Additive loads keep the current level, so only a full scene change clears blocks and
        // re-arms spawning.
        if (mode != LoadSceneMode.Single) return;

        LuckyBlockManager.Instance?.ClearBlocks();

        // own DontDestroyOnLoad instance of the settings menu
        if (Object.FindObjectOfType<LuckySettingsMenu>() == null)
        {
            var menuGo = new GameObject("LuckyBlock_SettingsMenu");
            menuGo.AddComponent<LuckySettingsMenu>();
            Object.DontDestroyOnLoad(menuGo);
        }

        LuckyProfileStore.ApplyIfChanged();
        // Must run before the backup coroutine starts, otherwise the guard would still hold the
        // previous level's number and block the spawn.
        LuckyBlockSpawner.ResetSpawnFlag();

        // Backup spawn trigger in case OnLevelGenDone_Patch does not fire. The spawner's
        // "already spawned" guard keeps the two from double-spawning.
        StartManagedCoroutine(BackupSpawnCoroutine());
    }

    private static IEnumerator BackupSpawnCoroutine()
    {
        // The one-second delay gives the level-generation postfix the first chance to spawn.
        yield return new WaitForSeconds(1f);
        if (RunManager.instance == null) yield break;
        if (!SemiFunc.RunIsLevel()) yield break;
        if (!SemiFunc.IsMasterClientOrSingleplayer()) yield break;
        yield return LuckyBlockSpawner.SpawnWhenGraphReady("BackupCoroutine");
    }
}
