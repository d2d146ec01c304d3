/*
 * Fills a scrolling list of prebuilt entry boxes with the PlayFab leaderboard around the logged-in
 * player, for the statistic named after the current level, then scrolls to that player. Populate
 * sends the request. Its success callback only stores the result and raises a flag, and Update
 * does the UI work on the first frame that sees the flag. AddPlayer fills one box per row: it
 * picks a TextMeshPro or a legacy Text label by font coverage, highlights the player's row and
 * starts an avatar download coroutine. ScrollToPlayer runs 0.2 seconds after the rows are filled
 * and uses the row index recorded for the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class LeaderboardController : MonoBehaviour
{
	/// <summary>
	/// Caps both the rows requested from PlayFab and the rows drawn. infoBoxes must hold at least
	/// this many boxes, since AddPlayer indexes it by row.
	/// </summary>
	public int maxEntries; 
	public GameObject scrollViewContent;

	/// <summary>
	/// Cached on the first Populate; AddPlayer looks the login object up again for the player id.
	/// </summary>
	PlayFabLogin playfabLogin;

	public ScrollRect scrollRect;
    public List<GameObject> infoBoxes;

    GetLeaderboardAroundPlayerResult resultData;

	/// <summary>
	/// Handoff flag between the PlayFab success callback and Update; resultData is read only after
	/// it is set.
	/// </summary>
	bool shouldProcessResult = false;

	/// <summary>
	/// Row index of the local player in the last drawn result; left unchanged when that player is
	/// not among the drawn rows.
	/// </summary>
	int playerPos;
	/// <summary>
	/// Count of all returned rows, which can exceed the rows drawn when maxEntries is smaller.
	/// </summary>
	int totalPlayers;

	public void Populate()
	{
		// Without a logged-in client nothing is requested and the current boxes stay as they are.
		if(!PlayFabClientAPI.IsClientLoggedIn())
			return;

		if(playfabLogin == null)
			playfabLogin = FindObjectOfType<PlayFabLogin>();

        // Hides every box so rows from an earlier result do not linger when the new result is
        // shorter.
        for(int i = 0; i < infoBoxes.Count; i++)
        {
            infoBoxes[i].SetActive(false);
        }
        infoBoxes.ForEach((box) => { box.SetActive(false); }); 

		scrollViewContent.SetActive(true);
		// Asks for up to maxEntries rows centred on the player, with display name and avatar URL
		// in each profile.
		var request = new GetLeaderboardAroundPlayerRequest() {
			MaxResultsCount = maxEntries,
			ProfileConstraints = new PlayerProfileViewConstraints { 
				ShowAvatarUrl = true,
				ShowDisplayName = true, 
			},
            StatisticName = PlayerData.Instance.LevelName,
        }; 
		// The callback only stores the result; drawing waits for Update.
		PlayFabClientAPI.GetLeaderboardAroundPlayer(request, (result) => {
			resultData = result;
			shouldProcessResult = true;
		}, (error) => {
			// Failures are only logged, so the boxes stay hidden.
			Debug.Log(error);
		});  
	}

	public void ScrollToPlayer()
	{
		// Maps the player's row to a vertical scroll position measured from the top: row 3 of 10
		// gives y = 1 - 3/10 = 0.7. With no rows the scroll is left alone.
		if(totalPlayers > 0)
			scrollRect.normalizedPosition = new Vector2(1f, 1f - (float)playerPos / totalPlayers) ;
	}

	void Update()
	{
		if(shouldProcessResult)
		{
			// Cleared first so each result is drawn once.
			shouldProcessResult = false;
			totalPlayers = resultData.Leaderboard.Count;
			for(int i = 0; i < resultData.Leaderboard.Count && i < maxEntries; i++)
			{
				AddPlayer(i, resultData);
			}
			// Called by name after 0.2 seconds, so renaming ScrollToPlayer breaks this call.
			Invoke("ScrollToPlayer", 0.2f);
		}
	} 

	void AddPlayer(int i, GetLeaderboardAroundPlayerResult result)
	{
        var infoBox = infoBoxes[i];
		infoBox.SetActive(true);
		var lb = infoBox.GetComponent<LeaderboardInfobox>();

		string name = result.Leaderboard[i].Profile.DisplayName;
        if(string.IsNullOrEmpty(name))
        {
            name = "John T.D. Doe";
		}

		// Uses the TextMeshPro label when its font can draw every character of the name, otherwise
		// the legacy Text label, so only one of the two is visible.
		if(lb.playerName.font.HasCharacters(name))
		{
            lb.playerName.gameObject.SetActive(true);
            lb.basicPlayerName.gameObject.SetActive(false);
			lb.playerName.text = name;
		}
		else
		{
            lb.playerName.gameObject.SetActive(false);
            lb.basicPlayerName.gameObject.SetActive(true);
			lb.basicPlayerName.text = name;
		}

		lb.wave.text = result.Leaderboard[i].StatValue.ToString();
		// PlayFab positions are zero-based; adding one shows the top row as 1.
		lb.position.text = (result.Leaderboard[i].Position + 1).ToString();

		// The local player's row turns green and records playerPos; every other row is reset to
		// white, since boxes are reused between results.
		if(result.Leaderboard[i].Profile.PlayerId == FindObjectOfType<PlayFabLogin>().playerId)
		{
			lb.playerName.color = Color.green;
			lb.basicPlayerName.color = Color.green;
			lb.position.color = Color.green;
            playerPos = i;
		} else
        {
            lb.playerName.color = Color.white;
            lb.basicPlayerName.color = Color.white;
            lb.position.color = Color.white;
        }

		StartCoroutine(GetPicture(result.Leaderboard[i].Profile.AvatarUrl, lb.playerAvatar));
	}


	/// <summary>
	/// Downloads the avatar into the given Image; an empty URL leaves the image untouched and a
	/// failed download hides it.
	/// </summary>
	IEnumerator GetPicture(string pictureLink, Image imageHolder)
	{
		if(string.IsNullOrEmpty(pictureLink))
			yield break;

        WWW www = new WWW(pictureLink);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            imageHolder.gameObject.SetActive(true);
            // Starting size only; LoadImageIntoTexture gives the texture the size of the
            // downloaded image.
            Texture2D texture = new Texture2D(50, 50);
            www.LoadImageIntoTexture(texture);
            imageHolder.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(texture.width / 2, texture.height / 2));
        }
        else
        {
            imageHolder.gameObject.SetActive(false);
		}
	}
}
