/*
 * Poison arrow unlock, plus a poison bonus and a card count that are both offered only after it.
 * The unlock needs level at least 1, so with the multiple-of-four rule its first normal chance is
 * level 4.
 */
using UnityEngine;

public class BMUpgrade_PoisonArrow : BMUnlock
{
    public BMUpgrade_PoisonArrow()
    {
        id = "PoisonArrow";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.PoisonArrowUnlocked = true;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && !UpgradeManager.Instance.PoisonArrowUnlocked && UpgradeManager.Instance.GetUpgradeLevel() >= 1;
    }
}

public class BMUpgrade_BasicPoison : BMUpgrade
{
    public BMUpgrade_BasicPoison()
    {
        id = "BasicPoison";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.BasicPoison += rank * config.BasicPoisonPerRank;
    }

    public override bool CanUpgrade()
    {
        // To go past the current rank r the total level must exceed 2r; e.g. going from rank 1 to
        // rank 2 needs level 3 or more.
        return base.CanUpgrade() && UpgradeManager.Instance.PoisonArrowUnlocked && UpgradeManager.Instance.GetUpgradeLevel() > (rank*2);
    }
}

public class BMUpgrade_PoisonArrowCardCount : BMUpgradeCardCount
{
    public BMUpgrade_PoisonArrowCardCount()
    {
        id = "PoisonArrowCardCount";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.PoisonArrowCardCount += rank * config.CardCountPerRank;
    }

    public override bool CanUpgrade()
    {
        return base.CanUpgrade() && UpgradeManager.Instance.PoisonArrowUnlocked;
    }
}
