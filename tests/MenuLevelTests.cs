/*
 * Drives the real scene through TestGame: tests seed a save, start the game, click named buttons,
 * wait in game time and then check printed UI lines, live singletons and the save read back from
 * SaveSystem. The tests rely on Play, Resume, Continue, upgrade cards and Play Again all writing
 * the save at once, so each check can read it straight after a click. Some tests change level data
 * or Config before the first click, which only works because the level starts after that click.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The main menu, a new game, resuming from a save, and the waves and level end, played through
/// the start's own scene and loop.
/// </summary>
[Collection("Engine")]
public class MenuLevelTests
{
    /// <summary>
    /// Stats are fixed at 10 shots, 6 hits, 6 kills, 0.6 accuracy and 90 seconds, so resume tests
    /// can check the kill count and clock; each id becomes an upgrade at rank 1.
    /// </summary>
    static PlayerData Save(int levelReached, int upgradeChosenForLevel, int hp, params string[] upgrades)
    {
        PlayerData d = new PlayerData { levelReached = levelReached, upgradeChosenForLevel = upgradeChosenForLevel, hp = hp, stat_shots = 10, stat_hits = 6, stat_kills = 6, stat_accuracy = 0.6f, stat_playTime = 90f };
        foreach (string id in upgrades)
        {
            d.upgrades.Add(new UpgradeSaveData { id = id, rank = 1 });
        }
        return d;
    }

    /// <summary>
    /// A missing object gives null and counts as not active.
    /// </summary>
    static bool Active(string name)
    {
        GameObject go = GameObject.Find(name);
        return go != null && go.activeInHierarchy;
    }

    [Fact]
    public void MenuShowsTheSavedDayResumeAndUpgradeIconsInARow()
    {
        TestGame g = TestGame.Start(Save(3, 2, 15, "BowPower", "BasicDamage"));

        Assert.True(g.Printed("MenuDayText: Day 3"));
        MainMenu menu = WindowManager.Instance.mainMenu;
        Assert.True(menu.PlayButton.activeSelf);
        Assert.True(menu.ResumeButton.activeSelf);
        // Two saved upgrades sit in a row centred on zero, 108 apart at x -54 and 54.
        Assert.Equal(new[] { -54f, 54f }, menu.m_upgradeIcons.Select(i => i.transform.localPosition.x));
        Assert.All(menu.m_upgradeIcons, i => Assert.True(i.gameObject.activeInHierarchy));
        g.NoExceptions();
    }

    [Fact]
    public void MenuPastTheLastDayShowsTheFinalDayWithoutResumeOrIcons()
    {
        // Level 15 counts as past the last day, so there is nothing to resume.
        TestGame g = TestGame.Start(Save(15, 14, 15, "BowPower"));

        Assert.True(g.Printed("MenuDayText: The Final Day"));
        Assert.False(WindowManager.Instance.mainMenu.ResumeButton.activeSelf);
        Assert.Empty(WindowManager.Instance.mainMenu.m_upgradeIcons);
    }

    [Fact]
    public void PlayResetsTheSaveAndStartsDayOneWithBowAndFullQuiver()
    {
        TestGame g = TestGame.Start(Save(3, 2, 15, "BowPower", "BasicDamage"));

        Assert.True(g.Player.Click("PlayButton"));
        // Play rewrites the save before any level loads: level 1, no upgrades, hp 20.
        PlayerData saved = SaveSystem.LoadPlayer();
        Assert.Equal(1, saved.levelReached);
        Assert.Empty(saved.upgrades);
        Assert.Equal(20, saved.hp);
        // The six seconds cover the day's intro before the level is expected to run.
        g.Player.Wait(6f);

        Assert.True(g.Printed("LevelText: Day 1"));
        Assert.False(WindowManager.Instance.mainMenu.gameObject.activeSelf);
        Assert.False(Active("ContinueButton"));
        Assert.True(LevelManager.Instance.LevelStarted());
        Assert.True(GameManager.Instance.IsBowVisible());
        Assert.Equal(UpgradeManager.Instance.ArrowMax, GameManager.Instance.GetArrowCount());
        Assert.Equal(UpgradeManager.Instance.ArrowMax, WindowManager.Instance.arrowQueue.m_cards.Count);
        Assert.Empty(UpgradeManager.Instance.Upgrades);
        g.NoExceptions();
    }

    [Fact]
    public void ResumeWaitsOnTheNarrativeThenStartsTheSavedDayWithItsUpgradesAndHp()
    {
        TestGame g = TestGame.Start(Save(2, 1, 15, "BowPower"));

        Assert.True(g.Player.Click("ResumeButton"));
        g.Player.Wait(8f);
        Assert.True(g.Printed("NarrativeText: Smoke rises beyond the hills. More of them are coming."));
        Assert.True(g.Printed("TipText: Tip: Aim for the head: headshots hit harder."));
        // After Resume the day does not start on its own; it waits for Continue even eight seconds
        // later.
        Assert.False(LevelManager.Instance.LevelStarted());

        Assert.True(g.Player.Click("ContinueButton"));
        g.Player.Wait(3f);
        Assert.True(LevelManager.Instance.LevelStarted());
        Assert.Equal(2, LevelManager.Instance.Level);
        Assert.True(g.Printed("HpText: 15 / 20"));
        Assert.Equal(15, LevelManager.Instance.GetHp());
        // The kill count comes back from the saved stat_kills of 6.
        Assert.Equal(6, LevelManager.Instance.GetKillCount());
        // The clock carries on from the saved 90 seconds, so shortly after Continue it reads
        // 01:31.
        Assert.True(g.Printed("GameTimeText: 01:31"));
        Assert.Equal(new[] { "BowPower" }, UpgradeManager.Instance.Upgrades.Select(u => u.id));
        g.NoExceptions();
    }

    [Fact]
    public void ResumeWithAnUnchosenUpgradeHoldsPlayUntilACardIsClicked()
    {
        // Level 2 with upgradeChosenForLevel 0 leaves an upgrade still to choose.
        TestGame g = TestGame.Start(Save(2, 0, 15, "BowPower"));

        g.Player.Click("ResumeButton");
        g.Player.Wait(4f);
        g.Player.Click("ContinueButton");
        g.Player.Wait(6f);
        Assert.True(WindowManager.Instance.UpgradeWindowVisible());
        Assert.False(LevelManager.Instance.LevelStarted());
        // While the upgrade window holds the day, no enemies spawn.
        Assert.Empty(Object.FindObjectsOfType<Enemy>());

        Assert.True(g.Player.Click("UpgradeCard1"));
        g.Player.Wait(2f);
        Assert.True(LevelManager.Instance.LevelStarted());
        // The saved BowPower at rank 1 plus the chosen card gives a rank total of 2, whether the
        // card ranks up BowPower or adds a new upgrade; the save matches immediately.
        Assert.Equal(2, UpgradeManager.Instance.Upgrades.Sum(u => u.rank));
        Assert.Equal(2, SaveSystem.LoadPlayer().upgrades.Sum(u => u.rank));
        g.NoExceptions();
    }

    [Fact]
    public void WavesSpawnAndClearingThemWinsAndSavesTheNextDay()
    {
        TestGame g = TestGame.Start();
        g.Player.Click("PlayButton");
        g.Player.Wait(6f);
        Assert.Empty(Object.FindObjectsOfType<Enemy>());

        Assert.True(g.ShootUntil("GameOverText: Victory", 350, 420, 4.2f, 4.8f, 60f));
        // The wave counter ends at 0 of day 1's 3 waves.
        Assert.True(g.Printed("WaveText: 0 / 3"));
        PlayerData saved = SaveSystem.LoadPlayer();
        Assert.Equal(2, saved.levelReached);
        // Winning saves the next day with upgradeChosenForLevel 0, so its upgrade is still owed
        // until a card is clicked.
        Assert.Equal(0, saved.upgradeChosenForLevel);

        g.Player.Wait(2f);
        Assert.True(WindowManager.Instance.UpgradeWindowVisible());
        Assert.True(g.Player.Click("UpgradeCard2"));
        Assert.Equal(1, SaveSystem.LoadPlayer().upgradeChosenForLevel);
        g.Player.Wait(4f);
        Assert.True(g.Printed("LevelText: Day 2"));
        Assert.True(Active("ContinueButton"));
        g.NoExceptions();
    }

    [Fact]
    public void WaveNamesAndTimersFollowTheDaysWaves()
    {
        // Level 2 with upgradeChosenForLevel 1 skips the upgrade window and goes straight into day
        // 2's waves.
        TestGame g = TestGame.Start(Save(2, 1, 15));
        g.Player.Click("ResumeButton");
        g.Player.Wait(4f);
        g.Player.Click("ContinueButton");
        g.Player.Wait(8f);

        Assert.True(g.Printed("WaveNameText: Scouts"));
        Assert.True(g.Printed("WaveText: 7 / 7"));
        Assert.True(Object.FindObjectsOfType<Enemy>().Length > 0);
        // By now the final wave timer reads under ten seconds, hence the 00:0 prefix.
        Assert.Contains(g.Lines, l => l.StartsWith("WaveTimeText: Final Wave: 00:0"));
        Assert.False(g.Printed("WaveNameText: The Column"));
        // Ten more seconds let the timer run out, and the next wave, The Column, begins.
        g.Player.Wait(10f);
        Assert.True(g.Printed("WaveNameText: The Column"));
    }

    [Fact]
    public void DefeatResetsProgressShowsStatsAndPlayAgainReturnsToDayOne()
    {
        // With hp 1 the first hit ends the day; the loop below polls once a second for up to 60
        // seconds.
        TestGame g = TestGame.Start(Save(2, 1, 1, "BowPower"));
        g.Player.Click("ResumeButton");
        g.Player.Wait(4f);
        g.Player.Click("ContinueButton");
        for (int i = 0; i < 60 && !g.Printed("GameOverText: Defeat"); i++)
        {
            g.Player.Wait(1f);
        }
        Assert.True(g.Printed("GameOverText: Defeat"));
        PlayerData saved = SaveSystem.LoadPlayer();
        Assert.Equal(1, saved.levelReached);
        Assert.Empty(saved.upgrades);
        // Defeat resets the save the same way Play does.
        Assert.Equal(20, saved.hp);

        g.Player.Wait(5f);
        Assert.True(WindowManager.Instance.gameCompleteWindow.gameObject.activeSelf);
        Assert.StartsWith("<color=red>Defeat</color>", WindowManager.Instance.gameCompleteWindow.StatsText.text);
        // The stats show the health that was left, 0 of 20.
        Assert.Contains("Health: 0/20", WindowManager.Instance.gameCompleteWindow.StatsText.text);
        Assert.Empty(Object.FindObjectsOfType<Enemy>());

        Assert.True(g.Player.Click("PlayAgainButton"));
        g.Player.Wait(0.5f);
        Assert.False(WindowManager.Instance.gameCompleteWindow.gameObject.activeSelf);
        // g.Lines keeps every line printed since the start, so only the last MenuDayText line
        // shows the menu after Play Again.
        Assert.Equal("MenuDayText: Day 1", g.Lines.Last(l => l.StartsWith("MenuDayText: ")));
        Assert.False(WindowManager.Instance.mainMenu.ResumeButton.activeSelf);
        Assert.Empty(WindowManager.Instance.mainMenu.m_upgradeIcons);

        Assert.True(g.Player.Click("PlayButton"));
        g.Player.Wait(6f);
        Assert.True(LevelManager.Instance.LevelStarted());
        Assert.Equal(1, LevelManager.Instance.Level);
        Assert.Equal(20, LevelManager.Instance.GetHp());
        g.NoExceptions();
    }

    [Fact]
    public void WinningTheLastDayShowsTheGameCompleteStatsAndResetsProgress()
    {
        TestGame g = TestGame.Start();
        // Setting LastLevel to 1 before Play makes day 1 the final day, which is titled The Long
        // Night.
        GameManager.Instance.Config.LastLevel = 1;
        g.Player.Click("PlayButton");
        g.Player.Wait(6f);
        Assert.True(g.Printed("LevelText: The Long Night"));

        Assert.True(g.ShootUntil("GameOverText: Victory", 350, 420, 4.2f, 4.8f, 60f));
        g.Player.Wait(6f);
        // On the final day the victory leads to the game complete window instead of an upgrade
        // choice.
        Assert.False(WindowManager.Instance.upgradeWindow.gameObject.activeSelf);
        Assert.True(WindowManager.Instance.gameCompleteWindow.gameObject.activeSelf);
        Assert.StartsWith("<color=yellow>Victory!</color>", WindowManager.Instance.gameCompleteWindow.StatsText.text);
        // The kill line accepts any count from 0 to 3 out of day 1's 3.
        Assert.Matches(@"Kills: [0-3]/3\n", WindowManager.Instance.gameCompleteWindow.StatsText.text);
        Assert.Equal(1, SaveSystem.LoadPlayer().levelReached);
        // Completing the game also resets the saved stats, not just the level.
        Assert.Equal(0, SaveSystem.LoadPlayer().stat_kills);

        g.Player.Click("PlayAgainButton");
        g.Player.Wait(0.5f);
        Assert.True(WindowManager.Instance.mainMenu.gameObject.activeSelf);
        g.NoExceptions();
    }

    [Fact]
    public void AnUpgradeTakenOnResumeStillLeavesTheResumedDaysOwnUpgrade()
    {
        TestGame g = TestGame.Start(Save(2, 0, 20));
        // Day 2's entry is copied, given a LimitDamageTaken objective with count 19 and day 1's
        // waves, then stored back before Resume reads the list.
        var days = LevelManager.Instance.m_activeLevels;
        LevelEnemyInfo day2 = days[1];
        day2.ObjectiveId = "LimitDamageTaken";
        day2.ObjectiveCount = 19;
        day2.Waves = days[0].Waves;
        days[1] = day2;
        g.Player.Click("ResumeButton");
        g.Player.Wait(4f);
        g.Player.Click("ContinueButton");
        g.Player.Wait(3f);
        // This card pays the upgrade still owed from the save.
        Assert.True(g.Player.Click("UpgradeCard1"));

        // Polls once a second for up to 60 seconds until the day is won.
        for (int i = 0; i < 60 && !g.Printed("GameOverText: Victory"); i++)
        {
            g.Player.Wait(1f);
        }
        Assert.True(BMObjectiveManager.Instance.LastLevelObjectiveMet);
        g.Player.Wait(2f);
        Assert.True(WindowManager.Instance.UpgradeWindowVisible());
        // After the win upgradeChosenForLevel stays 1 while the window is open, so the card taken
        // on resume did not use up the upgrade for the day just won.
        Assert.Equal(1, SaveSystem.LoadPlayer().upgradeChosenForLevel);
        g.NoExceptions();
    }
}
