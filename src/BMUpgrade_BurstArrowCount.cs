using UnityEngine;

public class BMUpgrade_BurstArrowCount : BMUpgrade
{
    public BMUpgrade_BurstArrowCount()
    {
        id = "BurstArrowCount";
    }

    public override void Apply()
    {
        // Additive onto the config base, e.g. rank 2 with step 1 on a base of 2 gives 4 arrows.
        UpgradeManager.Instance.BurstArrowCount += rank * config.BurstArrowCountPerRank;
    }

    public override bool CanUpgrade()
    {
        // Offered only after the burst arrow is unlocked.
        return base.CanUpgrade() && UpgradeManager.Instance.BurstArrowUnlocked;
    }
}
