using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Shows the rewarded video for the damage upgrade; a finished ad counts toward adsWatched.
/// </summary>
public class Adsmanager : MonoBehaviour
{
    public void ShowDamageAd()
    {
        Advertisement.Show("rewardedVideo", new ShowOptions { resultCallback = HandleDamageAdResult });
    }

    void HandleDamageAdResult(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            PlayerData.Instance.MakeAchievementProgress(AchievementStrings.adsWatched, 1);
            FindObjectOfType<SoundManager>().PlayCompleteWatchAd();
        }
    }
}
