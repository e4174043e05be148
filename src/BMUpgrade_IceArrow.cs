/*
 * One-time ice arrow unlock, offered on levels that are multiples of four until the flag is set.
 */
using UnityEngine;

public class BMUpgrade_IceArrow : BMUnlock
{
    public BMUpgrade_IceArrow()
    {
        id = "IceArrow";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.IceArrowUnlocked = true;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && !UpgradeManager.Instance.IceArrowUnlocked;
    }
}
