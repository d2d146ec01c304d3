using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Contract for screens that animate in and out and report when each animation has finished.
/// </summary>
public interface IUIType
{
	/// <summary>
	/// Called when view is completely active (after animating IN)
	/// </summary>
	void ShowComplete();

	/// <summary>
	/// Called with view is completly hidden (after animating OUT)
	/// </summary>
	void HideComplete();

	/// <summary>
	/// Initiates starting of the view's Show
	/// </summary>
	void Show();

	/// <summary>
	/// Initiates starting of the view's Hide
	/// </summary>
	void Hide();

	/// <summary>
	/// Indicates if this IUIType allows others to overlay it
	/// </summary>
	/// <returns></returns>
	bool IsPopup();
}


/// <summary>
/// Class used to encapsulate State-specific game objects onscreen and fire events to the the state (UIController)
/// </summary>

public class Menu : MonoBehaviour, IUIType
{
	public bool isPopup = false;

	public UnityEvent OnShowStart;
	public UnityEvent OnHideStart;
	public UnityEvent OnShowComplete;
	public UnityEvent OnHideComplete;

	public void ShowComplete()
	{
		OnShowComplete.Invoke ();
	}

	/// <summary>
	/// The object is deactivated only after the hide animation has finished, so it stays visible
	/// while animating out.
	/// </summary>
	public void HideComplete()
	{
		gameObject.SetActive (false);
		OnHideComplete.Invoke ();
	}

	public void Show()
	{
		// The object is activated before OnShowStart so listeners can animate components that must
		// be active.
		gameObject.SetActive (true);
		OnShowStart.Invoke ();
	}

	public void Hide()
	{
		OnHideStart.Invoke ();
	}

	public bool IsPopup() {
		return isPopup;
	}
}
