/*
 * Stores the player's progress in one save file under persistent storage. Game-wide data covers
 * rubies, the tutorial flag, the kill count, achievement counters and skill levels, plus a
 * LevelData record for each level. The Instance property finds or creates the single PlayerData
 * object and loads the file on first access; when no file exists it falls back to defaults and
 * migrates gamedata.save and PlayerPrefs data. GetPlayerDataJson and LoadPlayerDataFromJson
 * convert the data to and from JSON, and SaveFileFormat wraps that JSON. Coins, DamageLevel,
 * WaveLevel, TowerData and LevelName act on the level chosen by LoadLevelData, which has to run
 * before them. Saving happens on quit, on pause and on explicit Save calls.
 */
using System.IO;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
/// <summary>
/// Representation of a tower with certain level and position on the level grid
/// </summary>
public class TowerData
{
    /// <summary>
    /// Loading uses -1 for a missing type or position, 1 for a missing level and 0 for missing
    /// targeting values.
    /// </summary>
    public int type;
    public long level;
    public int posX;
    public int posY;
    public int targetingType;
    public int targetingMode;

}

/// <summary>
/// Raw level data
/// </summary>
public class LevelData
{
    public string levelName;
    public BigInteger coins;
    public long damageLevel;    //Level if Damage Upgrade
    public long waveLevel;      //Progress
    public List<TowerData> towerList;

    /// <summary>
    /// Starting values for a level with no saved record: 200 coins, damage and wave level 1, no
    /// towers.
    /// </summary>
    public void Init()
    {
        coins = 200;
        damageLevel = 1;
        waveLevel = 1;
        towerList = new List<TowerData>();
    }

    /// <summary>
    /// Builds the JSON for one level. Coins are written as the BigInteger's string form, which
    /// LoadFromJson parses back, and a towers object is added even when the list is empty.
    /// </summary>
    public JSONObject GetLevelDataJson()
    {
        JSONObject root = new JSONObject();

        root.AddField("levelName", levelName);
        root.AddField("coins", coins.ToString());
        root.AddField("damageLevel", damageLevel);
        root.AddField("waveLevel", waveLevel);
        

        //Towers
        JSONObject towers = new JSONObject();
        if(towerList.Count > 0)
        {
            for (int i = 0; i < towerList.Count; i++)
            {
                JSONObject towerObj = new JSONObject();
                towerObj.AddField("type", towerList[i].type);
                towerObj.AddField("level", towerList[i].level);
                towerObj.AddField("x", towerList[i].posX);
                towerObj.AddField("y", towerList[i].posY);
                towerObj.AddField("targetingType", towerList[i].targetingType);
                towerObj.AddField("targetingMode", towerList[i].targetingMode);
                towers.Add(towerObj);
            }
        }

        root.AddField("towers", towers);
        return root;
    }

    public void LoadFromJson(JSONObject root)
    {
        // A record without a name gets "unknown", and PlayerData drops records with that name.
        root.GetField(out levelName, "levelName", "unknown");
        string coinsStr = string.Empty;
        root.GetField(out coinsStr, "coins", "200");

        long temp;
        // Coins normally come back as a string; if the string read is empty, the field is read
        // again as a number, with 200 as fallback.
        if (!string.IsNullOrEmpty(coinsStr))
            coins = new BigInteger(coinsStr);
        else
        {
            temp = 200;
            root.GetField(out temp, "coins", 200);
            coins = new BigInteger(temp);
        }

          
        root.GetField(out damageLevel, "damageLevel", 1);
        root.GetField(out waveLevel, "waveLevel", 1);

        //Towers
        JSONObject towers = root.GetField("towers");
        // Replaced rather than appended to, so loading twice does not duplicate towers; a missing
        // towers field gives an empty list.
        towerList = new List<TowerData>();

        if (towers != null)
        {
            if (towers.list != null)
            {
                foreach (JSONObject towerObj in towers.list)
                {
                    var t = new TowerData();
                    towerObj.GetField(out t.type, "type", -1);
                    towerObj.GetField(out t.level, "level", 1);
                    towerObj.GetField(out t.posX, "x", -1);
                    towerObj.GetField(out t.posY, "y", -1);
                    towerObj.GetField(out t.targetingType, "targetingType", 0);
                    towerObj.GetField(out t.targetingMode, "targetingMode", 0);

                    towerList.Add(t);
                }
            }
        }
    }
}

