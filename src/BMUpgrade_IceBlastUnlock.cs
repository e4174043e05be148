using UnityEngine;

public class BMUpgrade_IceBlastUnlock : BMUnlock
{
    public BMUpgrade_IceBlastUnlock()
    {
        id = "IceBlastUnlock";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.IceBlastUnlocked = true;
    }

    public override bool CanUpgrade()
    {
        // Needs the ice arrow first; no level minimum beyond the every-4-levels unlock gate.
        return base.CanUpgrade() && UpgradeManager.Instance.IceArrowUnlocked && !UpgradeManager.Instance.IceBlastUnlocked;
    }
}
