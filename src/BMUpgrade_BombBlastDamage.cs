/*
 * Bomb blast damage upgrade, offered only after bomb arrows unlock; it adds rank times the
 * per-rank step onto the reset base.
 */
using UnityEngine;

public class BMUpgrade_BombBlastDamage : BMUpgrade
{
    public BMUpgrade_BombBlastDamage()
    {
        id = "BombBlastDamage";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.BombBlastDamage += rank * config.BombBlastDamagePerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.BombArrowUnlocked;
    }
}
