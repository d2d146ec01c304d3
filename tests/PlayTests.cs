// Level1 played through: loading, waves, tapping, tap skills, coins and gems, special enemies,
// placing towers and towers fighting; the settings formulas.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class PlayTests
{
    /// <summary>
    /// Formatted with the invariant culture, so a position such as 1.5 is written with a point
    /// under any current culture.
    /// </summary>
    static string Tap(Component c) => FormattableString.Invariant($"tap {c.transform.position.x} {c.transform.position.y}");
    static long Hp(Enemy e) => (long)e.currentHp;
    // Nearest the chest first.
    static Enemy[] Enemies => Level.All<Enemy>().OrderBy(e => e.GetDistanceToChest()).ToArray();

    // A skill at a level, with its value at that level (100: a certain chance).
    static void Skill(string name, int level, float value)
    {
        var s = Level.Data.GetSkill(name);
        s.level = level;
        // Only the entry for the given level is overwritten. Tests switch a skill off again by
        // passing level 0 with value 0.
        s.values[level] = value;
        // Called after the change so the tap damage manager works from the new skill values on the
        // next tap.
        Level.Game.tapDamageManager.UpdateTapData();
    }

    [Fact]
    public void GameStartShowsLoadingThenLevel1()
    {
        using var level = new Level();
        SceneManager.LoadScene("GameStart");
        var shown = new List<string>();
        // Steps single frames, at most 60, until level1 is active. Each frame it records the
        // loading text of a GameStart that still exists; the truth test skips one whose Unity bool
        // check is false, as for a destroyed object.
        for (int i = 0; i < 60 && SceneManager.GetActiveScene().name != "level1"; i++)
        {
            Player.Frame();
            if (Level.Find<GameStart>() is GameStart start && start)
                shown.Add(start.loadingText.text);
        }
        Assert.Contains("Loading 30%", shown);
        // One more second of play is enough for the first enemies of level1 to appear.
        level.Run("wait 1");
        Assert.NotEmpty(Level.All<Enemy>());
    }

    [Fact]
    public void EnemiesWalkTheWaypointsAndAClearedWaveStartsTheNext()
    {
        using var level = new Level();
        // After 8 seconds five enemies are out. Nearest the chest first, the leader stands at y =
        // 3 with its skin mirrored (negative x scale), while the last one's is not.
        level.Run("wait 8");
        var e = Enemies;
        Assert.Equal(5, e.Length);
        Assert.Equal(3f, e[0].transform.position.y, 0.1f);
        Assert.True(e[0].skin.transform.localScale.x < 0 && e[4].skin.transform.localScale.x > 0);
        // Wave 1 enemies have 30 hit points, so damage 1000 kills each in one tap. Up to 20 taps
        // on whichever enemy leads clear the wave.
        Level.Game.tapDamageManager.damage = 1000;
        for (int i = 0; i < 20 && Enemies.Length > 0; i++)
            level.Run(Tap(Enemies[0]));
        level.Run("wait 0.1");
        Assert.Equal(2, Level.Data.WaveLevel);
        Assert.Equal("Wave complete!", Level.Text("WaveCompletePopupText"));
        level.Run("wait 3.5");
        Assert.NotEmpty(Enemies);
        // Wave 2 hit points are 38 (see the settings test), scaled by each enemy's hpPercentage in
        // whole numbers: at 50 an enemy would have 38 × 50 / 100 = 19.
        Assert.All(Enemies, x => Assert.Equal(38 * (long)x.hpPercentage / 100, Hp(x)));
        Assert.Equal("2", Level.Text("WaveText"));
    }

    [Fact]
    public void AnEnemyReachingTheEndFailsTheWaveWhichRestarts()
    {
        using var level = new Level();
        Level.Game.tapDamageManager.damage = 1000;
        // Waits in 0.1 s steps, at most 200, until the leading enemy is below y = -1. Killing it
        // then is counted as a last-second save.
        for (int i = 0; i < 200 && !(Enemies.FirstOrDefault()?.transform.position.y < -1); i++)
            level.Run("wait 0.1");
        level.Run(Tap(Enemies[0]), "wait 0.1");
        Assert.Equal(1, (long)Level.Data.GetAchievementValue("lastSecondSave"));
        // The remaining enemies are not tapped, so the wave fails. Only the one tapped kill
        // counts, and the wave bar text reads 0.
        level.Run("wait 2.5");
        Assert.Equal("Wave failed!", Level.Text("WaveFailedPopupText"));
        Assert.Equal(1, (long)Level.Data.GetAchievementValue("enemiesKilled"));
        Assert.Equal("0", Level.Text("WaveHP"));
        Assert.Empty(Enemies);
        Assert.Equal(1, (long)Level.Data.GetAchievementValue("lastSecondSave"));
        // Three seconds later enemies spawn again, still on level 1.
        level.Run("wait 3");
        Assert.NotEmpty(Enemies);
        Assert.Equal(1, Level.Game.currentLevel);
    }

    [Fact]
    public void ABossWaveHasOneBossAndItsGemEnemyWithBossRewards()
    {
        using var level = new Level();
        // The wave is stored first, and the restart makes level1 load wave 15. That wave holds
        // just two enemies: the boss and the gem spawner.
        Level.Data.WaveLevel = 15;
        level.Restart();
        level.Run("wait 2");
        var s = Scenes.settings;
        var boss = Enemies.Single(e => e.boss);
        var crab = Enemies.Single(e => e.gemSpawner);
        Assert.Equal(2, Enemies.Length);
        Assert.Equal(s.GetHpValueForLevel(15) * 10, boss.maxHp);
        // Tap damage equal to the boss's full hit points kills each of the two with one tap.
        Level.Game.tapDamageManager.damage = boss.maxHp;
        var coins = Level.Data.Coins;
        level.Run(Tap(boss), Tap(crab), "wait 3");
        // Coins rise by 20 times the wave 15 enemy reward, and the gem spawner's gem takes rubies
        // from 300 to 301. The cleared boss wave advances to wave 16.
        Assert.Equal(coins + s.GetEnemyReward(15) * 20, Level.Data.Coins);
        Assert.Equal(301, (long)Level.Data.Rubies);
        Assert.Equal(16, Level.Data.WaveLevel);
    }

    [Fact]
    public void TappingAnEnemyShowsDamageAndItsKillPaysACoin()
    {
        using var level = new Level();
        level.Run("wait 1");
        // Tap damage 10 on 30 hit points leaves 20, and both the enemy's bar and the wave bar
        // shrink.
        var e = Enemies[0];
        var shown = level.Run(Tap(e), "wait 0.1", "show");
        Assert.Contains("DamageTextLabel: 10", shown);
        Assert.Equal(20, Hp(e));
        Assert.Equal(0.66f, e.healthBar.blood.transform.localScale.x, 0.001f);
        Assert.True(Level.Game.waveHealthBar.blood.transform.localScale.x < 1);
        // Two more taps of 10 take the last 20. The dropped coin adds its 5 within 2.5 s: 200 + 5
        // = 205.
        level.Run(Tap(e), Tap(e), "wait 0.1");
        Assert.False(e.gameObject.activeSelf);
        Assert.Single(Level.All<CoinController>());
        level.Run("wait 2.5");
        Assert.Equal(205, (long)Level.Data.Coins);
        Assert.Equal("205", Level.Text("CoinsText"));
        // The texts' clips end a second after they are shown and send them back to their pools.
        Assert.Contains("GoldTextLabel: +5", level.Run("show"));
        Assert.DoesNotContain("TextLabel", level.Run("wait 1", "show"));
    }

    [Fact]
    public void CriticalBonusAndShadowComboRaiseTapDamage()
    {
        using var level = new Level();
        // A certain 200% critical, a 10% bonus and a certain shadow combo. The shown 22 matches 10
        // × 1.1 × 2 and leaves 30 − 22 = 8; the enemy then dies within 0.2 s with no further tap.
        Skill("criticalChance", 1, 100);
        Skill("criticalDamage", 1, 200);
        Skill("bonusDamage", 1, 10);
        Skill("shadowCombo", 1, 100);
        level.Run("wait 1");
        var e = Enemies[0];
        Assert.Contains("DamageTextLabel: 22!", level.Run(Tap(e), "wait 0.1", "show"));
        Assert.Equal(8, Hp(e));
        level.Run("wait 0.2");
        Assert.False(e.gameObject.activeSelf);
    }

    [Fact]
    public void PenetrationHitsOverlappingEnemiesAndEachKeepsItsFieryStreak()
    {
        using var level = new Level();
        // The second enemy is moved onto the first, so with penetration both sit under the same
        // tap point and both take each of the two taps.
        Skill("penetration", 1, 2);
        Skill("fieryFingers", 1, 10);
        level.Run("wait 3");
        var e = Enemies.Take(2).ToArray();
        e[1].transform.position = e[0].transform.position;
        level.Run(Tap(e[0]), "wait 0.1", Tap(e[0]), "wait 0.1");
        // Each enemy keeps its own consecutiveTaps count, and both end at the same hit points.
        Assert.All(e, x => Assert.Equal(1, x.consecutiveTaps));
        Assert.Equal(new long[] { 9, 9 }, e.Select(Hp));
    }

    [Fact]
    public void ColdFingersKnockbackStunAndTeleportMoveTheTappedEnemy()
    {
        using var level = new Level();
        // Damage 1 keeps the enemy alive through every tap below. Each skill is switched off with
        // level 0 before the next one is tried.
        Level.Game.tapDamageManager.damage = 1;
        level.Run("wait 2");
        var e = Enemies[0];
        Skill("coldFingers", 1, 100);
        level.Run(Tap(e), "wait 0.1");
        // Cold fingers tints the skin half red. Over the next second the enemy moves 0.75 along x.
        Assert.Equal(0.5f, e.skin.GetComponent<SpriteRenderer>().color.r);
        var x = e.transform.position.x;
        level.Run("wait 1");
        Assert.Equal(x + 0.75f, e.transform.position.x, 0.05f);
        Skill("coldFingers", 0, 0);
        Skill("knockback", 1, 100);
        x = e.transform.position.x;
        level.Run(Tap(e));
        // Knockback pushes the enemy 1 back along x at once, with no wait.
        Assert.Equal(x - 1, e.transform.position.x, 0.1f);
        Skill("knockback", 0, 0);
        Skill("stun", 1, 100);
        level.Run(Tap(e), "wait 0.1");
        x = e.transform.position.x;
        // Stunned, the enemy stays put for 1.5 s while a StunController exists.
        level.Run("wait 1.5");
        Assert.Equal(x, e.transform.position.x);
        Assert.NotNull(Level.Find<StunController>());
        Skill("stun", 0, 0);
        Skill("teleportation", 1, 100);
        level.Run(Tap(e));
        // Teleportation puts the enemy at (-5, 6, 0) at once. Its TeleportController is gone a
        // second later.
        Assert.Equal(new Vector3(-5, 6, 0), e.transform.position);
        Assert.NotNull(Level.Find<TeleportController>());
        level.Run("wait 1");
        Assert.Null(Level.Find<TeleportController>());
    }

    [Fact]
    public void ThievesDropACoinAndAGemThatFlyAtOnceWhenTapped()
    {
        using var level = new Level();
        Skill("coinThief", 1, 100);
        Skill("diamondThief", 1, 100);
        level.Run("wait 1");
        // With both thieves certain, the tap drops a coin and a gem that are not collected on
        // their own: coins are still 200 a second later.
        level.Run(Tap(Enemies[0]), "wait 1");
        Assert.Equal(200, (long)Level.Data.Coins);
        // Tapping the coin collects it and the gem together, giving coins 205 and rubies 301. The
        // gem counter text shows 301 a second later.
        var shown = level.Run(Tap(Level.Find<CoinController>()), "wait 0.3", "show");
        Assert.Contains("GoldTextLabel: +5", shown);
        Assert.Equal(205, (long)Level.Data.Coins);
        Assert.Equal(301, (long)Level.Data.Rubies);
        Assert.Contains("GemsText: 301", level.Run("wait 1", "show"));
    }

    [Fact]
    public void BloonSpawnsItsReplacementCentaurSlowsPerHitAndAGhostDiesForACoin()
    {
        using var level = new Level();
        Level.Data.WaveLevel = 4;
        // Wave 4 with seed 3 spawns a centaur, a bloon and a ghost, which the test finds by type.
        level.Restart(3);
        level.Run("wait 4");
        var centaur = Level.Find<CentaurController>();
        var bloon = Enemies.OfType<BloonController>().First();
        var ghost = Level.Find<GhostController>();
        var tap = Level.Game.tapDamageManager;
        tap.damage = 1;
        // Two taps of damage 1 slow the centaur to 2.1.
        level.Run(Tap(centaur), Tap(centaur));
        Assert.Equal(2.1f, centaur.speed, 0.001f);
        tap.damage = 1000;
        var at = bloon.transform.position;
        // The killed bloon leaves a BloonBlue within 0.3 of its spot, with 40% of wave 4 hit
        // points, counted among the wave's spawned enemies.
        level.Run(Tap(bloon), "wait 0.1");
        var blue = Enemies.Single(e => e.enemyName == "BloonBlue");
        Assert.True(Vector3.Distance(at, blue.transform.position) < 0.3f);
        Assert.Equal(Scenes.settings.GetHpValueForLevel(4) * 40 / 100, blue.currentHp);
        Assert.Contains(blue, Level.Game.currentSpawnedEnemies);
        // The ghost dies in one tap and drops one coin.
        level.Run(Tap(ghost), "wait 0.1");
        Assert.False(ghost.gameObject.activeSelf);
        Assert.Single(Level.All<CoinController>());
    }

    [Fact]
    public void ATowerDraggedOntoAFreeCellCostsItsPriceAndMissesCostNothing()
    {
        using var level = new Level();
        // The cannon dropped at (0, 4.5) lands in Cell10 for 100 of the 200 coins, and the
        // Watchtower image is dimmed to half alpha.
        level.Run("click TowersButton", "drag CannonButton 0 4.5");
        var cannon = Level.Find<Tower>();
        Assert.Equal("Cell10", cannon.transform.parent.name);
        Assert.Equal(1, cannon.towerLevel);
        Assert.Equal(100, (long)Level.Data.Coins);
        Assert.Equal(0.5f, Level.Named<Image>("WatchtowerImage").color.a);
        // None of these places a tower or costs coins: the Watchtower with 100 coins left, a
        // cannon on the taken Cell10, and a cannon at (4, -9).
        level.Run("drag WatchtowerButton -1.5 4.5", "drag CannonButton 0 4.5", "drag CannonButton 4 -9");
        Assert.Single(Level.All<Tower>());
        Assert.Equal(100, (long)Level.Data.Coins);
    }

    [Fact]
    public void ACannonShootsTheEnemyNearestTheChestAndSkipsImmuneOnes()
    {
        using var level = new Level();
        Level.Data.Coins = 250;
        // Waits in 0.05 s steps, at most 100, until the leading enemy is past x = -0.3.
        for (int i = 0; i < 100 && !(Enemies.FirstOrDefault()?.transform.position.x > -0.3f); i++)
            level.Run("wait 0.05");
        // The tower screen is opened for the drop and clicked again, since the game is paused
        // while that screen is open. After 1.35 s the cannon has taken 5 from the enemy nearest
        // the chest (30 → 25) and turned its rotating part.
        level.Run("click TowersButton", "drag CannonButton 0 4.5", "click TowersButton", "wait 1.35");
        var e = Enemies;
        Assert.Equal(new long[] { 25, 30, 30 }, e.Take(3).Select(Hp));
        Assert.NotEqual(Quaternion.identity, Level.Find<Tower>().rotatingPart.transform.rotation);
        // Every other enemy immune to the cannon's damage, the rest flying: the cannon finds none.
        var seen = new List<Enemy>();
        // For 2 s each newly seen enemy is made, in turn, immune to physical damage or targetable
        // only from the air. This happens at the start of every 0.1 s step, and no hit points
        // change.
        for (int t = 0; t < 20; t++, level.Run("wait 0.1"))
            foreach (var x in Enemies.Except(seen))
            {
                if (seen.Count % 2 == 0) x.immuneTo = Towers.DamageType.Physical; else x.targetedBy = Towers.TargetType.Air;
                seen.Add(x);
            }
        Assert.Equal(new long[] { 25, 30, 30, 30, 30 }, seen.Select(Hp));
        // The Watchtower (magical, air and ground) shoots one with frost.
        level.Run("click TowersButton", "drag WatchtowerButton -1.5 4.5", "click TowersButton", "wait 1.35");
        // The tint check is needed because the cannon's earlier target also sits at 25.
        Assert.Single(seen, x => Hp(x) == 25 && x.skin.GetComponent<SpriteRenderer>().color.r == 0.5f);
    }

    [Fact]
    public void SettingsFormulasAndBossRewardGiveTheKnownValues()
    {
        using var level = new Level();
        var s = Scenes.settings;
        // Hit points are 30, 38, 49 for levels 1 to 3, rewards are 5, 6, 7, and tap damage is 10
        // at both levels 0 and 1.
        Assert.Equal(new long[] { 30, 38, 49 }, new long[] { 1, 2, 3 }.Select(l => (long)s.GetHpValueForLevel(l)));
        Assert.Equal(new long[] { 5, 6, 7 }, new long[] { 1, 2, 3 }.Select(l => (long)s.GetEnemyReward(l)));
        Assert.Equal(new long[] { 10, 10, 12, 14 }, new long[] { 0, 1, 2, 3 }.Select(l => (long)s.GetDamageForLevel(l)));
        // At level 10 the reward is multiplied by ten (7 → 70); at level 11 it is left as it is.
        Level.Game.currentLevel = 10;
        Assert.Equal(70, (long)Level.Game.GetAdjustedReward(7));
        Level.Game.currentLevel = 11;
        Assert.Equal(7, (long)Level.Game.GetAdjustedReward(7));
    }
}
