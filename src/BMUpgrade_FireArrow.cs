/*
 * One-time fire arrow unlock, offered on levels that are multiples of four until the flag is set.
 */
using UnityEngine;
public class BMUpgrade_FireArrow : BMUnlock
{
    public BMUpgrade_FireArrow()
    {
        id = "FireArrow";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.FireArrowUnlocked = true;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && !UpgradeManager.Instance.FireArrowUnlocked;
    }
}
