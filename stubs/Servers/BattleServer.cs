// Stand-in for the game's battle server (WebSocket at /battle) and the game server's battle endpoints
// (POST /api/battle/join, POST /api/battle/last_info). It keeps battles in memory and answers what the
// client sends, in the shape Battle reads (see the protocol below). A Player battle pairs two clients;
// Bot and Training battles put the server's bot on the other side.
//
// Protocol (every message is one JSON object with "action_id"):
//   client -> server: ready_to_start; move_player {x, y, turn_id}; emote_player {emotion_id};
//                     suicide_player; win_battle; quit_battle.
//   server -> client: get_battle_state (first message of each connection: the join_battle response),
//                     battle_started, move_player (your move is taken), move_performed {token},
//                     battle_step {turn_id, battle_step_info:[{step_id, players…}]}, emotion_appeared {token, emotion_id},
//                     suicide_player, win_battle, quit_battle, finish_battle, save_stats; an error carries error_code
//                     and error_message.
//   cells: every cell of the field as {x, y, item_id} (a BattleItem, 0 = empty); a shift drops column 0, moves the
//   others one column left and appends new_battle_column (item ids by row) as the last column. A static field does not
//   shift: its empty cells get new items face down (generated_cells), which are then shown (opened_cells).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace Servers
{
    public static class BattleServer
    {
        public const int Width = 7, Height = 5, MaxHealth = 100, MoveRange = 2, TurnPeriod = 30, ShiftPeriod = 3;
        public const int BattleNotFound = 23;

        // Battle types and step ids as the client numbers them.
        public const int PlayerBattle = 1, BotBattle = 2, TrainingBattle = 3;
        const int SYNC = 1, SHOW_HIDDEN_CELLS = 2, MOVE = 3, COLLISIONS_AFTER_MOVE = 4, PITFALL = 6, RAGE_POTION = 9, HEAL_CELL = 10, DISPEL = 11,
            EVIL_EYE_CELL = 12, APPLY_EVIL_EYE = 13, CURSE_CELL = 14, APPLY_CURSE = 15, HORSESHOE_CELL = 16, PHEONIX_CELL = 17,
            BUFF_CELL = 18, DEBUFF_CELL = 19, BUFFS_AGAINST_ENEMIES = 22, WEAPON_CELL = 23, DEBUFF_EFFECTS = 26, PRE_WDOTS = 27,
            WDOTS_CELL = 28, POST_WDOTS = 29, DEATH = 31, RESURRECTION = 32, DEACTIVATE = 33, GENERATE_CELLS = 37, SHIFT = 38, COLLISIONS_AFTER_SHIFT = 40;

        // Item ids (BattleItem).
        const int FIREBALL = 1, EXPLOSION = 2, SHURIKEN = 3, HEAL = 4, FIREWALL = 5, SHIELD = 6, VULNERABILITY = 7, PITFALL_TRAP = 8,
            TICKING_BOMB = 9, MIGHT = 10, METEOR = 11, BLIZZARD = 12, PRIZM = 13, STORM = 14, DRAGON_BREATH = 15, EVIL_EYE = 16,
            CURSE_OF_THORNS = 17, BOOMERANG = 18, SLINGSHOT = 19, REFLECTION = 20, PANACEA = 21, DISPELL = 22, BAT = 23, HAMMER = 24,
            MACE = 25, STOMP = 26, ARROW_RAIN = 27, WILD_HERD = 28, HORSESHOE_LUCK = 29, ARMOR = 30, HASTE = 31, FETTERS = 32,
            PHEONIX = 33, MIRROR = 34, TOTEM_RAGE_POTION = 35, POISONOUS_CLOUD = 36, ARROW_BLEED = 37, CROSSBOW = 38,
            THROWING_KNIVES = 39, TRAP_MAGNET = 40;

        /// <summary>Each item's power (damage, heal or buff power) and, for effects, turns it lasts.</summary>
        static readonly Dictionary<int, int[]> Items = new Dictionary<int, int[]>
        {
            [FIREBALL] = new[] { 25, 0 }, [EXPLOSION] = new[] { 20, 0 }, [SHURIKEN] = new[] { 15, 0 }, [HEAL] = new[] { 25, 0 },
            [FIREWALL] = new[] { 20, 0 }, [SHIELD] = new[] { 15, 3 }, [VULNERABILITY] = new[] { 5, 3 }, [PITFALL_TRAP] = new[] { 15, 0 },
            [TICKING_BOMB] = new[] { 30, 2 }, [MIGHT] = new[] { 5, 3 }, [METEOR] = new[] { 30, 0 }, [BLIZZARD] = new[] { 20, 0 },
            [PRIZM] = new[] { 20, 0 }, [STORM] = new[] { 25, 0 }, [DRAGON_BREATH] = new[] { 25, 0 }, [EVIL_EYE] = new[] { 10, 3 },
            [CURSE_OF_THORNS] = new[] { 10, 3 }, [BOOMERANG] = new[] { 20, 0 }, [SLINGSHOT] = new[] { 15, 0 }, [REFLECTION] = new[] { 1, 2 },
            [PANACEA] = new[] { 15, 2 }, [DISPELL] = new[] { 20, 0 }, [BAT] = new[] { 15, 0 }, [HAMMER] = new[] { 25, 0 },
            [MACE] = new[] { 10, 3 }, [STOMP] = new[] { 20, 0 }, [ARROW_RAIN] = new[] { 20, 0 }, [WILD_HERD] = new[] { 25, 0 },
            [HORSESHOE_LUCK] = new[] { 1, 3 }, [ARMOR] = new[] { 10, 3 }, [HASTE] = new[] { 1, 2 }, [FETTERS] = new[] { 1, 2 },
            [PHEONIX] = new[] { 30, 5 }, [MIRROR] = new[] { 0, 0 }, [TOTEM_RAGE_POTION] = new[] { 1, 0 }, [POISONOUS_CLOUD] = new[] { 5, 3 },
            [ARROW_BLEED] = new[] { 5, 3 }, [CROSSBOW] = new[] { 10, 3 }, [THROWING_KNIVES] = new[] { 20, 0 }, [TRAP_MAGNET] = new[] { 10, 3 },
        };

        static readonly int[] DefaultDeck = { FIREBALL, SHURIKEN, HEAL, SHIELD, METEOR, STORM, HAMMER, ARMOR };
        static readonly int[] DeckCards = { SHIELD, REFLECTION, MACE, MIGHT, ARMOR, HORSESHOE_LUCK, HASTE, PANACEA, PHEONIX, ARROW_BLEED };

        public static readonly ConcurrentDictionary<string, Room> Rooms = new ConcurrentDictionary<string, Room>();

        /// <summary>The last finished battle of each player (by player_id), as /api/battle/last_info answers it.</summary>
        public static readonly ConcurrentDictionary<string, JsonObject> LastBattles = new ConcurrentDictionary<string, JsonObject>();

        static readonly Random s_Random = new Random();
        static readonly ConcurrentDictionary<string, int> s_Settings = new ConcurrentDictionary<string, int>();
        static readonly ConcurrentDictionary<int, int> s_Durations = new ConcurrentDictionary<int, int>();
        static int s_NextId;

        /// <summary>One in-memory battle: the field, both fighters and the turn.</summary>
        public class Room
        {
            public string Id;
            public int Type;
            public int EnvId;
            public List<int[]> Pool = new List<int[]>();
            public bool StaticField;
            public int[,] Cells = new int[Width, Height];
            public List<Fighter> Fighters = new List<Fighter>();
            public int Turn;
            public DateTime TurnStart;
            public bool Started, Finished;
            public Timer Timer;
            public Random Random = new Random(s_Random.Next());
            /// <summary>Every message sent, in order, with the token it went to.</summary>
            public List<KeyValuePair<string, JsonObject>> Sent = new List<KeyValuePair<string, JsonObject>>();

            public Fighter Other(Fighter f) { return Fighters.FirstOrDefault(o => o != f); }
        }

        /// <summary>One side of a battle: a player (with its player_id) or the bot.</summary>
        public class Fighter
        {
            public string Token, PlayerId, Nickname;
            public int Level = 1, Rating, FaceId = 1;
            public int X, Y, InitialX, InitialY;
            public int Health = MaxHealth, HealthMax = MaxHealth, MoveRangeNow = MoveRange;
            public int RageCoeff = 2, RageProgress;
            public int LastUsedCard;
            public List<int[]> Deck = new List<int[]>();
            /// <summary>Active effects: id, turns left, power, initial duration.</summary>
            public List<int[]> Effects = new List<int[]>();
            public int[] Move;
            public bool IsBot, Ready;
            public WebSocket Socket;
            /// <summary>The sends to this fighter's socket, chained so that they go out in order.</summary>
            public Task Outgoing = Task.CompletedTask;

            public int[] Effect(int id) { return Effects.FirstOrDefault(e => e[0] == id); }
        }

        public static void Map(IEndpointRouteBuilder app)
        {
            var builder = app as IApplicationBuilder;
            if (builder != null) builder.UseWebSockets();

            app.MapPost("/api/battle/join", async (HttpRequest request) =>
            {
                var body = await GameServer.Body(request);
                var player = GameServer.Player(body);
                if (player == null) return GameServer.Error(GameServer.PlayerNotFound, "PLAYER_NOT_FOUND");
                var type = (int?)body["battle_type"] ?? BotBattle;
                Fighter fighter;
                var room = Join(player, type, (int?)body["battle_env_id"], out fighter);
                var answer = new JsonObject
                {
                    ["battle_id"] = room.Id,
                    ["battle_token"] = fighter.Token,
                    ["battle_server_url"] = "ws://" + request.Host + "/battle"
                };
                lock (player) answer["self_info"] = player["self_info"]?.DeepClone();
                return Results.Text(answer.ToJsonString(), "application/json");
            });

            app.MapPost("/api/battle/last_info", async (HttpRequest request) =>
            {
                var body = await GameServer.Body(request);
                JsonObject last;
                var id = (string)body["player_id"];
                var info = id != null && LastBattles.TryGetValue(id, out last) ? last.DeepClone() : null;
                return Results.Text(new JsonObject { ["last_battle_info"] = info }.ToJsonString(), "application/json");
            });

            app.Map("/battle", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                var socket = await context.WebSockets.AcceptWebSocketAsync();
                await Serve(socket, context.Request.Query["battle_id"], context.Request.Query["token"]);
            });
        }

        /// <summary>Puts the player in a battle: a waiting Player battle of someone else, or a new one.</summary>
        public static Room Join(JsonObject player, int type, int? envId, out Fighter fighter)
        {
            var playerId = (string)player["player_id"];
            if (type == BattleTutorial.Type) envId = envId ?? BattleTutorial.Environment(player);
            Room room = null;
            lock (Rooms)
            {
                if (type == PlayerBattle)
                    room = Rooms.Values.FirstOrDefault(r => r.Type == PlayerBattle && !r.Finished && r.Fighters.Count == 1 && r.Fighters[0].PlayerId != playerId);
                if (room == null)
                {
                    room = NewRoom(type, envId);
                    Rooms[room.Id] = room;
                }
                lock (room)
                {
                    fighter = NewFighter(room, player);
                    room.Fighters.Add(fighter);
                    if (type != PlayerBattle) room.Fighters.Add(NewFighter(room, null));
                    BattleTutorial.SetUp(room, player);
                    // Battle reads a buff's card (and a bleeding's level) from the deck of the side it lands on, so the field's
                    // buff cards are in every deck.
                    foreach (var card in room.Pool.Select(p => p[0]).Where(DeckCards.Contains))
                        foreach (var f in room.Fighters.Where(f => f.Deck.All(d => d[0] != card)))
                            f.Deck.Add(new[] { card, 1 });
                    BattleEnds.Joined(room);
                }
            }
            return room;
        }

        static Room NewRoom(int type, int? envId)
        {
            var room = new Room { Id = "b" + Interlocked.Increment(ref s_NextId) + "_" + Guid.NewGuid().ToString("N").Substring(0, 8), Type = type };
            var envs = Balance("BattleEnvironments");
            var ids = envs == null ? new List<int>() : envs.SelectNodes("//row").Cast<XmlElement>().Select(e => int.Parse(e.GetAttribute("id"))).Where(i => i > 4).ToList();
            room.EnvId = envId ?? (ids.Count > 0 ? ids[room.Random.Next(ids.Count)] : 5);
            var row = envs == null ? null : envs.SelectSingleNode("//row[@id=" + room.EnvId + "]") as XmlElement;
            var pool = row != null ? row.GetAttribute("cards_pool") : string.Join(";", Items.Keys.Select(k => k + ",1"));
            foreach (var entry in pool.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = entry.Split(',');
                room.Pool.Add(new[] { int.Parse(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 1 });
            }
            room.StaticField = room.EnvId == 7 || room.EnvId == 9 || Setting("is_field_static", 0) == 1;
            for (var x = 0; x < Width; x++)
                for (var y = 0; y < Height; y++)
                    room.Cells[x, y] = (x == 0 || x == Width - 1) && y == Height / 2 ? 0 : RandomItem(room);
            return room;
        }

        static Fighter NewFighter(Room room, JsonObject player)
        {
            var left = room.Fighters.Count == 0;
            var f = new Fighter { Token = Guid.NewGuid().ToString("N"), X = left ? 0 : Width - 1, Y = Height / 2 };
            f.InitialX = f.X;
            f.InitialY = f.Y;
            if (player == null)
            {
                f.IsBot = f.Ready = true;
                f.Nickname = "Bot";
                f.FaceId = 2;
                f.Rating = 10;
            }
            else
            {
                lock (player)
                {
                    f.PlayerId = (string)player["player_id"];
                    f.Nickname = (string)player["nickname"];
                    f.Level = (int?)player["level"] ?? 1;
                    f.Rating = (int?)player["rating"] ?? 0;
                    var cards = player["player_cards"] as JsonArray;
                    if (cards != null)
                        foreach (var card in cards.OfType<JsonObject>().Where(c => Items.ContainsKey((int?)c["id"] ?? 0)).Take(8))
                            f.Deck.Add(new[] { (int)card["id"], (int?)card["level"] ?? 1 });
                }
            }
            if (f.Deck.Count == 0) f.Deck.AddRange(DefaultDeck.Select(id => new[] { id, 1 }));
            return f;
        }

        static int RandomItem(Room room)
        {
            if (room.Random.NextDouble() > 0.55 || room.Pool.Count == 0) return 0;
            var roll = room.Random.Next(room.Pool.Sum(p => p[1]));
            foreach (var p in room.Pool)
            {
                if (roll < p[1]) return p[0];
                roll -= p[1];
            }
            return 0;
        }

        /// <summary>The balance's GameSettings value of that key as a number, read once; fallback where it has none.</summary>
        public static int Setting(string key, int fallback)
        {
            return s_Settings.GetOrAdd(key, k =>
            {
                var settings = Balance("GameSettings");
                var row = settings == null ? null : settings.SelectSingleNode("//row[@key='" + k + "']") as XmlElement;
                int value;
                return row != null && int.TryParse(row.GetAttribute("value"), out value) ? value : fallback;
            });
        }

        /// <summary>The balance document of that name from Game/data/balance (BALANCE_DIR overrides), or null.</summary>
        public static XmlDocument Balance(string name)
        {
            var dirs = new List<string>();
            var env = Environment.GetEnvironmentVariable("BALANCE_DIR");
            if (!string.IsNullOrEmpty(env)) dirs.Add(env);
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                    dirs.Add(Path.Combine(dir.FullName, "Game", "data", "balance"));
            var file = dirs.Select(d => Path.Combine(d, name + ".xml")).FirstOrDefault(File.Exists);
            if (file == null) return null;
            var doc = new XmlDocument();
            doc.Load(file);
            return doc;
        }

        // ------------------------------------------------------------------ connection

        static async Task Serve(WebSocket socket, string battleId, string token)
        {
            Room room;
            Fighter me = null;
            if (battleId == null || !Rooms.TryGetValue(battleId, out room) || room.Finished || (me = room.Fighters.FirstOrDefault(f => f.Token == token)) == null)
            {
                var error = new JsonObject { ["action_id"] = "join_battle", ["error_code"] = BattleEnds.NotFoundCode(battleId, token), ["error_message"] = "BATTLE_NOT_FOUND" };
                await SendRaw(socket, error.ToJsonString());
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                return;
            }
            lock (room)
            {
                me.Socket = socket;
                me.Ready = false;
                if (room.Fighters.Count == 2)
                    foreach (var f in room.Fighters.Where(f => f.Socket != null && (f == me || !room.Started && !f.Ready)))
                        Send(room, f, State(room, f));
            }
            await ReceiveTexts(socket, text =>
            {
                var message = JsonNode.Parse(text) as JsonObject;
                if (message != null)
                    lock (room) Handle(room, me, message);
            });
            lock (room)
                if (me.Socket == socket) me.Socket = null;
        }

        /// <summary>Hands on each text message of the socket, whole, until it closes or fails.</summary>
        public static async Task ReceiveTexts(WebSocket socket, Action<string> onText)
        {
            var buffer = new byte[16384];
            var text = new StringBuilder();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                    if (!result.EndOfMessage) continue;
                    onText(text.ToString());
                    text.Clear();
                }
            }
            catch (WebSocketException)
            {
            }
        }

        internal static void Send(Room room, Fighter to, JsonObject message)
        {
            room.Sent.Add(new KeyValuePair<string, JsonObject>(to.Token, message));
            var socket = to.Socket;
            var text = message.ToJsonString();
            if (socket != null) to.Outgoing = to.Outgoing.ContinueWith(_ => SendRaw(socket, text)).Unwrap();
        }

        static async Task SendRaw(WebSocket socket, string text)
        {
            try
            {
                if (socket.State == WebSocketState.Open)
                    await socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception)
            {
            }
        }

        static void Handle(Room room, Fighter me, JsonObject message)
        {
            var action = (string)message["action_id"];
            var other = room.Other(me);
            if (room.Finished) { BattleEnds.Over(room, me, action); return; }
            switch (action)
            {
                case "ready_to_start":
                    me.Ready = true;
                    if (!room.Started && room.Fighters.Count == 2 && room.Fighters.All(f => f.Ready))
                    {
                        room.Started = true;
                        StartTurn(room);
                        foreach (var f in room.Fighters)
                            Send(room, f, TurnMessage(room, "battle_started"));
                    }
                    break;
                case "move_player":
                    var turn = (int?)message["turn_id"];
                    if (room.Started && turn != null && turn != room.Turn) { BattleEnds.Mismatch(room, me, action); break; }
                    if (!room.Started || me.Move != null) break;
                    me.Move = new[] { (int?)message["x"] ?? me.X, (int?)message["y"] ?? me.Y };
                    if (room.Type == PlayerBattle)
                    {
                        Send(room, me, new JsonObject { ["action_id"] = "move_player", ["turn_id"] = room.Turn });
                        Send(room, other, new JsonObject { ["action_id"] = "move_performed", ["token"] = me.Token, ["turn_id"] = room.Turn });
                    }
                    if (room.Fighters.All(f => f.Move != null || f.IsBot)) Resolve(room);
                    break;
                case "emote_player":
                    var emotion = (int?)message["emotion_id"] ?? 1;
                    if (!other.IsBot) Send(room, other, new JsonObject { ["action_id"] = "emotion_appeared", ["token"] = me.Token, ["emotion_id"] = emotion });
                    else if (room.Type == TrainingBattle)
                    {
                        var answer = room.Random.Next(1, 10);
                        Task.Delay(1000).ContinueWith(_ =>
                        {
                            lock (room)
                                if (!room.Finished) Send(room, me, new JsonObject { ["action_id"] = "emotion_appeared", ["token"] = other.Token, ["emotion_id"] = answer });
                        });
                    }
                    break;
                case "suicide_player":
                case "quit_battle":
                case "win_battle":
                    Send(room, me, new JsonObject { ["action_id"] = action, ["turn_id"] = room.Turn });
                    if (action == "quit_battle") BattleEnds.Left(room, other);
                    if (action == "suicide_player") BattleEnds.Suicide(room, me);
                    Finish(room, action == "win_battle" ? me : other, action.Replace("_player", "").Replace("_battle", ""));
                    break;
            }
        }

        static void StartTurn(Room room)
        {
            room.TurnStart = DateTime.UtcNow;
            var turn = room.Turn;
            if (room.Timer != null) room.Timer.Dispose();
            room.Timer = new Timer(_ =>
            {
                lock (room)
                    if (!room.Finished && room.Turn == turn) Resolve(room);
            }, null, (TurnPeriod + 2) * 1000, Timeout.Infinite);
        }

        /// <summary>A message with the turn; the turn's start and period only once the battle has started.</summary>
        static JsonObject TurnMessage(Room room, string action)
        {
            var message = new JsonObject { ["action_id"] = action, ["turn_id"] = room.Turn };
            if (room.Started)
            {
                message["turn_start_time"] = room.TurnStart.ToString("o");
                message["turn_period"] = TurnPeriod;
            }
            return message;
        }

        /// <summary>get_battle_state for that fighter: the room, the field and both persons.</summary>
        public static JsonObject State(Room room, Fighter me)
        {
            var state = TurnMessage(room, "get_battle_state");
            state["room_status"] = room.Started ? "active" : "waiting";
            state["is_enemy_cards_active"] = false;
            state["battle_env_id"] = room.EnvId;
            state["battle_type"] = room.Type;
            state["cells"] = Cells(room);
            var players = new JsonArray();
            foreach (var f in room.Fighters)
            {
                var p = new JsonObject
                {
                    ["token"] = f.Token,
                    ["initial_x"] = f.X,
                    ["initial_y"] = f.Y,
                    ["x"] = f.X,
                    ["y"] = f.Y,
                    ["is_moved"] = f.Move != null,
                    ["personalization"] = new JsonObject { ["face_id"] = f.FaceId, ["skin_id"] = 1, ["nickname"] = f.Nickname, ["body"] = new JsonObject { ["head"] = 0 } },
                    ["deck"] = new JsonArray(f.Deck.Select(d => (JsonNode)new JsonObject { ["card_id"] = d[0], ["level"] = d[1] }).ToArray()),
                    ["health_max"] = f.HealthMax,
                    ["health"] = f.Health,
                    ["level"] = f.Level,
                    ["move_range"] = f.MoveRangeNow,
                    ["rage_coeff"] = f.RageCoeff,
                    ["rage_progress"] = f.RageProgress,
                    ["rating"] = f.Rating,
                    ["clan_info"] = new JsonObject(),
                    ["last_used_card_id"] = f.LastUsedCard > 0 ? f.LastUsedCard : (int?)null,
                    ["effects"] = new JsonArray(f.Effects.Select(e => (JsonNode)EffectJson(e, f)).ToArray())
                };
                if (f == me && f.Move != null) p["move_position"] = new JsonObject { ["x"] = f.Move[0], ["y"] = f.Move[1] };
                players.Add(p);
            }
            state["players"] = players;
            return state;
        }

        static JsonArray Cells(Room room)
        {
            return new JsonArray(AllCells().Select(c => (JsonNode)new JsonObject { ["x"] = c[0], ["y"] = c[1], ["item_id"] = room.Cells[c[0], c[1]] }).ToArray());
        }

        static JsonObject EffectJson(int[] e, Fighter f)
        {
            var json = new JsonObject { ["id"] = e[0], ["duration"] = e[1], ["power"] = e[2], ["initial_duration"] = e[3], ["by_card_id"] = e[0], ["scope"] = 0 };
            if (e[0] == HASTE || e[0] == FETTERS) json["move_range"] = f.MoveRangeNow;
            return json;
        }

        // ------------------------------------------------------------------ finish

        /// <summary>Ends the battle: finish_battle then save_stats to each side; winner null is a draw.</summary>
        public static void Finish(Room room, Fighter winner, string reason)
        {
            if (room.Finished) return;
            room.Finished = true;
            if (room.Timer != null) room.Timer.Dispose();
            BattleTutorial.Finished(room, winner);
            foreach (var f in room.Fighters)
            {
                var result = winner == null ? "draw" : winner == f ? "win" : "lose";
                var ratingChange = room.Type == TrainingBattle || winner == null ? 0 : result == "win" ? 10 : -10;
                var money = result == "win" ? 10 : 0;
                var finish = new JsonObject
                {
                    ["action_id"] = "finish_battle",
                    ["turn_id"] = room.Turn,
                    ["reason"] = reason,
                    ["winner_token"] = winner == null ? null : winner.Token,
                    ["result"] = result,
                    ["rating_change"] = ratingChange,
                    ["money_reward"] = money,
                    ["chest_slot_id"] = -1,
                    ["players"] = new JsonArray(room.Fighters.Select(o => (JsonNode)new JsonObject
                    {
                        ["token"] = o.Token,
                        ["nickname"] = o.Nickname,
                        ["result"] = winner == null ? "draw" : winner == o ? "win" : "lose",
                        ["rating"] = o.Rating,
                        ["rating_change"] = room.Type == TrainingBattle || winner == null ? 0 : winner == o ? 10 : -10,
                        ["money"] = winner == o ? 10 : 0
                    }).ToArray())
                };
                if (f.IsBot) continue;
                Send(room, f, finish);
                JsonObject player;
                if (f.PlayerId != null && GameServer.Players.TryGetValue(f.PlayerId, out player)) Save(room, f, player, result, ratingChange, money, finish);
                // save_stats tells the client that the battle's rewards and quest counts are stored.
                Send(room, f, new JsonObject { ["action_id"] = "save_stats", ["turn_id"] = room.Turn });
            }
        }

        /// <summary>Stores the battle's rating, gold, quest counts and last-battle record for the player.</summary>
        static void Save(Room room, Fighter f, JsonObject player, string result, int ratingChange, int money, JsonObject finish)
        {
            lock (player)
            {
                player["rating"] = ((int?)player["rating"] ?? 0) + ratingChange;
                var gold = (player["player_money"] as JsonArray)?.OfType<JsonObject>().FirstOrDefault(m => (int?)m["currency_id"] == 1);
                if (gold != null) gold["value"] = ((int?)gold["value"] ?? 0) + money;
            }
            QuestsService.CountBattle(f.PlayerId, result == "win");
            LastBattles[f.PlayerId] = new JsonObject
            {
                ["battle_id"] = room.Id,
                ["me"] = new JsonObject { ["token"] = f.Token },
                ["battle_type"] = room.Type,
                ["turn_id"] = room.Turn,
                ["finish_battle_info"] = finish.DeepClone()
            };
        }

        // ------------------------------------------------------------------ turn

        /// <summary>Plays one turn from both moves and sends the battle_step; a fallen side ends the battle.</summary>
        public static void Resolve(Room room)
        {
            var a = room.Fighters[0];
            var b = room.Fighters[1];
            foreach (var f in room.Fighters.Where(f => f.Move == null || !Reachable(room, f, f.Move)))
                f.Move = f.IsBot && f.Move == null ? BotMove(room, f) : new[] { f.X, f.Y };
            var steps = new JsonArray
            {
                Step(SYNC, room.Fighters.Select(f => new JsonObject { ["token"] = f.Token, ["health"] = f.Health, ["health_max"] = f.HealthMax }))
            };
            var from = room.Fighters.ToDictionary(f => f, f => new[] { f.X, f.Y });
            var movers = room.Fighters.Where(f => f.Move[0] != f.X || f.Move[1] != f.Y).ToList();
            if (movers.Count > 0)
                steps.Add(Step(MOVE, movers.Select(f => Position(f, f.Move))));
            foreach (var f in room.Fighters) { f.X = f.Move[0]; f.Y = f.Move[1]; }
            var landed = new List<Fighter>(movers);
            if (a.X == b.X && a.Y == b.Y)
            {
                // Both on one cell: who stayed keeps it; of two movers the one with more rage does, equal rage sends both back.
                var keeper = movers.Count == 1 ? room.Fighters.First(f => !movers.Contains(f))
                    : a.RageProgress > b.RageProgress ? a : b.RageProgress > a.RageProgress ? b : null;
                foreach (var f in room.Fighters.Where(f => f != keeper))
                {
                    f.X = from[f][0];
                    f.Y = from[f][1];
                    landed.Remove(f);
                }
                steps.Add(Step(COLLISIONS_AFTER_MOVE, room.Fighters.Select(f => Position(f, new[] { f.X, f.Y }))));
            }

            var actions = new List<KeyValuePair<int, Func<JsonObject>>>();
            var old = room.Fighters.ToDictionary(f => f, f => f.Effects.ToList());
            foreach (var f in landed)
                Land(room, f, actions);
            foreach (var f in room.Fighters)
                Ongoing(room, f, old[f], actions);
            foreach (var group in actions.OrderBy(p => p.Key).GroupBy(p => p.Key))
            {
                var players = group.Select(p => p.Value()).Where(p => p != null).ToList();
                if (players.Count > 0)
                    steps.Add(Step(group.Key, Merge(players)));
            }

            var dead = Deaths(room, steps, DEATH, RESURRECTION);
            if (dead.Count == 0)
            {
                Deactivate(room, steps);
                room.Turn++;
                if (room.Turn % ShiftPeriod == 0)
                {
                    if (room.StaticField) Refill(room, steps);
                    else Shift(room, steps);
                }
            }
            else room.Turn++;
            foreach (var f in room.Fighters) f.Move = null;
            StartTurn(room);
            foreach (var f in room.Fighters.Where(f => !f.IsBot))
            {
                var message = TurnMessage(room, "battle_step");
                message["battle_step_info"] = steps.DeepClone();
                Send(room, f, message);
            }
            if (dead.Count > 0)
                Finish(room, dead.Count == 2 ? null : room.Other(dead[0]), "death");
        }

        static bool Reachable(Room room, Fighter f, int[] to)
        {
            return to[0] >= 0 && to[0] < Width && to[1] >= 0 && to[1] < Height
                && Math.Max(Math.Abs(to[0] - f.X), Math.Abs(to[1] - f.Y)) <= f.MoveRangeNow;
        }

        /// <summary>The bot goes to a reachable cell with an item if there is one, otherwise to any reachable cell.</summary>
        static int[] BotMove(Room room, Fighter bot)
        {
            var other = room.Other(bot);
            var cells = new List<int[]>();
            for (var x = 0; x < Width; x++)
                for (var y = 0; y < Height; y++)
                    if ((x != bot.X || y != bot.Y) && (x != other.X || y != other.Y) && Reachable(room, bot, new[] { x, y }))
                        cells.Add(new[] { x, y });
            var withItems = cells.Where(c => room.Cells[c[0], c[1]] != 0).ToList();
            var choice = withItems.Count > 0 ? withItems : cells;
            return choice.Count > 0 ? choice[room.Random.Next(choice.Count)] : new[] { bot.X, bot.Y };
        }

        static JsonObject Step(int stepId, IEnumerable<JsonObject> players)
        {
            return new JsonObject { ["step_id"] = stepId, ["players"] = new JsonArray(players.Select(p => (JsonNode)p).ToArray()) };
        }

        static JsonObject Position(Fighter f, int[] at)
        {
            return new JsonObject { ["token"] = f.Token, ["x"] = at[0], ["y"] = at[1] };
        }

        /// <summary>Joins entries of one person in one step into one entry with all its influences.</summary>
        static IEnumerable<JsonObject> Merge(List<JsonObject> players)
        {
            var merged = new List<JsonObject>();
            foreach (var p in players)
            {
                var same = merged.FirstOrDefault(m => (string)m["token"] == (string)p["token"] && m["influences"] != null && p["influences"] != null);
                if (same == null) merged.Add(p);
                else foreach (var i in ((JsonArray)p["influences"]).ToList()) { ((JsonArray)p["influences"]).Remove(i); ((JsonArray)same["influences"]).Add(i); }
            }
            return merged;
        }

        // ------------------------------------------------------------------ items

        /// <summary>What the item on the cell where the fighter landed does; the item is used up.</summary>
        static void Land(Room room, Fighter f, List<KeyValuePair<int, Func<JsonObject>>> actions)
        {
            var item = room.Cells[f.X, f.Y];
            var enemy = room.Other(f);
            if (item == 0)
            {
                if (f.Effect(CURSE_OF_THORNS) != null)
                    actions.Add(Act(APPLY_CURSE, () => Entry(f, Influence(CURSE_OF_THORNS, Epicenter(f.X, f.Y, Damage(room, null, f, Power(CURSE_OF_THORNS)))))));
                return;
            }
            if (f.Effect(EVIL_EYE) != null)
            {
                room.Cells[f.X, f.Y] = 0;
                actions.Add(Act(APPLY_EVIL_EYE, () => Entry(f, Influence(EVIL_EYE, Epicenter(f.X, f.Y, Damage(room, null, f, Power(EVIL_EYE)))))));
                return;
            }
            var underMirror = false;
            if (item == MIRROR)
            {
                if (f.LastUsedCard == 0) return;
                underMirror = true;
                item = f.LastUsedCard;
            }
            room.Cells[f.X, f.Y] = 0;
            if (item == TOTEM_RAGE_POTION)
            {
                actions.Add(Act(RAGE_POTION, () =>
                {
                    f.RageProgress = Math.Min(RageMax(), f.RageProgress + 1);
                    return new JsonObject { ["token"] = f.Token, ["rage_coeff"] = f.RageCoeff, ["rage_progress"] = f.RageProgress };
                }));
                return;
            }
            var step = StepOf(item);
            actions.Add(Act(step, () =>
            {
                if (item != PITFALL_TRAP) f.LastUsedCard = item;
                JsonObject rage = null;
                var coeff = 1;
                if (f.RageProgress >= RageMax() && Damaging(item))
                {
                    coeff = f.RageCoeff;
                    f.RageCoeff++;
                    f.RageProgress = 0;
                    rage = new JsonObject { ["rage_coeff"] = f.RageCoeff, ["rage_progress"] = 0 };
                }
                var influence = Cast(room, f, enemy, item, Power(item) * coeff);
                if (rage != null) influence["rage_upgrade"] = rage;
                if (underMirror) influence["under_mirror"] = true;
                return Entry(f, influence);
            }));
        }

        static KeyValuePair<int, Func<JsonObject>> Act(int step, Func<JsonObject> entry)
        {
            return new KeyValuePair<int, Func<JsonObject>>(step, entry);
        }

        static int StepOf(int item)
        {
            switch (item)
            {
                case PITFALL_TRAP: return PITFALL;
                case HEAL: case PANACEA: return HEAL_CELL;
                case DISPELL: return DISPEL;
                case EVIL_EYE: return EVIL_EYE_CELL;
                case CURSE_OF_THORNS: return CURSE_CELL;
                case HORSESHOE_LUCK: return HORSESHOE_CELL;
                case PHEONIX: return PHEONIX_CELL;
                case SHIELD: case REFLECTION: case MIGHT: case ARMOR: case HASTE: case MACE: case CROSSBOW: return BUFF_CELL;
                case FETTERS: case VULNERABILITY: case TICKING_BOMB: return DEBUFF_CELL;
                case POISONOUS_CLOUD: case ARROW_BLEED: case TRAP_MAGNET: return WDOTS_CELL;
                default: return WEAPON_CELL;
            }
        }

        static bool Damaging(int item)
        {
            var step = StepOf(item);
            return step == WEAPON_CELL || step == DISPEL || step == WDOTS_CELL;
        }

        static int Power(int item)
        {
            int[] entry;
            return Items.TryGetValue(item, out entry) ? entry[0] : 10;
        }

        /// <summary>The item's level-1 duration in the balance's Cards, read once.</summary>
        static int Duration(int item)
        {
            return s_Durations.GetOrAdd(item, id =>
            {
                var cards = Balance("Cards");
                var sub = cards == null ? null : cards.SelectSingleNode("//row[@id=" + id + "]/subrow[@level=1]") as XmlElement;
                int turns;
                return sub != null && int.TryParse(sub.GetAttribute("duration"), out turns) ? turns : Items.ContainsKey(id) ? Math.Max(1, Items[id][1]) : 2;
            });
        }

        static int RageMax()
        {
            return Setting("rage_max_value", 3);
        }

        /// <summary>The influence of the item that f used: its epicenters with the targets each one hits.</summary>
        static JsonObject Cast(Room room, Fighter f, Fighter enemy, int item, int power)
        {
            var foe = new[] { enemy.X, enemy.Y };
            var distance = Math.Max(Math.Abs(f.X - enemy.X), Math.Abs(f.Y - enemy.Y));
            switch (item)
            {
                case PITFALL_TRAP:
                    return Influence(item, Epicenter(f.X, f.Y, Damage(room, null, f, power)));
                case HEAL:
                    return Influence(item, Epicenter(f.X, f.Y, Heal(f, power)));
                case PANACEA:
                    return Influence(item, Epicenter(f.X, f.Y, AddEffect(Heal(f, power), f, item)));
                case SHIELD: case REFLECTION: case MIGHT: case ARMOR: case HASTE: case MACE: case CROSSBOW: case HORSESHOE_LUCK: case PHEONIX:
                    return Influence(item, Epicenter(f.X, f.Y, AddEffect(Target(f), f, item)));
                case FETTERS: case VULNERABILITY: case TICKING_BOMB: case EVIL_EYE: case CURSE_OF_THORNS:
                    return Influence(item, Epicenter(foe[0], foe[1], AddEffect(Target(enemy), enemy, item)));
                case POISONOUS_CLOUD: case ARROW_BLEED: case TRAP_MAGNET:
                    return Influence(item, Epicenter(foe[0], foe[1], AddEffect(Damage(room, f, enemy, power), enemy, item)));
                case EXPLOSION: case BLIZZARD: case DISPELL:
                    var scope = 2;
                    var hit = distance >= 1 && distance <= scope;
                    var epicenter = Epicenter(f.X, f.Y, hit ? Damage(room, f, enemy, power) : null);
                    epicenter["scope"] = scope;
                    return Influence(item, epicenter);
                case FIREWALL: case ARROW_RAIN:
                    var firstColumn = Math.Max(0, Math.Min(Width - 3, enemy.X - 1));
                    var wall = Epicenter(foe[0], foe[1], enemy.X == f.X && enemy.Y == f.Y ? null : Damage(room, f, enemy, power));
                    wall["scope"] = 1;
                    wall["columns"] = new JsonArray(firstColumn, firstColumn + 1, firstColumn + 2);
                    return Influence(item, wall);
                case DRAGON_BREATH: case WILD_HERD:
                    var rows = item == WILD_HERD ? new[] { enemy.Y } : Enumerable.Range(enemy.Y - 1, 3).Where(y => y >= 0 && y < Height).ToArray();
                    var breath = Epicenter(foe[0], foe[1], Damage(room, f, enemy, power));
                    breath["rows"] = new JsonArray(rows.Select(r => (JsonNode)r).ToArray());
                    return Influence(item, breath);
                case PRIZM:
                    var prism = Epicenter(foe[0], foe[1], Damage(room, f, enemy, power));
                    var destroyed = new JsonArray();
                    foreach (var c in Around(enemy.X, enemy.Y).Where(c => room.Cells[c[0], c[1]] != 0 && (c[0] != f.X || c[1] != f.Y)).Take(2))
                    {
                        room.Cells[c[0], c[1]] = 0;
                        destroyed.Add(new JsonArray(c[0], c[1]));
                    }
                    prism["destroyed_cells"] = destroyed;
                    return Influence(item, prism);
                case STOMP:
                    var stomp = Influence(item, Epicenter(f.X, f.Y, distance == 1 ? Damage(room, f, enemy, power) : null));
                    foreach (var c in Around(f.X, f.Y).Where(c => room.Cells[c[0], c[1]] != 0 && (c[0] != enemy.X || c[1] != enemy.Y)).Take(2))
                    {
                        room.Cells[c[0], c[1]] = 0;
                        var boot = new JsonObject { ["coords"] = new JsonArray(c[0], c[1]), ["targets"] = new JsonArray() };
                        ((JsonArray)stomp["epicenters"]).Add(boot);
                    }
                    return stomp;
                case BAT:
                    var bite = Damage(room, f, enemy, power);
                    var heal = Math.Min(10, f.HealthMax - f.Health);
                    f.Health += heal;
                    AddCorrect(bite, BAT, heal, f.Token);
                    return Influence(item, Epicenter(foe[0], foe[1], bite));
                default:
                    return Influence(item, Epicenter(foe[0], foe[1], Damage(room, f, enemy, power)));
            }
        }

        /// <summary>What lasting effects do this turn: mace and crossbow hit, dots tick, a bomb runs out, a magnet pulls.</summary>
        static void Ongoing(Room room, Fighter f, List<int[]> effects, List<KeyValuePair<int, Func<JsonObject>>> actions)
        {
            var enemy = room.Other(f);
            foreach (var e in effects)
            {
                var id = e[0];
                if (id == MACE || id == CROSSBOW)
                    actions.Add(Act(BUFFS_AGAINST_ENEMIES, () => Entry(f, Influence(id, Epicenter(enemy.X, enemy.Y, Damage(room, f, enemy, e[2]))))));
                else if (id == POISONOUS_CLOUD || id == ARROW_BLEED)
                    actions.Add(Act(PRE_WDOTS, () => Entry(f, Influence(id, Epicenter(f.X, f.Y, Damage(room, null, f, e[2]))))));
                else if (id == TICKING_BOMB && e[1] <= 1)
                    actions.Add(Act(DEBUFF_EFFECTS, () => Entry(f, Influence(id, Epicenter(f.X, f.Y, Damage(room, null, f, Power(TICKING_BOMB)))))));
                else if (id == TRAP_MAGNET)
                    actions.Add(Act(POST_WDOTS, () =>
                    {
                        var cell = Around(f.X, f.Y).Concat(AllCells()).FirstOrDefault(c => room.Cells[c[0], c[1]] != 0 && room.Fighters.All(o => o.X != c[0] || o.Y != c[1]));
                        if (cell == null) return null;
                        room.Cells[cell[0], cell[1]] = 0;
                        return Entry(f, Influence(id, Epicenter(cell[0], cell[1], Damage(room, null, f, e[2]))));
                    }));
            }
        }

        static IEnumerable<int[]> Around(int x, int y)
        {
            for (var dx = -1; dx <= 1; dx++)
                for (var dy = -1; dy <= 1; dy++)
                    if ((dx != 0 || dy != 0) && x + dx >= 0 && x + dx < Width && y + dy >= 0 && y + dy < Height)
                        yield return new[] { x + dx, y + dy };
        }

        static IEnumerable<int[]> AllCells()
        {
            for (var x = 0; x < Width; x++)
                for (var y = 0; y < Height; y++)
                    yield return new[] { x, y };
        }

        static JsonObject Entry(Fighter f, JsonObject influence)
        {
            return new JsonObject { ["token"] = f.Token, ["influences"] = new JsonArray(influence) };
        }

        static JsonObject Influence(int item, JsonObject epicenter)
        {
            return new JsonObject { ["id"] = item, ["epicenters"] = new JsonArray(epicenter) };
        }

        static JsonObject Epicenter(int x, int y, JsonObject target)
        {
            var targets = new JsonArray();
            if (target != null) targets.Add(target);
            return new JsonObject { ["coords"] = new JsonArray(x, y), ["targets"] = targets };
        }

        static JsonObject Target(Fighter f)
        {
            return new JsonObject { ["token"] = f.Token };
        }

        static JsonObject Heal(Fighter f, int power)
        {
            var delta = Math.Min(power, f.HealthMax - f.Health);
            f.Health += delta;
            var target = Target(f);
            target["health_changes"] = new JsonObject { ["delta"] = delta };
            return target;
        }

        /// <summary>Hits the target: might and vulnerability add, shield and armor block, reflection sends it back.</summary>
        static JsonObject Damage(Room room, Fighter attacker, Fighter target, int power)
        {
            var json = Target(target);
            var damage = power;
            json["health_changes"] = new JsonObject { ["delta"] = 0 };
            int[] e;
            if (attacker != null && (e = attacker.Effect(MIGHT)) != null) { damage += e[2]; AddCorrect(json, MIGHT, e[2], null); }
            if ((e = target.Effect(VULNERABILITY)) != null) { damage += e[2]; AddCorrect(json, VULNERABILITY, e[2], null); }
            foreach (var block in new[] { SHIELD, ARMOR })
                if ((e = target.Effect(block)) != null)
                {
                    var blocked = Math.Min(damage, e[2]);
                    damage -= blocked;
                    AddCorrect(json, block, blocked, null);
                }
            if (attacker != null && damage > 0 && target.Effect(REFLECTION) != null)
            {
                AddCorrect(json, REFLECTION, damage, attacker.Token);
                attacker.Health -= damage;
                damage = 0;
            }
            damage = BattleTutorial.Spare(target, damage);
            target.Health -= damage;
            json["health_changes"]["delta"] = -damage;
            return json;
        }

        static void AddCorrect(JsonObject target, int id, int value, string token)
        {
            var changes = (JsonObject)target["health_changes"];
            var corrects = changes["corrects"] as JsonArray;
            if (corrects == null) changes["corrects"] = corrects = new JsonArray();
            var correct = new JsonObject { ["id"] = id, ["value"] = value };
            if (token != null) correct["token"] = token;
            corrects.Add(correct);
        }

        /// <summary>Puts the item's effect on the fighter (renewing one it has) and lists it in the target.</summary>
        static JsonObject AddEffect(JsonObject target, Fighter f, int item)
        {
            var turns = Duration(item);
            f.Effects.RemoveAll(x => x[0] == item);
            var effect = new[] { item, turns, Power(item), turns };
            f.Effects.Add(effect);
            if (item == HASTE || item == FETTERS) f.MoveRangeNow = MoveRangeOf(f);
            target["effects"] = new JsonArray(EffectJson(effect, f));
            if (item == HASTE || item == FETTERS) target["move_range"] = f.MoveRangeNow;
            return target;
        }

        static int MoveRangeOf(Fighter f)
        {
            return Math.Max(1, MoveRange + (f.Effect(HASTE) != null ? 1 : 0) - (f.Effect(FETTERS) != null ? 1 : 0));
        }

        // ------------------------------------------------------------------ end of turn

        /// <summary>Fallen fighters: a phoenix brings one back, the others are killed. Returns the killed.</summary>
        static List<Fighter> Deaths(Room room, JsonArray steps, int deathStep, int resurrectionStep)
        {
            var fallen = room.Fighters.Where(f => f.Health <= 0).ToList();
            var revived = fallen.Where(f => f.Effect(PHEONIX) != null).ToList();
            if (revived.Count > 0)
                steps.Add(Step(resurrectionStep, revived.Select(f =>
                {
                    f.Effects.RemoveAll(e => e[0] == PHEONIX);
                    f.Health = Power(PHEONIX);
                    return new JsonObject
                    {
                        ["token"] = f.Token, ["health"] = f.Health, ["move_range"] = f.MoveRangeNow, ["rage_coeff"] = f.RageCoeff,
                        ["rage_progress"] = f.RageProgress, ["deactivated_effects"] = new JsonArray(PHEONIX)
                    };
                })));
            var dead = fallen.Except(revived).ToList();
            if (dead.Count > 0)
                steps.Add(Step(deathStep, dead.Select(f => new JsonObject { ["token"] = f.Token, ["status"] = "killed" })));
            return dead;
        }

        /// <summary>Each effect loses a turn, as the client counts its buffs down after each step; those that run out are taken off.</summary>
        static void Deactivate(Room room, JsonArray steps)
        {
            var entries = new List<JsonObject>();
            foreach (var f in room.Fighters)
            {
                var ended = new JsonArray();
                foreach (var e in f.Effects.ToList())
                {
                    if (--e[1] > 0) continue;
                    f.Effects.Remove(e);
                    ended.Add(e[0]);
                }
                if (ended.Count == 0) continue;
                f.MoveRangeNow = MoveRangeOf(f);
                entries.Add(new JsonObject { ["token"] = f.Token, ["deactivated_effects"] = ended, ["move_range"] = f.MoveRangeNow });
            }
            if (entries.Count > 0) steps.Add(Step(DEACTIVATE, entries));
        }

        /// <summary>A static field's empty cells that nobody stands on get new items, put face down and then shown.</summary>
        static void Refill(Room room, JsonArray steps)
        {
            var cells = new JsonArray();
            for (var x = 0; x < Width; x++)
                for (var y = 0; y < Height; y++)
                    if (room.Cells[x, y] == 0 && !room.Fighters.Any(f => f.X == x && f.Y == y) && (room.Cells[x, y] = RandomItem(room)) != 0)
                        cells.Add(new JsonObject { ["x"] = x, ["y"] = y, ["item_id"] = room.Cells[x, y] });
            if (cells.Count == 0) return;
            steps.Add(new JsonObject { ["step_id"] = GENERATE_CELLS, ["generated_cells"] = cells.DeepClone() });
            steps.Add(new JsonObject { ["step_id"] = SHOW_HIDDEN_CELLS, ["opened_cells"] = cells });
        }

        /// <summary>The field moves one column left: column 0 goes, a new last column comes; who stood on column 0 stays there.</summary>
        static void Shift(Room room, JsonArray steps)
        {
            var column = new JsonArray();
            for (var x = 0; x < Width - 1; x++)
                for (var y = 0; y < Height; y++)
                    room.Cells[x, y] = room.Cells[x + 1, y];
            for (var y = 0; y < Height; y++)
            {
                room.Cells[Width - 1, y] = RandomItem(room);
                column.Add(room.Cells[Width - 1, y]);
            }
            steps.Add(new JsonObject { ["step_id"] = SHIFT, ["new_battle_column"] = column });
            var stayed = room.Fighters.Where(f => f.X == 0).ToList();
            foreach (var f in room.Fighters) f.X = Math.Max(0, f.X - 1);
            var a = room.Fighters[0];
            var b = room.Fighters[1];
            if (a.X != b.X || a.Y != b.Y) return;
            // The one carried onto the column-0 person's cell keeps it; the other goes to the nearest free cell of column 0.
            var pushed = stayed.Count == 1 ? stayed[0] : b;
            var other = room.Other(pushed);
            pushed.Y = Enumerable.Range(0, Height).Where(y => y != other.Y).OrderBy(y => Math.Abs(y - pushed.Y)).First();
            steps.Add(Step(COLLISIONS_AFTER_SHIFT, new[] { Position(pushed, new[] { pushed.X, pushed.Y }) }));
        }
    }
}
