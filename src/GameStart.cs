/*
 * Shows a loading percentage while the scene "level1" loads asynchronously. A coroutine started in
 * Start copies the load progress into target and zeroes timer each frame. Update raises a 0–99
 * value over five seconds of timer and displays whichever of the two values is larger.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class GameStart : MonoBehaviour
{
	public TextMeshProUGUI loadingText;
	bool isLoading;
	float timer;
	long target;
	long currentValue;
	// Start is called before the first frame update
	void Start()
    {
		isLoading = true;
		currentValue = 0;
		timer = 0;
		target = 100;
		StartCoroutine(LoadYourAsyncScene());
	}

	IEnumerator LoadYourAsyncScene()
	{
		AsyncOperation asyncLoad = SceneManager.LoadSceneAsync("level1");
		while (!asyncLoad.isDone)
		{
			target = (long)(asyncLoad.progress * 100);
			timer = 0;
			yield return null;
		}
	}

	// Update is called once per frame
	void Update()
    {
		if (isLoading && timer < 5)
		{
			timer += Time.deltaTime;
			currentValue = (long)Mathf.Lerp(0, 99, timer / 5);
			loadingText.text = "Loading " + Mathf.Max(currentValue, target) + "%";
		}
    }
}
