/*
 * Runs one level. Awake, and Init again after a cloud restore, rebuilds the saved towers on the
 * map's cells and ties the HUD to PlayerData's coin and ruby events. StartWave computes per-enemy
 * HP and reward for currentLevel and starts a spawning coroutine; Spawn takes enemies from pools
 * and adds their HP to the wave total. Update completes the wave once nothing is left to spawn or
 * alive, which saves progress and chains NextWave into StartWave. OnEnemyReachedEnd instead clears
 * the wave, and waveId makes any running coroutine stop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Runs the level: the saved towers, the waves of enemies, the rewards and the HUD.
/// </summary>
public class GameManager : MonoBehaviour
{
	public MapController map;
	public GameplaySettings gameplaySettings;
	public TapManager tapDamageManager;

	public GameObject moneyTextPrefab;
	public GameObject damageTextPrefab;
	public GameObject coinPrefab;
	public GameObject gemPrefab;

	public TextMeshProUGUI coinsText;
	public Counter gemsCounter;
	public Counter waveCounter;
	public Transform coinsPlace;
	public Transform gemsPlace;
	public UIHealthBarController waveHealthBar;

	/// <summary>
	/// Rebuilt by Init; pausing, selection and GetTowerList all work on this list.
	/// </summary>
	public List<Tower> currentTowers;
	/// <summary>
	/// Enemies alive in the current wave; EnemyDied removes them, and Update and UpdateWaveHp read
	/// the count and their HP.
	/// </summary>
	public List<Enemy> currentSpawnedEnemies;
	[HideInInspector]
	public Tower selectedTower;
	public float globalSpeedMultiplier = 1;
	public float increment;
	[HideInInspector]
	public long currentLevel;
	[HideInInspector]
	public bool waveCompleted;
	[HideInInspector]
	public WaveInfo waveInfo;

	SoundManager soundManager;
	MusicManager musicManager;
	UIReferences uiReferences;
	/// <summary>
	/// Each StartWave and each failure bumps it; a SpawnEnemies coroutine keeps running only while
	/// its own id still equals it.
	/// </summary>
	int waveId;
	bool waveRunning;
	/// <summary>
	/// Counts down in Spawn; zero with no live enemies means the wave is complete.
	/// </summary>
	int enemiesToSpawn;
	/// <summary>
	/// Sum of maxHp of every enemy spawned this wave, which the health bar treats as 100%.
	/// </summary>
	BigInteger waveHp;

	GameState _gameState;
	public GameState gameState
	{
		get
		{
			return _gameState;
		}
		// Setting it pauses or resumes every enemy and tower present at that moment; any value
		// other than Paused also restarts the gameplay music.
		set
		{
			_gameState = value;
			bool paused = value == GameState.Paused;
			currentSpawnedEnemies.ForEach(e => e.SetPaused(paused));
			currentTowers.ForEach(t => t.paused = paused);
			if (!paused)
			{
				musicManager.PlayGameplay();
			}
		}
	}

	void Awake()
	{
		soundManager = FindObjectOfType<SoundManager>();
		musicManager = FindObjectOfType<MusicManager>();
		uiReferences = FindObjectOfType<UIReferences>();
		// Any coin or ruby change redraws the HUD, whoever makes it.
		PlayerData.Instance.OnCoinsUpdated.AddListener(UpdateHud);
		PlayerData.Instance.OnRubiesUpdated.AddListener(UpdateHud);
		Init();
	}

	/// <summary>
	/// Loads this level's data and rebuilds its saved towers; also called after a cloud restore.
	/// </summary>
	public void Init()
	{
		PlayerData.Instance.LoadLevelData(SceneManager.GetActiveScene().name);
		currentLevel = PlayerData.Instance.WaveLevel;

		// Existing towers are deleted first, so a second Init after a restore does not place
		// duplicates.
		currentTowers.ForEach(t => t.DeleteTower());
		currentTowers.Clear();
		var factory = FindObjectOfType<TowerFactory>();
		foreach (var data in PlayerData.Instance.TowerData)
		{
			// LINQ First throws InvalidOperationException if no tile's Cell has the saved
			// coordinates.
			Cell cell = map.towerTiles.Select(tile => tile.GetComponentInChildren<Cell>()).First(c => c.x == data.posX && c.y == data.posY);
			// The saved type indexes towerIdMap, so each tower's id must equal its position there.
			Tower tower = Instantiate(factory.towerIdMap[data.type]);
			tower.transform.SetParent(cell.transform, false);
			tower.transform.localPosition = Vector3.zero;
			tower.towerLevel = data.level;
			tower.targetType = (Towers.TargetType)data.targetingType;
			tower.targetingMode = (Towers.TargetingMode)data.targetingMode;
			tower.interactable = true;
			currentTowers.Add(tower);
		}
		UpdateHud();
	}

	public List<TowerData> GetTowerList()
	{
		// The inverse of Init: each tower's coordinates come from the Cell it is parented under.
		return currentTowers.Select(t => new TowerData
		{
			type = t.towerID,
			level = t.towerLevel,
			posX = t.GetComponentInParent<Cell>().x,
			posY = t.GetComponentInParent<Cell>().y,
			targetingType = (int)t.targetType,
			targetingMode = (int)t.targetingMode
		}).ToList();
	}

	void UpdateHud()
	{
		coinsText.text = Utils.GetFormattedCost(PlayerData.Instance.Coins);
		gemsCounter.Value = BigInteger.ToInt64(PlayerData.Instance.Rubies);
		waveCounter.Value = currentLevel;
	}

	bool IsBossLevel()
	{
		// With a frequency of 5, levels 5, 10 and 15 are boss levels.
		return currentLevel % gameplaySettings.bossLevelFrequency == 0;
	}

	public void StartWave()
	{
		waveInfo.enemyHP = gameplaySettings.GetHpValueForLevel(currentLevel);
		waveInfo.enemyReward = gameplaySettings.GetEnemyReward(currentLevel);
		waveCompleted = false;
		waveRunning = true;
		// Reset before any spawn, because each Spawn adds the new enemy's maxHp to it.
		waveHp = 0;
		waveHealthBar.SetPercentage(1);
		UpdateHud();

		bool boss = IsBossLevel();
		bool gem = currentLevel % gameplaySettings.gemEnemyFrequency == 0;
		musicManager.PlayGameplay(true, boss);
		// With boss frequency 5, gem frequency 3 and enemyWeight 5: level 4 spawns 5, level 3
		// spawns 6, level 5 spawns 1 and level 15 spawns 2.
		enemiesToSpawn = (boss ? 1 : gameplaySettings.enemyWeight) + (gem ? 1 : 0);
		// The pre-increment hands the new id to this coroutine and ends any older one at its next
		// loop check.
		StartCoroutine(SpawnEnemies(++waveId, boss, gem));
	}

	/// <summary>
	/// One enemy at a time, a random spawn interval apart; the gem enemy comes last. A newer wave
	/// or a failed one (waveId changed) ends it.
	/// </summary>
	IEnumerator SpawnEnemies(int id, bool boss, bool gem)
	{
		var spawningManager = FindObjectOfType<SpawningManager>();
		// Filtered once per wave. With an empty list, Random.Range(0, 0) returns 0 and the
		// indexing throws.
		var unlocked = spawningManager.availableEnemies.FindAll(e => e.unlocksAt <= currentLevel);
		while (id == waveId && enemiesToSpawn > 0)
		{
			// While paused it waits a frame at a time without using up the count.
			if (gameState == GameState.Paused)
			{
				yield return null;
				continue;
			}

			// The gem enemy is chosen only when one spawn remains, so it always comes last and
			// never gets the boss flag.
			if (gem && enemiesToSpawn == 1)
			{
				Spawn(spawningManager.gemEnemyPrefab, false, true);
			}
			else
			{
				Spawn(unlocked[Random.Range(0, unlocked.Count)].gameObject, boss, false);
			}
			yield return new WaitForSeconds(Random.Range(gameplaySettings.minSpawnRate, gameplaySettings.maxSpawnRate));
		}
	}

	void Spawn(GameObject prefab, bool boss, bool spawnsGem)
	{
		ObjectPool pool = PoolManager.GetPool(prefab);
		Enemy enemy = pool.GetObject().GetComponent<Enemy>();
		enemy.transform.SetParent(map.enemiesContainer.transform, false);
		enemy.transform.position = map.waypoints[0].transform.position;
		enemy.Init(map.waypoints, waveInfo.enemyHP, waveInfo.enemyReward, pool, boss, spawnsGem);
		currentSpawnedEnemies.Add(enemy);
		// Counted here rather than in the coroutine, so any caller of Spawn keeps the completion
		// check right.
		enemiesToSpawn--;
		PlayerData.Instance.MakeAchievementProgress(AchievementStrings.enemiesSpawned, 1);
		UpdateHealthbarText(enemy);
	}

	public void EnemyDied(Enemy e)
	{
		currentSpawnedEnemies.Remove(e);
		// Enemies without a reward are only removed from the list.
		if (e.givesReward)
		{
			SpawnCoin(e.transform.position, GetAdjustedReward(e.reward));
			PlayerData.Instance.Kills++;
			if (e.gemSpawner)
			{
				SpawnGem(e.transform.position);
			}
		}
	}

	/// <summary>
	/// Runs after the frame's deaths, so an enemy spawned by a dying one keeps the wave going.
	/// </summary>
	void Update()
	{
		if (waveRunning && enemiesToSpawn == 0 && currentSpawnedEnemies.Count == 0)
		{
			WaveComplete();
		}
	}

	void WaveComplete()
	{
		waveRunning = false;
		waveCompleted = true;
		soundManager.PlayWaveComplete();
		// WaveLevel advances only when the player is on the highest level reached; replaying a
		// lower level moves only currentLevel.
		if (currentLevel == PlayerData.Instance.WaveLevel)
		{
			PlayerData.Instance.WaveLevel++;
		}
		currentLevel++;
		PlayerData.Instance.TutorialFinished = true;
		PlayerData.Instance.Save();
		FindObjectOfType<PlayFabLogin>().SaveScore();
		// waveRunning stays false until StartWave, so Update does not complete the wave again
		// while the popup shows.
		StartCoroutine(NextWave());
	}

	IEnumerator NextWave()
	{
		uiReferences.waveCompletePopup.Show();
		yield return new WaitForSeconds(gameplaySettings.timeForNextLevel);
		uiReferences.waveCompletePopup.Hide();
		StartWave();
	}

	/// <summary>
	/// The wave fails: its other enemies go back to their pools and spawning stops. The popup
	/// restarts the wave.
	/// </summary>
	public void OnEnemyReachedEnd()
	{
		waveRunning = false;
		// Bumping the id stops the running SpawnEnemies at its next check.
		waveId++;
		currentSpawnedEnemies.ForEach(e => e.pool.ReturnObject(e.gameObject));
		currentSpawnedEnemies.Clear();
		// After the clear nothing is left, so the bar and label drop to zero.
		UpdateWaveHp();
		soundManager.PlayWaveFailed();
		uiReferences.waveFailedPopup.Show();
	}

	public BigInteger GetAdjustedReward(BigInteger r)
	{
		// A reward of 7 on a boss level with multiplier 10 pays 70.
		return IsBossLevel() ? r * gameplaySettings.bossRewardMultiplier : r;
	}

	public void SpawnCoin(Vector3 pos, BigInteger reward)
	{
		ObjectPool pool = PoolManager.GetPool(coinPrefab);
		CoinController coin = pool.GetObject().GetComponent<CoinController>();
		coin.transform.SetParent(map.coins.transform, false);
		coin.transform.position = pos;
		coin.pool = pool;
		coin.reward = reward;
		// The target is copied when the coin spawns and is not updated if the place moves later.
		coin.target = coinsPlace.position;
		coin.StartMoving();
	}

	public void SpawnGem(Vector3 pos)
	{
		ObjectPool pool = PoolManager.GetPool(gemPrefab);
		GemController gem = pool.GetObject().GetComponent<GemController>();
		gem.transform.SetParent(map.coins.transform, false);
		gem.transform.position = pos;
		gem.pool = pool;
		gem.target = gemsPlace.position;
		gem.StartMoving();
	}

	public void CoinCollected(BigInteger r)
	{
		PlayerData.Instance.Coins += r;
		soundManager.PlayCoinCollected();
	}

	public void GemCollected(long n)
	{
		PlayerData.Instance.Rubies += n;
		soundManager.PlayRubyCollected();
	}

	public void EnemyTookDamage(DamageInfo info, Vector3 pos, Enemy enemy, Vector2 towerPos)
	{
		ObjectPool pool = PoolManager.GetPool(damageTextPrefab);
		GameObject text = pool.GetObject();
		text.transform.SetParent(map.texts.transform, false);
		text.transform.localPosition = pos;
		text.GetComponent<DamageTextController>().Init(pool, info);
		UpdateWaveHp();
	}

	/// <summary>
	/// An enemy joining the wave adds its HP to the wave's.
	/// </summary>
	public void UpdateHealthbarText(Enemy e)
	{
		// The new enemy's HP raises the 100% mark, then the bar is redrawn.
		waveHp += e.maxHp;
		UpdateWaveHp();
	}

	void UpdateWaveHp()
	{
		BigInteger left = 0;
		currentSpawnedEnemies.ForEach(e => { if (e.currentHp > 0) left += e.currentHp; });
		// Integer percent first: 45 left of 60 gives 4500 / 60 = 75, then 0.75, so the bar moves
		// in whole-percent steps.
		waveHealthBar.SetTargetPercentage(BigInteger.ToInt64(left * 100 / waveHp) / 100f);
		waveHealthBar.label.text = Utils.GetFormattedCost(left);
	}

	public void SetSelectedTower(Tower t)
	{
		// Every tower is deselected first, so only t ends up marked; selecting also makes all
		// towers interactable again.
		DeselectTowers();
		selectedTower = t;
		t.SetSelected(true);
		SetTowersInteractable(true);
	}

	public void DeselectTowers()
	{
		currentTowers.ForEach(t => t.SetSelected(false));
		selectedTower = null;
	}

	public void SetTowersInteractable(bool v)
	{
		currentTowers.ForEach(t => t.interactable = v);
	}

	public void TowerFired(Tower t)
	{
	}
}
