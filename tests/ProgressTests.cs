/*
 * Exercises progress and outside services, each test on a fresh Level: purchases, the ad cooldown
 * and its reminder, saved settings, screen changes, saving and migration, achievements and the
 * daily streak, PlayFab sign-in, cloud save and leaderboard, the camera snapshot, and small UI
 * effects. Most tests drive the game through Level.Run's text commands. They then check
 * PlayerData, PlayerPrefs, shown texts and scene objects. Restart reloads level1 from the same
 * data folder, so what survives it is what was written there. The last two tests call the save
 * file and JSON readers directly.
 */
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Assets.SimpleAndroidNotifications;
using PlayFab;
using PlayFab.ClientModels;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using State = GlobalManager.GlobalState;

public class ProgressTests
{
    /// <summary>
    /// Returned as text, so large counts such as a 20-digit one compare exactly.
    /// </summary>
    static string Ach(string name) => Level.Data.GetAchievementValue(name).ToString();
    static GameObject QuestsMark => Level.Find<UIReferences>().questsNotification;

    [Fact]
    public void GemPackIsUnpaidUntilThePurchaseCompletes()
    {
        using var level = new Level();
        // The store declines here, so rubies stay at 300. The test then completes the purchase
        // itself, and 0.6 s later the total is 1900 and shown.
        Assert.Contains("PaymentDeclined", level.Run("click ShopButton", "click Gems1500Button"));
        Assert.Equal("300", Level.Data.Rubies.ToString());
        Level.Find<IAPManager>().PurchaseComplete(new Product("com.cydalor.gems1500", 4.99m, "EUR"));
        level.Run("wait 0.6");
        Assert.Equal("1900", Level.Data.Rubies.ToString());
        Assert.Equal("1900", Level.Text("GemsText"));
        // Exactly one purchase event is logged to Facebook, carrying the pack's ID.
        Assert.Equal("com.cydalor.gems1500", Assert.Single(Facebook.Unity.FB.Purchases).parameters["packID"]);
    }

    [Fact]
    public void AdUpgradesDamageThenCoolsDownAndRemindsOnPause()
    {
        // The culture is set before the Level is built, so what the game writes at the start of
        // this test uses German formatting.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        using var level = new Level();
        level.Run("click SkillsButton");
        Assert.Equal("Watch Ad", Level.Text("DamageAdTimer"));
        // Watching the ad raises damage to level 2, giving tap damage 12 (the settings test's
        // value for level 2). It counts one ad and starts a two-hour cooldown, shown in hours and
        // minutes, during which the button is off.
        level.Run("click WatchAdButton");
        Assert.Equal(2, Level.Data.DamageLevel);
        Assert.Equal("12", Level.Text("TapDamageValue"));
        Assert.Equal("1", Ach("adsWatched"));
        Assert.Equal("1h59m", Level.Text("DamageAdTimer"));
        Assert.False(Level.Named<Button>("WatchAdButton").interactable);
        // The device's language changes; the saved times still read.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        // Pausing schedules a single reminder for the end of the cooldown, 119 to 120 minutes
        // away. Resuming cancels it.
        level.Run("pause");
        var reminder = Assert.Single(NotificationManager.Scheduled);
        Assert.Equal("Free damage upgrade", reminder.Title);
        Assert.InRange(reminder.Delay.TotalMinutes, 119, 120);
        Assert.DoesNotContain("Exception", level.Run("resume", "wait 0.1"));
        Assert.Empty(NotificationManager.Scheduled);
        Assert.Equal("1h59m", Level.Text("DamageAdTimer"));
        // Under an hour left shows minutes and seconds; a passed cooldown offers the ad again.
        PlayerPrefs.SetString("damageAdUpgrade", DateTime.Now.AddMinutes(-90).ToString());
        level.Run("wait 0.1");
        Assert.Matches("^(29m[0-9]+s|30m0s)$", Level.Text("DamageAdTimer"));
        // Three hours ago is past the cooldown.
        PlayerPrefs.SetString("damageAdUpgrade", DateTime.Now.AddHours(-3).ToString());
        level.Run("wait 0.1");
        Assert.Equal("Watch Ad", Level.Text("DamageAdTimer"));
        Assert.True(Level.Named<Button>("WatchAdButton").interactable);
        CultureInfo.CurrentCulture = culture;
    }

