/*
 * Holds the player's settings, progress and play statistics as a serializable object, with a
 * constructor for fresh defaults and one that copies another instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    public float MusicVolume = 1.0f;
    public float SfxVolume = 1.0f;
    public bool ShowBlood = true;
    public bool SoundOn = true;
    public bool InvertAim;
    public bool ShowNextArrowOnTower;

    public int levelReached;
    public int upgradeChosenForLevel;
    public int hp;

    public int stat_shots;
    public int stat_hits;
    public int stat_kills;
    public float stat_accuracy;
    public float stat_playTime;
    public List<UpgradeSaveData> upgrades = new List<UpgradeSaveData>();

    public PlayerData()
    {
        MusicVolume = 1.0f;
        SfxVolume = 1.0f;
        SoundOn = true;
        ShowBlood = true;
        InvertAim = false;
        ShowNextArrowOnTower = false;

        // A new player starts at level 1 with an hp of 0, zeroed statistics and an empty upgrades
        // list.
        levelReached = 1;
        upgradeChosenForLevel = 0;
        hp = 0;

        stat_shots = 0;
        stat_hits = 0;
        stat_kills = 0;
        stat_accuracy = 0.0f;
        stat_playTime = 0.0f;
    }

    public PlayerData(PlayerData data)
    {
        MusicVolume = data.MusicVolume;
        SfxVolume = data.SfxVolume;
        ShowBlood = data.ShowBlood;
        SoundOn = data.SoundOn;
        InvertAim = data.InvertAim;
        ShowNextArrowOnTower = data.ShowNextArrowOnTower;
        // The list itself is shared, not copied, so changes made through either object show in
        // both.
        upgrades = data.upgrades;

        // A stored level of 0 or below becomes 1.
        levelReached = Mathf.Max(data.levelReached, 1);
        upgradeChosenForLevel = data.upgradeChosenForLevel;
        hp = data.hp;

        stat_shots = data.stat_shots;
        stat_hits = data.stat_hits;
        stat_kills = data.stat_kills;
        stat_accuracy = data.stat_accuracy;
        stat_playTime = data.stat_playTime;
    }
}
