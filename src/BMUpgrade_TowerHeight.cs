/*
 * Tower height upgrade that interpolates between the config minimum and maximum heights by rank
 * fraction, and tells LevelManager whenever it is activated.
 */
using UnityEngine;

public class BMUpgrade_TowerHeight : BMUpgrade
{
    public BMUpgrade_TowerHeight()
    {
        id = "TowerHeight";
    }

    public override void Apply()
    {
        UpgradeManager.Instance.TowerHeight = GetTowerHeightAtRank(rank);
    }

    private float GetTowerHeightAtRank(int r)
    {
        // For example, rank 2 of 4 lands halfway; Mathf.Lerp clamps the fraction to the range 0 to
        // 1.
        return Mathf.Lerp(config.TowerHeightMin, config.TowerHeightMax, GetUpgradePercentAtRank(r));
    }

    public override int MaxRank()
    {
        return config.TowerHeightMaxRank;
    }

    public override void Activated()
    {
        LevelManager.Instance.CastleHeightChanged();
    }

    public override string ReportValueAtRank(int r)
    {
        return ((int)(GetTowerHeightAtRank(r) * 100f)).ToString();
    }
}
