using UnityEngine;

public class BMUpgrade_FireBlastUnlock : BMUnlock
{
    public BMUpgrade_FireBlastUnlock()
    {
        id = "FireBlastUnlock";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.FireBlastUnlocked = true;
    }

    public override bool CanUpgrade()
    {
        // Needs the fire arrow first; no level minimum beyond the every-4-levels unlock gate.
        return base.CanUpgrade() && UpgradeManager.Instance.FireArrowUnlocked && !UpgradeManager.Instance.FireBlastUnlocked;
    }
}
