/*
 * Adds FireAoeDamagePerRank per rank onto UpgradeManager's FireAoeDamage, and is offered only once
 * the fire arrow is unlocked.
 */
using UnityEngine;

public class BMUpgrade_FireAoeDamage : BMUpgrade
{
    public BMUpgrade_FireAoeDamage()
    {
        id = "FireAoeDamage";
    }

    public override void Apply()
    {
        // Additive, e.g. rank 3 with a step of 4 adds 12.
        UpgradeManager.Instance.FireAoeDamage += rank * config.FireAoeDamagePerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.FireArrowUnlocked;
    }
}
