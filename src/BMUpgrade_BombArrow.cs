/*
 * Bomb arrow unlock, plus card-count upgrades for bomb, ice, fire and shock arrows. Each
 * card-count upgrade is offered only once its arrow type is unlocked.
 */
using UnityEngine;

public class BMUpgrade_BombArrow : BMUnlock
{
    public BMUpgrade_BombArrow()
    {
        id = "BombArrow";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.BombArrowUnlocked = true;
    }

    public override bool CanUpgrade()
    {
        // The total level must also be at least 3, and with the BMUnlock multiple-of-four rule the
        // first level that passes is 4.
        return base.CanUpgrade() && !UpgradeManager.Instance.BombArrowUnlocked && UpgradeManager.Instance.GetUpgradeLevel() >= 3;
    }
}

public class BMUpgrade_BombArrowCardCount : BMUpgradeCardCount
{
    public BMUpgrade_BombArrowCardCount()
    {
        id = "BombArrowCardCount";
    }

    public override void Apply()
    {
        // This adds rather than sets, so it relies on ApplyUpgrades having reset the count first;
        // e.g. with base 1 and a step of 1, rank 2 gives 3.
        UpgradeManager.Instance.BombArrowCardCount += rank * config.CardCountPerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.BombArrowUnlocked;
    }
}

public class BMUpgrade_IceArrowCardCount : BMUpgradeCardCount
{
    public BMUpgrade_IceArrowCardCount()
    {
        id = "IceArrowCardCount";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.IceArrowCardCount += rank * config.CardCountPerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.IceArrowUnlocked;
    }
}

public class BMUpgrade_FireArrowCardCount : BMUpgradeCardCount
{
    public BMUpgrade_FireArrowCardCount()
    {
        id = "FireArrowCardCount";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.FireArrowCardCount += rank * config.CardCountPerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.FireArrowUnlocked;
    }
}

public class BMUpgrade_ShockArrowCardCount : BMUpgradeCardCount
{
    public BMUpgrade_ShockArrowCardCount()
    {
        id = "ShockArrowCardCount";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.ShockArrowCardCount += rank * config.CardCountPerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.ShockArrowUnlocked;
    }
}
