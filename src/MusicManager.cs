/*
 * Switches between menu, gameplay and silent music by moving between audio mixer snapshots. A
 * music on/off choice is kept in PlayerPrefs under "musicOn". Awake loads that choice, defaulting
 * to on, and copies the volume from the sound settings to both sources. SetMusic stores the choice
 * and either starts menu music or moves to the silent snapshot. PlayGameplay and PlayMenu change
 * snapshots only while music is on.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager : MonoBehaviour {

	public AudioSource gameplayAudioSource;
	public AudioSource menuAudioSource;

	public SoundSettings settings;

	public AudioMixerSnapshot game;
	public AudioMixerSnapshot menu;
    public AudioMixerSnapshot noMusic;

    public float transitionTime = 0.0f;

    public bool musicOn;

    private void Awake()
    {
        if(!PlayerPrefs.HasKey("musicOn"))
        {
            PlayerPrefs.SetInt("musicOn", 1);
        }

        musicOn = PlayerPrefs.GetInt("musicOn") == 1;

        gameplayAudioSource.volume = settings.musicVolume;
        menuAudioSource.volume = settings.musicVolume;
    }

    public void SetMusic(bool val)
    {
        musicOn = val;

        PlayerPrefs.SetInt("musicOn", musicOn ? 1 : 0);

        if(musicOn)
        {
            PlayMenu();
        } else
        {
            // Silence is reached by moving to the noMusic snapshot over 0.1 seconds.
            noMusic.TransitionTo(.1f);
        }
    }

    public void PauseGamePlay()
    {
        gameplayAudioSource.Pause();
    }

    public void PlayGameplay()
    {
        // A call with no arguments resolves to this overload rather than the defaulted one, with
        // the same effect as passing false twice.
        PlayGameplay(false, false);
    }

    public void PlayGameplay(bool restart = false, bool isBoss = false)
    {
        // Restart picks the boss or normal loop, plays it from time 0 and crossfades in half the
        // transition time; without restart only the snapshot changes.
        if (restart)
        {
            if (isBoss)
            {
                gameplayAudioSource.clip = settings.bossLoop;
                gameplayAudioSource.Play();
            }
            else
                {
                    gameplayAudioSource.clip = settings.gameLoop;
                    gameplayAudioSource.Play();
                }

            gameplayAudioSource.time = 0;
            if (musicOn)
                game.TransitionTo(transitionTime / 2);
            return;
        }
        if (musicOn)
            game.TransitionTo(transitionTime / 2);
    }

    public void PlayMenu()
    {
        if(musicOn)
        {
            // The menu clip is set and started only the first time; later calls just move back to
            // the menu snapshot.
            if(menuAudioSource.clip == null)
            {
                menuAudioSource.clip = settings.menuLoop;
                menuAudioSource.Play();
            }

            menu.TransitionTo(transitionTime);
        }
    }

}
