/*
 * Base class for enemies that walk a list of waypoints, take damage from towers and taps, and die
 * either by being killed or by reaching the end. Init prepares a pooled enemy for a new life, and
 * Update moves it each frame unless it is paused or stunned. TakeDamage lowers health, applies
 * frost slowing and calls Die at zero or below. Die spawns an explosion, returns the enemy to its
 * pool, counts achievements and raises OnDie. The game manager hears damage, death and end events
 * through listeners added in Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System.Linq;
using DG.Tweening;

public class Enemy: MonoBehaviour
{
    [System.Serializable]
    public class DieEvent : UnityEvent<Enemy> { }

    [System.Serializable]
    public class TookDamageEvent : UnityEvent<DamageInfo,Vector3, Enemy, Vector2> { }

    [Header("Enemy data")]
    public string enemyName;
    public int unlocksAt;
    public float speed;
    /// <summary>
    /// An enemy whose immuneTo is Magical ignores the frost slow in TakeDamage.
    /// </summary>
    public Towers.DamageType immuneTo;
    /// <summary>
    /// Air enemies also count toward the flying achievement when killed.
    /// </summary>
    public Towers.TargetType targetedBy;
    public GameObject explosionPrefab;
    public GameObject skin;
    public HealthBarController healthBar;
    /// <summary>
    /// Overwritten by Init from its isBoss argument.
    /// </summary>
    public bool boss;

    [Header("Enemy Events")]
    public UnityEvent OnReachedEnd;

    [SerializeField]
    public DieEvent OnDie;

    [SerializeField]
    public TookDamageEvent OnTookDamageValue;

    [HideInInspector]
    public ObjectPool pool;
    [Range(0, 500)]
    public float hpPercentage = 100f;
    /// <summary>
    /// Frost multiplier: 0.5 while frosty, otherwise 1.
    /// </summary>
    protected float speedModifier = 1f;
    /// <summary>
    /// 0.5 for bosses, set in Init.
    /// </summary>
    protected float bossSpeedModifier = 1f;

    [HideInInspector]
    public List<Waypoint> waypoints;
    /// <summary>
    /// Index of the waypoint being walked toward; Init sets it to 0.
    /// </summary>
    [HideInInspector]
    public int targetWaypoint;
    [HideInInspector]
    public BigInteger currentHp;
    [HideInInspector]
    public BigInteger maxHp;
    [HideInInspector]
    public bool towerIgnored = false;
    protected bool stunned = false;
    protected float stunTimer;
    protected float speedModifierTimer;
    protected bool frosty = false;
    /// <summary>
    /// Seconds a frost slow lasts after the latest frost hit.
    /// </summary>
    float frostTime = 2f;
    [HideInInspector]
    public BigInteger reward;
    /// <summary>
    /// Recorded by Die from its argument and read by Die's achievement checks.
    /// </summary>
    public bool givesReward;
    bool paused = false;
    /// <summary>
    /// Makes the enemiesTapped achievement count once per life; Init clears it.
    /// </summary>
    protected bool tapped = false;
    [HideInInspector]
    public bool gemSpawner = false;
    [HideInInspector]
    public int consecutiveTaps;

    [HideInInspector]
    public static float globalSpeed = 1f;
    protected GameManager gameManager;
    protected SoundManager soundManager;

    // Use this for initialization
    void Start()
    {
        // Start runs once per object, so a reused pooled enemy keeps a single set of listeners;
        // Init looks the managers up again for each life.
        soundManager = FindObjectOfType<SoundManager>();
        gameManager = FindObjectOfType<GameManager>();
        if(gameManager != null)
        {
            OnTookDamageValue.AddListener(gameManager.EnemyTookDamage);
            OnDie.AddListener(gameManager.EnemyDied);
            OnReachedEnd.AddListener(gameManager.OnEnemyReachedEnd);
        }
    }

    public virtual void Knockback(float distance)
    {
        // Pushes the enemy back toward the waypoint before its target. If the push is longer than
        // the gap, the enemy lands on that waypoint, which becomes its target, and the rest of the
        // push goes on toward the one before it. For example, a push of 5 with 3 units to go lands
        // on the waypoint and recurses with 2. The push stops at waypoint 0.
        int nextInd = Mathf.Max(targetWaypoint - 1, 0);
        // z is kept because distances and movement use only x and y.
        float z = transform.position.z;
        var distToWaypoint = Vector2.Distance(transform.position, waypoints[nextInd].transform.position);
        
        if (distToWaypoint < distance)
        {
            var pos = waypoints[nextInd].transform.position;
            targetWaypoint = nextInd;
            transform.position = new Vector3(pos.x, pos.y, z);
            UpdateOrientation();

            if (nextInd > 0)
            {
                // The recursive call starts from the new targetWaypoint, so it aims one waypoint
                // further back.
                Knockback(distance - distToWaypoint);
            }
 
            return;
        }
        
        var nextPos = Vector2.MoveTowards(transform.position, waypoints[nextInd].transform.position, distance);
        transform.position = new Vector3(nextPos.x, nextPos.y, z);
    }

    protected void UpdateOrientation()
    {
        // Mirrors the skin horizontally by flipping the sign of its x scale, keeping its size, to
        // match the orientation stored on the target waypoint.
        var curScale = skin.transform.localScale;
        if (waypoints[targetWaypoint].enemyOrientation == Waypoint.EnemyOrientation.LEFT)
        {
            curScale.x = -Mathf.Abs(curScale.x);
        }
        else
        {
            curScale.x = Mathf.Abs(curScale.x);
        }
        skin.transform.localScale = curScale;
    }

    protected virtual void UpdatePosition()
    {
        // Without waypoints the enemy stays where it is.
        if(waypoints == null || waypoints.Count == 0)
        {
            return;
        }

        var z = transform.position.z;
        // Step length is frame time times speed and all three multipliers; for example, speed 2
        // with frost 0.5 and boss 0.5 moves 0.5 units per second.
        var newPos = Vector2.MoveTowards(transform.position, waypoints[targetWaypoint].transform.position,
            Time.deltaTime * speed * speedModifier * bossSpeedModifier * globalSpeed);
        transform.position = new Vector3(newPos.x, newPos.y, z);

        // Being within 0.1 units counts as arriving at the waypoint.
        if (Vector2.Distance(transform.position, waypoints[targetWaypoint].transform.position) <= 0.1f)
        {
            if (targetWaypoint < waypoints.Count - 1)
            {
                targetWaypoint++;
                // Orientation follows the new target as soon as it changes.
                UpdateOrientation();
            }
            else
            {
                // The end event fires before Die(false), which records no reward.
                OnReachedEnd.Invoke();
                Die(false);
            }
        }
    }

    public virtual void Stun(float duration)
    {
        // A new stun replaces any remaining stun time rather than adding to it.
        stunned = true;
        stunTimer = duration;
    }

    public virtual void Die(bool giveReward = true, bool playSound = true)
    {
        givesReward = giveReward;
        // The explosion comes from the explosionPrefab pool and is placed under the same parent at
        // the same local position.
        var e = PoolManager.GetPool(explosionPrefab).GetObject();
        e.transform.parent = transform.parent;
        e.transform.localPosition = transform.localPosition;
        e.SetActive(true);
        var explosionController = e.GetComponent<ExplosionController>();
        explosionController.Reset();
        // Listeners are cleared first because pooled explosions are reused; without this, each
        // reuse would add another return handler.
        explosionController.OnExploded.RemoveAllListeners();

        explosionController.OnExploded.AddListener(() =>
        {
            PoolManager.GetPool(explosionPrefab).ReturnObject(e);
        });
        if (pool != null)
        {
            // The enemy goes back to its pool before the checks below, which still read its
            // fields.
            pool.ReturnObject(gameObject);
        }
        else
        {
            DestroyImmediate(gameObject);
        }
        
        // Only a kill counts; an enemy reaching the end dies with health left.
        if (currentHp <= 0)
        {
            // Kills count toward enemiesKilled, and Air enemies also count as flying kills.
            PlayerData.Instance.MakeAchievementProgress(AchievementStrings.enemiesKilled, 1);
            if (targetedBy == Towers.TargetType.Air)
            {
                PlayerData.Instance.MakeAchievementProgress(AchievementStrings.flyingSquashed, 1);
            }
        }

        // Boss kills count only when rewarded and when the current level equals the wave level
        // stored in PlayerData.
        if(boss && givesReward && gameManager.currentLevel == PlayerData.Instance.WaveLevel)
        {
            PlayerData.Instance.MakeAchievementProgress(AchievementStrings.bossKills, 1);
        }

        if (gemSpawner && currentHp <= 0)
        {
            PlayerData.Instance.MakeAchievementProgress(AchievementStrings.crabsKilled, 1);
        }

        // A rewarded kill while the enemy is heading to the final waypoint counts as a last-second
        // save; reaching the end does not.
        if(givesReward && targetWaypoint == waypoints.Count - 1)
        {
            PlayerData.Instance.MakeAchievementProgress(AchievementStrings.lastSecondSave, 1);
        }

        if(playSound)
        {
            soundManager.PlayEnemyDied();
        }

        // OnDie fires last, after the achievements, with this enemy as its argument.
        OnDie.Invoke(this);
    }

    public virtual void SetPaused(bool pause)
    {
        paused = pause;
    }

    public virtual bool IsPaused()
    {
        return paused;
    }

    protected virtual void UpdateProjectileModifiers()
    {
        if (frosty)
        {
            // The check comes before the timer increases, so the slow ends on the first frame
            // after frostTime has passed since the latest frost hit. Setting red back to 1 undoes
            // the tint applied in TakeDamage.
            if(speedModifierTimer > frostTime)
            {
                speedModifier = 1f;
                frosty = false;
                var skinSprites = skin.GetComponentsInChildren<SpriteRenderer>(true);
                foreach (var skinS in skinSprites)
                {
                    var c = skinS.color;
                    c.r = 1f;
                    skinS.color = c;
                }
            }
            
            speedModifierTimer += Time.deltaTime;
        }
    }

    protected virtual bool HasReachedEnd()
    {
        // The base class never reports reaching the end this way; arrival is handled in
        // UpdatePosition.
        return false;
    }

    protected virtual void ReachedEnd()
    {
        
    }

    public virtual void Init(List<Waypoint> wp, BigInteger currentLevelHp, BigInteger rew, ObjectPool p = null, bool isBoss = false, bool spawnsGem = false)
    {
        consecutiveTaps = 0;
        paused = false;
        gemSpawner = spawnsGem;
        waypoints = wp;
        // Multiplying hpPercentage by 1000 keeps three decimals in integer math before dividing by
        // 100000; for example, 150 percent of 200 HP gives 200 * 150000 / 100000 = 300.
        maxHp = (currentLevelHp * (long)(hpPercentage * 1000)) / 100000;

        bossSpeedModifier = 1f;
        gameManager = FindObjectOfType<GameManager>();
        soundManager = FindObjectOfType<SoundManager>();
        if (isBoss)
        {
            // Boss HP is scaled after the percentage is applied, and the boss's speed is halved.
            maxHp *= gameManager.gameplaySettings.bossHpMultiplier;
            // make it slower
            bossSpeedModifier = 0.5f;
            
        }

        boss = isBoss;

        currentHp = maxHp;
        reward = rew;
        targetWaypoint = 0;
        pool = p;
        tapped = false;
        
        healthBar.SetPercentage(1);
        speedModifier = 1f;
        frosty = false;
        // Setting red back to 1 on every skin sprite clears any frost tint left from the previous
        // life.
        var skinSprites = skin.GetComponentsInChildren<SpriteRenderer>(true);
        // All skin sprites share one random order in [-32767, 0), so overlapping enemies keep a
        // fixed random front-to-back order for this life.
        int ord = Random.Range(-32767, 0);
        foreach (var skinS in skinSprites)
        {
            var c = skinS.color;
            c.r = 1f;
            skinS.color = c;
            skinS.sortingOrder = ord;
        }
        // The Animator stays off until PlayTakeDamageAnim turns it on at the first hit.
        GetComponent<Animator>().enabled = false;
        transform.localScale = Vector3.one;

        Vector3 skScale = skin.transform.localScale;
        if(isBoss)
        {
            // Bosses are drawn 1.7 times larger and hide their health bar.
            skScale.x = 1.7f;
            skScale.y = 1.7f;
            healthBar.gameObject.SetActive(false);
        }
        else
        {
            skScale.x = 1f;
            skScale.y = 1f;
            healthBar.gameObject.SetActive(true);
        }
        skin.transform.localScale = skScale;
    }

    public virtual float GetDistanceToChest()
    {
        // Estimates how far the enemy still has to go to the end of the path, for comparing
        // enemies; without waypoints the result is float.MaxValue, so the enemy ranks as farthest.
        if(waypoints == null)
        {
            return float.MaxValue;
        }

        if(HasReachedEnd())
        {
            return 0;
        }
        
        float d = 0;
        // The offsets assume a path layout of about seven waypoints; for example, heading to
        // waypoint 3 at 2 units away gives 13.
        // Waypoint 0 is only a target where the enemy already stands (spawned or knocked back).
        if (targetWaypoint <= 1)
        {
            d = 24f + Vector2.Distance(transform.position, waypoints[1].transform.position);
        }
        else if (targetWaypoint == 2)
        {
            d = 17f + Vector2.Distance(transform.position, waypoints[targetWaypoint].transform.position);
        }
        else if (targetWaypoint == 3)
        {
            d = 11f + Vector2.Distance(transform.position, waypoints[targetWaypoint].transform.position);
        }
        else if (targetWaypoint == 4)
        {
            d = 7f + Vector2.Distance(transform.position, waypoints[targetWaypoint].transform.position);
        }
        else if (targetWaypoint == 5)
        {
            d = 3f + Vector2.Distance(transform.position, waypoints[targetWaypoint].transform.position);
        }
        else if (targetWaypoint == 6)
        {
            d = 1 + Vector2.Distance(transform.position, waypoints[targetWaypoint].transform.position);
        }
        else
        {
            // Targets beyond 6 use only the plain distance to the current target.
            d = Vector2.Distance(transform.position, waypoints[targetWaypoint].transform.position);
        }
        return d;
    }

    protected virtual void PlayTakeDamageAnim()
    {
        GetComponent<Animator>().enabled = true;
        // Restarts the scale clip from time 0 on each hit.
        GetComponent<Animator>().Play("EnemyScale", GetComponent<Animator>().GetLayerIndex("Base Layer"), 0f);
    }

    public virtual void TakeDamage(BigInteger val, bool crit, DamageSource dmgSource, Vector2 sourceTowerPos = default(Vector2), ProjectileType t = ProjectileType.Normal)
    {
        // Damage is subtracted before any check, so currentHp can go below zero.
        currentHp -= val;
        if (t == ProjectileType.Frost && immuneTo != Towers.DamageType.Magical)
        {
            // Each frost hit halves speed, restarts the slow timer and halves the red channel of
            // every skin sprite, inactive ones included.
            speedModifier = 0.5f;
            speedModifierTimer = 0f;
            frosty = true;
            var skinSprites = skin.GetComponentsInChildren<SpriteRenderer>(true);
            foreach(var skinS in skinSprites)
            {
                var c = skinS.color;
                c.r = 0.5f;
                skinS.color = c;
            }
        }

        // The bar is skipped once health is negative. The percent is computed in integers first:
        // 37 of 120 HP gives 3700 / 120 = 30, shown as 0.30.
        if(!currentHp.IsNegative)
        {
            healthBar.SetPercentage(BigInteger.ToInt64(currentHp * 100 / maxHp) / 100f);
        }

        DamageInfo info;
        info.value = val;
        info.critical = crit;
        info.source = dmgSource;
        // Listeners receive the damage before any death is handled.
        OnTookDamageValue.Invoke(info, transform.localPosition, this, sourceTowerPos);
        PlayTakeDamageAnim();

        if (currentHp.IsNegative || currentHp.IsZero)
        {
            // Die(true) records a reward; tower kills also count toward their own achievement.
            Die(true);
            if (dmgSource == DamageSource.Tower)
            {
                PlayerData.Instance.MakeAchievementProgress(AchievementStrings.towerKills, 1);
            }
        }

        // Tap and tower damage totals are counted even on the killing hit, after Die.
        if (dmgSource == DamageSource.Tap)
        {
            PlayerData.Instance.MakeAchievementProgress(AchievementStrings.tapDamage, val);
            if (!tapped)
            {
                tapped = true;
                PlayerData.Instance.MakeAchievementProgress(AchievementStrings.enemiesTapped, 1);
            }
        }
        else
        {
            PlayerData.Instance.MakeAchievementProgress(AchievementStrings.towerDamage, val);
        }
    }

    protected virtual void UpdateStunned()
    {
        // Counts the stun down by frame time; the frame that finds it at or below zero clears
        // stunned, so movement resumes on the next frame.
        if(stunTimer <= 0)
        {
            stunned = false;
            return;
        }

        stunTimer -= Time.deltaTime;
    }

    protected void Update()
    {
        if(IsPaused())
        {
            return;
        }

        // Frost timing keeps running during a stun, so a slow can run out while the enemy stands
        // still.
        UpdateProjectileModifiers();
        if(stunned)
        {
            UpdateStunned();
            return;
        }
        UpdatePosition();

        if(HasReachedEnd())
        {
            ReachedEnd();
        }
    }
}
