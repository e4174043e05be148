/*
 * Holds the game's tunable values as serialized fields on one editor-created asset; once the asset
 * is saved, Unity loads the stored values in place of the field initializers. Beyond plain data,
 * it chooses the active LevelEnemyInfo array from the current levelMode. It also maps a 0..1
 * fraction onto an entry of RarityColors by truncating a scaled index. EnemyWave is a runtime wave
 * built from an EnemyWaveInfo, copying its timing, name and unit keys into a list of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Adds a Create menu entry under ScriptableObjects so the asset can be made in the editor; order
/// sets its position in that menu.
/// </summary>
[CreateAssetMenu(fileName = "GameConfig", menuName = "ScriptableObjects/GameConfig", order = 1)]
public class GameConfig : ScriptableObject
{
    /// <summary>
    /// Campaign, Challenge and Zoo each have their own level array in GetLevelInfos, while Test,
    /// like any value not matched there, falls back to the general LevelInfos array.
    /// </summary>
    public enum LevelMode
    {
        Campaign,
        Challenge,
        Zoo,
        Test
    }
    public int CampaignStartLevel = 1;
    /// <summary>
    /// Range only limits the inspector slider to 0..1; code can still assign values outside it.
    /// </summary>
    [Range(0,1)]public float CampaignSuccessRate = 1;
    public bool Debug_QuiverReloadTest = false;
    /// <summary>
    /// HDR color with alpha in the picker, so its channel values may exceed 1.
    /// </summary>
    [ColorUsage(true, true)] public Color BlinkColor = Color.white;
    public float BlinkDur = 0.25f;
    public float BlinkIntensity = 1;
    public AnimationCurve BlinkCurve = AnimationCurve.Linear(0, 0, 1, 1);

    public float FireHeatMult = 3;
    public bool ShowGroundSlots = false; //this is debug
    public bool Experiment_ShootAnytime = true;
    public int NumGroundSlots = 20;

    public float CatapultAmmoGravityScale = 1;
    public float CatapultVelocityScale = 1;

    public float BowDrawLineFactor = 1;

    public int AdMinLevel = 2;
    public int AdLevelFrequency = 2;

    public List<string> AllyTickets;
    public List<string> OperatedTickets;
    public List<string> ValidObjectiveIds;

    public float BowShotVarianceMax = 10;
    /// <summary>
    /// The default curves are flat across the 0..1 domain: 0 angle variance and a constant power of
    /// 1.
    /// </summary>
    public AnimationCurve BowShotAngleVarianceCurve = AnimationCurve.Constant(0, 1, 0);
    public AnimationCurve BowShotPowerCurve = AnimationCurve.Constant(0, 1, 1);

    /// <summary>
    /// Read through GetRarityIndexByPercent, where a fraction of 0 lands on the first entry and 1
    /// on the last, so entries run in that order.
    /// </summary>
    [ColorUsage(true, true)] public Color[] RarityColors;
    [GradientUsage(true)] public Gradient BowShotPowerGradient;

    public float KnockbackForce = 0.1f;
    public float KnockbackDur = 0.5f;
    public float KnockbackForceFlying = 0.1f;
    public float KnockbackDurFlying = 0.5f;

    public Vector2 EnemySpeedVariance = Vector2.one;
    public float EnemySpeedMult = 1;
    public float EnemyHpMult = 1;

    public int LastLevel = 1;

    public Color DamageColor = Color.red;

    [Range(0, 2)] public float BasicArrowGlowIntensity;
    [Range(0, 2)] public float FireArrowGlowIntensity = 1;
    [Range(0, 2)] public float IceArrowGlowIntensity = 1;
    [Range(0, 2)] public float PierceArrowGlowIntensity = 1;
    public Color BasicArrowGlowColor = Color.white;
    public Color FireArrowGlowColor = Color.red;
    public Color IceArrowGlowColor = Color.cyan;
    public Color PierceArrowGlowColor = Color.red;

    public LevelEnemyInfo[] CampaignLevelInfos;
    public LevelEnemyInfo[] ChallengeLevelInfos;
    public LevelEnemyInfo[] ZooLevelInfos;
    public LevelEnemyInfo[] LevelInfos;
    /// <summary>
    /// GetRarityIndexByPercent is not involved here; GetLevelInfos reads this field on each call,
    /// so changing it at runtime switches which array the next call returns.
    /// </summary>
    public LevelMode levelMode;

    public float SpawnDelay = 1;
    public float WaveCooldown = 30;
    public int StartPopulation = 20;
    public int StartMaxEnemiesOnScreen = 20;
    public int StartEnemyWaveSize = 5;
    public int MaxRandomEnemyPerLevel = 10;
    public int CrazyHighEnemyCount;
    /// <summary>
    /// Range-limited to 0..1 in the inspector.
    /// </summary>
    [Range(0, 1)] public float BossPosition = 1;

    public int NumPerSpawn = 1;


    public float BlastDelay = 0.15f;
    public float BombBlastDuration = 0.5f;
    public AnimationCurve BlastScaleCurve;
    public AnimationCurve BlastAlphaCurve;
    public AnimationCurve BombForceDropoff;
    public AnimationCurve BombAlphaDropOff;
    public Color BlastColorShock;
    public Color BlastColorFire;
    public Color BlastColorIce;
    public float DeflectionFactor = 0.5f;
    public float DeflectionCooldown = 0.15f;


    public float HitGroundVfxScale = 0.2f;
    public float HitGroundVfxDuration = 0.5f;
    public float HitImpactScale = 1;
    public float HitImpactDuration = 0.36f;
    public float CritImpactDuration = 0.5f;
    public float DeflectImpactScale = 1;
    public float BlastImpactDuration = 0.5f;
    public float BlastImpactScale = 0.5f;
    public float FlyingEnemyElevationRecovery = 0.5f;
    public float FlyingEnemyFreeFall = -9.8f;
    public float FrozenKnockbackOverride = 0.1f;
    public float FrozenFallDamageMult = 2f;
    public float FallDamageLethalSpeed = 1;
    public float FallDamageExplosionSpeedThreshold = 1;
    public float FallDamagePerSpeed = 4;
    public float StartSpawn = 10;
    public float ReactiveDetonationBlastRadiusBoost = 1.5f;
    public float ReactiveDetonationBlastForceBoost = 1.5f;
    public float BoulderLethalSpeed = 1;
    public float BoulderTorque = 0.001f;
    public float ProjectileToBoulderImpactForceMult = 1;
    public float BoulderMinRadius = 0.2f;
    public float BoulderReduction = 0.75f;
    public Vector2 BoulderReductionVariance = new Vector2(0.75f, 1);
    public Vector2 BabyBoulderScaleVariance = new Vector2(0.3f, 1f);
    public float BoulderBurstAngle = 45;
    public float BoulderBurstAngleOffset = 90;
    /// <summary>
    /// A Vector3 is assigned here; the implicit conversion to Vector2 keeps x=3 and y=5 and drops
    /// z.
    /// </summary>
    public Vector2 BoulderBurstSpeed = new Vector3(3, 5); 
    public float BoulderBurstSpeedMult = 10;
    public float BoulderBurstUpSpeedMult = 20;
    public float BoulderBurstMaxSpeed = 500;
    public float BabyBoulderRadReductionFactor = 0.1f;
    public float AngularSpeedLimit = 500;
    public float SpeedLimit = 5;
    public int BabyBoulderCount = 4;
   
    public float DebrisAngleRange = 20f;
    public float DebrisAngleVel = 20f;
    public float DebrisAngleOffset = 90;
    public Vector2 DebrisSpeedRange = new Vector2(3, 5);
    public Vector2 DebrisScaleRange = new Vector2(0.5f, 1.5f);
    public Vector2 DebrisLifespan = new Vector2(0.5f, 1.5f);
    public Vector2 DebrisSpawnRadius = new Vector2(0.1f, 1f);
    public Vector2 DebrisStartAngle = new Vector2(-10, 10);
    public float DebrisGroundImpactScale = 0.5f;
    public int DebrisGroundImpactCount = 3;
    public float DebrisDirectImpactScale = 0.75f;
    public int DebrisDirectImpactCount = 5;
    public float DebrisKillImpactScale = 1f;
    public int DebrisKillImpactCount = 20;
    public int DebrisCount = 5;

    public float AlignToGroundRotRate = 20f;
    
    /// <summary>
    /// Multi and rapid default to the same strings as basic and differ only in their icon; basic
    /// and basic_bad share an icon, as do poison and poisonGlob.
    /// </summary>
    public string arrow_basic = "arrow_basic_02";
    public string arrow_basic_stuck = "arrow_basic_stuck_02";
    public string arrow_basic_icon = "icon_mode_arrow";
    public string arrow_basic_bad = "arrow_basic_bad_01";
    public string arrow_basic_bad_stuck = "arrow_basic_bad_stuck_01";
    public string arrow_basic_bad_icon = "icon_mode_arrow";
    public string arrow_fire = "arrow_fire_02";
    public string arrow_fire_stuck = "arrow_fire_stuck_02";
    public string arrow_fire_icon = "icon_mode_fire";
    public string arrow_ice = "arrow_ice_02";
    public string arrow_ice_stuck = "arrow_ice_stuck_02";
    public string arrow_ice_icon = "icon_mode_ice";
    public string arrow_pierce = "arrow_pierce_02";
    public string arrow_pierce_stuck = "arrow_pierce_stuck_02";
    public string arrow_pierce_icon = "icon_mode_pierce";
    public string arrow_bomb = "arrow_bomb_02";
    public string arrow_bomb_stuck = "arrow_bomb_stuck_02";
    public string arrow_bomb_icon = "icon_mode_bomb";
    public string arrow_multi = "arrow_basic_02";
    public string arrow_multi_stuck = "arrow_basic_stuck_02";
    public string arrow_multi_icon = "icon_mode_multi_arrow";
    public string arrow_rapid = "arrow_basic_02";
    public string arrow_rapid_stuck = "arrow_basic_stuck_02";
    public string arrow_rapid_icon = "icon_mode_rapid_arrow";
    public string arrow_shock = "arrow_shock_01";
    public string arrow_shock_stuck = "arrow_shock_stuck_01";
    public string arrow_shock_icon = "icon_mode_shock";
    public string arrow_poison = "arrow_poison";
    public string arrow_poison_stuck = "arrow_poison_stuck";
    public string arrow_poison_icon = "icon_mode_poison";
    public string arrow_poisonGlob = "arrow_poisonGlob";
    public string arrow_poisonGlob_stuck = "arrow_poisonGlob_stuck";
    public string arrow_poisonGlob_icon = "icon_mode_poison";

    /// <summary>
    /// Returns the array field itself, not a copy, so edits to its elements change the asset's
    /// data; the result is null when the matching array was never assigned.
    /// </summary>
    public LevelEnemyInfo[] GetLevelInfos()
    {
        if(levelMode == LevelMode.Campaign)
        {
            return CampaignLevelInfos;
        }
        if (levelMode == LevelMode.Challenge)
        {
            return ChallengeLevelInfos;
        }
        if (levelMode == LevelMode.Zoo)
        {
            return ZooLevelInfos;
        }
        // Reached for Test and for any value not matched above.
        return LevelInfos;
    }

    /// <summary>
    /// Indexing throws when the computed index falls outside RarityColors, for example when the
    /// array is empty or perc is well above 1.
    /// </summary>
    public Color GetRarityColorByPercent(float perc)
    {
        int ndx = GetRarityIndexByPercent(perc);
        return RarityColors[ndx];
    }

    /// <summary>
    /// Scales the fraction by the last index and truncates toward zero. With five colors, perc 0.6
    /// gives 4*0.6=2.4, so index 2, and within 0..1 only perc 1 reaches index 4. Slightly negative
    /// inputs also give 0 because the cast truncates toward zero.
    /// </summary>
    public int GetRarityIndexByPercent(float perc)
    {
        return (int)((RarityColors.Length - 1) * perc);
    }

    /// <summary>
    /// Logs the index mapping for each color slot using the same formula as
    /// GetRarityIndexByPercent; the first number printed is the loop counter and the second is the
    /// computed index.
    /// </summary>
    public void TestRarityColorGet()
    {
        for(int i = 0; i < RarityColors.Length; i++)
        {
            // perc is i/Length, so it never reaches 1. With five colors it runs 0, 0.2, 0.4, 0.6,
            // 0.8 and yields indices 0, 0, 1, 2, 3, so the last color is never logged.
            float perc = (float)i / RarityColors.Length;
            int ndx = (int)((RarityColors.Length - 1) * perc);
            Debug.Log("ndx: " + i + ", Index: " + ndx + ", perc: " + perc);
        }
    }
}

/// <summary>
/// Plain wave data; after the parameterless constructor, UnitKeys stays null until assigned.
/// </summary>
public class EnemyWave
{
    public float Duration;
    public bool ForceDuration;
    public List<string> UnitKeys;
    public string WaveName;
    public Color WaveNameColor = Color.white;
    public EnemyWave()
    {

    }
    /// <summary>
    /// info and info.UnitKeys must be non-null, or the field reads or the foreach throw.
    /// </summary>
    public EnemyWave(EnemyWaveInfo info)
    {
        Duration = info.Duration;
        // A fresh list means later adds or removes on this wave's keys leave info.UnitKeys
        // unchanged, and the reverse.
        UnitKeys = new List<string>();
        WaveName = info.WaveName;
        ForceDuration = info.ForceDuration;
        // A color with zero alpha counts as unset and keeps the white default; any nonzero alpha
        // copies the info's color, RGB included.
        if (info.WaveNameColor.a != 0f)
            WaveNameColor = info.WaveNameColor;
        foreach (string key in info.UnitKeys)
        {
            UnitKeys.Add(key);
        }
    }

}
