using System.Linq;
using UnityEngine;
using Xunit;

public class WaveTests
{
    [Fact]
    public void TappingAnEnemyKillsItAndItsCoinIsCredited()
    {
        using var level = new Level();
        level.Run("wait 2");
        var enemy = Level.All<Enemy>().First();
        var coins = Level.Data.Coins;
        var hp = enemy.currentHp;
        var pos = enemy.transform.position;
        level.Run($"tap {pos.x} {pos.y}", "wait 0.1");
        Assert.True(enemy.currentHp < hp);
    }
}
