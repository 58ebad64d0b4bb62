/*
 * Runs battles in two ways and checks them against BattleServer's state. The first half drives the
 * real game client: StartBattle reaches the meta game and presses the battle button, Choosable
 * reads which cells may be tapped, and PlayTurn taps one and waits for the next turn through
 * EngineLoop.RunUntil. The second half skips the client: RawBattle pairs two RawSide objects that
 * register over HTTP, join one battle and exchange JSON messages on websockets. Both halves read
 * and change the same BattleServer.Rooms entries, always under lock(room), because the server's
 * own threads touch them too. Game tests finish with GameRun.End and raw tests with RawBattle.End.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Servers;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class BattleTests
    {
        // ---------------------------------------------------------------- battles through the game (Battle and the stand-in server)

        /// <summary>Items whose landing hits the other side.</summary>
        static readonly BattleItem[] Attacks =
        {
            BattleItem.FIREBALL, BattleItem.SHURIKEN, BattleItem.METEOR, BattleItem.STORM, BattleItem.SLINGSHOT, BattleItem.BOOMERANG,
            BattleItem.HAMMER, BattleItem.THROWING_KNIVES, BattleItem.BAT, BattleItem.FIREWALL, BattleItem.ARROW_RAIN,
            BattleItem.DRAGON_BREATH, BattleItem.WILD_HERD, BattleItem.PRIZM, BattleItem.POISONOUS_CLOUD, BattleItem.ARROW_BLEED, BattleItem.TRAP_MAGNET
        };

        [Fact]
        public void ABotBattlePlaysFromJoinToFinishAndItsEndWindowLeadsBackToTheMetaGame()
        {
            var battle = StartBattle(BattleType.Bot);

            // The 100-turn cap turns a battle that never ends into a failed assertion instead of a
            // hang.
            for (var turn = 0; turn < 100 && !WindowManager.Instance.IsWindowOpened<EndBattleWindow>(); turn++)
            {
                var cells = Choosable();
                // FirstOrDefault gives null when no attack item is choosable, so ?? falls back to
                // the first cell in x-then-y order; cells is not empty here, because StartBattle
                // and PlayTurn return only once cells exist, and the loop condition has ruled out
                // the end window.
                PlayTurn(cells.FirstOrDefault(c => c.AttachedItem != null && Attacks.Contains(c.AttachedItem.Id)) ?? cells.First());
            }
            Assert.True(WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), "no end in 100 turns");

            // The client's own battle id picks the server room, so the check is on the same battle
            // the UI showed.
            var room = BattleServer.Rooms[Player.Instance.state.battleServiceInfo.battleId];
            Assert.True(room.Finished);
            Assert.True(battle.GetPlayer().Killed || battle.GetEnemy().Killed);
            var end = WindowManager.Instance.GetWindow<EndBattleWindow>();
            Assert.Equal(battle.GetEnemy().Killed ? (battle.GetPlayer().Killed ? BattleResult.Draw : BattleResult.Win) : BattleResult.Lose, end.Result);
            end.Close();
            // Closing the end window must unload Battle and bring Pages back within 20 seconds of
            // game time.
            Assert.True(EngineLoop.RunUntil(() => Pages.DoesInstanceExist() && !Battle.DoesInstanceExist(), 20f), "no way back to the meta game");
            GameRun.End();
        }

        [Fact]
        public void AWonBattleBringsTheServersMoneysAndQuestProgressIntoTheMetaGame()
        {
            // The end window has to open after WinBattle without any turns being tapped.
            StartBattle(BattleType.Bot).WinBattle();
            Assert.True(EngineLoop.RunUntil(() => WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), 20f), "no end window");

            WindowManager.Instance.GetWindow<EndBattleWindow>().Close();

            // Waiting for the loading text to hide as well makes sure the meta game has been
            // refreshed before money and quests are read.
            Assert.True(EngineLoop.RunUntil(() => Pages.DoesInstanceExist() && !Battle.DoesInstanceExist() && !LoadingWindow.Instance.loadingText.gameObject.activeSelf, 20f), "no way back to the meta game");
            Assert.Contains("currency 1 = 110", MetaGameUI.Instance.moneyText.text);
            // The first slot's counter runs from the cached 0 to the server's 1.
            var slot = Pages.Instance.GetPage<MapPage>().questElements[0];
            // This is read before any further waiting, so the slot must still show the cached
            // value at the moment the pages come back.
            Assert.Equal(0, slot.currentProgressValue);
            Assert.True(EngineLoop.RunUntil(() => slot.currentProgressValue == 1 && Host.Commands.Screen().Contains("questProgress: 1/3"), 5f), "no progress counted");
            // By the time the meta game is shown, the flag must no longer be set.
            Assert.False(SceneBridge.ReturnedFromBattle);
            GameRun.End();
        }

        [Fact]
        public void LandingOnAnAttackItemTakesTheServersHealthChangesFromTheOther()
        {
            var hit = false;
            // The other side's shield, armor or reflection, or its move out of the item's reach, can spare it; the turn is played again until a hit lands,
            // and a battle that ends first (positions are random) is followed by another.
            var guards = new[] { BattleItem.SHIELD, BattleItem.ARMOR, BattleItem.REFLECTION };
            // Each pass plays a fresh battle; the assertion at the top of the pass ends the test
            // after five battles without a hit.
            for (var battles = 0; !hit; battles++)
            {
                Assert.True(battles < 5, "no attack landed in five battles");
                var battle = StartBattle(BattleType.Bot);
                // The enemy token is read once per battle and is built into the JSONPath filters
                // below.
                var enemy = battle.EnemyToken;
                while (!hit)
                {
                    Cell attack = null;
                    // Because attack is assigned inside the condition, the loop leaves it holding
                    // the attack cell that was found, once the enemy holds none of the guard
                    // buffs; while waiting, OrderBy puts cells without items first (false sorts
                    // before true), so the waiting turns avoid picking up items.
                    while (!WindowManager.Instance.IsWindowOpened<EndBattleWindow>()
                        && ((attack = Choosable().FirstOrDefault(c => c.AttachedItem != null && Attacks.Contains(c.AttachedItem.Id))) == null || guards.Any(battle.GetEnemy().HasBuff)))
                        PlayTurn(Choosable().OrderBy(c => c.AttachedItem != null).First());
                    // The battle ended before an attack could be tried; break leaves hit false, so
                    // the outer loop starts another battle.
                    if (WindowManager.Instance.IsWindowOpened<EndBattleWindow>()) break;
                    var before = battle.GetEnemy().Health;

                    PlayTurn(attack);

                    var room = BattleServer.Rooms[Player.Instance.state.battleServiceInfo.battleId];
                    JObject step;
                    // lock(room) is needed because server threads append to room.Sent; the last
                    // battle_step sent to this player is serialized and parsed again as a JObject
                    // so that SelectTokens can run on it.
                    lock (room) step = JObject.Parse(room.Sent.Last(m => m.Key == battle.PlayerToken && (string)m.Value["action_id"] == "battle_step").Value.ToJsonString());
                    // The filter takes, across every step, the targets of this player's influences
                    // whose token is the enemy's.
                    var hits = step.SelectTokens("$.battle_step_info[*].players[?(@.token == '" + battle.PlayerToken + "')].influences[*].epicenters[*].targets[?(@.token == '" + enemy + "')]");
                    // Deltas are summed over all matches, so -3 and +1 give -2, which counts as a
                    // hit; when nothing matches the sum is 0 and the turn is tried again.
                    hit = hits.Sum(t => (int)t.SelectToken("health_changes.delta")) < 0;
                    if (!hit) continue;
                    // The bot's own landing may change its health in the same step too.
                    var targets = step.SelectTokens("$.battle_step_info[*].players[*].influences[*].epicenters[*].targets[*]").ToList();
                    // The expected change adds every player's delta on the enemy (a missing delta
                    // counts as 0) to the enemy's corrects, where BAT adds its value and any other
                    // id subtracts it: a delta of -5 plus a non-BAT correct of 2 gives -7, so 10
                    // health becomes 3, and Math.Max keeps the result at 0 or above.
                    var delta = targets.Where(t => (string)t["token"] == enemy).Sum(t => (int?)t.SelectToken("health_changes.delta") ?? 0)
                        + targets.SelectMany(t => t.SelectTokens("health_changes.corrects[?(@.token == '" + enemy + "')]")).Sum(c => (int)c["id"] == (int)BattleItem.BAT ? (int)c["value"] : -(int)c["value"]);
                    Assert.Equal(Math.Max(0, before + delta), battle.GetEnemy().Health);
                }
            }
            GameRun.End();
        }

        [Fact]
        public void AnEmoteShowsOnTheBattleScreenAndTheBotAnswersIt()
        {
            var battle = StartBattle(BattleType.Training);

            battle.EmotePlayer(3);

            Assert.True(battle.GetPlayer().Baloon.IsVisible);
            var balloon = battle.GetEnemy().Baloon;
            // && binds before ||, so this holds when the enemy balloon is visible with text
            // starting "[emoji", or when its content type is Text.
            Assert.True(EngineLoop.RunUntil(() => balloon.IsVisible && balloon.messageText.text.StartsWith("[emoji") || balloon.ContentType == BaloonContentType.Text, 10f), "the bot did not answer");
            var room = BattleServer.Rooms[Player.Instance.state.battleServiceInfo.battleId];
            // The server must also have sent an emotion_appeared message carrying the enemy's
            // token.
            lock (room) Assert.Contains(room.Sent, m => (string)m.Value["action_id"] == "emotion_appeared" && (string)m.Value["token"] == battle.EnemyToken);
            GameRun.End();
        }

        [Fact]
        public void SuicideEndsTheBattleAsLost()
        {
            var battle = StartBattle(BattleType.Bot);

            battle.Suicide();

            Assert.True(EngineLoop.RunUntil(() => WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), 20f), "no end window");
            Assert.Equal(BattleResult.Lose, WindowManager.Instance.GetWindow<EndBattleWindow>().Result);
            // The server keeps the last battle per player id, so the id comes from the client's
            // Cache.
            Assert.Equal("lose", (string)BattleServer.LastBattles[Cache.Instance.State.playerId]["finish_battle_info"]["result"]);
            GameRun.End();
        }

        [Fact]
        public void RejoiningAFinishedBattleGetsBattleNotFoundAndLeadsBackToTheMetaGame()
        {
            var battle = StartBattle(BattleType.Bot);
            battle.Suicide();
            Assert.True(EngineLoop.RunUntil(() => WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), 20f), "no end window");

            battle.CleanAndReloadBattle();

            // Comparing against the old reference makes the wait hold out for a new Battle
            // instance and not accept the one still on screen.
            Assert.True(EngineLoop.RunUntil(() => Battle.DoesInstanceExist() && Battle.Instance != battle, 20f), "no reload");
            Assert.True(EngineLoop.RunUntil(() => Pages.DoesInstanceExist() && !Battle.DoesInstanceExist(), 20f), "no way back to the meta game");
            GameRun.End();
        }

        /// <summary>Starts the game, presses the map page's battle button and waits until the first cells can be chosen.</summary>
        static Battle StartBattle(BattleType type)
        {
            var pages = GameRun.StartToMetaGame();
            pages.GetPage<MapPage>().StartBattle(type);
            // A non-null EnemyToken shows that the join has matched the other side.
            Assert.True(EngineLoop.RunUntil(() => Battle.DoesInstanceExist() && Battle.Instance.EnemyToken != null, 20f), "no battle");
            // Game time runs four times faster from here, which shortens every later wait measured
            // in game seconds.
            Time.timeScale = 4f;
            Assert.True(EngineLoop.RunUntil(() => Choosable().Count > 0, 30f), "no first turn");
            return Battle.Instance;
        }

        /// <summary>The cells that can be chosen now; a tutorial balloon on the way (a mythic card on the field) is tapped away.</summary>
        static List<Cell> Choosable()
        {
            // Only one balloon is tapped per call; callers run Choosable inside RunUntil loops, so
            // a balloon that appears later is tapped on a later call.
            if (BattleUI.Instance.tutorialBaloon.IsVisible) Input.Tap();
            var field = Battle.Instance.field;
            var cells = new List<Cell>();
            // The scan runs column by column, so the list is ordered by x first and then by y.
            for (var x = 0; x < field.Width; x++)
                for (var y = 0; y < field.Height; y++)
                    if (field.GetCell(x, y).IsChoosable) cells.Add(field.GetCell(x, y));
            return cells;
        }

        /// <summary>Taps the cell and waits until the next turn's cells can be chosen or the battle has ended.</summary>
        static void PlayTurn(Cell cell)
        {
            cell.Tap();
            // Waiting for no choosable cells first confirms the tap was taken; without it, the
            // next wait could succeed at once on the old turn's cells.
            Assert.True(EngineLoop.RunUntil(() => Choosable().Count == 0, 5f));
            Assert.True(EngineLoop.RunUntil(() => Choosable().Count > 0 || WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), 60f), "the turn did not end");
        }

        // ---------------------------------------------------------------- the battle server's rules (two raw sides)

        [Fact]
        public void BothOnOneCellCollide_TheOneWhoStayedOrHasMoreRageKeepsIt_EqualRageSendsBothBack()
        {
            // Both raw sides join with environment id 7.
            var battle = RawBattle.Start(7);
            battle.ClearField();
            var a = battle.A;
            var b = battle.B;
            // This turn only places the sides: A on 2,2 and B on 4,2.
            battle.Turn(new[] { 2, 2 }, new[] { 4, 2 });

            // Both aim at 3,2 with equal rage, so each goes back to where it stood.
            var tie = battle.Turn(new[] { 3, 2 }, new[] { 3, 2 });
            Assert.Equal(new[] { "2,2", "4,2" }, Positions(tie, (int)BattleStep.COLLISIONS_AFTER_MOVE, a.Token, b.Token));

            // A was already on 2,2 and stays, so A keeps the cell and B goes back to 4,2.
            var stayer = battle.Turn(new[] { 2, 2 }, new[] { 2, 2 });
            Assert.Equal(new[] { "2,2", "4,2" }, Positions(stayer, (int)BattleStep.COLLISIONS_AFTER_MOVE, a.Token, b.Token));

            // B's rage is written straight into the server room, which assumes Fighters[1] is side
            // B; with more rage B then keeps 3,2 and A goes back to 2,2.
            lock (battle.Room) battle.Room.Fighters[1].RageProgress = 2;
            var rage = battle.Turn(new[] { 3, 2 }, new[] { 3, 2 });
            Assert.Equal(new[] { "2,2", "3,2" }, Positions(rage, (int)BattleStep.COLLISIONS_AFTER_MOVE, a.Token, b.Token));
            battle.End();
        }

        [Fact]
        public void BothFallingInOneTurnIsADraw()
        {
            var battle = RawBattle.Start(7);
            battle.ClearField();
            lock (battle.Room)
            {
                battle.Room.Cells[1, 2] = (int)BattleItem.PITFALL_TRAP;
                battle.Room.Cells[5, 2] = (int)BattleItem.PITFALL_TRAP;
                // Both fighters start at 10 health before stepping onto the traps at 1,2 and 5,2.
                foreach (var f in battle.Room.Fighters) f.Health = 10;
            }

            var step = battle.Turn(new[] { 1, 2 }, new[] { 5, 2 });

            var death = Step(step, (int)BattleStep.DEATH_AFTER_CELL_ACTIONS);
            Assert.Equal(new[] { "killed", "killed" }, death["players"].Select(p => (string)p["status"]));
            var finish = battle.A.Next("finish_battle");
            Assert.Equal("draw", (string)finish["result"]);
            // A draw carries a JSON null winner_token, not an absent one.
            Assert.Equal(JTokenType.Null, finish["winner_token"].Type);
            Assert.Equal("draw", (string)battle.B.Next("finish_battle")["result"]);
            // Waiting for save_stats lets the server finish writing stats before the sockets are
            // aborted.
            battle.A.Next("save_stats");
            battle.End();
        }

        [Fact]
        public void EveryThirdTurnTheFieldShiftsLeft_WhoStoodOnTheFirstColumnMakesWayForWhoIsCarriedOntoHisCell()
        {
            var battle = RawBattle.Start(5);
            battle.ClearField();
            // A HEAL item at 2,4 is used to see how far the field moves.
            lock (battle.Room) battle.Room.Cells[2, 4] = (int)BattleItem.HEAL;
            battle.Turn(new[] { 0, 2 }, new[] { 4, 2 });
            var second = battle.Turn(new[] { 0, 2 }, new[] { 2, 2 });
            // Step returns null when the step id is absent, so the second turn must not shift.
            Assert.Null(Step(second, (int)BattleStep.SHIFT_FIELD));

            // On the third turn A stays on the first column at 0,2 while B moves to 1,2, the cell
            // that will be carried onto A's.
            var third = battle.Turn(new[] { 0, 2 }, new[] { 1, 2 });

            Assert.Equal(5, Step(third, (int)BattleStep.SHIFT_FIELD)["new_battle_column"].Count());
            // After the shift A makes way to 0,1, B is carried from 1,2 onto 0,2, and the heal
            // moves from 2,4 to 1,4, one column to the left.
            Assert.Equal(new[] { "0,1" }, Positions(third, (int)BattleStep.COLLISIONS_AFTER_SHIFT, battle.A.Token));
            lock (battle.Room)
            {
                Assert.Equal(new[] { 0, 2 }, new[] { battle.Room.Fighters[1].X, battle.Room.Fighters[1].Y });
                Assert.Equal((int)BattleItem.HEAL, battle.Room.Cells[1, 4]);
            }
            battle.End();
        }

        [Fact]
        public void EveryThirdTurnAStaticFieldFillsTheCellsThatNobodyStandsOnInstead()
        {
            var battle = RawBattle.Start(7);
            battle.ClearField();
            battle.Turn(new[] { 0, 2 }, new[] { 4, 2 });
            battle.Turn(new[] { 0, 2 }, new[] { 4, 2 });

            var third = battle.Turn(new[] { 0, 2 }, new[] { 4, 2 });

            // With environment 7 the third turn has no SHIFT_FIELD step and produces
            // GENERATE_CELLS instead.
            Assert.Null(Step(third, (int)BattleStep.SHIFT_FIELD));
            var generated = Step(third, (int)BattleStep.GENERATE_CELLS)["generated_cells"];
            // The cells that are generated must be exactly the cells that are opened, in the same
            // order.
            Assert.True(JToken.DeepEquals(generated, Step(third, (int)BattleStep.SHOW_HIDDEN_CELLS)["opened_cells"]));
            // No cell is generated under A at 0,2 or under B at 4,2.
            Assert.DoesNotContain(generated, c => (int)c["y"] == 2 && ((int)c["x"] == 0 || (int)c["x"] == 4));
            // Each generated item id must already be written into the room's cell grid.
            lock (battle.Room) Assert.All(generated, c => Assert.Equal((int)c["item_id"], battle.Room.Cells[(int)c["x"], (int)c["y"]]));
            battle.End();
        }

        static JObject Step(JObject battleStep, int stepId)
        {
            // Picks the first step in battle_step_info with that step_id, or null when there is
            // none.
            return battleStep["battle_step_info"].OfType<JObject>().FirstOrDefault(s => (int)s["step_id"] == stepId);
        }

        static string[] Positions(JObject battleStep, int stepId, params string[] tokens)
        {
            var players = Step(battleStep, stepId)["players"];
            // Positions come back in the order of tokens as "x,y" strings; Single throws if a
            // token is missing or appears twice.
            return tokens.Select(t => players.Single(p => (string)p["token"] == t)).Select(p => p["x"] + "," + p["y"]).ToArray();
        }

        /// <summary>A Player battle between two sides that speak the battle server's protocol directly.</summary>
        class RawBattle
        {
            public RawSide A, B;
            public BattleServer.Room Room;
            /// <summary>
            /// Holds the turn_id of the last battle_step, which the next move_player messages send
            /// back; it starts at 0.
            /// </summary>
            int turn;

            public static RawBattle Start(int envId)
            {
                var url = StandInServer.Start();
                // Two joins with the same environment are expected to land in one battle, which
                // the next assertion checks.
                var battle = new RawBattle { A = RawSide.Join(url, envId), B = RawSide.Join(url, envId) };
                Assert.Equal(battle.A.BattleId, battle.B.BattleId);
                battle.Room = BattleServer.Rooms[battle.A.BattleId];
                foreach (var side in new[] { battle.A, battle.B })
                {
                    // Each side must see the room still waiting before it reports ready; both
                    // battle_started messages are read only after both sides have sent
                    // ready_to_start.
                    Assert.Equal("waiting", (string)side.Next("get_battle_state")["room_status"]);
                    side.Send(new JObject { ["action_id"] = "ready_to_start" });
                }
                battle.A.Next("battle_started");
                battle.B.Next("battle_started");
                return battle;
            }

            public void ClearField()
            {
                // Every cell is set to 0 under the room lock, so the tests place only the items
                // they need.
                lock (Room)
                    for (var x = 0; x < BattleServer.Width; x++)
                        for (var y = 0; y < BattleServer.Height; y++)
                            Room.Cells[x, y] = 0;
            }

            /// <summary>Both sides move; the battle_step that side A gets.</summary>
            public JObject Turn(int[] a, int[] b)
            {
                // Both moves are sent before any reply is read; B's battle_step is read only so
                // that it leaves B's inbox.
                A.Send(new JObject { ["action_id"] = "move_player", ["x"] = a[0], ["y"] = a[1], ["turn_id"] = turn });
                B.Send(new JObject { ["action_id"] = "move_player", ["x"] = b[0], ["y"] = b[1], ["turn_id"] = turn });
                var step = A.Next("battle_step");
                B.Next("battle_step");
                // The turn id is taken from the server's reply, not counted up locally.
                turn = (int)step["turn_id"];
                return step;
            }

            public void End()
            {
                A.Close();
                B.Close();
            }
        }

        class RawSide
        {
            public string BattleId, Token;
            readonly ClientWebSocket socket = new ClientWebSocket();
            /// <summary>
            /// A background receive loop fills this collection, which lets Next block until a
            /// message arrives.
            /// </summary>
            readonly BlockingCollection<JObject> inbox = new BlockingCollection<JObject>();

            public static RawSide Join(string url, int envId)
            {
                using (var http = new HttpClient())
                {
                    // A new random access id registers a new player on every call.
                    var player = Post(http, url + "/api/register", new JObject { ["access_type"] = "test", ["access_id"] = Guid.NewGuid().ToString("N") })["result"];
                    var join = Post(http, url + "/api/battle/join", new JObject { ["player_id"] = player["player_id"], ["battle_type"] = BattleServer.PlayerBattle, ["battle_env_id"] = envId });
                    var side = new RawSide { BattleId = (string)join["battle_id"], Token = (string)join["battle_token"] };
                    // The battle id and token travel as query parameters of the websocket URL
                    // taken from the join reply.
                    side.socket.ConnectAsync(new Uri(join["battle_server_url"] + "?battle_id=" + side.BattleId + "&token=" + side.Token), CancellationToken.None).Wait();
                    // Every text frame is parsed and queued on a thread-pool task, apart from the
                    // test thread.
                    Task.Run(() => BattleServer.ReceiveTexts(side.socket, text => side.inbox.Add(JObject.Parse(text))));
                    return side;
                }
            }

            static JObject Post(HttpClient http, string url, JObject body)
            {
                var response = http.PostAsync(url, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }

            public void Send(JObject message)
            {
                socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message.ToString())), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }

            /// <summary>The next message with that action_id; the ones before it are skipped.</summary>
            public JObject Next(string action)
            {
                JObject message;
                // Each TryTake waits up to 5000 ms, and the wait starts again after every message;
                // messages with another action_id are thrown away, so a later Next cannot find
                // them.
                while (inbox.TryTake(out message, 5000))
                    if ((string)message["action_id"] == action) return message;
                throw new Xunit.Sdk.XunitException("no " + action + " came");
            }

            public void Close()
            {
                // Abort drops the connection at once, without a close handshake.
                socket.Abort();
            }
        }
    }
}
