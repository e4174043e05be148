/*
 * Adds FireImpactDamagePerRank per rank onto UpgradeManager's FireImpactDamage, and is offered
 * only once the fire arrow is unlocked.
 */
using UnityEngine;

public class BMUpgrade_FireImpactDamage : BMUpgrade
{
    public BMUpgrade_FireImpactDamage()
    {
        id = "FireImpactDamage";
    }

    public override void Apply()
    {
        // Additive, e.g. rank 4 with a step of 3 adds 12.
        UpgradeManager.Instance.FireImpactDamage += rank * config.FireImpactDamagePerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.FireArrowUnlocked;
    }
}
