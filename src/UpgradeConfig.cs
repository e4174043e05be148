/*
 * Holds upgrade tuning as a ScriptableObject asset. For each upgrade it keeps a base value and a
 * per-rank step, along with unlock flags, caps and card counts, plus the list of upgrade infos.
 * The asset is created from the ScriptableObjects/UpgradeConfig menu entry and edited in the
 * Inspector. The fields carry no logic of their own.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "UpgradeConfig", menuName = "ScriptableObjects/UpgradeConfig", order = 1)]
public class UpgradeConfig : ScriptableObject
{
    /// <summary>
    /// Like every bool here, this starts false on a new asset. The ints BasicPierce, IceBlastRank,
    /// FireBlastRank and BasicPoison have no initializer either, so they start at 0.
    /// </summary>
    public bool SuperStart;

    /// <summary>
    /// Serialized into the asset, with its entries authored in the Inspector.
    /// </summary>
    public List<UpgradeInfo> infos;

    public int MaxRanks = 3;

    /// <summary>
    /// Field initializers only seed a newly created asset. Once an asset is saved, its serialized
    /// values win, so editing a default here changes no existing asset.
    /// </summary>
    public float TowerHeightMin = 2;
    public float TowerHeightMax = 2.5f;
    public int TowerHeightMaxRank = 5;

    public float BowPower = 1;
    public float BowPowerPerRank = 1.5f;
    public float Knockback = 0.05f;
    public float KnockbackPerRank = 0.01f;

    public float ArrowRegen = 1;
    public float ArrowRegenPerRank = 0.2f;

    public int ArrowMax = 3;
    public int ArrowMaxPerRank = 1;

    public float BowShotCooldown = 1;
    public float BowShotCooldownMin = 0.1f;
    public bool Debug_BowShotCooldownAtMax; // SET IN INSPECTOR FOR DEBUGGING PURPOSE ONLY
    /// <summary>
    /// The default curve is AnimationCurve.Linear(0, 1, 1, 0), a straight line falling from 1 at
    /// time 0 to 0 at time 1. An asset's saved curve replaces it.
    /// </summary>
    public AnimationCurve BowShotCooldownCurve = AnimationCurve.Linear(0, 1, 1, 0);

    public float BowVarianceMax = 10;
    public float BowVarianceMin = 0;

    public float ReloadQuiverDelayMin = 1;
    public float ReloadQuiverDelayMax = 3;

    public int BasicDamage = 1;
    public int BasicDamagePerRank = 1;
    public int BasicPiercePerRank = 1;

    public bool PierceArrowUnlocked;
    public int BasicPierce;
    public int PierceArrowCardCount = 1;

    public float BombBlastForce = 3;
    public float BombBlastForcePerRank = 1;

    public bool BombArrowUnlocked;
    public int BombArrowCardCount = 1;

    public float BombBlastRadius = 1;
    public float BombBlastRadiusPerRank = 0.5f;
    public int BombBlastDamage = 1;
    public int BombBlastDamagePerRank = 1;

    public bool MultiArrowUnlocked;
    public float MultiArrowSpread = 5;
    public float MultiArrowSpreadPerRank = 0.25f;
    public int MultiArrowCount = 2;
    public int MultiArrowCountPerRank = 1;
    public int MultiArrowCardCount = 1;

    public bool BurstArrowUnlocked;
    public float BurstArrowSpread = 3;
    public float BurstArrowSpreadPerRank = 0.25f;
    public int BurstArrowCount = 2;
    public int BurstArrowCountPerRank = 1;
    public int BurstArrowCardCount = 1;

    public bool IceArrowUnlocked;
    public float IceArrowFreezeDurationMin = 3;
    public float IceArrowFreezeDurationPerDamage = 2;
    public float IceArrowFreezeDurationMax = 10;

    public bool IceBlastUnlocked;
    public int IceBlastRank;
    public float IceBlastForce = 5;
    public float IceBlastRadius = 5;
    public int IceArrowCardCount = 1;

    public bool FireArrowUnlocked;

    public bool FireBlastUnlocked;
    public int FireBlastRank;
    public float FireBlastForce = 5;
    public float FireBlastRadius = 1;

    public int FireImpactDamage = 1;
    public int FireImpactDamagePerRank = 1;

    public int FireAoeDamage = 1;
    public int FireAoeDamagePerRank = 1;
    public float FireAoeScale = 1;
    public float FireAoeScalePerRank = 1;
    public int FireArrowCardCount = 1;

    public bool ShockArrowUnlocked;
    public float ShockArrowArcRange = 1;
    public float ShockArrowArcRangePerRank = 1;
    public int ShockArrowArcDamage = 1;
    public int ShockArrowArcDamagePerRank = 1;
    public int ShockArrowArcCount = 2;
    public int ShockArrowArcCountPerRank = 1;
    public int ShockArrowCardCount = 1;

    public bool PoisonArrowUnlocked;
    public int BasicPoison;
    public int BasicPoisonPerRank = 1;
    public int PoisonArrowCardCount = 1;


    /// <summary>
    /// Both default to whole numbers, 1 and 5, and like every field here they are read by the code
    /// that uses this asset.
    /// </summary>
    public int CardCountPerRank = 1;
    public int CardCountMaxRanks = 5;

}
