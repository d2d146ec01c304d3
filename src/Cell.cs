using UnityEngine;

public enum CellType { EMPTY }

/// <summary>
/// A place on the level grid where a tower can stand; its selector marks it while placing.
/// </summary>
public class Cell : MonoBehaviour
{
    public int x;
    public int y;
    public CellType type;
    public GameObject selector;

    /// <summary>
    /// Shows the selector only on cells that hold no tower.
    /// </summary>
    public void ShowSelector(bool status)
    {
        selector.SetActive(status && GetComponentInChildren<Tower>() == null);
    }

    public void ShowSelectorAll()
    {
        selector.SetActive(true);
    }
}