    [Fact]
    public void MusicAndSoundSettingsAreKeptAcrossRuns()
    {
        using var level = new Level();
        level.Run("click SettingsButton");
        Assert.Equal("On", Level.Text("MusicState"));
        // Both toggles are turned off. The music state survives Restart, and afterwards the
        // settings screen shows Off for each.
        level.Run("click MusicToggle", "click SoundsToggle");
        Assert.False(Level.Find<MusicManager>().musicOn);
        level.Restart();
        Assert.False(Level.Find<MusicManager>().musicOn);
        level.Run("click SettingsButton");
        Assert.Equal(("Off", "Off"), (Level.Text("MusicState"), Level.Text("SoundsState")));
    }

    [Fact]
    public void ScreensOpenAndCloseAndTheMarkerFollows()
    {
        using var level = new Level();
        var glob = Level.Find<GlobalManager>();
        var cam = Camera.main.transform;
        // The tower screen pauses the game and moves the camera to y = -3; Escape returns to
        // battle at y = 0.
        Assert.Contains("GameEvent ShowTowers", level.Run("click TowersButton"));
        Assert.Equal(State.Towers, glob.globalState);
        Assert.Equal(GameState.Paused, Level.Game.gameState);
        Assert.Equal(-3f, cam.position.y);
        level.Run("key Escape");
        Assert.Equal(State.Battle, glob.globalState);
        Assert.Equal(GameState.Running, Level.Game.gameState);
        Assert.Equal(0f, cam.position.y);
        // Each screen logs its Show event, and after a second the marker sits within 1 unit of
        // that screen's button.
        foreach (var (name, state) in new[] { ("Shop", State.Shop), ("Skills", State.Skills), ("Quests", State.Quests), ("Social", State.Social), ("Settings", State.Settings) })
        {
            Assert.Contains("GameEvent Show" + name, level.Run("click " + name + "Button", "wait 1"));
            Assert.Equal(state, glob.globalState);
            Assert.True(Vector3.Distance(Level.Named<Transform>("Marker").position, Level.Named<Transform>(name + "Button").position) < 1);
            level.Run("click BackButton");
            Assert.Equal(State.Battle, glob.globalState);
        }
        var scroll = Level.Find<UIReferences>().shopScrollRect;
        // Opened from the Shop button the shop list is at (1, 1). The Gems button opens the same
        // shop at (0, 0).
        level.Run("click ShopButton");
        Assert.Equal(Vector2.one, scroll.normalizedPosition);
        level.Run("key Escape", "click GemsButton");
        Assert.Equal(State.Shop, glob.globalState);
        Assert.Equal(new Vector2(0, 0), scroll.normalizedPosition);
        level.Run("key Escape");
        // Escape in battle, with no screen open, asks to quit. No returns to battle; Yes, reached
        // from QuitButton, sets Player.quit.
        Assert.Contains("GameEvent ShowQuit", level.Run("key Escape"));
        level.Run("click QuitNoButton");
        Assert.Equal(State.Battle, glob.globalState);
        level.Run("click QuitButton", "click QuitYesButton");
        Assert.True(Player.quit);
    }

