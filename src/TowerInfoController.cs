using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tower shop's details panel: what a tower of this kind is when placed at level 1.
/// </summary>
public class TowerInfoController : MonoBehaviour
{
    public TextMeshProUGUI towerName;
    public TextMeshProUGUI towerDescription;
    public Image towerImage;
    public TextMeshProUGUI damage;
    public TextMeshProUGUI range;
    public TextMeshProUGUI cost;

    public bool onScreen;

    public void Init(Tower tower)
    {
        towerName.text = tower.towerName;
        towerDescription.text = tower.towerDescription;
        towerImage.sprite = tower.towerSprite;
        damage.text = Utils.GetFormattedCost(tower.GetDamageForLevel(1));
        // Range is shown multiplied by 1000, as in the upgrade panel.
        range.text = ((long)((tower.range + tower.rangeUpgrade) * 1000)).ToString();
        cost.text = Utils.GetFormattedCost(tower.baseCost);
        UIManager.SendGameEvent("ShowTowerInfo");
    }

    public void SetOnScreen(bool val)
    {
        onScreen = val;
    }
}
