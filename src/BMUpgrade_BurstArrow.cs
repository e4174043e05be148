/*
 * Unlocks the burst arrow by setting UpgradeManager's flag, and is no longer offered once that
 * flag is set.
 */
using UnityEngine;

public class BMUpgrade_BurstArrow : BMUnlock
{
    public BMUpgrade_BurstArrow()
    {
        id = "BurstArrow";
    }

    public override void Apply()
    {
        // This flag also gates the burst arrow count, spread and card-count upgrades.
        UpgradeManager.Instance.BurstArrowUnlocked = true;
    }

    public override bool CanUpgrade()
    {
        // No level minimum beyond the every-4-levels unlock gate.
        return base.CanUpgrade() && !UpgradeManager.Instance.BurstArrowUnlocked;
    }
}