    [Fact]
    public void ProgressSurvivesARestart()
    {
        using var level = new Level();
        // The cannon at (0, 1.5) goes to Cell11 for 100 coins, and one stun level costs 40 of the
        // 300 gems. The restart then reads all of it back.
        level.Run("click TowersButton", "drag CannonButton 0 1.5", "key Escape", "click SkillsButton", "click stunButton", "key Escape");
        level.Restart();
        var tower = Assert.Single(Level.Game.currentTowers);
        Assert.Equal("Cell11", tower.transform.parent.name);
        Assert.Equal("100", Level.Data.Coins.ToString());
        Assert.Equal("260", Level.Data.Rubies.ToString());
        Assert.Equal(1, Level.Data.GetSkill("stun").level);
        Assert.Equal("40", Ach("gemsSpent"));
        using var file = File.OpenRead(Path.Combine(level.dataPath, "playerData.save"));
        // The save is read through SaveFileFormat, not as plain text.
        Assert.Contains("\"levelName\":\"level1\"", SaveFileFormat.ReadString(file));
    }

    [Fact]
    public void OlderSaveAndAchievementsAreMigrated()
    {
        // The old-format files are written in Level's prepare step, before level1 loads and
        // migrates them.
        using var level = new Level(1, dir =>
        {
            using (var f = File.Create(Path.Combine(dir, "gamedata.save")))
                SaveFileFormat.WriteString(f, "{\"coins\":1234,\"damage\":5,\"maxLevel\":7,\"towers\":[{\"type\":1,\"level\":3,\"x\":2,\"y\":1}]}");
            File.WriteAllText(Path.Combine(dir, "playerprefs.txt"), "{\"achievements\":\"{\\\"enemiesKilled\\\":12}\"}");
        });
        Assert.Equal("1234", Level.Data.Coins.ToString());
        Assert.Equal(5, Level.Data.DamageLevel);
        Assert.Equal(7, Level.Game.currentLevel);
        var tower = Assert.Single(Level.Game.currentTowers);
        // The old tower at x 2, y 1 lands in Cell21 with type 1 and level 3. The achievements
        // leave the old prefs, and their key is removed.
        Assert.Equal(("Cell21", 1, 3L), (tower.transform.parent.name, tower.towerID, tower.towerLevel));
        Assert.Equal("12", Ach("enemiesKilled"));
        Assert.False(PlayerPrefs.HasKey("achievements"));
    }

    [Fact]
    public void AchievementsCountAndTheStreakFollowsTheDays()
    {
        using var level = new Level();
        level.Run("wait 2");
        var enemy = Level.Game.currentSpawnedEnemies.First();
        level.Run(FormattableString.Invariant($"tap {enemy.transform.position.x} {enemy.transform.position.y}"));
        Assert.Equal("1", Ach("enemiesTapped"));
        Assert.Equal("1", Ach("daysInARow"));
        // The last timestamp is moved back 0, 1, then 1 days. The same day keeps the streak at 1
        // and each next day adds one, giving 3. The quests mark stays off until then.
        foreach (var days in new[] { 0, 1, 1 })
        {
            Assert.False(QuestsMark.activeSelf);
            PlayerPrefs.SetString("lastTimestamp", DateTime.Now.AddDays(-days).ToString());
            level.Run("resume");
        }
        Assert.Equal("3", Ach("daysInARow"));
        Assert.True(QuestsMark.activeSelf);
        level.Run("click QuestsButton");
        Assert.False(QuestsMark.activeSelf);
        // A two-day gap resets the streak to 1. A one-day gap seen at Restart raises it to 2.
        PlayerPrefs.SetString("lastTimestamp", DateTime.Now.AddDays(-2).ToString());
        level.Run("resume");
        Assert.Equal("1", Ach("daysInARow"));
        PlayerPrefs.SetString("lastTimestamp", DateTime.Now.AddDays(-1).ToString());
        level.Restart();
        Assert.Equal("2", Ach("daysInARow"));
    }

    [Fact]
    public void SigningInMakesAPlayFabAccountWithNameAndAvatar()
    {
        using var level = new Level();
        // signin Al gives the display name userAl and an avatar file in the data folder. After
        // login the cloud save button shows and the login button is off.
        level.Run("signin Al", "click SettingsButton", "click LoginButton");
        var id = Level.Find<PlayFabLogin>().playerId;
        PlayerProfileModel profile = null;
        PlayFabClientAPI.GetPlayerProfile(new GetPlayerProfileRequest { PlayFabId = id }, r => profile = r.PlayerProfile, null);
        Assert.Equal("userAl", profile.DisplayName);
        Assert.Equal("file://" + level.dataPath + "/Al.png", profile.AvatarUrl);
        Assert.True(Level.Find<UIReferences>().cloudSaveButton.activeSelf);
        Assert.False(Level.Named<Button>("LoginButton").interactable);
    }

