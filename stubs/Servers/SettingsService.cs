// Stand-in for the game server's account and report API and for the support desk (Helpshift) that
// the settings window reaches: binding social credentials to a player, keeping the reports players
// send, and keeping the support replies to each player (counted by the support SDK stand-in).
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class SettingsService
    {
        /// <summary>The reports players sent, in order.</summary>
        public static readonly ConcurrentQueue<JsonObject> Reports = new ConcurrentQueue<JsonObject>();

        /// <summary>The support desk's replies by user (the player id).</summary>
        public static readonly ConcurrentDictionary<string, List<string>> Replies = new ConcurrentDictionary<string, List<string>>();

        public static void Map(IEndpointRouteBuilder app)
        {
            // A player already bound to the credentials is reported instead of binding them twice.
            app.MapPost("/api/player/bind_credentials", async (HttpRequest request) =>
            {
                var body = await GameServer.Body(request);
                var player = GameServer.Player(body);
                if (player == null) return GameServer.Error(GameServer.PlayerNotFound, "PLAYER_NOT_FOUND");
                var type = (string)body["access_type"];
                var id = (string)body["access_id"];
                var owner = GameServer.Players.Values.FirstOrDefault(p => p != player && (string)p["access_type"] == type && (string)p["access_id"] == id);
                if (owner != null)
                    lock (owner) return Json(new JsonObject { ["success"] = false, ["player_info"] = new JsonObject { ["nickname"] = owner["nickname"]?.DeepClone(), ["level"] = owner["level"]?.DeepClone() } });
                lock (player)
                {
                    player["access_type"] = type;
                    player["access_id"] = id;
                }
                return Json(new JsonObject { ["success"] = true });
            });

            app.MapPost("/api/player/send_report", async (HttpRequest request) =>
            {
                var body = await GameServer.Body(request);
                Reports.Enqueue(body);
                return Json(new JsonObject { ["success"] = true });
            });

            app.MapGet("/api/player/reports", () => Json(new JsonObject { ["reports"] = new JsonArray(Reports.Select(r => r.DeepClone()).ToArray()) }));

            app.MapGet("/support/{user}/replies", (string user) =>
            {
                var replies = Replies.GetOrAdd(user, _ => new List<string>());
                lock (replies) return Json(new JsonObject { ["count"] = replies.Count });
            });

            app.MapPost("/support/{user}/replies", async (string user, HttpRequest request) =>
            {
                var body = await GameServer.Body(request);
                var replies = Replies.GetOrAdd(user, _ => new List<string>());
                lock (replies)
                {
                    replies.Add((string)body["text"] ?? "");
                    return Json(new JsonObject { ["count"] = replies.Count });
                }
            });
        }

        static IResult Json(JsonObject value)
        {
            return Results.Text(value.ToJsonString(), "application/json");
        }
    }
}
