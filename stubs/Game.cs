// Stand-in for the game's own classes (R.E.P.O., global namespace): plain components holding the fields
// the plugin sets, reads or reflects on, with the small work the plugin relies on. The host builds the
// level, the players and the content from them; RunManager holds whether a level runs and the level count.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Photon.Pun;
using REPOLib.Modules;
using UnityEngine;

public enum InputKey { Interact }

public static class SemiFunc
{
    public enum itemType { drone, item_upgrade, player_upgrade, grenade, mine, gun, melee, powergun }

    public static bool IsMultiplayer() => PhotonNetwork.InRoom;
    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || PhotonNetwork.IsMasterClient;
    public static bool RunIsLevel() => RunManager.instance != null && RunManager.instance.inLevel;
    public static int RunGetLevelsCompleted() => RunManager.instance != null ? RunManager.instance.levelsCompleted : 0;

    public static List<PlayerAvatar> PlayerGetAll() => Object.FindObjectsOfType<PlayerAvatar>().ToList();

    /// <summary>
    /// doRaycastCheck and layerMask are ignored here, so every player within range counts, even
    /// when the raycast would block them.
    /// </summary>
    public static List<PlayerAvatar> PlayerGetAllPlayerAvatarWithinRange(float range, Vector3 position, bool doRaycastCheck, LayerMask layerMask) =>
        PlayerGetAll().Where(p => Vector3.Distance(p.transform.position, position) <= range).ToList();

    public static string PlayerGetSteamID(PlayerAvatar player) => player.steamID;
    public static int PhotonViewIDPlayerAvatarLocal() => PlayerAvatar.instance != null ? PlayerAvatar.instance.photonView.ViewID : 0;
    /// <summary>
    /// Interact is tied to the E key alone. The game reads its input through its own key bindings,
    /// so rebinding has no effect here.
    /// </summary>
    public static bool InputDown(InputKey key) => key == InputKey.Interact && Input.GetKeyDown(KeyCode.E);

    /// <summary>The host calls it once the level is generated.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void OnLevelGenDone() { }
}

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public int levelsCompleted;
    public bool inLevel;
    private void Awake() => instance = this;
}

public class PlayerAvatar : MonoBehaviour
{
    public static PlayerAvatar instance;
    public string steamID;
    public PhotonView photonView;
    public PlayerHealth playerHealth;
    public PlayerExpression playerExpression;
    public PlayerAvatarVisuals playerAvatarVisuals;
    public PlayerTumble tumble;
    public bool isTumbling;

    // The first avatar is the local player's.
    private void Awake() { if (instance == null) instance = this; }

    public void Spawn(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
    }
}

public class PlayerHealth : MonoBehaviour
{
    private int health = 100;
    private int maxHealth = 100;
    private bool godMode;

    public void HurtOther(int damage, Vector3 hurtPosition, bool savingGrace, int enemyIndex, bool hurtByPlayer) =>
        health = Mathf.Max(0, health - damage);

    public void HealOther(int healAmount, bool effect) => health = System.Math.Min(maxHealth, health + healAmount);
}

public class PlayerTumble : MonoBehaviour
{
    public PlayerAvatar playerAvatar;
    public float tumbleOverrideTime;

    public void TumbleSet(bool isTumbling, bool playerInput) => playerAvatar.isTumbling = isTumbling;
    public void TumbleRequest(bool isTumbling, bool playerInput) => TumbleSet(isTumbling, playerInput);
    public void TumbleOverrideTime(float time) => tumbleOverrideTime = time;
}

public class PlayerExpression : MonoBehaviour
{
    public int overrideExpression = -1;
    public void OverrideExpressionSet(int expressionIndex, float percent) => overrideExpression = expressionIndex;
}

public class PlayerAvatarVisuals : MonoBehaviour
{
    public float headTiltOverride;
    public void HeadTiltOverride(float tilt) => headTiltOverride = tilt;
}

public class PlayerExpressionsUI : MonoBehaviour
{
    public static PlayerExpressionsUI instance;
    public PlayerExpression playerExpression;
    public PlayerAvatarVisuals playerAvatarVisuals;
    private void Awake() => instance = this;
}

public class CameraAim : MonoBehaviour
{
    public static CameraAim Instance;
    public float additiveAimY;
    private void Awake() => Instance = this;
    public void AdditiveAimY(float amount) => additiveAimY = amount;
}

public class CameraShake : MonoBehaviour
{
    public int shakes;
    public void Shake(float strength, float time) => shakes++;
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public Rigidbody rb;
    private void Awake() => instance = this;
}

public class PhysGrabber : MonoBehaviour
{
    public static PhysGrabber instance;
    public PlayerAvatar playerAvatar;
    public bool grabbed;
    public PhysGrabObject grabbedPhysGrabObject;
    private void Awake() { if (instance == null) instance = this; }

    /// <summary>The host's grab: this grabber holds the object.</summary>
    public void Grab(PhysGrabObject target)
    {
        grabbed = true;
        grabbedPhysGrabObject = target;
        target.grabbed = true;
        target.grabbedLocal = this == instance;
        target.playerGrabbing.Add(this);
    }

    public void OverrideGrabRelease(int photonViewId, float time)
    {
        if (grabbedPhysGrabObject != null)
        {
            grabbedPhysGrabObject.playerGrabbing.Remove(this);
            grabbedPhysGrabObject.grabbed = grabbedPhysGrabObject.playerGrabbing.Count > 0;
            grabbedPhysGrabObject.grabbedLocal = false;
        }
        grabbed = false;
        grabbedPhysGrabObject = null;
    }
}