    [Fact]
    public void CloudSaveRestoresTheUploadedProgress()
    {
        using var level = new Level();
        level.Run("signin Carla", "click SettingsButton", "click LoginButton");
        // Nothing uploaded yet: the restore fails and its panel goes.
        level.Run("click DownloadButton");
        Assert.Equal("Restoring failed!", Level.Text("CloudSavingText"));
        // After 2.1 s the failure panel is gone. One tap damage upgrade takes 20 coins, 200 → 180.
        level.Run("wait 2.1", "click SkillsButton", "click TapDamageButton");
        Assert.False(Level.Find<UIReferences>().cloudSaveWorking.activeSelf);
        Assert.Equal("180", Level.Data.Coins.ToString());
        // The upload holds 300 gems and stun at level 0. The stun buy after it (40 gems, next cost
        // 80) and the further damage upgrade are undone by the download, shown costs included.
        level.Run("click SettingsButton", "click UploadButton");
        Assert.Equal("Saving complete!", Level.Text("CloudSavingText"));
        level.Run("click SkillsButton", "click stunButton", "click TapDamageButton");
        Assert.Equal("260", Level.Data.Rubies.ToString());
        Assert.Equal("80", Level.Text("stunCost"));
        level.Run("click SettingsButton", "click DownloadButton");
        Assert.Equal("300", Level.Data.Rubies.ToString());
        Assert.Equal(0, Level.Data.GetSkill("stun").level);
        // Both PlayerData and the skill's own controller read level 0 after the download.
        Assert.Equal(0, Level.Named<SkillController>("stun").skillData.level);
        level.Run("click SkillsButton");
        Assert.Equal(("0%", "40", "28"), (Level.Text("stunValue"), Level.Text("stunCost"), Level.Text("TapDamageCost")));
    }

    [Fact]
    public void LeaderboardKeepsTheBestWaveAndShowsThePlayer()
    {
        using var level = new Level();
        var login = Level.Find<PlayFabLogin>();
        // Each name signs in and logs in with its own best wave. Carla stays signed in, and of her
        // later scores 4 and 2 the board keeps 4.
        foreach (var (name, wave) in new[] { ("Anna", 3L), ("Boris", 5L), ("Carla", 1L) })
        {
            Level.Data.WaveLevel = wave;
            level.Run("signin " + name);
            login.Login();
        }
        Level.Data.WaveLevel = 4;
        login.SaveScore();
        Level.Data.WaveLevel = 2;
        login.SaveScore();
        level.Run("click SocialButton", "wait 0.3");
        var rows = Enumerable.Range(0, 3).Select(i => string.Join(" ", new[] { "Position", "Name", "Wave" }.Select(f => Level.Text("Row" + i + f))));
        // Rows are ranked by wave. The signed-in player's row is green, the fourth box is hidden
        // with three players, and the list is scrolled to (1, 1 − 1/3).
        Assert.Equal(new[] { "1 Boris 5", "2 Carla 4", "3 Anna 3" }, rows);
        Assert.Equal(Color.green, Level.Named<TMPro.TMP_Text>("Row1Name").color);
        Assert.False(Level.Find<LeaderboardController>().infoBoxes[3].activeSelf);
        Assert.Equal(new Vector2(1, 1 - 1 / 3f), Level.Find<LeaderboardController>().scrollRect.normalizedPosition);
    }

