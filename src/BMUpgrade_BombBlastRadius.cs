/*
 * Bomb blast radius upgrade, offered only after bomb arrows unlock; it adds rank times the
 * per-rank step onto the reset base.
 */
using UnityEngine;

public class BMUpgrade_BombBlastRadius : BMUpgrade
{
    public BMUpgrade_BombBlastRadius()
    {
        id = "BombBlastRadius";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.BombBlastRadius += rank * config.BombBlastRadiusPerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.BombArrowUnlocked;
    }
}
