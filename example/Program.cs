// The host's part, as BepInEx inside the game plays it, on the stand-ins in stubs/: registers the game's
// content with REPOLib, loads LuckyBlockPlugin as BepInEx's chainloader does, builds the local player and
// a small level, loads it and has the player open the nearest lucky block. The edition comes from
// BepInEx/config/com.tonnom.luckyblock.cfg ([General] Edition = PublicServer or PrivateServer).
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Main runs its steps in a fixed order: register content, add the plugin, load the level, then
/// find and open a block. Each later step reads objects that the earlier steps put into the scene.
/// </summary>
internal static class Program
{
    private static void Main()
    {
        RegisterContent();
        LoadPlugin();
        // The returned avatar is the first PlayerAvatar created in the run, so its Awake makes it
        // PlayerAvatar.instance, and its grabber becomes PhysGrabber.instance; an earlier avatar
        // would keep both slots instead.
        PlayerAvatar player = LoadLevel(rooms: 10);

        List<GameObject> blocks = LuckyBlocks();
        Console.WriteLine($"Edition {ModeManager.CurrentEdition}: {blocks.Count} lucky block(s) spawned.");
        // With no block there is nothing to open, and the event log is not printed either.
        if (blocks.Count == 0) return;
        // Picks the block nearest the player by straight-line distance. OrderBy is stable, so of
        // two equally near blocks the one listed first wins, and First cannot throw because the
        // list is not empty here.
        Open(player, blocks.OrderBy(b => Vector3.Distance(b.transform.position, player.transform.position)).First());

        Console.WriteLine("Event log:");
        foreach (RandomEventRoller.EventLogEntry e in RandomEventRoller.EventLog)
            Console.WriteLine($"  {e.Timestamp} {e.Label}");
    }

    // BepInEx's chainloader: one kept manager object holding the plugins.
    internal static LuckyBlockPlugin LoadPlugin()
    {
        var manager = new GameObject("BepInEx_Manager");
        // Keeps the plugin's object through the Single scene load in LoadLevel.
        UnityEngine.Object.DontDestroyOnLoad(manager);
        // AddComponent runs the plugin's constructor. Its BaseUnityPlugin part reads the
        // BepInPlugin attribute and opens <GUID>.cfg under Paths.ConfigPath, so the saved settings
        // are read at this point.
        return manager.AddComponent<LuckyBlockPlugin>();
    }

    // The game loads a level scene, generates it, then calls OnLevelGenDone.
    internal static PlayerAvatar LoadLevel(int rooms)
    {
        // RunManager.Awake fills instance, so the manager is created only on the first call and
        // reused on later ones; DontDestroyOnLoad keeps it through the scene load below.
        if (RunManager.instance == null)
        {
            var run = new GameObject("Run Manager").AddComponent<RunManager>();
            UnityEngine.Object.DontDestroyOnLoad(run);
        }
        // From here on SemiFunc.RunIsLevel returns true.
        RunManager.instance.inLevel = true;
        SceneManager.LoadScene("Level - Manor", LoadSceneMode.Single);
        PlayerAvatar player = CreatePlayer("Player");
        CreateLevel(rooms);
        // Comes after CreatePlayer and CreateLevel, so anything run from this call can find the
        // player, the path points and the director instances.
        SemiFunc.OnLevelGenDone();
        Engine.Run(2f);
        return player;
    }

    // A Public block carries LuckyBlock; a Private one is the item whose grab text reads "Lucky Block".
    internal static List<GameObject> LuckyBlocks() =>
        UnityEngine.Object.FindObjectsOfType<LuckyBlock>().Select(b => b.gameObject)
            .Concat(UnityEngine.Object.FindObjectsOfType<ItemAttributes>().Where(a => a.GetItemNameLocalized() == "Lucky Block").Select(a => a.gameObject))
            .ToList();

