/*
 * Runs the level loop of a wave-based defence game: an intro animation, live gameplay that spawns
 * enemies from per-level waves, then a timed level-over phase that leads to an upgrade choice,
 * level text and the next level, or to end-game stats. Update is the driver, and three pieces of
 * state pick its branch: m_activated, m_introTimer and m_levelOver. A Start* entry point calls
 * LevelOver and ResetGame, so Update enters the level-over branch and its timer calls NextLevel,
 * which increments Level and calls StartLevel. StartLevel resets m_introTimer, so the intro runs
 * next. Player hp is a population capped at StartPopulation. In campaign mode, victories write hp,
 * stats and progress to PlayerData. Ground slots divide the LEVEL_WID-wide playfield into equal
 * columns positioned by downward raycasts.
 */
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Common;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LevelMode = GameConfig.LevelMode;

/// <summary>
/// Singleton MonoBehaviour that owns the live enemies, boulders, waves, ground slots, castle
/// placement and the level state machine that other managers query through Instance.
/// </summary>
public class LevelManager : MonoBehaviour
{
    public GameObject GroundSlotPrefab;
    private GameConfig m_config;
    /// <summary>
    /// Assigned in Awake, so the most recently awakened LevelManager is the one other code reaches.
    /// </summary>
    public static LevelManager Instance { get; private set; }

    /// <summary>
    /// Live pooled objects; CleanupLevel and RemoveEnemy return them to PrefabManager by their
    /// PrefabKey.
    /// </summary>
    private List<Enemy> m_enemies = new List<Enemy>();
    private List<Boulder> m_boulders = new List<Boulder>();
    private Vector2 m_startSpawnGround = new Vector2(10, 0);

    /// <summary>
    /// Horizontal playfield limits in world units. LEFT_BLOOD_VFX is the leftmost x at which
    /// RemoveBoulder places its blood effect.
    /// </summary>
    public const float LEFT_BLOOD_VFX = -9.5f;
    public const float LEFT_BOUNDARY = -9f;
    public const float LEFT_BOMB_BOUNDARY = -9.8f;
    public const float RIGHT_BOUNDARY = 9f;
    public const float TOP_BOUNDARY = 10f;

    public GameObject Castle;
    public SpriteRenderer BackgroundFade;
    public GameObject EnemyBanner;
    private Dissolver m_enemyBannerDissolver;
    public bool gameOver = true;
    public int Level = 1;

    /// <summary>
    /// START_DELAY seeds the wave cooldown at level start. SPAWN_START_DELAY seeds the unit spawn
    /// cooldown when a wave begins.
    /// </summary>
    private const float START_DELAY = 1f;
    private const float SPAWN_START_DELAY = 0.1f;
    /// <summary>
    /// m_spawnCooldown counts down to the next unit of the front wave, and m_waveCooldown counts
    /// down the pause after a wave. When m_forceWaveDuration is set, the full pause is kept even if
    /// no hostile enemy is left on the field.
    /// </summary>
    private float m_spawnCooldown;
    private float m_waveCooldown;
    private bool m_forceWaveDuration;
    protected LayerMask LayerMask_Ground;
    protected LayerMask LayerMask_Rock;
    protected LayerMask LayerMask_Cave;
    /// <summary>
    /// While m_introTimer is below this value, Update runs UpdateIntro instead of gameplay. It
    /// matches the end of the background fade (0.5 start + 1 duration).
    /// </summary>
    private float INTRO_DUR = 1.5f;
    private bool m_activated = false;
    private float m_introTimer = 0;
    public AnimationCurve CastleIntroCurve;
    public GameObject[] Backgrounds;
    public GameObject TerrainContainer;
    /// <summary>
    /// A width of 19 spans x from -9.5 to 9.5, which matches the 9.5 shift in GetSlotIndexByPos and
    /// the centring in GetSlotPosByIndex.
    /// </summary>
    public const float LEVEL_WID = 19;
    /// <summary>
    /// Enabled level infos in config order; level N uses index N-1.
    /// </summary>
    public List<LevelEnemyInfo> m_activeLevels = new List<LevelEnemyInfo>();
    private LevelEnemyInfo m_currentLevelInfo;
    private List<GroundSlot> m_groundSlots = new List<GroundSlot>();
    /// <summary>
    /// Shared buffer returned by GetSlotsByPos; each call replaces its contents.
    /// </summary>
    private List<GroundSlot> m_tempSlotList = new List<GroundSlot>();
    public List<string> AllyTickets;
    /// <summary>
    /// Running x offset handed to each spawned enemy so units in one wave line up side by side; it
    /// is reset to 0 when a wave ends or its pause is cut short.
    /// </summary>
    private float m_levelSpawnOffset = 0;
    private bool m_levelCleaned = false;
    /// <summary>
    /// m_levelOverTime is the clock of the level-over phase; LEVEL_OVER_DUR and START_GAME_DUR are
    /// its thresholds for moving to the next level.
    /// </summary>
    private float m_levelOverTime = 5;
    private const float LEVEL_OVER_DUR = 5;
    private const float START_GAME_DUR = 3;
    /// <summary>
    /// Set by Defeat or by Victory on the last level, before saved progress is reset, and shown by
    /// ShowEndGameStats.
    /// </summary>
    private string m_finalReport = string.Empty;
    private bool m_levelOver = false;
    private bool m_levelStarted = false;
    /// <summary>
    /// Population count; DeltaHp caps it at StartPopulation and DoDamage triggers Defeat when it
    /// reaches 0.
    /// </summary>
    private int m_hp;
    private int m_stat_shots;
    private int m_stat_hits;
    private int m_stat_kills;
    private float m_stat_accuracy;
    private float m_stat_playTime;
    private bool m_defeated;
    private bool m_startFromMainMenu;
    private bool m_interstitialShownThisLevel;
    private bool m_levelTextShown;
    /// <summary>
    /// m_pendingUpgrade shows the upgrade window after a victory. m_playerDueUpgrade blocks
    /// gameplay until a missed upgrade is chosen. The two remaining flags each apply their upgrade
    /// sets once, on the next gameplay frame.
    /// </summary>
    private bool m_pendingUpgrade = false;
    private float m_pendingUpgradeDelay;
    private bool m_playerDueUpgrade = false;
    private bool m_pendingUpgradeOverride = false;
    private bool m_pendingTestRandomUpgrades = false;
    private int m_lastReportedSec;
    public bool SpawnRandomBoulders = true;
    /// <summary>
    /// The first debug fireball comes 5 seconds into a level and later ones every 50 seconds.
    /// </summary>
    private float m_debugRandomBoulderTime = 5;
    private bool m_introducedWave;
    private int m_lastReportedWaveTime;
    /// <summary>
    /// Mutable copies of the level's enabled waves; the front wave is consumed one unit key at a
    /// time and removed when empty.
    /// </summary>
    private List<EnemyWave> m_waves = new List<EnemyWave>();
    /// <summary>
    /// Both counts include only tickets that are neither ally nor operated tickets.
    /// </summary>
    public int TotalEnemies { get; internal set; }
    public int RemainingEnemies { get; internal set; }
    private Enemy m_bossEnemy;
    /// <summary>
    /// Prefab keys of hostile enemies that were spawned and not yet removed; one entry is removed
    /// per death, so duplicates of a type are tracked by count. Empty together with no waves means
    /// victory.
    /// </summary>
    private List<string> m_deployedEnemyIds = new List<string>();
    /// <summary>
    /// One reusable one-second wait for OncePerSecond.
    /// </summary>
    private WaitForSeconds wfs = new WaitForSeconds(1);
    private bool m_playedTerrainIntro;
    private bool m_playedCastleIntro;
    private bool m_playedBannerIntro;
    /// <summary>
    /// Filled in Awake from TerrainContainer's children, keyed by child name.
    /// </summary>
    private Dictionary<string, GameObject> m_terrainsById = new Dictionary<string, GameObject>();
    public BMTerrain CurrentBmTerrain;
    private bool m_reportDirty;
    private Coroutine m_oncePerSecCor;
    /// <summary>
    /// Target that UpdateTowerPos eases the castle toward every frame.
    /// </summary>
    private Vector3 m_castleSpot;
    private Vector3 m_terrainSpot;
    private GameObject CurrentTerrain;
    private bool m_useEnemyBanner;
    private bool m_enemyBannerReached;
    private float m_enemyBannerPos;

