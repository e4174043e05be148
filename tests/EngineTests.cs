/*
 * Starts a game, spawns a boulder six units up after the play delay, and checks that within four
 * seconds it comes to rest just above the ground.
 */
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class EngineTests
{
    [Fact]
    public void ABoulderDroppedOnTheGroundComesToRestOnIt()
    {
        TestGame g = TestGame.Start();
        g.Player.Click("PlayButton");
        g.Player.Wait(3f);

        Boulder boulder = GameManager.Instance.SpawnBoulder(GameManager.Instance.LAYER_BOULDER_TRIGGER, new Vector3(0f, 6f, 0f), 0.4f, Vector3.zero, 0f);
        Assert.False(boulder.IsResting());
        g.Player.Wait(4f);

        Assert.True(boulder.IsResting());
        // Casting down from y 9 at the boulder's x against the ground layer finds the ground
        // directly below it, so the gap must fall between 0.3 and 0.5.
        RaycastHit2D ground = Physics2D.Raycast(new Vector2(boulder.transform.position.x, 9f), Vector2.down, 20f, GameManager.Instance.LayerMask_Ground);
        Assert.InRange(boulder.transform.position.y - ground.point.y, 0.3f, 0.5f);
        g.NoExceptions();
    }
}
