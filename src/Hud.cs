/*
 * A UI panel that shows or hides by toggling both its GameObject and its Canvas, then fires the
 * matching inspector event; IsPopup reports the inspector flag.
 */
using UnityEngine;
using UnityEngine.Events;

public class Hud : MonoBehaviour, IUIType
{
	public bool isPopup;
	public UnityEvent OnShow, OnHide;
	public void Show()
	{
		gameObject.SetActive(true);
		gameObject.GetComponent<Canvas>().enabled = true;
		OnShow.Invoke();
	}
	public void Hide()
	{
		gameObject.SetActive(false);
		gameObject.GetComponent<Canvas>().enabled = false;
		OnHide.Invoke();
	}

	public void ShowComplete() { }
	public void HideComplete() { }

	public bool IsPopup()
	{
		return isPopup;
	}
}
