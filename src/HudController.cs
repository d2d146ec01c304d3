/*
 * Slides a highlight image toward whichever HUD button was clicked last. Start adds a click
 * listener to each listed button and aims the marker at the towers button. Update then eases the
 * marker's position and size toward the stored target.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using DanielLochner.Assets.SimpleSideMenu;
using DG.Tweening;
using UnityEngine.Analytics;


public class HudController : MonoBehaviour
{
	public Image selectedBackground;

	public List<Button> buttons;

	public float markerMoveSpeed;

	Vector3 targetPos;
	Vector2 targetSize;

	public Button towersButton;

	bool markerMoving;

    // Start is called before the first frame update
    void Start()
    {
		buttons.ForEach(b =>
		{
			b.onClick.AddListener(() =>
			{
				MoveMarkerTo(b);
			});
		});
		MoveMarkerTo(towersButton);
	}

    // Update is called once per frame
    void Update()
    {
		if (markerMoving)
		{
			// Lerping by markerMoveSpeed * deltaTime closes a fixed fraction of the remaining gap
			// each frame. For example, speed 6 at 60 fps covers 10% of the gap per frame, so the
			// marker approaches the target but never lands exactly.
			selectedBackground.transform.position = Vector3.Lerp(selectedBackground.transform.position, targetPos, markerMoveSpeed * Time.deltaTime);
			selectedBackground.GetComponent<RectTransform>().sizeDelta = Vector2.Lerp(selectedBackground.GetComponent<RectTransform>().sizeDelta, targetSize, markerMoveSpeed * Time.deltaTime);
		}
    }

	public void MoveMarkerTo(Button b)
	{
		targetPos = b.gameObject.transform.position;
		targetSize = b.GetComponent<RectTransform>().sizeDelta;
		markerMoving = true;
	}

	public void DisableButtons()
	{
		buttons.ForEach(b => b.interactable = false);
	}

	public void EnableButtons()
	{
		buttons.ForEach(b => b.interactable = true);
	}

	public void EnableTowerButton()
	{
		towersButton.interactable = true;
	}
}
