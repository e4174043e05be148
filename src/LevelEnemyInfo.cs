/*
 * Serializable per-level settings: terrain, test values, objective, narrative and tip text,
 * upgrade overrides and bonuses, placement offsets, speed multipliers, target mode, waves and a
 * boss key.
 */
using System;
using UnityEngine;

[Serializable]
public struct LevelEnemyInfo
{
    public string TerrainId;
    public bool Enabled;
    public int TestLevel;
    public float TestChallengeSuccessRate;
    
    public int RecommendedLevel;

    public string ObjectiveId;
    public int ObjectiveCount;
    public float ObjectiveValue;
    public string ObjectiveData;
    public string NarrativeText;
    
    public UpgradeSaveData[] OverrideUpgrades;
    public UpgradeSaveData[] BonusUpgrades;
    public bool BonusUpgradesOverrideExistingRank;
    public string TipText;
    /// <summary>
    /// Range only clamps the Unity inspector slider; values assigned from code are not limited.
    /// </summary>
    [Range(-8.0f, 8.0f)]
    public float TowerOffset;
    [Range(-9.5f, 9.5f)]
    public float EnemyGoal;
    [Range(-2f, 5f)]
    public float FlyingElevationOffset;
    
    /// <summary>
    /// At 0 the multiplier reaches the lowest end of its range.
    /// </summary>
    [Range(0.0f,5.0f)]
    public float ShootSpeedMultiplier;
    [Range(0f,2.0f)]
    public float WalkSpeedMultiplier;
    public Enemy.TargetMode TargetMode;
    public EnemyWaveInfo[] Waves;

    public string BossKey;
}
