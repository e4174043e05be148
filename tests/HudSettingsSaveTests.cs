using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Issue 5, jobs 5-9: the HUD, settings and sound, ads, save and load, and the config modes, each
/// run through the start's own scene and loop.
/// </summary>
[Collection("Engine")]
public class HudSettingsSaveTests
{
    /// <summary>The start with a save file of exactly this text, or with an edited copy of the assets.</summary>
    static TestGame StartWith(string saveText, Func<string, string> editConfig = null)
    {
        TestGame.FreshHome();
        if (saveText != null)
        {
            File.WriteAllText(SaveSystem.GetPath(), saveText);
        }
        string folder = null;
        if (editConfig != null)
        {
            folder = Path.Combine(Path.GetTempPath(), "archery-assets-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string f in Directory.GetFiles(GameAssets.Folder))
            {
                File.Copy(f, Path.Combine(folder, Path.GetFileName(f)));
            }
            string config = Path.Combine(folder, "GameConfig.json");
            File.WriteAllText(config, editConfig(File.ReadAllText(config)));
        }
        TestGame g = new TestGame();
        Runtime.Output = g.Lines.Add;
        UnityEngine.Random.InitState(7);
        g.Player = Player.Start(folder);
        g.Player.Wait(1f);
        return g;
    }

    /// <summary>Moves a day's enemy goal near the spawn, so walkers reach the castle soon.</summary>
    static void GoalNearSpawn(int day)
    {
        LevelEnemyInfo info = LevelManager.Instance.m_activeLevels[day - 1];
        info.EnemyGoal = 6f;
        LevelManager.Instance.m_activeLevels[day - 1] = info;
    }

    static PlayerData SaveAt(int day)
    {
        return new PlayerData { levelReached = day, upgradeChosenForLevel = day - 1, hp = 20 };
    }

    static PlayerData ReadSave()
    {
        return JsonUtility.FromJson<PlayerData>(File.ReadAllText(SaveSystem.GetPath()));
    }

    static AudioSource Source(string sound)
    {
        return Array.Find(AudioManager.Instance.Config.sounds, s => s.name == sound).source;
    }

    static float MusicVolume(float setting)
    {
        AudioConfig c = AudioManager.Instance.Config;
        return Array.Find(c.sounds, s => s.name == AudioManager.Music).volume * setting * c.MusicVolumeBase;
    }

    static Enemy LiveEnemy()
    {
        return Array.Find(UnityEngine.Object.FindObjectsOfType<Enemy>(), e => e.hp > 0 && !e.IsAlly);
    }

    // Job 5: hp text and bar, wave bar and the damage vignette follow a walker reaching the castle.
    [Fact]
    public void HudFollowsCastleDamage()
    {
        TestGame g = TestGame.Start();
        GoalNearSpawn(1);
        g.Player.Click("PlayButton");
        Assert.True(g.WaitFor(() => g.Printed("ObjectiveText: Get 2 Kills. (0/2)"), 14f, 0.1f));
        Assert.True(g.Printed("WaveText: 3 / 3"));
        Assert.Equal(188f, GameplayHud.Instance.WaveBar.rectTransform.sizeDelta.x, 2);

        Assert.True(g.WaitFor(() => g.Printed("HpText: 19 / 20"), 40f, 0.1f));
        Assert.Equal(188f * 19 / 20, GameplayHud.Instance.HpBar.rectTransform.sizeDelta.x, 2);
        Assert.Equal(188f * 2 / 3, GameplayHud.Instance.WaveBar.rectTransform.sizeDelta.x, 2);
        Image vignette = WindowManager.Instance.DamageVignette;
        Assert.True(vignette.gameObject.activeSelf);
        Assert.True(vignette.color.a > 0.5f);

        Assert.True(g.WaitFor(() => g.Printed("HpText: 17 / 20"), 10f, 0.1f));
        g.Player.Wait(1.5f);
        Assert.False(vignette.gameObject.activeSelf);
        g.NoExceptions();
    }

    // Job 5: at or below 40% hp the vignette stays on after a hit's flash has faded.
    [Fact]
    public void LowHpKeepsTheVignette()
    {
        PlayerData save = SaveAt(2);
        save.hp = 4;
        TestGame g = TestGame.Start(save);
        GoalNearSpawn(2);
        g.Player.Click("ResumeButton");
        g.Player.Wait(3f);
        g.Player.Click("ContinueButton");
        Assert.True(g.WaitFor(() => g.Printed("HpText: 3 / 20"), 30f, 0.1f));
        g.Player.Wait(1.5f);
        Image vignette = WindowManager.Instance.DamageVignette;
        Assert.True(vignette.gameObject.activeSelf);
        Assert.True(vignette.color.a > 0.2f);
        g.NoExceptions();
    }

    // Job 5: the boss bar shows on a day with a boss, follows its hp and reads DEFEATED at its death.
    [Fact]
    public void BossBarFollowsTheBoss()
    {
        TestGame g = TestGame.Start();
        // The level list holds copies of the level structs: the boss goes on the copy.
        LevelEnemyInfo day1 = LevelManager.Instance.m_activeLevels[0];
        day1.BossKey = "Footman";
        LevelManager.Instance.m_activeLevels[0] = day1;
        g.Player.Click("PlayButton");
        Assert.False(GameplayHud.Instance.BossBarContainer.activeSelf);
        Assert.True(g.WaitFor(() => g.Printed("WaveText: 4 / 4"), 14f, 0.1f));
        g.WaitFor(() => LiveEnemy() != null, 10f, 0.1f);
        Assert.True(GameplayHud.Instance.BossBarContainer.activeSelf);
        Assert.Contains(g.Lines, l => l.StartsWith("BossText: ") && l.Contains(" / "));

        Assert.True(g.ShootUntil("BossText: DEFEATED", 350, 420, 4.2f, 4.8f));
        Assert.Equal(0f, GameplayHud.Instance.BossBar.rectTransform.sizeDelta.x, 2);
        g.NoExceptions();
    }

    // Job 5: hitting an ally costs hp and shows the don't-shoot text, which fades out again.
    [Fact]
    public void HittingAnAllyShowsDontShoot()
    {
        TestGame g = TestGame.Start(SaveAt(9));
        g.Player.Click("ResumeButton");
        g.Player.Wait(3f);
        g.Player.Click("ContinueButton");
        TMPro.TextMeshProUGUI text = GameplayHud.Instance.DontShootText;
        Assert.Equal(0f, text.alpha);
        // Allies change pace, so each is aimed at where it will be when the arrow comes down
        // (about 1.15 s after the drag starts, around x = 3).
        const float STEP = Player.FRAME * 6;
        var lastX = new System.Collections.Generic.Dictionary<Enemy, float>();
        for (float t = 0; t < 40f && text.alpha == 0f; t += STEP)
        {
            bool shoot = false;
            foreach (Enemy e in UnityEngine.Object.FindObjectsOfType<Enemy>())
            {
                float x = e.transform.position.x;
                if (e.IsAlly && e.hp > 0 && lastX.TryGetValue(e, out float before))
                {
                    float at = x + (x - before) / STEP * 1.15f;
                    shoot |= at > 2.8f && at < 3.2f;
                }
                lastX[e] = x;
            }
            if (shoot)
            {
                g.Player.Drag(600, 500, 350, 420);
                lastX.Clear();
            }
            g.Player.Wait(STEP);
        }
        Assert.True(text.alpha > 0f, "the don't-shoot text never showed");
        Assert.Equal("Don't shoot allies!", text.text);
        Assert.True(LevelManager.Instance.GetHp() < 20);
        Assert.True(WindowManager.Instance.DamageVignette.gameObject.activeSelf);
        g.Player.Wait(2.5f);
        Assert.Equal(0f, text.alpha);
        g.NoExceptions();
    }

    // Job 6: settings pauses, its toggles and sliders are saved on close, which unpauses.
    [Fact]
    public void SettingsPausesAndSavesOnClose()
    {
        TestGame g = TestGame.Start();
        g.Player.Click("PlayButton");
        g.Player.Wait(16f);
        Enemy e = LiveEnemy();
        Assert.NotNull(e);

        Assert.True(g.Player.Click("SettingsButton"));
        Assert.True(GameManager.Instance.IsPaused());
        Assert.True(GameplayHud.Instance.TogglePause.IsOn);
        float x = e.transform.position.x;
        g.Player.Wait(2f);
        Assert.Equal(x, e.transform.position.x);

        g.Player.Click("BloodToggle");
        g.Player.Click("InvertAimToggle");
        g.Player.Click("NextArrowToggle");
        Assert.True(g.Printed("BloodLabel: Blood: Off"));
        g.Player.Slide("MusicSlider", 0.3f);
        Assert.Equal(MusicVolume(0.3f), Source(AudioManager.Music).volume, 3);
        g.Player.Slide("SfxSlider", 0.5f);
        Assert.Equal(0.5f, AudioManager.Instance.SfxVolume);
        Assert.True(ReadSave().ShowBlood);

        Assert.True(g.Player.Click("CloseButton"));
        Assert.False(GameManager.Instance.IsPaused());
        Assert.False(GameplayHud.Instance.TogglePause.IsOn);
        PlayerData saved = ReadSave();
        Assert.False(saved.ShowBlood);
        Assert.True(saved.InvertAim);
        Assert.True(saved.ShowNextArrowOnTower);
        Assert.Equal(0.3f, saved.MusicVolume, 3);
        Assert.Equal(0.5f, saved.SfxVolume, 3);
        g.Player.Wait(1f);
        Assert.NotEqual(x, e.transform.position.x);
        g.NoExceptions();
    }

    // Job 6: the HUD's sound toggle mutes music and effects and is saved; its pause toggle pauses.
    [Fact]
    public void HudSoundAndPauseToggles()
    {
        TestGame g = TestGame.Start();
        Assert.True(Source(AudioManager.Music).isPlaying);
        Assert.Equal(MusicVolume(1f), Source(AudioManager.Music).volume, 3);
        g.Player.Click("PlayButton");
        g.Player.Wait(14f);

        g.Player.Click("SoundToggle");
        Assert.Equal(0f, Source(AudioManager.Music).volume);
        Assert.False(ReadSave().SoundOn);
        AudioManager.Click();
        Assert.Equal(0f, Source(AudioManager.UI_GenericClick).volume);

        g.Player.Click("SoundToggle");
        Assert.Equal(MusicVolume(1f), Source(AudioManager.Music).volume, 3);
        Assert.True(ReadSave().SoundOn);
        AudioManager.Click();
        Assert.True(Source(AudioManager.UI_GenericClick).volume > 0f);

        g.Player.Click("PauseToggle");
        Assert.True(GameManager.Instance.IsPaused());
        Assert.Equal(0f, Time.timeScale);
        Assert.True(GameplayHud.Instance.PauseBlocker.activeSelf);
        g.Player.Click("PauseToggle");
        Assert.False(GameManager.Instance.IsPaused());
        Assert.Equal(1f, Time.timeScale);
        Assert.False(GameplayHud.Instance.PauseBlocker.activeSelf);
        g.NoExceptions();
    }

    // Job 6: saved settings apply from the start: sound off keeps the music silent, the volumes hold.
    [Fact]
    public void SavedSoundOffMutesMusicFromTheStart()
    {
        PlayerData save = SaveAt(1);
        save.SoundOn = false;
        save.MusicVolume = 0.4f;
        TestGame g = TestGame.Start(save);
        Assert.True(Source(AudioManager.Music).isPlaying);
        Assert.Equal(0f, Source(AudioManager.Music).volume);
        Assert.False(GameplayHud.Instance.ToggleSound.IsOn);

        // The music slider moved with the sound off keeps the music silent until the sound is on.
        g.Player.Click("SettingsButton");
        g.Player.Slide("MusicSlider", 0.8f);
        Assert.Equal(0f, Source(AudioManager.Music).volume);
        g.Player.Click("CloseButton");
        g.Player.Click("SoundToggle");
        Assert.Equal(MusicVolume(0.8f), Source(AudioManager.Music).volume, 3);
        g.NoExceptions();
    }

    // Job 14: a music track that the sound config lacks is warned of, and music plays on the next request.
    [Fact]
    public void UnknownMusicTrackIsWarnedOfAndMusicPlaysAgain()
    {
        TestGame g = TestGame.Start();
        AudioManager.Instance.PlayMusicTrack("NoSuchTrack");
        Assert.Contains("Sound with name NoSuchTrack not found.", g.Lines);
        Assert.False(Source(AudioManager.Music).isPlaying);
        AudioManager.PlayBattleMusic();
        Assert.True(Source(AudioManager.Music).isPlaying);
        g.NoExceptions();
    }

    // Job 7: on the day the ad settings pick, the interstitial loads, opens and closes, and play goes on.
    [Fact]
    public void InterstitialOnAPickedDay()
    {
        TestGame g = TestGame.Start(SaveAt(4));
        g.Player.Click("ResumeButton");
        g.Player.Wait(3f);
        int loaded = g.Lines.IndexOf("HandleAdLoaded event received");
        int opened = g.Lines.IndexOf("HandleAdOpened event received");
        int closed = g.Lines.IndexOf("HandleAdClosed event received");
        Assert.True(loaded >= 0 && loaded < opened && opened < closed);
        g.Player.Click("ContinueButton");
        Assert.True(g.WaitFor(() => g.Printed("WaveNameText: Bowmen"), 16f, 0.1f));
        g.NoExceptions();
    }

    // Job 7: days before AdMinLevel and days off the frequency get no ad.
    [Theory]
    [InlineData(3)]
    [InlineData(5)]
    public void NoInterstitialOnOtherDays(int day)
    {
        TestGame g = TestGame.Start(SaveAt(day));
        g.Player.Click("ResumeButton");
        g.Player.Wait(3f);
        Assert.True(g.Printed("LevelText: Day " + day));
        Assert.DoesNotContain(g.Lines, l => l.StartsWith("HandleAd"));
        g.NoExceptions();
    }

    // Job 8: no file gives a fresh game; Play writes the JSON save, which the next start reads.
    [Fact]
    public void SaveIsWrittenAndReadAtTheNextStart()
    {
        TestGame g = TestGame.Start();
        Assert.False(File.Exists(SaveSystem.GetPath()));
        Assert.Equal(1, GameManager.Instance.PlayerData.levelReached);
        Assert.True(GameManager.Instance.PlayerData.SoundOn);
        g.Player.Click("PlayButton");
        g.Player.Click("SoundToggle");
        string json = File.ReadAllText(SaveSystem.GetPath());
        Assert.StartsWith("{\"MusicVolume\":1,\"SfxVolume\":1,\"ShowBlood\":true,\"SoundOn\":false,", json);
        Assert.Contains("\"hp\":20", json);

        Runtime.Output = g.Lines.Add;
        g.Player = Player.Start();
        g.Player.Wait(1f);
        Assert.False(GameManager.Instance.PlayerData.SoundOn);
        Assert.Equal(20, GameManager.Instance.PlayerData.hp);
        Assert.False(GameplayHud.Instance.ToggleSound.IsOn);
        g.NoExceptions();
    }

    // Job 8: a save that does not parse is logged and gives a fresh game.
    [Fact]
    public void UnparsableSaveIsLoggedAndFresh()
    {
        TestGame g = StartWith("{ \"levelReached\": 5, oops");
        Assert.Contains(g.Lines, l => l.StartsWith("Failed to load: "));
        Assert.True(g.Printed("MenuDayText: Day 1"));
        Assert.Equal(1, GameManager.Instance.PlayerData.levelReached);
        Assert.NotNull(GameManager.Instance.PlayerData.upgrades);
        Assert.Null(Player.Find("ResumeButton"));
        g.NoExceptions();
    }

    // Job 9: CampaignStartLevel above 1 fast-forwards a fresh save, which then resumes at that day.
    [Fact]
    public void CampaignStartLevelFastForwardsAFreshSave()
    {
        TestGame g = StartWith(null, c => c.Replace("\"CampaignStartLevel\": 1,", "\"CampaignStartLevel\": 5,"));
        Assert.True(g.Printed("Total Upgrades applied: 4"));
        Assert.True(g.Printed("MenuDayText: Day 5"));
        PlayerData saved = ReadSave();
        Assert.Equal(5, saved.levelReached);
        Assert.Equal(4, saved.upgradeChosenForLevel);
        Assert.Equal(20, saved.hp);
        Assert.NotEmpty(saved.upgrades);

        g.Player.Click("ResumeButton");
        g.Player.Wait(3f);
        g.Player.Click("ContinueButton");
        Assert.True(g.WaitFor(() => g.Printed("ObjectiveText: Cause enemy to misfire. (0/1)"), 10f, 0.1f));
        Assert.Equal(20, LevelManager.Instance.GetHp());
        Assert.Equal(saved.upgrades.Count, UpgradeManager.Instance.Upgrades.Count);
        g.NoExceptions();
    }

    // Job 9: Challenge, Zoo and Test modes play their own list with their test upgrades.
    [Theory]
    [InlineData(1, "Day 8", 6)]
    [InlineData(2, "Day 5", 5)]
    [InlineData(3, "Day 3", 3)]
    public void LevelModesPlayTheirList(int mode, string day, int upgrades)
    {
        TestGame g = StartWith(null, c => c.Replace("\"levelMode\": 0,", "\"levelMode\": " + mode + ","));
        Assert.Null(Player.Find("ResumeButton"));
        g.Player.Click("PlayButton");
        g.Player.Wait(3f);
        Assert.True(g.Printed("LevelText: " + day));
        Player.Find("ContinueButton")?.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.True(g.WaitFor(() => g.Printed("Total Upgrades applied: " + upgrades), 14f, 0.1f));
        Assert.Equal(1, ReadSave().levelReached);
        Assert.Empty(ReadSave().upgrades);
        g.NoExceptions();
    }
}
