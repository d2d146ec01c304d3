/*
 * Switches a button between enabled and disabled colours and sets whether it can be clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CustomUIButton : MonoBehaviour {

    Image buttonImage;
    TextMeshProUGUI text;

    public Color textDisabledColor;
    public Color textEnabledColor;
    public Color disabledColor;
    public Color enabledColor;

    // Use this for initialization
    void Start () {
		
	}

    public void SetEnabled(bool val)
    {
        // Components are fetched on each call, so this works even before Start has run.
        buttonImage = GetComponent<Image>();
        text = GetComponentInChildren<TextMeshProUGUI>();
        buttonImage.color = val ? enabledColor : disabledColor;
        GetComponent<Button>().interactable = val;
        // The child text label is optional; without one, only the image and the Button change.
        if (text)
        {
            text.color = val ? textEnabledColor : textDisabledColor;
        }
    }

    // Update is called once per frame
    void Update () {
		
	}
}
