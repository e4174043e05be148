using System;

/// <summary>
/// The start: loads the assets, builds the scene and the prefabs, then runs the player loop on the
/// player's commands read from standard input.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Player player = Player.Start();
        player.Run(Console.In);
    }
}
