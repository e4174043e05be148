/*
 * Drives the real game loop through a TestGame to check how each day's level data picks an
 * objective, how that objective shows on the HUD and resolves, when the upgrade window opens, and
 * what choosing a card or owning an upgrade changes. Each test builds its starting point by
 * editing a save or a day's LevelEnemyInfo after TestGame.Start and before Enter, so the change is
 * in place when the day loads. Begin chains Start, EditDay and Enter and then waits for gameplay.
 * Values and Field compare the numeric fields of UpgradeManager before and after upgrades are
 * reloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Level objectives and upgrades, through the start's own scene and loop: the objective each day's
/// data activates, its HUD line and result, the upgrade window it opens, the chosen card, and what
/// each upgrade changes.
/// </summary>
[Collection("Engine")]
public class ObjectiveUpgradeTests
{
    /// <summary>A campaign save that resumes at the given day, the upgrade of the day before chosen.</summary>
    private static PlayerData Save(int day, int hp, params (string id, int rank)[] upgrades)
    {
        // Setting upgradeChosenForLevel to day - 1 marks the previous day's offer as already used,
        // so resuming goes straight into the day with no upgrade window pending.
        PlayerData data = new PlayerData { levelReached = day, upgradeChosenForLevel = day - 1, hp = hp };
        foreach ((string id, int rank) u in upgrades)
        {
            // Each tuple becomes a saved upgrade at its rank, so Save(13, 1, ("BowPower", 3))
            // resumes day 13 at 1 hp owning BowPower at rank 3.
            data.upgrades.Add(new UpgradeSaveData { id = u.id, rank = u.rank });
        }
        return data;
    }

    /// <summary>
    /// Passes the struct by ref so a lambda can change its fields in place before EditDay writes it
    /// back.
    /// </summary>
    private delegate void Edit(ref LevelEnemyInfo level);

    /// <summary>Changes the loaded level data of one day (LevelEnemyInfo is a struct).</summary>
    private static void EditDay(int day, Edit edit)
    {
        // The list holds days from index 0, so day d is at d - 1. The indexer returns a copy of
        // the struct.
        LevelEnemyInfo level = LevelManager.Instance.m_activeLevels[day - 1];
        edit(ref level);
        // Without this write-back the edit would only change the local copy and the loaded level
        // would keep its old data.
        LevelManager.Instance.m_activeLevels[day - 1] = level;
    }

    /// <summary>Resumes the save, or plays from day 1 without one, past the narrative.</summary>
    private static void Enter(TestGame g, bool resume)
    {
        // Only the start button has its click asserted; ContinueButton may be absent, so its click
        // is left unchecked.
        Assert.True(g.Player.Click(resume ? "ResumeButton" : "PlayButton"));
        g.Player.Wait(4f);
        g.Player.Click("ContinueButton");
        g.Player.Wait(0.5f);
    }

    /// <summary>
    /// Starts on the save, lets the edit change the loaded level data of its day, then enters it
    /// and waits for the first gameplay frame.
    /// </summary>
    private static TestGame Begin(PlayerData save, Edit edit = null)
    {
        TestGame g = TestGame.Start(save);
        if (edit != null)
        {
            // Without a save the game starts on day 1, so the edit targets day 1; otherwise it
            // targets the day the save resumes at.
            EditDay(save == null ? 1 : save.levelReached, edit);
        }
        Enter(g, save != null);
        // Polls every 0.1 s for up to 20 s; the following assert fails the test if gameplay never
        // began.
        g.WaitFor(() => LevelManager.Instance.LevelStarted(), 20f, 0.1f);
        Assert.True(LevelManager.Instance.LevelStarted());
        return g;
    }

    /// <summary>Shoots day 1's walkers where the drag lands until the day is won.</summary>
    private static void WinDayOne(TestGame g)
    {
        // Keeps dragging toward (350, 420), the same aim used throughout these tests, until the
        // victory line prints, so the kills needed by day 1's objective are scored on the way.
        Assert.True(g.ShootUntil("GameOverText: Victory", 350, 420, 4.2f, 4.8f, 60f));
    }

    private static BMObjective Objective => BMObjectiveManager.Instance.CurrentObjective;

    private static GameObject Window => WindowManager.Instance.upgradeWindow.gameObject;

    [Fact]
    public void EachDayActivatesTheObjectiveOfItsLevelData()
    {
        string[] hud =
        {
            "Get 2 Kills. (0/2)", "Get 2 Headshots. (0/2)", "Get 5 Bodyshots. (0/5)",
            "Cause enemy friendly fire. (0/1)", "Cause enemy to misfire. (0/1)",
            "Shoot no more than 30 times. (0/30)", "Land 3 consecutive Bodyshots. (0/3)",
            "Limit Damage Taken. (0/5)", "No bunny can die. ", "Win before timer expires. 02:30",
            "Protect the VIP. ", "Don't let them reach the banner. ", "Kill 3 enemies with Fire. (0/3)",
            "Shoot with 50% Accuracy (0%)",
        };
        // Each pass starts a fresh game. Day 1 has no save and uses Play, and later days resume a
        // save at that day, so every day's objective is read right after it loads.
        for (int day = 1; day <= hud.Length; day++)
        {
            TestGame g = TestGame.Start(day == 1 ? null : Save(day, 20));
            Enter(g, day > 1);
            // The active objective's id must equal the one set in that day's campaign data, and
            // the HUD line must show it with no progress yet.
            Assert.Equal(GameManager.Instance.Config.CampaignLevelInfos[day - 1].ObjectiveId, Objective.GetId());
            Assert.Contains("ObjectiveText: " + hud[day - 1], g.Lines);
            Assert.False(Objective.ObjectiveMet() || Objective.ObjectiveFailed());
            g.NoExceptions();
        }
    }

    [Fact]
    public void UnknownOrEmptyObjectiveIdFallsBackToHeadshots()
    {
        // Both an id that matches no objective and an empty id must fall back to the same default.
        foreach (string id in new[] { "NoSuchObjective", "" })
        {
            TestGame g = TestGame.Start();
            EditDay(1, (ref LevelEnemyInfo l) => l.ObjectiveId = id);
            Enter(g, false);
            Assert.Equal("Headshots", Objective.GetId());
            Assert.Contains("ObjectiveText: Get 2 Headshots. (0/2)", g.Lines);
        }
    }

    [Fact]
    public void MetObjectiveOffersTheThreeUnlocksFirst()
    {
        TestGame g = Begin(null);
        WinDayOne(g);
        Assert.Contains("ObjectiveText: Get 2 Kills. (2/2)", g.Lines);
        Assert.True(BMObjectiveManager.Instance.LastLevelObjectiveMet);
        // The window is not open at the moment of victory; it only appears after a short wait.
        Assert.False(Window.activeSelf);
        g.Player.Wait(1.5f);
        Assert.True(Window.activeSelf);
        Assert.Contains("UpgradeTitleText: Choose", g.Lines);

        // Index 3 of RarityColors is the color every unlock card is checked against below.
        Color unlock = GameManager.Instance.Config.RarityColors[3];
        List<string> names = new List<string>();
        foreach (UpgradeCard card in WindowManager.Instance.upgradeWindow.UpgradeCards)
        {
            Assert.True(card.gameObject.activeSelf);
            names.Add(card.Upgrade.id);
            Assert.Equal(UpgradeManager.Instance.GetInfo(card.Upgrade.id).FlavorName, card.Name.text);
            // Unlock cards have an empty rank and no current stat, and they show the unlock text
            // instead.
            Assert.Equal(string.Empty, card.Rank.text);
            Assert.Equal(unlock, card.Card.color);
            Assert.True(card.UnlockText.gameObject.activeSelf);
            Assert.False(card.CurrentStat.gameObject.activeSelf);
        }
        // The card order is not fixed, so the ids are sorted before they are compared.
        Assert.Equal(new[] { "BombArrow", "PierceArrow", "PoisonArrow" }, names.OrderBy(n => n));
        g.NoExceptions();
    }

    [Fact]
    public void FailedObjectiveOffersNoUpgradeAndTheNextDayStarts()
    {
        TestGame g = Begin(null);
        // No drag is made, so the kill count stays at 0 while the day still ends in victory.
        g.WaitFor(() => g.Printed("GameOverText: Victory"), 60f, 0.5f);
        Assert.Contains("ObjectiveText: FAILED: Get 2 Kills. (0/2)", g.Lines);
        Assert.False(BMObjectiveManager.Instance.LastLevelObjectiveMet);
        g.Player.Wait(8f);
        Assert.False(Window.activeSelf);
        Assert.Contains("LevelText: Day 2", g.Lines);
        Assert.DoesNotContain(g.Lines, l => l.StartsWith("UpgradeCard"));
        // A failed objective grants nothing, but upgradeChosenForLevel still moves to 1, so the
        // skipped offer is not raised again.
        Assert.Empty(GameManager.Instance.PlayerData.upgrades);
        Assert.Equal(1, GameManager.Instance.PlayerData.upgradeChosenForLevel);
    }

    [Fact]
    public void ChosenCardRanksUpIsSavedShownAndPlayedTheNextDay()
    {
        TestGame g = Begin(null);
        WinDayOne(g);
        g.Player.Wait(1.5f);
        BMUpgrade chosen = WindowManager.Instance.upgradeWindow.UpgradeCards[0].Upgrade;
        // The cards are named from 1, so "UpgradeCard1" is UpgradeCards[0], whose upgrade was read
        // just before.
        Assert.True(g.Player.Click("UpgradeCard1"));
        Assert.False(Window.activeSelf);
        Assert.Equal(1, chosen.rank);
        Assert.Contains(chosen, UpgradeManager.Instance.Upgrades);

        // Reads the file on disk, not the in-memory data, to prove that choosing a card writes the
        // save: the chosen level is 1, day 2 is reached, and the upgrade list has one entry.
        PlayerData saved = JsonUtility.FromJson<PlayerData>(File.ReadAllText(SaveSystem.GetPath()));
        Assert.Equal(1, saved.upgradeChosenForLevel);
        Assert.Equal(2, saved.levelReached);
        Assert.Equal(chosen.id, Assert.Single(saved.upgrades).id);

        g.Player.Wait(6f);
        g.Player.Click("ContinueButton");
        g.Player.Wait(3f);
        Assert.True(LevelManager.Instance.LevelStarted());
        // Derives the arrow type by dropping "Arrow" from the id, so "BombArrow" parses to Bomb,
        // and then expects that type in the next day's deck.
        Projectile.ArrowType type = (Projectile.ArrowType)Enum.Parse(typeof(Projectile.ArrowType), chosen.id.Replace("Arrow", ""));
        Assert.Contains(type, GameManager.Instance.ProjectileDeck);

        // The next start shows the saved upgrade on the main menu.
        g.Player = Player.Start();
        g.Player.Wait(1f);
        Assert.Single(WindowManager.Instance.mainMenu.m_upgradeIcons);
        Assert.Contains("UpgradeRank: 1", g.Lines);
        g.NoExceptions();
    }

    [Fact]
    public void ShotAndTimerLimitsFailAtOnceMidLevel()
    {
        // Day 6 is the shot-limit objective. With a limit of 1 the first shot is allowed and the
        // second fails the objective.
        TestGame g = Begin(Save(6, 20), (ref LevelEnemyInfo l) => l.ObjectiveCount = 1);
        g.Player.Drag(600, 500, 350, 420);
        g.Player.Wait(1.5f);
        Assert.False(Objective.ObjectiveFailed());
        g.Player.Drag(600, 500, 350, 420);
        g.Player.Wait(0.2f);
        Assert.False(LevelManager.Instance.IsLevelOver());
        Assert.True(Objective.ObjectiveFailed());
        // The count goes past the limit, so the HUD shows 2/1 next to FAILED.
        Assert.Contains("ObjectiveText: FAILED: Shoot no more than 1 times. (2/1)", g.Lines);

        // Day 10 is the timer objective. ObjectiveCount 2 starts the countdown at 00:02, so after
        // about 2.2 s it has run out.
        g = Begin(Save(10, 20), (ref LevelEnemyInfo l) => l.ObjectiveCount = 2);
        Assert.Contains("ObjectiveText: Win before timer expires. 00:02", g.Lines);
        g.Player.Wait(1.2f);
        Assert.Contains("ObjectiveText: Win before timer expires. 00:01", g.Lines);
        Assert.False(Objective.ObjectiveFailed());
        g.Player.Wait(1f);
        // The level is still running: a failed objective does not end the day.
        Assert.False(LevelManager.Instance.IsLevelOver());
        Assert.True(Objective.ObjectiveFailed());
        Assert.Contains(g.Lines, l => l.StartsWith("ObjectiveText: FAILED: Win before timer expires."));
        g.NoExceptions();
    }

    [Fact]
    public void ALostDaysObjectiveCountsOnceWhenItIsPlayedAgain()
    {
        // Day 2 is lost with the same objective as day 1, then day 1 is played again from the menu.
        TestGame g = Begin(Save(2, 1), (ref LevelEnemyInfo l) => { l.ObjectiveId = "Kills"; l.ObjectiveCount = 2; });
        // Resuming at 1 hp makes a quick defeat likely, and no kills are made on day 2.
        g.WaitFor(() => g.Printed("GameOverText: Defeat"), 60f, 0.5f);
        g.Player.Wait(5f);
        Assert.Contains(g.Lines, l => l.Contains("Bonus Objective Failed"));
        Assert.True(g.Player.Click("PlayAgainButton"));
        Enter(g, false);
        Assert.True(g.ShootUntil("WaveText: 2 / 3", 350, 420, 4.2f, 4.8f));
        // After PlayAgain, day 1 starts its count again. A single kill during wave 1 must read 1,
        // with nothing carried over from the lost day.
        Assert.Equal(1, ((BMObjective_Count)Objective).Current);
        Assert.Equal("Get 2 Kills. (1/2)", GameplayHud.Instance.ObjectiveText.text);
        g.NoExceptions();
    }

    [Fact]
    public void AccuracyPlayedAgainCountsOnlyTheArrowsOfThatDay()
    {
        // Day 2 is lost after two arrows into the empty field, then day 1 is played with the same objective.
        Edit accuracy = (ref LevelEnemyInfo l) => { l.ObjectiveId = "Accuracy"; l.ObjectiveValue = 0.5f; };
        // Both day 2 (resumed) and day 1 (played after the loss) get the Accuracy objective with a
        // 0.5 target.
        TestGame g = Begin(Save(2, 1), accuracy);
        EditDay(1, accuracy);
        g.Player.Drag(600, 500, 350, 420);
        g.Player.Wait(1.5f);
        g.Player.Drag(600, 500, 350, 420);
        g.WaitFor(() => g.Printed("GameOverText: Defeat"), 60f, 0.5f);
        // The reference is taken on day 2 and is still used after PlayAgain, so the same objective
        // instance must be reset for the replay instead of keeping day 2's two shots.
        BMObjective_Accuracy objective = (BMObjective_Accuracy)Objective;
        Assert.Equal(2, objective.Shots);
        g.Player.Wait(5f);
        Assert.True(g.Player.Click("PlayAgainButton"));
        Enter(g, false);
        int shots = 0;
        // Counts every arrow that stops or hits after the replay begins. These are the only shots
        // the objective's Shots may hold.
        BMObjectiveManager.Instance.OnArrowStopped += () => shots++;
        BMObjectiveManager.Instance.OnArrowHit += () => shots++;
        Assert.True(g.ShootUntil("WaveText: 2 / 3", 350, 420, 4.2f, 4.8f));
        Assert.Equal(shots, objective.Shots);
        g.NoExceptions();
    }

    [Fact]
    public void NoOfferOnTheLastDayTheReportCarriesTheBonusLine()
    {
        TestGame g = TestGame.Start();
        // Trims the loaded levels to day 1 alone, so winning it is the last day of the run.
        LevelManager.Instance.m_activeLevels.RemoveRange(1, LevelManager.Instance.m_activeLevels.Count - 1);
        Enter(g, false);
        WinDayOne(g);
        g.Player.Wait(8f);
        Assert.False(Window.activeSelf);
        Assert.DoesNotContain(g.Lines, l => l.StartsWith("UpgradeCard"));
        Assert.True(WindowManager.Instance.gameCompleteWindow.gameObject.activeSelf);
        // The end report marks the met objective with a green "Bonus Objective Achieved" line.
        Assert.Contains(g.Lines, l => l.Contains("<color=green>Bonus Objective Achieved</color>"));
        g.NoExceptions();
    }

    /// <summary>
    /// Every upgrade id tested one at a time below; each must map through Field to exactly one
    /// UpgradeManager field.
    /// </summary>
    private static readonly string[] Pool =
    {
        "TowerHeight", "BowPower", "BasicDamage", "Knockback", "ArrowMax", "BowShotCooldown",
        "QuiverReloadDelay", "BowAccuracy", "BasicPierce", "PierceArrow", "PierceArrowCardCount",
        "BombArrow", "BombArrowCardCount", "BombBlastDamage", "BombBlastRadius", "BombBlastForce",
        "MultiArrow", "MultiArrowCardCount", "MultiArrowCount", "MultiArrowSpread", "BurstArrow",
        "BurstArrowCardCount", "BurstArrowCount", "BurstArrowSpread", "IceArrow", "IceArrowCardCount",
        "FireArrow", "FireArrowCardCount", "IceBlastUnlock", "IceBlastRank", "FireBlastUnlock",
        "FireBlastRank", "FireImpactDamage", "FireAoeDamage", "FireAoeScale", "ShockArrow",
        "ShockArrowCardCount", "ShockArrowArcRange", "ShockArrowArcDamage", "ShockArrowArcCount",
        "PoisonArrow", "PoisonArrowCardCount",
    };

    /// <summary>The UpgradeManager value an upgrade names.</summary>
    private static string Field(string id)
    {
        // Four ids name their field differently. Otherwise an id ending in "Arrow" maps to its
        // unlock flag, so "PierceArrow" gives "PierceArrowUnlocked", and any other id
        // ("PierceArrowCardCount") is the field name itself.
        switch (id)
        {
            case "BowAccuracy": return "BowVariance";
            case "QuiverReloadDelay": return "ReloadDelay";
            case "IceBlastUnlock": return "IceBlastUnlocked";
            case "FireBlastUnlock": return "FireBlastUnlocked";
            default: return id.EndsWith("Arrow") ? id + "Unlocked" : id;
        }
    }

    /// <summary>
    /// Snapshots every public int, float and bool field of UpgradeManager as a float (a bool
    /// becomes 1 or 0), keyed by field name.
    /// </summary>
    private static Dictionary<string, float> Values()
    {
        Dictionary<string, float> values = new Dictionary<string, float>();
        foreach (System.Reflection.FieldInfo f in typeof(UpgradeManager).GetFields())
        {
            // Static fields are read as null, so the type check below leaves them out.
            object v = f.IsStatic ? null : f.GetValue(UpgradeManager.Instance);
            if (v is int || v is float || v is bool)
            {
                values[f.Name] = Convert.ToSingle(v);
            }
        }
        return values;
    }

    /// <summary>
    /// Resumes day 2 at 20 hp with only the given upgrades, so the day 1 offer counts as used.
    /// </summary>
    private static PlayerData Owning(params (string id, int rank)[] upgrades) => Save(2, 20, upgrades);

    [Fact]
    public void EachUpgradeKindChangesWhatItNamesAtEachOfItsRanks()
    {
        TestGame g = TestGame.Start();
        // Reloading with no upgrades sets every field to its base value before that baseline is
        // captured.
        UpgradeManager.Instance.ReloadSavedUpgrades(Owning());
        Dictionary<string, float> start = Values();
        foreach (string id in Pool)
        {
            float last = start[Field(id)];
            // These three upgrades improve by lowering their value; all others must raise it.
            bool lower = id == "BowAccuracy" || id == "QuiverReloadDelay" || id == "BowShotCooldown";
            for (int rank = 1; rank <= 10; rank++)
            {
                // Each reload holds this single upgrade at this rank, so every rank is compared
                // with the previous rank and the baseline, not stacked on the other upgrades.
                UpgradeManager.Instance.ReloadSavedUpgrades(Owning((id, rank)));
                BMUpgrade up = Assert.Single(UpgradeManager.Instance.Upgrades);
                Assert.Equal(id, up.id);
                Dictionary<string, float> now = Values();
                string[] changed = now.Keys.Where(k => now[k] != start[k]).ToArray();
                // Exactly one field may differ from the baseline: the one Field names for this id.
                Assert.True(changed.SequenceEqual(new[] { Field(id) }), id + " rank " + rank + " changed " + string.Join(",", changed));
                float v = now[Field(id)];
                // An unlock only switches its flag on (1) at any rank. A ranked upgrade must move
                // strictly each rank up to MaxRank and stay flat after it.
                if (up.IsUnlock())
                {
                    Assert.Equal(1f, v);
                }
                else if (rank <= up.MaxRank())
                {
                    Assert.True(lower ? v < last : v > last, id + " rank " + rank + ": " + last + " -> " + v);
                }
                else
                {
                    Assert.Equal(last, v);
                }
                last = v;
            }
        }
        // Going back to no upgrades must restore every baseline value, showing reload resets
        // fields rather than only adding to them.
        UpgradeManager.Instance.ReloadSavedUpgrades(Owning());
        Assert.Equal(start, Values());
        Assert.Empty(UpgradeManager.Instance.Upgrades);
        Assert.DoesNotContain(g.Lines, l => l.Contains("no such upgrade"));
    }

    [Fact]
    public void ADayPlaysWithTheSavedUpgradesAtTheirRanks()
    {
        TestGame g = Begin(Owning());
        g.Player.Wait(1.5f);
        float castle = LevelManager.Instance.Castle.transform.position.y;
        // With no upgrades the arrow queue shows 3 cards and the deck holds only basic arrows.
        Assert.Equal(3, WindowManager.Instance.arrowQueue.m_cards.Count);
        Assert.All(GameManager.Instance.ProjectileDeck, t => Assert.Equal(Projectile.ArrowType.Basic, t));
        float speed = ShotSpeed(g);

        // A fresh game where every pool upgrade is owned at rank 9, so each is at or past its
        // maximum.
        g = Begin(Owning(Pool.Select(id => (id, 9)).ToArray()));
        g.Player.Wait(1.5f);
        UpgradeManager um = UpgradeManager.Instance;
        // The castle must end 0.5 higher than in the unupgraded game, checked to 2 decimals.
        Assert.Equal(castle + 0.5f, LevelManager.Instance.Castle.transform.position.y, 2);
        Assert.Equal(6, WindowManager.Instance.arrowQueue.m_cards.Count);
        List<Projectile.ArrowType> deck = GameManager.Instance.ProjectileDeck;
        int[] cards = { um.BombArrowCardCount, um.MultiArrowCardCount, um.BurstArrowCardCount, um.PierceArrowCardCount, um.IceArrowCardCount, um.FireArrowCardCount, um.ShockArrowCardCount, um.PoisonArrowCardCount };
        Projectile.ArrowType[] types = { Projectile.ArrowType.Bomb, Projectile.ArrowType.Multi, Projectile.ArrowType.Burst, Projectile.ArrowType.Pierce, Projectile.ArrowType.Ice, Projectile.ArrowType.Fire, Projectile.ArrowType.Shock, Projectile.ArrowType.Poison };
        for (int i = 0; i < types.Length; i++)
        {
            Assert.True(cards[i] > 1);
            // Each special type must appear in the deck exactly as many times as its card-count
            // field says, and more than once.
            Assert.Equal(cards[i], deck.Count(t => t == types[i]));
        }
        // The same drag is fired in both games, so the speed ratio tracks the BowPower ratio; the
        // bounds allow 2% either way around 21.5 / 14.
        Assert.InRange(ShotSpeed(g) / speed, 0.98f * 21.5f / 14f, 1.02f * 21.5f / 14f);
        g.NoExceptions();
    }

    /// <summary>The speed of the fastest arrow just shot with the same drag.</summary>
    private static float ShotSpeed(TestGame g)
    {
        // The arrow may not exist yet on the drag's own frame, so the top speed is sampled over
        // three frames.
        g.Player.Drag(600, 500, 350, 420);
        float best = 0f;
        for (int i = 0; i < 3; i++)
        {
            foreach (Projectile p in UnityEngine.Object.FindObjectsOfType<Projectile>())
            {
                best = Mathf.Max(best, p.Velocity.magnitude);
            }
            g.Player.Wait(Player.FRAME);
        }
        return best;
    }

    [Fact]
    public void LevelOverrideAndBonusUpgradesLastForThatDayOnly()
    {
        // Day 13 overrides with FireArrow, FireImpactDamage 1 and ArrowMax 2, and adds BowPower 1.
        TestGame g = Begin(Save(13, 1, ("BowPower", 3), ("PierceArrow", 1)));
        UpgradeManager um = UpgradeManager.Instance;
        // On day 13 the day's set replaces the owned set for the day, so PierceArrow is dropped
        // and BowPower comes from the day's bonus at rank 1, not the owned rank 3.
        Assert.Equal(new[] { "ArrowMax", "BowPower", "FireArrow", "FireImpactDamage" }, um.Upgrades.Select(u => u.id).OrderBy(n => n));
        Assert.True(um.FireArrowUnlocked);
        Assert.False(um.PierceArrowUnlocked);
        // The worked values: ArrowMax rank 2 gives 5 against the base of 3 restored after the
        // level; BowPower rank 1 gives 15.5 and rank 3 gives 18.5.
        Assert.Equal(5, um.ArrowMax);
        Assert.Equal(2, um.FireImpactDamage);
        Assert.Equal(15.5f, um.BowPower);
        Assert.Contains(Projectile.ArrowType.Fire, GameManager.Instance.ProjectileDeck);
        // The saved list is untouched by the day's upgrades, holding only what the player owns.
        Assert.Equal(new[] { "BowPower", "PierceArrow" }, GameManager.Instance.PlayerData.upgrades.Select(u => u.id));

        g.WaitFor(() => LevelManager.Instance.IsLevelOver(), 90f, 0.5f);
        Assert.True(LevelManager.Instance.IsLevelOver());
        // When the level ends, the owned upgrades come back with their owned ranks.
        Assert.Equal(new[] { "BowPower", "PierceArrow" }, um.Upgrades.Select(u => u.id).OrderBy(n => n));
        Assert.False(um.FireArrowUnlocked);
        Assert.Equal(3, um.ArrowMax);
        Assert.Equal(18.5f, um.BowPower);

        // A bonus alone keeps a higher owned rank, unless the day overrides existing ranks.
        foreach (bool overrideRank in new[] { false, true })
        {
            // Day 2 gets a bonus BowPower 1 and TowerHeight 2 while BowPower 3 is owned; the flag
            // decides which BowPower rank applies.
            Begin(Save(2, 20, ("BowPower", 3)), (ref LevelEnemyInfo l) =>
            {
                l.BonusUpgrades = new[] { new UpgradeSaveData { id = "BowPower", rank = 1 }, new UpgradeSaveData { id = "TowerHeight", rank = 2 } };
                l.BonusUpgradesOverrideExistingRank = overrideRank;
            });
            Assert.Equal(overrideRank ? 15.5f : 18.5f, UpgradeManager.Instance.BowPower);
            // TowerHeight is not owned, so its bonus applies either way and gives 2.2.
            Assert.Equal(2.2f, UpgradeManager.Instance.TowerHeight, 3);
        }
    }

    [Fact]
    public void ARankedCardShowsItsRankValuesAndRarityAndHidesUnusedCards()
    {
        // Everything is maxed but BowPower at rank 2, and the upgrade of day 2 is still due.
        PlayerData save = Save(3, 20, Pool.Select(id => (id, id == "BowPower" ? 2 : 9)).ToArray());
        // On day 3 with day 1 as the last chosen offer, day 2's upgrade is still due, so the
        // window opens before the level starts.
        save.upgradeChosenForLevel = 1;
        TestGame g = TestGame.Start(save);
        Enter(g, true);
        g.WaitFor(() => Window.activeSelf, 10f, 0.1f);
        Assert.True(Window.activeSelf);
        Assert.False(LevelManager.Instance.LevelStarted());
        UpgradeCard[] cards = WindowManager.Instance.upgradeWindow.UpgradeCards;
        // Every other upgrade is at 9, so BowPower is the only thing left to offer and the other
        // two cards are hidden.
        Assert.False(cards[1].gameObject.activeSelf || cards[2].gameObject.activeSelf);
        Assert.Contains("UpgradeTitleText: Choose Upgrade", g.Lines);
        Assert.Contains("UpgradeCard1Name: Strong Bow", g.Lines);
        Assert.Contains("UpgradeCard1Rank: Rank 3", g.Lines);
        // The card shows the stat times 100: rank 2's BowPower is 17.0, shown as 1700, and rank
        // 3's 18.5 is shown as 1850.
        Assert.Contains("UpgradeCard1CurrentStat: 1700", g.Lines);
        Assert.Contains("UpgradeCard1NextStat: 1850", g.Lines);
        // The green card color also tints the rank text, and the unlock text is hidden because
        // this is a rank-up.
        Assert.Equal(new Color(0.3f, 0.9f, 0.3f, 1f), cards[0].Card.color);
        Assert.Equal(cards[0].Card.color, cards[0].Rank.color);
        Assert.False(cards[0].UnlockText.gameObject.activeSelf);

        Assert.True(g.Player.Click("UpgradeCard1"));
        g.Player.Wait(0.5f);
        // Choosing the card applies rank 3 (18.5) at once, starts the level, saves the rank and
        // moves the chosen level to 2.
        Assert.Equal(18.5f, UpgradeManager.Instance.BowPower);
        Assert.True(LevelManager.Instance.LevelStarted());
        Assert.Equal(3, GameManager.Instance.PlayerData.upgrades.Single(u => u.id == "BowPower").rank);
        Assert.Equal(2, GameManager.Instance.PlayerData.upgradeChosenForLevel);
        g.NoExceptions();
    }
}
