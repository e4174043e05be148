/*
 * Raises UpgradeManager's BurstArrowCardCount by the shared CardCountPerRank step for each rank
 * held.
 */
using UnityEngine;

public class BMUpgrade_BurstArrowCardCount : BMUpgradeCardCount
{
    public BMUpgrade_BurstArrowCardCount()
    {
        id = "BurstArrowCardCount";
    }

    public override void Apply()
    {
        // Adds onto the value already there, e.g. rank 3 with a step of 2 adds 6.
        UpgradeManager.Instance.BurstArrowCardCount += rank * config.CardCountPerRank;
    }

    public override bool CanUpgrade()
    {
        // Offered only after the burst arrow is unlocked.
        return base.CanUpgrade() && UpgradeManager.Instance.BurstArrowUnlocked;
    }
}
