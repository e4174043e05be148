/*
 * Bomb blast force upgrade, offered only after bomb arrows unlock; it adds rank times the per-rank
 * step onto the reset base.
 */
using UnityEngine;

public class BMUpgrade_BombBlastForce : BMUpgrade
{
    public BMUpgrade_BombBlastForce()
    {
        id = "BombBlastForce";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.BombBlastForce += rank * config.BombBlastForcePerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.BombArrowUnlocked;
    }
}
