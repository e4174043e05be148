/*
 * Raises UpgradeManager's MultiArrowCardCount by the shared CardCountPerRank step for each rank
 * held.
 */
using UnityEngine;

public class BMUpgrade_MultiArrowCardCount : BMUpgradeCardCount
{
    public BMUpgrade_MultiArrowCardCount()
    {
        id = "MultiArrowCardCount";
    }

    public override void Apply()
    {
        // Adds onto the value already there, e.g. rank 2 with a step of 1 adds 2.
        UpgradeManager.Instance.MultiArrowCardCount += rank * config.CardCountPerRank;
    }

    public override bool CanUpgrade()
    {
        // Offered only after the multi arrow is unlocked.
        return base.CanUpgrade() && UpgradeManager.Instance.MultiArrowUnlocked;
    }
}
