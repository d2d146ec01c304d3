/*
 * Links a Facebook login to a PlayFab player account and moves progress between the device and
 * PlayFab. Login sends the current Facebook token. OnLoginSuccess then stores the player id,
 * enables the cloud-save button, and either seeds a new account's name, avatar and score or
 * refreshes an existing account's name from the Graph API. UploadPlayerData and DownloadPlayerData
 * move the whole PlayerData JSON under one user-data key, while SaveScore pushes the wave level to
 * a per-level statistic. All three return silently unless a PlayFab client login exists, so Login
 * must succeed first.
 */
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayFabLogin : MonoBehaviour
{
    public string playerId;

    /// <summary>
    /// Raised at the end of OnLoginSuccess, right after the follow-up requests are sent and before
    /// any of them has answered.
    /// </summary>
    public UnityEvent OnLogin;

    public void Start()
    {
        PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";
    }

    public void Login()
    {
        // Does nothing unless the Facebook SDK is ready and holds a token; no error is reported in
        // that case.
        if (FB.IsInitialized && FB.IsLoggedIn && AccessToken.CurrentAccessToken != null)
        {

            LoginWithFacebookRequest request = new LoginWithFacebookRequest();
            request.AccessToken = AccessToken.CurrentAccessToken.TokenString;
            // Lets PlayFab make an account for a first-time Facebook user; the result's
            // NewlyCreated flag then marks that case.
            request.CreateAccount = true;


            PlayFabClientAPI.LoginWithFacebook(request, OnLoginSuccess, OnLoginFailure);
        }
    }

    /// <summary>
    /// New accounts get their Facebook name and picture plus an initial score, while existing
    /// accounts only have their stored display name compared with the current Facebook name.
    /// </summary>
    private void OnLoginSuccess(LoginResult result)
    {
        FindObjectOfType<UIReferences>().cloudSaveButton.SetActive(true);
        playerId = result.PlayFabId;

        if (result.NewlyCreated)
        {
            UpdateDisplayName();
            SaveScore();
        }
        else
        {
            GetPlayerProfileRequest GPPReq = new GetPlayerProfileRequest();
            GPPReq.PlayFabId = result.PlayFabId;

            // The profile fetch has no failure handler, so on failure the name check simply does
            // not run.
            PlayFabClientAPI.GetPlayerProfile(GPPReq, r =>
            {
                CheckAndUpdate(r.PlayerProfile.DisplayName);
            }, null);
        }

        OnLogin.Invoke();
    }

    private void CheckAndUpdate(string current)
    {
        FB.API("me?fields=name", HttpMethod.GET, delegate (IGraphResult r) {
            if (string.IsNullOrEmpty(r.Error))
            {
                // Adjusted as UpdateDisplayName stores it, so an unchanged name is not sent again.
                string name = AdjustName(r.ResultDictionary["name"] as string);
                // For example, a stored name "userAl" and a Facebook name "Al" match after
                // adjustment, so no update call is made.
                if (name != current)
                {
                    UpdateUserTitleDisplayNameRequest req = new UpdateUserTitleDisplayNameRequest();
                    req.DisplayName = name;

                    PlayFabClientAPI.UpdateUserTitleDisplayName(req, null, null, null, null);
                }
            }
        });
    }

    private void UpdateDisplayName()
    {
        FB.API("me?fields=name,picture", HttpMethod.GET, delegate (IGraphResult r) {
            if (string.IsNullOrEmpty(r.Error))
            {
                string name = r.ResultDictionary["name"] as string;
                // Walks the Graph response's nested picture, data and url dictionaries to reach
                // the avatar image address.
                string imageUrl = ((r.ResultDictionary["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"] as string;

                if (!string.IsNullOrEmpty(name))
                {
                    UpdateUserTitleDisplayNameRequest req = new UpdateUserTitleDisplayNameRequest();

                    req.DisplayName = AdjustName(name);

                    PlayFabClientAPI.UpdateUserTitleDisplayName(req, null, null, null, null);
                }

                if (!string.IsNullOrEmpty(imageUrl))
                {
                    UpdateAvatarUrlRequest request = new UpdateAvatarUrlRequest();
                    request.ImageUrl = imageUrl;

                    PlayFabClientAPI.UpdateAvatarUrl(request, null, null, null, null);
                }
            }
        });
    }

    /// <summary>
    /// Fits a Facebook name to the length rules used here. Names over 25 characters are cut to
    /// their first 24, and names under 4 get a "user" prefix, so "Al" becomes "userAl". Names of 4
    /// to 25 characters pass unchanged.
    /// </summary>
    private static string AdjustName(string name)
    {
        if (name.Length > 25)
        {
            name = name.Substring(0, 24);
        }else if(name.Length < 4)
        {
            name = "user" + name;
        }
        return name;
    }

    private void OnLoginFailure(PlayFabError error)
    {
        Debug.LogError(error.GenerateErrorReport());
    }

    public void UploadPlayerData()
    {
        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            return;
        }

        // Saves locally first so the JSON read next reflects the current state.
        PlayerData.Instance.Save();

        PlayFab.ClientModels.UpdateUserDataRequest request = new PlayFab.ClientModels.UpdateUserDataRequest()
        {
            Data = new Dictionary<string, string>() {
            { "playerData", PlayerData.Instance.GetPlayerDataJson() }
        }
        };
        // Public permission makes this user-data entry readable by other players through PlayFab,
        // not only by its owner.
        request.Permission = PlayFab.ClientModels.UserDataPermission.Public;

        FindObjectOfType<UIReferences>().cloudSaveWorking.SetActive(true);
        FindObjectOfType<UIReferences>().cloudSavingText.text = "Saving...";

        PlayFabClientAPI.UpdateUserData(request, r => {
            FindObjectOfType<UIReferences>().cloudSavingText.text = "Saving complete!";
            FindObjectOfType<UIReferences>().saveResult.color = Color.green;
            FindObjectOfType<UIReferences>().saveResult.text = "V";
            // HideSavingText is invoked by name after 2 seconds, so that method must keep its
            // name.
            Invoke("HideSavingText", 2);
        }, r =>
        {
            FindObjectOfType<UIReferences>().cloudSavingText.text = "Saving failed!";
            FindObjectOfType<UIReferences>().saveResult.color = Color.red;
            FindObjectOfType<UIReferences>().saveResult.text = string.Empty;
            Invoke("HideSavingText", 2);
        });
    }

    void HideSavingText()
    {
        FindObjectOfType<UIReferences>().cloudSaveWorking.SetActive(false);
    }

    public void DownloadPlayerData()
    {
        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            return;
        }

        PlayFab.ClientModels.GetUserDataRequest request = new PlayFab.ClientModels.GetUserDataRequest()
        {
            Keys = new List<string>()
            {
                "playerData"
            }
        };

        FindObjectOfType<UIReferences>().cloudSaveWorking.SetActive(true);
        FindObjectOfType<UIReferences>().cloudSavingText.text = "Restoring...";

        PlayFabClientAPI.GetUserData(request, r =>
        {
            // A player who never uploaded has no cloud copy, so the restore fails.
            if (!r.Data.ContainsKey("playerData"))
            {
                FindObjectOfType<UIReferences>().cloudSavingText.text = "Restoring failed!";
                Invoke("HideSavingText", 2);
                return;
            }

            Debug.Log(r.Data["playerData"].Value.ToString());
            // Each skill's Load reads PlayerData.Instance through AddSkill, so the restored data
            // must be loaded before the reloads below.
            PlayerData.Instance.LoadPlayerDataFromJson(r.Data["playerData"].Value.ToString());

            FindObjectOfType<SkillsController>().skills.ForEach(sc =>
            {
                sc.Load();
            });

            // Refreshes the other scene managers after the restore and sends the view to settings;
            // each is found by type, so each must exist in the scene.
            FindObjectOfType<GameManager>().Init();
            FindObjectOfType<GlobalManager>().GoToSettings();
            FindObjectOfType<TapManager>().UpdateTapData();
            FindObjectOfType<TapManager>().UpdateDamage();

            Invoke("HideSavingText", 2);
        }, r =>
        {
            FindObjectOfType<UIReferences>().cloudSavingText.text = "Restoring failed!";

            Invoke("HideSavingText", 2);
        });
    }

    /// <summary>
    /// Stores the wave level in the statistic named after the current level, but only when it beats
    /// the value already on the leaderboard.
    /// </summary>
    public void SaveScore()
    {
        if (!PlayFabClientAPI.IsClientLoggedIn())
        {
            return;
        }

        GetLeaderboardAroundPlayerRequest getRequest = new GetLeaderboardAroundPlayerRequest();

        // One entry around the player is enough to read the player's current value for this
        // statistic.
        getRequest.MaxResultsCount = 1;
        getRequest.ProfileConstraints = new PlayerProfileViewConstraints();
        getRequest.ProfileConstraints.ShowAvatarUrl = true;
        getRequest.ProfileConstraints.ShowDisplayName = true;
        getRequest.StatisticName = PlayerData.Instance.LevelName;

        PlayFabClientAPI.GetLeaderboardAroundPlayer(getRequest, result => 
        {
            // Writes when no entry exists or the stored value is lower. For example, stored 12
            // with wave 15 writes 15, while stored 15 with wave 10 sends nothing.
            if(result.Leaderboard.Count == 0 || result.Leaderboard[0].StatValue < PlayerData.Instance.WaveLevel)
            {
                PlayFab.ClientModels.UpdatePlayerStatisticsRequest request = new PlayFab.ClientModels.UpdatePlayerStatisticsRequest();

                PlayFab.ClientModels.StatisticUpdate stat = new PlayFab.ClientModels.StatisticUpdate();
                stat.StatisticName = PlayerData.Instance.LevelName;
                // The cast is needed because StatisticUpdate.Value is an int.
                stat.Value = (int)PlayerData.Instance.WaveLevel;

                request.Statistics = new List<PlayFab.ClientModels.StatisticUpdate>();
                request.Statistics.Add(stat);

                PlayFabClientAPI.UpdatePlayerStatistics(request, updateResult =>
                {
                    Debug.Log("succes");
                }, error =>
                {
                    Debug.LogError(error.GenerateErrorReport());
                });
            }

        }, error =>
        {
            // Leaderboard fetch failures are only logged, and no statistic is written.
            Debug.Log(error.ToString());
        });
    }
}
