using UnityEngine;

public class BMUpgrade_IceBlastRank : BMUpgrade
{
    public BMUpgrade_IceBlastRank()
    {
        id = "IceBlastRank";
    }

    public override void Apply()
    {
        // Config has no per-rank step for the blast rank, so each rank adds one onto the config
        // base reset in ResetUpgrades.
        UpgradeManager.Instance.IceBlastRank += rank;
    }

    public override bool CanUpgrade()
    {
        // Offered only after the ice blast is unlocked.
        return base.CanUpgrade() && UpgradeManager.Instance.IceBlastUnlocked;
    }
}