    /// <summary>
    /// Inclusive on both ends.
    /// </summary>
    public static bool InBoundsHoriz(float x)
    {
        return x >= LEFT_BOUNDARY && x <= RIGHT_BOUNDARY; 
    }

    /// <summary>
    /// gameOver starts true and m_activated false, so Update does nothing until a Start* entry
    /// point runs.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        gameOver = true;
        LayerMask_Ground = LayerMask.GetMask("Terrain");
        LayerMask_Rock = LayerMask.GetMask("Rock");
        LayerMask_Cave = LayerMask.GetMask("Cave");
        // OnEnable calls this again right after Awake; because RestartOncePerSecondCor stops the
        // previous coroutine first, only one loop keeps running.
        RestartOncePerSecondCor();

        m_enemyBannerDissolver = EnemyBanner.GetComponent<Dissolver>();
        var childCount = TerrainContainer.transform.childCount;
        for (var i = 0; i < childCount; i++)
        {
            var child = TerrainContainer.transform.GetChild(i);
            // The BackgroundFade child is excluded so it can never be picked as a terrain.
            // Dictionary.Add throws if two children share a name.
            if (child.name != "BackgroundFade")
            {
                m_terrainsById.Add(child.name, child.gameObject);
            }
        }
    }

    private void Start()
    {
        // InitConfig must run before m_config is read below.
        InitConfig();

        m_hp = m_config.StartPopulation;
        GameplayHud.Instance.UpdateHp(m_hp, m_config.StartPopulation);
        GenerateGroundSlots();
    }

    /// <summary>
    /// Guarded so it runs once, which lets GetLastLevel call it even before Start.
    /// </summary>
    private void InitConfig()
    {
        if (m_config != null)
        {
            return;
        } 
        m_config = GameManager.Instance.Config;
        foreach (var levelInfo in m_config.GetLevelInfos())
        {
            if (levelInfo.Enabled)
            {
                m_activeLevels.Add(levelInfo);
            }
        }
    }

    /// <summary>
    /// Creates NumGroundSlots slots under one container whose visibility follows ShowGroundSlots.
    /// Each sprite is scaled to one slot's width, for example 1 unit when there are 19 slots.
    /// Positions are set later by PlaceGroundSlots, because they need the loaded terrain's
    /// colliders.
    /// </summary>
    private void GenerateGroundSlots()
    {
        var slotContainerGo = new GameObject();
        slotContainerGo.name = "GroundSlotContainer";
        slotContainerGo.transform.SetParent(transform);
        slotContainerGo.transform.position = Vector3.zero;
        slotContainerGo.SetActive(m_config.ShowGroundSlots);
        float width = LEVEL_WID / m_config.NumGroundSlots;

        for (var i = 0; i < m_config.NumGroundSlots; i++)
        {
            var localGroundSlotGO = Instantiate(GroundSlotPrefab, slotContainerGo.transform);
            var localGroundSlot = localGroundSlotGO.GetComponent<GroundSlot>();
            localGroundSlotGO.name = string.Format("GroundSlot_{0}", i);
            localGroundSlot.sprite.transform.localScale = new Vector3(width, 0.1f, 1);
            // Colours go from red for slot 0 toward green; with N slots the last one is at
            // (N-1)/N, so it is never pure green.
            localGroundSlot.EmptySlotColor = Color.Lerp(Color.red, Color.green, i / (float)m_config.NumGroundSlots);
            localGroundSlot.Clear();
            m_groundSlots.Add(localGroundSlot);
        }
    }

    /// <summary>
    /// Called from LoadTerrain while the terrain is briefly active, so GetSlotPosByIndex's raycasts
    /// can hit it.
    /// </summary>
    private void PlaceGroundSlots()
    {
        for (var i = 0; i != m_groundSlots.Count; ++i)
        {
            m_groundSlots[i].transform.position = GetSlotPosByIndex(i);
        }
    }


    private void CleanupGroundSlots()
    {
        for (var i = 0; i != m_groundSlots.Count; ++i)
        {
            m_groundSlots[i].Clear();
        }
    }

    /// <summary>
    /// Slot centre x equals -LEVEL_WID/2 + width/2 + index*width; with 19 slots, index 0 gives x -9
    /// and index 18 gives x 9. The returned point is the highest ground hit below that x.
    /// </summary>
    public Vector3 GetSlotPosByIndex(int index)
    {
        var width = (LEVEL_WID / m_config.NumGroundSlots);
        var x = (width - LEVEL_WID) / 2f + (index * width);
        var hit = GroundPosAt(x);
        return hit.point;
    }

    /// <summary>
    /// Shifts x by half the level width so the left edge maps to 0, then normalizes and clamps.
    /// With 19 slots, x -9.5 gives index 0, x 0 gives floor(9.5) = 9, and any x at or beyond 9.5
    /// gives 19, which is clamped to 18.
    /// </summary>
    public int GetSlotIndexByPos(Vector3 pos)
    {
        pos.x += 9.5f;
        var normalPos = Mathf.Clamp01(pos.x / LEVEL_WID);
        int index = Mathf.Clamp(Mathf.FloorToInt(m_config.NumGroundSlots * normalPos), 0, m_config.NumGroundSlots - 1);
        return index;
    }

    public GroundSlot GetSlotByPos(Vector3 pos)
    {
        int index = GetSlotIndexByPos(pos);
        return m_groundSlots[index];
    }

    /// <summary>
    /// Collects range consecutive slots centred on pos's slot, starting at index - trunc(range/2).
    /// Index 5 with range 3 gives 4,5,6, while range 4 gives 3..6, adding the extra slot on the
    /// right. Indices off either end are skipped, so fewer slots come back near the edges. The
    /// returned list is the shared m_tempSlotList.
    /// </summary>
    public List<GroundSlot> GetSlotsByPos(Vector3 pos, int range)
    {
        m_tempSlotList.Clear();
        int startIndex = GetSlotIndexByPos(pos) - (int)(range / 2f);
        while (range > 0)
        {
            if (startIndex >= 0 && startIndex < m_groundSlots.Count)
            {
                var groundSlot = m_groundSlots[startIndex];
                m_tempSlotList.Add(groundSlot);
            }
            startIndex++;
            range--;
        }
        return m_tempSlotList;
    }

    /// <summary>
    /// LevelOver sends Update into the level-over branch and ResetGame sets Level to 0, so the
    /// branch's timer leads to NextLevel starting level 1. Setting m_introTimer to INTRO_DUR skips
    /// the intro until StartLevel resets it.
    /// </summary>
    public void StartFromBeginning()
    {
        gameOver = false;
        m_activated = true;
        LevelOver();
        ResetGame();
        m_introTimer = INTRO_DUR;
    }

    /// <summary>
    /// When the config starts the campaign past level 1, GameManager loads ahead and Level becomes
    /// levelReached-1, so NextLevel starts at levelReached.
    /// </summary>
    public void StartFromStartLevel()
    {        
        StartFromBeginning();
        if (GameManager.Instance.Config.CampaignStartLevel > 1)
        {
            GameManager.Instance.LoadUpToCampaignStartLevel();
            Level = GameManager.Instance.PlayerData.levelReached - 1;
        }
    }

    /// <summary>
    /// Level becomes levelReached-1 (at least 0), so the next level played is levelReached.
    /// Upgrades and stats are loaded after StartFromBeginning's reset so the saved values are the
    /// ones kept.
    /// </summary>
    public void ResumeFromSave()
    {
        StartFromBeginning();
        Level = Mathf.Max(GameManager.Instance.PlayerData.levelReached - 1, 0);
        UpgradeManager.Instance.LoadSavedUpgrades(GameManager.Instance.PlayerData);
        LoadSavedStats(GameManager.Instance.PlayerData);
    }

    public LevelEnemyInfo CurrentLevelInfo
    {
        get { return m_currentLevelInfo; }
    }

    public float GetEnemyGoal()
    {
        return m_currentLevelInfo.EnemyGoal;
    }

    /// <summary>
    /// Resets per-level state and selects the level info at index level-1, replacing it only when
    /// that index is within m_activeLevels. It then copies the waves, moves the castle's x to
    /// TowerOffset, loads the terrain and decides which upgrade steps the first gameplay frames
    /// must run.
    /// </summary>
    public void StartLevel(int level)
    {
        m_defeated = false;
        m_introducedWave = false;
        m_debugRandomBoulderTime = 5;
        m_levelCleaned = false;
        m_levelSpawnOffset = 0;
        GameManager.Instance.SetBowHistory(0, 0);
        GameplayHud.Instance.ClearUprades();
        m_useEnemyBanner = false;
        m_enemyBannerReached = false;
        EnemyBanner.SetActive(false);
        m_deployedEnemyIds.Clear();
        m_interstitialShownThisLevel = false;
        m_activated = true;
        GameplayHud.Instance.HideBossBar();
        WindowManager.Instance.HideArrowQueue();
        WindowManager.Instance.SetFadeColorInstant(Color.black);
        m_levelOver = false;
        // A zero timer makes Update run UpdateIntro until INTRO_DUR has elapsed.
        m_introTimer = 0;
        this.Level = level;
        int index = this.Level - 1;
        if (index < m_activeLevels.Count)
        {
            var levelInfo = m_currentLevelInfo = m_activeLevels[index];
            CopyCurrentLevelWaveInfo();
            var towerPos = Castle.transform.position;
            towerPos.x = levelInfo.TowerOffset;
            Castle.transform.position = towerPos;
        } 
        m_spawnCooldown = SPAWN_START_DELAY;
        m_waveCooldown = START_DELAY;
        GameManager.Instance.HideBow();
        m_playedTerrainIntro = false;
        m_playedCastleIntro = false;
        m_playedBannerIntro = false;
        LoadTerrain();
        // Bonus or override upgrades and non-campaign test upgrades are only flagged here;
        // UpdateGameplay applies each once.
        m_pendingUpgradeOverride = m_currentLevelInfo.OverrideUpgrades.Length > 0 || m_currentLevelInfo.BonusUpgrades.Length > 0;
        m_pendingTestRandomUpgrades = GameManager.Instance.Config.levelMode != LevelMode.Campaign;
        // Runs after Level is set, because it checks whether the previous level was completed
        // without an upgrade being chosen.
        m_playerDueUpgrade = PlayerIsDueUpgrade();

        PrintReport();
    }

    /// <summary>
    /// Launches 20 fuse bombs from y 9 at random x in [-7,7], each with an upward velocity and
    /// random spin. Because TOP_BOUNDARY is a float, the float overload of Random.Range gives sizes
    /// in [5,10].
    /// </summary>
    private void SpawnSomeRandomBombs()
    {
        for (int i = 0; i < 20; i++)
        {
            var at = new Vector3(Random.Range(-7f, 7f), 9, 0);
            var size = Random.Range(5, TOP_BOUNDARY);
            var bomb = GameManager.Instance.SpawnFuseBomb(GameManager.Instance.LAYER_BOULDER_TRIGGER, at, 0.15f, new Vector3(Random.Range(-1f, 1f), Random.Range(1f, 3f), 0), Random.Range(-200f, 200f), Color.red, size, true, 0, "FuseBombXmas");
            bomb.SetHp(bomb.StatHp);
            bomb.TurnOn();
        }
    }

    /// <summary>
    /// Counts every non-ally ticket, duplicates included.
    /// </summary>
    private int GetInitialEnemyCount(List<string> enemyTickets)
    {
        int count = 0;
        foreach (var type in enemyTickets)
        {
            if (!IsAllyTicket(type))
            {
                count++;
            }
        }
        return count;
    }

    public bool IsAllyTicket(string ticket)
    {
        return m_config.AllyTickets.Contains(ticket);
    }

    public bool IsOperatedTicket(string ticket)
    {
        return m_config.OperatedTickets.Contains(ticket);
    }

    /// <summary>
    /// Takes a pooled instance, activates and tracks it, then places it using half-widths so each
    /// enemy sits centred in a row of touching units. For widths 2 and 4 starting from offset 0,
    /// the first is initialized at 1 and the second at 4, leaving the offset at 6.
    /// </summary>
    public Enemy MakeEnemy(string key)
    {
        var enemy = PrefabManager.Instance.GetInstance(key).GetComponent<Enemy>();
        enemy.gameObject.SetActive(true);
        m_enemies.Add(enemy);
        float halfWid = enemy.Width / 2f;
        m_levelSpawnOffset += halfWid;
        enemy.Initialize(m_levelSpawnOffset);
        m_levelSpawnOffset += halfWid;
        return enemy;
    }

    public void AddBoulder(Boulder boulder)
    {
        m_boulders.Add(boulder);
    }

    /// <summary>
    /// The boulder is always untracked. Effects and hero damage happen only while the level is
    /// running, when doDamage is set and DamageToHero is positive. The blood scale is 2 +
    /// damage*0.1 capped at 3, so damage 5 gives 2.5 and damage 10 or more gives 3.
    /// </summary>
    public void RemoveBoulder(Boulder boulder, bool doDamage = false)
    {
        m_boulders.Remove(boulder);

        if (IsLevelOver()) return;

        if (doDamage && boulder.DamageToHero > 0)
        {
            var tempConfig = GameManager.Instance.Config;
            var vfxPos = boulder.transform.position;
            var BLOODSIZE = 2f;
            if (vfxPos.x <= LEFT_BLOOD_VFX)
            {
                vfxPos.x = LEFT_BLOOD_VFX;
            }
            VFXManager.Instance.CreateDebrisExplosion("Debris_Blood", vfxPos, Vector2.zero, tempConfig.DebrisDirectImpactCount, tempConfig.DebrisDirectImpactScale, -30);
            VFXManager.Instance.Spawn("ImpactPierce", vfxPos, Vector3.one * Mathf.Min(BLOODSIZE + (boulder.DamageToHero * 0.1f), 3));
            if (boulder.ExplodeOnContact)
            {
                AudioManager.PlayExplosion();
            }
            DoDamage(boulder.DamageToHero);
        }
    }

    public List<Boulder> GetBoulders()
    {
        return m_boulders;
    }

    /// <summary>
    /// The m_levelCleaned flag, reset in StartLevel, lets both the game-over path in Update and
    /// NextLevel call this while releasing objects only once per level. The boss's hp callback is
    /// also detached here.
    /// </summary>
    public void CleanupLevel()
    {
        if (m_levelCleaned)
        {
            return;
        }
        m_levelCleaned = true;
        foreach (var enemy in m_enemies)
        {
            PrefabManager.Instance.ReleaseInstance(enemy.PrefabKey, enemy.gameObject);
        }
        m_enemies.Clear();
        foreach (var boulder in m_boulders)
        {
            PrefabManager.Instance.ReleaseInstance(boulder.PrefabKey, boulder.gameObject);
        }
        m_boulders.Clear();
        CleanupGroundSlots();

        if (m_bossEnemy != null)
        {
            m_bossEnemy.RemoveOnDeltaHp(OnEnemyBossDeltaHp);
            m_bossEnemy = null;
        }
    }

    /// <summary>
    /// Always untracks and releases the enemy, and detaches the boss callback before the level-over
    /// check so it is dropped even after the level ends. The remaining steps run only while the
    /// level is running: deployment bookkeeping, exit damage, ally healing and the victory check.
    /// </summary>
    public void RemoveEnemy(Enemy enemy, bool doDamage, bool doHeal = false)
    {
        m_enemies.Remove(enemy);
        PrefabManager.Instance.ReleaseInstance(enemy.PrefabKey, enemy.gameObject);
        if (m_bossEnemy != null && enemy == m_bossEnemy)
        {
            m_bossEnemy.RemoveOnDeltaHp(OnEnemyBossDeltaHp);
            m_bossEnemy = null;
        }
        if (IsLevelOver()) return;

        // List.Remove drops one matching key; ally and operated keys were never added, so removing
        // them changes nothing.
        m_deployedEnemyIds.Remove(enemy.PrefabKey);
        if (doDamage)
        {
            var tempConfig = GameManager.Instance.Config;
            var bonusSize = 2f;
            var vfxPos = enemy.BodyGroup.transform.position;
            var goal = enemy.EnemyGoal();
            // Keeps the effect from appearing left of the enemy's goal x.
            if (vfxPos.x <= goal)
            {
                vfxPos.x = goal;
            }
            // Blood and the death sound need hp above 0, but DoDamageOnExit runs whatever the hp.
            if (enemy.hp > 0)
            {
                VFXManager.Instance.CreateDebrisExplosion("Debris_Blood", vfxPos, Vector2.zero, tempConfig.DebrisDirectImpactCount, tempConfig.DebrisDirectImpactScale, -30);
                VFXManager.Instance.Spawn("ImpactPierce", vfxPos, Vector3.one * Mathf.Min(bonusSize + (enemy.hp * 0.1f), 3));
                AudioManager.PlayDeath();
            }
            enemy.DoDamageOnExit();
        }

        if (enemy.IsAlly && doHeal && enemy.hp > 0)
        {
            var vfxPos = enemy.BodyGroup.transform.position;
            VFXManager.Instance.Spawn("ImpactHeal", vfxPos, Vector3.one * Mathf.Min(2f + (enemy.hp * 0.1f), 3));
            // Heal scales with remaining health and rounds up: StatHealAmount 10 with hp 3 of 4
            // gives ceil(7.5) = 8. DeltaHp then caps it.
            DeltaHp(Mathf.CeilToInt(enemy.StatHealAmount * enemy.hp / (float)enemy.maxHp));
            AudioManager.PlayShatterIce();
        }

        // Victory needs all waves spawned and every hostile enemy removed.
        if (DefeatedAllEnemies() && !m_levelOver)
        {
            Victory();
        }

        UpdateReport();
    }

    private bool DefeatedAllEnemies()
    {
        return m_waves.Count == 0 && m_deployedEnemyIds.Count == 0;
    }

    public void LoadSavedStats(PlayerData playerData)
    {
        m_hp = playerData.hp;
        m_stat_shots = playerData.stat_shots;
        m_stat_hits = playerData.stat_hits;
        m_stat_kills = playerData.stat_kills;
        m_stat_accuracy = playerData.stat_accuracy;
        m_stat_playTime = playerData.stat_playTime;
    }

    /// <summary>
    /// Level 0 makes the following NextLevel start at level 1.
    /// </summary>
    public void ResetGame()
    {
        m_lastReportedWaveTime = 0;
        m_hp = m_config.StartPopulation;
        Level = 0;
        UpgradeManager.Instance.ResetToBegining();

        m_stat_accuracy = 0;
        m_stat_shots = 0;
        m_stat_hits = 0;
        m_stat_playTime = 0f;
        m_lastReportedSec = 0;

        GameplayHud.Instance.UpdateWaveTimeText(string.Empty);
        GameplayHud.Instance.UpdateGameTimeText(StringUtil.FormatTime(0, 2));
    }

    public void ShotHit()
    {
        m_stat_hits++;
        m_stat_shots++;
        UpdateAccuracy();
    }

    public void ShotMissed()
    {
        m_stat_shots++;
        UpdateAccuracy();
    }

    /// <summary>
    /// Accuracy is 1 before any shot; 3 hits in 4 shots give 0.75.
    /// </summary>
    private void UpdateAccuracy()
    {
        m_stat_accuracy = m_stat_shots == 0 ? 1 : m_stat_hits / (float)m_stat_shots;
    }

    public float GetHpPercent()
    {
        return (float)m_hp / GetMaxHp();
    }

    public int GetMaxHp()
    {
        return m_config.StartPopulation;
    }

    public int GetHp()
    {
        return m_hp;
    }

    public float GetAccuracy()
    {
        return m_stat_accuracy;
    }

    public float GetPlayTime()
    {
        return m_stat_playTime;
    }

    public void IncKillCount()
    {
        m_stat_kills++;
    }

    /// <summary>
    /// Ignored once the level is over, so the HUD count stays at its final value.
    /// </summary>
    public void ReduceRemainingEnemies()
    {
        if (m_levelOver) return;

        RemainingEnemies--;
        GameplayHud.Instance.UpdateWave(RemainingEnemies, TotalEnemies);
    }

    public int GetKillCount()
    {
        return m_stat_kills;
    }

    /// <summary>
    /// Negative deltas go through DoDamage, so level-over and defeat rules apply. Positive ones add
    /// and cap: StartPopulation 20, hp 18, +5 gives 20. Zero only refreshes the HUD.
    /// </summary>
    public void DeltaHp(int delta)
    {
        if (delta < 0)
        {
            DoDamage(-delta);
        }
        else
        {
            m_hp += delta;
            if (m_hp > m_config.StartPopulation)
            {
                m_hp = m_config.StartPopulation;
            }
            GameplayHud.Instance.UpdateHp(m_hp, m_config.StartPopulation);
        }
    }

    /// <summary>
    /// Ignored once the level is over. Reaching 0 or below clamps hp to 0 and calls Defeat, which
    /// sets m_levelOver so later hits are ignored. The HUD and report calls below still run for the
    /// killing hit.
    /// </summary>
    public void DoDamage(int damage)
    {
        if (IsLevelOver()) return;

        m_hp -= damage;
        if (m_hp <= 0)
        {
            m_hp = 0;
            Defeat();
        }
        AudioManager.PlayKill();
        GameplayHud.Instance.UpdateHp(m_hp, m_config.StartPopulation);
        WindowManager.Instance.ReportDamage(damage);
        BMObjectiveManager.Instance.ReportDamageTaken(damage);
    }

    /// <summary>
    /// LevelOver runs first so further damage and removals are ignored.
    /// </summary>
    private void Victory()
    {
        LevelOver();
        BMObjectiveManager.Instance.LevelOver();
        // An upgrade is offered only in campaign mode when the objective was met and options
        // remain, the level has not already had its choice, and it is not the last level.
        m_pendingUpgrade = GameManager.Instance.Config.levelMode == LevelMode.Campaign && BMObjectiveManager.Instance.LastLevelObjectiveMet && UpgradeManager.Instance.HasUpgradeOptions() && !HasAlreadyChosenUpgradeForThisLevel(Level) && Level != GetLastLevel();
        m_pendingUpgradeDelay = 1f;
        WindowManager.Instance.SetGameOverText("Victory", Color.yellow);
        if (GameManager.Instance.Config.levelMode == LevelMode.Campaign)
        {
            var playerData = GameManager.Instance.PlayerData;
            // levelReached stores the next level to play, which is what ResumeFromSave and
            // HasCompletedLevel rely on.
            playerData.levelReached = Level + 1;
            playerData.stat_accuracy = m_stat_accuracy;
            playerData.stat_shots = m_stat_shots;
            playerData.stat_hits = m_stat_hits;
            playerData.stat_kills = m_stat_kills;
            playerData.stat_playTime = m_stat_playTime;
            playerData.hp = m_hp;

            // With no upgrade offered, the level is marked as handled so PlayerIsDueUpgrade does
            // not ask for it at the next level's start.
            if (!m_pendingUpgrade)
            {
                GameManager.Instance.PlayerData.upgradeChosenForLevel = Level;
            }

            GameManager.Instance.SavePlayer();
        }
        // The final report must be built before ResetSavedProgress, because the stats are reloaded
        // from the reset data right after.
        if (BeatTheGame())
        {
            m_finalReport = GetFinalReport();
            GameManager.Instance.ResetSavedProgress();
            LoadSavedStats(GameManager.Instance.PlayerData);
        }
    }

    /// <summary>
    /// gameOver sends Update into the end-game branch. The report is built before Level is zeroed
    /// and stats are reloaded from the reset progress.
    /// </summary>
    private void Defeat()
    {
        m_defeated = true;
        gameOver = true;
        m_finalReport = GetFinalReport();
        Level = 0;
        LevelOver();
        BMObjectiveManager.Instance.DeactivateLevelObjective();
        WindowManager.Instance.ReportDamage(10000);
        WindowManager.Instance.SetGameOverText("Defeat", Color.red);
        GameManager.Instance.ResetSavedProgress();
        LoadSavedStats(GameManager.Instance.PlayerData);
    }

    /// <summary>
    /// Zeroing m_levelOverTime restarts the level-over timeline in Update; upgrades are reloaded
    /// from PlayerData.
    /// </summary>
    public void LevelOver()
    {
        m_levelOver = true;
        m_levelStarted = false;
        m_levelOverTime = 0;
        m_levelTextShown = false;
        WindowManager.Instance.HideArrowQueue();
        UpgradeManager.Instance.ReloadSavedUpgrades(GameManager.Instance.PlayerData);
    }

    /// <summary>
    /// Clearing m_activated stops Update entirely until a Start* entry point runs again.
    /// </summary>
    private void ShowEndGameStats(string finalReport)
    {
        WindowManager.Instance.DebugText.text = "";
        WindowManager.Instance.SetFadeColor(Color.clear);
        WindowManager.Instance.ShowGameComplete(finalReport);
        m_activated = false;
    }

    /// <summary>
    /// After the last level this shows the stored final report instead of advancing.
    /// </summary>
    private void NextLevel()
    {
        if (BeatTheGame())
        {
            ShowEndGameStats(m_finalReport);
            return;
        }

        GameplayHud.Instance.ClearWaveName();
        GameplayHud.Instance.ClearDontShootText();
        CleanupLevel();
        Level++;
        StartLevel(Level);
        UpdateReport();
        GameplayHud.Instance.UpdateHp(m_hp, m_config.StartPopulation);
    }

    /// <summary>
    /// For example, a choice recorded for level 3 covers levels 2 and 3.
    /// </summary>
    private bool HasAlreadyChosenUpgradeForThisLevel(int level)
    {
        Debug.Log("GameManager.Instance.PlayerData.upgradeChosenForLevel: "+GameManager.Instance.PlayerData.upgradeChosenForLevel+", level: "+level);
        return GameManager.Instance.PlayerData.upgradeChosenForLevel >= level;
    }

    /// <summary>
    /// levelReached 4 means levels up to 3 count as completed.
    /// </summary>
    private bool HasCompletedLevel(int level)
    {
        return GameManager.Instance.PlayerData.levelReached-1 >= level;
    }

    /// <summary>
    /// During Victory, Level is still the number of the level just won.
    /// </summary>
    public bool BeatTheGame()
    {
        return Level >= GetLastLevel();
    }

    /// <summary>
    /// Makes the level-over branch use a shorter path: the main menu is hidden and the level text
    /// is shown at 1 second, and the next level starts at START_GAME_DUR.
    /// </summary>
    public void StartFromMainMenu()
    {
        m_startFromMainMenu = true;
    }

    /// <summary>
    /// The castle eases toward its spot every active frame. Then exactly one phase runs: intro,
    /// level-over or gameplay.
    /// </summary>
    private void Update()
    {
        if (!m_activated) return;
        UpdateTowerPos();

        if (m_introTimer < INTRO_DUR)
        {
            UpdateIntro();
        }
        else if (m_levelOver)
        {
            // On defeat, the screen fades to black at 2 seconds (LEVEL_OVER_DUR-3) and the level
            // is cleaned up with stats shown at 4 seconds. The effects wait while the main menu is
            // visible.
            if (gameOver)
            {
                m_levelOverTime += Time.deltaTime;
                if (!WindowManager.Instance.mainMenu.gameObject.activeSelf)
                {
                    if (m_levelOverTime >= LEVEL_OVER_DUR - 1)
                    {
                        CleanupLevel();
                        ShowEndGameStats(m_finalReport);
                        WindowManager.Instance.SetFadeColor(Color.clear);
                    }
                    else if (m_levelOverTime >= LEVEL_OVER_DUR - 3 && gameOver)
                    {
                        WindowManager.Instance.SetFadeColor(Color.black);
                        BackgroundFade.color = Color.black;
                        WindowManager.Instance.SetGameOverTextColor(Color.clear);
                    }
                }
            }
            else if (m_pendingUpgrade)
            {
                if (m_pendingUpgradeDelay > 0)
                {
                    m_pendingUpgradeDelay -= Time.deltaTime;
                }
                else if (!WindowManager.Instance.UpgradeWindowVisible())
                {
                    WindowManager.Instance.ShowUpgradeWindow();
                }
            }
            else
            {
                // The timer pauses while the narrative continue button is visible;
                // ContinueFromNarrativeText jumps it forward.
                if (!WindowManager.Instance.NarrativeContinueButtonVisible())
                {
                    m_levelOverTime += Time.deltaTime;
                }
                if (m_startFromMainMenu)
                {
                    WindowManager.Instance.SetFadeColor(Color.black);
                    BackgroundFade.color = Color.black;
                    WindowManager.Instance.SetGameOverTextColor(Color.clear);

                    if (m_levelOverTime >= 1)
                    {
                        WindowManager.Instance.mainMenu.gameObject.SetActive(false);
                    }
                    if (m_levelOverTime >= 1)
                    {
                        ShowLevelText();
                    }
                    if (m_levelOverTime >= START_GAME_DUR)
                    {
                        NextLevel();
                        m_startFromMainMenu = false;
                    }
                }
                else
                {
                    // Normal path: fade at 2 seconds, level text at 3 unless the game is beaten,
                    // next level at LEVEL_OVER_DUR (5).
                    if (m_levelOverTime >= 2f)
                    {
                        WindowManager.Instance.SetFadeColor(Color.black);
                        BackgroundFade.color = Color.black;
                        WindowManager.Instance.SetGameOverTextColor(Color.clear);
                    }
                    if (m_levelOverTime >= 3 && BeatTheGame() == false)
                    {
                        ShowLevelText();
                    }
                    if (m_levelOverTime >= LEVEL_OVER_DUR)
                    {
                        NextLevel();
                    }
                }
            }
        }
        else
        {
            UpdateGameplay();
        }
    }

    /// <summary>
    /// Setting the timer to LEVEL_OVER_DUR passes both the 5- and 3-second thresholds, so the next
    /// frame calls NextLevel on either path.
    /// </summary>
    public void ContinueFromNarrativeText()
    {
        m_levelOverTime = LEVEL_OVER_DUR;
    }

    /// <summary>
    /// Requests at most one ad per level, from AdMinLevel onward and every AdLevelFrequency levels.
    /// With min 3 and frequency 2, that is Level 3, 5, 7. Level here is still the level just
    /// finished.
    /// </summary>
    private void ShowInterstitial()
    {
        if (m_interstitialShownThisLevel) return;
        if (Level < m_config.AdMinLevel) return;
        if ((Level - m_config.AdMinLevel) % m_config.AdLevelFrequency != 0) return;
        m_interstitialShownThisLevel = true;
        AdMobManager.Instance.RequestInterstitial();
    }

    /// <summary>
    /// Called before NextLevel increments Level, so the displayed level is Level+1 and its config
    /// sits at index Level. The last level gets a fixed title, and non-campaign modes show the
    /// config's TestLevel number.
    /// </summary>
    private void ShowLevelText()
    {
        if (m_levelTextShown) return;
        m_levelTextShown = true;
        ShowInterstitial();
        var level = Level + 1;
        var levelConfig = m_activeLevels[level - 1];
        string levelText = GameManager.Instance.Config.levelMode == LevelMode.Campaign ? (level >= GetLastLevel() ? string.Format("The Long Night", level) : string.Format("Day {0}", level)) : string.Format("Day {0}", levelConfig.TestLevel);
        WindowManager.Instance.SetLevelText(levelText, 1f);
        WindowManager.Instance.SetNarrativeText(levelConfig.NarrativeText, levelConfig.TipText);
    }

    /// <summary>
    /// Capped by the enabled level count: LastLevel 30 with 25 enabled levels gives 25.
    /// </summary>
    public int GetLastLevel()
    {
        InitConfig();
        return Mathf.Min(m_config.LastLevel, m_activeLevels.Count);
    }

    public bool IsLevelOver()
    {
        return m_levelOver;
    }

    /// <summary>
    /// Clears both upgrade flags. In campaign mode, the choice is recorded for Level when made
    /// after a victory, or for Level-1 when made at the start of a level for the previous one.
    /// </summary>
    public void UpgradeSelected()
    {
        m_pendingUpgrade = false;
        m_playerDueUpgrade = false;
        
        UpgradeManager.Instance.ApplyUpgrades(false);

        MarkReportDirty();

        if (GameManager.Instance.Config.levelMode == LevelMode.Campaign)
        {
            GameManager.Instance.PlayerData.upgradeChosenForLevel = m_levelOver ? Level : Level - 1;
            UpgradeManager.Instance.SaveUpgrades(GameManager.Instance.PlayerData);
        }
    }

    public bool LevelStarted()
    {
        return m_levelStarted;
    }

    /// <summary>
    /// Level 4 with levelReached 4 and a choice recorded for level 2 is due, because level 3 was
    /// completed without a choice.
    /// </summary>
    private bool PlayerIsDueUpgrade()
    {
        var notChosenPreviousLevel = !HasAlreadyChosenUpgradeForThisLevel(Level - 1);
        Debug.Log("notHasAlreadyChosen: "+notChosenPreviousLevel+", Level - 1: "+(Level - 1));
        return UpgradeManager.Instance.HasUpgradeOptions() && notChosenPreviousLevel && HasCompletedLevel(Level - 1);
    }

    /// <summary>
    /// A due upgrade blocks all gameplay until it is chosen. The first gameplay frame sets up
    /// props, the projectile deck, the arrow queue and the bow; play time accrues from the
    /// following frame.
    /// </summary>
    private void UpdateGameplay()
    {
        if (m_playerDueUpgrade) 
        {
            if (!WindowManager.Instance.UpgradeWindowVisible())
            {
                WindowManager.Instance.ShowUpgradeWindow();
            }
            return;
        }

        if (m_pendingTestRandomUpgrades)
        {
            ApplyTestRandomUpgrades();
        }

        if (m_pendingUpgradeOverride)
        {
            ApplyUpgradeBonusesAndOverrides();
        }

        if (!m_levelStarted)
        {
            m_levelStarted = true;
            GameManager.Instance.InitGameProps();
            GameManager.Instance.BuildProjectileDeck();           
            WindowManager.Instance.InitializeArrowQueue(GameManager.Instance.GetArrowCount(), UpgradeManager.Instance.ArrowMax);
            GameManager.Instance.ShowBow();
        }
        else
        {
            m_stat_playTime += Time.deltaTime;
            BMObjectiveManager.Instance.ReportTick();

            // Rounded up, so 0.1 seconds already shows 1; the HUD changes only when the whole
            // second changes.
            var sec = Mathf.CeilToInt(m_stat_playTime);
            if (sec > m_lastReportedSec)
            {
                m_lastReportedSec = sec;
                GameplayHud.Instance.UpdateGameTimeText(StringUtil.FormatTime(Mathf.Abs(m_lastReportedSec), 2));
            }
        }

        UpdateEnemySpawner();

        if (m_reportDirty)
        {
            m_reportDirty = false;
            PrintReport();
        }

        // Debug fireball spawned from (3,6) with a small random velocity, 200 hp, low gravity and
        // a long lifespan.
        if (SpawnRandomBoulders)
        {
            m_debugRandomBoulderTime -= Time.deltaTime;
            if (m_debugRandomBoulderTime <= 0f)
            {
                m_debugRandomBoulderTime = 50;
                var at = new Vector3(3, 6, 0);
                var boulder = GameManager.Instance.SpawnBoulder(GameManager.Instance.LAYER_BOULDER_TRIGGER, at, 0.4f, new Vector3(Random.Range(-0.1f, 0.11f), Random.Range(0.1f, 0.3f), 0), Random.Range(-200f, 200f), 0, "BoulderFireball");
                boulder.Prime();
                boulder.SetHp(200);
                boulder.SetGravityScale(0.3f);
                boulder.SetLifespan(100f);
            }
        }
    }

    /// <summary>
    /// Copies enabled waves so consuming them leaves the config intact. A boss is appended as its
    /// own final wave with zero duration. Missing prefabs are only logged, not removed. The hostile
    /// ticket total seeds both enemy counters.
    /// </summary>
    private void CopyCurrentLevelWaveInfo()
    {
        m_waves.Clear();
        m_deployedEnemyIds.Clear();
        foreach (var wave in m_currentLevelInfo.Waves)
        {
            if (wave.Enabled)
            {
                var copyWave = new EnemyWave(wave);
                m_waves.Add(copyWave);
            }
        }
        if (!string.IsNullOrEmpty(m_currentLevelInfo.BossKey))
        {
            var bossWave = new EnemyWave();
            bossWave.UnitKeys = new List<string>();
            bossWave.UnitKeys.Add(m_currentLevelInfo.BossKey);
            bossWave.Duration = 0;
            m_waves.Add(bossWave);
        }
        
        int total = 0;
        int waveCounter = 0;
        foreach (var wave in m_waves)
        {
            foreach (var ticket in wave.UnitKeys)
            {
                if(!PrefabManager.Instance.HasPrefab(ticket)){
                    Debug.LogError("Prefab not found: "+ticket+" in wave["+waveCounter+"]: "+wave.WaveName);
                }

                if (IsAllyTicket(ticket) == false && IsOperatedTicket(ticket) == false) //Ally tickets and operated tickets are not counted as they do not damage the player directly
                {
                    total++;
                }
            }
            waveCounter++;
        }

        TotalEnemies = RemainingEnemies = total;
        GameplayHud.Instance.UpdateWave(RemainingEnemies, TotalEnemies);
    }

    private void ApplyUpgradeBonusesAndOverrides()
    {
        m_pendingUpgradeOverride = false;
        UpgradeManager.Instance.ApplyUpgradeBonusesAndOverrides(m_currentLevelInfo);
    }

    private void ApplyTestRandomUpgrades()
    {
        m_pendingTestRandomUpgrades = false;
        UpgradeManager.Instance.ApplyTestUpgrades(m_currentLevelInfo);
    }

    /// <summary>
    /// Applies a share of the levels before the start level as upgrades, truncated: level 6 at rate
    /// 0.5 gives 2.
    /// </summary>
    public void LoadUpToStartCampainLevel(int level, float successRate)
    {
        Level = level;
        int upgradesToApply = (int)((level-1) * successRate);
        UpgradeManager.Instance.ApplyTestUpgrades(upgradesToApply);
    }

    /// <summary>
    /// Between waves, the pause ends at once if no hostile enemy is deployed and the duration isn't
    /// forced; otherwise it counts down. When it reaches zero, the wave name is shown once and the
    /// first unit follows START_GAME_DUR seconds later. Later units follow SpawnDelay apart.
    /// </summary>
    private void UpdateEnemySpawner()
    {
        if (m_waves.Count > 0)
        {
            if (m_waveCooldown <= 0 && !m_introducedWave)
            {
                m_introducedWave = true;
                GameplayHud.Instance.ShowWaveName(m_waves[0].WaveName, m_waves[0].WaveNameColor);
                m_spawnCooldown = START_GAME_DUR;
            }
            if (m_waveCooldown > 0)
            {
                if (m_deployedEnemyIds.Count == 0 && m_forceWaveDuration == false)
                {
                    m_waveCooldown = 0;
                    m_levelSpawnOffset = 0;
                    m_spawnCooldown = SPAWN_START_DELAY;
                }
                else {
                    m_waveCooldown -= Time.deltaTime;
                }
            }
            else if (m_spawnCooldown > 0)
            {
                m_spawnCooldown -= Time.deltaTime;
                if (m_spawnCooldown <= 0)
                {
                    SpawnWaveEnemy();
                }
            }
        }
        if (m_waves.Count == 0)
        {
            GameplayHud.Instance.UpdateWaveTimeText(string.Empty);
            return;
        }

        // Shows the rounded-up seconds left in the pause and updates only when that number
        // changes; "Final Wave" appears when one wave remains.
        var sec = Mathf.CeilToInt(Mathf.Max(m_waveCooldown, 0));
        if (sec != m_lastReportedWaveTime)
        {
            m_lastReportedWaveTime = sec;
            string intro;
            if (m_waves.Count == 1) {
                intro = "Final Wave";
            }
            else
            {
                intro = "Next Wave";
            }            
            GameplayHud.Instance.UpdateWaveTimeText(string.Format("{0}: {1}", intro, StringUtil.FormatTime(Mathf.Abs(Mathf.CeilToInt(sec)), 2)));
        }
    }

    private void OnEnemyBossDeltaHp()
    {
        GameplayHud.Instance.UpdateBossHp(m_bossEnemy.hp, m_bossEnemy.maxHp);
    }

    /// <summary>
    /// Always spawns the first key of the front wave. The first spawned unit whose key equals
    /// BossKey while no boss is tracked becomes the boss, with HUD hp updates.
    /// </summary>
    private void SpawnWaveEnemy()
    {
        var enemyType = m_waves[0].UnitKeys[0];
        var enemy = MakeEnemy(enemyType);
        if (m_bossEnemy == null && string.IsNullOrEmpty(CurrentLevelInfo.BossKey) == false && enemyType == CurrentLevelInfo.BossKey)
        {
            m_bossEnemy = enemy;
            m_bossEnemy.SetIsBoss();
            m_bossEnemy.AddOnDeltaHp(OnEnemyBossDeltaHp);
            GameplayHud.Instance.UpdateBossHp(m_bossEnemy.hp, m_bossEnemy.maxHp);
        }

        m_waves[0].UnitKeys.RemoveAt(0);
        //Last unit in the wave just spawned?
        if (m_waves[0].UnitKeys.Count == 0)
        {
            m_waveCooldown = m_waves[0].Duration;
            m_forceWaveDuration = m_waves[0].ForceDuration;
            m_spawnCooldown = SPAWN_START_DELAY;
            m_waves.RemoveAt(0);
            m_lastReportedWaveTime = 0;
            m_levelSpawnOffset = 0;
            m_introducedWave = false;
        }
        else
        {
            m_spawnCooldown = m_config.SpawnDelay;
        }

        // Only hostile units are tracked for the victory check.
        if (!IsAllyTicket(enemyType) && !IsOperatedTicket(enemyType)) { //ally tickets and operated tickets are not counted as they do not damage the player directly
            m_deployedEnemyIds.Add(enemyType);
        }
    }

    /// <summary>
    /// Nothing advances until LoadTerrain has chosen a terrain. The terrain intro plays at 0, the
    /// castle after 0.5 seconds and the banner, when used, after 0.6. The background fades from
    /// black to clear between 0.5 and 1.5 seconds, when INTRO_DUR ends the intro.
    /// </summary>
    private void UpdateIntro()
    {
        if (CurrentTerrain == null)
        {
            return;
        }

        m_introTimer += Time.deltaTime;

        if (m_playedTerrainIntro == false)
        {
            m_playedTerrainIntro = true;
            var terrain = CurrentTerrain.GetComponent<BMTerrain>();
            CurrentTerrain.SetActive(true);
            terrain.PlayIntro();
            CurrentBmTerrain = terrain;
        }
        const float delayBeforeCastleAnimation = 0.5f;
        const float bannerAnimDelay = 0.1f;

        if (m_introTimer > delayBeforeCastleAnimation && m_playedCastleIntro == false)
        {
            m_playedCastleIntro = true;
            Castle.SetActive(true);
            Castle.GetComponent<Animation>().Play("CastleAnimation");
        }
        if (m_useEnemyBanner && m_introTimer > delayBeforeCastleAnimation + bannerAnimDelay && m_playedBannerIntro == false)
        {
            m_playedBannerIntro = true;
            m_enemyBannerDissolver.ResetFade();
            EnemyBanner.SetActive(true);
            EnemyBanner.GetComponent<Animation>().Play("CastleAnimation");
        }

        var FADE_TIME = 1f;
        var FADE_START = 0.5f;

        var t = Mathf.Clamp01((m_introTimer - FADE_START) / FADE_TIME);
        BackgroundFade.color = Color.Lerp(Color.black, Color.clear, t);
    }

    /// <summary>
    /// Parents the splat to the terrain mask nearest by squared distance, or to the single Mask
    /// when there is no list, so the mask clips it. Nothing spawns when neither exists. Duration
    /// varies by ±10%, and world position is kept on reparenting.
    /// </summary>
    public void PlaceSplat(Vector3 pos, float scale = 1f, float rotation = 0f, float duration = 10f, string key="VFXCracks")
    {
        if (CurrentBmTerrain.Masks.Length > 0)
        {
            SpriteMask closest = null;
            var closestDist = float.MaxValue;
            for (int i = 0; i < CurrentBmTerrain.Masks.Length; i++)
            {
                SpriteMask mask = CurrentBmTerrain.Masks[i];
                var dist = (mask.transform.position - pos).sqrMagnitude;
                if (dist < closestDist)
                {
                    closest = mask;
                    closestDist = dist;
                }
            }
            if (closest != null)
            {
                var go = VFXManager.Instance.Spawn(key, pos, Vector3.one * scale, rotation, duration * Random.Range(0.9f, 1.1f));
                go.transform.SetParent(closest.transform, true);
            }
        }
        else if (CurrentBmTerrain.Mask != null)
        {
            var go = VFXManager.Instance.Spawn(key, pos, Vector3.one * scale, rotation, duration * Random.Range(0.9f, 1.1f));
            go.transform.SetParent(CurrentBmTerrain.Mask.transform, true);
        }
    }

    public void PlaceSplatAtMask(Vector3 pos, SpriteMask mask, float scale = 1f, float rotation = 0f, float duration = 10f, string key = "VFXCracks")
    {
        var go = VFXManager.Instance.Spawn(key, pos, Vector3.one * scale, rotation, duration * Random.Range(0.9f, 1.1f));
        go.transform.SetParent(mask.transform, true);
    }

    /// <summary>
    /// The dirty flag is consumed in UpdateGameplay, so the report is printed at most once per
    /// frame.
    /// </summary>
    private void UpdateReport()
    {
        m_reportDirty = true;
    }

    public void MarkReportDirty()
    {
        UpdateReport();
    }

    /// <summary>
    /// Marks the report dirty every second for as long as the coroutine runs.
    /// </summary>
    IEnumerator OncePerSecond()
    {
        while (true)
        {
            yield return wfs;
            MarkReportDirty();
        }
    }

    private void OnEnable()
    {
        RestartOncePerSecondCor();
    }

    private void RestartOncePerSecondCor()
    {
        if (m_oncePerSecCor != null)
        {
            StopCoroutine(m_oncePerSecCor);
        }
        m_oncePerSecCor = StartCoroutine(OncePerSecond());
    }

    private void PrintReport()
    {
        WindowManager.Instance.DebugText.text = GetReport();
    }

    private string GetReport()
    {
        return string.Empty;
    }

    /// <summary>
    /// Accuracy is truncated to whole percent (0.876 gives 87) and coloured by whether the
    /// objective was met. Kills are shown against the current level's hostile total.
    /// </summary>
    private string GetFinalReport()
    {
        var objectiveMet = BMObjectiveManager.Instance.LastLevelObjectiveMet;
        var accuracy = (int)(GetAccuracy() * 100f);
        return (m_defeated == false ? "<color=yellow>Victory!</color>\n " : "<color=red>Defeat</color>\n") +
               string.Format(
                   "Time: {0}\n" +
                   "Accuracy: {1}\n" +
                   "Health: {2}\n" +
                   "{3}\n" +
                   "Kills: {4}\n",
                   FormatTime(GetPlayTime()),
                   "<color=" + (objectiveMet ? "green" : "red") + ">" + accuracy + "%</color>",
                   m_hp + "/" + m_config.StartPopulation,
                   (objectiveMet ? " <color=green>Bonus Objective Achieved</color>" : "<color=red>Bonus Objective Failed</color>"),
                   GetKillCount() + "/" + TotalEnemies);
    }

    /// <summary>
    /// 3725 seconds gives "1h 2m 5s", 65 gives "1m 5s" and 42.7 gives "42s".
    /// </summary>
    private string FormatTime(float duration)
    {
        var span = System.TimeSpan.FromSeconds(duration);
        string formattedTime;

        if (span.Hours > 0)
        {
            formattedTime = string.Format("{0}h {1}m {2}s", span.Hours, span.Minutes, span.Seconds);
        }
        else if (span.Minutes > 0)
        {
            formattedTime = string.Format("{0}m {1}s", span.Minutes, span.Seconds);
        }
        else
        {
            formattedTime = string.Format("{0}s", span.Seconds);
        }
        return formattedTime;
    }

    public bool UseEnemyBanner
    {
        get { return m_useEnemyBanner; }
    }

    /// <summary>
    /// The first enemy at or left of the banner's x fades the banner and reports once; StartLevel
    /// resets the flag.
    /// </summary>
    public void CheckEnemyBannerReached(Enemy enemy)
    {
        if (m_enemyBannerReached) 
            return;
        
        var enemyPos = enemy.gameObject.transform.position;
        if (enemyPos.x <= m_enemyBannerPos)
        {
            m_enemyBannerReached = true;
            m_enemyBannerDissolver.FadeOut(2f, 0f);
            BMObjectiveManager.Instance.ReportEnemyFlagReached();
        }
    }

    /// <summary>
    /// Reusable buffer that GetTempExcludeList clears on every call.
    /// </summary>
    private List<Enemy> m_tempExclude = new List<Enemy>();

    /// <summary>
    /// Hides all terrains, then picks this level's terrain. It is briefly active only so that
    /// PlaceCastle and PlaceGroundSlots can raycast its colliders, then hidden again for
    /// UpdateIntro to reveal. Backgrounds cycle: with 3 backgrounds, level 4 uses index 0.
    /// </summary>
    private void LoadTerrain()
    {
        foreach (var keyValue in m_terrainsById)
        {
            keyValue.Value.SetActive(false);
        }
        if (string.IsNullOrEmpty(m_currentLevelInfo.TerrainId))
        {
            Debug.LogError("TerrainId null for Level: "+Level);
        }
        var currentTerrain = this.CurrentTerrain = GetTerrainById(m_currentLevelInfo.TerrainId);
        currentTerrain.SetActive(true);

        foreach (var background in Backgrounds)
        {
            background.SetActive(false);    
        }
        Backgrounds[(Level - 1) % Backgrounds.Length].SetActive(true);

        BMObjectiveManager.Instance.ActivateLevelObjective();

        PlaceCastle();
        PlaceGroundSlots();        
        currentTerrain.SetActive(false);

        WindowManager.Instance.SetFadeColor(Color.clear);
        WindowManager.Instance.SetLevelTextColor(0);
    }

    /// <summary>
    /// Unknown ids fall back to TerrainContainer's first child.
    /// </summary>
    private GameObject GetTerrainById(string id)
    {
        GameObject result = null;
        m_terrainsById.TryGetValue(id, out result);
        if (result == null)
        {
            Debug.LogWarning("Terrain Id not found: "+ id +", Level: "+Level);
            result = TerrainContainer.transform.GetChild(0).gameObject;
        }
        return result;
    }

    public List<Enemy> GetTempExcludeList()
    {
        m_tempExclude.Clear();
        return m_tempExclude;
    }

    public List<Enemy> GetEnemies()
    {
        return m_enemies;
    }

    /// <summary>
    /// Waits one frame before placing the castle again, then shows it, since PlaceCastle hides it.
    /// </summary>
    public void CastleHeightChanged()
    {
        StartCoroutine(CastleHeightChangePendingUpgradeApply());
    }

    private IEnumerator CastleHeightChangePendingUpgradeApply()
    {
        yield return null;
        PlaceCastle();
        Castle.SetActive(true);
    }

    /// <summary>
    /// Sets the castle target to the ground below its x plus TowerHeight - 1.5, using y 0 if no
    /// ground is hit. Ground at 1 with height 3 gives 2.5. The castle stays hidden until the intro
    /// animation activates it.
    /// </summary>
    private void PlaceCastle()
    {
        var tower = Castle.transform.position;
        var hit = GroundPosAt(tower);
        if (hit.collider != null)
        {
            tower = hit.point;
        }
        else
        {
            tower.y = 0;
        }
        tower.y += UpgradeManager.Instance.TowerHeight - 1.5f;
        m_castleSpot = tower;
        Castle.SetActive(false);
    }

    private void UpdateTowerPos()
    {
        // Each frame covers 20% of the remaining distance.
        Castle.transform.position = Vector3.Lerp(Castle.transform.position, m_castleSpot, 0.2f);
    }

    public void PlaceEnemyBanner(float pos)
    {
        m_useEnemyBanner = true;
        var hit = GroundPosAt(pos);
        // RaycastHit2D converts to true only when a collider was hit.
        EnemyBanner.transform.position = hit ? hit.point : new Vector2(pos, 0);
        m_enemyBannerPos = EnemyBanner.transform.position.x;
    }

    /// <summary>
    /// Returns the highest hit across ground, rock and cave layers, or a default hit with no
    /// collider when nothing is hit.
    /// </summary>
    private RaycastHit2D RaycastGround(Vector2 pos, Vector2 dir, float len)
    {
        RaycastHit2D result = new RaycastHit2D();
        var hits = Physics2D.RaycastAll(pos, dir, len, LayerMask_Ground | LayerMask_Rock | LayerMask_Cave);
        var highest = float.MinValue;
        for (int i = 0; i < hits.Length; i++)
        {
            RaycastHit2D hit = hits[i];
            if (hit.point.y > highest)
            {
                highest = hit.point.y;
                result = hit;
            }
        }
        return result;
    }

    /// <summary>
    /// Always casts from y 7 downward over 100 units, whatever the given y.
    /// </summary>
    private RaycastHit2D GroundPosAt(Vector2 pos)
    {
        return RaycastGround(new Vector2(pos.x, 7), Vector2.down, 100f);
    }

    private RaycastHit2D GroundPosAt(float xpos)
    {
        return RaycastGround(new Vector2(xpos, 7), Vector2.down, 100f);
    }
}
