/*
 * Adds MultiArrowSpreadPerRank for each rank held onto UpgradeManager's MultiArrowSpread.
 */
using UnityEngine;

public class BMUpgrade_MultiArrowSpread : BMUpgrade
{
    public BMUpgrade_MultiArrowSpread()
    {
        id = "MultiArrowSpread";
    }

    public override void Apply()
    {
        // Adds onto the value already there, e.g. rank 3 with a step of 5 adds 15.
        UpgradeManager.Instance.MultiArrowSpread += rank * config.MultiArrowSpreadPerRank;
    }

    public override bool CanUpgrade()
    {
        // Offered only after the multi arrow is unlocked.
        return base.CanUpgrade() && UpgradeManager.Instance.MultiArrowUnlocked;
    }
}
