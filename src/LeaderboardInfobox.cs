/*
 * Holds references to one leaderboard row's labels and avatar image, which LeaderboardController
 * fills in.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LeaderboardInfobox : MonoBehaviour
{
    public TextMeshProUGUI position;
    public TextMeshProUGUI playerName;
    public Text basicPlayerName;
    public TextMeshProUGUI wave;
    public Image playerAvatar;
}
