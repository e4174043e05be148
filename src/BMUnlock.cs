/*
 * Base for one-time unlock upgrades: rarity index fixed at 3, offered on every fourth total level,
 * level 0 included.
 */
using UnityEngine;

public class BMUnlock : BMUpgrade
{
    public override bool IsUnlock()
    {
        return true;
    }

    public override int GetRarityIndex()
    {
        return 3;
    }

    public override bool CanUpgrade() // allows every 4 levels
    {
        return (UpgradeManager.Instance.GetUpgradeLevel() % 4) == 0;
    }
}
