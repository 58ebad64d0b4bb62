// Stand-in for the game server's replays: POST /api/battle/replay {battle_id} hands out a finished battle's record
// as the client reads a join_battle success: {action_id: "join_battle", battle_id, my_battle_token, battle_actions}.
// The record is what the battle server sent to the watcher (the caller if it fought in that battle, else the first
// player): the first get_battle_state, battle_started, every battle_step and the finish_battle, in that order.
// An unknown or unfinished battle is error 23, as the battle server's join answers it.
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class BattleRecords
    {
        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapPost("/api/battle/replay", async (HttpRequest request) =>
            {
                var body = await GameServer.Body(request);
                var replay = Replay((string)body["battle_id"], (string)body["player_id"]);
                return replay == null ? GameServer.Error(BattleEnds.NotFound, "BATTLE_NOT_FOUND") : Results.Text(replay.ToJsonString(), "application/json");
            });
        }

        /// <summary>The record of a finished battle as the watcher saw it, or null.</summary>
        public static JsonObject Replay(string battleId, string watcherId)
        {
            BattleServer.Room room;
            if (battleId == null || !BattleServer.Rooms.TryGetValue(battleId, out room)) return null;
            lock (room)
            {
                if (!room.Finished) return null;
                var watcher = room.Fighters.FirstOrDefault(f => f.PlayerId != null && f.PlayerId == watcherId) ?? room.Fighters.FirstOrDefault(f => !f.IsBot);
                if (watcher == null) return null;
                var sent = room.Sent.Where(m => m.Key == watcher.Token && m.Value["error_code"] == null).Select(m => m.Value).ToList();
                var state = sent.FirstOrDefault(m => (string)m["action_id"] == "get_battle_state");
                var started = sent.FirstOrDefault(m => (string)m["action_id"] == "battle_started");
                var finish = sent.FirstOrDefault(m => (string)m["action_id"] == "finish_battle");
                if (state == null || started == null || finish == null) return null;
                var actions = new JsonArray(state.DeepClone(), started.DeepClone());
                foreach (var step in sent.Where(m => (string)m["action_id"] == "battle_step"))
                    actions.Add(step.DeepClone());
                actions.Add(finish.DeepClone());
                return new JsonObject
                {
                    ["action_id"] = "join_battle",
                    ["battle_id"] = room.Id,
                    ["my_battle_token"] = watcher.Token,
                    ["battle_actions"] = actions
                };
            }
        }
    }
}
