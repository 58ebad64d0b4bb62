// Stand-in for the battle server's tutorial battles (battle_type 4). A player's next tutorial mission is the one after
// the missions recorded in the player's self_info.finishedTutorMissions (five missions; the client counts them the same
// way). The mission gives the battle environment (missions 1-4 use environments 1-4, the fifth environment 4), both decks
// and the field: the environment's items and both decks' cards, with the first mission's dynamite next to the player.
// The server's bot plays the trainer, who has less health and spares the player's last point of health. A won tutorial
// battle records its mission as finished.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text.Json.Nodes;

namespace Servers
{
    public static class BattleTutorial
    {
        public const int Type = 4, Missions = 5, TrainerHealth = 60;

        // Item ids (BattleItem).
        const int FIREBALL = 1, EXPLOSION = 2, SHURIKEN = 3, HEAL = 4, FIREWALL = 5, SHIELD = 6, BLIZZARD = 12, PRIZM = 13,
            DRAGON_BREATH = 15, MACE = 25;

        /// <summary>Each mission's decks: the player's, then the trainer's.</summary>
        static readonly int[][][] Decks =
        {
            new[] { new[] { EXPLOSION, SHURIKEN }, new[] { SHURIKEN } },
            new[] { new[] { SHURIKEN, EXPLOSION, HEAL }, new[] { SHURIKEN, MACE, DRAGON_BREATH } },
            new[] { new[] { SHURIKEN, EXPLOSION, HEAL, SHIELD }, new[] { FIREWALL, BLIZZARD, SHURIKEN } },
            new[] { new[] { SHURIKEN, EXPLOSION, MACE, SHIELD }, new[] { DRAGON_BREATH, PRIZM, EXPLOSION } },
            new[] { new[] { SHURIKEN, EXPLOSION, MACE, SHIELD, HEAL }, new[] { MACE, FIREWALL, FIREBALL, BLIZZARD, PRIZM } },
        };

        /// <summary>The mission that each tutorial battle plays, by battle id.</summary>
        static readonly ConcurrentDictionary<string, int> s_Missions = new ConcurrentDictionary<string, int>();

        /// <summary>The tokens of players in a tutorial battle, whom the trainer spares.</summary>
        static readonly ConcurrentDictionary<string, bool> s_Spared = new ConcurrentDictionary<string, bool>();

        /// <summary>The player's next mission, 1 to 5.</summary>
        public static int NextMission(JsonObject player)
        {
            lock (player)
            {
                var finished = player["self_info"]?["finishedTutorMissions"] as JsonArray;
                return Math.Min(Missions, (finished == null ? 0 : finished.Count) + 1);
            }
        }

        public static int Environment(JsonObject player)
        {
            return Math.Min(NextMission(player), 4);
        }

        /// <summary>Gives a new tutorial battle its mission's decks, trainer and field.</summary>
        public static void SetUp(BattleServer.Room room, JsonObject player)
        {
            if (room.Type != Type || room.Fighters.Count != 2) return;
            var mission = NextMission(player);
            s_Missions[room.Id] = mission;
            var decks = Decks[mission - 1];
            var me = room.Fighters.First(f => !f.IsBot);
            var trainer = room.Other(me);
            s_Spared[me.Token] = true;
            me.Deck = decks[0].Select(id => new[] { id, 1 }).ToList();
            trainer.Deck = decks[1].Select(id => new[] { id, 1 }).ToList();
            trainer.Health = trainer.HealthMax = TrainerHealth;
            foreach (var id in decks[0].Concat(decks[1]).Distinct())
                room.Pool.Add(new[] { id, 2 });
            for (var x = 0; x < BattleServer.Width; x++)
                for (var y = 0; y < BattleServer.Height; y++)
                    if (room.Fighters.All(f => f.X != x || f.Y != y))
                        room.Cells[x, y] = room.Random.NextDouble() < 0.6 ? Pick(room) : 0;
            if (mission == 1) room.Cells[me.X + 2, me.Y] = EXPLOSION;
        }

        static int Pick(BattleServer.Room room)
        {
            var roll = room.Random.Next(room.Pool.Sum(p => p[1]));
            foreach (var p in room.Pool)
            {
                if (roll < p[1]) return p[0];
                roll -= p[1];
            }
            return 0;
        }

        /// <summary>The damage that the target takes: a player in a tutorial keeps at least one point of health.</summary>
        public static int Spare(BattleServer.Fighter target, int damage)
        {
            return s_Spared.ContainsKey(target.Token) ? Math.Max(0, Math.Min(damage, target.Health - 1)) : damage;
        }

        /// <summary>A tutorial battle that the player won records its mission in the player's finishedTutorMissions.</summary>
        public static void Finished(BattleServer.Room room, BattleServer.Fighter winner)
        {
            int mission;
            if (!s_Missions.TryGetValue(room.Id, out mission) || winner == null || winner.IsBot) return;
            JsonObject player;
            if (winner.PlayerId == null || !GameServer.Players.TryGetValue(winner.PlayerId, out player)) return;
            lock (player)
            {
                var selfInfo = player["self_info"] as JsonObject;
                if (selfInfo == null) player["self_info"] = selfInfo = new JsonObject { ["IsNickNameChanged"] = false };
                var finished = selfInfo["finishedTutorMissions"] as JsonArray;
                if (finished == null) selfInfo["finishedTutorMissions"] = finished = new JsonArray();
                if (finished.All(m => (int)m != mission)) finished.Add(mission);
            }
        }
    }
}
