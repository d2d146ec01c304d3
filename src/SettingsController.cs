/*
 * Sets the music and sound toggles from saved preferences, where 1 means on and a missing key
 * reads as off.
 */
using UnityEngine;

public class SettingsController : MonoBehaviour {

    public CustomToggleController musicToggle;
    public CustomToggleController soundsToggle;

    public void Init()
    {
        bool music = PlayerPrefs.GetInt("musicOn") == 1;
        musicToggle.Toggle(true, music);

        bool sounds = PlayerPrefs.GetInt("soundsOn") == 1;
        soundsToggle.Toggle(true, sounds);
    }
}
