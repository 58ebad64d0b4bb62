// Stand-in for the game's HTTP API server: it keeps players in memory and answers register, login and get_state
// with the player's state in the shape the client reads. Other parts of the API (quests, shop, battles)
// map their own endpoints and work on the same players.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class GameServer
    {
        public const int PlayerNotFound = 3;

        /// <summary>The players by player_id.</summary>
        public static readonly ConcurrentDictionary<string, JsonObject> Players = new ConcurrentDictionary<string, JsonObject>();

        static int s_LastId;

        /// <summary>Called on each new player, so that the other parts of the API add what they keep (quests, sales …).</summary>
        public static event Action<JsonObject> NewPlayer;

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapPost("/api/register", async (HttpRequest request) =>
            {
                var body = await Body(request);
                var player = Create((string)body["access_type"] ?? "unknown", (string)body["access_id"] ?? Guid.NewGuid().ToString("N"));
                return Answer(player);
            });

            app.MapPost("/api/login", async (HttpRequest request) =>
            {
                var body = await Body(request);
                var player = Players.Values.FirstOrDefault(p => (string)p["access_type"] == (string)body["access_type"] && (string)p["access_id"] == (string)body["access_id"]);
                return player == null ? Error(PlayerNotFound, "PLAYER_NOT_FOUND") : Answer(player);
            });

            app.MapPost("/api/player/get_state", async (HttpRequest request) =>
            {
                var player = Player(await Body(request));
                return player == null ? Error(PlayerNotFound, "PLAYER_NOT_FOUND") : Answer(player);
            });
        }

        public static async Task<JsonObject> Body(HttpRequest request)
        {
            return await JsonNode.ParseAsync(request.Body) as JsonObject ?? new JsonObject();
        }

        /// <summary>The player that sent the body (its player_id), or null.</summary>
        public static JsonObject Player(JsonObject body)
        {
            JsonObject player;
            var id = (string)body["player_id"];
            return id != null && Players.TryGetValue(id, out player) ? player : null;
        }

        public static IResult Answer(JsonObject player)
        {
            lock (player) return Results.Text(new JsonObject { ["result"] = player.DeepClone(), ["server_time"] = DateTime.UtcNow.ToString("o") }.ToJsonString(), "application/json");
        }

        public static IResult Error(int code, string message)
        {
            return Results.Text(new JsonObject { ["error_code"] = code, ["error_message"] = message }.ToJsonString(), "application/json");
        }

        static JsonObject Create(string accessType, string accessId)
        {
            var id = Interlocked.Increment(ref s_LastId).ToString();
            var player = new JsonObject
            {
                ["player_id"] = id,
                ["access_type"] = accessType,
                ["access_id"] = accessId,
                ["nickname"] = "Player" + id,
                ["level"] = 1,
                ["player_money"] = new JsonArray(Money(1, 100), Money(ShopService.GemsCurrency, 10)),
                ["player_cards"] = new JsonArray(Card(1), Card(2), Card(3), Card(4)),
                ["player_decks"] = new JsonArray(),
                ["player_quests"] = new JsonArray(),
                ["player_sales"] = new JsonArray(),
                ["self_info"] = new JsonObject { ["finishedTutorMissions"] = new JsonArray(), ["IsNickNameChanged"] = false },
                ["timers_info"] = new JsonObject { ["freeDailyChangeQuests"] = 1 }
            };
            var handler = NewPlayer;
            if (handler != null) handler(player);
            Players[id] = player;
            return player;
        }

        static JsonObject Card(int id)
        {
            return new JsonObject { ["id"] = id, ["amount"] = 1, ["level"] = 1 };
        }

        public static JsonObject Money(int currencyId, int value)
        {
            return new JsonObject { ["currency_id"] = currencyId, ["value"] = value };
        }
    }
}
