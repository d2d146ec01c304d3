/*
 * Holds the volumes and audio clips that SoundManager plays, as an asset created from the
 * GameSettings/Sounds menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "SoundSettings", menuName = "GameSettings/Sounds", order = 1)]
public class SoundSettings : ScriptableObject
{
    /// <summary>
    /// Range limits the inspector slider to 0–1; soundsVolume is applied to each pooled source at
    /// startup.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float musicVolume;

    [Range(0.0f, 1.0f)]
    public float soundsVolume;

    public AudioClip menuLoop;
    public AudioClip gameLoop;
    public AudioClip bossLoop;

    /// <summary>
    /// List fields are sampled at random on each play, so each needs at least one clip before its
    /// sound is requested.
    /// </summary>
    [Header("Player Tap Sounds")]
    public List<AudioClip> tapSounds;

    public AudioClip upgradeTapDamage;

    [Header("Enemy Sounds")]
    public List<AudioClip> enemyDied;
    public List<AudioClip> enemySpawned;

    [Header("Other")]
    public AudioClip enterShop;
    public AudioClip completeWatchAd;
    public AudioClip buttonTap;
    public AudioClip buttonConfirm;
    public AudioClip buttonCancel;
    public AudioClip towerUpgrade;
    public AudioClip towerSell;
    public AudioClip towerSelect;
    public AudioClip towerPlacement;
    public AudioClip questComplete;
    public AudioClip shopPurchase;
    public AudioClip collectCoins;
    public AudioClip upgradeSkill;
    public AudioClip coinCollected;
    public AudioClip rubyCollected;

    [Header("WaveComplete")]
    public List<AudioClip> waveCompleteSounds;

    [Header("WaveFailed")]
    public AudioClip waveFailedSound;
}
