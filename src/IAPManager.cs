/*
 * Handles in-app purchase results. A completed product with a known id adds its gem count to
 * PlayerData.Instance.Rubies, plays the purchase sound, and logs the localized price and ISO
 * currency to the Facebook SDK. Failures are only written to the console.
 */
using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : MonoBehaviour
{
    /// <summary>
    /// Maps a store product id to the number of gems credited. PurchaseComplete ignores ids missing
    /// from this table: no credit and no log.
    /// </summary>
    public static Dictionary<string, long> idValueDict = new Dictionary<string, long>()
    {
	    {"com.cydalor.gems300", 300},
	    {"com.cydalor.gems1500",1600},
	    {"com.cydalor.gems3000",3300},
	    {"com.cydalor.gems7500",9000},
	    {"com.cydalor.gems15000",19000},
	    {"com.cydalor.gems30000",40000},
    };

    GameManager gameManager;
    SoundManager soundManager;

    #region Buy Products

    public void PurchaseComplete(Product product)
    {
	    if (gameManager == null)
	    {
		    gameManager = FindObjectOfType<GameManager>();
	    }

	    if (soundManager == null)
	    {
		    soundManager = FindObjectOfType<SoundManager>();
	    }

	    if (idValueDict.ContainsKey(product.definition.id))
	    {
		    // Rubies are added only when a GameManager exists in the scene.
		    if (gameManager != null)
		    {
				PlayerData.Instance.Rubies += idValueDict[product.definition.id];
		    }

		    if (soundManager != null)
		    {
			    soundManager.PlayShopPurchase();
		    }
		    var price = (float)product.metadata.localizedPrice;
		    var currency = product.metadata.isoCurrencyCode;

		    var parameters = new Dictionary<string, object>();
		    parameters.Add("packID", product.definition.id);
		    FB.LogPurchase(price, currency, parameters);

		}
	}

    #endregion

    #region IAP Callback
    public void PurchaseFailed(Product product, PurchaseFailureReason reason)
    {
		Debug.Log(reason.ToString());
    }
    #endregion
}
