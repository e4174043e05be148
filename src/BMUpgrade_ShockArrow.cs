/*
 * Shock arrow unlock, with no level minimum beyond the BMUnlock multiple-of-four rule, plus arc
 * damage, arc count and arc range upgrades offered only after it. Each arc upgrade adds rank times
 * its per-rank step onto the value ResetUpgrades restored.
 */
using UnityEngine;

public class BMUpgrade_ShockArrow : BMUnlock
{
    public BMUpgrade_ShockArrow()
    {
        id = "ShockArrow";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.ShockArrowUnlocked = true;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && !UpgradeManager.Instance.ShockArrowUnlocked;
    }
}

public class BMUpgrade_ShockArrowArcDamage : BMUpgrade
{
    public BMUpgrade_ShockArrowArcDamage()
    {
        id = "ShockArrowArcDamage";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.ShockArrowArcDamage += rank * config.ShockArrowArcDamagePerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.ShockArrowUnlocked;
    }
}

public class BMUpgrade_ShockArrowArcCount : BMUpgrade
{
    public BMUpgrade_ShockArrowArcCount()
    {
        id = "ShockArrowArcCount";
    }

    public override void Apply()
    {
        // For example, with base count 2 and a step of 1, rank 3 gives 5 arcs.
        UpgradeManager.Instance.ShockArrowArcCount += rank * config.ShockArrowArcCountPerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.ShockArrowUnlocked;
    }
}

public class BMUpgrade_ShockArrowArcRange : BMUpgrade
{
    public BMUpgrade_ShockArrowArcRange()
    {
        id = "ShockArrowArcRange";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.ShockArrowArcRange += rank * config.ShockArrowArcRangePerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.ShockArrowUnlocked;
    }
}
