/*
 * Adds BurstArrowSpreadPerRank for each rank held onto UpgradeManager's BurstArrowSpread.
 */
using UnityEngine;

public class BMUpgrade_BurstArrowSpread : BMUpgrade
{
    public BMUpgrade_BurstArrowSpread()
    {
        id = "BurstArrowSpread";
    }

    public override void Apply()
    {
        // Adds onto the value already there, e.g. rank 2 with a step of 5 adds 10.
        UpgradeManager.Instance.BurstArrowSpread += rank * config.BurstArrowSpreadPerRank;
    }

    public override bool CanUpgrade()
    {
        // Offered only after the burst arrow is unlocked.
        return base.CanUpgrade() && UpgradeManager.Instance.BurstArrowUnlocked;
    }
}
