/*
 * Makes a shop button for one tower type, which the player drags onto the map to buy it. Drags are
 * forwarded to a parent ScrollRect. A drag that first moves sideways becomes a scroll, while an
 * upward one spawns a paused preview tower; Update then moves the preview with the pointer and
 * snaps it over free cells. On release, CheckCollision either places the tower on an empty cell
 * and charges its price, or destroys the preview. UpdateDisabled greys the button when the player
 * cannot afford it, which blocks dragging.
 */
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TowerButtonController : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Image towerImage;
    public Tower towerPrefab;
    public Transform imageContainer;
    public TextMeshProUGUI priceText;
    public GameObject detailsButton;
    public TextMeshProUGUI detailsText;
    public TowerInfoController towerInfo;

    /// <summary>
    /// Preview tower instance while placing; on release it becomes the real tower or is destroyed.
    /// </summary>
    private GameObject tempObj;
    private bool placing;
    private bool isDisabled;
    private long price;
    private bool selected;
    private GameManager gameManager;
    private Canvas masterCanvas;
    private UIReferences uiReferences;
    /// <summary>
    /// All buttons found at Start, used to deselect the others.
    /// </summary>
    private TowerButtonController[] towerButtons;
    private SoundManager soundManager;
    /// <summary>
    /// Type of the static OnClick event, which every button shares and raises when a press ends
    /// over it.
    /// </summary>
    public delegate void ClickHandler();

    /// <summary>
    /// Occurs when the pointer is released over the button.
    /// </summary>
    public static event ClickHandler OnClick;

    /// <summary>
    /// Sideways pixel distance after which a drag counts as scrolling the list.
    /// </summary>
    private const float scrollLimit = 40f;
    private Vector2 dragStart;

    private bool isScrolling;
    private bool hovering;
    private ScrollRect ScrollRectParent;

    public void Awake()
    {
        // Cached so drag events can be passed on and the list still scrolls.
        if (GetComponentInParent<ScrollRect>() != null)
        {
            ScrollRectParent = GetComponentInParent<ScrollRect>();
        }
    }

    // Use this for initialization
    void Start()
    {
        placing = false;

        // The price is the prefab's base cost.
        price = towerPrefab.baseCost;

        priceText.text = Utils.GetFormattedCost(price);
        detailsText.text = towerPrefab.towerName;

        uiReferences = FindObjectOfType<UIReferences>();
        gameManager = FindObjectOfType<GameManager>();

        // The affordability check needs the game manager, so it runs only if one exists.
        if (gameManager != null)
        {
            UpdateDisabled();
        }

        soundManager = FindObjectOfType<SoundManager>();
        masterCanvas = FindObjectOfType<UICanvas>().GetComponent<Canvas>();

        towerButtons = FindObjectsOfType<TowerButtonController>();

        towerImage.sprite = towerPrefab.towerSprite;
        detailsText.text = towerPrefab.towerName;

        // The child UIButton opens the tower's info panel.
        GetComponentInChildren<UIButton>().OnClick.AddListener(() =>
        {
            uiReferences.towerInfoController.Init(towerPrefab);
        });
    }

    public void DeSelect()
    {
        selected = false;
    }

    public void DeselectAllOther()
    {
        for (int i = 0; i < towerButtons.Length; i++)
        {
            if (towerButtons[i] != this)
            {
                towerButtons[i].DeSelect();
            }
        }
    }

    public void UpdateDisabled()
    {
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

        // Disabled when coins are below the price, e.g. 99 coins for a price of 100; equal coins
        // are enough.
        isDisabled = PlayerData.Instance.Coins < price;

        if (isDisabled)
        {
            priceText.color = Color.red;
        }
        else
        {
            priceText.color = Color.yellow;
        }

        Color btnColor = towerImage.color;

        if (isDisabled)
        {
            btnColor.a = 0.5f;
        }
        else
        {
            btnColor.a = 1.0f;
        }

        towerImage.color = btnColor;
    }

    void SetPositionOverFreeSpace(Vector3 pos)
    {
        Vector3 wp = Camera.main.ScreenToWorldPoint(pos);
        Vector2 touchPos   = new Vector2(wp.x, wp.y);

        Collider2D hit = Physics2D.OverlapPoint(touchPos);

        // Snaps only over a Cell of type EMPTY with no Tower under it; elsewhere the preview keeps
        // following the pointer.
        if (hit && hit.GetComponent<Cell>() != null && hit.GetComponent<Cell>().type == CellType.EMPTY && hit.GetComponentInChildren<Tower>() == null)
        {
            tempObj.transform.position = hit.transform.position;
            towerImage.transform.position = Camera.main.WorldToScreenPoint(hit.transform.position);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButton(0))
        {
            // Only reacts while a placement drag is active.
            if (!placing)
            {
                return;
            }
            
            // The upgrade panels are hidden during the drag and shown again on release.
            uiReferences.freeUpgrade.SetActive(false);
            uiReferences.adUpgrade.SetActive(false);
            // The preview follows the pointer first, then SetPositionOverFreeSpace may snap it to
            // a cell.
            towerImage.transform.position = Input.mousePosition;
            Vector3 newPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            newPos.z = -2;
            tempObj.transform.position = newPos;
            SetPositionOverFreeSpace(Input.mousePosition);
            tempObj.GetComponentInChildren<Tower>().DrawRange(true);
        }
        if (Input.GetMouseButtonUp(0) && placing)
            {
                // Places or discards the preview before the reset below, since CheckCollision uses
                // tempObj.
                CheckCollision(Input.mousePosition);

            placing = false;
            // The button image, moved to the master canvas while dragging, returns to its
            // container.
            towerImage.transform.SetParent(imageContainer, false);
                towerImage.transform.position = Vector3.zero;
                towerImage.transform.localPosition = Vector3.zero;

                uiReferences.freeUpgrade.SetActive(true);
                uiReferences.adUpgrade.SetActive(true);
            }
    }

    void CheckCollision(Vector3 pos)
    {
        Vector3 wp = Camera.main.ScreenToWorldPoint(pos);
        Vector2 touchPos   = new Vector2(wp.x, wp.y);

        //Test if the point hits a cell
        Collider2D hit = Physics2D.OverlapPoint(touchPos, 1 << LayerMask.NameToLayer("cells"));

        // Anything but an empty, unoccupied cell discards the preview without charging.
        if (hit)
        {
            if (hit.GetComponent<Cell>().type == CellType.EMPTY && hit.GetComponentInChildren<Tower>() == null)
            {
                // Parents the tower to the cell and activates its first child, which was hidden
                // while dragging.
                tempObj.transform.SetParent(hit.GetComponent<Cell>().transform, false);
                tempObj.transform.localPosition = Vector3.zero;
                tempObj.GetComponentInChildren<Tower>().towerLevel = 1;
                // A new tower starts at level 1, aiming at its allowed target type.
                tempObj.GetComponentInChildren<Tower>().targetType = tempObj.GetComponentInChildren<Tower>().allowedTargetType;
                tempObj.transform.GetChild(0).gameObject.SetActive(true);
                tempObj.GetComponentInChildren<Tower>().DisableRange();
                gameManager.currentTowers.Add(tempObj.GetComponent<Tower>());

                // The price is charged only here, after placement succeeds.
                PlayerData.Instance.Coins -= price;
                gameManager.SetSelectedTower(tempObj.GetComponentInChildren<Tower>());
                UpdateDisabled();
                soundManager.PlayTowerPlacement();
            }
            else
            {
                Destroy(tempObj);
            }
        }
        else
        {
            Destroy(tempObj);
        }

        // The cell selector shown when placing began is hidden whatever the outcome.
        FindObjectOfType<MapController>().ShowSelector(false);
    }

    public void ShowTowerInfo()
    {
        soundManager.PlayButtonConfirm();
        towerInfo.Init(towerPrefab);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Fires only if the pointer is still over the button, so dragging off and releasing does
        // not count as a click.
        if (hovering)
        {
            OnClick?.Invoke();
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        hovering = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hovering = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Forwarded only while not placing, so the list stops scrolling once a tower is being
        // dragged.
        if (ScrollRectParent != null && !placing)
        {
            ScrollRectParent.OnDrag(eventData);
        }

        // An unaffordable button can still scroll the list but never starts placing.
        if (isDisabled)
        {
            return;
        }

        if (isScrolling)
        {
            return;
        }

        Vector2 delta = eventData.position - dragStart;

        // For example, 50 pixels sideways with under 10 upward locks the drag into scrolling until
        // OnEndDrag.
        if (Mathf.Abs(delta.x) > scrollLimit && delta.y < 10f)
        {
            isScrolling = true;
        }

        // Moving more than 20 pixels up starts placing: the preview is spawned paused with its
        // range drawn and its first child hidden.
        if (!placing && !isScrolling && delta.y > 20f)
        {
            FindObjectOfType<MapController>().ShowSelector(true);

            // The image moves to the master canvas so it can follow the pointer outside the list.
            towerImage.transform.SetParent(masterCanvas.transform, false);
            tempObj = Instantiate(towerPrefab.gameObject);
            tempObj.transform.GetChild(0).gameObject.SetActive(false);
            tempObj.GetComponentInChildren<Tower>().DrawRange(true);
            tempObj.GetComponentInChildren<Tower>().paused = true;
            placing = true;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (ScrollRectParent != null)
        {
            ScrollRectParent.OnEndDrag(eventData);
        }

        // Lets the next drag choose again between scrolling and placing.
        isScrolling = false;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (ScrollRectParent != null)
        {
            ScrollRectParent.OnBeginDrag(eventData);
        }

        // Reference point for the scroll and placement thresholds in OnDrag.
        dragStart = eventData.position;
    }
}
