/*
 * Holds one coin pack offer: Init stores the coin amount and gem price and fills both labels. Buy
 * trades the player's rubies for the coins and hides the popup, or shows the not-enough-gems
 * popup.
 */
using DoozyUI;
using TMPro;
using UnityEngine;

/// <summary>
/// The coin pack offer: its buy button pays the gems for the coins.
/// </summary>
public class BuyCoinsController : MonoBehaviour
{
    public TextMeshProUGUI coinsText;
    public TextMeshProUGUI gemsText;

    BigInteger coins;
    long gems;

    public void Init(BigInteger c, long g)
    {
        coins = c;
        gems = g;
        coinsText.text = Utils.GetFormattedCost(coins);
        gemsText.text = gems.ToString();
    }

    public void Buy()
    {
        // An equal balance is enough: a price of 10 with 10 rubies buys.
        if (gems <= PlayerData.Instance.Rubies)
        {
            PlayerData.Instance.Rubies -= gems;
            PlayerData.Instance.Coins += coins;
            FindObjectOfType<SoundManager>().PlayShopPurchase();
            UIManager.SendGameEvent("HideBuyCoins");
        }
        else
        {
            UIManager.SendGameEvent("ShowNotEnoughGems");
        }
    }
}
