// Stand-in for the game server's quest API: it keeps each player's quest slots in the player's
// object (player_quests). Finished battles advance the quests as each quest says (the balance's
// template 2 "Win {0} battles" counts won battles, template 4 "Play {0} battles" every finished one);
// a claim adds the reward's moneys and empties the slot until its next quest appears; a change swaps
// the quest (free while free daily changes last, then for gems).
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class QuestsService
    {
        public const int QuestNotComplete = 40;
        public const int NoQuestInSlot = 41;
        public const int QuestNotReady = 42;
        public const int NotEnoughGems = 43;

        public const int ChangePriceGems = 5;

        /// <summary>How long an emptied slot waits for its next quest.</summary>
        public static TimeSpan NextQuestDelay = TimeSpan.FromSeconds(30);

        const int WinTemplate = 2;

        /// <summary>The quests the server hands out (the balance's Quests rows): id, template, needed count, difficulty.</summary>
        static readonly int[][] Catalog =
        {
            new[] { 6, 4, 3, 1 },
            new[] { 5, WinTemplate, 2, 2 },
            new[] { 8, 4, 5, 2 },
            new[] { 7, WinTemplate, 4, 3 }
        };

        /// <summary>The moneys of the rank-1 reward by difficulty (the balance's QuestRanksRewards rows).</summary>
        static readonly int[][][] Rewards =
        {
            new[] { new[] { 1, 50 } },
            new[] { new[] { 1, 100 }, new[] { ShopService.GemsCurrency, 2 } },
            new[] { new[] { 1, 150 } }
        };

        static readonly DateTime None = DateTime.MaxValue;

        public static void Map(IEndpointRouteBuilder app)
        {
            GameServer.NewPlayer += player =>
            {
                player["player_quests"] = new JsonArray(Quest(1, Catalog[0]), Quest(2, Catalog[1]), Empty(3, DateTime.UtcNow + NextQuestDelay));
            };

            app.MapPost("/api/quests/get_reward", async (HttpRequest request) => Slot(await GameServer.Body(request), (player, slot) =>
            {
                if (slot["id"] == null) return GameServer.Error(NoQuestInSlot, "NO_QUEST_IN_SLOT");
                if ((int)slot["currentValue"] < (int)slot["neededValue"]) return GameServer.Error(QuestNotComplete, "QUEST_NOT_COMPLETE");
                foreach (var money in Rewards[(int)slot["difficulty"] - 1]) AddMoney(player, money[0], money[1]);
                Replace(player, slot, Empty((int)slot["slotId"], DateTime.UtcNow + NextQuestDelay));
                return null;
            }));

            app.MapPost("/api/quests/change", async (HttpRequest request) => Slot(await GameServer.Body(request), (player, slot) =>
            {
                if (slot["id"] == null) return GameServer.Error(NoQuestInSlot, "NO_QUEST_IN_SLOT");
                var timers = (JsonObject)player["timers_info"];
                if ((int)timers["freeDailyChangeQuests"] > 0) timers["freeDailyChangeQuests"] = (int)timers["freeDailyChangeQuests"] - 1;
                else if (!AddMoney(player, ShopService.GemsCurrency, -ChangePriceGems)) return GameServer.Error(NotEnoughGems, "NOT_ENOUGH_GEMS");
                Replace(player, slot, Quest((int)slot["slotId"], Next(player, (int)slot["id"])));
                return null;
            }));

            app.MapPost("/api/quests/cheat_complete", async (HttpRequest request) => Slot(await GameServer.Body(request), (player, slot) =>
            {
                if (slot["id"] == null) return GameServer.Error(NoQuestInSlot, "NO_QUEST_IN_SLOT");
                slot["currentValue"] = (int)slot["neededValue"];
                return null;
            }));

            app.MapPost("/api/quests/get_new", async (HttpRequest request) => Slot(await GameServer.Body(request), (player, slot) =>
            {
                if (slot["id"] != null) return null;
                if (DateTime.Parse((string)slot["newQuestAppearance"]).ToUniversalTime() > DateTime.UtcNow) return GameServer.Error(QuestNotReady, "QUEST_NOT_READY");
                Replace(player, slot, Quest((int)slot["slotId"], Next(player, 0)));
                return null;
            }));
        }

        /// <summary>Counts a finished battle for the player's quests; the battle server calls it.</summary>
        public static void CountBattle(string playerId, bool won)
        {
            JsonObject player;
            if (!GameServer.Players.TryGetValue(playerId, out player)) return;
            lock (player)
                foreach (JsonObject slot in ((JsonArray)player["player_quests"]).ToList())
                {
                    if (slot["id"] == null) continue;
                    var template = Catalog.First(q => q[0] == (int)slot["id"])[1];
                    if (template == WinTemplate && !won) continue;
                    slot["currentValue"] = Math.Min((int)slot["currentValue"] + 1, (int)slot["neededValue"]);
                }
        }

        /// <summary>Runs the change on the caller's slot, then answers the player's quests, moneys and timers.</summary>
        static IResult Slot(JsonObject body, Func<JsonObject, JsonObject, IResult> change)
        {
            var player = GameServer.Player(body);
            if (player == null) return GameServer.Error(GameServer.PlayerNotFound, "PLAYER_NOT_FOUND");
            lock (player)
            {
                var slotId = (int?)body["slot_id"] ?? 0;
                var slot = ((JsonArray)player["player_quests"]).OfType<JsonObject>().FirstOrDefault(s => (int)s["slotId"] == slotId);
                if (slot == null) return GameServer.Error(NoQuestInSlot, "NO_QUEST_IN_SLOT");
                var error = change(player, slot);
                if (error != null) return error;
                var result = new JsonObject
                {
                    ["player_quests"] = player["player_quests"].DeepClone(),
                    ["player_money"] = player["player_money"].DeepClone(),
                    ["timers_info"] = player["timers_info"].DeepClone()
                };
                return Results.Text(new JsonObject { ["result"] = result, ["server_time"] = DateTime.UtcNow.ToString("o") }.ToJsonString(), "application/json");
            }
        }

        static int[] Next(JsonObject player, int currentId)
        {
            var taken = ((JsonArray)player["player_quests"]).Select(s => (int?)s["id"] ?? 0).ToList();
            return Catalog.FirstOrDefault(q => q[0] != currentId && !taken.Contains(q[0])) ?? Catalog.First(q => q[0] != currentId);
        }

        static void Replace(JsonObject player, JsonObject slot, JsonObject by)
        {
            var quests = (JsonArray)player["player_quests"];
            quests[quests.IndexOf(slot)] = by;
        }

        static bool AddMoney(JsonObject player, int currencyId, int amount)
        {
            var moneys = (JsonArray)player["player_money"];
            var money = moneys.OfType<JsonObject>().FirstOrDefault(m => (int)m["currency_id"] == currencyId);
            var value = (money == null ? 0 : (int)money["value"]) + amount;
            if (value < 0) return false;
            if (money == null) moneys.Add(GameServer.Money(currencyId, value));
            else money["value"] = value;
            return true;
        }

        static JsonObject Quest(int slotId, int[] quest)
        {
            return new JsonObject
            {
                ["slotId"] = slotId, ["id"] = quest[0], ["currentValue"] = 0, ["neededValue"] = quest[2], ["difficulty"] = quest[3],
                ["rewardId"] = 1, ["newQuestAppearance"] = None.ToString("o")
            };
        }

        static JsonObject Empty(int slotId, DateTime appearance)
        {
            return new JsonObject
            {
                ["slotId"] = slotId, ["id"] = null, ["currentValue"] = 0, ["neededValue"] = 0, ["difficulty"] = 0,
                ["rewardId"] = 0, ["newQuestAppearance"] = appearance.ToUniversalTime().ToString("o")
            };
        }
    }
}
