/*
 * Shows a chest whose three sprites switch between normal and glowing versions together with a
 * notification object. While it glows, each left click is checked for a 2D collider under the
 * cursor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ChestController: MonoBehaviour {

    public SpriteRenderer bottom;
    public SpriteRenderer topClosed;
    public SpriteRenderer topOpen;

    public Sprite bottomNormalSprite;
    public Sprite topClosedNormalSprite;
    public Sprite topOpenNormalSprite;

    public Sprite bottomGlowSprite;
    public Sprite topClosedGlowSprite;
    public Sprite topOpenGlowSprite;
    public GameObject notification;

    [HideInInspector]
    public bool isGlowing;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Clicks are only examined while the chest glows.
        if (isGlowing && Input.GetMouseButtonDown(0))
        {
            HandleTouchDown(Input.mousePosition);
        }

        // The Q key turns the glow on.
        if (Input.GetKeyDown(KeyCode.Q))
        {
            SetGlow(true);
        }
    }

    public void SetGlow(bool enabled)
    {
        bottom.sprite = enabled ? bottomGlowSprite : bottomNormalSprite;
        topClosed.sprite = enabled ? topClosedGlowSprite : topClosedNormalSprite;
        topOpen.sprite = enabled ? topOpenGlowSprite : topOpenNormalSprite;
        notification.SetActive(enabled);
        // isGlowing is what gates the click check in Update.
        isGlowing = enabled;
    }

    void HandleTouchDown(Vector3 pos)
    {
        // The screen position is converted to world space, and only x and y are tested against 2D
        // colliders. OverlapPoint returns a single collider, so where colliders overlap only one
        // of them is found.
        var worldPos = Camera.main.ScreenToWorldPoint(pos);
        var v2 = new Vector2(worldPos.x, worldPos.y);
        var col = Physics2D.OverlapPoint(v2);

        if (col)
        {
            var controller = col.gameObject.GetComponentInChildren<ChestController>();
            if (controller != null)
            {
            }
        }
    }
}
