/*
 * Wraps Unity IAP for one non-consumable item that is sold under a different product ID in each
 * store. Setup registers the product and starts asynchronous initialization with this object as
 * the listener. OnInitialized then stores the controller and the Apple extensions and checks
 * existing receipts. BuyItem and RestoreItems start store flows whose results come back through
 * ProcessPurchase, OnPurchaseFailed or the restore callback; these validate the receipt where a
 * validator exists, notify Globals.menuUpgrade and end in FinishPurchase. The customerRequested
 * flags decide whether a result is shown to the user, and until initialization succeeds, buying,
 * price and ownership queries only report failure or empty values.
 */
using Norvitia;
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

public class NorvitiaIapSystem : IStoreListener
{
    /// <summary>
    /// General product ID used in code; Setup maps it to each store's own identifier.
    /// </summary>
    public const string ITEM_PACK1 = "pack1";

    /// <summary>
    /// Assigned only in OnInitialized; it is read only on paths guarded by isInitialized.
    /// </summary>
    private IStoreController controller;
    private IAppleExtensions appleExtensions;
    /// <summary>
    /// Becomes true only when the store reports success in OnInitialized, never when Setup merely
    /// starts initialization.
    /// </summary>
    private bool isInitialized;
    /// <summary>
    /// Keeps its default value until OnInitializeFailed stores the store's reason; BuyItem and
    /// RestoreItems read it to add extra text to their failure messages.
    /// </summary>
    private InitializationFailureReason initFailedReason;

    /// <summary>
    /// Stays null on Amazon platforms, and before Setup, so ProcessPurchase skips receipt
    /// validation in those cases.
    /// </summary>
    private CrossPlatformValidator validator;

    /// <summary>
    /// Set while an Apple restore is running so the restore callback knows whether to report its
    /// outcome.
    /// </summary>
    public bool customerRequestedRestore = false;
    /// <summary>
    /// Set by BuyItem and cleared by FinishPurchase; ProcessPurchase and OnPurchaseFailed read it
    /// to decide whether to show a message box.
    /// </summary>
    public bool customerRequestedPurchase = false;
    /// <summary>
    /// Cleared when a restore starts and set by ProcessPurchase, so the restore callback can tell
    /// whether anything was actually unlocked.
    /// </summary>
    public bool didUnlockPurchase = false;

