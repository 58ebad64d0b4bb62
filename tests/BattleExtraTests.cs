using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Newtonsoft.Json.Linq;
using Servers;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Replays, the battle tutorial, and a battle's errors, pause and reconnection, through the game.</summary>
    public class BattleExtraTests
    {
        /// <summary>
        /// Damage-dealing items. The tutorial loop prefers cells that hold one of these, to bring
        /// the battle to its end.
        /// </summary>
        static readonly BattleItem[] Attacks = { BattleItem.EXPLOSION, BattleItem.SHURIKEN, BattleItem.FIREBALL, BattleItem.HAMMER, BattleItem.METEOR, BattleItem.STORM };

        [Fact]
        public void ARecordedBattleReplaysToItsEndWithStopPlayAndRewind()
        {
            // The battle id and the player token are kept before the battle ends, because the
            // replay is looked up by id and must show the same token.
            var battle = StartBattle(BattleType.Bot);
            var id = Player.Instance.state.battleServiceInfo.battleId;
            var token = battle.PlayerToken;
            // One turn is played so that the record holds a move. Suicide then ends the battle as
            // a loss.
            PlayTurn(Choosable().First());
            battle.Suicide();
            Until(() => WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), "no end window");
            WindowManager.Instance.GetWindow<EndBattleWindow>().Close();
            BackToMetaGame();

            // The replay is started from the clan page's chat tab, by battle id.
            Pages.Instance.GetPage<ClanPage>().chatTab.WatchReplay(id);

            Until(() => Battle.DoesInstanceExist() && Battle.Instance.PlayerToken != null, "no replay");
            var replay = Battle.Instance;
            Assert.True(replay.isReplay);
            Assert.Equal(token, replay.PlayerToken);
            var menu = BattleUI.Instance.menu;
            Assert.True(menu.replayButtons.activeSelf);
            // Stop freezes the game by setting the time scale to 0 and shows the play button.
            menu.OnReplayStop();
            Assert.Equal(0f, Time.timeScale);
            Assert.True(menu.replayPlayButton.activeSelf);
            menu.OnReplayPlay();
            // Rewind shows its pressed button, and the replay then runs on to the end window.
            menu.OnReplayRewind();
            Assert.True(menu.replayRewindPressedButton.activeSelf);
            Until(() => WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), "the replay did not end");
            // The replay must end as the recorded battle did, a loss with the player killed, and
            // the time scale must be back at 1.
            Assert.Equal(BattleResult.Lose, WindowManager.Instance.GetWindow<EndBattleWindow>().Result);
            Assert.True(replay.GetPlayer().Killed);
            Assert.Equal(1f, Time.timeScale);
            WindowManager.Instance.GetWindow<EndBattleWindow>().Close();
            BackToMetaGame();
            GameRun.End();
        }

        [Fact]
        public void EachTargetOfAnEpicenterIsHandledOnce_AndTheEnemysBleedNeedsNoCardOfThePlayer()
        {
            // A recorded battle gets one more step before its end: hammer, mace, pitfall trap, wild herd and trap magnet
            // each with the enemy and the player as targets, then the enemy's bleed, a card that the player's deck lacks.
            var battle = StartBattle(BattleType.Bot);
            var id = Player.Instance.state.battleServiceInfo.battleId;
            string me = battle.PlayerToken, enemy = battle.EnemyToken;
            // The battle is ended at once. Its recorded messages are then edited before the replay
            // reads them.
            battle.Suicide();
            Until(() => WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), "no end window");
            WindowManager.Instance.GetWindow<EndBattleWindow>().Close();
            BackToMetaGame();
            var room = BattleServer.Rooms[id];
            // The room's Sent list is read and changed only while the room is locked.
            lock (room)
            {
                // Sent holds (token, message) pairs in send order. The first get_battle_state sent
                // to the player gives the start positions and the cells.
                var state = room.Sent.First(m => m.Key == me && (string)m.Value["action_id"] == "get_battle_state").Value;
                Func<string, JsonNode> at = token => state["players"].AsArray().First(p => (string)p["token"] == token);
                int ex = (int)at(enemy)["x"], ey = (int)at(enemy)["y"], px = (int)at(me)["x"], py = (int)at(me)["y"];
                // This picks a cell that holds an item and has neither person on it, to be the
                // trap magnet's epicenter.
                var item = state["cells"].AsArray().First(c => (int)c["item_id"] != 0 && ((int)c["x"] != ex || (int)c["y"] != ey) && ((int)c["x"] != px || (int)c["y"] != py));
                // A target entry carries a health delta. Each epicenter built by "both" hits the
                // enemy for -5 and the player for -1.
                Func<string, int, JsonObject> target = (token, delta) => new JsonObject { ["token"] = token, ["health_changes"] = new JsonObject { ["delta"] = delta } };
                Func<int, int, JsonObject> both = (x, y) => new JsonObject { ["coords"] = new JsonArray(x, y), ["targets"] = new JsonArray(target(enemy, -5), target(me, -1)) };
                Func<int, string, int, JsonObject, JsonNode> step = (stepId, by, itemId, epicenter) => new JsonObject
                {
                    ["step_id"] = stepId,
                    ["players"] = new JsonArray(new JsonObject { ["token"] = by, ["influences"] = new JsonArray(new JsonObject { ["id"] = itemId, ["epicenters"] = new JsonArray(epicenter) }) })
                };
                var herd = both(ex, ey);
                // The wild herd names the rows it crosses: the enemy's row alone when both persons
                // share a row, otherwise both rows.
                herd["rows"] = ey == py ? new JsonArray(ey) : new JsonArray(ey, py);
                // Five of the six influences hit both persons, and the bleed hits only the enemy.
                // The enemy therefore loses 5 × 6 = 30 and the player 1 × 5 = 5; any target
                // handled twice would push these totals higher.
                var steps = new JsonArray(step((int)BattleStep.ACTIVATE_AND_APPLY_WEAPON_CELL, me, (int)BattleItem.HAMMER, both(ex, ey)), step((int)BattleStep.APPLY_BUFF_EFFECTS_AGAINST_ENEMIES, me, (int)BattleItem.MACE, both(ex, ey)),
                    step((int)BattleStep.ACTIVATE_PITFALL_CELL_AFTER_MOVE, me, (int)BattleItem.PITFALL_TRAP, both(px, py)), step((int)BattleStep.ACTIVATE_AND_APPLY_WEAPON_CELL, me, (int)BattleItem.WILD_HERD, herd),
                    step((int)BattleStep.APPLY_POST_WDOTS, me, (int)BattleItem.TRAP_MAGNET, both((int)item["x"], (int)item["y"])),
                    step((int)BattleStep.APPLY_PRE_WDOTS, enemy, (int)BattleItem.ARROW_BLEED, new JsonObject { ["coords"] = new JsonArray(ex, ey), ["targets"] = new JsonArray(target(enemy, -5)) }));
                // The step goes in ahead of the first battle_step sent to the player. FindIndex
                // gives -1 when there is none, and Insert then throws.
                var before = room.Sent.FindIndex(m => m.Key == me && (string)m.Value["action_id"] == "battle_step");
                room.Sent.Insert(before, new KeyValuePair<string, JsonObject>(me, new JsonObject { ["action_id"] = "battle_step", ["turn_id"] = 0, ["battle_step_info"] = steps }));
            }
            var exceptions = new List<string>();
            // Any exception that the game logs during the replay is collected here. The handler is
            // removed in finally so that it does not outlive the test.
            Application.LogCallback log = (condition, stackTrace, type) => { if (type == LogType.Exception) exceptions.Add(condition); };
            Application.logMessageReceived += log;
            try
            {
                Pages.Instance.GetPage<ClanPage>().chatTab.WatchReplay(id);
                Until(() => Battle.DoesInstanceExist() && Battle.Instance.PlayerToken != null && WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), "the replay did not end");
            }
            finally
            {
                Application.logMessageReceived -= log;
            }
            Assert.Empty(exceptions);
            // With a MaxHealth of 100, for example, the enemy ends at 70 and the player at 95.
            Assert.Equal(BattleServer.MaxHealth - 5 * 6, Battle.Instance.GetEnemy().Health);
            Assert.Equal(BattleServer.MaxHealth - 5, Battle.Instance.GetPlayer().Health);
            GameRun.End();
        }

        [Fact]
        public void ATutorialBattleOnlyTakesItsCellAndRecordsItsMissionAsFinished_TheNextStartOffersTheNextMission()
        {
            // The first tutorial plays in environment 1 and opens with the enemy's welcome line,
            // which a tap moves on.
            var battle = StartTutorial();
            Assert.Equal(1, battle.battleEnvironmentId);
            Assert.Equal(Localized("tutorial_welcome"), battle.GetEnemy().Baloon.messageText.text);
            Input.Tap();
            // While this waits, Choosable taps away further lines until a tutorial cell is marked
            // among other choosable cells.
            Until(() => battle.tutorialCell != null && Choosable().Count > 1, "no highlighted cell");
            Assert.Equal(Localized("tutorial_take_explosion"), battle.GetEnemy().Baloon.messageText.text);
            Assert.True(HandClicking.Instance.gameObject.activeSelf);
            // A tap on any cell other than the tutorial's is ignored: the cell is not marked for
            // the jump, and the choices stay open.
            var other = Choosable().First(c => c != battle.tutorialCell);
            other.Tap();
            Assert.False(other.choosedForJump.activeSelf);
            Assert.True(Choosable().Count > 1);
            Assert.Equal(BattleItem.EXPLOSION, battle.tutorialCell.AttachedItem.Id);

            // After the tutorial's cell, each turn takes a cell with an attack item if there is
            // one, else the first choosable cell, until the end window opens.
            PlayTurn(battle.tutorialCell);
            while (!WindowManager.Instance.IsWindowOpened<EndBattleWindow>())
            {
                var cells = Choosable();
                PlayTurn(cells.FirstOrDefault(c => c.AttachedItem != null && Attacks.Contains(c.AttachedItem.Id)) ?? cells.First());
            }

            Assert.Equal(BattleResult.Win, WindowManager.Instance.GetWindow<EndBattleWindow>().Result);
            // The game server's stored player must list mission 1 as finished.
            Assert.Equal(new[] { 1 }, GameServer.Players[Cache.Instance.State.playerId]["self_info"]["finishedTutorMissions"].AsArray().Select(m => (int)m));
            WindowManager.Instance.GetWindow<EndBattleWindow>().Close();
            BackToMetaGame();

            // A second start without a reboot must see mission 1 in the client's state and offer
            // environment 2 with its own first line.
            battle = StartTutorial(false);
            Assert.Equal(new List<int> { 1 }, Player.Instance.state.selfInfo.finishedTutorMissions);
            Assert.Equal(2, battle.battleEnvironmentId);
            Assert.Equal(Localized("tutorial_battle2_msg_decks1"), battle.GetEnemy().Baloon.messageText.text);
            GameRun.End();
        }

        [Fact]
        public void APauseClosesTheSocketAndAResumeRejoinsTheSameBattle()
        {
            var battle = StartBattle(BattleType.Bot);
            var room = BattleServer.Rooms[Player.Instance.state.battleServiceInfo.battleId];
            // The game's own fighter in the room is the one that is not a bot.
            var me = room.Fighters.First(f => !f.IsBot);
            var host = new Host.Commands();

            // The host's unfocus command pauses the game, which must then close its socket. Focus
            // resumes it.
            host.Run("unfocus");
            Until(() => me.Socket == null, "the socket stayed open");
            host.Run("focus");

            // The rejoin builds a new Battle object with the same token and opens a new socket.
            Until(() => Battle.DoesInstanceExist() && Battle.Instance != battle && Battle.Instance.PlayerToken != null && Choosable().Count > 0, "no rejoin");
            Assert.Equal(me.Token, Battle.Instance.PlayerToken);
            Assert.NotNull(me.Socket);
            // The room must have sent the player its state twice: while waiting, at the first
            // join, and while active, at the rejoin.
            lock (room) Assert.Equal(new[] { "waiting", "active" }, room.Sent.Where(m => m.Key == me.Token && (string)m.Value["action_id"] == "get_battle_state").Select(m => (string)m.Value["room_status"]));
            // A turn after the rejoin shows that the battle still plays.
            PlayTurn(Choosable().First());
            GameRun.End();
        }

        [Fact]
        public void EachErrorCodeReachesItsWindowOrExit()
        {
            // 23: no such battle (a replay link of an unknown battle): a system message, then back to the meta game.
            GameRun.StartToMetaGame().GetPage<ClanPage>().chatTab.WatchReplay("no-such-battle");
            // The system message must show in the message pool while a Battle object exists.
            Until(() => Battle.DoesInstanceExist() && MessagePool.Instance.GetActiveObjects("System").Count > 0, "no system message");
            BackToMetaGame();

            // 30: a move for another turn reloads the battle, which rejoins it; 77: the fair-play end's window, whose OK leaves.
            var battle = StartBattle(BattleType.Bot, false);
            BattleService.Instance.MovePlayer(0, 0, 99);
            // The reload counts as done once a different Battle object has choosable cells.
            Until(() => Battle.Instance != battle && Battle.DoesInstanceExist() && Choosable().Count > 0, "no reload");
            // The fair-play end is triggered through the server's API, by battle id.
            Post("/api/battle/fair_play_end", new JObject { ["battle_id"] = Player.Instance.state.battleServiceInfo.battleId });
            Until(() => WindowManager.Instance.IsWindowOpened<BattleAdminDestroyedWindow>(), "no fair-play window");
            WindowManager.Instance.GetWindow<BattleAdminDestroyedWindow>().OnOk();
            BackToMetaGame();

            // 132 (41, 4): a message for a battle that is over leaves it.
            battle = StartBattle(BattleType.Bot, false);
            battle.Suicide();
            Until(() => WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), "no end window");
            // An emote sent after the end is the message for a battle that is over.
            battle.EmotePlayer(1);
            BackToMetaGame();

            // 78: a rejoin of a battle that ended meanwhile leaves a Bot battle.
            StartBattle(BattleType.Bot, false);
            var host = new Host.Commands();
            // The fair-play end arrives while the game is paused, so on focus the game rejoins a
            // battle that has already ended.
            host.Run("unfocus");
            Post("/api/battle/fair_play_end", new JObject { ["battle_id"] = Player.Instance.state.battleServiceInfo.battleId });
            host.Run("focus");
            BackToMetaGame();

            // 28: no opponent joins a Player battle in time: its window, whose OK leaves.
            var wait = BattleEnds.SelfDestroySeconds;
            BattleEnds.SelfDestroySeconds = 1;
            try
            {
                Pages.Instance.GetPage<MapPage>().StartBattle(BattleType.Player);
                Until(() => WindowManager.Instance.IsWindowOpened<BattleSelfDestroyedWindow>(), "no self-destroyed window");
            }
            finally
            {
                BattleEnds.SelfDestroySeconds = wait;
            }
            WindowManager.Instance.GetWindow<BattleSelfDestroyedWindow>().OnOk();
            BackToMetaGame();

            // 24: the other player leaves a Player battle: the player wins. 78 in a Player battle: the window's OK asks
            // for the last battle, whose result the end window shows.
            var other = PlayerBattle();
            // The raw side leaves, so the game must be shown a win.
            other.Send("quit_battle");
            Until(() => WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), "no end window when the other left");
            Assert.Equal(BattleResult.Win, WindowManager.Instance.GetWindow<EndBattleWindow>().Result);
            WindowManager.Instance.GetWindow<EndBattleWindow>().Close();
            BackToMetaGame();
            other = PlayerBattle();
            // Here the raw side quits while the game is paused, so the resume finds no battle to
            // rejoin.
            host.Run("unfocus");
            other.Send("quit_battle");
            host.Run("focus");
            Until(() => WindowManager.Instance.IsWindowOpened<NoBattleMasterWindow>(), "no no-battle window");
            WindowManager.Instance.GetWindow<NoBattleMasterWindow>().OnOk();
            Until(() => WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), "no last battle's result");
            Assert.Equal(BattleResult.Win, WindowManager.Instance.GetWindow<EndBattleWindow>().Result);
            // A last battle whose finish info is null shows a draw.
            BattleServer.LastBattles[Cache.Instance.State.playerId]["finish_battle_info"] = null;
            GameService.Instance.GetLastBattleInfo(Battle.Instance.HandleLastBattleInfo);
            Until(() => WindowManager.Instance.GetWindow<EndBattleWindow>().Result == BattleResult.Draw, "no draw without the last battle's result");
            GameRun.End();
        }

        /// <summary>A Player battle of the game against a second side that speaks the battle server's protocol.</summary>
        static RawSide PlayerBattle()
        {
            // The game asks for a Player battle first and the raw side then joins. The wait holds
            // until the game's enemy token is the raw side's token, proving the two were paired.
            Pages.Instance.GetPage<MapPage>().StartBattle(BattleType.Player);
            var other = RawSide.Join();
            Until(() => Battle.DoesInstanceExist() && Battle.Instance.EnemyToken == other.Token && Choosable().Count > 0, "no Player battle");
            return other;
        }

        static Battle StartBattle(BattleType type, bool boot = true)
        {
            // With boot true, a fresh game is started up to the meta game; with false, the running
            // one is reused.
            var pages = boot ? GameRun.StartToMetaGame() : Pages.Instance;
            pages.GetPage<MapPage>().StartBattle(type);
            Until(() => Battle.DoesInstanceExist() && Battle.Instance.EnemyToken != null, "no battle");
            // The time scale is raised to 4 so that animations and timers pass faster in loop
            // time.
            Time.timeScale = 4f;
            Until(() => Choosable().Count > 0, "no first turn");
            return Battle.Instance;
        }

        static Battle StartTutorial(bool boot = true)
        {
            var pages = boot ? GameRun.StartToMetaGame() : Pages.Instance;
            pages.GetPage<MapPage>().StartBattle(BattleType.Tutorial);
            // A tutorial is waited on through the enemy's balloon rather than through choosable
            // cells, since its first line must be tapped away first.
            Until(() => Battle.DoesInstanceExist() && Battle.Instance.EnemyToken != null && Battle.Instance.GetEnemy().Baloon.IsVisible, "no tutorial line");
            Time.timeScale = 4f;
            return Battle.Instance;
        }

        static void BackToMetaGame()
        {
            // The meta game counts as reached once the pages exist, no Battle is left, and the
            // loading text is hidden.
            Until(() => Pages.DoesInstanceExist() && !Battle.DoesInstanceExist() && !LoadingWindow.Instance.loadingText.gameObject.activeSelf, "no way back to the meta game");
        }

        /// <summary>The cells that can be chosen now; a trainer's line or balloon waiting for a tap is tapped away.</summary>
        static List<Cell> Choosable()
        {
            var field = Battle.Instance.field;
            var cells = new List<Cell>();
            // Before an enemy has joined there is nothing to choose, so an empty list is returned.
            if (Battle.Instance.EnemyToken == null) return cells;
            for (var x = 0; x < field.Width; x++)
                for (var y = 0; y < field.Height; y++)
                    if (field.GetCell(x, y).IsChoosable) cells.Add(field.GetCell(x, y));
            // When nothing is choosable and a trainer balloon or an enemy text balloon shows, one
            // tap is sent. Because Until polls its condition, every wait built on Choosable keeps
            // tapping through such lines.
            if (cells.Count == 0 && (BattleUI.Instance.tutorialBaloon.IsVisible || Battle.Instance.GetEnemy().Baloon.ContentType == BaloonContentType.Text)) Input.Tap();
            return cells;
        }

        static void PlayTurn(Cell cell)
        {
            cell.Tap();
            // A move counts as taken once no cell is choosable. The turn counts as over once cells
            // are choosable again or the end window has opened.
            Until(() => Choosable().Count == 0, "the move was not taken");
            Until(() => Choosable().Count > 0 || WindowManager.Instance.IsWindowOpened<EndBattleWindow>(), "the turn did not end");
        }

        static void Until(Func<bool> condition, string message)
        {
            // RunUntil runs the engine loop until the condition holds or the limit of 60 passes. A
            // false result fails the test with the message.
            Assert.True(EngineLoop.RunUntil(condition, 60f), message);
        }

        static string Localized(string key)
        {
            return LocalizedStrings.Instance.GetLocalizedString(key);
        }

        static JObject Post(string path, JObject body)
        {
            // Blocking on Result keeps this helper synchronous. The reply must be a JSON object,
            // or JObject.Parse throws.
            using (var http = new HttpClient())
            {
                var response = http.PostAsync(StandInServer.Start() + path, new StringContent(body.ToString(), Encoding.UTF8, "application/json")).Result;
                return JObject.Parse(response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>A second player that joins a Player battle and is ready at once.</summary>
        class RawSide
        {
            /// <summary>
            /// The battle token handed out by the join.
            /// </summary>
            public string Token;
            readonly ClientWebSocket socket = new ClientWebSocket();

            public static RawSide Join()
            {
                // A random access_id registers a new player each time, so the two sides are always
                // different players.
                var player = Post("/api/register", new JObject { ["access_type"] = "test", ["access_id"] = Guid.NewGuid().ToString("N") })["result"];
                var join = Post("/api/battle/join", new JObject { ["player_id"] = player["player_id"], ["battle_type"] = BattleServer.PlayerBattle });
                var side = new RawSide { Token = (string)join["battle_token"] };
                // The socket address carries the battle id and the token as query parameters. Wait
                // blocks until the socket is connected.
                side.socket.ConnectAsync(new Uri(join["battle_server_url"] + "?battle_id=" + join["battle_id"] + "&token=" + side.Token), CancellationToken.None).Wait();
                // Sending ready_to_start marks this side ready at once.
                side.Send("ready_to_start");
                return side;
            }

            public void Send(string action)
            {
                var text = new JObject { ["action_id"] = action }.ToString();
                // Each action goes out as one complete UTF-8 text frame holding only its
                // action_id.
                socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
            }
        }
    }
}
