// Stands in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid - products are known, none is owned, every purchase fails.
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        NonConsumable
    }

    /// <summary>
    /// Empty, since initialization here never fails. Unity IAP names reasons such as
    /// PurchasingUnavailable and NoProductsAvailable.
    /// </summary>
    public enum InitializationFailureReason
    {
    }

    public enum PurchaseFailureReason
    {
        PaymentDeclined
    }

    public enum PurchaseProcessingResult
    {
        /// <summary>
        /// Only Complete exists, so a listener cannot answer Pending and have the purchase wait for
        /// confirmation as Unity IAP allows.
        /// </summary>
        Complete
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        public bool enabled { get; private set; }

        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = id;
            this.type = type;
            this.enabled = true;
        }
    }

    /// <summary>What the store says about a product; the stand-in store has no price list, so the price is 0 and the currency unknown.</summary>
    public class ProductMetadata
    {
        public string localizedTitle { get; private set; }
        public decimal localizedPrice { get; private set; }
        public string isoCurrencyCode { get; private set; }

        public ProductMetadata(string localizedTitle, decimal localizedPrice, string isoCurrencyCode)
        {
            this.localizedTitle = localizedTitle;
            this.localizedPrice = localizedPrice;
            this.isoCurrencyCode = isoCurrencyCode;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; internal set; }
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }

        public bool hasReceipt
        {
            get { return !string.IsNullOrEmpty(receipt); }
        }

        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            this.metadata = new ProductMetadata(definition.id, 0m, string.Empty);
            // Every product is offered for sale, while Unity IAP sets this from what the store
            // reports.
            this.availableToPurchase = true;
        }
    }

    public class ProductCollection
    {
        private readonly Product[] mProducts;

        internal ProductCollection(Product[] products)
        {
            mProducts = products;
        }

        public Product[] all
        {
            get { return mProducts; }
        }

        public Product WithID(string id)
        {
            return Array.Find(mProducts, p => p.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }

        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }
    }

    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        void OnInitializeFailed(InitializationFailureReason error);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);

        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule sInstance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return sInstance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        /// <summary>
        /// The module is ignored, while Unity IAP builds its store setup from it.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Initialization always succeeds: the configured products are known and none is owned.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            // OnInitialized runs before Initialize returns, while Unity IAP calls it later, once
            // the store has answered.
            var store = new StandInStore(listener, builder.Products);
            Debug.Log("[IAP] initialized with " + builder.Products.Count + " product(s)");
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>
    /// The billing stand-in. It answers unpaid: every purchase fails with PaymentDeclined and a restore finds nothing.
    /// Only tests may set StandInPaid; then a purchase succeeds with a receipt that this store issued.
    /// </summary>
    public class StandInStore : IStoreController, IExtensionProvider, IAppleExtensions
    {
        public static bool StandInPaid = false;

        // Receipts this store issued, mapped to their product id; receipt validation accepts only these.
        private static readonly Dictionary<string, string> sIssuedReceipts = new Dictionary<string, string>();

        private readonly IStoreListener mListener;

        public ProductCollection products { get; private set; }

        internal StandInStore(IStoreListener listener, List<ProductDefinition> definitions)
        {
            mListener = listener;
            products = new ProductCollection(definitions.ConvertAll(d => new Product(d)).ToArray());
        }

        internal static string ProductIdForReceipt(string receipt)
        {
            lock (sIssuedReceipts)
            {
                string id;
                return receipt != null && sIssuedReceipts.TryGetValue(receipt, out id) ? id : null;
            }
        }

        public void InitiatePurchase(Product product)
        {
            if (!StandInPaid)
            {
                Debug.Log("[IAP] purchase of " + product.definition.id + " failed: not paid");
                // The failure comes at once and always as PaymentDeclined, while Unity IAP reports
                // it later with the store's reason.
                mListener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }

            string transactionId = Guid.NewGuid().ToString("N");
            // Keeps Store and TransactionID from Unity IAP's unified receipt, but carries
            // ProductID where that receipt has the store's Payload.
            string receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + transactionId + "\",\"ProductID\":\"" + product.definition.id + "\"}";
            lock (sIssuedReceipts)
            {
                sIssuedReceipts[receipt] = product.definition.id;
            }
            product.transactionID = transactionId;
            product.receipt = receipt;
            Debug.Log("[IAP] purchase of " + product.definition.id + " paid");
            mListener.ProcessPurchase(new PurchaseEventArgs(product));
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return (T)(IStoreExtension)this;
        }

        /// <summary>Delivers again every owned product (one with a receipt); unpaid, nothing is owned.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (Product product in products.all)
            {
                if (product.hasReceipt)
                {
                    mListener.ProcessPurchase(new PurchaseEventArgs(product));
                }
            }
            if (callback != null)
            {
                callback(true);
            }
        }
    }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface IStoreExtension
    {
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }
}

namespace UnityEngine.Purchasing.Security
{
    public class IAPSecurityException : Exception
    {
        public IAPSecurityException(string message)
            : base(message)
        {
        }
    }

    public interface IPurchaseReceipt
    {
        string productID { get; }
    }

    internal class StandInPurchaseReceipt : IPurchaseReceipt
    {
        public string productID { get; private set; }

        public StandInPurchaseReceipt(string productID)
        {
            this.productID = productID;
        }
    }

    /// <summary>Accepts only receipts the stand-in store issued; any other receipt is refused as invalid.</summary>
    public class CrossPlatformValidator
    {
        /// <summary>
        /// The keys and bundle id are ignored, while Unity IAP's validator uses them to check
        /// Google and Apple signatures.
        /// </summary>
        public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
        {
        }

        public IPurchaseReceipt[] Validate(string unityIAPReceipt)
        {
            string productId = StandInStore.ProductIdForReceipt(unityIAPReceipt);
            if (productId == null)
            {
                throw new IAPSecurityException("Invalid receipt");
            }
            return new IPurchaseReceipt[] { new StandInPurchaseReceipt(productId) };
        }
    }
}
