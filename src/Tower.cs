/*
 * Drives one placed tower. Each LateUpdate it draws its range circle, eases back to its parent
 * cell, handles mouse dragging and, unless paused, picks an enemy and fires pooled projectiles at
 * a rate scaled by the game speed. Level formulas give damage, upgrade cost and total value from
 * the base stats, and Upgrade moves currentDamage, totalValue and range one step so they keep
 * matching those formulas. Dragging works on the parent transform: touch-down detaches the tower
 * and snapshots every tower's parent into a shared static map, dragging swaps a hovered tower into
 * the vacated cell, and touch-up places the tower, sends it back or restores every parent. Start
 * fills the cached values and the GameManager link that later calls rely on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Tower : MonoBehaviour
{
    /// <summary>
    /// Event that carries the firing tower; Start hooks GameManager.TowerFired to OnTowerFired.
    /// </summary>
    [System.Serializable]
    public class FireEvent : UnityEvent<Tower> { }

    /// <summary>
    /// While true, ResetPosition moves the tower toward its parent's origin each frame and clears
    /// the flag when it arrives.
    /// </summary>
    [HideInInspector]
    public bool resetPosition;
    /// <summary>
    /// Gates HandleInput; touch-down sets it on the dragged tower after
    /// GameManager.SetTowersInteractable(false) has run.
    /// </summary>
    [HideInInspector]
    public bool interactable;

    [Header("TowerData")]
    public int towerID;
    public string towerName;
    public string towerDescription;
    public Sprite towerSprite;
    /// <summary>
    /// Level 1 gives base damage; the damage, cost and value formulas all read this, and Start adds
    /// towerLevel times rangeUpgrade to range.
    /// </summary>
    [HideInInspector]
    public long towerLevel;

    [Header("TowerProperties")]
    public Towers.DamageType damageType;
    public float range;
    /// <summary>
    /// Seconds of speed-scaled time that fireTimer must reach before a shot, so larger values fire
    /// less often.
    /// </summary>
    public float fireRate;
    public float rangeUpgrade;
    public long baseDamage;
    public float damageMultiplier;
    public long damageBonus;
    public long baseCost;
    /// <summary>
    /// Applied per level as a factor of 1 + upgradeMultiplier, cut to three decimals by the ×1000
    /// cast to long in the cost formulas.
    /// </summary>
    public float upgradeMultiplier;
    public float upgradeBonus;
    [HideInInspector]
    public Towers.TargetingMode targetingMode = Towers.TargetingMode.FirstEnemy;
    [HideInInspector]
    public Towers.TargetType targetType;
    public Towers.TargetType allowedTargetType;
    public GameObject rotatingPart;
    public AudioClip fireSound;

    [Header("ProjectileProperties")]
    public Projectile projectile;
    public Transform firePosition;

    [Header("AnimationProperties")]
    public Animator fireAnimator;
    public string fireAnimationName;

    public UnityEvent OnDragStarted;
    public UnityEvent OnDragEnded;
    public UnityEvent OnTowerUpgraded;
    public UnityEvent OnFire;
    [SerializeField]
    public FireEvent OnTowerFired;

    private bool dragging;

    [HideInInspector]
    public bool paused;

    protected Enemy target;
    protected float fireTimer;

    /// <summary>
    /// Tower pushed into the dragged tower's former cell during a drag; otherTowerParent keeps its
    /// own cell so it can be sent back.
    /// </summary>
    private Tower otherTower;
    private Transform otherTowerParent;
    protected GameManager gameManager;

    private Quaternion targetRotation;

    public Material rangeMaterial;

    [HideInInspector]
    public bool isSelected = false;

    [HideInInspector]
    public BigInteger currentDamage;
    [HideInInspector]
    public BigInteger totalValue;

    /// <summary>
    /// Rebuilt by FindTarget every frame and left sorted with the enemy nearest the chest first.
    /// </summary>
    protected List<Enemy> enemiesInRange;
    /// <summary>
    /// Cell the tower left at touch-down: the tower returns to it on a failed drop, and a swapped
    /// tower moves into it.
    /// </summary>
    protected Transform savedParent;
    /// <summary>
    /// Circle built by MakeCircle as offsets from the tower and drawn by LateUpdate while drawMesh
    /// is set.
    /// </summary>
    private Mesh rangeMesh;

    private bool drawMesh;

    private Vector3 initialLocalScale;

    /// <summary>
    /// Static, so one snapshot is shared by all towers; each touch-down replaces it with the parent
    /// of every tower in currentTowers.
    /// </summary>
    private static Dictionary<Tower, Transform> towerParents = new Dictionary<Tower, Transform>();

    private SoundManager soundManager;

    protected virtual void Start()
    {
        gameManager = FindObjectOfType<GameManager>();

        currentDamage = GetDamageForLevel(towerLevel);
        totalValue = GetTotalValue();

        soundManager = FindObjectOfType<SoundManager>();

        OnTowerFired.AddListener(gameManager.TowerFired);
        // The end of every drag makes this tower the GameManager's selected tower.
        OnDragEnded.AddListener(() => gameManager.SetSelectedTower(this));

        OnFire.AddListener(PlayFireSound);

        // Range grows once here by towerLevel × rangeUpgrade, e.g. range 2, rangeUpgrade 0.1 and
        // level 3 give 2.3.
        range += (towerLevel * rangeUpgrade);
        enemiesInRange = new List<Enemy>();
    }

    protected virtual void PlayFireSound()
    {
        if (fireSound != null && soundManager != null)
        {
            soundManager.PlayTowerOneShot(fireSound);
        }
    }

    /// <summary>
    /// Deactivating first hides the tower and stops its updates at once, since Destroy only takes
    /// effect later in the frame.
    /// </summary>
    public void DeleteTower()
    {
        gameObject.SetActive(false);
        Destroy(gameObject);
    }

    /// <summary>
    /// Rebuilds the mesh only when enabling; disabling just stops LateUpdate from drawing it.
    /// </summary>
    public void DrawRange(bool enable = false)
    {
        if (enable)
        {
            MakeCircle(30, range);
            drawMesh = true;
        }
        else
        {
            drawMesh = false;
        }
    }

    public void DisableRange()
    {
        drawMesh = false;
    }

    public void SetSelected(bool val)
    {
        isSelected = val;
        if (isSelected)
        {
            DrawRange(true);
        }
        else
        {
            DrawRange(false);
        }
    }

    /// <summary>
    /// Moves up to 0.5 local units per frame, not scaled by time, toward the parent's origin;
    /// MoveTowards lands exactly on zero, which ends the slide. While selected it also rebuilds the
    /// range circle every frame.
    /// </summary>
    protected virtual void ResetPosition()
    {
        if (resetPosition)
        {
            if (isSelected)
            {
                DrawRange(true);
            }
            transform.localPosition = Vector3.MoveTowards(transform.localPosition, Vector3.zero, 0.5f);
            if (transform.localPosition == Vector3.zero)
            {
                resetPosition = false;
            }
        }
    }

    public BigInteger GetUpgradeCost()
    {
        return GetUpgradeCostForLevel(towerLevel);
    }

    /// <summary>
    /// Applies lvl steps of cost × (1 + upgradeMultiplier) + upgradeBonus to baseCost, and zero or
    /// negative lvl returns baseCost. With 100, 0.5 and 10, level 1 costs 160 and level 2 costs
    /// 250.
    /// </summary>
    public BigInteger GetUpgradeCostForLevel(long lvl)
    {
        BigInteger cost = baseCost;
        while (lvl-- > 0)
        {
            cost *= (long)((1f + upgradeMultiplier) * 1000);
            cost /= 1000;
            // The float bonus loses its fractional part here.
            cost += (long)upgradeBonus;
        }

        return cost;
    }

    /// <summary>
    /// Adds the upgrade just paid, the cost at the level before the new one, to the running total,
    /// so it stays what GetTotalValue gives for the new level.
    /// </summary>
    private void UpgradeTotalCost()
    {
        totalValue += GetUpgradeCostForLevel(towerLevel - 1);
    }

    /// <summary>
    /// Sum of the base cost and the upgrades paid to reach towerLevel (a new tower is level 1).
    /// With 100, m 0.5, bonus 10 and level 3, that is 100 + 160 + 250 = 510.
    /// </summary>
    private BigInteger GetTotalValue()
    {
        BigInteger cost = baseCost;
        BigInteger loopCost = baseCost;
        long lvl = towerLevel;
        while (--lvl > 0)
        {
            loopCost *= (long)((1f + upgradeMultiplier) * 1000);
            loopCost /= 1000;
            loopCost += (long)upgradeBonus;
            cost += loopCost;
        }

        return cost;
    }

    /// <summary>
    /// The level rises before UpgradeTotalCost, so that call adds the cost of the level just left,
    /// which is what GetUpgradeCost charged. The circle is rebuilt at the new range without
    /// changing whether it is shown.
    /// </summary>
    public void Upgrade()
    {
        towerLevel += 1;
        UpgradeDamage();

        UpgradeTotalCost();

        range += rangeUpgrade;
        MakeCircle(30, range);

        if (soundManager)
        {
            soundManager.PlayTowerUpgrade();
        }

        OnTowerUpgraded.Invoke();
    }

    /// <summary>
    /// Coroutine that switches the circle between the previous and the new radius three times, half
    /// a second apart, and ends at r.
    /// </summary>
    private IEnumerator AnimateCircle(float r)
    {
        MakeCircle(30, r - rangeUpgrade);
        yield return new WaitForSeconds(0.5f);
        MakeCircle(30, r);
        yield return new WaitForSeconds(0.5f);
        MakeCircle(30, r - rangeUpgrade);
        yield return new WaitForSeconds(0.5f);
        MakeCircle(30, r);
        yield return new WaitForSeconds(0.5f);
        MakeCircle(30, r - rangeUpgrade);
        yield return new WaitForSeconds(0.5f);
        MakeCircle(30, r);
    }

    /// <summary>
    /// Starts a drag only when the collider under the pointer holds this tower as a child, so each
    /// tower ignores presses on other towers.
    /// </summary>
    protected void HandleTouchDown(Vector3 pos)
    {
        var vec = Camera.main.ScreenToWorldPoint(pos);
        Vector2 pos2D = new Vector2(vec.x, vec.y);
        Collider2D col = Physics2D.OverlapPoint(pos2D);
        if (col != null)
        {
            Tower tower = col.GetComponentInChildren<Tower>();

            if (tower == this)
            {
                OnDragStarted.Invoke();
                dragging = true;
                // SetTowersInteractable runs first and interactable is set after it, so this tower
                // keeps receiving input whatever that call did to it.
                gameManager.SetTowersInteractable(false);
                interactable = true;
                // Snapshot of every tower's parent, restored by HandleTouchUp if the drop leaves
                // two towers sharing a cell.
                towerParents.Clear();
                for (int i = 0; i < gameManager.currentTowers.Count; i++)
                {
                    towerParents[gameManager.currentTowers[i]] = gameManager.currentTowers[i].transform.parent;
                }
                
                savedParent = transform.parent;
                // Detached so the tower follows the pointer in world space without carrying its
                // cell along.
                transform.parent = null;
            }
        }
    }

    /// <summary>
    /// Runs on each held frame: follows the pointer at the tower's own z, snaps onto an empty Cell
    /// with no tower in it, and manages at most one swapped tower.
    /// </summary>
    protected void HandleDragging(Vector3 pos)
    {
        if (!dragging)
            return;

        DrawRange(true);
        var vec = Camera.main.ScreenToWorldPoint(pos);
        vec.z = transform.position.z;
        transform.position = vec;
        var vec2 = Camera.main.ScreenToWorldPoint(pos);
        Vector2 pos2D = new Vector2(vec2.x, vec2.y);
        Collider2D col = Physics2D.OverlapPoint(pos2D);
        if (col != null)
        {
            // The dragged tower has no parent now, so GetComponentInChildren finds only towers
            // still sitting in the cell.
            if (col.GetComponent<Cell>() != null && col.GetComponent<Cell>().type == CellType.EMPTY && col.GetComponentInChildren<Tower>() == null)
            {
                transform.position = col.transform.position;
            }

            // Hovering another tower's cell moves that tower into savedParent and lets
            // ResetPosition slide it there; finding this tower clears the pick.
            if (otherTower == null)
            {
                otherTower = col.GetComponentInChildren<Tower>();
                if (otherTower != null)
                {
                    if (otherTower != this)
                    {
                        otherTowerParent = otherTower.transform.parent;
                        otherTower.transform.SetParent(savedParent, true);
                        otherTower.resetPosition = true;
                        soundManager.PlayTowerSelect();
                    }
                    else
                    {
                        otherTower = null;
                    }
                }
            }
            else if (col.transform != otherTowerParent)
            {
                otherTower.transform.SetParent(otherTowerParent, true);
                otherTower.resetPosition = true;
                otherTower = null;
                soundManager.PlayTowerSelect();
            }
        }

        gameManager.map.ShowSelectorAll();
    }

    /// <summary>
    /// Dropping on an empty Cell with no tower child parents the tower there. The cell a swapped
    /// tower left has no tower child any more, so dropping there completes the swap. Any other drop
    /// sends the tower back to savedParent.
    /// </summary>
    protected void HandleTouchUp(Vector3 pos)
    {
        if (!dragging)
            return;

        var vec = Camera.main.ScreenToWorldPoint(pos);
        Vector2 pos2D = new Vector2(vec.x, vec.y);
        Collider2D col = Physics2D.OverlapPoint(pos2D);
        if (col != null)
        {
            DrawRange(true);
            if (col.GetComponent<Cell>() != null && col.GetComponent<Cell>().type == CellType.EMPTY && col.GetComponentInChildren<Tower>() == null)
            {
                transform.SetParent(col.GetComponent<Cell>().transform, false);
                transform.localPosition = Vector3.zero;
                otherTower = null;
                soundManager.PlayTowerPlacement();
            }
            else
            {
                transform.parent = savedParent;
                resetPosition = true;
            }
        }
        else
        {
            transform.parent = savedParent;
            resetPosition = true;
        }

        bool sameTile = false;
        // Checks every pair of towers, O(n²) in the tower count, for two under one parent; if it
        // finds one, every tower goes back to its touch-down parent from towerParents.
        for (int i = 0; i < gameManager.currentTowers.Count && !sameTile; i++)
        {
            for (int j = i + 1; j < gameManager.currentTowers.Count; j++)
            {
                if (gameManager.currentTowers[i].transform.parent == gameManager.currentTowers[j].transform.parent)
                {
                    sameTile = true;
                    break;
                }
            }
        }

        if (sameTile)
        {
            foreach (var towerParentPair in towerParents)
            {
                towerParentPair.Key.transform.SetParent(towerParentPair.Value, true);
                towerParentPair.Key.resetPosition = true;
            }
        }

        // OnDragEnded selects this tower through the listener added in Start.
        OnDragEnded.Invoke();
        dragging = false;
        gameManager.map.ShowSelector(false);
    }

    /// <summary>
    /// On the press frame GetMouseButton is also true, so touch-down and the first drag step run in
    /// the same frame.
    /// </summary>
    protected void HandleInput()
    {
        if (!interactable)
        {
            return;
        }
        if (Input.GetMouseButtonDown(0))
        {
            HandleTouchDown(Input.mousePosition);
        }
        if (Input.GetMouseButton(0))
        {
            HandleDragging(Input.mousePosition);
        }
        if (Input.GetMouseButtonUp(0))
        {
            HandleTouchUp(Input.mousePosition);
        }
    }

    /// <summary>
    /// Takes a projectile from the prefab's pool and hands it the target, the cached damage, the
    /// muzzle position at z 0 and the parent cell's grid coordinates. OnFire plays the sound and
    /// OnTowerFired notifies GameManager.
    /// </summary>
    protected virtual void Fire()
    {
        ObjectPool pool = PoolManager.GetPool(projectile.gameObject);
        Vector3 pos = firePosition.position;
        pos.z = 0;

        Vector2 cellPos;
        cellPos.x = GetComponentInParent<Cell>().x;
        cellPos.y = GetComponentInParent<Cell>().y;

        var proj = pool.GetObject();
        proj.GetComponent<Projectile>().Init(gameManager.map.projectiles.transform, pool, target, GetDamage(), pos, cellPos);
        OnFire.Invoke();
        OnTowerFired.Invoke(this);
        // Restarting at zero drops any time past fireRate.
        fireTimer = 0f;

        if (fireAnimator != null && !string.IsNullOrEmpty(fireAnimationName))
        {
            // Restarts the clip from its beginning on every shot.
            fireAnimator.Play(fireAnimationName, fireAnimator.GetLayerIndex("Base Layer"), 0);
        }
    }

    public BigInteger GetDamage()
    {
        return currentDamage;
    }

    /// <summary>
    /// Level 1 returns baseDamage, and each higher level applies damage × (1 + damageMultiplier) +
    /// damageBonus once; with 20, 0.5 and 2, level 2 gives 32 and level 3 gives 50.
    /// </summary>
    public BigInteger GetDamageForLevel(long lvl)
    {
        BigInteger dmg = baseDamage;
        while (--lvl > 0)
        {
            dmg *= (long)((1f + damageMultiplier) * 1000);
            dmg /= 1000;
            dmg += damageBonus;
        }

        return dmg;
    }

    /// <summary>
    /// Same step as GetDamageForLevel, applied to the cached value.
    /// </summary>
    private void UpgradeDamage()
    {
        currentDamage *= (long)((1f + damageMultiplier) * 1000);
        currentDamage /= 1000;
        currentDamage += damageBonus;
    }

    /// <summary>
    /// Clears target, then keeps enemies with positive hp, a compatible air/ground setting, no
    /// immunity to damageType, towerIgnored not set, and a distance in the XY plane within range.
    /// </summary>
    protected virtual void FindTarget()
    {
        target = null;
        var enemies = gameManager.currentSpawnedEnemies;
        enemiesInRange.Clear();

        if (enemies == null || enemies.Count == 0)
        {
            return;
        }

        for (int i = 0; i < enemies.Count; i++)
        {
            var e = enemies[i];
            if (e.currentHp.IsNegative || e.currentHp.IsZero)
            {
                continue;
            }
            // Only an Air or Ground targetType excludes anything here; any other value lets every
            // enemy pass.
            if (targetType == Towers.TargetType.Air && e.targetedBy == Towers.TargetType.Ground || targetType == Towers.TargetType.Ground && e.targetedBy == Towers.TargetType.Air)
            {
                continue;
            }
            if (e.immuneTo == damageType)
            {
                continue;
            }

            if (e.towerIgnored)
            {
                continue;
            }

            Vector2 ctrPos, tPos;
            ctrPos.x = e.transform.position.x;
            ctrPos.y = e.transform.position.y;
            tPos.x = transform.position.x;
            tPos.y = transform.position.y;
            float dist = Vector2.Distance(ctrPos, tPos);
            if (dist <= range)
            {
                enemiesInRange.Add(e);
            }
        }

        if (enemiesInRange == null || enemiesInRange.Count == 0)
        {
            return;
        }

        // Sorted by ascending distance to the chest, so index 0 is the enemy nearest the chest and
        // the last entry is the farthest.
        enemiesInRange.Sort((a, b) => a.GetDistanceToChest().CompareTo(b.GetDistanceToChest()));

        switch (targetingMode)
        {
            // Strict comparisons keep the earlier entry on ties, so equal hp goes to the enemy
            // nearest the chest.
            case Towers.TargetingMode.LowestHp:
                target = enemiesInRange[0];
                enemiesInRange.ForEach(e => {
                    if (e.currentHp < target.currentHp)
                    {
                        target = e;
                    }
                });
                break;
            case Towers.TargetingMode.HighestHp:
                target = enemiesInRange[0];
                enemiesInRange.ForEach(e => {
                    if (e.currentHp > target.currentHp)
                    {
                        target = e;
                    }
                });
                break;
            case Towers.TargetingMode.LastEnemy:
                target = enemiesInRange[enemiesInRange.Count - 1];
                break;
            case Towers.TargetingMode.FirstEnemy:
                target = enemiesInRange[0];
                break;
        }
    }

    protected virtual void RotateTower(bool snap = false)
    {
        Vector3 dif = target.transform.position - rotatingPart.transform.position;

        // Atan2(x, y) measures the angle from +Y, and rotating about Vector3.back makes positive
        // angles turn clockwise.
        float angle = Mathf.Atan2(dif.x, dif.y) * Mathf.Rad2Deg;

        targetRotation = Quaternion.AngleAxis(angle, Vector3.back);

        if (!snap)
        {
            // Lerp clamps its factor at 1, so with frames of 20 ms or longer the turn completes in
            // one frame; at 60 fps it covers about 83% of the remaining angle.
            rotatingPart.transform.rotation = Quaternion.Lerp(rotatingPart.transform.rotation, targetRotation, Time.deltaTime * 50f);
        }
        else
        {
            rotatingPart.transform.rotation = targetRotation;
        }
    }

    /// <summary>
    /// fireTimer grows even with no target, so a tower whose timer has already passed fireRate
    /// fires on the first frame an enemy qualifies. A shot snaps the rotation first so the tower
    /// faces its target on that frame.
    /// </summary>
    protected void UpdateTowerLogic()
    {
        fireTimer += Time.deltaTime * gameManager.globalSpeedMultiplier;
        FindTarget();
        if (target)
        {
            if (fireTimer >= fireRate)
            {
                RotateTower(true);
                Fire();
            }
            else
            {
                RotateTower();
            }
        }
    }

    /// <summary>
    /// Graphics.DrawMesh draws for one frame only, so it is issued every frame while drawMesh is
    /// set. The mesh is placed at the tower's position without its rotation or scale, so the radius
    /// is in world units. paused stops only targeting and firing; dragging and sliding still run.
    /// </summary>
    protected virtual void LateUpdate()
    {
        if (drawMesh)
            Graphics.DrawMesh(rangeMesh, transform.position, Quaternion.identity, rangeMaterial, 0);
        ResetPosition();
        HandleInput();
        if (paused)
        {
            return;
        }
        UpdateTowerLogic();
    }

    public void RouletteScale(float delay)
    {
        Invoke("DoubleScale", delay);
    }

    /// <summary>
    /// Enlarges by 1.8 and restores after gameManager.increment seconds; a second call before
    /// ResetScale records the enlarged scale as the one to restore.
    /// </summary>
    public void DoubleScale()
    {
        initialLocalScale = transform.localScale;
        transform.localScale = initialLocalScale * 1.8f;
        Invoke("ResetScale", gameManager.increment);
    }

    public void ResetScale()
    {
        transform.localScale = initialLocalScale;
    }


    /// <summary>
    /// Builds a triangle fan of a centre vertex, numOfPoints + 1 rim vertices (the last one back at
    /// the start angle) and numOfPoints triangles. With 30 points each step is 12°, which gives 31
    /// rim vertices. All vertices sit at z 0.5 from the draw position.
    /// </summary>
    public void MakeCircle(int numOfPoints, float radius)
    {
        var angleStep = 360f / numOfPoints;

        var circleVerts = new List<Vector3>();
        var triangles = new List<int>();

        var q = Quaternion.Euler(0, 0, angleStep);
        circleVerts.Add(new Vector3(0, 0, 0.5f));
        circleVerts.Add(new Vector3(0, radius, 0.5f));
        circleVerts.Add(q * circleVerts[1]);

        triangles.Add(0);
        triangles.Add(1);
        triangles.Add(2);

        for (int i = 0; i < numOfPoints - 1; i++)
        {
            triangles.Add(0);
            // Joins the newest rim vertex to the one about to be added below.
            triangles.Add(circleVerts.Count - 1);
            triangles.Add(circleVerts.Count);

            circleVerts.Add(q * circleVerts[circleVerts.Count - 1]);
        }

        // Each call makes a new mesh, so the previous one is released.
        if (rangeMesh != null)
            Destroy(rangeMesh);
        rangeMesh = new Mesh();
        rangeMesh.vertices = circleVerts.ToArray();
        rangeMesh.triangles = triangles.ToArray();
    }
}
