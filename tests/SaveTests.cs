/*
 * Writes a PlayerData through SaveSystem and reads it back, checking the progress, stat, setting
 * and upgrade fields survive the round trip. It also checks that a missing or unparsable save file
 * loads as null instead of throwing.
 */
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class SaveTests
{
    [Fact]
    public void SavedProgressAndUpgradesLoadBack()
    {
        // Starts from an empty home so no earlier save can be read back.
        TestGame.FreshHome();
        PlayerData data = new PlayerData { levelReached = 3, hp = 7, stat_shots = 12, InvertAim = true };
        data.upgrades.Add(new UpgradeSaveData { id = "BowPower", rank = 2 });
        SaveSystem.SavePlayer(data);

        PlayerData loaded = SaveSystem.LoadPlayer();

        Assert.Equal(3, loaded.levelReached);
        Assert.Equal(7, loaded.hp);
        Assert.Equal(12, loaded.stat_shots);
        Assert.True(loaded.InvertAim);
        Assert.Single(loaded.upgrades);
        Assert.Equal("BowPower", loaded.upgrades[0].id);
        Assert.Equal(2, loaded.upgrades[0].rank);
    }

    [Fact]
    public void NoFileOrABadFileLoadsNothing()
    {
        TestGame.FreshHome();
        Assert.Null(SaveSystem.LoadPlayer());
        // A truncated JSON text in the save path must be rejected like a missing file.
        File.WriteAllText(SaveSystem.GetPath(), "{ not json");
        Assert.Null(SaveSystem.LoadPlayer());
    }
}