    static NorvitiaIapSystem s_Instance = null;
    /// <summary>
    /// Lazily creates a plain object rather than a scene component, so the instance lives outside
    /// any scene.
    /// </summary>
    public static NorvitiaIapSystem Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = new NorvitiaIapSystem();
            }
            return s_Instance;
        }
    }

    /// <summary>
    /// PC and Web builds return before any store work, so they never initialize and every purchase
    /// call on them takes the not-initialized path. Any exception is caught and discarded, which
    /// also leaves isInitialized false.
    /// </summary>
    public void Setup(NorvitiaPlatform platform)
    {
        try
        {
            if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.PC || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Web)
            {
                return;
            }

            if (!isInitialized)
            {
                var module = StandardPurchasingModule.Instance();

                var builder = ConfigurationBuilder.Instance(module);
                // Google Play and WinRT share the same store ID, while the other stores each get
                // their own.
                builder.AddProduct(NorvitiaIapSystem.ITEM_PACK1, ProductType.NonConsumable, new IDs
                {

                    { "premium", GooglePlay.Name },
                    { "com.norvitia.android.sudokuepic2.premium", AmazonApps.Name },
                    { "premium_sudokuepic", AppleAppStore.Name },
                    { "com.norvitia.mac.sudokuepic.premium", MacAppStore.Name},
                    { "premium", WinRT.Name },
                });
                // The validator is built from the platform tangle data and the bundle identifier
                // and is used later only in ProcessPurchase.
                if (HasPlatformValidator())
                    validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);
                // Initialization is asynchronous, and the result arrives later in OnInitialized or
                // OnInitializeFailed.
                UnityPurchasing.Initialize(this, builder);
            }
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Returns false only for the two Amazon platform types; every other platform is treated as
    /// having a validator.
    /// </summary>
    public bool HasPlatformValidator()
    {
        if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.Amazon || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.AmazonUnderground)
        {
            return false;
        }
        return true;
    }


    public void BuyItem(string id)
    {
        // Buy the product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.

        if (isInitialized)
        {
            StandaloneChecks();

            // The flag must be set before the purchase starts because the result callbacks read it
            // to decide whether to show the outcome to the user.
            customerRequestedPurchase = true;
            controller.InitiatePurchase(id);
        }
        else
        {
            // When the store is not ready, this path resets the purchase state through
            // FinishPurchase and shows the failure text at once, with no store call made.
            string iapNotAvailableMessage = string.Empty;
            if (initFailedReason == InitializationFailureReason.PurchasingUnavailable)                 // iPhone where IAP is maybe disabled, or any device where IAP not set up and validated yet
                iapNotAvailableMessage = " Check that your App Store account is working, your payment/billing is correct, and that purchases are not disabled in Settings.";

            FinishPurchase();
            Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("purchase failed") + iapNotAvailableMessage, Globals.textManager.GetText("OK"), "", ClosedMessageBox, null);
        }
    }

    public void RestoreItems()
    {
        // Attempt to restore transactions for the current user via Apple. Non-Apple 
        // ignore restore calls as they are unnecessary.
        if (isInitialized)
        {
            // Only iOS and Mac App Store builds perform a restore; on any other platform an
            // initialized store still falls through to the "restore failed" message below.
            if (NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.iOS || NorvitiaPlatform.platformType == NorvitiaPlatform.PlatformType.MacAppStore)
            {
                StandaloneChecks();

                // Both flags are reset before the call because ProcessPurchase may run for
                // restored items while the restore is in progress and set didUnlockPurchase.
                didUnlockPurchase = false;
                customerRequestedRestore = true;

                appleExtensions.RestoreTransactions((result) => {

                    if (result)
                    {
                        // This does not mean anything was restored,
                        // merely that the restoration process succeeded.
                        Debug.Log("Apple: Transactions restored.");

                        // Rechecks receipts after the restore so that an owned item is unlocked
                        // even if ProcessPurchase did not fire for it.
                        UpdatePurchasedItems();
                        if (customerRequestedRestore)
                        {
                            // If a restored purchase went through ProcessPurchase, the message
                            // shows "restore complete"; otherwise it shows "restore none".
                            Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText((didUnlockPurchase ? "restore complete" : "restore none")), Globals.textManager.GetText("OK"), "", ClosedMessageBox, null);
                        }
                    }
                    else
                    {
                        // Restoration failed.
                        Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("restore failed"), Globals.textManager.GetText("OK"), "", ClosedMessageBox, null);
                    }
                    customerRequestedRestore = false;
                    FinishPurchase();
                });
                // Returns so that the failure message below is shown only when the store is not
                // initialized or the platform does not support restore.
                return;
            }
        }

        string iapNotAvailableMessage = string.Empty;
        if (initFailedReason == InitializationFailureReason.PurchasingUnavailable)                 // iPhone where IAP is maybe disabled, or any device where IAP not set up and validated yet
            iapNotAvailableMessage = " Check that your App Store account is working, your payment/billing is correct, and that purchases are not disabled in Settings.";

        FinishPurchase();
        Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("restore failed") + iapNotAvailableMessage, Globals.textManager.GetText("OK"), "", ClosedMessageBox, null);
    }


    private void StandaloneChecks()
    {
    }


    /// <summary>
    /// Shared no-op result handler passed to every message box shown by this class.
    /// </summary>
    public void ClosedMessageBox(MessageBoxBehaviour.MSGBOX_RESULT result)
    {
    }

    /// <summary>
    /// Compares product IDs without regard to case and returns the store's localized price with a
    /// zero fraction removed, so "$4.00" becomes "$4" and "4,00 €" becomes "4 €". It returns an
    /// empty string when the store is not initialized, no product matches, or the price text is
    /// empty.
    /// </summary>
    public string GetItemPrice(string id)
    {
        if (isInitialized)
        {
            foreach (var p in controller.products.all)
            {
                if (p != null)
                {
                    if (p.definition.id.ToLower().CompareTo(id.ToLower()) == 0)
                    {
                        if (!string.IsNullOrEmpty(p.metadata.localizedPriceString))
                        {
                            return p.metadata.localizedPriceString.Replace(",00", string.Empty).Replace(".00", string.Empty);
                        }
                    }
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Runs only when a savegame exists and its rast flag is false; an owned item is then reported
    /// as a restoring success.
    /// </summary>
    public void UpdatePurchasedItems()
    {
        if (Globals.savegame != null)
        {
            if (Globals.savegame.rast == false)
            {
                if (IsItemPurchased(ITEM_PACK1))
                {
                    PurchaseSuccessful(true);
                }
            }
        }
    }

    /// <summary>
    /// Ownership here means that the matching product currently carries a receipt; it returns false
    /// before initialization.
    /// </summary>
    public bool IsItemPurchased(string id)
    {
        if (isInitialized)
        {
            foreach (var p in controller.products.all)
            {
                if (p != null)
                {
                    if (p.definition.id.ToLower().CompareTo(id.ToLower()) == 0)
                    {
                        if (p.hasReceipt)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Ends every purchase or restore flow, whether it succeeded, failed or was cancelled, by
    /// clearing the purchase flag and telling the upgrade menu if one exists.
    /// </summary>
    private void FinishPurchase()
    {
        customerRequestedPurchase = false;
        if (Globals.menuUpgrade != null)
        {
            Globals.menuUpgrade.FinishThePurchase();
        }
    }

    /// <summary>
    /// Notifies the upgrade menu first and only then calls FinishPurchase, so the menu hears about
    /// the success before the flow is closed.
    /// </summary>
    private void PurchaseSuccessful(bool restoring)
    {
        if (Globals.menuUpgrade != null)
        {
            Globals.menuUpgrade.PurchaseWasSuccessful(restoring);
        }
        FinishPurchase();
    }

    // interface
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        this.controller = controller;

        // Set before the receipt check below, because IsItemPurchased returns false while this
        // flag is unset.
        isInitialized = true;

        appleExtensions = extensions.GetExtension<IAppleExtensions>();
        // Deferred purchases, such as those waiting for parental approval, are reported to
        // OnDeferred.
        appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

        // Unlocks an item that is already owned as soon as the store becomes ready.
        UpdatePurchasedItems();
    }

    // interface
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. 
        // Check error for InitializationFailureReason for further information.
        initFailedReason = error;
    }

    // interface
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // The flag is captured here because FinishPurchase clears it during this method.
        bool showResults = customerRequestedPurchase;

        #region Receipt
        Debug.Log("Purchase OK: " + e.purchasedProduct.definition.id);

        if (validator != null)
        {
            if (HasPlatformValidator())
            {
            // Receipts are validated only on Android, iPhone and macOS players; other runtimes
            // unlock without checking.
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ||
                    Application.platform == RuntimePlatform.OSXPlayer)
                {
                 try
                 {
                     var result = validator.Validate(e.purchasedProduct.receipt);
                     Debug.Log("Receipt is valid. Contents:");
                     foreach (IPurchaseReceipt productReceipt in result)
                     {
                         Debug.Log(productReceipt.productID);
                         Debug.Log(productReceipt.purchaseDate);
                         Debug.Log(productReceipt.transactionID);

                         GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
                         if (null != google)
                         {
                             Debug.Log(google.purchaseState);
                             Debug.Log(google.purchaseToken);
                         }

                         AppleInAppPurchaseReceipt apple = productReceipt as AppleInAppPurchaseReceipt;
                         if (null != apple)
                         {
                             Debug.Log(apple.originalTransactionIdentifier);
                             Debug.Log(apple.cancellationDate);
                             Debug.Log(apple.quantity);
                         }
                     }
                 }
                 catch (IAPSecurityException)
                 {
                     if (showResults)
                     {
                         Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Invalid purchase. Unable to verify purchase.", Globals.textManager.GetText("OK"), "", ClosedMessageBox, null);
                     }
                     FinishPurchase();
                     Debug.Log("Invalid receipt, not unlocking content");
                     // Returning Complete after a failed validation closes the transaction without
                     // unlocking anything.
                     return PurchaseProcessingResult.Complete;
                 }
                 catch (Exception exception)
                 {
                     if (showResults)
                     {
                         Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, "Invalid purchase. Unable to verify purchase.", Globals.textManager.GetText("OK"), "", ClosedMessageBox, null);
                     }
                     FinishPurchase();
                     Debug.Log("Unexpected exception " + exception);
                     return PurchaseProcessingResult.Complete;
                 }
            }
            }
        }
        #endregion
        didUnlockPurchase = true;
        // A purchase that BuyItem did not start is passed on as a restore. For example, a receipt
        // delivered during a restore arrives with showResults false and so calls
        // PurchaseSuccessful(true).
        PurchaseSuccessful(!showResults);

        return PurchaseProcessingResult.Complete;
    }

    // interface
    public void OnPurchaseFailed(UnityEngine.Purchasing.Product i, PurchaseFailureReason p)
    {
        // A cancellation by the user shows no message and only resets the purchase state.
        if (p == PurchaseFailureReason.UserCancelled)
        {
            // Purchase cancelled by user. Disable any waitscreen.
            Debug.Log(string.Format("Purchase cancelled: {0}", i.definition.id));
            FinishPurchase();
            return;
        }

        // Purchase failed.
        // A product purchase attempt did not succeed. Check PurchaseFailureReason for more detail. 
        // Consider sharing the discovered PurchaseFailureReason with users to facilitate their resolving 
        // the situation.
        Debug.Log(string.Format("Purchase failed: {0}, {1}", i.definition.id, p));

        // If user tried to buy, show results.
        if (customerRequestedPurchase == true)
        {
            // Appends the name of the failure reason, for example " PaymentDeclined", to the
            // translated failure text.
            string additionalColonMessage = " " + p.ToString();
            Globals.messageBoxBehavior.Show(MessageBoxBehaviour.MSGBOX_TYPE.OK, Globals.textManager.GetText("PURCHASE FAILED") + additionalColonMessage, Globals.textManager.GetText("OK"), "", ClosedMessageBox, null);
        }
        FinishPurchase();
    }

    /// <summary>
    /// Only logs the event. FinishPurchase is not called, so customerRequestedPurchase stays set
    /// until a later purchase result arrives.
    /// </summary>
    private void OnDeferred(UnityEngine.Purchasing.Product item)
    {
        // This will be invoked if Ask to Buy is enabled and the request is deferred, e.g. held
        // pending parental approval.
        Debug.Log("Purchase deferred: " + item.definition.id);
    }
}
