/*
 * Runs the tower-button HUD: DeselectAll deselects every TowerButtonController and shows the ad
 * and free upgrade objects, while Update hides both on each frame that GameManager has no towers.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class TowersHUDController : MonoBehaviour
{
    public TextMeshProUGUI timerText;
    public GameObject adUpgradeObj;
    public GameObject freeUpgradeObj;
    public UnityEvent OnConsume;

    private bool available = false;

    private TowerButtonController[] towers;
    private GameManager gameManager;
    private UIReferences uiReferences;

    // Start is called before the first frame update
    private void Start()
    {
        gameManager = FindObjectOfType<GameManager>();
        uiReferences = FindObjectOfType<UIReferences>();
    }

    public void DeselectAll()
    {
        towers = FindObjectsOfType<TowerButtonController>();
        for (int i = 0; i < towers.Length; i++)
        {
            towers[i].DeSelect();
        }

        // Fetched again here in case this runs before Start.
        if (uiReferences == null)
        {
            uiReferences = FindObjectOfType<UIReferences>();
        }
        uiReferences.adUpgrade.SetActive(true);
        uiReferences.freeUpgrade.SetActive(true);
    }

    public void UpdateTowerButtons()
    {
        TowerButtonController[] towers = FindObjectsOfType<TowerButtonController>();
        if (towers != null)
        {
            foreach(var tower in towers)
            {
                tower.UpdateDisabled();
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        CheckDisable();
    }

    public void CheckDisable()
    {
        // Only hides the objects; showing them again is left to DeselectAll.
        if (gameManager.currentTowers != null && gameManager.currentTowers.Count == 0)
        {
            uiReferences.adUpgrade.SetActive(false);
            uiReferences.freeUpgrade.SetActive(false);
        }
    }
}
