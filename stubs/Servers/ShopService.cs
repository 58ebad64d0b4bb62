// Stand-in for the game server's shop API: it credits store purchases to the player kept in
// GameServer.Players and answers with the player (new moneys, cards and sales). Each player gets an
// active sale at register (NewSale) whose offers name the shop's sale products. The receipt is taken as
// the store sends it: its Payload names the product; a transaction already credited answers error 66.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class ShopService
    {
        public const int ProductNotFound = 65;
        public const int AlreadyCommitted = 66;
        public const int GemsCurrency = 2;

        /// <summary>The gem packs and the gems each gives.</summary>
        public static readonly Dictionary<string, int> GemPacks = new Dictionary<string, int>
        {
            ["gems_pack_1"] = 100, ["gems_pack_2"] = 550, ["gems_pack_3"] = 1200
        };

        /// <summary>The transactions already credited.</summary>
        public static readonly ConcurrentDictionary<string, string> Committed = new ConcurrentDictionary<string, string>();

        public static void Map(IEndpointRouteBuilder app)
        {
            GameServer.NewPlayer -= AddSale;
            GameServer.NewPlayer += AddSale;
            app.MapPost("/api/shop/purchase_gems", async (HttpRequest request) => Purchase(await GameServer.Body(request), true, false));
            app.MapPost("/api/shop/purchase_sale", async (HttpRequest request) => Purchase(await GameServer.Body(request), false, true));
            app.MapPost("/api/shop/restore_purchase", async (HttpRequest request) => Purchase(await GameServer.Body(request), true, true));
        }

        static void AddSale(JsonObject player)
        {
            player["player_sales"] = new JsonArray(NewSale());
        }

        /// <summary>A sale active for two days and a quarter, with two offers on the sale products.</summary>
        public static JsonObject NewSale()
        {
            return new JsonObject
            {
                ["active_until"] = DateTime.UtcNow.AddHours(54).ToString("o"),
                ["sales_group"] = new JsonArray(
                    Offer("sale_pack_1", "sale_offer_gems", true, new JsonObject { ["type"] = "money", ["currency_id"] = GemsCurrency, ["amount"] = 500 },
                        new JsonObject { ["type"] = "money", ["currency_id"] = 1, ["amount"] = 2000 }),
                    Offer("sale_pack_2", "sale_offer_cards", false, new JsonObject { ["type"] = "card", ["value"] = 5, ["amount"] = 20 },
                        new JsonObject { ["type"] = "money", ["currency_id"] = GemsCurrency, ["amount"] = 100 }))
            };
        }

        static JsonObject Offer(string packageId, string localeKey, bool disposable, params JsonObject[] items)
        {
            return new JsonObject
            {
                ["payment_points"] = 0, ["payments"] = 0, ["disposable"] = disposable, ["locale_key"] = localeKey,
                ["package_id"] = packageId, ["items"] = new JsonArray(items)
            };
        }

        static IResult Purchase(JsonObject body, bool gems, bool sale)
        {
            var player = GameServer.Player(body);
            if (player == null) return GameServer.Error(GameServer.PlayerNotFound, "PLAYER_NOT_FOUND");
            var transaction = (string)body["transaction_id"];
            var productId = ProductOf((string)body["receipt"]);
            lock (player)
            {
                if (transaction == null || Committed.ContainsKey(transaction)) return GameServer.Error(AlreadyCommitted, "PURCHASE_ALREADY_COMMITTED");
                int amount;
                var offer = sale ? ActiveOffer(player, productId) : null;
                if (gems && productId != null && GemPacks.TryGetValue(productId, out amount))
                    AddMoney(player, GemsCurrency, amount);
                else if (offer != null)
                {
                    foreach (var item in offer["items"].AsArray()) Give(player, item.AsObject());
                    offer["payments"] = (int)offer["payments"] + 1;
                }
                else
                    return GameServer.Error(ProductNotFound, "PRODUCT_NOT_FOUND_" + productId);
                Committed[transaction] = productId;
            }
            return GameServer.Answer(player);
        }

        /// <summary>The product that a Unity receipt names (its Payload's productId), or null.</summary>
        static string ProductOf(string receipt)
        {
            try
            {
                var payload = JsonNode.Parse(receipt)?["Payload"];
                return payload == null ? null : (string)JsonNode.Parse((string)payload)?["productId"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        static JsonObject ActiveOffer(JsonObject player, string productId)
        {
            var sale = player["player_sales"].AsArray().Select(s => s.AsObject())
                .FirstOrDefault(s => DateTime.Parse((string)s["active_until"]).ToUniversalTime() > DateTime.UtcNow);
            return sale?["sales_group"].AsArray().Select(o => o.AsObject())
                .FirstOrDefault(o => (string)o["package_id"] == productId && (!(bool)o["disposable"] || (int)o["payments"] == 0));
        }

        static void Give(JsonObject player, JsonObject item)
        {
            var amount = (int?)item["amount"] ?? 1;
            if ((string)item["type"] == "money")
                AddMoney(player, (int)item["currency_id"], amount);
            else if ((string)item["type"] == "card")
            {
                var cards = player["player_cards"].AsArray();
                var card = cards.Select(c => c.AsObject()).FirstOrDefault(c => (int)c["id"] == (int)item["value"]);
                if (card == null) cards.Add(new JsonObject { ["id"] = (int)item["value"], ["amount"] = amount, ["level"] = 1 });
                else card["amount"] = (int)card["amount"] + amount;
            }
        }

        static void AddMoney(JsonObject player, int currencyId, int amount)
        {
            var moneys = player["player_money"].AsArray();
            var money = moneys.Select(m => m.AsObject()).FirstOrDefault(m => (int)m["currency_id"] == currencyId);
            if (money == null) moneys.Add(GameServer.Money(currencyId, amount));
            else money["value"] = (int)money["value"] + amount;
        }
    }
}
