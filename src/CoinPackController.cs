/*
 * Shows a pack's gem price and its coin value, which is kills times the current wave's enemy
 * reward, and opens the coin purchase screen with those values. UpdateAvailable must run before
 * Buy, because it caches the UI references and the reward.
 */
using DG.Tweening;
using DoozyUI;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class CoinPackController : MonoBehaviour {

    public long kills;
    public long gemValue;

    public TextMeshProUGUI coinsText;
    public TextMeshProUGUI gemsText;

    BigInteger rewardValue;
    UIReferences uiReferences;

    GameManager gManager;
    public void UpdateAvailable()
    {
        if(gManager == null)
        {
            gManager = FindObjectOfType<GameManager>();
        }

        if(uiReferences == null)
        {
            uiReferences = FindObjectOfType<UIReferences>();
        }

        gemsText.text = gemValue.ToString();

        rewardValue = gManager.waveInfo.enemyReward;
        // For example, 50 kills at a reward of 20 show 1000.
        coinsText.text = Utils.GetFormattedCost((BigInteger)kills * rewardValue);
    }

    public void Buy()
    {
        UIManager.SendGameEvent("ShowBuyCoins");
        uiReferences.buyCoinsController.Init((BigInteger)kills * rewardValue, gemValue);
    }
}