    /// <summary>
    /// Reads the PNG written on Space. IHDR's type is at 12 and its size at 16 and 20. The
    /// signature 8 plus the IHDR chunk 4 + 4 + 13 + 4 = 33 is where IDAT's length starts, so its
    /// type is at 37 and its data at 41. Only that first IDAT chunk is inflated.
    /// </summary>
    static byte[] Snapshot(Level level)
    {
        level.Run("key Space");
        var png = File.ReadAllBytes(Path.Combine(level.dataPath, "p.png"));
        Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8));
        Assert.Equal("IHDR", Encoding.ASCII.GetString(png, 12, 4));
        Assert.Equal((256, 256), (BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20))));
        Assert.Equal("IDAT", Encoding.ASCII.GetString(png, 37, 4));
        var raw = new MemoryStream();
        using (var z = new ZLibStream(new MemoryStream(png, 41, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(33))), CompressionMode.Decompress))
            z.CopyTo(raw);
        return raw.ToArray();
    }

    [Fact]
    public void SpaceSavesTheCameraPictureWithBlackTransparent()
    {
        using var level = new Level();
        var raw = Snapshot(level);
        // Each of the 256 rows is one filter byte plus 256 × 4 RGBA bytes, 1025 in all. The index
        // test picks every alpha byte (row offsets 4, 8, … 1024), and all of them are 0.
        Assert.Equal(256 * 1025, raw.Length);
        Assert.Equal(new byte[] { 0, 255, 255, 255, 0 }, raw.Take(5));
        Assert.All(raw.Where((b, i) => i % 1025 % 4 == 0 && i % 1025 != 0), a => Assert.Equal(0, a));
        // A red background gives an opaque first pixel: 255, 0, 0, 255.
        Camera.main.backgroundColor = Color.red;
        Assert.Equal(new byte[] { 0, 255, 0, 0, 255 }, Snapshot(level).Take(5));
    }

    [Fact]
    public void QKeyMakesTheChestGlow()
    {
        using var level = new Level();
        var chest = Level.Find<ChestController>();
        // One blank sprite fills both the glow and the normal open-top image, so the swaps can be
        // compared.
        chest.bottomGlowSprite = chest.topOpenNormalSprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0, 0));
        Assert.False(chest.notification.activeSelf);
        // Q turns the glow and its notification on and shows the glow bottom. SetGlow(false) turns
        // both off, restores the normal top and leaves the bottom with no sprite.
        level.Run("key Q");
        Assert.True(chest.isGlowing && chest.notification.activeSelf);
        Assert.Equal(chest.bottomGlowSprite, chest.bottom.sprite);
        chest.SetGlow(false);
        Assert.False(chest.isGlowing || chest.notification.activeSelf);
        Assert.Equal(chest.topOpenNormalSprite, chest.topOpen.sprite);
        Assert.Null(chest.bottom.sprite);
    }

    [Fact]
    public void SmallUiPartsAnimateGlowAndShine()
    {
        using var level = new Level();
        // Buying stun makes the gem counter run down from 300 to 260. It is between the two at
        // 0.25 s and done by 0.75 s.
        level.Run("click SkillsButton", "click stunButton", "wait 0.25");
        Assert.InRange(long.Parse(Level.Text("GemsText")), 261, 299);
        level.Run("wait 0.5");
        Assert.Equal("260", Level.Text("GemsText"));
        // Grid cells shine while the tower screen is open and return to 0 after Escape.
        level.Run("click TowersButton", "wait 0.5");
        var tile = Level.Named<SpriteRenderer>("Cell00").material;
        Assert.InRange(tile.GetFloat("_ShineLocation"), 0.3f, 0.7f);
        level.Run("key Escape");
        Assert.Equal(0, tile.GetFloat("_ShineLocation"));
        level.Run("click SettingsButton");
        var login = Level.Named<CustomUIButton>("LoginButton");
        // SetEnabled(false) greys the button's image and makes it not interactable; true restores
        // white and interactable.
        login.SetEnabled(false);
        Assert.Equal((Color.gray, false), (login.GetComponent<Image>().color, login.GetComponent<Button>().interactable));
        login.SetEnabled(true);
        Assert.Equal((Color.white, true), (login.GetComponent<Image>().color, login.GetComponent<Button>().interactable));
        // A spawned gem's shine is read from its renderer's property block rather than from a
        // material.
        Level.Game.SpawnGem(Vector3.zero);
        level.Run("wait 0.5");
        var block = new MaterialPropertyBlock();
        Level.Find<GemController>().GetComponentInChildren<Renderer>().GetPropertyBlock(block);
        Assert.InRange(block.GetFloat("_ShineLocation"), 0.3f, 0.7f);
    }

    [Fact]
    public void SaveFileLayoutRoundTripsAndRejectsOtherHeaders()
    {
        // A non-ASCII letter and 300 padding characters check that the text comes back exactly.
        var text = "{\"name\":\"Zoë\"}" + new string('x', 300);
        var stream = new MemoryStream();
        SaveFileFormat.WriteString(stream, text);
        stream.Position = 0;
        Assert.Equal(text, SaveFileFormat.ReadString(stream));
        var bytes = stream.ToArray();
        // Changing byte 0, or byte 17 with byte 0 set back, makes ReadString throw
        // InvalidDataException.
        bytes[0] = 1;
        Assert.Throws<InvalidDataException>(() => SaveFileFormat.ReadString(new MemoryStream(bytes)));
        bytes[0] = 0;
        bytes[17] = 5;
        Assert.Throws<InvalidDataException>(() => SaveFileFormat.ReadString(new MemoryStream(bytes)));
    }

    [Fact]
    public void SaveJsonRoundTripsAndReadsOlderFormats()
    {
        var l = new LevelData();
        // The tower's targetingType and targetingMode are read here and survive the round trip.
        l.LoadFromJson(new JSONObject("{\"levelName\":\"level2\",\"coins\":1234,\"damageLevel\":4,\"waveLevel\":9,\"towers\":[{\"type\":1,\"level\":3,\"x\":2,\"y\":1,\"targetingType\":2,\"targetingMode\":3}]}"));
        Assert.Equal("1234", l.coins.ToString());
        // A 30-digit coin count, beyond the range of long, comes back unchanged.
        l.coins = new BigInteger("123456789012345678901234567890");
        var back = new LevelData();
        back.LoadFromJson(new JSONObject(l.GetLevelDataJson().ToString()));
        var t = Assert.Single(back.towerList);
        Assert.Equal(("level2", "123456789012345678901234567890", 4L, 9L), (back.levelName, back.coins.ToString(), back.damageLevel, back.waveLevel));
        Assert.Equal((1, 3L, 2, 1, 2, 3), (t.type, t.level, t.posX, t.posY, t.targetingType, t.targetingMode));

        using var level = new Level();
        var data = Level.Data;
        // The levels come as an array and the achievements as an array of one-key objects, one
        // holding a 20-digit string. The data is written and read again before the checks.
        data.LoadPlayerDataFromJson("{\"rubies\":55,\"kills\":3,\"levels\":[{\"coins\":5}," + l.GetLevelDataJson() +
            "],\"achievements\":[{\"enemiesKilled\":12},{\"coinsCollected\":\"99999999999999999999\"}],\"skills\":{\"stun\":{\"level\":2,\"name\":\"stun\"}}}");
        data.LoadPlayerDataFromJson(data.GetPlayerDataJson());
        Assert.Equal(("55", 3L, 2), (data.Rubies.ToString(), data.Kills, data.GetSkill("stun").level));
        Assert.Equal(("12", "99999999999999999999"), (Ach("enemiesKilled"), Ach("coinsCollected")));
        // Loading level2 switches to the level data taken from l, with its 30-digit coins and wave
        // 9.
        data.LoadLevelData("level2");
        Assert.Equal(("123456789012345678901234567890", 9L), (data.Coins.ToString(), data.WaveLevel));
        Assert.DoesNotContain("unknown", data.GetPlayerDataJson());
    }
}
