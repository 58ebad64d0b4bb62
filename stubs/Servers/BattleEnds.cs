// Stand-in for the ways the battle server ends a battle or refuses a message, each with the error code that the client
// handles: 28 a Player battle that no opponent joined in time destroys itself; 77 a battle ended by fair play (POST
// /api/battle/fair_play_end {battle_id} or {player_id}; with neither, the last battle still going); 24 the other player
// left (quit_battle); 23 no such battle on a join, 78 on a rejoin (a known token of a battle that is over); 41, 4 and 132
// a message for a battle that is over (a move, another action, an emote); 30 a move for a turn that is not the battle's.
// A player who gives up (suicide_player) dies in a last battle_step before the finish.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class BattleEnds
    {
        public const int OtherLeft = 24, SelfDestroyed = 28, FairPlay = 77, NotFound = 23, NotFoundOnRejoin = 78,
            MoveForEndedBattle = 41, ActionForEndedBattle = 4, EmoteForEndedBattle = 132, TurnMismatch = 30;

        /// <summary>Seconds that a Player battle waits for its opponent: the balance's join_battle_call_timeout (20 without it).</summary>
        public static int SelfDestroySeconds = BattleServer.Setting("join_battle_call_timeout", 20);

        public static void Map(IEndpointRouteBuilder app)
        {
            app.MapPost("/api/battle/fair_play_end", async (HttpRequest request) =>
            {
                var body = await GameServer.Body(request);
                var id = (string)body["battle_id"];
                var playerId = (string)body["player_id"];
                var room = id != null ? BattleServer.Rooms.GetValueOrDefault(id)
                    : BattleServer.Rooms.Values.Where(r => !r.Finished && (playerId == null || r.Fighters.Any(f => f.PlayerId == playerId)))
                        .OrderByDescending(r => r.TurnStart).FirstOrDefault();
                if (room == null || !EndByFairPlay(room)) return GameServer.Error(NotFound, "BATTLE_NOT_FOUND");
                return Results.Text(new JsonObject { ["battle_id"] = room.Id }.ToJsonString(), "application/json");
            });
        }

        /// <summary>Ends the battle without a result and tells its players so (77).</summary>
        public static bool EndByFairPlay(BattleServer.Room room)
        {
            lock (room)
            {
                if (room.Finished) return false;
                room.Finished = true;
                if (room.Timer != null) room.Timer.Dispose();
                foreach (var f in room.Fighters.Where(f => !f.IsBot))
                    BattleServer.Send(room, f, Error("finish_battle", FairPlay, "BATTLE_ENDED_BY_FAIR_PLAY"));
                return true;
            }
        }

        /// <summary>A Player battle with one side waits for the other; when none comes in time it destroys itself (28).</summary>
        public static void Joined(BattleServer.Room room)
        {
            if (room.Type != BattleServer.PlayerBattle || room.Fighters.Count != 1) return;
            var waiting = room.Fighters[0];
            // The start of the battle replaces this timer with the turn's.
            room.Timer = new Timer(_ =>
            {
                lock (room)
                {
                    if (room.Finished || room.Fighters.Count != 1) return;
                    room.Finished = true;
                    BattleServer.Send(room, waiting, Error("join_battle", SelfDestroyed, "BATTLE_DESTROYED"));
                }
            }, null, SelfDestroySeconds * 1000, Timeout.Infinite);
        }

        public static int NotFoundCode(string battleId, string token)
        {
            BattleServer.Room room;
            return battleId != null && BattleServer.Rooms.TryGetValue(battleId, out room) && room.Fighters.Any(f => f.Token == token) ? NotFoundOnRejoin : NotFound;
        }

        /// <summary>A message for a battle that is over.</summary>
        public static void Over(BattleServer.Room room, BattleServer.Fighter me, string action)
        {
            var code = action == "move_player" ? MoveForEndedBattle : action == "emote_player" ? EmoteForEndedBattle : ActionForEndedBattle;
            BattleServer.Send(room, me, Error(action, code, "CURRENT_BATTLE_NOT_FOUND"));
        }

        public static void Mismatch(BattleServer.Room room, BattleServer.Fighter me, string action)
        {
            BattleServer.Send(room, me, Error(action, TurnMismatch, "TURN_MISMATCH"));
        }

        /// <summary>The other side of a quitting player hears that it left (24) before the finish.</summary>
        public static void Left(BattleServer.Room room, BattleServer.Fighter other)
        {
            if (other != null && !other.IsBot)
                BattleServer.Send(room, other, Error("quit_battle", OtherLeft, "OTHER_PLAYER_LEFT"));
        }

        /// <summary>The player who gives up dies: a battle_step with its death goes to the players before the finish.</summary>
        public static void Suicide(BattleServer.Room room, BattleServer.Fighter me)
        {
            me.Health = 0;
            var death = new JsonObject { ["step_id"] = 31, ["players"] = new JsonArray(new JsonObject { ["token"] = me.Token, ["status"] = "killed" }) };
            foreach (var f in room.Fighters.Where(f => !f.IsBot))
                BattleServer.Send(room, f, new JsonObject { ["action_id"] = "battle_step", ["turn_id"] = room.Turn, ["battle_step_info"] = new JsonArray(death.DeepClone()) });
        }

        public static JsonObject Error(string action, int code, string message)
        {
            return new JsonObject { ["action_id"] = action, ["error_code"] = code, ["error_message"] = message };
        }
    }
}
