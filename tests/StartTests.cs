/*
 * Checks how the game signs in when it boots. A first start registers a new player on GameServer.
 * A restart on the same data folder reuses the saved account. A saved account whose player the
 * server no longer holds gets a new player bound to the same access id.
 */
using System.Linq;
using Servers;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TheFirstStartRegistersAPlayerAndOpensTheMetaGameWithItsPages()
        {
            // Counting the players first proves that exactly one is registered.
            var before = GameServer.Players.Count;
            var pages = GameRun.StartToMetaGame();

            Assert.Equal(before + 1, GameServer.Players.Count);
            var playerId = Cache.Instance.State.playerId;
            // The new player is registered with the access type unknown.
            Assert.Equal("unknown", (string)GameServer.Players[playerId]["access_type"]);
            Assert.NotNull(pages.GetPage<MapPage>());
            Assert.NotNull(pages.GetPage<ClanPage>().GetTab<ChatTab>());
            Assert.Equal(100, Player.Instance.state.moneys.Single(m => m.currency_id == 1).value);
            Assert.Contains(playerId, Host.Commands.Screen());
            GameRun.End();
        }

        [Fact]
        public void ASecondStartLogsInWithTheSavedAccount()
        {
            GameRun.StartToMetaGame();
            var playerId = Cache.Instance.State.playerId;
            var players = GameServer.Players.Count;

            GameRun.StartToMetaGame(keepData: true);

            Assert.Equal(playerId, Cache.Instance.State.playerId);
            Assert.Equal(players, GameServer.Players.Count);
            GameRun.End();
        }

        [Fact]
        public void ARefusedLoginBindsANewPlayerToTheSavedAccount()
        {
            GameRun.StartToMetaGame();
            var accessId = Cache.Instance.State.accessId;
            // Removing the player from the server makes the saved login fail on the next start.
            GameServer.Players.TryRemove(Cache.Instance.State.playerId, out _);

            GameRun.StartToMetaGame(keepData: true);

            // The client now holds a new player id, and the server has bound it to the old access
            // id.
            var player = GameServer.Players[Cache.Instance.State.playerId];
            Assert.Equal(accessId, (string)player["access_id"]);
            GameRun.End();
        }
    }
}
