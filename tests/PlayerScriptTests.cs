using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PlayerScriptTests
{
    /// <summary>The example's level, on a first try (the stored shrink speed reset).</summary>
    internal static Scenes.Level Level()
    {
        PlayerPrefs.DeleteAll();
        return Scenes.BuildLevel(File.ReadAllText("level.xml"));
    }

    [Fact]
    public void MinDistIsTheDistanceToTheNearestWall()
    {
        Scenes.Level level = Level();
        // East wall's inner face at x = 2.95, south wall's at z = -2.95.
        level.player.transform.position = new Vector3(2, 1, -1);
        Host.Frame(0);
        Assert.Equal(0.95f, level.player.minDist, 3);

        level.player.transform.position = new Vector3(-1, 1, -2.5f);
        Host.Frame(0);
        Assert.Equal(0.45f, level.player.minDist, 3);
    }

    [Fact]
    public void WallsReachingThePlayerSendPlayerDeathWallOnce()
    {
        Scenes.Level level = Level();
        float before = level.player.minDist;
        while (Fabric.EventManager.Instance.posted.Count == 0)
        {
            before = level.player.minDist;
            Host.Frame(0.1f);
        }
        // Death comes in the frame the walls get within the controller's radius (0.5).
        Assert.True(before >= 0.5f && level.player.minDist < 0.5f);
        for (int i = 0; i < 50; i++)
        {
            Host.Frame(0.1f);
        }
        Assert.Equal(new[] { "SceneChange on Player" }, Fabric.EventManager.Instance.posted);
        Assert.Equal(new[] { "0" }, Host.LevelRequests);
    }
}
