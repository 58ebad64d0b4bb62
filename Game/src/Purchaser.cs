/*
 * Wraps Unity IAP for consumable shop purchases. Init registers one consumable per list position,
 * pairing the Android and iOS offer ids that Balance returns, and OnInitialized stores the
 * controller and passes the product collection to the init callback. BuyConsumable queues a
 * request and starts a store purchase unless one is already running. The store then calls
 * ProcessPurchase or OnPurchaseFailed. ProcessPurchase returns Pending and sends the receipt to
 * the game server through GameServerPurchase, whose success, error and HTTP-error callbacks each
 * end in FinishPurchase, which unblocks the shop and hides the waiting overlay. The queue, the
 * in-progress flag and the stored callbacks are shared across these steps.
 */
using BestHTTP;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Platform strings: GetPlatform returns one of them for the running player, and Init passes
    /// the android and ios values to Balance to fetch the offer lists.
    /// </summary>
    public static class Platform
    {
        public static string ios = "ios";
        public static string android = "android";
        public static string osx = "osx";
        public static string test_platform = "test_platform";
    }
    
    public static class Store
    {
        public static string amazon_app_store = "amazon_app_store";
        public static string apple_app_store = "apple_app_store";
        public static string google_play = "google_play";
        public static string test_store = "test_store";
    }
    
    /// <summary>
    /// Chooses which server endpoint GameServerPurchase calls. Gems and Sale have their own
    /// endpoints, and Unknown goes to the restore endpoint.
    /// </summary>
    public enum PurchaseType
    {
        Unknown,
        Gems,
        Sale
    }

    /// <summary>
    /// One queued purchase request. GameServerPurchase finds it again by store-specific id to
    /// decide which endpoint receives the receipt.
    /// </summary>
    private class PurchaseItem
    {
        public string storeId;
        public PurchaseType pType;
        
        public PurchaseItem(string storeId, PurchaseType pType)
        {
            this.storeId = storeId;
            this.pType = pType;
        }
    }

    private IStoreController storeController;
    private IAppleExtensions appleExtensions;


    /// <summary>
    /// BuyConsumable appends an item on every call, including calls that return early because a
    /// purchase is running. GameServerPurchase removes the first entry whose store id matches the
    /// processed product.
    /// </summary>
    private List<PurchaseItem> purchaseQueue = new List<PurchaseItem>();

    /// <summary>
    /// While true, BuyConsumable only queues the item. It is set when a store purchase starts and
    /// again after ProcessPurchase hands the receipt to the server, and FinishPurchase clears it.
    /// </summary>
    private bool purchaseInProgress;

    /// <summary>
    /// OnInitialized invokes this at most once and then nulls it. OnInitializeFailed also nulls it,
    /// so the caller gets no callback on failure.
    /// </summary>
    private Action<ProductCollection> successfulInitAction;
    /// <summary>
    /// Set by each BuyConsumable call that gets past the in-progress check. The success callback is
    /// cleared after it fires, and when it is null, DefaultOnSuccess applies the server response
    /// instead.
    /// </summary>
    private Action<Product, JObject> purchaseSuccessfulAction;
    /// <summary>
    /// FinishPurchase(false) invokes this once and then clears it.
    /// </summary>
    private Action purchaseFailedAction;
    /// <summary>
    /// Called with true when a purchase starts and with false in ProcessPurchase and
    /// FinishPurchase. It is invoked without a null check, so Init must have supplied it before any
    /// purchase callback arrives.
    /// </summary>
    private Action<bool> blockShopAction;
    private bool initialized;
    
    public PurchaseType purchaseType = PurchaseType.Unknown;

    public bool IsInitialized
    {
        get { return initialized; }
    }

    /// <summary>
    /// Must run before BuyConsumable, because storeController is only assigned once the
    /// asynchronous initialization reaches OnInitialized.
    /// </summary>
    public void Init(Action<ProductCollection> successfulInit, Action<bool> blockShop)
    {
        blockShopAction = blockShop;
        successfulInitAction = successfulInit;
        
        List<string> androidOffers = Balance.Instance.GetShopOffers(Platform.android);
        List<string> iosOffers = Balance.Instance.GetShopOffers(Platform.ios);
        
        StandardPurchasingModule module = StandardPurchasingModule.Instance();
        module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;
        
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
        // Offers are paired by position, up to the shorter list, and each product id is the index
        // as a string. Example: 3 Android offers and 2 iOS offers register products "0" and "1",
        // and the third Android offer is not registered.
        for (int i = 0; i < androidOffers.Count && i < iosOffers.Count; ++i)
        {
            Debug.Log("android offer = " + androidOffers[i] + " ios offer = " + iosOffers[i]);
            
            builder.AddProduct(i.ToString(), ProductType.Consumable, new IDs
            {
                {androidOffers[i], GooglePlay.Name},
                {iosOffers[i], AppleAppStore.Name},
            });
        }
        
        // Initialization completes asynchronously. Unity IAP reports the result through
        // OnInitialized or OnInitializeFailed on this listener.
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
        appleExtensions = extensions.GetExtension<IAppleExtensions>();

        initialized = true;

        // Deferred purchases, such as those waiting for approval, only reach OnDeferred, which
        // logs them. The shop stays blocked until the store later reports success or failure.
        appleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

        // The null check means a repeated OnInitialized call does not invoke the callback again,
        // because it was cleared after the first call.
        if (successfulInitAction != null)
        {
            foreach (Product t in controller.products.all)
            {
                Debug.Log("product id = " + t.definition.storeSpecificId + " price = " + t.metadata.localizedPriceString + t.metadata.localizedPrice);
            }
            
            successfulInitAction(controller.products);
            
            successfulInitAction = null;
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        initialized = false;
        
        Debug.LogError("Billing failed to initialize!");
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                Debug.LogError("Billing disabled!");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                Debug.LogError("No products available for purchase!");
                break;
            default:
                break;
        }

        successfulInitAction = null;
    }

    /// <summary>
    /// Looks the product up by store-specific id. The callbacks and purchaseType stored here belong
    /// to the purchase that actually starts, not to requests queued while another one runs.
    /// </summary>
    public void BuyConsumable(string index, string storeId, Action<Product, JObject> successfulAction, Action failedAction, PurchaseType pType)
    {
        PurchaseItem purchaseItem = new PurchaseItem(storeId, pType);
        purchaseQueue.Add(purchaseItem);
        
        if (purchaseInProgress)
        {
            return;
        }

        purchaseType = pType;
        purchaseSuccessfulAction = successfulAction;
        purchaseFailedAction = failedAction;

        // WithStoreSpecificID returns null for an id that is not registered. In that case the shop
        // is not blocked, no purchase starts, and neither callback fires, although the item stays
        // in the queue.
        Product product = storeController.products.WithStoreSpecificID(storeId);
        if (product != null)
        {
            // The shop is blocked and the flag set before InitiatePurchase, so a second tap during
            // the store dialog only queues.
            blockShopAction(true);
            purchaseInProgress = true;
            storeController.InitiatePurchase(product);
            
            Debug.LogError("PRODUCT_" + string.Join(" - ", new[]
            {
                product.metadata.localizedTitle, product.metadata.localizedDescription, product.metadata.isoCurrencyCode,
                product.metadata.localizedPrice.ToString(), product.metadata.localizedPriceString, product.transactionID, 
                product.receipt
            }));
        }
        else
        {
            Debug.LogError("PRODUCT_NOT_FOUND_" + storeId);
        }
    }

    /// <summary>
    /// Unity IAP calls this for each completed store transaction. Returning Pending keeps the
    /// transaction open until ConfirmPendingPurchase runs in OnSuccessfulPurchase or in
    /// OnPurchaseError.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Debug.LogError("ProcessPurchase " + e.purchasedProduct.definition.storeSpecificId + " " +
                       e.purchasedProduct.receipt);
       

        blockShopAction(false);
        purchaseInProgress = false;
        
        try
        {
            bool validPurchase;
            ValidateReceipt(e.purchasedProduct, out validPurchase);

            if (validPurchase)
            {
                GameServerPurchase(e.purchasedProduct);
            }
            else
            {
                FinishPurchase(false);
                Debug.LogError("VALIDATION_PROCESS_ERROR_PROCESS_COMPLETE");
                // Complete tells the store the transaction is finished, so the store does not
                // deliver it again.
                return PurchaseProcessingResult.Complete;
            }
        }
        catch (Exception ex)
        {
            FinishPurchase(false);
            Debug.LogError("PURCHASE_PROCESS_EXCEPTION_" + ex);
        }

        // Marks a purchase in progress again while the server request is outstanding, so new
        // BuyConsumable calls only queue. FinishPurchase clears the flag when a server callback
        // arrives.
        purchaseInProgress = true;
        
        WaitingHaze.Instance.Show(true);
        
        return PurchaseProcessingResult.Pending;
    }

    /// <summary>
    /// On success, refreshes whichever shop, cards, clan and menu views exist. On failure, invokes
    /// the stored failure callback once.
    /// </summary>
    void FinishPurchase(bool successful)
    {
        blockShopAction(false);
        purchaseInProgress = false;
        WaitingHaze.Instance.Hide();

        if (successful)
        {
            if (Pages.DoesInstanceExist())
            {
                Pages.Instance.GetPage<ShopPage>().UpdatePage();
                Pages.Instance.GetPage<CardsPage>().UpdateWindow();
                Pages.Instance.GetPage<ClanPage>().UpdateChatTabMessages();
            }

            if (MetaGameUI.DoesInstanceExist())
            {
                MetaGameUI.Instance.UpdateMenu();
            }
        }
        else if (purchaseFailedAction != null)
        {
            purchaseFailedAction();
            purchaseFailedAction = null;
        }
    }

    /// <summary>
    /// Sets validPurchase to true for every product, so ProcessPurchase always reaches
    /// GameServerPurchase.
    /// </summary>
    public void ValidateReceipt(Product product, out bool validPurchase)
    {
        validPurchase = true;
    }

    public void GameServerPurchase(Product product)
    {
        // The three lambdas capture the product, so the asynchronous server callbacks can confirm
        // and log the same transaction.
        Action<HttpRequest, JObject> onSuccess = (httpReq, response) => OnSuccessfulPurchase(product, response);
        Func<HttpRequest, JObject, bool> onError = (httpReq, response) => OnPurchaseError(product, response);
        Action<HttpRequest, HTTPRequest, HTTPResponse, bool> onHttpError =
            (httpReq, req, resp, haj) => OnPurchaseHttpError(product, req, resp, haj);

        // Find returns null when no queued item matches, for example a transaction the store
        // delivers without a BuyConsumable call in this session. Remove(null) then does nothing,
        // and the receipt goes to the restore endpoint.
        PurchaseItem item = purchaseQueue.Find(pi => pi.storeId == product.definition.storeSpecificId);
        
        purchaseQueue.Remove(item);

        if (item != null)
        {
            if(item.pType == PurchaseType.Gems)
            {
                GameService.Instance.Shop_PurchaiseGems(product.receipt, product.transactionID, onSuccess, onError, onHttpError);
            }
            else if(item.pType == PurchaseType.Sale)
            {
                GameService.Instance.Shop_PurchaiseSale(product.receipt, product.transactionID, onSuccess, onError, onHttpError);
            }
            else
            {
                GameService.Instance.Shop_RestorePurchase(product.receipt, product.transactionID, onSuccess, onError, onHttpError);
            }
        }
        else
        {
            GameService.Instance.Shop_RestorePurchase(product.receipt, product.transactionID, onSuccess, onError, onHttpError);
        }
        
        // The start event is logged after the request is issued, whichever endpoint was chosen.
        Analytics.Instance.LogEvent(AnalyticsEvent.StartPurchase,
            new Dictionary<string, object> {{"PurchaseId", product.definition.id}});
    }

    /// <summary>
    /// Applies the server response through the caller's callback or DefaultOnSuccess, then confirms
    /// the pending store transaction, and only then unblocks the shop and refreshes the UI.
    /// </summary>
    public void OnSuccessfulPurchase(Product product, JObject response)
    {
        Analytics.Instance.LogEvent(AnalyticsEvent.CompletePurchase,
            new Dictionary<string, object>
            {
                {"PurchaseId", product.definition.id}, 
                {"LocalizedPrice", product.metadata.localizedPrice}, 
                {"IsoCurrencyCode", product.metadata.isoCurrencyCode}, 
                {"TransactionId", product.transactionID}
            });
        Debug.LogError("CONFIRM_" + product.definition.storeSpecificId);

        if (purchaseSuccessfulAction != null)
        {
            purchaseSuccessfulAction(product, response);
            purchaseSuccessfulAction = null;
            purchaseType = PurchaseType.Unknown;
        }
        else
        {
            DefaultOnSuccess(response);
        }
        
        storeController.ConfirmPendingPurchase(product);
        FinishPurchase(true);
    }

    /// <summary>
    /// Accepts two response shapes. With a "result" object, each of player_money, player_cards,
    /// player_decks and player_sales present replaces the matching player list, and absent keys
    /// leave the old list. Example: {"result":{"player_money":[…]}} replaces only the moneys.
    /// Without "result", player_money must be at the top level.
    /// </summary>
    public void DefaultOnSuccess(JObject jResponse)
    {
        if (jResponse["result"] != null)
        {
            JObject buy = jResponse["result"].ToObject<JObject>();
            if (buy["player_money"] != null)
            {
                Player.Instance.state.moneys = buy["player_money"].ToObject<List<Player.Money>>();
            }

            if (buy["player_cards"] != null)
            {
                Player.Instance.state.cards = buy["player_cards"].ToObject<List<Player.Card>>();
            }

            if (buy["player_decks"] != null)
            {
                Player.Instance.state.decks = buy["player_decks"].ToObject<List<Player.Deck>>();
            }

            if (buy["player_sales"] != null)
            {
                Player.Instance.sales = buy["player_sales"].ToObject<List<SpecialOfferWindow.SpecialSale>>();
            }
        }
        else
        {
            Player.Instance.state.moneys = jResponse["player_money"].ToObject<List<Player.Money>>();
        }
    }

    public bool OnPurchaseError(Product product, JObject response)
    {
        // For this one error code the pending transaction is confirmed, so the store stops holding
        // it even though the purchase is reported as rejected. Both error_code and error_message
        // are read without null checks.
        if (response["error_code"].ToObject<int>() == 66)
        {
            Debug.LogError("PRODUCT_ALREADY_COMMITED");
            storeController.ConfirmPendingPurchase(product);
        }

        string rej = response["error_message"].Value<string>();
        
        Analytics.Instance.LogEvent(AnalyticsEvent.RejectPurchase,
            new Dictionary<string, object>
            {
                {"PurchaseId", product.definition.id},
                {"RejectReason", rej }
            });
        FinishPurchase(false);
        return false;
    }

    /// <summary>
    /// The response can be null, so both the log line and the reject reason guard against it. The
    /// analytics event is only sent when handleAsJson is false, and the shop is unblocked in every
    /// case.
    /// </summary>
    public void OnPurchaseHttpError(Product product, HTTPRequest request, HTTPResponse response, bool handleAsJson)
    {
        Debug.LogError("GIVE_GEMS_HTTP_ERROR_REQUEST_" + request.Uri + "_RESPONSE_" + (response != null ? response.DataAsText : null));
        
        if (!handleAsJson)
        {
            string rej = response != null ? string.Format("Http status code : {0}", response.StatusCode) : "Unknown";
            Analytics.Instance.LogEvent(AnalyticsEvent.RejectPurchase,
                new Dictionary<string, object>
                {
                    {"PurchaseId", product.definition.id},
                    {"RejectReason", rej}
                });
        }
        FinishPurchase(false);
    }

    /// <summary>
    /// Store-side failure or cancellation: logs the reason to analytics and runs
    /// FinishPurchase(false), which calls the failure callback.
    /// </summary>
    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
        Debug.LogError("Purchase failed: " + item.definition.storeSpecificId);
        Debug.LogError(r);
        
        Analytics.Instance.LogEvent(AnalyticsEvent.RejectPurchase,
            new Dictionary<string, object>
            {
                {"PurchaseId", item.definition.id},
                {"RejectReason", r.ToString() }
            });
        FinishPurchase(false);
    }

    /// <summary>
    /// Coroutine that makes one web request and shows a localized no-connection message when it
    /// reports an error.
    /// </summary>
    IEnumerator PingAppstore()
    {
        var ping = new WWW("http://www.apple.com");
        yield return ping;
        if (ping.error != null)
        {
            var noInternet = LocalizedStrings.Instance.GetLocalizedString("billing_no_internet_connecton");
            MessagePool.Instance.GetMessage("System", noInternet, "Show", true, null);
        }
    }

    private void OnTransactionsRestored(bool success)
    {
        Debug.LogError("Transactions restored.");
    }

    private void OnDeferred(Product item)
    {
        Debug.LogError("Purchase deferred: " + item.definition.storeSpecificId);
    }

    /// <summary>
    /// Any runtime other than Android, iPhone or the macOS player, including the editor, maps to
    /// test_platform.
    /// </summary>
    public static string GetPlatform()
    {
        string res;

        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                res = Platform.android;
                break;

            case RuntimePlatform.IPhonePlayer:
                res = Platform.ios;
                break;

            case RuntimePlatform.OSXPlayer:
                res = Platform.osx;
                break;

            default:
                res = Platform.test_platform;
                break;
        }

        return res;
    }

    public static string GetOfferXPath(string storeSpecificId)
    {
        return string.Format("row[@platform=\"{0}\" and @id=\"{1}\"]", Platform.android, storeSpecificId);
    }

    /// <summary>
    /// Drops the stored delegates, so the destroyed component no longer references the objects that
    /// supplied them.
    /// </summary>
    void OnDestroy()
    {
        successfulInitAction = null;
        purchaseSuccessfulAction = null;
        purchaseFailedAction = null;
        blockShopAction = null;
    }
}
