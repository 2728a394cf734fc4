/*
 * Sells and unlocks a single no-ads product through Unity IAP. Start calls InitializePurchasing
 * once, which registers the product and hands this object to UnityPurchasing. The store later
 * calls OnInitialized, which stores the controller and extensions in static fields shared by every
 * instance; buy and restore calls only log until then. A buy opens a wait dialog and starts the
 * purchase half a second later. The store answers with ProcessPurchase or OnPurchaseFailed, and
 * both close the dialog. ProcessPurchase validates the receipt, saves the unlock to player data
 * and reports the payment to analytics, Adjust and Facebook.
 */
#define LOG_IAP

using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

public class FUnityPurchaser : MonoBehaviour, IStoreListener {
    /// <summary>
    /// The same id is used to register the product, to buy it and to match receipt entries, so any
    /// change must happen before InitializePurchasing runs.
    /// </summary>
    public static string kProductIDNoAds = "noads_b";

    /// <summary>
    /// Static, so the controller outlives this component and is shared across instances; Start
    /// skips initialization when it is already set.
    /// </summary>
    private static IStoreController m_StoreController;
    private static IExtensionProvider m_StoreExtensionProvider;

    /// <summary>
    /// Set true by ProcessPurchase only when NoAds was false before the purchase, so a repeat or
    /// restored delivery of an owned unlock does not set it.
    /// </summary>
    public bool ShouldShowSuccessDialog { get; set; }
    /// <summary>
    /// Holds the dialog for the current checkout; every exit path pops it only while it is still on
    /// stage and then nulls it, so a dialog is never popped twice.
    /// </summary>
    public FPageOkDialog mWaitDialog;

    private System.Text.StringBuilder mStringBuilder = new System.Text.StringBuilder();

    /// <summary>
    /// Calls to Log are compiled in only while LOG_IAP is defined, as the directive at the top
    /// does; without it, each call and its string.Format argument disappear.
    /// </summary>
    [System.Diagnostics.Conditional("LOG_IAP")]
    private static void Log(string text, Object obj = null) {
    }

    private void Start() {
        if (m_StoreController == null) {
            InitializePurchasing();
        }
    }

