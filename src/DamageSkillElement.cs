/*
 * Shows the current tap damage, the gain from the next upgrade and its cost, and buys that upgrade
 * with coins. Init must run before Upgrade, because it finds the managers and caches the cost that
 * Upgrade checks.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class DamageSkillElement : MonoBehaviour {

    public TextMeshProUGUI currentValue;
    public TextMeshProUGUI upgradeValue;
    public TextMeshProUGUI upgradeCost;
    public DOTweenAnimation upgradeAnim;

    SoundManager soundManager;
    GameManager gameManager;

    BigInteger upgrade;
    public void Init()
    {
        if(gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

        if(soundManager == null)
        {
            soundManager = FindObjectOfType<SoundManager>();
        }
        currentValue.text = Utils.GetFormattedCost(gameManager.tapDamageManager.damage);
        upgradeValue.text = "+" + Utils.GetFormattedCost(gameManager.tapDamageManager.GetDamageUpgrade());
        upgrade = gameManager.tapDamageManager.damageUpgradeCost;
        upgradeCost.text = Utils.GetFormattedCost(upgrade);
        // The cost turns red when the player has fewer coins than it.
        upgradeCost.color = upgrade > PlayerData.Instance.Coins ? Color.red : Color.white;
    }

    public void Upgrade()
    {
        if(upgrade <= PlayerData.Instance.Coins)
        {
            // Coins are taken before UpgradeDamage, so the price charged is the one that was
            // shown.
            PlayerData.Instance.Coins -= upgrade;
            gameManager.tapDamageManager.UpgradeDamage();
            soundManager.PlayUpgradeTapDamage();
            PlayerData.Instance.MakeAchievementProgress(AchievementStrings.damageUpgrades, 1);
            // Running Init again shows the new damage, next gain and cost, and recolours the price
            // against the reduced coin count.
            Init();
            upgradeAnim.DORestart();
            // Scrambles the label into the text that Init just set.
            currentValue.DOText(currentValue.text, 0.1f, true, ScrambleMode.Numerals);
        }
        else
        {
            DoozyUI.UIManager.SendGameEvent("ShowNotEnoughCoins");
        }
        
    }
}
