using UnityEngine;

public class BMUpgrade_FireBlastRank : BMUpgrade
{
    public BMUpgrade_FireBlastRank()
    {
        id = "FireBlastRank";
    }

    public override void Apply()
    {
        // Config has no per-rank step for the blast rank, so each rank adds one onto the config
        // base reset in ResetUpgrades.
        UpgradeManager.Instance.FireBlastRank += rank;
    }

    public override bool CanUpgrade()
    {
        // Offered only after the fire blast is unlocked.
        return base.CanUpgrade() && UpgradeManager.Instance.FireBlastUnlocked;
    }
}