    // The player walks to the block, grabs it and presses Interact (E), which opens a Private item.
    internal static void Open(PlayerAvatar player, GameObject block)
    {
        // Puts the player exactly on the block, so any distance check between the two sees zero.
        player.transform.position = block.transform.position;
        // Grab marks the block's PhysGrabObject as grabbed, and also as grabbedLocal when this
        // grabber is PhysGrabber.instance. A block without a PhysGrabObject makes Grab throw on
        // the null target.
        player.GetComponent<PhysGrabber>().Grab(block.GetComponent<PhysGrabObject>());
        // SemiFunc.InputDown(InputKey.Interact) is true while E reads as pressed down.
        Input.Press(KeyCode.E);
        Engine.Run(1f);
    }

    /// <summary>
    /// AllValuables, AllItems and AllEnemies list the content in the order of these calls.
    /// </summary>
    internal static void RegisterContent()
    {
        Valuables.RegisterValuable(Valuable("Valuable Arctic Sample Six Pack", 1500f));
        Valuables.RegisterValuable(Valuable("Valuable Small Potion", 400f));
        Valuables.RegisterValuable(Valuable("Valuable Vase", 900f));
        // The ValuableBoombox and its one-clip music Sound are added before registration, so the
        // registered prefab carries them.
        GameObject boombox = Valuable("Valuable Museum Boombox", 1200f);
        boombox.AddComponent<ValuableBoombox>().soundBoomboxMusic = new Sound { Sounds = new[] { new AudioClip { name = "boombox music" } } };
        Valuables.RegisterValuable(boombox);

        GameObject battery = ItemPrefab("Item Drone Battery");
        battery.AddComponent<ItemBattery>();
        // Item also sets the prefab's ItemAttributes.item, so GetItemNameLocalized returns "Drone
        // Battery" rather than the object's name.
        Items.RegisterItem(Item(battery, "Drone Battery", SemiFunc.itemType.drone));
        GameObject grenade = ItemPrefab("Item Grenade Explosive");
        grenade.AddComponent<ItemGrenade>();
        grenade.AddComponent<ItemToggle>();
        Items.RegisterItem(Item(grenade, "Grenade", SemiFunc.itemType.grenade));
        Items.RegisterItem(Item(ItemPrefab("Item Gun Laser"), "Laser Gun", SemiFunc.itemType.gun));

        var enemy = new GameObject("Enemy - Robe");
        enemy.AddComponent<EnemyParent>();
        // The child must be named "Enable": the next line finds it by that name to put Enemy on
        // it, while EnemyParent stays on the root.
        new GameObject("Enable").transform.SetParent(enemy.transform);
        enemy.transform.Find("Enable").gameObject.AddComponent<Enemy>();
        var setup = new EnemySetup { name = "Enemy - Robe" };
        // SpawnEnemy instantiates every prefab in spawnObjects and returns the EnemyParent of
        // each, so this setup yields one EnemyParent per spawn.
        setup.spawnObjects.Add(new PrefabRef(enemy));
        Enemies.RegisterEnemy(setup);
    }

    private static GameObject Valuable(string name, float value)
    {
        GameObject go = Grabbable(name);
        ValuableObject v = go.AddComponent<ValuableObject>();
        // Both values start equal; for example, the vase has 900 as both its original and its
        // current value.
        v.dollarValueOriginal = v.dollarValueCurrent = value;
        return go;
    }

    private static GameObject ItemPrefab(string name)
    {
        GameObject go = Grabbable(name);
        go.AddComponent<ItemAttributes>();
        return go;
    }

    private static GameObject Grabbable(string name)
    {
        var go = new GameObject(name);
        go.transform.localScale = new Vector3(0.4f, 0.6f, 0.4f);
        go.AddComponent<Rigidbody>();
        go.AddComponent<PhysGrabObject>();
        go.AddComponent<PhysGrabObjectImpactDetector>();
        // Each new PhotonView takes the next ViewID in its Awake, so every grabbable and the
        // player get distinct IDs.
        go.AddComponent<PhotonView>();
        go.AddComponent<MeshRenderer>();
        return go;
    }

