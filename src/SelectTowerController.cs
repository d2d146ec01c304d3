/*
 * Fills the selected-tower panel from a Tower and lets buttons cycle that tower's targeting
 * settings. Init must run first: it sets the labels, sprites and sell price and stores the tower.
 * NextTargetingMode and NextTowerTargetingType then change that tower in place, writing new values
 * straight onto it and updating the same labels.
 */
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SelectTowerController : MonoBehaviour {

    public TextMeshProUGUI towerLevel;
    
    public TextMeshProUGUI damage;

    public TextMeshProUGUI targeting;
    public Image targetingImage;

    public TextMeshProUGUI mode;


    public Sprite airSprite;
    public Sprite groundSprite;

    public Sprite bothSprite;

    public GameObject changeTargetButton;
    public GameObject changeTargetPanel;
    public Image targetingButtonImage;
    public TextMeshProUGUI changeTargetButtonText;

    /// <summary>
    /// Set only at the end of Init. Both cycling methods read it, so calling them before Init fails
    /// on a null tower.
    /// </summary>
    [HideInInspector]
    public Tower selectedTower;

    /// <summary>
    /// Looked up once on the first Init and reused.
    /// </summary>
    UIReferences uiReferences;

    public GameObject properties;
    public GameObject propertiesGoldmine;

    public TextMeshProUGUI gainsText;
    public GameObject damageObj;


    public void Init(Tower tower)
    {
        if (uiReferences == null)
        {
            uiReferences = FindObjectOfType<UIReferences>();
        }

        // Towers with ID 10 show the goldmine panel instead of the damage and targeting
        // properties.
        propertiesGoldmine.SetActive(tower.towerID == 10);
        damageObj.SetActive(tower.towerID != 10);
        properties.SetActive(tower.towerID != 10);

        // currentDamage also feeds the gains text, so the goldmine panel shows it as gains.
        gainsText.text = tower.currentDamage.ToString();

        // Passes the tower's total value to the sell popup, which computes and shows the price
        // that Sell later pays.
        uiReferences.sellTowerPopup.SetSellValue(tower.totalValue);

        towerLevel.text = "Level " + tower.towerLevel.ToString();

        damage.text = Utils.GetFormattedCost(tower.currentDamage);

        switch (tower.targetingMode)
        {
            case Towers.TargetingMode.FirstEnemy:
                mode.text = "First Enemy";
                break;
            case Towers.TargetingMode.LastEnemy:
                mode.text = "Last Enemy";
                break;
            case Towers.TargetingMode.HighestHp:
                mode.text = "Highest Hp";
                break;
            case Towers.TargetingMode.LowestHp:
                mode.text = "Lowest Hp";
                break;
        }
        switch (tower.targetType)
        {
            case Towers.TargetType.Air:
                targetingImage.sprite = airSprite;
                targetingButtonImage.sprite = airSprite;
                targeting.text = "air";
                changeTargetButtonText.text = "air";
                break;

            case Towers.TargetType.Ground:
                targetingImage.sprite = groundSprite;
                targetingButtonImage.sprite = groundSprite;
                targeting.text = "ground";
                changeTargetButtonText.text = "ground";
                break;

            case Towers.TargetType.Both:
                targetingImage.sprite = bothSprite;
                targetingButtonImage.sprite = bothSprite;
                targeting.text = "ground & air";
                changeTargetButtonText.text = "ground & air";
                break;
        }

        // Only towers allowed both air and ground get the button that cycles targets, and others
        // show the fixed panel. This matches the early return in NextTowerTargetingType.
        changeTargetButton.SetActive(tower.allowedTargetType == Towers.TargetType.Both);
        changeTargetPanel.SetActive(tower.allowedTargetType != Towers.TargetType.Both);

        selectedTower = tower;
    }

    /// <summary>
    /// Steps the tower to the next of the four targeting modes by enum value, wrapping 3 back to 0,
    /// and rewrites the mode label.
    /// </summary>
    public void NextTargetingMode()
    {
        int curr = (int)selectedTower.targetingMode;

        curr++;
        curr %= 4;

        selectedTower.targetingMode = (Towers.TargetingMode)curr;

        switch (selectedTower.targetingMode)
        {
            case Towers.TargetingMode.FirstEnemy:
                mode.text = "First Enemy";
                break;
            case Towers.TargetingMode.LastEnemy:
                mode.text = "Last Enemy";
                break;
            case Towers.TargetingMode.HighestHp:
                mode.text = "Highest Hp";
                break;
            case Towers.TargetingMode.LowestHp:
                mode.text = "Lowest Hp";
                break;
        }
    }

    public void NextTowerTargetingType()
    {
        if (selectedTower.allowedTargetType != Towers.TargetType.Both)
        {
            return;
        }

        // Cycles through the three target types by enum value, so 2 wraps to 0; the switch below
        // then updates both sprites and both labels.
        int curr = (int)selectedTower.targetType;

        curr++;
        curr %= 3;

        selectedTower.targetType = (Towers.TargetType)curr;

        switch (selectedTower.targetType)
        {
            case Towers.TargetType.Air:
                targetingImage.sprite = airSprite;
                targetingButtonImage.sprite = airSprite;
                targeting.text = "air";
                changeTargetButtonText.text = "air";
                break;

            case Towers.TargetType.Ground:
                targetingImage.sprite = groundSprite;
                targetingButtonImage.sprite = groundSprite;
                targeting.text = "ground";
                changeTargetButtonText.text = "ground";
                break;

            case Towers.TargetType.Both:
                targetingImage.sprite = bothSprite;
                targetingButtonImage.sprite = bothSprite;
                targeting.text = "ground & air";
                changeTargetButtonText.text = "ground & air";
                break;
        }
    }
}
