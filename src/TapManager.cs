/*
 * Turns screen taps into damage on enemies. Update sends each press to CheckCollision, which finds
 * every collider under the point, hits up to maxEnemyHits enemies through delayed HandleEnemyHit
 * coroutines, and moves any coin or gem tapped. DealDamage starts from damage and applies the
 * skill effects whose levels UpdateSkillsData cached from PlayerData. lastTapped and each enemy's
 * consecutiveTaps track taps in a row on the same enemy, which fiery fingers uses with prevDamage
 * to grow damage hit after hit. damage and damageUpgradeCost follow DamageLevel: they are either
 * recomputed from gameplay settings or stepped up by UpgradeDamage.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DoozyUI;
using Spine;
using System;
using System.Linq;

public enum TapType
{
    NormalTap,
    FireFinger
}

public class TapManager : MonoBehaviour
{
    public List<GameObject> playerTapPrefabs;
    public GameObject stunPrefab;
    public GameObject teleportPrefab;

    private GameManager   gameManager;
    private SoundManager soundManager;
    /// <summary>
    /// Enemies hit by the most recent tap that hit any enemy; an enemy found here again gets its
    /// consecutiveTaps raised.
    /// </summary>
    private List<Enemy> lastTapped;
    /// <summary>
    /// Damage of each enemy's last fiery-fingers hit.
    /// </summary>
    private Dictionary<Enemy, BigInteger> prevDamage = new Dictionary<Enemy, BigInteger>();

    /// <summary>
    /// How many enemies a single tap may damage; colliders beyond this limit still move coins and
    /// gems.
    /// </summary>
    private int   maxEnemyHits;
    private bool  canCrit;
    /// <summary>
    /// Chance fields hold percentages compared with Random.Range(0, 100), e.g. 25 succeeds on about
    /// one roll in four.
    /// </summary>
    private float critChance;
    /// <summary>
    /// Damage multiplier on a crit, 1 when the skill is off.
    /// </summary>
    private float critValue;
    private bool  canFrost;
    private float frostChance;
    private bool  stealCoins;
    private float stealChance;
    private bool stealGem;
    private float stealGemPercentage;
    private bool  canShadowCombo;
    private float shadowComboChance;
    private bool  canStun;
    private float stunChance;
    private bool  canTeleport;
    private float teleportChance;
    private bool  canKnockback;
    private float knockBackChance;
    private bool fieryFingers;
    /// <summary>
    /// Fraction by which each streak hit grows, e.g. 0.1 for a skill value of 10.
    /// </summary>
    private float fieryFingersPercentage;
    private bool dealBonusDamage;
    private float bonusDamagePercentage;

    /// <summary>
    /// Current tap damage; because it is a BigInteger, multipliers are applied as fixed-point longs
    /// scaled by 1000.
    /// </summary>
    public BigInteger damage;
    public BigInteger damageUpgradeCost;

    // Use this for initialization
    void Start()
    {
        gameManager = FindObjectOfType<GameManager>();
        soundManager = FindObjectOfType<SoundManager>();

        lastTapped = new List<Enemy>();

        damage = gameManager.gameplaySettings.GetDamageForLevel(PlayerData.Instance.DamageLevel);
        damageUpgradeCost = gameManager.gameplaySettings.GetDamageUpgradeCost(PlayerData.Instance.DamageLevel);

        UpdateSkillsData();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            CheckCollision(Input.mousePosition);
        }
    }

    public void UpgradeDamage()
    {
        PlayerData.Instance.DamageLevel += 1;

        // The multiplier is scaled by 1000 and truncated to long, so only three decimals count;
        // e.g. damage 200 with damageMultiplier 0.5 gives 200 × 1500 / 1000 = 300, then
        // damageBonus is added.
        damage *= (long) ((1f + gameManager.gameplaySettings.damageMultiplier) * 1000);
        damage /= 1000;
        damage += gameManager.gameplaySettings.damageBonus;
        // The cost grows the same way, with its own multiplier and bonus.
        damageUpgradeCost *= (long)((1f + gameManager.gameplaySettings.damageUpgradeMultiplier) * 1000);
        damageUpgradeCost /= 1000;
        damageUpgradeCost += gameManager.gameplaySettings.damageUpgradeBonus;
    }

    public BigInteger GetDamageUpgrade()
    {
        // Returns the amount UpgradeDamage would add, damage × multiplier + bonus; e.g. 200 × 0.5
        // + bonus = 100 + bonus, matching (300 + bonus) − 200 up to truncation.
        BigInteger tmp = damage;
        tmp *= (long)(gameManager.gameplaySettings.damageMultiplier * 1000);
        tmp /= 1000;
        tmp += gameManager.gameplaySettings.damageBonus;
        return tmp;
    }

    public void UpdateTapData()
    {
        UpdateSkillsData();
    }

    public void UpdateDamage()
    {
        // Recomputes both values from the saved level rather than stepping them like
        // UpgradeDamage.
        damage = gameManager.gameplaySettings.GetDamageForLevel(PlayerData.Instance.DamageLevel);
        damageUpgradeCost = gameManager.gameplaySettings.GetDamageUpgradeCost(PlayerData.Instance.DamageLevel);
    }

    public void UpdateSkillsData()
    {
        // Each skill's values array is indexed by its level; a level of 0 or below turns the skill
        // off with a neutral default.
        Skill penetration = PlayerData.Instance.GetSkill("penetration");
        // Without penetration a tap damages one enemy.
        maxEnemyHits = penetration.level <= 0 ? 1 : (int) penetration.values[penetration.level];

        Skill critChance = PlayerData.Instance.GetSkill("criticalChance");
        canCrit         = critChance.level > 0;
        this.critChance = !canCrit ? 0f : critChance.values[critChance.level];

        Skill critValue = PlayerData.Instance.GetSkill("criticalDamage");
        // The skill value is a percentage turned into a multiplier, e.g. 250 gives 2.5.
        this.critValue = critValue.level <= 0 ? 1f : critValue.values[critValue.level] / 100f;

        Skill frostChance = PlayerData.Instance.GetSkill("coldFingers");
        canFrost         = frostChance.level > 0;
        this.frostChance = !canFrost ? 0f : frostChance.values[frostChance.level];

        Skill stealChance = PlayerData.Instance.GetSkill("coinThief");
        stealCoins       = stealChance.level > 0;
        this.stealChance = !stealCoins ? 0f : stealChance.values[stealChance.level];

        Skill stealGemChance = PlayerData.Instance.GetSkill("diamondThief");
        stealGem             = stealGemChance.level > 0;
        stealGemPercentage   = !stealGem ? 0f : stealGemChance.values[stealGemChance.level];

        Skill shadowCombo = PlayerData.Instance.GetSkill("shadowCombo");
        canShadowCombo        = shadowCombo.level > 0;
        // Read even at level 0, from values[0], but canShadowCombo gates its use.
        this.shadowComboChance = shadowCombo.values[shadowCombo.level];

        Skill stun = PlayerData.Instance.GetSkill("stun");
        canStun         = stun.level > 0;
        this.stunChance = !canStun ? 0f : stun.values[stun.level];

        Skill teleport = PlayerData.Instance.GetSkill("teleportation");
        canTeleport         = teleport.level > 0;
        this.teleportChance = !canTeleport ? 0f : teleport.values[teleport.level];

        Skill knockback = PlayerData.Instance.GetSkill("knockback");
        canKnockback         = knockback.level > 0;
        this.knockBackChance = !canKnockback ? 0f : knockback.values[knockback.level];

        Skill fieryFingers = PlayerData.Instance.GetSkill("fieryFingers");
        this.fieryFingers = fieryFingers.level > 0;
        this.fieryFingersPercentage = !this.fieryFingers ? 0f : fieryFingers.values[fieryFingers.level] / 100f;

        Skill bonusDamage = PlayerData.Instance.GetSkill("bonusDamage");
        this.dealBonusDamage = bonusDamage.level > 0;
        this.bonusDamagePercentage = !this.dealBonusDamage ? 0f : bonusDamage.values[bonusDamage.level] / 100f;
    }

    void CheckCollision(Vector3 pos)
    {
        // Converts the pointer to world space; z is dropped for the 2D overlap test.
        Vector3 wp = Camera.main.ScreenToWorldPoint(pos);
        Vector2 touchPos   = new Vector2(wp.x, wp.y);
        Collider2D[] hits = Physics2D.OverlapPointAll(touchPos);
        // Rolled once per tap, so a combo doubles the hits on every enemy under this tap.
        bool doShadowCombo = canShadowCombo && UnityEngine.Random.Range(0f, 100f) < shadowComboChance;
        List<Enemy> newlyTapped = new List<Enemy>();

        // Counts down per enemy hit, e.g. with penetration 2 over three stacked enemies, only the
        // first two returned by OverlapPointAll are damaged.
        long numMaxHits = maxEnemyHits;
        hits.ToList().ForEach(delegate(Collider2D hit)
        {
            if (hit)
            {
                if (numMaxHits > 0)
                {
                    Enemy enemy = hit.GetComponent<Enemy>();

                    if (enemy != null)
                    {
                        newlyTapped.Add(enemy);

                        // Raised before HandleEnemyHit is started, so DealDamage sees the new
                        // streak count.
                        if (lastTapped.Contains(enemy))
                        {
                            enemy.consecutiveTaps++;
                        }

                        StartCoroutine(SpawnTapImage(wp));
                        StartCoroutine(HandleEnemyHit(enemy));

                        if (doShadowCombo)
                        {
                            // A second streak step for the combo hit, which lands 0.2 seconds
                            // after the first.
                            if (lastTapped.Contains(enemy))
                            {
                                enemy.consecutiveTaps++;
                            }

                            StartCoroutine(SpawnTapImage(wp, 0.2f));
                            StartCoroutine(HandleEnemyHit(enemy, 0.2f));
                        }

                        numMaxHits--;
                    }
                }


                if (hit.tag == "coin")
                {
                    // The coin component sits two levels above the tapped collider; gems below use
                    // the same layout.
                    CoinController coin = hit.transform.parent.parent.GetComponent<CoinController>();
                    if (coin != null)
                    {
                        coin.Move();
                    }
                }

                if (hit.tag == "gem")
                {
                    GemController gem = hit.transform.parent.parent.GetComponent<GemController>();
                    if (gem != null)
                    {
                        gem.Move();
                    }
                }
            }

            // Runs once, after the tap's last collider, so enemies left out of this tap have their
            // streak reset to zero and are dropped from lastTapped.
            if (hit == hits[hits.Length - 1] && newlyTapped.Count > 0)
            {
                lastTapped.RemoveAll(e =>
                {
                    if (newlyTapped.Contains(e)) return false;

                    e.consecutiveTaps = 0;
                    return true;
                });

                newlyTapped.ForEach(e =>
                {
                    if (!lastTapped.Contains(e))
                    {
                        lastTapped.Add(e);
                    }
                });
            }
        });
    }

    public IEnumerator SpawnTapImage(Vector3 location, float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        // Picks one of the tap prefabs at random and takes an instance from its pool.
        GameObject randomTap = playerTapPrefabs[UnityEngine.Random.Range(0, playerTapPrefabs.Count)];
        ObjectPool pool = PoolManager.GetPool(randomTap);
        GameObject tap = pool.GetObject();

        tap.transform.SetParent(gameManager.map.coins.transform, false);
        Vector3 pos = location;
        // Flattened to z 0; the random flips vary how the sprite looks.
        pos.z = 0;
        tap.GetComponent<SpriteRenderer>().flipX = UnityEngine.Random.Range(0f, 1f) > 0.5f;
        tap.GetComponent<SpriteRenderer>().flipY = UnityEngine.Random.Range(0f, 1f) > 0.5f;
        tap.transform.localPosition = pos;

        // The effect goes back to its pool after 0.1 seconds.
        StartCoroutine(Hide(tap, pool, 0.1f));

        // The hit sound plays with each image, so a combo plays it twice.
        soundManager.PlayEnemyHit();
    }

    IEnumerator Hide(GameObject tap, ObjectPool pool, float delay)
    {
        yield return new WaitForSeconds(delay);
        pool.ReturnObject(tap);
    }

    void DealDamage(Enemy enemy)
    {
        //DAMAGE
        BigInteger dmg = damage;
        // Effects run in a fixed order: crit, frost, coin and gem theft, stun, bonus damage, fiery
        // fingers, then knockback and teleport, and each chance is rolled on its own.
        bool wasCrit = false;
        bool wasFrost = false;

        //CRIT?
        if (canCrit && UnityEngine.Random.Range(0f, 100f) < critChance)
        {
            // Fixed-point crit, e.g. critValue 2.5 turns 100 into 100 × 2500 / 1000 = 250.
            dmg *= (long) (critValue * 1000f);
            dmg /= 1000;
            wasCrit = true;
        }

        if (canFrost && UnityEngine.Random.Range(0f, 100f) < frostChance)
        {
            wasFrost = true;
        }

        //STEAL COINS
        if (stealCoins && UnityEngine.Random.Range(0f, 100f) < stealChance)
        {
            // A stolen reward is at least 1, even when the adjusted reward is 0.
            BigInteger reward = gameManager.GetAdjustedReward(enemy.reward);
            if (reward < 1) reward = 1;
            gameManager.SpawnCoin(enemy.transform.position, reward);
        }
        
        if (stealGem && UnityEngine.Random.Range(0f, 100f) < stealGemPercentage)
        {
            gameManager.SpawnGem(enemy.transform.position);
        }

        //STUN
        if (canStun && UnityEngine.Random.Range(0f, 100f) < stunChance)
        {
            enemy.Stun(gameManager.gameplaySettings.stunDuration);
            SpawnStunPrefab(enemy);
        }

        if (dealBonusDamage)
        {
            // Applied after the crit, so the two multiply together, e.g. 250 with a 20% bonus
            // becomes 300.
            dmg *= (long) ((1 + bonusDamagePercentage) * 1000);
            dmg /= 1000;
        }
        if (fieryFingers)
        {
            // The first hit in a streak records the damage; each later hit grows that enemy's
            // previous value by fieryFingersPercentage, e.g. 100 at 10% gives 110, then 121.
            if (enemy.consecutiveTaps == 0)
            {
                prevDamage[enemy] = dmg;
            }
            else
            {
                // On streak hits the value is rebuilt from the stored one, replacing the crit and
                // bonus result worked out above.
                dmg = prevDamage.GetValueOrDefault(enemy) * (long) ((1 + fieryFingersPercentage) * 1000);
                dmg /= 1000;

                // Guarantees growth of at least 1: 5 at 10% gives 5 × 1100 / 1000 = 5, which is
                // raised to 6.
                if(prevDamage.GetValueOrDefault(enemy)+1 > dmg)
                    dmg = prevDamage.GetValueOrDefault(enemy)+1;

                prevDamage[enemy] = dmg;
            }
        }
        // Frost only changes the projectile type passed along; the damage amount stays the same.
        enemy.TakeDamage(dmg, wasCrit, DamageSource.Tap, new Vector2(), wasFrost ? ProjectileType.Icy : ProjectileType.Regular);

        //KNOCKBACK
        if (enemy.currentHp > 0)
        {
            // Knockback and teleport are rolled only for an enemy still alive after the hit.
            if (canKnockback && UnityEngine.Random.Range(0f, 100f) < knockBackChance)
            {
                enemy.Knockback(gameManager.gameplaySettings.knockBackDistance);
            }

            //TELEPORT
            if (canTeleport && UnityEngine.Random.Range(0f, 100f) < teleportChance)
            {
                SpawnTeleportPrefab(enemy);
            }
        }
    }

    public void SpawnTeleportPrefab(Enemy enemy)
    {
        ObjectPool pool = PoolManager.GetPool(teleportPrefab);
        GameObject teleportPrefabObj = pool.GetObject();

        teleportPrefabObj.transform.SetParent(gameManager.map.coins.transform, false);
        teleportPrefabObj.transform.position = Vector3.zero;

        // Places the effect half the collider's height above the enemy's position, at its top
        // edge.
        Vector3 edgeSize = new Vector3(0, enemy.GetComponent<BoxCollider2D>().size.y / 2, 0);
        teleportPrefabObj.transform.localPosition = enemy.transform.position + edgeSize;

        TeleportController teleportController = teleportPrefabObj.GetComponentInChildren<TeleportController>();
        teleportController.Init(pool, enemy);
        
        // The enemy is sent back to the first waypoint and heads for the second, with its skin's x
        // scale forced positive.
        enemy.transform.position = gameManager.map.waypoints[0].transform.position;
        enemy.targetWaypoint = 1;
        enemy.skin.transform.localScale = new Vector3(Mathf.Abs(enemy.skin.transform.localScale.x), enemy.skin.transform.localScale.y,
                                               enemy.skin.transform.localScale.z);
    }

    public void SpawnStunPrefab(Enemy enemy)
    {
        ObjectPool pool = PoolManager.GetPool(stunPrefab);
        GameObject stunObj = pool.GetObject();

        stunObj.transform.SetParent(gameManager.map.coins.transform, false);
        stunObj.transform.position = Vector3.zero;

        Vector3 edgeSize = new Vector3(0, enemy.GetComponent<BoxCollider2D>().size.y * 0.5f, 0);
        stunObj.transform.localPosition = enemy.transform.position + edgeSize;

        StunController controller = stunObj.GetComponent<StunController>();
        // The stun effect is given the same duration as the enemy's stun.
        controller.Init(pool, gameManager.gameplaySettings.stunDuration);
    }

    public IEnumerator HandleEnemyHit(Enemy enemy, float delay = 0f)
    {
        // Shadow-combo hits pass 0.2, so the second hit lands later than the first.
        yield return new WaitForSeconds(delay);
        DealDamage(enemy);
    }
}
