/*
 * Computes a tower's sell price and pays it out, removing the tower that the GameManager has
 * selected.
 */
using System.Collections.Generic;
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SellTowerController : MonoBehaviour
{
    public TextMeshProUGUI sellValueT;

    BigInteger sellValue;

    GameManager gameManager;

    public bool onScreen;

    public void SetSellValue(BigInteger val)
    {
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

        // towerSellPercentage works on a 0–100 scale kept to two decimals. For example, 75 and a
        // value of 400 give 400 × 7500 / 10000 = 300, and integer division drops any remainder.
        sellValue = val * (long)(gameManager.gameplaySettings.towerSellPercentage * 100);
        sellValue /= 10000;

        sellValueT.text = Utils.GetFormattedCost(sellValue);
    }

    public void Sell()
    {
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

        // Pays the price from the last SetSellValue call, so that call must come first for the
        // same tower.
        PlayerData.Instance.Coins += sellValue;

        gameManager.currentTowers.Remove(gameManager.selectedTower);

        gameManager.selectedTower.DeleteTower();
        gameManager.selectedTower = null;

        UIManager.SendGameEvent("TowerSold");
    }

    public void SetOnScreen(bool val)
    {
        onScreen = val;
    }
}