    public void InitializePurchasing() {
        // Prevents a second UnityPurchasing.Initialize once both store objects are known.
        if (IsInitialized()) {
            return;
        }

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Non-consumable, so the store keeps ownership and the purchase can come back through a
        // restore.
        builder.AddProduct(
            kProductIDNoAds,
            ProductType.NonConsumable
        );

        // Asynchronous; the result arrives later through OnInitialized or OnInitializeFailed on
        // this object.
        UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized() {
        return m_StoreController != null &&
            m_StoreExtensionProvider != null;
    }

    public void BuyConsumable() {
        BuyProductID(kProductIDNoAds);
    }

    public void BuyNonConsumable() {
        BuyProductID(kProductIDNoAds);
    }

    public void BuySubscription() {
        BuyProductID(kProductIDNoAds);
    }

    /// <summary>
    /// All three public buy methods land here with the no-ads id. A purchase starts only when the
    /// store is initialized and the product exists and is available; otherwise the method logs and
    /// closes any wait dialog left open by an earlier attempt.
    /// </summary>
    private void BuyProductID(string productId) {
        Log(string.Format("Calling BuyProductID({0})", productId));
        if (IsInitialized()) {
            Product product = m_StoreController.products.WithID(productId);

            if (product != null) {
                Log(string.Format("Product({0}) IS defined.", productId));
            } else {
                Log(string.Format("Product({0}) IS NOT defined.", productId));
            }

            if (product != null && product.availableToPurchase) {
                Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));

                // wait for dialog to open
                mWaitDialog = FApp.HUD.OpenWaitDialog(FLoc.GetString("IAP.Wait.Title", false), FLoc.GetString("IAP.Wait.Body"));
                // The dialog opens first and the coroutine starts the purchase after a delay, so
                // the dialog has time to open before the store's own purchase UI appears.
                StartCoroutine(OpenWaitDialogAndStartPurchase(product));
            } else {
                Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
                if (mWaitDialog != null && mWaitDialog.OnStage) {
                    FApp.HUD.PopPage(mWaitDialog, false);
                    mWaitDialog = null;
                }
            }
        } else {
            Log("BuyProductID FAIL. Not initialized.");
            if (mWaitDialog != null && mWaitDialog.OnStage) {
                FApp.HUD.PopPage(mWaitDialog, false);
                mWaitDialog = null;
            }
        }
    }

    protected System.Collections.IEnumerator OpenWaitDialogAndStartPurchase(Product product) {
        // WaitForSeconds counts scaled time, so while Time.timeScale is 0 the purchase does not
        // start.
        yield return new WaitForSeconds(0.5f);
        m_StoreController.InitiatePurchase(product);
    }

    public void RestorePurchases() {
        if (!IsInitialized()) {
            Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restore runs only on Apple players; other platforms just log.
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer) {
            Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Restored items come back through ProcessPurchase, which runs the unlock again; this
            // callback only reports whether the restore finished.
            apple.RestoreTransactions((result) => {
                Log("RestorePurchases continuing: " + result +
                    ". If no further messages, no purchases available to restore.");
            });
        } else {
            Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions) {
        Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        // Guards each level before reading the product array, since the loop below indexes it
        // directly.
        if (m_StoreController != null && m_StoreController.products != null && m_StoreController.products.all != null) {
            Product[] products = m_StoreController.products.all;
            Log(string.Format("OnInitialized: Returned {0} products:", products.Length));
            for (int i = 0; i < products.Length; i++) {
                Product item = products[i];
                // Clears the shared builder so each product's text starts empty.
                mStringBuilder.Length = 0;
                mStringBuilder.AppendFormat("    Product #{0}:\n", i + 1);
                mStringBuilder.AppendFormat("\t     id: {0}\n", item.definition.id);
                mStringBuilder.AppendFormat("\t     enabled: {0}\n", item.definition.enabled);
                mStringBuilder.AppendFormat("\t     storeSpecificId: {0}\n", item.definition.storeSpecificId);
                mStringBuilder.AppendFormat("\t     type: {0}\n", item.definition.type);
                mStringBuilder.AppendFormat("\t     availableToPurchase: {0}\n", item.availableToPurchase);
                mStringBuilder.AppendFormat("\t     hasReceipt: {0}\n", item.hasReceipt);
                mStringBuilder.AppendFormat("\t     receipt: {0}\n", item.receipt ?? "null");
                mStringBuilder.AppendFormat("\t     transactionID: {0}\n", item.transactionID ?? "null");
                Log(mStringBuilder.ToString());
            }
        }
    }

    /// <summary>
    /// The static fields stay null, so IsInitialized stays false and InitializePurchasing can be
    /// called again.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error) {
        Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args) {
        Product p = args.purchasedProduct;

        // Built from the Google Play and Apple key data and the app's bundle identifier; a receipt
        // that fails either check makes Validate throw IAPSecurityException.
        var validator = new CrossPlatformValidator(
            GooglePlayTangle.Data(),
            AppleTangle.Data(),
            Application.identifier
        );

        try {
            // On Google Play, result will have a single product Id.
            // On Apple stores receipts contain multiple products.
            var result = validator.Validate(args.purchasedProduct.receipt);

            // Every entry in the validated receipt is handled on its own, so a receipt with
            // several entries can unlock on one entry and send failure analytics for the others.
            foreach (IPurchaseReceipt detailsProduct in result) {
                bool productMatch = string.Equals(
                                        detailsProduct.productID,
                                        args.purchasedProduct.definition.id,
                                        System.StringComparison.Ordinal
                                    );

                bool productIdMatch = string.Equals(
                                        detailsProduct.productID,
                                        kProductIDNoAds,
                                        System.StringComparison.Ordinal
                                    );

                // Both ordinal, case-sensitive checks must pass: the entry must name the product
                // that was delivered and that product must be the no-ads id. An entry "noads_b"
                // for a delivered "noads_b" unlocks, while "NoAds_B" does not.
                if (productMatch && productIdMatch) {
                    // Checked before NoAds is set, otherwise the flag could never detect a first
                    // unlock.
                    if (!FApp.PlayerData.NoAds) {
                        ShouldShowSuccessDialog = true;
                    }
                    FApp.PlayerData.NoAds = true;
                    FApp.PlayerData.Save();
                    FApp.HandleNoAdsPurchased();

                    Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", detailsProduct.productID));

                    var pd = p.definition;
                    var meta = p.metadata;
                    FAnalytics.SendPayment(meta.localizedTitle, pd.id, 1, meta.localizedPrice, meta.isoCurrencyCode, p.transactionID);

                    com.adjust.sdk.AdjustEvent ae = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN");
                    // Adjust takes revenue as a double, so the decimal localized price is
                    // converted.
                    ae.setRevenue((double)meta.localizedPrice, meta.isoCurrencyCode);
                    ae.setReceipt(p.receipt, p.transactionID);
                    com.adjust.sdk.Adjust.trackEvent(ae);

                    var purchaseEvent = new System.Collections.Generic.Dictionary<string, object>();
                    purchaseEvent["fb_content_id"] = "mobile_purchase";
                    purchaseEvent["fb_description"] = "Purchase completed!";
                    purchaseEvent["fb_currency"] = meta.isoCurrencyCode;
                    purchaseEvent["fb_purchase_amount"] = meta.localizedPrice;
                    purchaseEvent["fb_purchase_count"] = (int)1;
                    purchaseEvent["fb_purchase_transaction_id"] = p.transactionID;
                    purchaseEvent["fb_purchase_product_id"] = pd.id;
                    purchaseEvent["fb_success"] = "1";
                    const string fbPurchaseEvtName = Facebook.Unity.AppEventName.Purchased;
                    Facebook.Unity.FB.LogAppEvent(fbPurchaseEvtName, null, purchaseEvent);
                } else {
                    Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
                    SendFailureAnalytic(p, "Unrecognized Product");
                }
            }
        } catch (IAPSecurityException) {
            // A receipt that fails validation unlocks nothing and sends no analytics; control
            // falls through to closing the dialog.
            Log("Invalid receipt, not unlocking content");
        }

        // Runs after every outcome above, so the wait dialog closes whether or not the content was
        // unlocked.
        if (mWaitDialog != null && mWaitDialog.OnStage) {
            FApp.HUD.PopPage(mWaitDialog, false);
            mWaitDialog = null;
        }

        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason) {
        Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
        if (mWaitDialog != null && mWaitDialog.OnStage) {
            FApp.HUD.PopPage(mWaitDialog, false);
            mWaitDialog = null;
        }
        // Reports the store's failure reason as its enum name.
        SendFailureAnalytic(product, failureReason.ToString());
    }

    /// <summary>
    /// Reports quantity 1 and the store's localized price and currency for the failed product.
    /// </summary>
    protected void SendFailureAnalytic(Product product, string failureReason) {
        var pd = product.definition;
        var meta = product.metadata;
        FAnalytics.SendPaymentFailed(meta.localizedTitle, pd.id, 1, meta.localizedPrice, meta.isoCurrencyCode, failureReason);
    }
}
