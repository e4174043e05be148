/*
 * Unlocks the multi arrow by setting UpgradeManager's flag, and is no longer offered once that
 * flag is set.
 */
using UnityEngine;

public class BMUpgrade_MultiArrow : BMUnlock
{
    public BMUpgrade_MultiArrow()
    {
        id = "MultiArrow";
    }

    public override void Apply()
    {
        // This flag also gates the multi arrow count, spread and card-count upgrades.
        UpgradeManager.Instance.MultiArrowUnlocked = true;
    }

    public override bool CanUpgrade()
    {
        // No level minimum beyond the every-4-levels unlock gate.
        return base.CanUpgrade() && !UpgradeManager.Instance.MultiArrowUnlocked;
    }
}
