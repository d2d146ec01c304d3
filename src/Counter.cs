/*
 * Animates a TextMeshPro number from its shown value to a new target over timeToAnimate seconds.
 * Setting Value restarts the animation from wherever the count currently stands.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class Counter : MonoBehaviour
{
    public float timeToAnimate;
    float timer;

    long startValue;
    long currentValue;
    private long targetValue;

    public long Value
    {
        set
        {
            targetValue = value;
            timer = timeToAnimate;
            // Starting from currentValue rather than from the old target keeps a change made
            // mid-animation smooth.
            startValue = currentValue;
        }
        get
        {
            return targetValue;
        }
    }

    private TextMeshProUGUI tmpText;
    // Use this for initialization
    void Start()
    {
        tmpText = GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        if (timer > 0)
        {
            if (currentValue != targetValue)
            {
                timer -= Time.deltaTime;
                // Progress runs from 0 to 1 as timer falls; with timeToAnimate 2 and timer 0.5,
                // the count is 0.75 of the way.
                currentValue = (long)Mathf.Lerp(startValue, targetValue, 1 - (timer / timeToAnimate));
                tmpText.text = currentValue.ToString();
            }
            if (timer <= 0)
            {
                // Snaps to the exact target, since the lerp and the cast to long can stop short of
                // it.
                currentValue = targetValue;
                tmpText.text = currentValue.ToString();
            }
        }
    }
}
