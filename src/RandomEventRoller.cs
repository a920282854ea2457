/*
 * Turns loudness spikes into random gameplay events. Each spike start may roll health damage
 * scaled by how far the decibel level passed the threshold. On the master client, a gated roll may
 * also pick one spawn and then arm a cooldown that the caller owns. Private PlayerHealth and
 * PlayerAvatar members are reached through reflection that Init caches, and until Init has run the
 * damage and tumble helpers return without effect. Every event lands at the front of a capped
 * in-memory log, and extra helpers force tumbles, boombox dancing, fixed-percentage damage and a
 * kill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using REPOLib.Modules;
using UnityEngine;

public static class RandomEventRoller
{
    /// <summary>
    /// Chances are percentages compared against UnityEngine.Random.value * 100.
    /// </summary>
    public const float HP_CHANCE = 31f;
    public const float BOOMBOX_CHANCE = 10f;
    public const float BOOMBOX_DURATION = 20f;
    private const float BOOMBOX_MUSIC_RANGE = 20f;
    /// <summary>
    /// Percent chance that any spawn roll happens at all once the cooldown has reached zero.
    /// </summary>
    public const float SPAWN_GATE = 85f;
    /// <summary>
    /// The next five chances are consecutive bands on one 0-100 roll: monster [0,12), item [12,36),
    /// explosive [36,55), cluster [55,61), valuable [61,90); a roll of 90 or more spawns nothing.
    /// </summary>
    public const float MONSTER_CHANCE = 12f;
    public const float ITEM_CHANCE = 24f;
    public const float EXPLOSIVE_CHANCE = 19f;
    public const float EXPLOSIVE_CLUSTER_CHANCE = 6f;
    public const float VALUABLE_CHANCE = 29f;
    /// <summary>
    /// Written into the caller's ref spawnCooldown after every gated roll, including rolls that
    /// spawn nothing.
    /// </summary>
    public const float SPAWN_COOLDOWN = 3f;

    public const float GLOBAL_SPIKE_COOLDOWN = 2f;

    public const float SUSTAINED_THRESHOLD = 4f;
    public const float SUSTAINED_COOLDOWN = 2f;

    public static bool AntiSpamEnabled = false;
    /// <summary>
    /// Newest entry first, oldest last.
    /// </summary>
    public static readonly List<EventLogEntry> EventLog = new List<EventLogEntry>();

    public static void LogEvent(string label, string playerName)
    {
        // Inserting at index 0 keeps the list newest-first; Timestamp is wall-clock text for
        // display, TimeLogged is unscaled seconds since startup.
        EventLog.Insert(0, new EventLogEntry
        {
            Label      = label,
            PlayerName = playerName,
            Timestamp  = DateTime.Now.ToString("HH:mm:ss"),
            TimeLogged = Time.realtimeSinceStartup,
        });

        // The cap is at least 1 even if MaxEntries is zero or negative; the loop drops several
        // oldest entries at once if the cap was lowered.
        int cap = Mathf.Max(1, LuckyEventLog.MaxEntries);
        while (EventLog.Count > cap)
            EventLog.RemoveAt(EventLog.Count - 1);
    }
    public struct EventLogEntry
    {
        public string Label;
        public string PlayerName;
        public string Timestamp;
        public float TimeLogged;
    }

    /// <summary>
    /// Cached reflection handles; any may stay null if a lookup finds nothing, so each user checks
    /// before calling.
    /// </summary>
    private static bool _initialized = false;
    private static FieldInfo _fieldMaxHealth = null;
    private static FieldInfo _fieldGodMode = null;
    private static MethodInfo _methodHurtOther = null;
    private static FieldInfo _fieldTumble = null;
    private static FieldInfo _fieldIsTumbling = null;
    private static AudioClip _boomboxClip = null;

    public static void Init()
    {
        // The flag is set even when lookups return null, so a failed lookup is never retried.
        if (_initialized) return;
        var t = typeof(PlayerHealth);
        _fieldMaxHealth   = t.GetField("maxHealth",  BindingFlags.NonPublic | BindingFlags.Instance);
        _fieldGodMode     = t.GetField("godMode",    BindingFlags.NonPublic | BindingFlags.Instance);
        _methodHurtOther  = t.GetMethod("HurtOther", BindingFlags.Public    | BindingFlags.Instance);
        var at = typeof(PlayerAvatar);
        _fieldTumble      = at.GetField("tumble",     BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        _fieldIsTumbling  = at.GetField("isTumbling", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        _initialized      = true;
    }

    public static void RollOnSpikeStart(
        PlayerAvatar avatar,
        PlayerHealth pHealth,
        float currentDb,
        float threshold,
        ref float spawnCooldown,
        MonoBehaviour context,
        bool isMasterClient,
        string playerName = "[?]")
    {
        if (avatar == null || pHealth == null) return;

        // Damage is skipped only when god mode reads true; if the godMode field was not found,
        // damage is still rolled.
        if ((_fieldGodMode == null || !(bool)_fieldGodMode.GetValue(pHealth)) && UnityEngine.Random.value * 100f <= HP_CHANCE)
        {
            ApplyDamage(pHealth, currentDb, threshold, playerName);
        }

        // The health roll and the spawn roll are independent, so one spike can both hurt the
        // player and spawn something.
        if (isMasterClient && spawnCooldown <= 0f && UnityEngine.Random.value * 100f <= SPAWN_GATE)
        {
            // Monsters, items and valuables appear 3 units ahead, single explosives at the
            // player's own position, and the cluster is placed from the avatar itself.
            Vector3 spawnPos = SpawnUtils.GetSpawnPositionInFront(avatar, 3f);
            Vector3 anchorPos = SpawnUtils.GetSpawnPositionOnPlayer(avatar);
            // One roll is compared against cumulative sums; for example, roll 40 fails <12 and <36
            // but passes <55, so an explosive spawns.
            float roll = UnityEngine.Random.value * 100f;
            if (roll < MONSTER_CHANCE)
            {
                SpawnUtils.SpawnRandomMonster(spawnPos, context);
                LogEvent("Monster: " + SpawnUtils.LastSpawnedName, playerName);
            }
            else if (roll < MONSTER_CHANCE + ITEM_CHANCE)
            {
                SpawnUtils.SpawnRandomItem(spawnPos);
                LogEvent("Item: " + SpawnUtils.LastSpawnedName, playerName);
            }
            else if (roll < MONSTER_CHANCE + ITEM_CHANCE + EXPLOSIVE_CHANCE)
            {
                SpawnUtils.SpawnRandomExplosive(anchorPos);
                LogEvent("Explosive: " + SpawnUtils.LastSpawnedName, playerName);
            }
            else if (roll < MONSTER_CHANCE + ITEM_CHANCE + EXPLOSIVE_CHANCE + EXPLOSIVE_CLUSTER_CHANCE)
            {
                SpawnUtils.SpawnExplosiveCluster(avatar);
                LogEvent("Cluster ×3", playerName);
            }
            else if (roll < MONSTER_CHANCE + ITEM_CHANCE + EXPLOSIVE_CHANCE + EXPLOSIVE_CLUSTER_CHANCE + VALUABLE_CHANCE)
            {
                SpawnUtils.SpawnRandomValuable(spawnPos);
                LogEvent("Valuable: " + SpawnUtils.LastSpawnedName, playerName);
            }

            // Set even when the roll fell in the empty 90-100 band, so a miss still costs a full
            // cooldown.
            spawnCooldown = SPAWN_COOLDOWN;
        }
    }

    public static void ApplySustainedPenalty(PlayerHealth pHealth, string playerName)
    {
        if (pHealth == null || _methodHurtOther == null) return;
        if (_fieldGodMode != null && (bool)_fieldGodMode.GetValue(pHealth)) return;

        // Falls back to 100 when the maxHealth field was not found.
        int maxHealth = 100;
        if (_fieldMaxHealth != null)
            maxHealth = (int)_fieldMaxHealth.GetValue(pHealth);

        // Half of max health, at least 1; for example, max 100 gives 50, and max 1 gives
        // RoundToInt(0.5) = 0, raised to 1.
        int penalty = Mathf.Max(1, Mathf.RoundToInt(maxHealth * 0.50f));
        // The same five-argument HurtOther call is used by every damage helper here, with only the
        // amount changing.
        _methodHurtOther.Invoke(pHealth, new object[] { penalty, Vector3.zero, false, -1, false });

        LogEvent($"SUSTAINED -{penalty} HP (50%)", playerName);
        Debug.Log($"[DontScream] Sustained penalty: {penalty} HP (50% of {maxHealth})");
    }

    public static void ForceTumble(PlayerAvatar avatar, string playerName = "[DEV]", bool ignoreAlreadyTumbling = false)
    {
        if (avatar == null || _fieldTumble == null) return;
        var tumble = _fieldTumble.GetValue(avatar) as PlayerTumble;
        if (tumble == null) return;
        // Skips a player already tumbling unless told otherwise; if the isTumbling field is
        // missing, the tumble always goes ahead.
        if (!ignoreAlreadyTumbling && _fieldIsTumbling != null && (bool)_fieldIsTumbling.GetValue(avatar)) return;
        tumble.TumbleSet(true, false);
        LogEvent("Tumble", playerName);
    }

    /// <summary>Busca cualquier clip de boombox en la escena o en el catálogo de valiosos.</summary>
    private static AudioClip FindBoomboxClip()
    {
        // The first clip found is cached for all later dances.
        if (_boomboxClip != null) return _boomboxClip;

        // Intenta obtenerlo directamente de un boombox ya presente en escena
        var sceneBoombox = UnityEngine.Object.FindObjectOfType<ValuableBoombox>();
        // Any missing link in the chain yields null, which makes the length test false.
        if (sceneBoombox?.soundBoomboxMusic?.Sounds?.Length > 0)
            return _boomboxClip = sceneBoombox.soundBoomboxMusic.Sounds[0];

        // Si no hay ninguno en escena, lo busca en el catálogo de REPOLib
        foreach (var pref in Valuables.AllValuables)
        {
            // Case-insensitive substring match on the prefab name; the first matching prefab that
            // has music clips wins.
            if (pref.PrefabName.IndexOf("Boombox", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var v = pref.Prefab?.GetComponent<ValuableBoombox>();
                if (v?.soundBoomboxMusic?.Sounds?.Length > 0)
                    return _boomboxClip = v.soundBoomboxMusic.Sounds[0];
            }
        }

        // A failed search is not cached, so the next dance searches again.
        return null;
    }

    /// <summary>
    /// Fuerza el baile de la boombox y reproduce su música localmente en el avatar objetivo.
    /// </summary>
    public static void ForceBoomboxDance(PlayerAvatar avatar, float duration, MonoBehaviour context, string playerName)
    {
        if (avatar == null || avatar.playerExpression == null) return;
        // The coroutine runs on the given context, so context must be non-null and the dance stops
        // if that component is destroyed or disabled.
        context.StartCoroutine(BoomboxDanceCoroutine(avatar, duration));
        LogEvent("Boombox Dance", playerName);
    }

    private static IEnumerator BoomboxDanceCoroutine(PlayerAvatar avatar, float duration)
    {
        if (avatar == null) yield break;

        // Crea un AudioSource local y espacial emulando la boombox
        AudioClip clip = FindBoomboxClip();
        AudioSource musicSrc = null;
        // Without a clip the dance still runs, just silently.
        if (clip != null)
        {
            var musicGo = new GameObject("BoomboxDanceMusic");
            musicGo.transform.SetParent(avatar.transform);
            musicGo.transform.localPosition = Vector3.up * 1.5f;
            musicSrc = musicGo.AddComponent<AudioSource>();
            musicSrc.clip         = clip;
            musicSrc.loop         = true;
            // Fully 3D sound heard out to BOOMBOX_MUSIC_RANGE; parenting to the avatar makes the
            // music follow the player.
            musicSrc.spatialBlend = 1f;                 
            musicSrc.minDistance  = 2f;
            musicSrc.maxDistance  = BOOMBOX_MUSIC_RANGE;
            musicSrc.volume       = 1.2f;
            musicSrc.Play();
        }

        float elapsed = 0f;
        // Runs once per frame until the accumulated frame time reaches duration, or stops early
        // when the avatar or its expression component is gone.
        while (elapsed < duration)
        {
            if (avatar == null || avatar.playerExpression == null) break;

            // A 15 rad/s sine swings the head tilt between -12.5 and +12.5 after halving.
            float sine = Mathf.Sin(Time.time * 15f);
            float tilt = sine * 25f;

            // The overrides are reapplied every frame, so they last only as long as the loop keeps
            // running.
            avatar.playerExpression.OverrideExpressionSet(4, 100f);
            if (avatar.playerAvatarVisuals != null)
                avatar.playerAvatarVisuals.HeadTiltOverride(tilt * 0.5f);

            // Para el jugador local, también mueve la cámara y la expresión de la interfaz
            if (avatar == PlayerAvatar.instance)
            {
                if (CameraAim.Instance != null)
                    CameraAim.Instance.AdditiveAimY(sine * 0.5f);
                    
                if (PlayerExpressionsUI.instance?.playerExpression != null)
                    PlayerExpressionsUI.instance.playerExpression.OverrideExpressionSet(4, 100f);
                if (PlayerExpressionsUI.instance?.playerAvatarVisuals != null)
                    PlayerExpressionsUI.instance.playerAvatarVisuals.HeadTiltOverride(tilt * 0.5f);
            }

            elapsed += Time.deltaTime;
            yield return null;
        }

        // Runs after both a timed-out loop and an early break, removing the music object created
        // above.
        if (musicSrc != null)
            UnityEngine.Object.Destroy(musicSrc.gameObject);
    }

    /// <summary>Resta el 10% de la vida máxima. Uso dev.</summary>
    public static void ForceHPLoss(PlayerHealth pHealth, string playerName = "[DEV]")
    {
        // Unlike the sustained penalty and the kill, this path does not check god mode.
        if (pHealth == null || _methodHurtOther == null) return;

        int maxHealth = 100;
        if (_fieldMaxHealth != null)
            maxHealth = (int)_fieldMaxHealth.GetValue(pHealth);

        // Ten percent of max health, at least 1; for example, max 100 gives 10 HP.
        int penalty = Mathf.Max(1, Mathf.RoundToInt(maxHealth * 0.10f));
        _methodHurtOther.Invoke(pHealth, new object[] { penalty, Vector3.zero, false, -1, false });
        LogEvent($"[DEV] HP -{penalty}", playerName);
    }

    /// <summary>
    /// Fuerza el tumble del jugador durante <paramref name="duration"/> segundos.
    /// Drena 1 HP primero.
    /// </summary>
    public static void ForceTumbleLock(PlayerAvatar avatar, float duration = 3f, string playerName = "[LuckyBlock]")
    {
        if (avatar == null || _fieldTumble == null) return;
        var tumble = _fieldTumble.GetValue(avatar) as PlayerTumble;
        if (tumble == null) return;

        // Drena 1 HP antes del lock
        if (avatar.playerHealth != null && _methodHurtOther != null)
            _methodHurtOther.Invoke(avatar.playerHealth, new object[] { 1, Vector3.zero, false, -1, false });

        // The tumble is requested first, then its duration is overridden so it lasts duration
        // seconds.
        tumble.TumbleRequest(true, false);
        tumble.TumbleOverrideTime(duration);
        LogEvent($"Tumble lock {duration:F0}s", playerName);
    }

    private static void ApplyDamage(PlayerHealth pHealth, float currentDb, float threshold, string playerName)
    {
        if (pHealth == null || _methodHurtOther == null) return;

        // Each whole dB over the threshold costs 11% of max health, clamped to 0-100%; for
        // example, 72.3 dB over 70 gives ceil 73 - 70 = 3, times 11 = 33%, so 33 HP of 100.
        float normAmt = Mathf.Clamp((Mathf.Ceil(currentDb) - threshold) * 11f, 0f, 100f) / 100f;

        int maxHealth = 100;
        if (_fieldMaxHealth != null)
            maxHealth = (int)_fieldMaxHealth.GetValue(pHealth);

        // At or below the threshold normAmt is 0, yet the minimum of 1 still costs 1 HP.
        int penalty = Mathf.Max(1, Mathf.RoundToInt(maxHealth * normAmt));
        _methodHurtOther.Invoke(pHealth, new object[] { penalty, Vector3.zero, false, -1, false });
        LogEvent($"HP -{penalty} ({normAmt * 100f:F0}%) | {currentDb:F1} dB", playerName);
        Debug.Log($"[DontScream] Spike HP: {penalty} HP ({normAmt * 100f:F0}%) | db={currentDb:F1} threshold={threshold:F1}");
    }

    public static void KillPlayer(PlayerHealth pHealth, string playerName)
    {
        if (pHealth == null || _methodHurtOther == null) return;
        if (_fieldGodMode != null && (bool)_fieldGodMode.GetValue(pHealth)) return;

        // A fixed 99999 amount, far above the default max of 100 used elsewhere in this class.
        _methodHurtOther.Invoke(pHealth, new object[] { 99999, Vector3.zero, false, -1, false });
        LogEvent("ANTI-SPAM: KILLED", playerName);
        Debug.Log("[DontScream] Anti-spam kill applied.");
    }
}
