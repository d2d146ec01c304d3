/*
 * Holds scene references that other scripts reach through FindObjectOfType, as AchievementBase and
 * GameManager do: the wave popups, the DoozyUI popups and bars, the bottom-bar buttons with their
 * backgrounds and sprites, the cloud-save widgets, and the tower, sell and coin-pack controllers.
 */
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIReferences : MonoBehaviour
{
	public Hud waveCompletePopup;
	public WaveFailedPopup waveFailedPopup;
	public UIElement bottomHud, popupOverlay, notEnoughGemsPopup, notEnoughCoinsPopup;
	public GameObject tutorial, questsNotification;
	public GameObject towers, shop, skills, quests, social;
	public GameObject coinsAd, gemsAd, adUpgrade, freeUpgrade, damageAdUpgrade;
	public GameObject cloudSaveButton, cloudSaveWorking;
	public TextMeshProUGUI cloudSavingText, saveResult;
	public Image towersBg, shopBg, skillsBg, questsBg, settingsBg, socialBg;
	public Sprite normalButtonSprite, selectedButtonSprite, settingsNormalSprite;
	public ScrollRect shopScrollRect;
	public TowerUpgradeController towerUpgradeController;
	public TowerInfoController towerInfoController;
	public SellTowerController sellTowerPopup;
	public SelectTowerController selectedTowerController;
	public BuyCoinsController buyCoinsController;
}