/// <summary>
/// Reads and writes a save file holding a single string in the binary layout used by earlier versions
/// </summary>
static class SaveFileFormat
{
    /// <summary>
    /// Checks a leading byte of 0, skips 16 bytes, checks a byte of 6, skips a 4-byte integer and
    /// returns the length-prefixed string that follows. Any other marker byte throws
    /// InvalidDataException.
    /// </summary>
    public static string ReadString(Stream stream)
    {
        BinaryReader reader = new BinaryReader(stream);
        if (reader.ReadByte() != 0)
            throw new InvalidDataException("Unexpected save file header");
        reader.ReadBytes(16);
        if (reader.ReadByte() != 6)
            throw new InvalidDataException("Unexpected save file content");
        reader.ReadInt32();
        return reader.ReadString();
    }

    /// <summary>
    /// Writes the layout ReadString expects: byte 0, four 4-byte integers that fill the 16 skipped
    /// bytes, byte 6, one more integer, the length-prefixed string and a closing byte 11. The
    /// writer is flushed but not disposed, so the caller still owns and closes the stream.
    /// </summary>
    public static void WriteString(Stream stream, string value)
    {
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write((byte)0);
        writer.Write(1);
        writer.Write(-1);
        writer.Write(1);
        writer.Write(0);
        writer.Write((byte)6);
        writer.Write(1);
        writer.Write(value);
        writer.Write((byte)11);
        writer.Flush();
    }
}

public class PlayerData : MonoBehaviour
{
    /// <summary>
    /// File name under Application.persistentDataPath, used for both load and save.
    /// </summary>
    private const string filename = "playerData.save";

    private static PlayerData _instance;
    public static PlayerData Instance
    {
        get
        {
            // Looks for a PlayerData already in the scene before creating one. _instance is set
            // before LoadFromFile runs, so any Instance access during loading returns this object
            // instead of loading again.
            if(_instance == null)
            {
                _instance = FindObjectOfType<PlayerData>();
                if (_instance == null)
                {
                    GameObject obj = new GameObject("PlayerData");
                    _instance = obj.AddComponent<PlayerData>();
                }
                _instance.LoadFromFile(filename);
            }

            return _instance;
        }
    }

    /// <summary>
    /// Invoked on every Rubies assignment, even when the value is unchanged.
    /// </summary>
    public UnityEvent OnRubiesUpdated;
    private BigInteger _rubies;
    public BigInteger Rubies
    {
        get
        {
            return _rubies;
        }
        set
        {
            // A drop counts toward gems spent by the difference: 500 to 350 adds 150. Gains are
            // not counted.
            if (value < _rubies)
            {
                MakeAchievementProgress(AchievementStrings.gemsSpent, _rubies - value);
            }
            _rubies = value;
            OnRubiesUpdated.Invoke();
        }
    }

    private bool _tutorialFinished;
    public bool TutorialFinished
    {
        get
        {
            return _tutorialFinished;
        }
        set
        {
            _tutorialFinished = value;
        }
    }

    private long _kills;
    public long Kills
    {
        get
        {
            return _kills;
        }
        set
        {
            _kills = value;
        }
    }


    public UnityEvent OnCoinsUpdated;
    /// <summary>
    /// Reads and writes the current level's coins, so LoadLevelData must have run first.
    /// </summary>
    public BigInteger Coins
    {
        get
        {
            return currentLevelData.coins;
        }
        set
        {
            // Only gains count toward coins collected: 200 to 260 adds 60, and spending adds
            // nothing. OnCoinsUpdated fires on every assignment.
            if (value > currentLevelData.coins)
            {
                //Collected More
                MakeAchievementProgress(AchievementStrings.coinsCollected, value - currentLevelData.coins);
            }
            currentLevelData.coins = value;
            OnCoinsUpdated.Invoke();
        }
    }

