using UnityEngine;

public class BMUpgrade_MultiArrowCount : BMUpgrade
{
    public BMUpgrade_MultiArrowCount()
    {
        id = "MultiArrowCount";
    }

    public override void Apply()
    {
        // Additive onto the config base, e.g. rank 2 with step 1 on a base of 2 gives 4 arrows.
        UpgradeManager.Instance.MultiArrowCount += rank * config.MultiArrowCountPerRank;
    }

    public override bool CanUpgrade()
    {
        // Offered only after the multi arrow is unlocked.
        return base.CanUpgrade() && UpgradeManager.Instance.MultiArrowUnlocked;
    }
}
