/*
 * Shows the first active sale from Player.sales as a grid of offer items, with prices and a live
 * countdown. Init must run after the sales list is filled, because it reads sales[0] throughout.
 * It also records the sale's end time in the player cache as shown, and reuses previously created
 * offer items. Prices come from ShopPage.productByBundle through each offer's package_id. A
 * coroutine updates the countdown every second and closes the window when the sale ends.
 */
using UnityEngine;
using System.Collections;
using UI;
using System.Collections.Generic;
using Balancing;
using Newtonsoft.Json.Linq;
using System;

public class SpecialOfferWindow : Window
{
    public class SpecialSale
    {
        public DateTime active_until;
        public List<SaleOffer> sales_group;
    }

    public class SaleOffer
    {
        public int payment_points;
        public int payments;
        public bool disposable;
        public string locale_key;
        public string package_id;

        public List<SpecialItem> items;

        /// <summary>
        /// A one-time offer is available only while it has no payments; any other offer is always
        /// available.
        /// </summary>
        public bool Available()
        {
            return !disposable || payments == 0;
        }
    }

    public class SpecialItem
    {
        public string type;
        public int? amount;
        public int? value;
        public int? currency_id;
        public string chest_type;
    }

    public class Drop
    {
        public List<Player.Money> money;
        public List<Player.Card> cards;
    }

    public class ChestDrop
    {
        public Drop drop;
        public int chest_type;
    }

    public class SpecialOfferContent
    {
        public List<ChestDrop> chests_drop;
        public List<Player.Money> money_drop;
        public List<Player.Card> player_cards;
        public List<Player.Money> player_money;
    }

    public static JObject jResponseBuy = JObject.Parse(@"{ error_code: 0, error_message: ""OK"", server_time: ""2017-05-12T13:23:59.399249"", result: {	chests_drop: [{ drop: { cards: [{ amount: 84, id: 35}, {amount: 1, id: 2}, {amount: 629,id: 3}, {amount: 14,	id: 24	}, {amount: 85,	id: 10	}, {amount: 14, id: 15	}], money: [{currency_id: 1,value: 1	}, {currency_id: 2,	value: 1}] },	id: 3 },{ drop: { cards: [{ amount: 84, id: 35}, {amount: 1, id: 2}, {amount: 629,id: 3}, {amount: 14,	id: 24	}, {amount: 85,	id: 10	}, {amount: 14, id: 15	}], money: [{currency_id: 1,value: 1	}, {currency_id: 2,	value: 1}] },	id: 4 }],money_drop: [{currency_id: 1,value: 1	}, {currency_id: 2,	value: 1}],player_cards: [{amount: 84,	id: 35,level: 1}, {amount: 2,	id: 2,level: 1}, {amount: 629,id: 3,level: 1}, {amount: 14,	id: 24,	level: 1}, {amount: 85,	id: 10,	level: 1}, {amount: 14,	id: 15,	level: 1}],	player_money: [{currency_id: 1,	value: 5629}, {currency_id: 2,	value: 100}]	}}");
    public static JObject jResponseInfo = JObject.Parse(@"{error_code: 0,error_message: ""OK"",server_time: ""2017-05-15T14:01:21.280123"",available_sales: [{offers: [{items: [{amount: 1,pack_id: ""6"",type: ""sphere"",chest_rank_id: 12}, {currency_id: 1,	amount: 1,type: ""money""}, {currency_id: 1,amount: 1,type: ""money""}],	bought: false,	sale_id: 73}, {items: [{	amount: 1,pack_id: ""6"",	type: ""sphere"",chest_rank_id: 12}, {currency_id: 1,	amount: 1,type: ""money""}, {currency_id: 1,amount: 1,type: ""money""}],	bought: false,sale_id: 74	}, {items: [{	amount: 1,pack_id: 3,type: ""sphere"",chest_rank_id: 12	}, {currency_id: 1,amount: 1,type: ""money""	}, {currency_id: 1,amount: 1,type: ""money""}],	bought: false,sale_id: 75}],name: ""test"", active_until: ""2017-05-19T15:33:41.519426""}]}");

    public GameObject specialOfferPrefab;
    public Localizator salesDuration;
    public GridBuilder offersGrid;
    public bool inited = false;
    public List<SpecialOffer> specialOffers = new List<SpecialOffer>();