    public long DamageLevel
    {
        get
        {
            return currentLevelData.damageLevel;
        }
        set
        {
            currentLevelData.damageLevel = value;
        }
    }

    public long WaveLevel
    {
        get
        {
            return currentLevelData.waveLevel;
        }
        set
        {
            currentLevelData.waveLevel = value;
        }
    }

    public List<TowerData> TowerData
    {
        get
        {
            return currentLevelData.towerList;
        }
        set
        {
            currentLevelData.towerList = value;
        }
    }

    /// <summary>
    /// LeaderboardController also uses this as the leaderboard statistic name.
    /// </summary>
    public string LevelName
    {
        get
        {
            return currentLevelData.levelName;
        }
    }

    public UnityEvent OnAchievementDataUpdated;
    /// <summary>
    /// Counters keyed by the AchievementStrings names; a missing key reads as 0 through
    /// GetAchievementValue.
    /// </summary>
    Dictionary<string, BigInteger> achievementProgress;
    /// <summary>
    /// Skills keyed by name. Only each skill's level is saved; values and upgrade costs come from
    /// AddSkill.
    /// </summary>
    Dictionary<string, Skill> skills;

    /// <summary>
    /// Every level record loaded or created. currentLevelData points into this list, so changes
    /// made through the level properties are kept in it for saving.
    /// </summary>
    List<LevelData> mAvailableLevelData;
    LevelData currentLevelData;

    /// <summary>
    /// Serialises everything to one JSON string; the key names and shapes here must match what
    /// LoadPlayerDataFromJson reads.
    /// </summary>
    public string GetPlayerDataJson()
    {
        JSONObject root = new JSONObject();
        root.AddField("rubies", _rubies.ToString());
        root.AddField("tutorialFinished", _tutorialFinished);
        root.AddField("kills", _kills);

        //Level
        JSONObject levels = new JSONObject();
        if (mAvailableLevelData.Count > 0)
        {
            for (int i = 0; i < mAvailableLevelData.Count; i++)
            {
                // Records named "unknown" are skipped, matching the loader, which drops them too.
                if (mAvailableLevelData[i].levelName == "unknown")
                    continue;

                var levelData = mAvailableLevelData[i].GetLevelDataJson();
                levels.Add(levelData);
            }
        }

        root.AddField("levels", levels);

        //Achievements
        JSONObject achievements = new JSONObject();
        if (achievementProgress.Count > 0)
        {
            foreach (var ach in achievementProgress)
            {
                // Each counter is written as its own one-key object holding the value as a string,
                // since the loader reads the first key and first value of each entry.
                JSONObject achievementObj = new JSONObject();
                achievementObj.AddField(ach.Key, ach.Value.ToString());
                achievements.Add(achievementObj);
            }
        }

        root.AddField("achievements", achievements);

        //Skills
        JSONObject skillsTree = new JSONObject();
        // Skills are written as fields keyed by name, each repeating the name inside; the loader
        // uses that inner name, not the field key.
        foreach(var skill in skills)
        {
            JSONObject skillObj = new JSONObject();
            skillObj.AddField("level", skill.Value.level);
            skillObj.AddField("name", skill.Key);
            skillsTree.AddField(skill.Key, skillObj);
        }

        root.AddField("skills", skillsTree);

        return root.ToString();
    }

