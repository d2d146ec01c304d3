/*
 * Drives the top-level menu state machine that sits over the battle. Each GoTo method first calls
 * HideAll and then opens its screen: it pauses the game, sets globalState, sends a UIManager show
 * event, highlights its HUD button and switches to menu music. If that screen is already open, it
 * instead calls GoToBattle and sends the matching hide event. GoToBattle is the way back and
 * resumes play unless the wave-failed popup is showing. Update polls rewarded-ad readiness for the
 * current screen and maps Escape to GoBack or the quit dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DoozyUI;
using UnityEngine.AI;
using UnityEngine.Events;
using DanielLochner.Assets.SimpleSideMenu;
using UnityEngine.SceneManagement;
using DanielLochner.Assets;
using UnityEngine.Analytics;
using TMPro;
using DG.Tweening;
using Facebook.Unity;
using UnityEngine.Advertisements;
public class GlobalManager : MonoBehaviour
{
	public SoundSettings soundSettings;

	[HideInInspector]
	public GlobalState globalState;
	[HideInInspector]
	public GlobalState previousState;

	public GameManager gameManager;

	public CameraZoomIn cameraZoom;

	private UIReferences uiReferences;

	[HideInInspector]
	public bool towerPropertiesVisible;

	SoundManager soundManager;
	MusicManager musicManager;

	[Serializable]
	public enum GlobalState
	{
		Battle,
		Towers,
		Quests,
		Settings,
		Social,
		Shop,
		Skills,
		Quit
	}

	/// <summary>
	/// Runs after every Awake, so uiReferences and the achievements are ready; gameManager and
	/// cameraZoom are used directly and come from the inspector.
	/// </summary>
	void Start()
	{
		Application.targetFrameRate = 60;
		
		globalState = GlobalState.Battle;
		gameManager.StartWave();

		Input.multiTouchEnabled = false;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		soundManager = GameObject.FindObjectOfType<SoundManager>();
		musicManager = GameObject.FindObjectOfType<MusicManager>();
	}

	/// <summary>
	/// Looks up UIReferences and initialises every loaded AchievementBase object, inactive and
	/// asset ones included, before any Start runs.
	/// </summary>
	void Awake()
	{
		uiReferences = GameObject.FindObjectOfType<UIReferences>();

		foreach (AchievementBase a in Resources.FindObjectsOfTypeAll<AchievementBase>())
		{
			a.Init();
		}
	}

	void Update()
	{
		// Each frame, the ad buttons of the open screen are visible only while the "rewardedVideo"
		// placement is ready to play.
		if (globalState == GlobalState.Shop)
		{
			uiReferences.coinsAd.SetActive(Advertisement.IsReady("rewardedVideo"));
			uiReferences.gemsAd.SetActive(Advertisement.IsReady("rewardedVideo"));
		}

		if (globalState == GlobalState.Towers)
		{
			uiReferences.adUpgrade.SetActive(Advertisement.IsReady("rewardedVideo"));
		}

		if (globalState == GlobalState.Skills)
		{
			uiReferences.damageAdUpgrade.SetActive(Advertisement.IsReady("rewardedVideo"));
		}


		if (Input.GetKeyUp(KeyCode.Escape))
		{
			// Escape does nothing while either wave result popup is open, so those popups keep
			// control of the back key.
			if (uiReferences.waveCompletePopup.isActiveAndEnabled ||
				uiReferences.waveFailedPopup.isActiveAndEnabled)
			{
				return;
			}

			soundManager.PlayButtonTap();
			// From Battle, Escape opens the quit dialog; from Quit, GoToQuit toggles the dialog
			// shut and returns to battle.
			if (globalState == GlobalState.Battle || globalState == GlobalState.Quit)
			{
				GoToQuit();
			}
			else
			{
				GoBack();
			}
		}

	}

	/// <summary>
	/// Closes one layer per call, checking the topmost overlays first: tower upgrade, tower info,
	/// the sell popup, the tower properties panel, then the gem and coin warnings. Only when none
	/// of these is open does it leave the screen for battle.
	/// </summary>
	public void GoBack()
    {
		if (uiReferences.towerUpgradeController.onScreen)
		{
			UIManager.SendGameEvent("HideTowerUpgrade");
		}
		else if (uiReferences.towerInfoController.onScreen)
		{
			UIManager.SendGameEvent("HideTowerInfo");
		}
		else if (uiReferences.sellTowerPopup.onScreen)
		{
			UIManager.SendGameEvent("HideSellTower");
		}
		else if (towerPropertiesVisible)
		{
			HideTowerPropertiesHud();
		}
		else if (uiReferences.notEnoughGemsPopup.Canvas.enabled)
		{
			UIManager.SendGameEvent("HideNotEnoughGems");
		}
		else if (uiReferences.notEnoughCoinsPopup.Canvas.enabled)
		{
			UIManager.SendGameEvent("HideNotEnoughCoins");
		}
		else
		{
			GoToBattle();
		}
    }

	public void SetState(GlobalState g)
	{
		globalState = g;
	}

	public void QuitApp()
	{
		Application.Quit();
	}

	private void ResumeGame()
	{
		if (globalState == GlobalState.Battle)
		{
			gameManager.gameState = GameState.Running;
		}
	}

	public void StartGame()
	{
		globalState = GlobalState.Battle;
		gameManager.StartWave();
	}

	/// <summary>
	/// Resets all six HUD tab backgrounds to white and their normal sprite (settings has its own).
	/// It then marks the given tab red with the selected sprite; null just clears them all.
	/// </summary>
	private void DeselectHudButtons(Image selectThisOne = null)
	{
		uiReferences.towersBg.sprite = uiReferences.normalButtonSprite;
		uiReferences.shopBg.sprite = uiReferences.normalButtonSprite;
		uiReferences.skillsBg.sprite = uiReferences.normalButtonSprite;
		uiReferences.questsBg.sprite = uiReferences.normalButtonSprite;
		uiReferences.settingsBg.sprite = uiReferences.settingsNormalSprite;
		uiReferences.socialBg.sprite = uiReferences.normalButtonSprite;

		uiReferences.towersBg.color = Color.white;
		uiReferences.shopBg.color = Color.white;
		uiReferences.skillsBg.color = Color.white;
		uiReferences.questsBg.color = Color.white;
		uiReferences.settingsBg.color = Color.white;
		uiReferences.socialBg.color = Color.white;
		if (selectThisOne != null)
		{
			selectThisOne.sprite = uiReferences.selectedButtonSprite;
			selectThisOne.color = Color.red;
		}
	}

	public void GoToSettings()
    {
		HideAll();
		if (globalState == GlobalState.Settings)
		{
			UIManager.SendGameEvent("HideSettings");
			GoToBattle();
		}
		else
		{
			globalState = GlobalState.Settings;
			UIManager.SendGameEvent("ShowSettings");
			DeselectHudButtons(uiReferences.settingsBg);
			gameManager.gameState = GameState.Paused;
			musicManager.PlayMenu();
		}

	}

	public void GoToTowers()
	{
		HideAll();
		if (globalState != GlobalState.Towers)
		{
			gameManager.gameState = GameState.Paused;
			globalState = GlobalState.Towers;

			UIManager.SendGameEvent("ShowTowers");
			UIManager.SendGameEvent("HideTowerProperties");

			
			// Raises the camera while the towers screen is open; GoToBattle lowers it again.
			cameraZoom.MoveUp();
			towerPropertiesVisible = false;
			DeselectHudButtons(uiReferences.towersBg);

			// During the first-level tutorial, only the towers tab stays usable.
			if (gameManager.currentLevel == 1 && !PlayerData.Instance.TutorialFinished)
			{
				uiReferences.shop.SetActive(false);
				uiReferences.skills.SetActive(false);
				uiReferences.quests.SetActive(false);
				uiReferences.social.SetActive(false);
			}
		}
		else
		{
			towerPropertiesVisible = false;
			GoToBattle();
			if (towerPropertiesVisible)
			{
				UIManager.SendGameEvent("HideTowerProperties");
			}

			UIManager.SendGameEvent("HideTowers");
			
			
			// Runs after GoToBattle has re-enabled every tab, so during the tutorial it switches
			// them off again and also hides the tutorial object.
			if (gameManager.currentLevel == 1 && !PlayerData.Instance.TutorialFinished)
			{
				uiReferences.shop.SetActive(false);
				uiReferences.skills.SetActive(false);
				uiReferences.quests.SetActive(false);
				uiReferences.social.SetActive(false);
				uiReferences.tutorial.gameObject.SetActive(false);
			}
			
		}
	}

	/// <summary>
	/// Tower taps are disabled while the properties panel is up. The visible flag is set even when
	/// no tower is selected, so the next GoBack calls HideTowerPropertiesHud.
	/// </summary>
	public void ShowTowerPropertiesHud()
	{
		if (gameManager.selectedTower != null)
		{
			uiReferences.selectedTowerController.Init(gameManager.selectedTower);
			UIManager.SendGameEvent("ShowTowerProperties");

			gameManager.currentTowers.ForEach(t => t.interactable = false);
		}
		towerPropertiesVisible = true;
	}

	public void HideTowerPropertiesHud()
	{
		UIManager.SendGameEvent("HideTowerProperties");
		gameManager.currentTowers.ForEach(t => t.interactable = true);
		towerPropertiesVisible = false;
	}

	/// <summary>
	/// Menu tabs stay available only while the wave-failed popup is hidden. This runs at the start
	/// of every screen switch and again inside GoToBattle.
	/// </summary>
	void HideAll()
	{
		uiReferences.quests.SetActive(!uiReferences.waveFailedPopup.isActiveAndEnabled);
		uiReferences.towers.SetActive(!uiReferences.waveFailedPopup.isActiveAndEnabled);
		uiReferences.social.SetActive(!uiReferences.waveFailedPopup.isActiveAndEnabled);
		uiReferences.skills.SetActive(!uiReferences.waveFailedPopup.isActiveAndEnabled);
		UIManager.SendGameEvent("HideAll");
		UIManager.SendGameEvent("ResetHUDButtons");
		towerPropertiesVisible = false;
	}

	public void GoToSkills()
	{
		HideAll();
		if (globalState != GlobalState.Skills)
		{
			gameManager.gameState = GameState.Paused;
			globalState = GlobalState.Skills;
			UIManager.SendGameEvent("ShowSkills");
			DeselectHudButtons(uiReferences.skillsBg);
			musicManager.PlayMenu();
		}
		else
		{
			GoToBattle();
			UIManager.SendGameEvent("HideSkills");
		}
	}

	public void GoToQuests()
	{
		// Opening or closing quests also hides its notification badge.
		FindObjectOfType<UIReferences>().questsNotification.gameObject.SetActive(false);
		HideAll();
		if (globalState != GlobalState.Quests)
		{
			gameManager.gameState = GameState.Paused;
			globalState = GlobalState.Quests;
			UIManager.SendGameEvent("ShowQuests");
			DeselectHudButtons(uiReferences.questsBg);
			musicManager.PlayMenu();
		}
		else
		{
			GoToBattle();
			UIManager.SendGameEvent("HideQuests");
		}
	}

	public void GoToSocial()
	{
		HideAll();
		if (globalState != GlobalState.Social)
		{
			gameManager.gameState = GameState.Paused;
			globalState = GlobalState.Social;
			UIManager.SendGameEvent("ShowSocial");
			DeselectHudButtons(uiReferences.socialBg);
			musicManager.PlayMenu();
		}
		else
		{
			GoToBattle();
			UIManager.SendGameEvent("HideSocial");
		}
	}

	public void OpenShop()
	{
		HideAll();

		// While the wave-failed popup is open, the tabs stay hidden but the bottom HUD is shown
		// over it.
		if (uiReferences.waveFailedPopup.isActiveAndEnabled)
		{
			uiReferences.quests.SetActive(false);
			uiReferences.towers.SetActive(false);
			uiReferences.social.SetActive(false);
			uiReferences.skills.SetActive(false);
			uiReferences.bottomHud.Show(true);
		}

		if (globalState != GlobalState.Shop)
		{
			gameManager.gameState = GameState.Paused;
			globalState = GlobalState.Shop;
			UIManager.SendGameEvent("ShowShop");
			DeselectHudButtons(uiReferences.shopBg);
			// A normalizedPosition of (1,1) puts the ScrollRect at its top-right, so OpenShop
			// always starts at the top of the list.
			uiReferences.shopScrollRect.normalizedPosition = Vector2.one;
			soundManager.PlayEnterShop();
			musicManager.PlayMenu();
		}
		else
		{
			GoToBattle();
			UIManager.SendGameEvent("HideShop");
		}
	}

	public void GoToShop(bool focusGems = false)
	{
		// If the not-enough-gems warning is raised while the shop is already open, this only
		// scrolls to the bottom, where normalizedPosition zero lands, and closes the warning. The
		// shop is not toggled shut.
		if (focusGems && uiReferences.notEnoughGemsPopup.Canvas.enabled && globalState == GlobalState.Shop)
		{
			uiReferences.shopScrollRect.normalizedPosition = Vector3.zero;
			UIManager.SendGameEvent("HideNotEnoughGems");
			return;
		}

		HideAll();

		if (uiReferences.waveFailedPopup.isActiveAndEnabled)
		{
			uiReferences.quests.SetActive(false);
			uiReferences.towers.SetActive(false);
			uiReferences.social.SetActive(false);
			uiReferences.skills.SetActive(false);
			uiReferences.bottomHud.Show(true);
		}

		if (globalState != GlobalState.Shop)
		{
			gameManager.gameState = GameState.Paused;
			globalState = GlobalState.Shop;
			UIManager.SendGameEvent("ShowShop");
			DeselectHudButtons(uiReferences.shopBg);
			if (focusGems)
			{
				uiReferences.shopScrollRect.normalizedPosition = Vector3.zero;
			}
			else
			{
				// A vertical 0.7 opens the list about a third of the way down from the top.
				uiReferences.shopScrollRect.normalizedPosition = new Vector2(1, 0.7f);
			}
			soundManager.PlayEnterShop();
			musicManager.PlayMenu();
		}
		else
		{
			GoToBattle();
			UIManager.SendGameEvent("HideShop");
		}
	}

	public void GoToQuit()
	{
		HideAll();
		if (globalState != GlobalState.Quit)
		{
			gameManager.gameState = GameState.Paused;
			globalState = GlobalState.Quit;
			UIManager.SendGameEvent("ShowQuit");
			musicManager.PlayMenu();
		}
		else
		{
			GoToBattle();
			UIManager.SendGameEvent("HideQuit");
		}
	}

	/// <summary>
	/// Returns to the battle view. With the wave-failed popup open, the game stays paused, the
	/// popup is resumed, the overlay reappears 0.1 s later through Invoke and the bottom HUD hides.
	/// Otherwise play resumes, every tab and the HUD come back, and player data is saved.
	/// </summary>
	public void GoToBattle()
	{
		if (uiReferences.waveFailedPopup.isActiveAndEnabled)
		{
			gameManager.gameState = GameState.Paused;

			uiReferences.waveFailedPopup.Resume();

			Invoke("ShowOverlay", 0.1f);
			uiReferences.bottomHud.Hide(true);
		}
		else
		{
			gameManager.gameState = GameState.Running;

			uiReferences.shop.SetActive(true);
			uiReferences.quests.SetActive(true);
			uiReferences.towers.SetActive(true);
			uiReferences.social.SetActive(true);
			uiReferences.skills.SetActive(true);
			uiReferences.bottomHud.Show(true);
			PlayerData.Instance.Save();
		}

		// HideAll runs after the branch above, so the tabs end up hidden again whenever the
		// wave-failed popup is active.
		HideAll();

		globalState = GlobalState.Battle;
		gameManager.DeselectTowers();
		cameraZoom.MoveDown();
		DeselectHudButtons(null);
	}

	public void ShowOverlay()
	{
		uiReferences.popupOverlay.Show(true);
	}
}