    public void Init()
    {
        // The sale's end time serves as its key in shownSales; it is added only when missing, so
        // repeated opens add no duplicates.
        if (!SingletonMonoBehaviour<Player>.Instance.cache.shownSales.Contains(SingletonMonoBehaviour<Player>.Instance.sales[0].active_until))
        {
            SingletonMonoBehaviour<Player>.Instance.cache.shownSales.Add(SingletonMonoBehaviour<Player>.Instance.sales[0].active_until);
            SingletonMonoBehaviour<Player>.Instance.SaveCache();
        }
        List<SpecialSale> sls = SingletonMonoBehaviour<Player>.Instance.sales;

        // Offer items are only ever added, never destroyed. New prefabs are created only for
        // offers beyond the existing count, and the grid is rebuilt only then. If a sale has fewer
        // offers than existing items, the extra items are not re-initialized.
        if (specialOffers.Count < sls[0].sales_group.Count)
        {
            for (int i = specialOffers.Count; i < sls[0].sales_group.Count; i++)
            {
                GameObject offerObject = Instantiate(specialOfferPrefab);
                offerObject.transform.SetParent(offersGrid.transform, false);
                SpecialOffer specOffer = offerObject.GetComponent<SpecialOffer>();
                specialOffers.Add(specOffer);
            }
            offersGrid.Build();
        }

        for (int i = 0; i < sls[0].sales_group.Count; i++)
        {
            SaleOffer saleOffer = sls[0].sales_group[i];
            specialOffers[i].Init(saleOffer, i);
        }

        inited = true;

        // Runs after the items receive their offers, because SetPrices reads each item's
        // offer.package_id.
        SetPrices();

        
        TimeSpan timeLeft = sls[0].active_until.Subtract(SingletonMonoBehaviour<ServerTimer>.Instance.CurrentTime);
        double daysLeft = timeLeft.TotalDays;

        // Math.Round on a double rounds halves to even: 2.6 days shows 3, while 2.5 shows 2. The
        // coroutine started below replaces this text with the formatted time string.
        int roundedDaysLeft = (int)Math.Round(daysLeft);
        
        Debug.Log("Days = " + daysLeft + " days = " + roundedDaysLeft);
        salesDuration.Localize(new object[] { roundedDaysLeft });

        StartCoroutine(SalesTimer());
    }

    /// <summary>
    /// Refreshes the countdown once per second of scaled time against server time, and closes the
    /// window once the end time is no longer in the future. If the sale has already ended, the
    /// window closes without a countdown.
    /// </summary>
    IEnumerator SalesTimer()
    {
        while (SingletonMonoBehaviour<Player>.Instance.sales[0].active_until > SingletonMonoBehaviour<ServerTimer>.Instance.CurrentTime)
        {
            TimeSpan expireTime = SingletonMonoBehaviour<Player>.Instance.sales[0].active_until.Subtract(SingletonMonoBehaviour<ServerTimer>.Instance.CurrentTime);
            string timeString = string.Format(SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString(Utils.LocalizationKeyTimeSpan(expireTime)), Utils.LocalizationParamTimeSpan(expireTime));
            salesDuration.Localize(new object[] { timeString });
            yield return new WaitForSeconds(1);
        }
        Close();
    }

    public void SetPrices()
    {
        for (int i = 0; i < specialOffers.Count; i++)
        {
            SpecialOffer so = specialOffers[i];
            Dictionary<string, string> ptb = SingletonMonoBehaviour<Pages>.Instance.GetPage<ShopPage>().productByBundle;
            // An offer whose package is missing from the shop's product map logs an error and
            // keeps its old price text.
            if (ptb.ContainsKey(so.offer.package_id))
            {
                so.priceText.text = ptb[so.offer.package_id];
            }
            else
            {
                Debug.LogError("PRODUCT_NOT_FOUND_"+so.offer.package_id);
            }
        }
    }

    public void BlockBuyButtons(bool block)
    {
        foreach (SpecialOffer so in specialOffers)
        {
            so.BlockBuyButton(block);
        }
    }

    public override void OnClose()
    {
        // Clears the init flag and empties every offer item, including items unused by the last
        // sale.
        inited = false;
        base.OnClose();
        for (int i = 0; i < specialOffers.Count; i++)
        {
            specialOffers[i].Clear();
        }
    }
}
