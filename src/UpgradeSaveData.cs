/*
 * Serializable pair of an upgrade id and rank; LevelEnemyInfo holds arrays of it.
 */
using System;

[Serializable]
public struct UpgradeSaveData
{
    public string id;
    public int rank;
}
