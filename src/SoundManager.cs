/*
 * Plays game sound effects through pools of AudioSource components added to this object in Awake.
 * Each Play method picks a clip from SoundSettings, choosing at random for list-based sounds, and
 * hands it to PlaySound. PlaySound drops the clip when sounds are off and otherwise fires it on a
 * random source from the gameplay pool. The on/off state is stored in PlayerPrefs under soundsOn.
 */
using System.Collections.Generic;
using UnityEngine;
using DoozyUI;

public class SoundManager : MonoBehaviour {

    public SoundSettings soundSettings;
    /// <summary>
    /// Pool sizes are read in Awake, so later changes do not affect the sources already created.
    /// </summary>
    public int numTowerAudioSources = 5;
    public int numGameplayAudioSources = 5;
    private List<AudioSource> towerAudioSources;
    private List<AudioSource> gameplayAudioSources;

    bool soundsOn;

    bool playingCoinSound;

    /// <summary>
    /// Volume is copied from the settings once here, so later changes to soundsVolume do not reach
    /// existing sources.
    /// </summary>
    void Awake()
    {
        towerAudioSources = new List<AudioSource>();
        for (int i = 0; i < numTowerAudioSources; i++)
        {
            towerAudioSources.Add(gameObject.AddComponent<AudioSource>());
            towerAudioSources[i].volume = soundSettings.soundsVolume;
        }

        gameplayAudioSources = new List<AudioSource>();
        for (int i = 0; i < numGameplayAudioSources; i++)
        {
            gameplayAudioSources.Add(gameObject.AddComponent<AudioSource>());
            gameplayAudioSources[i].volume = soundSettings.soundsVolume;
        }

        // A first run stores sounds as on, so the settings toggle reads 1 for this key.
        if (!PlayerPrefs.HasKey("soundsOn"))
        {
            PlayerPrefs.SetInt("soundsOn", 1);
        }

        soundsOn = PlayerPrefs.GetInt("soundsOn") == 1;
    }

    public void SetSounds(bool val)
    {
        soundsOn = val;
        PlayerPrefs.SetInt("soundsOn", soundsOn ? 1 : 0);
    }

    public void PlayTowerOneShot(AudioClip clip)
    {
        PlaySound(clip);
    }



    public void PlayEnemyHit()
    {
        // Random.Range with int bounds excludes the maximum, so any index from 0 to Count - 1 can
        // play; each list must hold at least one clip.
        int hitSoundIndex = Random.Range(0, soundSettings.tapSounds.Count);
        PlaySound(soundSettings.tapSounds[hitSoundIndex]);
    }

    public void PlayEnemyDied()
    {
        int hitSoundIndex = Random.Range(0, soundSettings.enemyDied.Count);
        PlaySound(soundSettings.enemyDied[hitSoundIndex]);
    }


    public void PlayEnterShop()
    {
        PlaySound(soundSettings.enterShop);
    }

    public void PlayWaveComplete()
    {
        int hitSoundIndex = Random.Range(0, soundSettings.waveCompleteSounds.Count);
        PlaySound(soundSettings.waveCompleteSounds[hitSoundIndex]);
    }

    public void PlayCompleteWatchAd()
    {
        PlaySound(soundSettings.completeWatchAd);
    }

    public void PlayButtonTap()
    {
        PlaySound(soundSettings.buttonTap);
    }

    public void PlayWaveFailed()
    {
        PlaySound(soundSettings.waveFailedSound);
    }

    public void PlayButtonConfirm()
    {
        PlaySound(soundSettings.buttonConfirm);
    }

    public void PlayButtonCancel()
    {
        PlaySound(soundSettings.buttonCancel);
    }

    public void PlayTowerUpgrade()
    {
        PlaySound(soundSettings.towerUpgrade);
    }

    public void PlayTowerSell()
    {
        PlaySound(soundSettings.towerSell);
    }

    public void PlayTowerSelect()
    {
        PlaySound(soundSettings.towerSelect);
    }

    public void PlayTowerPlacement()
    {
        PlaySound(soundSettings.towerPlacement);
    }

    public void PlayQuestComplete()
    {
        PlaySound(soundSettings.questComplete);
    }

    public void PlayShopPurchase()
    {
        PlaySound(soundSettings.shopPurchase);
    }

    public void PlayCollectCoins()
    {
        PlaySound(soundSettings.collectCoins);
    }

    public void PlaySkillUpgrade()
    {
        PlaySound(soundSettings.upgradeSkill);
    }

    public void PlayUpgradeTapDamage()
    {
        PlaySound(soundSettings.upgradeTapDamage);
    }

    public void PlayEnemySpawned()
    {
    }

    /// <summary>
    /// Plays at most one coin sound per 0.3 seconds; calls inside that window are dropped, not
    /// queued.
    /// </summary>
    public void PlayCoinCollected()
    {
        if (!playingCoinSound)
        {
            PlaySound(soundSettings.coinCollected);
            playingCoinSound = true;
            Invoke("ResetCoinSound", 0.3f);
        }
    }

    private void ResetCoinSound()
    {
        playingCoinSound = false;
    }

    public void PlayRubyCollected()
    {
        PlaySound(soundSettings.rubyCollected);
    }

    private void PlaySound(AudioClip audioClip)
    {
        if (!soundsOn)
            return;

        // Picking a random source lets overlapping one-shots mix, since PlayOneShot does not cut
        // off a sound already playing on the same source.
        int randomIndex = Random.Range(0, gameplayAudioSources.Count);
        gameplayAudioSources[randomIndex].PlayOneShot(audioClip);
    }

}
