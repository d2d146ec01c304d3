// Stand-in for Unity IAP: products and the codeless IAP button. The store stand-in answers every purchase
// unpaid; only a test's own call completes one.
using UnityEngine.Events;

namespace UnityEngine.Purchasing
{
    public enum PurchaseFailureReason { PaymentDeclined }

    public class ProductDefinition { public string id; }

    public class ProductMetadata
    {
        public decimal localizedPrice;
        public string isoCurrencyCode;
    }

    public class Product
    {
        public ProductDefinition definition;
        public ProductMetadata metadata;

        public Product(string id, decimal localizedPrice, string isoCurrencyCode)
        {
            definition = new ProductDefinition { id = id };
            metadata = new ProductMetadata { localizedPrice = localizedPrice, isoCurrencyCode = isoCurrencyCode };
        }
    }

    public class IAPButton : MonoBehaviour
    {
        public string productId;
        public UnityEvent<Product> onPurchaseComplete;
        public UnityEvent<Product, PurchaseFailureReason> onPurchaseFailed;

        public void Purchase()
        {
            onPurchaseFailed.Invoke(new Product(productId, 0, null), PurchaseFailureReason.PaymentDeclined);
        }
    }
}