    /// <summary>
    /// Rebuilds every collection from a JSON string, replacing what was there. Missing sections
    /// give empty collections, and rubies default to 300.
    /// </summary>
    public void LoadPlayerDataFromJson(string playerDataString)
    {
        var root = new JSONObject(playerDataString);
        string rubiesStr = string.Empty;
        root.GetField(out rubiesStr, "rubies", "300");

        if (!string.IsNullOrEmpty(rubiesStr))
            _rubies = new BigInteger(rubiesStr);
        else
        {
            long temp = 300;
            root.GetField(out temp, "rubies", 300);
            _rubies = new BigInteger(temp);
        }

        root.GetField(out _tutorialFinished, "tutorialFinished", false);
        root.GetField(out _kills, "kills", 0);


        //Levels
        var levels = root.GetField("levels");
        mAvailableLevelData = new List<LevelData>();

        if (levels != null)
        {
            if (levels.list != null)
            {
                foreach (var levelObj in levels.list)
                {
                    LevelData levelData = new LevelData();
                    levelData.LoadFromJson(levelObj);

                    if (levelData.levelName == "unknown")
                        continue;

                    mAvailableLevelData.Add(levelData);
                }
            }
        }

        //Achievements
        achievementProgress = new Dictionary<string, BigInteger>();
        var achievements = root.GetField("achievements");
        if (achievements != null)
        {
            if (achievements.list != null)
            {
                for (int i = 0; i < achievements.list.Count; i++)
                {
                    JSONObject achObj = achievements.list[i];
                    // A counter written as a string is parsed as a BigInteger; otherwise its
                    // integer value is used. A repeated key makes Dictionary.Add throw.
                    if (!string.IsNullOrEmpty(achObj.list[0].str))
                    {
                        //Big integer
                        achievementProgress.Add(achObj.keys[0], new BigInteger(achObj.list[0].str));
                    }
                    else
                    {
                        //little integer
                        achievementProgress.Add(achObj.keys[0], new BigInteger(achObj.list[0].i));
                    }
                }
            }
        }

        //Skills
        skills = new Dictionary<string, Skill>();
        var skillsList = root.GetField("skills");
        if (skillsList != null)
        {
            if(skillsList.list != null)
            {
                for(int i = 0; i < skillsList.list.Count; i++)
                {
                    JSONObject skillObj = skillsList.list[i];
                    Skill skill = new Skill();
                    skillObj.GetField(out skill.level, "level", 0);
                    string skillName;
                    skillObj.GetField(out skillName, "name", string.Empty);
                    // A skill without a name is stored under an empty key; two skills with the
                    // same name make Add throw.
                    skills.Add(skillName, skill);
                }
            }
        }
    }

    //Need for save level after level completition
    public void LoadLevelData(string levelName)
    {
        // Covers a call made before any data is loaded.
        if (mAvailableLevelData == null)
            mAvailableLevelData = new List<LevelData>();

        bool PresentedInList = false;
        // Selects the first record with a matching name. Otherwise a new record with Init defaults
        // is created and added to the list, so it is saved from then on.
        for (int i = 0; i < mAvailableLevelData.Count; i++)
        {
            var lvlData = mAvailableLevelData[i];
            if (lvlData.levelName == levelName)
            {
                PresentedInList = true;
                currentLevelData = lvlData;
                break;
            }
        }

        if (!PresentedInList)
        {
            currentLevelData = new LevelData();
            currentLevelData.Init();
            currentLevelData.levelName = levelName;
            mAvailableLevelData.Add(currentLevelData);
        }
    }

    private void LoadFromFile(string fName)
    {
        // No save file means defaults are set and data from gamedata.save and PlayerPrefs is
        // migrated instead.
        if (!File.Exists(Application.persistentDataPath + "/" + fName))
        {
            Init();
            return;
        }

        using FileStream file = File.Open(Application.persistentDataPath + "/" + fName, FileMode.Open);

        // Reads the string out of the SaveFileFormat envelope; a bad header throws before any data
        // is replaced.
        string playerData = SaveFileFormat.ReadString(file);
        LoadPlayerDataFromJson(playerData);

        file.Close();
    }

    public void Save()
    {
        //To Get tower List

        GameManager gm = FindObjectOfType<GameManager>();
        // The tower list is taken from the GameManager at save time; a scene without one, or
        // before a level is loaded, keeps the stored list.
        if (gm != null && currentLevelData != null)
            currentLevelData.towerList = gm.GetTowerList();

        // File.Create creates the save file or truncates the existing one, so each save fully
        // replaces the last.
        Stream stream = File.Create(Application.persistentDataPath + "/" + filename);

        SaveFileFormat.WriteString(stream, GetPlayerDataJson());
        stream.Close();
    }



