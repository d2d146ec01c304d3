using TMPro;
using UnityEngine;

/// <summary>
/// The wave-failed popup: while the player is in battle it counts timeForRestartLevel seconds,
/// then hides, brings the battle screen back and restarts the wave.
/// </summary>
public class WaveFailedPopup : Hud
{
	public TextMeshProUGUI timerText;

	GameManager gameManager;
	GlobalManager globalManager;
	float timeLeft;

	void OnEnable()
	{
		gameManager = FindObjectOfType<GameManager>();
		globalManager = FindObjectOfType<GlobalManager>();
		Resume();
	}

	public void Resume()
	{
		timeLeft = gameManager.gameplaySettings.timeForRestartLevel;
	}

	void Update()
	{
		if (globalManager.globalState != GlobalManager.GlobalState.Battle)
		{
			return;
		}

		timeLeft -= Time.deltaTime;
		if (timerText != null)
		{
			timerText.text = Mathf.CeilToInt(timeLeft).ToString();
		}

		if (timeLeft <= 0)
		{
			Hide();
			globalManager.GoToBattle();
			gameManager.StartWave();
		}
	}
}
