using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game as the start does (its own assets, scene, prefabs and loop) with a fresh HOME,
/// and keeps every printed line.
/// </summary>
public class TestGame
{
    public readonly List<string> Lines = new List<string>();
    public Player Player;

    public static string FreshHome()
    {
        string home = Path.Combine(Path.GetTempPath(), "archery-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("HOME", home);
        return home;
    }

    /// <summary>A fresh HOME, then the start; an optional save is written first.</summary>
    public static TestGame Start(PlayerData save = null)
    {
        FreshHome();
        if (save != null)
        {
            File.WriteAllText(SaveSystem.GetPath(), JsonUtility.ToJson(save));
        }
        TestGame g = new TestGame();
        Runtime.Output = g.Lines.Add;
        UnityEngine.Random.InitState(7);
        g.Player = Player.Start();
        g.Player.Wait(1f);
        return g;
    }

    public bool Printed(string line) => Lines.Contains(line);

    /// <summary>Runs the loop a step at a time until the condition holds or the time runs out.</summary>
    public bool WaitFor(Func<bool> done, float seconds, float step = Player.FRAME)
    {
        for (float t = 0; t < seconds; t += step)
        {
            if (done())
            {
                return true;
            }
            Player.Wait(step);
        }
        return done();
    }

    /// <summary>
    /// Shoots with the same drag each time a live enemy walks into the band of x where that shot
    /// meets it, until the line is printed or the time runs out.
    /// </summary>
    public bool ShootUntil(string line, float x2, float y2, float minX, float maxX, float seconds = 40f)
    {
        for (float t = 0; t < seconds && !Printed(line); t += Player.FRAME * 6)
        {
            foreach (Enemy e in UnityEngine.Object.FindObjectsOfType<Enemy>())
            {
                float x = e.transform.position.x;
                if (e.hp > 0 && x > minX && x < maxX)
                {
                    Player.Drag(600, 500, x2, y2);
                    break;
                }
            }
            Player.Wait(Player.FRAME * 6);
        }
        return Printed(line);
    }

    public void NoExceptions()
    {
        foreach (string l in Lines)
        {
            if (l.Contains("Exception"))
            {
                throw new Exception("the game threw: " + l);
            }
        }
    }
}