public class PhysGrabObject : MonoBehaviour
{
    public bool grabbed;
    public bool grabbedLocal;
    public List<PhysGrabber> playerGrabbing = new List<PhysGrabber>();
    public Rigidbody rb;
    public float zeroGravityTime;

    private void Awake() => rb = GetComponent<Rigidbody>();

    public void Teleport(Vector3 position, Quaternion rotation)
    {
        transform.position = position;
        transform.rotation = rotation;
        if (rb != null) rb.position = position;
    }

    public void OverrideZeroGravity(float time) => zeroGravityTime = time;
}

public class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public bool inCart;
    public bool isCart;
    public float impactDisabledTime;

    public void DestroyObject(bool effects) => Destroy(gameObject);
    public void BreakHeavy(Vector3 contactPoint, bool forceBreak, float minimumValue) => Destroy(gameObject);
    public void ImpactDisable(float time) => impactDisabledTime = time;
}

public class ValuableObject : MonoBehaviour
{
    public float dollarValueOriginal;
    public float dollarValueCurrent;
    public bool dollarValueSet;
}

public class Sound
{
    public AudioClip[] Sounds;
}

public class ValuableBoombox : MonoBehaviour
{
    public Sound soundBoomboxMusic;
}

public class RoundDirector : MonoBehaviour
{
    public static RoundDirector instance;
    public List<GameObject> dollarHaulList = new List<GameObject>();
    public ExtractionPoint extractionPointCurrent;
    private void Awake() => instance = this;
}

public class ExtractionPoint : MonoBehaviour
{
    public int haulGoal;

    [PunRPC]
    public void HaulGoalSetRPC(int value, PhotonMessageInfo _info) => haulGoal = value;
}

public class PunManager : MonoBehaviour
{
    public static PunManager instance;
    /// <summary>Upgrade levels by player Steam ID and upgrade name.</summary>
    public Dictionary<(string, string), int> upgrades = new Dictionary<(string, string), int>();
    private void Awake() => instance = this;

    [PunRPC]
    public void TesterUpgradeCommandRPC(string _steamID, string upgradeName, int upgradeNum, PhotonMessageInfo _info)
    {
        upgrades.TryGetValue((_steamID, upgradeName), out int level);
        upgrades[(_steamID, upgradeName)] = level + upgradeNum;
    }
}

public class RoomVolume : MonoBehaviour { }

public class StartRoom : MonoBehaviour { }

public class LevelPoint : MonoBehaviour
{
    public bool Truck;
    public bool ModuleConnect;
    public bool ModuleConnected;
    public RoomVolume Room;
    public List<LevelPoint> ConnectedPoints = new List<LevelPoint>();
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    public List<LevelPoint> LevelPathPoints = new List<LevelPoint>();
    public LevelPoint LevelPathTruck;
    private int EnemiesSpawned;
    private void Awake() => Instance = this;
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector instance;
    public List<EnemyParent> enemiesSpawned = new List<EnemyParent>();
    public List<EnemyParent> firstSpawnPoints = new List<EnemyParent>();
    private void Awake() => instance = this;
    public void FirstSpawnPointAdd(EnemyParent enemyParent) => firstSpawnPoints.Add(enemyParent);
}

public class EnemyParent : MonoBehaviour
{
    private bool SetupDone;

    /// <summary>Deactivates the enemy.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Despawn() => gameObject.SetActive(false);
}

public class Enemy : MonoBehaviour
{
    public float freezeTime;
    public List<int> players = new List<int>();

    public void Freeze(float time) => freezeTime = time;
    public void EnemyTeleported(Vector3 teleportPosition) => transform.position = teleportPosition;
    public void PlayerAdded(int photonID) => players.Add(photonID);
}

public class EnemySetup : ScriptableObject
{
    public List<PrefabRef> spawnObjects = new List<PrefabRef>();
}

public class Item : ScriptableObject
{
    public string itemName;
    public bool disabled;
    public SemiFunc.itemType itemType;
    public PrefabRef prefab;
}

public class ItemAttributes : MonoBehaviour
{
    public Item item;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }

    /// <summary>The item's name.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetItemNameLocalized() => item != null ? item.itemName : gameObject.name;
}

public class ItemBattery : MonoBehaviour
{
    public int batteryBars = 6;
    public float batteryLife = 100f;
    public void SetBatteryLife(int batteryLife) => this.batteryLife = batteryLife;
}

public class ItemGrenade : MonoBehaviour
{
    public float tickTime = 3f;
    public bool isSpawnedGrenade;
}

public class ItemMine : MonoBehaviour { }

public class ItemToggle : MonoBehaviour
{
    public bool toggleState;
}

public class ChatManager : MonoBehaviour
{
    public enum PossessChatID { None }

    public static ChatManager instance;
    /// <summary>The possession chat lines scheduled so far.</summary>
    public List<string> possessLines = new List<string>();
    public bool scheduling;
    private void Awake() => instance = this;

    public void PossessChatScheduleStart(int messagePrio) => scheduling = true;
    public void PossessChat(PossessChatID possessChatID, string message, float typingSpeed, Color possessColor, float messageDelay = 0f) =>
        possessLines.Add(message);
    public void PossessChatScheduleEnd() => scheduling = false;
}