    private static Item Item(GameObject prefab, string itemName, SemiFunc.itemType type)
    {
        var item = new Item { name = prefab.name, itemName = itemName, itemType = type, prefab = new PrefabRef(prefab) };
        // The back-link lets the name lookup on ItemAttributes find itemName.
        prefab.GetComponent<ItemAttributes>().item = item;
        return item;
    }

    internal static PlayerAvatar CreatePlayer(string name)
    {
        var go = new GameObject(name);
        PlayerAvatar avatar = go.AddComponent<PlayerAvatar>();
        avatar.steamID = "76561190000000001";
        // SemiFunc.PhotonViewIDPlayerAvatarLocal reads the local player's ViewID through this
        // field.
        avatar.photonView = go.AddComponent<PhotonView>();
        avatar.playerHealth = go.AddComponent<PlayerHealth>();
        avatar.playerExpression = go.AddComponent<PlayerExpression>();
        var visuals = new GameObject("Visuals");
        visuals.transform.SetParent(go.transform);
        avatar.playerAvatarVisuals = visuals.AddComponent<PlayerAvatarVisuals>();
        PlayerTumble tumble = go.AddComponent<PlayerTumble>();
        // TumbleSet writes isTumbling through playerAvatar, so without this back-reference it
        // would throw.
        tumble.playerAvatar = avatar;
        avatar.tumble = tumble;
        go.AddComponent<PhysGrabber>().playerAvatar = avatar;
        go.AddComponent<PlayerController>().rb = go.AddComponent<Rigidbody>();
        return avatar;
    }

    // A truck point and a chain of rooms, each with two connected points 5 m apart.
    internal static void CreateLevel(int rooms)
    {
        var level = new GameObject("Level Generator").AddComponent<LevelGenerator>();
        // The truck point sits at the origin with no room. It starts the chain and is the first
        // entry in LevelPathPoints.
        LevelPoint previous = level.LevelPathTruck = Point(level, Vector3.zero, null);
        previous.Truck = true;
        for (int r = 0; r < rooms; r++)
        {
            RoomVolume room = new GameObject("Room " + r).AddComponent<RoomVolume>();
            for (int p = 0; p < 2; p++)
            {
                // Points step 5 m along x after the truck: room 0 gets 5 and 10, room 1 gets 15
                // and 20, so with 10 rooms the last point is at 100.
                LevelPoint point = Point(level, new Vector3(10f * r + 5f * p + 5f, 0f, 0f), room);
                // Each point is linked both ways with the one before it, giving one unbranched
                // path from the truck to the last point.
                point.ConnectedPoints.Add(previous);
                previous.ConnectedPoints.Add(point);
                previous = point;
            }
        }
        level.Generated = true;

        // Each director's Awake sets its static instance, so EnemyDirector, PunManager,
        // ChatManager and RoundDirector can be reached through those fields only after these
        // lines.
        new GameObject("Enemy Director").AddComponent<EnemyDirector>();
        new GameObject("Pun Manager").AddComponent<PunManager>();
        new GameObject("Chat Manager").AddComponent<ChatManager>();
        new GameObject("Camera Shake").AddComponent<CameraShake>();
        new GameObject("Light").AddComponent<Light>();
        var extraction = new GameObject("Extraction Point").AddComponent<ExtractionPoint>();
        // The goal starts at 2000; ExtractionPoint.HaulGoalSetRPC can replace it later.
        extraction.haulGoal = 2000;
        new GameObject("Round Director").AddComponent<RoundDirector>().extractionPointCurrent = extraction;
    }

    private static LevelPoint Point(LevelGenerator level, Vector3 position, RoomVolume room)
    {
        var go = new GameObject("Level Point");
        go.transform.position = position;
        LevelPoint point = go.AddComponent<LevelPoint>();
        point.ModuleConnect = point.ModuleConnected = true;
        point.Room = room;
        // Every point goes into LevelPathPoints, the truck's included, so 10 rooms give 21 points.
        level.LevelPathPoints.Add(point);
        return point;
    }
}
