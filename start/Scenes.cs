// The start's scenes: builds "GameStart" and "level1" from the game's classes as Unity's scene files would.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using DG.Tweening;
using DoozyUI;
using TMPro;

public static class Scenes
{
    /// <summary>
    /// Filled by BuildLevel1 with the assets it creates; each level build replaces them with new
    /// instances.
    /// </summary>
    public static GameplaySettings settings;
    public static SoundSettings sounds;
    /// <summary>
    /// The canvas of the scene being built. Panel and Popup always parent to it, so MakeCanvas must
    /// run before them.
    /// </summary>
    static Transform canvas;
    /// <summary>
    /// The one object that carries every UITrigger of level1. On adds to it, so BuildLevel1 creates
    /// it before the first On.
    /// </summary>
    static GameObject triggers;
    /// <summary>
    /// Each panel's hide action; the "HideAll" trigger runs them all.
    /// </summary>
    static List<UnityAction> hides;

    public static void Register()
    {
        // Each scene name maps to its builder, which runs when SceneManager loads that name.
        SceneManager.Register("GameStart", BuildGameStart);
        SceneManager.Register("level1", BuildLevel1);
    }

    public static void BuildGameStart()
    {
        canvas = MakeCanvas();
        // Only a canvas with GameStart and its loading label, which Program prints while it waits
        // for level1.
        Add<GameStart>("GameStart", canvas).loadingText = Text("LoadingText", canvas);
    }