    /// <summary>
    /// The collections must exist before the migrations add to them. Skill Load is called last and
    /// needs a SkillsController in the scene.
    /// </summary>
    private void Init()
    {
        mAvailableLevelData = new List<LevelData>();
        achievementProgress = new Dictionary<string, BigInteger>();
        skills = new Dictionary<string, Skill>();
        _rubies = 300;
        _tutorialFinished = false;
        _kills = 0;

        MigrateLevel1Data();
        MigrateAchievementData();

        FindObjectOfType<SkillsController>().skills.ForEach((sc) => { sc.Load(); });
    }

    private void MigrateAchievementData()
    {
        // Counters kept in PlayerPrefs as one JSON object are copied in by key, each from its
        // integer value. The key is then deleted, so they are copied at most once.
        string achString = PlayerPrefs.GetString("achievements");
        if (!string.IsNullOrEmpty(achString))
        {
            var jsonObj = new JSONObject(achString);
            for (int i = 0; i < jsonObj.list.Count; i++)
            {
                string achName = jsonObj.keys[i];
                JSONObject obj = jsonObj.list[i];

                achievementProgress.Add(achName, new BigInteger(obj.i));
            }
        }
        PlayerPrefs.DeleteKey("achievements");
    }


    /// <summary>
    /// Turns a gamedata.save file, read with the same envelope, into a "level1" record; its
    /// "damage" and "maxLevel" fields become damageLevel and waveLevel. It runs only from Init, so
    /// it stops running once playerData.save exists.
    /// </summary>
    private void MigrateLevel1Data()
    {
        if (File.Exists(Application.persistentDataPath + "/gamedata.save"))
        {
            using FileStream file = File.Open(Application.persistentDataPath + "/gamedata.save", FileMode.Open);

            var playerData = SaveFileFormat.ReadString(file);

            //parse/load for migration
            LevelData levelData = new LevelData();
            levelData.levelName = "level1";
            levelData.coins = 200;
            levelData.damageLevel = 1;
            levelData.waveLevel = 1;

            levelData.towerList = new List<TowerData>();

            // An empty string keeps the default level1 values.
            if (!string.IsNullOrEmpty(playerData))
            {
                JSONObject jsonObject = new JSONObject(playerData);
                //Coins
                string coinsStr = string.Empty;
                jsonObject.GetField(out coinsStr, "coins", "200");

                long temp;
                if (!string.IsNullOrEmpty(coinsStr))
                    levelData.coins = new BigInteger(coinsStr);
                else
                {
                    temp = 200;
                    jsonObject.GetField(out temp, "coins", 200);
                    levelData.coins = new BigInteger(temp);
                }
                //Levels
                jsonObject.GetField(out levelData.damageLevel, "damage", 1);
                jsonObject.GetField(out levelData.waveLevel, "maxLevel", 1L);

                //Towers
                JSONObject towers = jsonObject.GetField("towers");
                levelData.towerList = new List<TowerData>();
                if (towers.list != null)
                {
                    foreach (JSONObject towerObj in towers.list)
                    {
                        var t = new TowerData();
                        towerObj.GetField(out t.type, "type", -1);
                        towerObj.GetField(out t.level, "level", 1);
                        towerObj.GetField(out t.posX, "x", -1);
                        towerObj.GetField(out t.posY, "y", -1);
                        towerObj.GetField(out t.targetingType, "targetingType", 0);
                        towerObj.GetField(out t.targetingMode, "targetingMode", 0);

                        levelData.towerList.Add(t);
                    }
                }
            }

            file.Close();
            mAvailableLevelData.Add(levelData);
        }
    }

    /// <summary>
    /// Writes the save on quit so changes made since the last save reach the file.
    /// </summary>
    void OnApplicationQuit()
    {
        Save();
    }

    /// <summary>
    /// Always stores the value, but OnAchievementDataUpdated fires only when an existing counter
    /// changes; adding a new key raises no event.
    /// </summary>
    public void SetAchievementValue(string property, BigInteger val)
    {
        bool valueWasChanged = false;

        if (achievementProgress.ContainsKey(property))
        {
            if (val != achievementProgress[property])
            {
                valueWasChanged = true;
            }
        }
        achievementProgress[property] = val;

        if (valueWasChanged)
        {
            OnAchievementDataUpdated.Invoke();
        }
    }

