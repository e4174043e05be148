/*
 * Pierce arrow unlock, plus a pierce bonus and a card count that are both offered only after it.
 * The unlock needs level at least 1, so with the multiple-of-four rule its first normal chance is
 * level 4.
 */
using UnityEngine;

public class BMUpgrade_PierceArrow : BMUnlock
{
    public BMUpgrade_PierceArrow()
    {
        id = "PierceArrow";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.PierceArrowUnlocked = true;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && !UpgradeManager.Instance.PierceArrowUnlocked && UpgradeManager.Instance.GetUpgradeLevel() >= 1;
    }
}

public class BMUpgrade_BasicPierce : BMUpgrade
{
    public BMUpgrade_BasicPierce()
    {
        id = "BasicPierce";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.BasicPierce += rank * config.BasicPiercePerRank;
    }

    public override bool CanUpgrade()
    {
        // To go past the current rank r the total level must exceed 2r; e.g. going from rank 2 to
        // rank 3 needs level 5 or more.
        return base.CanUpgrade() && UpgradeManager.Instance.PierceArrowUnlocked && UpgradeManager.Instance.GetUpgradeLevel() > (rank * 2);
    }
}

public class BMUpgrade_PierceArrowCardCount : BMUpgradeCardCount
{
    public BMUpgrade_PierceArrowCardCount()
    {
        id = "PierceArrowCardCount";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.PierceArrowCardCount += rank * config.CardCountPerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.PierceArrowUnlocked;
    }
}
