/*
 * Runs the shop through its purchase flows and checks the client, GameServer, StandInBilling and
 * the logged messages together. Each test object subscribes to Application.logMessageReceived when
 * it is constructed and unsubscribes in Dispose, which also ends the game. Every test therefore
 * sees only its own log lines and leaves no objects behind. StartShop waits for the purchaser to
 * initialize, because prices and purchases depend on it. Tests that expect a payment set
 * StandInBilling.NextPurchaseSucceeds before buying.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Servers;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The store: the shop's set-up, purchases through the billing stand-in and the game server, the special offer
    /// window, and invoice verification.
    /// </summary>
    public class StoreTests : IDisposable
    {
        /// <summary>
        /// Filled by OnLog and searched by Logged; both take the lock on it.
        /// </summary>
        readonly List<string> log = new List<string>();

        public StoreTests()
        {
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            GameRun.End();
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            lock (log) log.Add(condition);
        }

        bool Logged(string text)
        {
            // Matches substrings, so a test can check a line by a fragment of it.
            lock (log) return log.Any(l => l.Contains(text));
        }

        static ShopPage StartShop()
        {
            var shop = GameRun.StartToMetaGame().GetPage<ShopPage>();
            // Allows up to 10 seconds for the store to initialize before tests read prices or buy.
            Assert.True(EngineLoop.RunUntil(() => shop.purchaser.IsInitialized, 10f));
            return shop;
        }

        static int Gems()
        {
            return Player.Instance.state.moneys.Single(m => m.currency_id == ShopService.GemsCurrency).value;
        }

        [Fact]
        public void TheStoreSetUpFillsThePricesThatTheShopAndTheSpecialOffersShow()
        {
            var shop = StartShop();

            // The store's set-up fills productByBundle with prices keyed by bundle id, five in
            // all.
            Assert.Equal("$0.99", shop.productByBundle["gems_pack_1"]);
            Assert.Equal("$49.99", shop.productByBundle["sale_pack_2"]);
            Assert.Equal(5, shop.productByBundle.Count);
            Assert.Contains("GemOffer_2: Fake title for 2 $9.99", Host.Commands.Screen());

            MetaGameUI.Instance.OnSaleButton();
            var window = WindowManager.Instance.GetWindow<SpecialOfferWindow>();
            Assert.Equal(new[] { "$19.99", "$49.99" }, window.specialOffers.Select(o => o.priceText.text));
            Assert.Equal("+500 Gems, +2000 Gold", window.specialOffers[0].itemsText.text);
            // Opening the sale window records the first sale's end time as shown.
            Assert.Contains(Player.Instance.sales[0].active_until, Player.Instance.cache.shownSales);
        }

        [Fact]
        public void AnUnpaidPurchaseUnlocksTheShopRunsTheFailureCallbackAndLogsTheRejection()
        {
            StartShop();
            MetaGameUI.Instance.OnSaleButton();
            var offer = WindowManager.Instance.GetWindow<SpecialOfferWindow>().specialOffers[0];

            // While the purchase is pending, both the offer's button and the shop's gem offers are
            // locked.
            offer.Buy();
            Assert.False(offer.buyButton.interactable);
            Assert.False(GameObject.Find("GemOffer_0").GetComponent<Button>().interactable);
            Assert.True(EngineLoop.RunUntil(() => Logged("System message: The purchase failed."), 5f));

            // The rejection unlocks both again, and no gems are credited: the balance stays at 10.
            Assert.True(offer.buyButton.interactable);
            Assert.True(GameObject.Find("GemOffer_0").GetComponent<Button>().interactable);
            Assert.True(Logged("RejectPurchase (PurchaseId=3, RejectReason=PaymentDeclined)"));
            Assert.Equal(10, Gems());
        }

        [Fact]
        public void APaidGemPurchaseIsCreditedThroughTheGameServerAndRefreshesTheMoneys()
        {
            var shop = StartShop();

            StandInBilling.NextPurchaseSucceeds = true;
            shop.BuyGems(1);
            // Gem offer 1 raises gems from 10 to 560, so it gives 550.
            Assert.True(EngineLoop.RunUntil(() => Gems() == 560, 10f));

            var serverMoney = GameServer.Players[Cache.Instance.State.playerId]["player_money"].AsArray();
            Assert.Equal(560, (int)serverMoney.Single(m => (int)m["currency_id"] == ShopService.GemsCurrency)["value"]);
            Assert.Contains("currency 2 = 560", MetaGameUI.Instance.moneyText.text);
            Assert.Equal("Gems: 560", shop.gemsText.text);
            // The transaction is confirmed with the billing service once the server has credited
            // it.
            Assert.Contains(shop.gemOffers[1].transactionID, StandInBilling.ConfirmedTransactions);
        }

        [Fact]
        public void APaidSaleOfferGivesItsItemsAndADisposableOfferCantBeBoughtAgain()
        {
            StartShop();
            MetaGameUI.Instance.OnSaleButton();
            var offer = WindowManager.Instance.GetWindow<SpecialOfferWindow>().specialOffers[0];

            StandInBilling.NextPurchaseSucceeds = true;
            offer.Buy();
            // Offer 0 gives 500 gems and 2000 gold: gems go from 10 to 510 and gold from 100 to
            // 2100, matching its items text.
            Assert.True(EngineLoop.RunUntil(() => Gems() == 510, 10f));

            Assert.Equal(2100, Player.Instance.state.moneys.Single(m => m.currency_id == 1).value);
            // One payment is recorded for the sale group, and the button stays locked, so the
            // offer can't be bought again.
            Assert.Equal(1, Player.Instance.sales[0].sales_group[0].payments);
            Assert.False(offer.buyButton.interactable);
        }

        [Fact]
        public void AReceiptThatTheServerAlreadyCommittedIsConfirmedAgainWithoutCredit()
        {
            var shop = StartShop();
            StandInBilling.NextPurchaseSucceeds = true;
            shop.BuyGems(0);
            // Gem offer 0 gives 100 gems: 10 becomes 110.
            Assert.True(EngineLoop.RunUntil(() => Gems() == 110, 10f));
            var product = shop.gemOffers[0];

            // The store hands the same receipt over again, as it does for a purchase it still holds.
            shop.purchaser.GameServerPurchase(product);
            Assert.True(EngineLoop.RunUntil(() => Logged("PRODUCT_ALREADY_COMMITED"), 10f));

            // The repeated receipt is confirmed a second time but credits nothing, so gems stay at
            // 110.
            Assert.Equal(2, StandInBilling.ConfirmedTransactions.Count(t => t == product.transactionID));
            Assert.Equal(110, Gems());
        }

        [Fact]
        public void AnHttpFailureRejectsThePurchaseWithoutConfirmingIt()
        {
            var shop = StartShop();
            var url = GameService.ServerUrl;
            // A path that the server doesn't serve makes the purchase request fail with 404. The
            // address is static and later tests use it, so finally restores it even if the wait
            // fails.
            GameService.ServerUrl = url + "/nowhere";
            try
            {
                StandInBilling.NextPurchaseSucceeds = true;
                shop.BuyGems(0);
                Assert.True(EngineLoop.RunUntil(() => Logged("RejectReason=Http status code : 404"), 10f));
            }
            finally
            {
                GameService.ServerUrl = url;
            }

            Assert.True(Logged("GIVE_GEMS_HTTP_ERROR_REQUEST_"));
            Assert.True(Logged("System message: The purchase failed."));
            Assert.Equal(10, Gems());
        }

        [Fact]
        public void TheSpecialOfferWindowCountsDownAndClosesWhenItsSaleEnds()
        {
            StartShop();
            // The sale ends 2.5 seconds from now; the window's countdown shows 2s.
            Player.Instance.sales[0].active_until = ServerTimer.Instance.CurrentTime.AddSeconds(2.5);

            MetaGameUI.Instance.OnSaleButton();
            var window = WindowManager.Instance.GetWindow<SpecialOfferWindow>();
            Assert.Equal("Ends in: 2s", window.salesDuration.GetComponent<Text>().text);
            Assert.True(EngineLoop.RunUntil(() => !WindowManager.Instance.IsWindowOpened<SpecialOfferWindow>(), 5f));

            // Closing resets the window: inited is false and every offer is hidden.
            Assert.False(window.inited);
            Assert.All(window.specialOffers, o => Assert.False(o.gameObject.activeSelf));
        }

        /// <summary>
        /// An empty component whose only use is to run the verification coroutine.
        /// </summary>
        class CoroutineHost : MonoBehaviour
        {
        }

        [Fact]
        public void VerifyInvoiceReportsTheRefusalWithItsInvoiceIdAndASignedAnswer()
        {
            // Points the invoices host at the same local server before verifying.
            StandInSettings.Hosts["invoices.example"] = StandInServer.Start();
            var host = new GameObject("Verification").AddComponent<CoroutineHost>();
            string status = null;
            VerifyErrorData error = null;
            var request = new VerifyRequestData { platform = PlatformType.android, store = StoreType.google_play, product_id = "gems_pack_1", transaction_id = "T1", receipt = "{}" };

            host.StartCoroutine(VerificationService.VerifyInvoice((d, e, s) => { error = e; status = s; }, request));
            // Waits until the signature check is logged, whatever its outcome; the last assert
            // then requires that it was valid.
            Assert.True(EngineLoop.RunUntil(() => Logged("RESPONSE_SIGNATURE_"), 10f));

            Assert.Equal(ResponseStatus.invoice_has_wrong_state, status);
            // The error's invoice id names an invoice that InvoiceVerifier actually stored.
            Assert.True(InvoiceVerifier.Invoices.ContainsKey(error.invoice_id));
            Assert.Equal("invoice_refused", error.error.code);
            Assert.True(Logged("RESPONSE_SIGNATURE_VALID"));
        }
    }
}
