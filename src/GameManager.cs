/*
 * Acts as the scene-wide hub for a bow game. It builds the physics layer masks, loads and saves
 * player progress, and drives the player's bow, arrow supply and deck of arrow types. It also
 * fires hero and enemy volleys and spawns boulders. Each frame while a level runs, Update advances
 * one of two arrow-supply modes and fades in the next-arrow icon. Shoot spends one arrow, draws
 * the next type from the front of ProjectileDeck, fires it, shifts the on-screen queue and
 * restarts the shot cooldown. The deck always holds at least ArrowMax entries after
 * BuildProjectileDeck, so indexing it by arrow count stays in range. Pause and Unpause swap
 * Time.timeScale and raise OnPauseChange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake with no duplicate check, so other scripts can use it only after this
    /// object's Awake has run.
    /// </summary>
    public static GameManager Instance { get; private set; }
    public GameConfig Config;
    /// <summary>
    /// Besides Terrain and Cave, this mask also includes the Rock layer.
    /// </summary>
    public LayerMask LayerMask_Ground_And_Cave { get; private set; }
    public LayerMask LayerMask_Ground { get; private set; }
    public LayerMask LayerMask_Ground_And_Enemy { get; private set; }
    public LayerMask LayerMask_Enemy { get; private set; }
    public LayerMask LayerMask_Friend { get; private set; }
    public LayerMask LayerMask_Enemy_And_Boulder { get; private set; }
    public LayerMask LayerMask_Cave { get; private set; }
    public LayerMask LayerMask_Building { get; private set; }
    /// <summary>
    /// Hero shots hit enemies, boulders and friends. Enemy shots hit friends and buildings. Ally
    /// shots hit enemies and boulders. All of these are built from the single-purpose masks in
    /// Awake.
    /// </summary>
    public LayerMask LayerMask_HeroShot { get; private set; }
    public LayerMask LayerMask_EnemyShot { get; private set; }
    public LayerMask LayerMask_AllyShot { get; private set; }
    public GameObject TempContainer { get; internal set; }
    /// <summary>
    /// Layer indices, not masks. LayerMask.NameToLayer gives -1 when no layer has that name.
    /// </summary>
    public int LAYER_ANTI_BUILDING_BOULDER { get; internal set; }
    public int LAYER_BOULDER_TRIGGER { get; internal set; }

    public GameObject Bow;
    public GameObject BowGroup;
    public Animation BowAnimation;
    public GameObject BowArrowAngleTop;
    public SpriteRenderer BowArrowShaftTop;
    public SpriteRenderer BowArrowTipTop;
    public GameObject BowArrowAngleBot;
    public SpriteRenderer BowArrowShaftBot;
    public SpriteRenderer BowArrowTipBot;
    public GameObject ReloadingIndicator;

    public GameObject BowHistory;
    public GameObject BowHistoryGroup;
    public Animation BowAnimationHistory;
    public SpriteRenderer NextArrowSprite;
    public SpriteRenderer NextArrowIcon;
    public VFXFireAnimator FireAnimator;
    public GameObject VFXShock;
    public GameObject VFXPoisonBall;

    public GameObject LaunchPoint;
    public GameObject[] ShotReadyIndicators;

    public AnimationCurve ImpactForceDropoffCurve;

    [Range(0f, 1f)]
    public float BowPower;
    /// <summary>
    /// Animation states whose speed Start sets to zero, so the bow pose is set by writing their
    /// time rather than by playback.
    /// </summary>
    AnimationState m_bowAnim;
    AnimationState m_bowHistoryAnim;
    /// <summary>
    /// Last value passed to SetShotReady; IsShotReady also requires the level to be running and the
    /// bow to be visible.
    /// </summary>
    bool m_shotReady;

    public float LaunchPower = 1f;
    /// <summary>
    /// Counts down to zero; m_shotCooldownDur keeps the full length so GetShotReadyPercent can
    /// express progress.
    /// </summary>
    float m_shotCooldown;
    public Color DeathColor;

    WaitForSeconds m_burstWait;
    PlayerData m_playerData;

    /// <summary>
    /// Seconds since the last shot; Update fades the next-arrow icon in over the first 0.2 seconds.
    /// </summary>
    float m_nextArrowColorTimer = 0f;
    bool m_reloading;
    /// <summary>
    /// Delay left before a full-quiver reload starts adding arrows back.
    /// </summary>
    float m_reloadingCooldown;
    const float RELOAD_DUR = 2f;

    /// <summary>
    /// Upcoming arrow types, with index 0 fired next. The first m_arrowCount entries are the loaded
    /// arrows shown as queue cards.
    /// </summary>
    public List<Projectile.ArrowType> ProjectileDeck = new List<Projectile.ArrowType>();
    /// <summary>
    /// Scratch list for one shuffled batch before it is appended to ProjectileDeck.
    /// </summary>
    public List<Projectile.ArrowType> TempDeck = new List<Projectile.ArrowType>();
    int m_arrowCount;
    /// <summary>
    /// Seconds until the next arrow is added; it can go slightly negative between frames.
    /// </summary>
    float m_arrowRegen;
    float m_shotCooldownDur = 0f;

    bool m_bowVisible = true;
    void Awake()
    {
        LAYER_ANTI_BUILDING_BOULDER = LayerMask.NameToLayer("AntiBuildingBoulder");
        LAYER_BOULDER_TRIGGER = LayerMask.NameToLayer("BoulderTrigger");
        Application.targetFrameRate = 60; //Needed for mobile
        Instance = this;
        LayerMask_Ground = LayerMask.GetMask("Terrain");
        LayerMask_Ground_And_Enemy = LayerMask.GetMask("Terrain", "Enemy");
        LayerMask_Ground_And_Cave = LayerMask.GetMask("Terrain", "Cave", "Rock");
        LayerMask_Enemy = LayerMask.GetMask("Enemy");
        LayerMask_Friend = LayerMask.GetMask("Friend");
        LayerMask_Enemy_And_Boulder = LayerMask.GetMask("Enemy", "Boulder", "AntiBuildingBoulder");
        LayerMask_Cave = LayerMask.GetMask("Cave");
        LayerMask_Building = LayerMask.GetMask("Building");
        LayerMask_HeroShot = LayerMask_Enemy_And_Boulder | LayerMask_Friend;
        LayerMask_EnemyShot = LayerMask_Friend | LayerMask_Building;
        LayerMask_AllyShot = LayerMask_Enemy_And_Boulder;
        // One cached wait, reused between every burst arrow.
        m_burstWait = new WaitForSeconds(.15f);
        TempContainer = new GameObject();
        TempContainer.name = "TempContainer";
        // Runs last in Awake so PlayerData is non-null before any Start reads it.
        LoadPlayerData();
    }

    private void LoadPlayerData()
    {
        m_playerData = SaveSystem.LoadPlayer();
        // No save yields a fresh PlayerData; a loaded save without an upgrades list gets an empty
        // one so later Clear and Add calls work.
        if (m_playerData != null)
        {
            if (m_playerData.upgrades == null)
            {
                m_playerData.upgrades = new List<UpgradeSaveData>();
            }
        }
        else
        {
            m_playerData = new PlayerData();
        }
    }

    public void LoadUpToCampaignStartLevel(bool showMainMenu = true)
    {
        // Forces progress to the configured start level. It marks the level before it as the last
        // one with a chosen upgrade, refills hp to StartPopulation and saves.
        m_playerData.levelReached = Config.CampaignStartLevel;
        LevelManager.Instance.LoadUpToStartCampainLevel(Config.CampaignStartLevel, Config.CampaignSuccessRate);
        m_playerData.upgradeChosenForLevel = Config.CampaignStartLevel - 1;
        m_playerData.hp = Config.StartPopulation;
        SavePlayer();
        if (showMainMenu)
        {
            WindowManager.Instance.ShowMainMenu();
        }
    }

    void Start()
    {
        m_bowAnim = BowAnimation[BowAnimation.clip.name];     //Get the animation 
        m_bowAnim.speed = 0f;              //pause it
        m_bowHistoryAnim = BowAnimationHistory[BowAnimationHistory.clip.name];
        m_bowHistoryAnim.speed = 0f;

        SetShotReady(true);
        WindowManager.Instance.SetFadeColorInstant(Color.black);
        HideBow();
        WindowManager.Instance.SetFadeColor(Color.clear);
        WindowManager.Instance.ShowMainMenu();
        // The third argument is a mute flag, so it is the inverse of SoundOn.
        AudioManager.Instance.InitFromSettings(PlayerData.MusicVolume, PlayerData.SfxVolume, !PlayerData.SoundOn);
        AudioManager.PlayBattleMusic();
        if (!PlayerData.SoundOn)
        {
            AudioManager.Instance.MuteAll();
        }

        Debug.Log("<color=cyan>m_playerData.levelReached: " + m_playerData.levelReached + "</color>");
        // Only jumps ahead when a start level above 1 is configured and the save is behind it,
        // e.g. start 5 with levelReached 2.
        if (Config.CampaignStartLevel > 1 && m_playerData.levelReached < Config.CampaignStartLevel)
        {
            StartCoroutine(LoadUpToCampaignStartLevelCor());
        }
    }

    IEnumerator LoadUpToCampaignStartLevelCor()
    {
        // Defers the jump by one frame, so it runs after the Start calls of this frame.
        yield return null;
        LoadUpToCampaignStartLevel();
    }

    public void StartFromBeginning()
    {
        ResetSavedProgress();
        LevelManager.Instance.StartFromStartLevel();
    }

    /// <summary>
    /// Wipes campaign progress and stats back to level 1 and full population, then saves at once;
    /// sound settings are left alone.
    /// </summary>
    public void ResetSavedProgress()
    {
        PlayerData.upgrades.Clear();
        PlayerData.levelReached = 1;
        PlayerData.upgradeChosenForLevel = 0;
        PlayerData.stat_accuracy = 0f;
        PlayerData.stat_shots = 0;
        PlayerData.stat_hits = 0;
        PlayerData.stat_kills = 0;
        PlayerData.stat_playTime = 0f;
        PlayerData.hp = Config.StartPopulation;
        SavePlayer();
    }

    public void ResumeFromSave()
    {
        LevelManager.Instance.ResumeFromSave();
    }


    void Update()
    {
        // The arrow supply only advances while a level is running.
        if (LevelManager.Instance.LevelStarted())
        {
            // The debug flag swaps per-arrow regeneration for emptying and reloading the whole
            // quiver.
            if (Config.Debug_QuiverReloadTest)
            {
                StepArrowQueueEntireQuiver();
            } else
            {
                StepArrowQueueNormal();
            }
            m_nextArrowColorTimer += Time.deltaTime;
            // Fade progress is the timer over 0.2 s, clamped to 0–1. At 0.1 s alpha is 0.5 and the
            // icon sits 0.05 below rest, rising from -0.1 to 0.
            float colorLerp = Mathf.Clamp01(m_nextArrowColorTimer / .2f);
            Color newColor = Color.white;
            newColor.a = colorLerp;
            float yOffset = (1f - colorLerp) * -.1f;
            NextArrowSprite.gameObject.SetActive(m_shotReady);
            NextArrowIcon.gameObject.SetActive(m_shotReady && m_playerData.ShowNextArrowOnTower);
            NextArrowIcon.color = newColor;
            NextArrowIcon.transform.localPosition = new Vector3(0, yOffset, 0f);
        }
    }

    void StepArrowQueueEntireQuiver()
    {
        // The cooldown ticks only while ready and aiming; otherwise it is reset to full every
        // frame, so aim must be held through it. Readiness in this mode comes only from the arrow
        // count set below, so the cooldown only changes the arrow tint.
        if (IsShotReady() && DragInput.Instance.IsAiming())
        {
            m_shotCooldown -= Time.deltaTime;
            if (m_shotCooldown < 0f)
            {
                m_shotCooldown = 0f;
            }
        }
        else
        {
            SetShotCooldown(UpgradeManager.Instance.BowShotCooldown);
        }

        // An empty quiver starts one reload: wait ReloadDelay, then add one arrow every 0.1 s
        // until ArrowMax. With ArrowMax 5, refilling takes about 0.5 s after the delay.
        if (m_arrowCount <= 0)
        {
            if (!m_reloading)
            {
                m_reloading = true;
                m_reloadingCooldown = UpgradeManager.Instance.ReloadDelay;
                m_arrowRegen = 0f;
            }
        }

        if (m_reloading)
        {
            if (m_reloadingCooldown > 0f)
            {
                m_reloadingCooldown -= Time.deltaTime;
            }
            else
            {
                if (m_arrowCount < UpgradeManager.Instance.ArrowMax)
                {
                    m_arrowRegen -= Time.deltaTime;
                    if (m_arrowRegen <= 0f)
                    {
                        m_arrowRegen += .1f; //Slowly load arrow back in
                        m_arrowCount++;
                        // The new arrow fills the last loaded slot, and its card shows the deck
                        // entry at that same index.
                        int queueIndex = m_arrowCount - 1;
                        WindowManager.Instance.arrowQueue.AddNewCard(ProjectileDeck[queueIndex], queueIndex);
                        LevelManager.Instance.MarkReportDirty();
                    }

                }
                else
                {
                    m_reloading = false;
                }
            }
        } 
        else
        {
            // Outside a reload the delay is zeroed, so GetReloadPercent reports 1 and the tint
            // leaves the red–yellow range.
            m_reloadingCooldown = 0f;
        }

        SetShotReady(m_arrowCount > 0);
        float reloadPer = GetReloadPercent();
        // During a reload the tint goes from red to yellow with progress. Afterwards it is
        // translucent white while the cooldown runs, then plain white.
        Color col = (reloadPer < 1f) ? Color.Lerp(Color.red, Color.yellow, reloadPer) : m_shotCooldown > 0f ? new Color(1f, 1f, 1f, .65f) : Color.white;
        BowArrowShaftTop.color = BowArrowShaftBot.color = BowArrowTipBot.color = BowArrowTipTop.color = col;
        ReloadingIndicator.SetActive(!LevelManager.Instance.IsLevelOver() && !IsShotReady());
        bool showAngle = !IsReloading() && DragInput.Instance.IsAiming();
        BowArrowAngleTop.gameObject.SetActive(showAngle);
        BowArrowAngleBot.gameObject.SetActive(showAngle);
    }


    public bool IsReloading()
    {
        return m_reloading;
    }

    public float GetReloadPercent()
    {
        // Fraction of ReloadDelay already elapsed, e.g. delay 2 with 0.5 left gives 0.75.
        return 1f - Mathf.Clamp01(m_reloadingCooldown / UpgradeManager.Instance.ReloadDelay);

    }


    /// <summary>
    /// Adds one arrow per ArrowRegen seconds up to ArrowMax. Readiness needs a loaded arrow and an
    /// expired cooldown. SetShotReady is called only when readiness changes, so the indicators are
    /// not toggled every frame.
    /// </summary>
    void StepArrowQueueNormal()
    {
        if (m_arrowCount < UpgradeManager.Instance.ArrowMax)
        {
            m_arrowRegen -= Time.deltaTime;
            if (m_arrowRegen <= 0f)
            {
                // Adding the interval instead of assigning it keeps the overshoot, e.g. interval
                // 1.0 with the timer at -0.02 gives 0.98.
                m_arrowRegen += UpgradeManager.Instance.ArrowRegen;
                m_arrowCount++;
                int queueIndex = m_arrowCount - 1;
                WindowManager.Instance.arrowQueue.AddNewCard(ProjectileDeck[queueIndex], queueIndex);
                LevelManager.Instance.MarkReportDirty();
            }
        }

        // The cooldown is frozen while no arrow is loaded.
        if (m_shotCooldown > 0f && m_arrowCount > 0)
        {
            m_shotCooldown -= Time.deltaTime;
        }
        bool shotReady = m_shotCooldown <= 0f && m_arrowCount > 0;
        if (shotReady != m_shotReady)
        {
            SetShotReady(shotReady);
        }
    }

    /// <summary>
    /// Starts a level with a full quiver, a full regen interval, no cooldown and no reload, using
    /// the UpgradeManager values current at the call.
    /// </summary>
    public void InitGameProps()
    {
        m_shotCooldown = 0f;

        m_reloading = false;
        m_reloadingCooldown = 0f;

        m_shotCooldownDur = UpgradeManager.Instance.BowShotCooldown;
        m_arrowCount = UpgradeManager.Instance.ArrowMax;
        m_arrowRegen = UpgradeManager.Instance.ArrowRegen;
    }

    public bool IsBowVisible()
    {
        return m_bowVisible;
    }

    public void HideBow()
    {
        m_bowVisible = false;
        Bow.SetActive(false);
        BowHistory.SetActive(false);
    }

    /// <summary>
    /// Showing the live bow keeps the history bow hidden as well.
    /// </summary>
    public void ShowBow()
    {
        m_bowVisible = true;
        Bow.SetActive(true);
        BowHistory.SetActive(false);
    }

    /// <summary>
    /// Power 0–1 slides the arrow sprite from x 0.21 to -0.272 and scrubs the paused draw
    /// animation; angle rotates the bow in degrees. Each guide line opens by half of BowVariance
    /// plus up to half of BowShotVarianceMax, scaled by the curve at cooldown progress. For
    /// example, variance 4, max 10 and a curve value of 0.5 give 2 + 2.5 = 4.5 degrees each side.
    /// </summary>
    public void SetBow(float power, float angle)
    {
        NextArrowSprite.transform.localPosition = new Vector3(Mathf.Lerp(.21f, -.272f, power), 0f, 0f);
        m_bowAnim.time = power;
        BowAnimation.Play();
        BowGroup.transform.rotation = Quaternion.Euler(0, 0, angle);

        float p = GetShotReadyPercent();
        float varMax = Config.BowShotVarianceMax / 2f;
        float readyPer = Config.BowShotAngleVarianceCurve.Evaluate(p);
        float varAngle = UpgradeManager.Instance.BowVariance / 2f + Mathf.Lerp(0, varMax, readyPer);
        BowArrowAngleTop.transform.localRotation = Quaternion.Euler(0, 0, varAngle);
        BowArrowAngleBot.transform.localRotation = Quaternion.Euler(0, 0, -varAngle);

    }

    public void SetBowHistory(float power, float angle)
    {
        m_bowHistoryAnim.time = power;
        BowAnimationHistory.Play();
        BowHistoryGroup.transform.rotation = Quaternion.Euler(0, 0, angle);
    }

    public void Shoot(float power, float angle)
    {
        m_nextArrowColorTimer = 0f;
        m_arrowCount--;
        // Drawing the type also refills the deck when needed, so UpdateNextArrow below sees the
        // new front entry.
        Projectile.ArrowType type = GetNextProj();
        // Launch speed is the upgraded bow power times the drag power.
        float projSpeed = UpgradeManager.Instance.BowPower * power;
        if (type == Projectile.ArrowType.Multi)
        {
            int count = UpgradeManager.Instance.MultiArrowCount;
            float spread = UpgradeManager.Instance.MultiArrowSpread;
            // Hero multi shots pass zero random variance, so the fan is exact.
            MultiShot(LaunchPoint.transform.position, projSpeed, angle, type, count, spread, LayerMask_HeroShot, ShootSound.Bow, 0f, 0f, true);
        } else if (type == Projectile.ArrowType.Burst)
        {
            // The first burst arrow flies straight at the aim angle, and later ones scatter wider.
            BurstShot(LaunchPoint.transform.position, projSpeed, angle, type, UpgradeManager.Instance.BurstArrowCount, UpgradeManager.Instance.BurstArrowSpread, LayerMask_HeroShot, ShootSound.Bow, false, true);
        } else
        {
            PrefabManager.Instance.GetArrowInstance().GetComponent<Projectile>().Shoot(LayerMask_HeroShot, LaunchPoint.transform.position, projSpeed, angle, type, true, false, true);
            AudioManager.PlayShoot();
        }
        WindowManager.Instance.arrowQueue.ShiftCards();
        LevelManager.Instance.MarkReportDirty();
        UpdateNextArrow();
        // Restarting the cooldown also clears readiness until it expires in normal mode.
        SetShotCooldown(UpgradeManager.Instance.BowShotCooldown);

        BMObjectiveManager.Instance.ReportShotFired();
    }


    public void SavePlayer()
    {
        SaveSystem.SavePlayer(m_playerData);
    }

    public PlayerData PlayerData
    {
        get { return m_playerData; }
    }

    /// <summary>
    /// Fans count arrows evenly around angle, spread degrees apart, e.g. 3 arrows, spread 10, angle
    /// 45 give 35, 45 and 55. Angle variance moves each arrow by up to variance times spread from
    /// its lane, and speed variance scales speed by up to that fraction. One sound plays for the
    /// whole volley.
    /// </summary>
    public void MultiShot(Vector3 pos, float speed, float angle, Projectile.ArrowType type, int count, float spread, LayerMask mask, ShootSound shootSound, float randomAngleVariance = 0f, float randomSpeedVariance = 0f, bool shotByHero = false)
    {
        float angleRange = (count - 1) * spread;
        float angleStart = angle - angleRange / 2f;
        for (int i = 0; i < count; i++)
        {
            Projectile proj = PrefabManager.Instance.GetArrowInstance().GetComponent<Projectile>();

            float finalSpeed = randomSpeedVariance > 0 ? Random.Range(-randomSpeedVariance, randomSpeedVariance) * speed + speed : speed;
            float finalAngle = randomAngleVariance > 0 ? Random.Range(-randomAngleVariance, randomAngleVariance) * spread + angleStart : angleStart;
            proj.Shoot(mask, pos, finalSpeed, finalAngle, type, true, false, shotByHero);
            angleStart += spread;
        }
        PlayShootSound(shootSound);
    }

    public void BurstShot(Vector3 pos, float speed, float angle, Projectile.ArrowType arrowType, int count, float spread, LayerMask mask, ShootSound shootSound, bool randomizeFirstShot = false, bool shotByHero = false)
    {
        StartCoroutine(BurstShotCor(pos, speed, angle, arrowType, count, spread, mask, shootSound, randomizeFirstShot, shotByHero));
    }

    /// <summary>
    /// Fires count arrows 0.15 s apart. Each arrow gets a random offset within a cone that starts
    /// at 0 (or spread when randomizeFirstShot) and widens by spread after each arrow, e.g. spread
    /// 2 gives ±0, ±2, ±4. A sound plays for every arrow.
    /// </summary>
    IEnumerator BurstShotCor(Vector3 pos, float speed, float angle, Projectile.ArrowType arrowType, int count, float spread, LayerMask mask, ShootSound shootSound, bool randomizeFirstShot = false, bool shotByHero = false)
    {
        float angleRange = 0f;
        float randomAngle = 0f;
        if (randomizeFirstShot)
        {
            angleRange += spread;
        }

        while (count > 0)
        {
            Projectile p1 = PrefabManager.Instance.GetArrowInstance().GetComponent<Projectile>();
            randomAngle = (Random.Range(-angleRange, angleRange));
            p1.Shoot(mask, pos, speed, angle + randomAngle, arrowType, true, false, shotByHero);
            PlayShootSound(shootSound);
            count--;
            angleRange += spread;
            yield return m_burstWait;
        }

    }

    void PlayShootSound(ShootSound shootSound)
    {
        // ShootSound.None falls through both branches and plays nothing.
        if (shootSound == ShootSound.Bow)
        {
            AudioManager.PlayShoot();
        } else if (shootSound == ShootSound.Splat)
        {
            AudioManager.PlaySplat();
        }
    }

    public enum ShootSound
    {
        None,
        Bow,
        Splat
    }

    public void SetShotReady(bool ready)
    {
        foreach (var shotReadyInd in ShotReadyIndicators)
        {
            shotReadyInd.SetActive(ready);
        }
        m_shotReady = ready;
    }

    public bool IsShotReady()
    {
        return !LevelManager.Instance.IsLevelOver() && m_shotReady && m_bowVisible;
    }

    public void SetShotCooldown(float cooldown)
    {
        // Stores both the remaining and the full duration; a cooldown of zero or less makes the
        // shot ready at once.
        m_shotCooldown = m_shotCooldownDur = cooldown;
        SetShotReady(cooldown <= 0f);
    }

    public float GetShotReadyPercent()
    {
        // With no recorded duration it returns 0 rather than dividing by zero; duration 0.5 with
        // 0.125 left gives 0.75.
        if (m_shotCooldownDur == 0f)
        {
            return 0f;
        }
        return 1f - Mathf.Clamp01(m_shotCooldown / m_shotCooldownDur);
    }

    /// <summary>
    /// Replaces the deck with one fresh batch, which holds at least ArrowMax entries.
    /// </summary>
    public void BuildProjectileDeck()
    {
        ProjectileDeck.Clear();
        AddToProjectileDeck();
    }

    /// <summary>
    /// A batch holds 5 Basic, plus each unlocked type's card count with one extra Basic per type,
    /// padded with Basic up to ArrowMax. It is then shuffled and appended after the existing
    /// entries. With ArrowMax 10 and only Bomb unlocked at 2 cards, it holds 8 Basic and 2 Bomb.
    /// </summary>
    void AddToProjectileDeck()
    {
        TempDeck.Clear();
        AddType(Projectile.ArrowType.Basic, 5);
        UpgradeManager um = UpgradeManager.Instance;
        if (UpgradeManager.Instance.BombArrowUnlocked)
        {
            AddType(Projectile.ArrowType.Bomb, um.BombArrowCardCount);
            AddType(Projectile.ArrowType.Basic, 1);
        }

        if (UpgradeManager.Instance.MultiArrowUnlocked)
        {
            AddType(Projectile.ArrowType.Multi, um.MultiArrowCardCount);
            AddType(Projectile.ArrowType.Basic, 1);
        }

        if (UpgradeManager.Instance.BurstArrowUnlocked)
        {
            AddType(Projectile.ArrowType.Burst, um.BurstArrowCardCount);
            AddType(Projectile.ArrowType.Basic, 1);
        }

        if (UpgradeManager.Instance.PierceArrowUnlocked)
        {
            AddType(Projectile.ArrowType.Pierce, um.PierceArrowCardCount);
            AddType(Projectile.ArrowType.Basic, 1);
        }

        if (UpgradeManager.Instance.IceArrowUnlocked)
        {
            AddType(Projectile.ArrowType.Ice, um.IceArrowCardCount);
            AddType(Projectile.ArrowType.Basic, 1);
        }

        if (UpgradeManager.Instance.FireArrowUnlocked)
        {
            AddType(Projectile.ArrowType.Fire, um.FireArrowCardCount);
            AddType(Projectile.ArrowType.Basic, 1);
        }

        if (UpgradeManager.Instance.ShockArrowUnlocked)
        {
            AddType(Projectile.ArrowType.Shock, um.ShockArrowCardCount);
            AddType(Projectile.ArrowType.Basic, 1);
        }

        if (UpgradeManager.Instance.PoisonArrowUnlocked)
        {
            AddType(Projectile.ArrowType.Poison, um.PoisonArrowCardCount);
            AddType(Projectile.ArrowType.Basic, 1);
        }

        // A batch larger than ArrowMax is kept whole; padding only fills a shortfall.
        int basicRest = UpgradeManager.Instance.ArrowMax - TempDeck.Count;
        if (basicRest > 0)
        {
            for (int i = 0; i < basicRest; i++)
            {
                TempDeck.Add(Projectile.ArrowType.Basic);
            }
        }

        TempDeck.Shuffle();
        foreach(var i in TempDeck)
        {
            ProjectileDeck.Add(i);
        }

        UpdateNextArrow();
    }

    void AddType(Projectile.ArrowType type, int count)
    {
        for (int i = 0; i < count; i++)
        {
            TempDeck.Add(type);
        }

    }

    /// <summary>
    /// Pops the front type and appends a full batch once fewer than ArrowMax remain, keeping queue
    /// indexes up to ArrowMax-1 valid. On an empty deck RemoveAt throws, so BuildProjectileDeck
    /// must run first.
    /// </summary>
    public Projectile.ArrowType GetNextProj()
    {
        var nextType = ProjectileDeck[0];
        ProjectileDeck.RemoveAt(0);

        if (ProjectileDeck.Count < UpgradeManager.Instance.ArrowMax)
        {
            AddToProjectileDeck();
        }
        return nextType;
    }

    /// <summary>
    /// Debug text of the loaded arrows in firing order; it is empty when no level is running.
    /// </summary>
    public string PrintArrowQueue()
    {
        if (!LevelManager.Instance.LevelStarted())
        {
            return string.Empty;
        }

        string retval = "\nArrows (" + m_arrowCount + "/" + UpgradeManager.Instance.ArrowMax + ")\n";
        for(int i = 0; i < m_arrowCount; i++)
        {
            var type = ProjectileDeck[i];
            retval += type.ToString() + "\n";
        }

        return retval;
    }

    /// <summary>
    /// Matches the fire, shock and poison effects and both next-arrow sprites to the type at the
    /// front of the deck.
    /// </summary>
    void UpdateNextArrow()
    {
        Projectile.ArrowType type = ProjectileDeck[0];
        FireAnimator.gameObject.SetActive(Projectile.IsFire(type));
        VFXShock.SetActive(Projectile.IsShock(type));
        VFXPoisonBall.SetActive(Projectile.IsPoison(type));
        string spriteName = Projectile.GetSpriteName(type, true);
        var sprite = SpriteManager.Instance.GetSprite(spriteName);
        NextArrowSprite.sprite = sprite;
        NextArrowIcon.sprite = SpriteManager.Instance.GetSprite(Projectile.GetSpriteIconName(type));
    }

    public int GetArrowCount()
    {
        return m_arrowCount;
    }

    public Boulder SpawnBoulder(int layer, Vector3 pos, float radius, Vector3 velocity, float angularVelocity, float freezeDuration = 0f, string prefabKey = "Boulder", bool carried = false, float trailLifetimeScale = 1f)
    {
        Boulder boulder = PrefabManager.Instance.GetInstance(prefabKey).GetComponent<Boulder>();
        boulder.gameObject.SetActive(true);
        // The fixed 1f fills the parameter between carried and trail lifetime scale.
        boulder.Initialize(layer, pos, radius, velocity, angularVelocity, freezeDuration, carried, 1f, trailLifetimeScale);
        return boulder;
    }

    public FuseBomb SpawnFuseBomb(int layer, Vector3 pos, float radius, Vector3 velocity, float angularVelocity, Color color, float fuseDuration = 1f, bool fuseOn = true, float freezeDuration = 0f, string prefabKey = "FuseBomb", bool carried = false)
    {
        // The prefab under prefabKey must carry a FuseBomb component, since the result of
        // GetComponent is used without a check.
        Boulder b = SpawnBoulder(layer, pos, radius, velocity, angularVelocity, freezeDuration, prefabKey, carried);
        b.SetSkinColor(color);
        FuseBomb fuseBomb = b.GetComponent<FuseBomb>();
        fuseBomb.Initialize(fuseDuration, fuseOn);
        return fuseBomb;
    }

    public event Action OnPauseChange;
    float m_timeScaleBeforePause = 1f;
    public void Pause()
    {
        if (m_paused)
        {
            return;
        }
        // Repeated calls return early, so the saved scale is never overwritten with 0, and a
        // slowed scale is restored on unpause.
        m_timeScaleBeforePause = Time.timeScale;
        m_paused = true;
        Time.timeScale = 0f;
        OnPauseChange?.Invoke();
    }
    public void Unpause()
    {
        if (!m_paused)
        {
            return;
        }
        m_paused = false;
        Time.timeScale = m_timeScaleBeforePause;
        OnPauseChange?.Invoke();
    }

    bool m_paused;
    public bool IsPaused()
    {
        return m_paused;
    }
}
