/*
 * Fills the upgrade panel for the tower held by the selected-tower controller and carries out
 * single or tenfold upgrades paid in coins. Init reads that tower's level, damage, range and
 * costs, colours each cost red when it exceeds the player's coins, and precomputes the tenfold
 * gains. ShowX1Values and ShowX10Values then choose which gains the labels show. After a paid
 * upgrade, both the selected-tower controller and this panel are re-initialised and the changed
 * figures animate.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TowerUpgradeController : MonoBehaviour
{
    public TextMeshProUGUI towerName;
    public TextMeshProUGUI towerDescription;
    public Image towerImage;
    public TextMeshProUGUI damage;
    public TextMeshProUGUI damageUpgrade;
    public TextMeshProUGUI range;
    public TextMeshProUGUI rangeUpgrade;
    public TextMeshProUGUI cost;
    public TextMeshProUGUI costX10;
    public GameObject properties;

    public GameObject propertiesGoldmine;
    public TextMeshProUGUI gains;
    public TextMeshProUGUI gainsUpgrade;

    public DG.Tweening.DOTweenAnimation rangeScaleAnim;
    public DG.Tweening.DOTweenAnimation damageScaleAnim;

    private Tower selectedTower;
    private GameManager gameManager;
    private UIReferences uiReferences;

    private BigInteger damageX10Upgrade;
    private BigInteger rangeX10Upgrade;
    private BigInteger gainsX10Upgrade;

    public bool onScreen = false;

    public void Init()
    {
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

        if (uiReferences == null)
        {
            uiReferences = FindObjectOfType<UIReferences>();
        }

        // Returns early when nothing is selected, leaving the labels as they were.
        selectedTower = uiReferences.selectedTowerController.selectedTower;

        if (selectedTower == null)
        {
            return;
        }

        // towerID 10 shows propertiesGoldmine instead of properties; gains reuses currentDamage as
        // its figure.
        propertiesGoldmine.SetActive(selectedTower.towerID == 10);
        properties.SetActive(selectedTower.towerID != 10);

        //Goldmine
        gains.text = selectedTower.currentDamage.ToString();
        
        towerName.text = "Level " + selectedTower.towerLevel;
        towerDescription.text = selectedTower.towerDescription;

        towerImage.sprite = selectedTower.towerSprite;
        //Normal
        damage.text = Utils.GetFormattedCost(selectedTower.currentDamage);
        // Range appears as the integer part of range × 1000, e.g. 1.5 shows as 1500.
        range.text = ((long)(selectedTower.range * 1000)).ToString();
        BigInteger upgradeCost = selectedTower.GetUpgradeCost();
        cost.text = Utils.GetFormattedCost(upgradeCost);
        if (upgradeCost > PlayerData.Instance.Coins)
        {
            cost.color = Color.red;
        }
        else
        {
            cost.color = Color.white;
        }

        BigInteger x10UpgradeCost = 0;
        // Sum of the next ten upgrade costs from the current level; with base 100, multiplier 0.5
        // and bonus 10 at level 1, the first two terms are 160 and 250.
        for (int i = 0; i < 10; i++)
        {
            x10UpgradeCost += selectedTower.GetUpgradeCostForLevel(selectedTower.towerLevel + i);
        }
        costX10.text = Utils.GetFormattedCost(x10UpgradeCost);
        if (x10UpgradeCost > PlayerData.Instance.Coins)
        {
            costX10.color = Color.red;
        }
        else
        {
            costX10.color = Color.white;
        }

        // Both tenfold gains hold the same damage difference from the current level to ten levels
        // up.
        gainsX10Upgrade = selectedTower.GetDamageForLevel(selectedTower.towerLevel + 10) - selectedTower.currentDamage;
        damageX10Upgrade = selectedTower.GetDamageForLevel(selectedTower.towerLevel + 10) - selectedTower.currentDamage;
        // Ten range steps at the ×1000 display scale, e.g. rangeUpgrade 0.05 gives 500.
        rangeX10Upgrade = (long)(selectedTower.rangeUpgrade * 10000);

        ShowX1Values();
    }

    public void UpgradeTower()
    {
        BigInteger cost = selectedTower.GetUpgradeCost();
        if (cost <= PlayerData.Instance.Coins)
        {
            PlayerData.Instance.Coins -= cost;
            selectedTower.Upgrade();
            // The achievement stores the level minus one and is only ever raised.
            long currentMax = selectedTower.towerLevel - 1;
            var bestTower = PlayerData.Instance.GetAchievementValue(AchievementStrings.maxTowerLevel);
            if (bestTower < currentMax)
            {
                PlayerData.Instance.SetAchievementValue(AchievementStrings.maxTowerLevel, currentMax);
            }

            // Re-initialising after the upgrade refreshes costs and gains for the new level before
            // the animations run.
            uiReferences.selectedTowerController.Init(selectedTower);
            Init();
            damageScaleAnim.DORestart();
            rangeScaleAnim.DORestart();
            // DOText scrambles numerals for 0.1 s toward the figure Init has just written.
            damage.DOText(Utils.GetFormattedCost(selectedTower.currentDamage), 0.1f, false, DG.Tweening.ScrambleMode.Numerals);
            range.DOText(((long)(selectedTower.range * 1000)).ToString(), 0.1f, false, DG.Tweening.ScrambleMode.Numerals);
        }
        else
        {
            DoozyUI.UIManager.SendGameEvent("ShowNotEnoughCoins");
        }
    }

    /// <summary>
    /// The total is summed from the current level before any upgrade, so it equals the tenfold
    /// label. The purchase is all or nothing, and each Upgrade call adds its own level's cost to
    /// totalValue, which adds up to the amount paid.
    /// </summary>
    public void UpgradeTowerX10()
    {
        BigInteger cost = 0;
        for (int i = 0; i < 10; i++)
        {
            cost += selectedTower.GetUpgradeCostForLevel(selectedTower.towerLevel + i);
        }

        if (cost <= PlayerData.Instance.Coins)
        {
            PlayerData.Instance.Coins -= cost;
            for (int i = 0; i < 10; i++)
            {
                selectedTower.Upgrade();
            }
            long currentMax = selectedTower.towerLevel - 1;
            var bestTower = PlayerData.Instance.GetAchievementValue(AchievementStrings.maxTowerLevel);
            if (bestTower < currentMax)
            {
                PlayerData.Instance.SetAchievementValue(AchievementStrings.maxTowerLevel, currentMax);
            }

            uiReferences.selectedTowerController.Init(selectedTower);
            Init();
            damageScaleAnim.DORestart();
            rangeScaleAnim.DORestart();
            damage.DOText(Utils.GetFormattedCost(selectedTower.currentDamage), 0.1f, false, DG.Tweening.ScrambleMode.Numerals);
            range.DOText(((long)(selectedTower.range * 1000)).ToString(), 0.1f, false, DG.Tweening.ScrambleMode.Numerals);
        }
        else
        {
            DoozyUI.UIManager.SendGameEvent("ShowNotEnoughCoins");
        }
    }


    public void SetOnScreen (bool val)
    {
        onScreen = val;
    }

    public void ShowX10Values()
    {
        gainsUpgrade.text = "+" + Utils.GetFormattedCost(gainsX10Upgrade);
        // Unlike ShowX1Values, the range figure here goes through Utils.GetFormattedCost.
        rangeUpgrade.text = "+" + Utils.GetFormattedCost(rangeX10Upgrade);
        damageUpgrade.text = "+" + Utils.GetFormattedCost(damageX10Upgrade);
    }

    public void ShowX1Values()
    {
        this.damageUpgrade.text = "+" + Utils.GetFormattedCost(selectedTower.GetDamageForLevel(selectedTower.towerLevel + 1) - selectedTower.currentDamage);
        this.rangeUpgrade.text = "+" + ((long)(selectedTower.rangeUpgrade * 1000)).ToString();
        this.gainsUpgrade.text = "+" + Utils.GetFormattedCost(selectedTower.GetDamageForLevel(selectedTower.towerLevel + 1) - selectedTower.currentDamage);
    }
}
