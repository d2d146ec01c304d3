/*
 * Holds an on/off state and fires ToggleOn or ToggleOff after each change.
 */
using UnityEngine;
using UnityEngine.Events;

public class CustomToggleController : MonoBehaviour {
    [HideInInspector]
    public bool isOn;

    public UnityEvent ToggleOn;
    public UnityEvent ToggleOff;

    public void SimpleToggle()
    {
        Toggle();
    }

    public void Toggle(bool forcedVal = false, bool val = false)
    {
        // The flip happens first and a forced call then overwrites it, so Toggle(true, x) always
        // ends at x and still fires the matching event.
        isOn = !isOn;
        if (forcedVal)
        {
            isOn = val;
        }
        if(isOn)
        {
            ToggleOn.Invoke();
        }
        else
        {
            ToggleOff.Invoke();
        }
    }
}
