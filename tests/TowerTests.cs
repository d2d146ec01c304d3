/*
 * Drives a level through scripted input commands such as clicks, drags, taps, pointer down/move/up
 * and waits. It checks tower panels, upgrades, selling, dragging, targeting, skills and coin packs
 * through UI texts, game state and the GameEvent names in each command's output. Each test builds
 * its own Level in a using block, so it is disposed when the test ends. Coin and ruby balances in
 * Level.Data are set directly to reach cases that the starting balance cannot reach. Restart
 * reloads the level, so tests can check what is kept: tower cells, sold towers and tap damage
 * upgrades.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TowerPanelTests
{
    /// <summary>
    /// Drags the shop button for kind to the world point at, then looks up the spawned tower by its
    /// Unity clone name.
    /// </summary>
    static Tower Place(Level level, string kind, string at)
    {
        level.Run("drag " + kind + "Button " + at);
        return Level.Named<Tower>(kind + "(Clone)");
    }

    /// <summary>
    /// Returns the grid coordinates of the Cell the tower sits under; in these tests world x -1.5,
    /// 0 and 1.5 map to cell x 0, 1 and 2, and world y 1.5 maps to cell y 1.
    /// </summary>
    static (int, int) CellOf(Tower t)
    {
        var c = t.GetComponentInParent<Cell>();
        return (c.x, c.y);
    }

    [Fact]
    public void SelectingATowerShowsItsPanelAndCyclesModeAndTargetType()
    {
        using var level = new Level();
        level.Run("click TowersButton");
        var tower = Place(level, "Watchtower", "0 1.5");
        var output = level.Run("click PropertiesButton");
        Assert.Contains("GameEvent ShowTowerProperties", output);
        Assert.Equal("Level 1", Level.Text("TowerLevel"));
        Assert.Equal("5", Level.Text("TowerDamage"));
        Assert.Equal("First Enemy", Level.Text("ModeText"));
        Assert.Equal("ground & air", Level.Text("TargetTypeButtonText"));
        // The tower is not interactable while its properties panel is open, and becomes
        // interactable again once the panel closes.
        Assert.False(tower.interactable);
        // Four clicks go round the whole mode cycle back to First Enemy; the extra click after the
        // loop shows that the tower's own field changes, not just the label.
        foreach (var mode in new[] { "Last Enemy", "Highest Hp", "Lowest Hp", "First Enemy" })
        {
            level.Run("click TargetingModeButton");
            Assert.Equal(mode, Level.Text("ModeText"));
        }
        level.Run("click TargetingModeButton");
        Assert.Equal(Towers.TargetingMode.LastEnemy, tower.targetingMode);
        // Starting from ground & air, the type cycles to air, ground, ground & air, so the fourth
        // click lands on air again.
        foreach (var type in new[] { "air", "ground", "ground & air", "air" })
        {
            level.Run("click TargetTypeButton");
            Assert.Equal(type, Level.Text("TargetingText"));
        }
        Assert.Equal(Towers.TargetType.Air, tower.targetType);
        level.Run("click ClosePropertiesButton");
        Assert.True(tower.interactable);
        // After closing, no text named ModeText is left among the level's texts.
        Assert.DoesNotContain(Level.All<TMPro.TMP_Text>(), t => t.name == "ModeText");
    }

    [Fact]
    public void UpgradingX1AndX10PaysTheNextLevelsCostsOrSaysNotEnoughCoins()
    {
        using var level = new Level();
        level.Run("click TowersButton");
        var tower = Place(level, "Cannon", "0 1.5");
        level.Run("click PropertiesButton", "click UpgradeButton");
        Assert.Equal("120", Level.Text("UpgradeCost"));
        Assert.Equal("2.7K", Level.Text("UpgradeCostX10"));
        Assert.Equal("+1", Level.Text("UpgradeDamagePlus"));
        // With the 100 coins left after placing the cannon, the 120 cost for level 2 falls short,
        // so the level and the balance both stay as they were.
        Assert.Contains("GameEvent ShowNotEnoughCoins", level.Run("click UpgradeX1Button"));
        Assert.Equal(1, tower.towerLevel);
        Assert.Equal(100, (long)Level.Data.Coins);

        // 3000 coins cover one 120 upgrade and leave 2880; level 2 then shows damage 6 and a next
        // cost of 143.
        Level.Data.Coins = 3000;
        level.Run("click UpgradeX1Button");
        Assert.Equal(2880, (long)Level.Data.Coins);
        Assert.Equal(2, tower.towerLevel);
        Assert.Equal("Level 2", Level.Text("UpgradeTowerName"));
        Assert.Equal("6", Level.Text("UpgradeDamage"));
        Assert.Equal("143", Level.Text("UpgradeCost"));
        // The X10 view shows the gains over ten levels: damage 6 plus 17 gives the 23 checked
        // after the upgrade.
        level.Run("click ShowX10Button");
        Assert.Equal("+17", Level.Text("UpgradeDamagePlus"));
        Assert.Equal("+500", Level.Text("UpgradeRangePlus"));

        // Ten levels from 2 cost 3206, more than the 2880 left.
        Assert.Contains("GameEvent ShowNotEnoughCoins", level.Run("click UpgradeX10Button"));
        Assert.Equal(2, tower.towerLevel);
        // Giving exactly the ten-level cost leaves 0 coins and takes the tower from level 2 to
        // level 12.
        Level.Data.Coins = 3206;
        level.Run("click UpgradeX10Button");
        Assert.Equal(0, (long)Level.Data.Coins);
        Assert.Equal(12, tower.towerLevel);
        Assert.Equal("23", Level.Text("UpgradeDamage"));
        Assert.Equal("Level 12", Level.Text("TowerLevel"));
    }

    [Fact]
    public void SellingAnUpgradedTowerPaysHalfItsValueAndFreesTheCell()
    {
        using var level = new Level();
        level.Run("click TowersButton");
        var tower = Place(level, "Cannon", "0 1.5");
        level.Run("click PropertiesButton", "click SellButton");
        // A fresh cannon sells for 50, and after one 120 upgrade for 110, which is half of 100
        // plus 120.
        Assert.Equal("50", Level.Text("SellValue"));
        level.Run("click CancelSellButton");
        Level.Data.Coins = 120;
        level.Run("click UpgradeButton", "click UpgradeX1Button", "click CloseUpgradeButton", "click SellButton");
        Assert.Equal("110", Level.Text("SellValue"));
        // Restart rebuilds the tower, so the reference is fetched again and the tower is
        // reselected by tapping its cell before selling.
        level.Restart();
        tower = Level.Named<Tower>("Cannon(Clone)");
        level.Run("click TowersButton", "tap 0 1.5", "click PropertiesButton", "click SellButton");
        Assert.Equal("110", Level.Text("SellValue"));
        var output = level.Run("click ConfirmSellButton");
        Assert.Contains("GameEvent TowerSold", output);
        // The upgrade spent all 120 coins, so the balance now equals the 110 sell value.
        Assert.Equal(110, (long)Level.Data.Coins);
        Assert.False(tower);
        Assert.Empty(Level.Game.currentTowers);
        Assert.Null(Level.Game.selectedTower);
        // The sale is saved, so another restart rebuilds no tower.
        level.Restart();
        Assert.Empty(Level.All<Tower>());
    }

    [Fact]
    public void DraggingATowerMovesOrSwapsItAndSelectsIt()
    {
        using var level = new Level();
        // 1000 coins cover both placements.
        Level.Data.Coins = 1000;
        level.Run("click TowersButton");
        var cannon = Place(level, "Cannon", "0 1.5");
        var watch = Place(level, "Watchtower", "-1.5 1.5");
        // Placing a tower selects it, so the watchtower placed last is the selected one.
        Assert.Same(watch, Level.Game.selectedTower);

        // Dropping the cannon on the empty cell at x 1.5 moves it to cell (2, 1), selects it and
        // deselects the watchtower.
        level.Run("down 0 1.5", "move 1.5 1.5", "up 1.5 1.5");
        Assert.Equal((2, 1), CellOf(cannon));
        Assert.Same(cannon, Level.Game.selectedTower);
        Assert.False(watch.isSelected);

        // Dropping the cannon on the watchtower's cell swaps the two: the watchtower takes cell
        // (2, 1) and, after the wait, sits at that cell's position.
        level.Run("down 1.5 1.5", "move -1.5 1.5", "up -1.5 1.5", "wait 0.5");
        Assert.Equal((0, 1), CellOf(cannon));
        Assert.Equal((2, 1), CellOf(watch));
        Assert.Equal(new Vector3(1.5f, 1.5f, 0), watch.transform.position);

        level.Run("tap 1.5 1.5");
        Assert.Same(watch, Level.Game.selectedTower);
        // After a drop at (4, -6), the watchtower stays in its cell and is back at its old
        // position.
        level.Run("down 1.5 1.5", "move 4 -6", "up 4 -6", "wait 0.5");
        Assert.Equal((2, 1), CellOf(watch));
        Assert.Equal(new Vector3(1.5f, 1.5f, 0), watch.transform.position);

        // Moves and swaps are saved, so the restarted level rebuilds both towers in their new
        // cells.
        level.Restart();
        Assert.Equal((0, 1), CellOf(Level.Named<Tower>("Cannon(Clone)")));
        Assert.Equal((2, 1), CellOf(Level.Named<Tower>("Watchtower(Clone)")));
    }

    [Fact]
    public void TheShopsDetailsButtonShowsTheTowersInfo()
    {
        using var level = new Level();
        // The shop's details button opens the info panel with the watchtower's name, damage, range
        // and cost.
        var output = level.Run("click TowersButton", "click WatchtowerDetailsButton");
        Assert.Contains("GameEvent ShowTowerInfo", output);
        Assert.Equal("Watchtower", Level.Text("InfoName"));
        Assert.Equal("5", Level.Text("InfoDamage"));
        Assert.Equal("3050", Level.Text("InfoRange"));
        Assert.Equal("150", Level.Text("InfoCost"));
        Assert.True(Level.Find<TowerInfoController>().onScreen);
        level.Run("click CloseInfoButton");
        // After closing, no TowerInfoController can be found in the level.
        Assert.Null(Level.Find<TowerInfoController>());
    }
}

public class TowerTargetingTests
{
    // An enemy of the level's spawner set up as GameManager spawns one, placed on the path heading to waypoint wp.
    static Enemy Enemy(string kind, float x, float y, int wp, long hp)
    {
        // Takes an instance from the pool of the spawner's prefab named kind and parents it under
        // the map's enemies container. It initialises the enemy with the map waypoints and hp,
        // then overrides its position and target waypoint so it starts mid-path. Adding it to
        // currentSpawnedEnemies makes the game track it like a spawned enemy.
        var gm = Level.Game;
        var pool = PoolManager.GetPool(Level.Find<SpawningManager>().availableEnemies.First(p => p.name == kind).gameObject);
        var e = pool.GetObject().GetComponent<Enemy>();
        e.transform.SetParent(gm.map.enemiesContainer.transform, false);
        e.Init(gm.map.waypoints, hp, 1, pool);
        e.transform.position = new Vector3(x, y, 0);
        e.targetWaypoint = wp;
        gm.currentSpawnedEnemies.Add(e);
        return e;
    }

    [Fact]
    public void ATowerShootsTheEnemyItsModeAndTargetTypePick()
    {
        using var level = new Level();
        // Opens the shop, drops a watchtower at (0, 1.5) and closes the shop again.
        level.Run("click TowersButton", "drag WatchtowerButton 0 1.5", "click TowersButton");
        var tower = Level.Named<Tower>("Watchtower(Clone)");
        // Pausing the level's own enemies keeps them from moving during the checks.
        Level.Game.currentSpawnedEnemies.ForEach(e => e.SetPaused(true));
        // Path left along y 3 to (-3, 3), then right along y 0: nearest the chest is first.
        var first = Enemy("Orc", 0, 0, 5, 70);
        var bloon = Enemy("Bloon", -2, 0, 5, 200); // in the air, 120 hp
        var high = Enemy("Orc", -2, 3, 3, 90);
        var low = Enemy("Orc", 0, 3, 3, 20);
        var last = Enemy("Orc", 2, 3, 3, 50);
        // Only these five enemies are compared, by index, before and after each wait.
        var all = new[] { first, bloon, high, low, last };
        // Each case expects exactly one enemy to be hit. Highest Hp over both types picks the
        // bloon, but with Ground only the 90 hp orc qualifies, and Air leaves only the bloon for
        // First Enemy.
        var cases = new (Towers.TargetingMode, Towers.TargetType, Enemy)[] {
            (Towers.TargetingMode.FirstEnemy, Towers.TargetType.Both, first),
            (Towers.TargetingMode.LastEnemy, Towers.TargetType.Both, last),
            (Towers.TargetingMode.HighestHp, Towers.TargetType.Both, bloon),
            (Towers.TargetingMode.LowestHp, Towers.TargetType.Both, low),
            (Towers.TargetingMode.HighestHp, Towers.TargetType.Ground, high),
            (Towers.TargetingMode.FirstEnemy, Towers.TargetType.Air, bloon) };
        var wait = "wait 1.5";
        foreach (var (mode, type, target) in cases)
        {
            tower.targetingMode = mode;
            tower.targetType = type;
            // Pausing again before each case keeps the added enemies in place as well, so path
            // order and hp stay fixed apart from the tower's hits.
            Level.Game.currentSpawnedEnemies.ForEach(e => e.SetPaused(true));
            var hp = all.Select(e => (long)e.currentHp).ToArray();
            // The first case waits 1.5 s and the rest wait 1 s; each window has to give exactly
            // one hit.
            level.Run(wait);
            wait = "wait 1";
            // Exactly the expected target lost hp, and it lost 5, which matches the watchtower's
            // damage shown in the panel tests.
            Assert.Equal(new[] { target }, all.Where((e, i) => (long)e.currentHp != hp[i]));
            Assert.Equal(5, hp[System.Array.IndexOf(all, target)] - (long)target.currentHp);
        }
    }
}

public class TowerSkillTests
{
    [Fact]
    public void TapDamageIsUpgradedWithCoinsOrSaysNotEnoughCoins()
    {
        using var level = new Level();
        level.Run("click SkillsButton");
        // Tap damage starts at 10 and costs 20 to raise by 2; the purchase takes coins from 200 to
        // 180.
        Assert.Equal("10", Level.Text("TapDamageValue"));
        Assert.Equal("+2", Level.Text("TapDamageUpgrade"));
        Assert.Equal("20", Level.Text("TapDamageCost"));
        level.Run("click TapDamageButton");
        Assert.Equal(180, (long)Level.Data.Coins);
        Assert.Equal(12, (long)Level.Game.tapDamageManager.damage);
        Assert.Equal("12", Level.Text("TapDamageValue"));
        // The next cost rises to 28, so a balance of 27 is refused and nothing changes.
        Assert.Equal("28", Level.Text("TapDamageCost"));
        Level.Data.Coins = 27;
        Assert.Contains("GameEvent ShowNotEnoughCoins", level.Run("click TapDamageButton"));
        Assert.Equal(27, (long)Level.Data.Coins);
        Assert.Equal("12", Level.Text("TapDamageValue"));
    }

    [Fact]
    public void AfterARestartTheTapDamageCostIsTheOneTheUpgradesReached()
    {
        using var level = new Level();
        // Two upgrades cost 20 and 28, which leaves 152 of 200 coins and a next cost of 37; after
        // the restart the cost, the value 14 and the balance are all unchanged.
        level.Run("click SkillsButton", "click TapDamageButton", "click TapDamageButton");
        Assert.Equal("37", Level.Text("TapDamageCost"));
        level.Restart();
        level.Run("click SkillsButton");
        Assert.Equal("37", Level.Text("TapDamageCost"));
        Assert.Equal("14", Level.Text("TapDamageValue"));
        Assert.Equal(152, (long)Level.Data.Coins);
    }

    [Fact]
    public void SkillsAreUpgradedWithGemsUpToMax()
    {
        using var level = new Level();
        level.Run("click SkillsButton");
        // Penetration starts at 1 and costs 50 gems. Buying it takes rubies from 300 to 250, sets
        // the saved skill level to 1, and shows value 2 with a next cost of 100.
        Assert.Equal("1", Level.Text("penetrationValue"));
        Assert.Equal("+1", Level.Text("penetrationUpgrade"));
        Assert.Equal("50", Level.Text("penetrationCost"));
        level.Run("click penetrationButton");
        Assert.Equal(250, (long)Level.Data.Rubies);
        Assert.Equal(1, Level.Data.GetSkill("penetration").level);
        Assert.Equal("2", Level.Text("penetrationValue"));
        Assert.Equal("100", Level.Text("penetrationCost"));

        // 700 rubies buy exactly the next three levels. That reaches value 5, where the cost reads
        // MAX, the upgrade text is empty and the icon is hidden.
        Level.Data.Rubies = 700;
        level.Run("click penetrationButton", "click penetrationButton", "click penetrationButton");
        Assert.Equal(0, (long)Level.Data.Rubies);
        Assert.Equal("5", Level.Text("penetrationValue"));
        Assert.Equal("MAX", Level.Text("penetrationCost"));
        Assert.Equal("", Level.Text("penetrationUpgrade"));
        Assert.False(Level.Named<SkillController>("penetration").icon.activeSelf);
        // At max, a click fires no GameEvent and spends nothing, even with 1000 rubies.
        Level.Data.Rubies = 1000;
        Assert.DoesNotContain("GameEvent", level.Run("click penetrationButton"));
        Assert.Equal(1000, (long)Level.Data.Rubies);

        // 29 rubies are refused for critical chance, and its level stays 0.
        Level.Data.Rubies = 29;
        Assert.Contains("GameEvent ShowNotEnoughGems", level.Run("click criticalChanceButton"));
        Assert.Equal(29, (long)Level.Data.Rubies);
        Assert.Equal(0, Level.Data.GetSkill("criticalChance").level);
    }

    [Fact]
    public void CoinPacksAreBoughtWithGemsOrSayNotEnoughGems()
    {
        using var level = new Level();
        level.Run("click ShopButton");
        // Pack 1 gives 250 coins for 10 gems; pack 3's coin count is shown shortened as 5K.
        Assert.Equal("250", Level.Text("CoinPack1Coins"));
        Assert.Equal("10", Level.Text("CoinPack1Gems"));
        Assert.Equal("5K", Level.Text("CoinPack3Coins"));
        // Clicking a pack only opens a confirmation with its figures. Pressing BuyCoinsButton
        // pays, taking rubies from 300 to 290 and coins from 200 to 450.
        Assert.Contains("GameEvent ShowBuyCoins", level.Run("click CoinPack1Button"));
        Assert.Equal("250", Level.Text("BuyCoinsCoins"));
        Assert.Equal("10", Level.Text("BuyCoinsGems"));
        Assert.Contains("GameEvent HideBuyCoins", level.Run("click BuyCoinsButton"));
        Assert.Equal(290, (long)Level.Data.Rubies);
        Assert.Equal(450, (long)Level.Data.Coins);

        // 119 gems are too few for pack 3, so confirming leaves both balances unchanged.
        Level.Data.Rubies = 119;
        level.Run("click CoinPack3Button");
        Assert.Contains("GameEvent ShowNotEnoughGems", level.Run("click BuyCoinsButton"));
        Assert.Equal(119, (long)Level.Data.Rubies);
        Assert.Equal(450, (long)Level.Data.Coins);
    }
}