    public BigInteger GetAchievementValue(string property)
    {
        // A missing counter is created at 0, so reading a counter also adds its key to the save.
        if (!achievementProgress.ContainsKey(property))
            achievementProgress[property] = 0;

        return achievementProgress[property];
    }

    /// <summary>
    /// Because GetAchievementValue creates a missing key first, the update event fires whenever val
    /// is not zero.
    /// </summary>
    public void MakeAchievementProgress(string property, BigInteger val)
    {
        BigInteger progress = GetAchievementValue(property);
        progress += val;
        SetAchievementValue(property, progress);
    }

    /// <summary>
    /// Keeps an existing entry with its loaded level but replaces its values and upgrade costs with
    /// copies of toAdd's. Returns the stored Skill, which may not be toAdd.
    /// </summary>
    public Skill AddSkill(string skillName, Skill toAdd)
    {
        if (!skills.ContainsKey(skillName))
        {
            skills.Add(skillName, toAdd);
        }
        skills[skillName].values = new List<float>(toAdd.values);
        skills[skillName].upgradeCosts = new List<int>(toAdd.upgradeCosts);

        return skills[skillName];
    }

    public void SetSkill(string skillName, Skill skill)
    {
        skills[skillName] = skill;
    }

    public Skill GetSkill(string skillName)
    {
        // Throws KeyNotFoundException for a name that was never added.
        return skills[skillName];
    }

    private void Start()
    {
        // A zero streak means none has started, so the current time is stored and the streak set
        // to 1.
        if(GetAchievementValue(AchievementStrings.daysInARow) == 0)
        {
            PlayerPrefs.SetString("lastTimestamp", System.DateTime.Now.ToString("o"));
            SetAchievementValue(AchievementStrings.daysInARow, 1);
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // On resume, compares the stored day with today: the same day changes nothing, the next
        // day adds 1 and any other gap resets to 1. Stamped Monday and resumed Tuesday gives +1;
        // resumed Thursday gives 1. The stamp uses the round-trip "o" format that DateTime.Parse
        // reads back.
        if(!pause)
        {
            if (string.IsNullOrEmpty(PlayerPrefs.GetString("lastTimestamp")))
                return;
            System.DateTime last = System.DateTime.Parse(PlayerPrefs.GetString("lastTimestamp"));

            if (last.Date == System.DateTime.Now.Date)
                return;

            if (last.Date.AddDays(1) == System.DateTime.Now.Date)
            {
                MakeAchievementProgress(AchievementStrings.daysInARow, 1);
                PlayerPrefs.SetString("lastTimestamp", System.DateTime.Now.ToString("o"));
            }
            else
            {
                SetAchievementValue(AchievementStrings.daysInARow, 1);
                PlayerPrefs.SetString("lastTimestamp", System.DateTime.Now.ToString("o"));
            }

        } else
        {
            //Save on pause
            Save();
        }
    }
}


//Static achievements strings
public class AchievementStrings
{
    /// <summary>
    /// Keys into achievementProgress and the saved achievements JSON; a renamed key starts from 0,
    /// as counters saved under the old name are no longer read.
    /// </summary>
    public const string adsWatched = "adsWatched";
    public const string tapDamage = "tapDamage";
    public const string towerDamage = "towerDamage";
    public const string towerKills = "towerKills";
    public const string enemiesTapped = "enemiesTapped";
    public const string coinPouches = "coinPouches";
    public const string enemiesKilled = "enemiesKilled";
    public const string flyingSquashed = "flyingSquashed";
    public const string coinsCollected = "coinsCollected";
    public const string gemsSpent = "gemsSpent";
    public const string bossKills = "bossKills";
    public const string towerUpgrades = "towerUpgrades";
    public const string damageUpgrades = "damageUpgrades";
    public const string crabsKilled = "crabsKilled";
    public const string leftoverCoins = "leftoverCoins";
    public const string chestsOpened = "chestsOpened";
    public const string maxTowerLevel = "maxTowerLevel";
    public const string enemiesSpawned = "enemiesSpawned";
    public const string lastSecondSave = "lastSecondSave";
    public const string daysInARow = "daysInARow";
}