    static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var g = new GameObject(name);
        // SetParent keeps the local values, so x and y are relative to the parent, or world
        // coordinates when there is none; z is always 0.
        if (parent != null) g.transform.SetParent(parent, false);
        g.transform.localPosition = new Vector3(x, y, 0);
        return g;
    }

    static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component
    {
        return Go(name, parent, x, y).AddComponent<T>();
    }

    static GameObject UI(string name, Transform parent, float x = 0, float y = 0)
    {
        var g = Go(name, parent, x, y);
        // The RectTransform is added after creation, so UI objects keep the same x and y given to
        // Go.
        g.AddComponent<RectTransform>();
        return g;
    }

    static Transform MakeCanvas()
    {
        var g = UI("Canvas", null);
        g.AddComponent<Canvas>();
        // The DoozyUI UICanvas sits beside the engine Canvas on the same object.
        g.AddComponent<UICanvas>();
        return g.transform;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string value = "")
    {
        var t = UI(name, parent).AddComponent<TextMeshProUGUI>();
        t.text = value;
        return t;
    }

    static Button Btn(string name, Transform parent, UnityAction onClick, float x = 0, float y = 0)
    {
        var g = UI(name, parent, x, y);
        g.AddComponent<Image>();
        var b = g.AddComponent<Button>();
        // A null onClick leaves the button without a listener, so callers such as MakeToggle and
        // the in-app purchase buttons attach their own.
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    static GameObject Inactive(GameObject g)
    {
        // Returns the same object, so it can be chained inside an assignment.
        g.SetActive(false);
        return g;
    }

    // A DoozyUI trigger of the scene: what it does on the game event.
    static void On(string gameEvent, UnityAction a)
    {
        // Each call adds another UITrigger, so several triggers can answer one event, as
        // "ShowShop" does for the shop panel and the coin packs.
        var t = triggers.AddComponent<UITrigger>();
        t.gameEvent = gameEvent;
        t.onTriggerEvent.AddListener(a);
    }

    static UnityAction Send(string gameEvent)
    {
        return () => UIManager.SendGameEvent(gameEvent);
    }

    // A hidden DoozyUI panel shown and hidden by its game events (and by "HideAll"), with its script T.
    static T Panel<T>(string name, string show, string hide, UnityAction<T> onShow = null, UnityAction<T> onHide = null) where T : Component
    {
        var g = UI(name, canvas);
        // The panel starts with its Canvas disabled and its object inactive, so nothing shows
        // until its show event arrives.
        g.AddComponent<Canvas>().enabled = false;
        var el = g.AddComponent<UIElement>();
        // When T is UIElement itself, the cast returns the element already added instead of adding
        // a second one.
        var c = el as T ?? g.AddComponent<T>();
        Inactive(g);
        // The same hide action serves the panel's own hide event and "HideAll"; onHide runs after
        // the element hides.
        UnityAction h = () => { el.Hide(false); onHide?.Invoke(c); };
        // onShow runs after the element is shown, so the panel script fills itself while visible.
        On(show, () => { el.Show(false); onShow?.Invoke(c); });
        On(hide, h);
        hides.Add(h);
        return c;
    }

    // A Hud popup (hidden; Show/Hide need its Canvas).
    static T Popup<T>(string name, string text) where T : Hud
    {
        var g = UI(name, canvas);
        // Unlike panels, the popup's Canvas stays enabled; only the inactive object hides it.
        g.AddComponent<Canvas>();
        // The message is a child text named after the popup plus "Text".
        Text(name + "Text", g.transform, text);
        return Inactive(g).AddComponent<T>();
    }

    static AudioClip Clip(string name)
    {
        // A clip that has only a name; the sound settings and the towers' fire sounds use these.
        return new AudioClip { name = name };
    }

    static T EnemyPrefab<T>(string name, int unlocksAt, float speed, GameObject explosion, Towers.TargetType by = Towers.TargetType.Ground) where T : Enemy
    {
        var g = Player.Prefab(name);
        var e = g.AddComponent<T>();
        e.enemyName = name;
        e.unlocksAt = unlocksAt;
        e.speed = speed;
        e.targetedBy = by;
        e.explosionPrefab = explosion;
        // Every enemy built here gives a reward, so GameManager.EnemyDied drops a coin for each
        // one killed.
        e.givesReward = true;
        g.AddComponent<BoxCollider2D>();
        g.AddComponent<Animator>();
        e.skin = Go("Skin", g.transform);
        e.skin.AddComponent<SpriteRenderer>();
        // The health bar sits 0.7 units above the enemy, with its Blood sprite as a child.
        e.healthBar = Add<HealthBarController>("HealthBar", g.transform, 0, 0.7f);
        e.healthBar.blood = Go("Blood", e.healthBar.transform);
        e.healthBar.blood.AddComponent<SpriteRenderer>();
        return e;
    }

    /// <summary>
    /// Every tower shares the same range, fire rate, damage and upgrade numbers; only id, name,
    /// cost, damage kind, target kind, shot and text differ.
    /// </summary>
    static Tower TowerPrefab<T>(string name, int id, long cost, Towers.DamageType damage, Towers.TargetType target, ProjectileType shot, string about) where T : Tower
    {
        var t = Player.Prefab(name).AddComponent<T>();
        t.towerID = id;
        t.towerName = name;
        t.towerDescription = about;
        t.damageType = damage;
        t.allowedTargetType = target;
        t.range = 3;
        t.fireRate = 1;
        t.rangeUpgrade = 0.05f;
        t.baseDamage = 5;
        t.damageMultiplier = 0.1f;
        t.damageBonus = 1;
        t.baseCost = cost;
        t.upgradeMultiplier = 0.15f;
        t.upgradeBonus = 5;
        t.fireSound = Clip(name + "Fire");
        // Body carries the fire animator, Turret hangs under Body, and FirePosition sits 0.5 units
        // up the turret, so it turns with the turret.
        var body = Go("Body", t.transform);
        body.AddComponent<SpriteRenderer>();
        t.fireAnimator = body.AddComponent<Animator>();
        t.fireAnimationName = "fire";
        t.rotatingPart = Go("Turret", body.transform);
        t.firePosition = Go("FirePosition", t.rotatingPart.transform, 0, 0.5f).transform;
        // Each tower gets its own projectile prefab named after it plus "Shot", whose
        // ProjectileType is the shot argument.
        var p = Player.Prefab(name + "Shot");
        p.AddComponent<SpriteRenderer>();
        t.projectile = p.AddComponent<Projectile>();
        t.projectile.type = shot;
        return t;
    }

    // A coin or gem: the controller, its jump animator child and the tagged collider two levels below.
    static T Pickup<T>(string name, string tag) where T : Component
    {
        var g = Player.Prefab(name);
        // The collider is two levels below the controller, under the Jump child that carries the
        // animator.
        var jump = Go("Jump", g.transform);
        jump.AddComponent<Animator>();
        var col = Go(name + "Collider", jump.transform);
        col.tag = tag;
        col.AddComponent<BoxCollider2D>();
        col.AddComponent<SpriteRenderer>();
        return g.AddComponent<T>();
    }

    // An animation clip of about a second whose event calls the function at its end.
    static AnimationClip Anim(string name, string function)
    {
        return new AnimationClip { name = name, length = 1, function = function };
    }

    static GameObject TextPrefab<T>(string name, string clip) where T : Component
    {
        var g = Player.Prefab(name);
        g.AddComponent<T>();
        // The clip's event calls ReturnToPool at its end, which sends the text back to its pool.
        g.AddComponent<Animator>().clips.Add(Anim(clip, "ReturnToPool"));
        var t = Go(name + "Label", g.transform);
        t.AddComponent<MeshRenderer>();
        // The label is a world-space TextMeshPro child, not a UI text.
        t.AddComponent<TextMeshPro>();
        return g;
    }

    // A skill: its controller under the SkillsController (started before TapManager reads the skills), its row in the panel.
    static SkillController SkillUI(Transform parent, Transform holder, string name, float y, string suffix, float[] values, params int[] costs)
    {
        var s = Add<SkillController>(name, holder);
        var row = UI(name + "Row", parent, 0, y).transform;
        s.skillName = name;
        s.textSuffix = suffix;
        // Values and costs are copied into new lists, so skills passed the same array do not share
        // a list. Every skill here gets five values and four costs.
        s.skillData.values = new List<float>(values);
        s.skillData.upgradeCosts = new List<int>(costs);
        s.currentValue = Text(name + "Value", row);
        s.upgradeValue = Text(name + "Upgrade", row);
        s.upgradeCost = Text(name + "Cost", row);
        // The icon is a child of the row; currentValue, upgradeValue and upgradeCost are texts in
        // the same row.
        s.icon = UI(name + "Icon", row);
        // The skill's button also hands the new level on to the taps, as the scene's button does.
        Btn(name + "Button", row, s.Upgrade).onClick.AddListener(() => Object.FindObjectOfType<TapManager>().UpdateTapData());
        return s;
    }

    public static void BuildLevel1()
    {
        hides = new List<UnityAction>();
        // The "HideAll" action captures this local rather than the static field, so it keeps
        // running this build's hides even after the field is replaced.
        var hideAll = hides;
        triggers = Go("UITriggers");
        On("HideAll", () => hideAll.ForEach(h => h()));

        // The assets' data.
        var s = settings = ScriptableObject.CreateInstance<GameplaySettings>();
        s.knockBackDistance = 1;
        s.stunDuration = 2;
        s.freeCoinsNumKillsReward = 50;
        s.freeCoinsRefillTime = 3600;
        s.coins = 200;
        s.maxSpeedMultiplier = 2;
        s.startingChestRequirement = 10;
        s.chestIncrease = 5;
        // With a boss frequency of 5 and a gem frequency of 3, levels 5 and 10 are boss waves,
        // levels 3, 6 and 9 add a gem enemy, and level 15 is both.
        s.bossLevelFrequency = 5;
        s.gemEnemyFrequency = 3;
        // A plain wave spawns 5 enemies, one every 0.5 to 1.5 seconds.
        s.enemyWeight = 5;
        s.minSpawnRate = 0.5f;
        s.maxSpawnRate = 1.5f;
        s.percentageLeftoverCoins = 10;
        s.towerSellPercentage = 50;
        s.continuePlayingCost = 10;
        // WaveFailedPopup counts down the restart time, and NextWave waits timeForNextLevel before
        // the next StartWave.
        s.timeForRestartLevel = 3;
        s.timeForNextLevel = 3;
        s.baseDamage = 10;
        s.damageBonus = 1;
        s.damageMultiplier = 0.1f;
        s.damageUpgradeBaseCost = 20;
        s.damageUpgradeMultiplier = 0.15f;
        s.damageUpgradeBonus = 5;
        s.enemyBaseHp = 30;
        s.enemyBonus = 2;
        s.enemyMultiplier = 1.12f;
        s.bossHpMultiplier = 10;
        s.baseEnemyReward = 5;
        s.enemyRewardBonus = 1;
        s.rewardMultiplier = 0.1f;
        // GetAdjustedReward multiplies every enemy's coin by 10 on boss levels.
        s.bossRewardMultiplier = 10;
        sounds = ScriptableObject.CreateInstance<SoundSettings>();
        sounds.musicVolume = 0.5f;
        sounds.soundsVolume = 0.8f;
        // Each public AudioClip field of SoundSettings gets a clip named after the field, and each
        // clip-list field gets a one-clip list.
        foreach (var f in typeof(SoundSettings).GetFields())
        {
            if (f.FieldType == typeof(AudioClip)) f.SetValue(sounds, Clip(f.Name));
            if (f.FieldType == typeof(List<AudioClip>)) f.SetValue(sounds, new List<AudioClip> { Clip(f.Name) });
        }
        foreach (var (property, goal) in new[] { ("enemiesKilled", 10L), ("enemiesTapped", 20L), ("coinsCollected", 500L), ("maxTowerLevel", 5L), ("bossKills", 1L), ("adsWatched", 1L), ("daysInARow", 3L) })
        {
            var a = ScriptableObject.CreateInstance<AchievementBase>();
            a.property = property;
            a.goal = goal;
        }

        // Camera, map, waypoints, cells, containers, chest.
        var cam = Add<Camera>("Main Camera", null, 0, 0);
        cam.transform.position = new Vector3(0, 0, -10);
        cam.tag = "MainCamera";
        cam.orthographic = true;
        // Orthographic with size 8, so the camera sees 16 world units from top to bottom.
        cam.orthographicSize = 8;
        var zoom = cam.gameObject.AddComponent<CameraZoomIn>();
        zoom.battlePosition = cam.transform.position;
        // The towers view is 3 units below the battle view at the same depth.
        zoom.towersPosition = new Vector3(0, -3, -10);
        cam.gameObject.AddComponent<RenderTextureSave>();
        var map = Add<MapController>("Map");
        var orientation = Waypoint.EnemyOrientation.RIGHT;
        float px = -5;
        // Facing changes only on a horizontal move and carries over vertical legs. From -5 the
        // points give RIGHT, RIGHT, RIGHT, LEFT, LEFT, RIGHT, RIGHT; the first point keeps the
        // starting RIGHT.
        foreach (var (x, y) in new[] { (-5f, 6f), (3f, 6f), (3f, 3f), (-3f, 3f), (-3f, 0f), (3f, 0f), (3f, -3f) })
        {
            if (x != px) orientation = x < px ? Waypoint.EnemyOrientation.LEFT : Waypoint.EnemyOrientation.RIGHT;
            px = x;
            // Waypoints are numbered by their index in map.waypoints. GameManager.Spawn places
            // each enemy at index 0.
            var w = Add<Waypoint>("Waypoint" + map.waypoints.Count, map.transform, x, y);
            w.enemyOrientation = orientation;
            map.waypoints.Add(w);
        }
        for (int j = 0; j < 3; j++)
            for (int i = 0; i < 3; i++)
            {
                // A 3 by 3 grid: i gives x -1.5, 0 or 1.5 and j gives y 4.5, 1.5 or -1.5. The name
                // is "Cell" then i then j, so Cell10 is x 1, y 0.
                var c = Add<Cell>("Cell" + i + j, map.transform, -1.5f + 1.5f * i, 4.5f - 3f * j);
                // Cells are on the "cells" layer.
                c.gameObject.layer = LayerMask.NameToLayer("cells");
                c.x = i;
                c.y = j;
                c.type = CellType.EMPTY;
                c.gameObject.AddComponent<BoxCollider2D>();
                c.gameObject.AddComponent<SpriteRenderer>();
                c.gameObject.AddComponent<TowerTileController>();
                // The selector starts hidden; Cell.ShowSelector shows it only on a cell without a
                // tower.
                c.selector = Inactive(Go("Selector", c.transform));
                // GameManager.Init looks up saved towers among these tiles by their Cell's x and
                // y.
                map.towerTiles.Add(c.gameObject);
            }
        // GameManager puts spawned enemies, damage texts, coins and gems under these containers.
        map.enemiesContainer = Go("Enemies", map.transform);
        map.projectiles = Go("Projectiles", map.transform);
        map.texts = Go("Texts", map.transform);
        map.coins = Go("Coins", map.transform);
        var chest = Add<ChestController>("Chest", map.transform, 3, -3.5f);
        chest.bottom = Add<SpriteRenderer>("ChestBottom", chest.transform);
        chest.topClosed = Add<SpriteRenderer>("ChestTopClosed", chest.transform);
        chest.topOpen = Add<SpriteRenderer>("ChestTopOpen", chest.transform);
        var glow = Add<TextMeshPro>("ChestNotification", chest.transform);
        glow.text = "!";
        // The chest's "!" notification starts hidden.
        chest.notification = Inactive(glow.gameObject);

        // Prefabs.
        var explosion = Player.Prefab("Explosion");
        explosion.AddComponent<SpriteRenderer>();
        // One explosion prefab is shared by every enemy.
        explosion.AddComponent<ExplosionController>();
        var spawning = Add<SpawningManager>("SpawningManager");
        // By unlock level, level 1 spawns only orcs, level 2 adds bloons, level 3 centaurs and
        // level 4 ghosts.
        var orc = EnemyPrefab<Enemy>("Orc", 1, 1.5f, explosion);
        var bloon = EnemyPrefab<BloonController>("Bloon", 2, 1.2f, explosion, Towers.TargetType.Air);
        bloon.hpPercentage = 60;
        var blue = EnemyPrefab<Enemy>("BloonBlue", 2, 1.5f, explosion, Towers.TargetType.Air);
        blue.hpPercentage = 40;
        // BloonBlue is not in availableEnemies; it is reachable only as the bloon's spawn.
        bloon.bloonSpawn = blue.gameObject;
        var centaur = EnemyPrefab<CentaurController>("Centaur", 3, 2.5f, explosion);
        centaur.startSpeed = 2.5f;
        centaur.minSpeed = 0.8f;
        centaur.speedLoss = 0.2f;
        var ghost = EnemyPrefab<GhostController>("Ghost", 4, 1.2f, explosion);
        // Ghosts are immune to Physical damage, the Cannon's damage kind, so only the Magical
        // Watchtower hurts them.
        ghost.immuneTo = Towers.DamageType.Physical;
        spawning.availableEnemies.AddRange(new Enemy[] { ghost, centaur, bloon, orc });
        // The crab is not among the random picks; SpawnEnemies uses it as the last enemy of gem
        // waves.
        spawning.gemEnemyPrefab = EnemyPrefab<Enemy>("Crab", 1, 1.8f, explosion).gameObject;
        spawning.tutorialEnemy = orc;
        var factory = Add<TowerFactory>("TowerFactory");
        // The Cannon's id 0 and the Watchtower's id 1 match their order in towerIdMap, as
        // GameManager.Init needs.
        factory.towerIdMap.Add(TowerPrefab<Tower>("Cannon", 0, 100, Towers.DamageType.Physical, Towers.TargetType.Ground, ProjectileType.Normal, "Fires cannon balls at ground enemies."));
        factory.towerIdMap.Add(TowerPrefab<Watchtower>("Watchtower", 1, 150, Towers.DamageType.Magical, Towers.TargetType.Both, ProjectileType.Frost, "Silently shoots frost arrows at ground and air enemies."));

        // Managers.
        var sound = Add<SoundManager>("SoundManager");
        sound.soundSettings = sounds;
        var music = Add<MusicManager>("MusicManager");
        music.settings = sounds;
        music.gameplayAudioSource = music.gameObject.AddComponent<AudioSource>();
        music.menuAudioSource = music.gameObject.AddComponent<AudioSource>();
        // The three mixer snapshots are empty new objects.
        music.game = new AudioMixerSnapshot();
        music.menu = new AudioMixerSnapshot();
        music.noMusic = new AudioMixerSnapshot();
        music.transitionTime = 1;
        var skills = Add<SkillsController>("SkillsController");
        var gm = Add<GameManager>("GameManager");
        // After the GameManager: its Awake loads the data that PlayerData's OnApplicationPause on waking reads.
        var playerData = Add<PlayerData>("PlayerData");
        gm.map = map;
        gm.gameplaySettings = s;
        gm.increment = 0.2f;
        gm.moneyTextPrefab = TextPrefab<GoldTextController>("GoldText", "test");
        gm.damageTextPrefab = TextPrefab<DamageTextController>("DamageText", "damageTextFade");
        var coin = Pickup<CoinController>("Coin", "coin");
        coin.jumpAnim = coin.GetComponentInChildren<Animator>();
        gm.coinPrefab = coin.gameObject;
        var gem = Pickup<GemController>("Gem", "gem");
        gem.jumpAnim = gem.GetComponentInChildren<Animator>();
        gm.gemPrefab = gem.gameObject;
        // Both pickup targets are children of the camera, so they follow it between the battle and
        // towers views.
        gm.coinsPlace = Go("CoinsPlace", cam.transform, -3.5f, 7.3f).transform;
        gm.gemsPlace = Go("GemsPlace", cam.transform, 0, 7.3f).transform;
        var glob = Add<GlobalManager>("GlobalManager");
        glob.soundSettings = sounds;
        // GlobalManager gets the game manager and the camera zoom it switches views with.
        glob.gameManager = gm;
        glob.cameraZoom = zoom;
        var login = Add<PlayFabLogin>("PlayFabLogin");
        var iap = Add<IAPManager>("IAPManager");
        Add<Adsmanager>("Adsmanager");

        // The UI.
        canvas = MakeCanvas();
        var ui = Add<UIReferences>("UIReferences");
        var top = UI("TopHud", canvas, 540, 1800);
        gm.coinsText = Text("CoinsText", top.transform);
        gm.gemsCounter = Text("GemsText", top.transform).gameObject.AddComponent<Counter>();
        gm.waveCounter = Text("WaveText", top.transform).gameObject.AddComponent<Counter>();
        // Both counters animate over half a second.
        gm.gemsCounter.timeToAnimate = gm.waveCounter.timeToAnimate = 0.5f;
        var bar = gm.waveHealthBar = Add<UIHealthBarController>("WaveHealthBar", top.transform);
        bar.blood = UI("WaveBlood", bar.transform);
        bar.heart = UI("WaveHeart", bar.transform);
        bar.heart.AddComponent<Animator>();
        bar.label = Text("WaveHP", bar.transform);
        // The wave bar eases to each new percentage over half a second, and its label shows the HP
        // left.
        bar.time = 0.5f;
        // The top gems button opens the shop through GlobalManager, the same call as the
        // not-enough-gems popup's button.
        Btn("GemsButton", top.transform, () => glob.GoToShop(true));
        Btn("BackButton", top.transform, glob.GoBack);
        Btn("QuitButton", top.transform, glob.GoToQuit);
        ui.tutorial = Inactive(UI("Tutorial", canvas));
        // The cloud-saving overlay starts hidden and holds both the progress text and the save
        // result.
        ui.cloudSaveWorking = Inactive(UI("CloudSaving", canvas));
        ui.cloudSavingText = Text("CloudSavingText", ui.cloudSaveWorking.transform);
        ui.saveResult = Text("SaveResult", ui.cloudSaveWorking.transform);

        var bottom = UI("BottomHud", canvas);
        bottom.AddComponent<Canvas>();
        ui.bottomHud = bottom.AddComponent<UIElement>();
        var hud = bottom.AddComponent<HudController>();
        hud.markerMoveSpeed = 10;
        hud.selectedBackground = UI("Marker", bottom.transform).AddComponent<Image>();
        string[] screens = { "Towers", "Shop", "Skills", "Quests", "Social", "Settings" };
        UnityAction[] goTo = { glob.GoToTowers, glob.OpenShop, glob.GoToSkills, glob.GoToQuests, glob.GoToSocial, glob.GoToSettings };
        for (int i = 0; i < 6; i++)
            hud.buttons.Add(Btn(screens[i] + "Button", bottom.transform, goTo[i], 90 + 180 * i, 60));
        // The index order of screens and goTo fixes which button each UIReferences field gets;
        // Settings, at index 5, gets only settingsBg.
        hud.towersButton = hud.buttons[0];
        ui.towers = hud.buttons[0].gameObject;
        ui.shop = hud.buttons[1].gameObject;
        ui.skills = hud.buttons[2].gameObject;
        ui.quests = hud.buttons[3].gameObject;
        ui.social = hud.buttons[4].gameObject;
        ui.towersBg = hud.buttons[0].GetComponent<Image>();
        ui.shopBg = hud.buttons[1].GetComponent<Image>();
        ui.skillsBg = hud.buttons[2].GetComponent<Image>();
        ui.questsBg = hud.buttons[3].GetComponent<Image>();
        ui.socialBg = hud.buttons[4].GetComponent<Image>();
        ui.settingsBg = hud.buttons[5].GetComponent<Image>();
        // The quests "!" is a child of the Quests button and starts hidden; AchievementBase shows
        // it when a goal is met.
        ui.questsNotification = Inactive(Text("QuestsNotification", ui.quests.transform, "!").gameObject);

        // Towers screen: the shop's tower buttons, the selected tower's properties, upgrade, sell and info.
        var info = ui.towerInfoController = Panel<TowerInfoController>("TowerInfoPanel", "ShowTowerInfo", "HideTowerInfo", c => c.SetOnScreen(true), c => c.SetOnScreen(false));
        info.towerName = Text("InfoName", info.transform);
        info.towerDescription = Text("InfoDescription", info.transform);
        info.towerImage = UI("InfoImage", info.transform).AddComponent<Image>();
        info.damage = Text("InfoDamage", info.transform);
        info.range = Text("InfoRange", info.transform);
        info.cost = Text("InfoCost", info.transform);
        Btn("CloseInfoButton", info.transform, Send("HideTowerInfo"));
        var towersHud = Panel<TowersHUDController>("TowersPanel", "ShowTowers", "HideTowers",
            c => { c.UpdateTowerButtons(); map.towerTiles.ForEach(t => t.GetComponent<TowerTileController>().SetGlowing(true)); },
            c => map.towerTiles.ForEach(t => t.GetComponent<TowerTileController>().SetGlowing(false)));
        // Any coin change also refreshes the tower buttons, so their affordability follows the
        // balance.
        playerData.OnCoinsUpdated.AddListener(towersHud.UpdateTowerButtons);
        towersHud.timerText = Text("TowersTimer", towersHud.transform);
        ui.adUpgrade = towersHud.adUpgradeObj = UI("AdUpgrade", towersHud.transform);
        ui.freeUpgrade = towersHud.freeUpgradeObj = Btn("PropertiesButton", towersHud.transform, glob.ShowTowerPropertiesHud).gameObject;
        var list = UI("TowerList", towersHud.transform);
        list.AddComponent<ScrollRect>();
        // One button per tower prefab, at x 200 and 500, each opening the same info panel.
        for (int i = 0; i < 2; i++)
        {
            var prefab = factory.towerIdMap[i];
            var n = prefab.name;
            var b = UI(n + "Button", list.transform, 200 + 300 * i, 200).AddComponent<TowerButtonController>();
            b.towerPrefab = prefab;
            b.towerInfo = info;
            b.imageContainer = UI(n + "ImageContainer", b.transform).transform;
            b.towerImage = UI(n + "Image", b.imageContainer).AddComponent<Image>();
            b.priceText = Text(n + "Price", b.transform);
            b.detailsText = Text(n + "Name", b.transform);
            b.detailsButton = UI(n + "DetailsButton", b.transform);
            b.detailsButton.AddComponent<Image>();
            b.detailsButton.AddComponent<UIButton>();
        }

        var props = ui.selectedTowerController = Panel<SelectTowerController>("TowerPropertiesPanel", "ShowTowerProperties", "HideTowerProperties");
        var pt = props.transform;
        props.towerLevel = Text("TowerLevel", pt);
        props.damageObj = UI("DamageObj", pt);
        props.damage = Text("TowerDamage", props.damageObj.transform);
        props.properties = UI("Properties", pt);
        props.propertiesGoldmine = UI("PropertiesGoldmine", pt);
        props.gainsText = Text("GainsText", props.propertiesGoldmine.transform);
        props.targeting = Text("TargetingText", props.properties.transform);
        props.targetingImage = UI("TargetingImage", props.properties.transform).AddComponent<Image>();
        props.mode = Text("ModeText", props.properties.transform);
        // The two targeting buttons cycle the selected tower's mode and target type.
        Btn("TargetingModeButton", props.properties.transform, props.NextTargetingMode);
        var typeButton = Btn("TargetTypeButton", props.properties.transform, props.NextTowerTargetingType);
        props.changeTargetButton = typeButton.gameObject;
        props.targetingButtonImage = typeButton.GetComponent<Image>();
        props.changeTargetButtonText = Text("TargetTypeButtonText", typeButton.transform);
        props.changeTargetPanel = UI("FixedTargetPanel", props.properties.transform);
        // Upgrade and sell only send events, and those events open their panels through triggers.
        Btn("UpgradeButton", pt, Send("ShowTowerUpgrade"));
        Btn("SellButton", pt, Send("ShowSellTower"));
        Btn("ClosePropertiesButton", pt, glob.HideTowerPropertiesHud);

        // The upgrade panel runs Init each time it is shown, so it reflects the tower selected at
        // that moment.
        var up = ui.towerUpgradeController = Panel<TowerUpgradeController>("TowerUpgradePanel", "ShowTowerUpgrade", "HideTowerUpgrade", c => { c.SetOnScreen(true); c.Init(); }, c => c.SetOnScreen(false));
        var ut = up.transform;
        up.towerName = Text("UpgradeTowerName", ut);
        up.towerDescription = Text("UpgradeTowerDescription", ut);
        up.towerImage = UI("UpgradeTowerImage", ut).AddComponent<Image>();
        up.properties = UI("UpgradeProperties", ut);
        up.damage = Text("UpgradeDamage", up.properties.transform);
        up.damageUpgrade = Text("UpgradeDamagePlus", up.properties.transform);
        up.range = Text("UpgradeRange", up.properties.transform);
        up.rangeUpgrade = Text("UpgradeRangePlus", up.properties.transform);
        up.damageScaleAnim = up.damage.gameObject.AddComponent<DOTweenAnimation>();
        up.rangeScaleAnim = up.range.gameObject.AddComponent<DOTweenAnimation>();
        up.propertiesGoldmine = UI("UpgradeGoldmine", ut);
        up.gains = Text("UpgradeGains", up.propertiesGoldmine.transform);
        up.gainsUpgrade = Text("UpgradeGainsPlus", up.propertiesGoldmine.transform);
        up.cost = Text("UpgradeCost", ut);
        up.costX10 = Text("UpgradeCostX10", ut);
        Btn("UpgradeX1Button", ut, up.UpgradeTower);
        Btn("UpgradeX10Button", ut, up.UpgradeTowerX10);
        Btn("ShowX1Button", ut, up.ShowX1Values);
        Btn("ShowX10Button", ut, up.ShowX10Values);
        Btn("CloseUpgradeButton", ut, Send("HideTowerUpgrade"));

        var sell = ui.sellTowerPopup = Panel<SellTowerController>("SellTowerPopup", "ShowSellTower", "HideSellTower", c => c.SetOnScreen(true), c => c.SetOnScreen(false));
        sell.sellValueT = Text("SellValue", sell.transform);
        Btn("ConfirmSellButton", sell.transform, sell.Sell);
        Btn("CancelSellButton", sell.transform, Send("HideSellTower"));
        // "TowerSold" hides the sell popup and the properties panel, then plays the sell sound.
        On("TowerSold", () => { sell.GetComponent<UIElement>().Hide(false); sell.SetOnScreen(false); glob.HideTowerPropertiesHud(); sound.PlayTowerSell(); });

        // Popups.
        ui.notEnoughCoinsPopup = Panel<UIElement>("NotEnoughCoinsPopup", "ShowNotEnoughCoins", "HideNotEnoughCoins");
        Text("NotEnoughCoinsText", ui.notEnoughCoinsPopup.transform, "Not enough coins!");
        Btn("NotEnoughCoinsOkButton", ui.notEnoughCoinsPopup.transform, Send("HideNotEnoughCoins"));
        // BuyCoinsController sends "ShowNotEnoughGems" when the rubies fall short, which opens
        // this popup.
        ui.notEnoughGemsPopup = Panel<UIElement>("NotEnoughGemsPopup", "ShowNotEnoughGems", "HideNotEnoughGems");
        Text("NotEnoughGemsText", ui.notEnoughGemsPopup.transform, "Not enough gems!");
        Btn("GetGemsButton", ui.notEnoughGemsPopup.transform, () => glob.GoToShop(true));
        Btn("NotEnoughGemsOkButton", ui.notEnoughGemsPopup.transform, Send("HideNotEnoughGems"));
        var overlay = UI("PopupOverlay", canvas);
        overlay.AddComponent<Canvas>().enabled = false;
        // The overlay starts hidden, with its Canvas disabled.
        ui.popupOverlay = Inactive(overlay).AddComponent<UIElement>();
        ui.waveCompletePopup = Popup<Hud>("WaveCompletePopup", "Wave complete!");
        var failed = ui.waveFailedPopup = Popup<WaveFailedPopup>("WaveFailedPopup", "Wave failed!");
        failed.timerText = Text("RestartTimer", failed.transform);
        // The overlay follows the failed popup, shown and hidden with it.
        failed.OnShow.AddListener(() => ui.popupOverlay.Show(false));
        failed.OnHide.AddListener(() => ui.popupOverlay.Hide(false));

        // Shop: coin packs for gems, gem packs by in-app purchase.
        var shop = Panel<UIElement>("ShopPanel", "ShowShop", "HideShop");
        ui.shopScrollRect = shop.gameObject.AddComponent<ScrollRect>();
        ui.coinsAd = UI("CoinsAd", shop.transform);
        ui.gemsAd = UI("GemsAd", shop.transform);
        var packs = new List<CoinPackController>();
        // Three packs, named CoinPack1 to CoinPack3, each with its kills and gem value.
        foreach (var (kills, gems) in new[] { (50L, 10L), (250L, 40L), (1000L, 120L) })
        {
            var p = UI("CoinPack" + (packs.Count + 1), shop.transform).AddComponent<CoinPackController>();
            p.kills = kills;
            p.gemValue = gems;
            p.coinsText = Text(p.name + "Coins", p.transform);
            p.gemsText = Text(p.name + "Gems", p.transform);
            Btn(p.name + "Button", p.transform, p.Buy);
            packs.Add(p);
        }
        // A second "ShowShop" trigger refreshes every pack whenever the shop opens.
        On("ShowShop", () => packs.ForEach(p => p.UpdateAvailable()));
        // BuyCoinsController.Buy sends "HideBuyCoins" after a purchase, which closes this popup.
        var buy = ui.buyCoinsController = Panel<BuyCoinsController>("BuyCoinsPopup", "ShowBuyCoins", "HideBuyCoins");
        buy.coinsText = Text("BuyCoinsCoins", buy.transform);
        buy.gemsText = Text("BuyCoinsGems", buy.transform);
        Btn("BuyCoinsButton", buy.transform, buy.Buy);
        Btn("CancelBuyCoinsButton", buy.transform, Send("HideBuyCoins"));
        foreach (var id in IAPManager.idValueDict.Keys)
        {
            // The button name uses the product id from its seventeenth character on; Substring
            // throws ArgumentOutOfRangeException for an id shorter than 16 characters.
            var b = Btn("Gems" + id.Substring(16) + "Button", shop.transform, null);
            var pack = b.gameObject.AddComponent<IAPButton>();
            pack.productId = id;
            // The click starts the purchase, and the IAP manager gets both success and failure.
            b.onClick.AddListener(pack.Purchase);
            pack.onPurchaseComplete.AddListener(iap.PurchaseComplete);
            pack.onPurchaseFailed.AddListener(iap.PurchaseFailed);
        }

        // Skills: tap damage (coins), the ad damage upgrade and the twelve tap skills (gems).
        var skillsPanel = Panel<UIElement>("SkillsPanel", "ShowSkills", "HideSkills").transform;
        var dmg = UI("TapDamage", skillsPanel).AddComponent<DamageSkillElement>();
        dmg.currentValue = Text("TapDamageValue", dmg.transform);
        dmg.upgradeValue = Text("TapDamageUpgrade", dmg.transform);
        dmg.upgradeCost = Text("TapDamageCost", dmg.transform);
        dmg.upgradeAnim = dmg.gameObject.AddComponent<DOTweenAnimation>();
        Btn("TapDamageButton", dmg.transform, dmg.Upgrade);
        // Opening the skills panel refreshes the tap damage row each time.
        On("ShowSkills", dmg.Init);
        var ad = Add<TapDamageUpgradeController>("DamageAd", skills.transform);
        ui.damageAdUpgrade = UI("DamageAdRow", skillsPanel);
        ad.upgradeName = "damageAdUpgrade";
        ad.upgradeTimeout = 7200;
        ad.timerText = Text("DamageAdTimer", ui.damageAdUpgrade.transform);
        ad.adButton = Btn("WatchAdButton", ui.damageAdUpgrade.transform, ad.Consume);
        // A consumed ad upgrades the tap damage, then the row is redrawn.
        ad.OnConsume.AddListener(() => { gm.tapDamageManager.UpgradeDamage(); dmg.Init(); });
        ad.localNotification = true;
        ad.notificationTitle = "Free damage upgrade";
        ad.notificationMessage = "Watch an ad to upgrade your tap damage for free!";
        // One array shared by several skills; SkillUI copies it for each.
        float[] chances = { 0, 5, 10, 15, 20 };
        skills.skills.AddRange(new[] {
            SkillUI(skillsPanel, skills.transform, "penetration", 100, "", new float[] { 1, 2, 3, 4, 5 }, 50, 100, 200, 400),
            SkillUI(skillsPanel, skills.transform, "criticalChance", 200, "%", chances, 30, 60, 120, 240),
            SkillUI(skillsPanel, skills.transform, "criticalDamage", 300, "%", new float[] { 100, 150, 200, 250, 300 }, 30, 60, 120, 240),
            SkillUI(skillsPanel, skills.transform, "coldFingers", 400, "%", chances, 30, 60, 120, 240),
            SkillUI(skillsPanel, skills.transform, "coinThief", 500, "%", chances, 40, 80, 160, 320),
            SkillUI(skillsPanel, skills.transform, "diamondThief", 600, "%", new float[] { 0, 1, 2, 3, 4 }, 60, 120, 240, 480),
            SkillUI(skillsPanel, skills.transform, "shadowCombo", 700, "%", chances, 40, 80, 160, 320),
            SkillUI(skillsPanel, skills.transform, "stun", 800, "%", chances, 40, 80, 160, 320),
            SkillUI(skillsPanel, skills.transform, "teleportation", 900, "%", chances, 50, 100, 200, 400),
            SkillUI(skillsPanel, skills.transform, "knockback", 1000, "%", chances, 40, 80, 160, 320),
            SkillUI(skillsPanel, skills.transform, "fieryFingers", 1100, "%", new float[] { 0, 10, 20, 30, 40 }, 50, 100, 200, 400),
            SkillUI(skillsPanel, skills.transform, "bonusDamage", 1200, "%", new float[] { 0, 10, 25, 50, 100 }, 50, 100, 200, 400) });

        var tap = gm.tapDamageManager = Add<TapManager>("TapManager");
        var tapImage = Player.Prefab("TapImage");
        tapImage.AddComponent<SpriteRenderer>();
        tap.playerTapPrefabs.Add(tapImage);
        tap.stunPrefab = Player.Prefab("Stun");
        tap.stunPrefab.AddComponent<StunController>();
        tap.teleportPrefab = Player.Prefab("Teleport");
        tap.teleportPrefab.AddComponent<TeleportController>();
        // The teleport animation's event calls End when it finishes.
        tap.teleportPrefab.AddComponent<Animator>().clips.Add(Anim("teleport", "End"));

        // Quests, social (leaderboard), settings (music, sounds, sign-in, cloud save), quit.
        Panel<UIElement>("QuestsPanel", "ShowQuests", "HideQuests");
        var board = Panel<LeaderboardController>("SocialPanel", "ShowSocial", "HideSocial", c => c.Populate());
        board.maxEntries = 10;
        board.scrollRect = board.gameObject.AddComponent<ScrollRect>();
        board.scrollViewContent = UI("LeaderboardContent", board.transform);
        // Ten rows for the ten maxEntries, all hidden until the board is populated.
        for (int i = 0; i < 10; i++)
        {
            var box = UI("Row" + i, board.scrollViewContent.transform).AddComponent<LeaderboardInfobox>();
            box.position = Text(box.name + "Position", box.transform);
            box.playerName = Text(box.name + "Name", box.transform);
            box.basicPlayerName = UI(box.name + "BasicName", box.transform).AddComponent<UnityEngine.UI.Text>();
            box.wave = Text(box.name + "Wave", box.transform);
            box.playerAvatar = UI(box.name + "Avatar", box.transform).AddComponent<Image>();
            board.infoBoxes.Add(Inactive(box.gameObject));
        }
        // Logging in fills the leaderboard, as opening the social panel does.
        login.OnLogin.AddListener(board.Populate);
        var set = Panel<SettingsController>("SettingsPanel", "ShowSettings", "HideSettings", c => c.Init());
        set.musicToggle = MakeToggle(set.transform, "Music", music.SetMusic);
        set.soundsToggle = MakeToggle(set.transform, "Sounds", sound.SetSounds);
        var loginButton = Btn("LoginButton", set.transform, login.Login).gameObject.AddComponent<CustomUIButton>();
        loginButton.enabledColor = loginButton.textEnabledColor = Color.white;
        loginButton.disabledColor = loginButton.textDisabledColor = Color.gray;
        // After a login the login button is disabled.
        login.OnLogin.AddListener(() => loginButton.SetEnabled(false));
        // The cloud save buttons start hidden.
        ui.cloudSaveButton = Inactive(UI("CloudSave", set.transform));
        Btn("UploadButton", ui.cloudSaveButton.transform, login.UploadPlayerData);
        Btn("DownloadButton", ui.cloudSaveButton.transform, login.DownloadPlayerData);
        var quit = Panel<UIElement>("QuitPanel", "ShowQuit", "HideQuit").transform;
        Text("QuitText", quit, "Quit the game?");
        Btn("QuitYesButton", quit, glob.QuitApp);
        // Declining to quit goes back through GlobalManager.
        Btn("QuitNoButton", quit, glob.GoBack);
    }

    // A settings toggle: its button flips it, its events set the option and its label.
    static CustomToggleController MakeToggle(Transform parent, string name, UnityAction<bool> set)
    {
        // A null onClick leaves SimpleToggle as the button's only listener, and the toggle's
        // events then set the option and the label.
        var b = Btn(name + "Toggle", parent, null);
        var t = b.gameObject.AddComponent<CustomToggleController>();
        b.onClick.AddListener(t.SimpleToggle);
        var label = Text(name + "State", b.transform);
        t.ToggleOn.AddListener(() => { set(true); label.text = "On"; });
        t.ToggleOff.AddListener(() => { set(false); label.text = "Off"; });
        return t;
    }
}
