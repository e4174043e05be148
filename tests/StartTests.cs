/*
 * Plays one session from the menu to the first wave change, checking the printed UI texts for the
 * day, the wave and the kill objective.
 */
using Xunit;

/// <summary>
/// xUnit runs the tests that share this collection one at a time, never in parallel.
/// </summary>
[Collection("Engine")]
public class StartTests
{
    [Fact]
    public void PlayThenAShotKillsAnEnemyOnDayOne()
    {
        TestGame g = TestGame.Start();
        Assert.True(g.Printed("MenuDayText: Day 1"));

        Assert.True(g.Player.Click("PlayButton"));
        g.Player.Wait(14f);
        Assert.True(g.Printed("LevelText: Day 1"));

        Assert.True(g.ShootUntil("WaveText: 2 / 3", 350, 420, 4.2f, 4.8f));
        Assert.Contains("ObjectiveText: Get 2 Kills. (1/2)", g.Lines);
        g.NoExceptions();
    }
}
