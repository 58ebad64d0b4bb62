/*
 * Keeps the player's data in two separate stores. Awake loads the device cache from a JSON file,
 * and SaveCache writes it back. Fill takes the server's JObject answer and replaces the state
 * lists, the quests, the sales and the timers. Nothing in the cache is touched by Fill, and
 * nothing the server sends is written to the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The logged-in player's data as the server sends it (state, quests, sales) and the progress kept on the device (cache).
/// </summary>
public class Player : SingletonMonoBehaviour<Player>
{
    /// <summary>
    /// An amount of one currency, keyed by currency id; ShopPage looks up its gems by currency_id.
    /// </summary>
    public class Money
    {
        public int currency_id;
        public int value;
    }

    public class Card
    {
        public int id;
        public int amount;
        public int level;
    }

    public class Deck
    {
    }

    public class Quest
    {
        public int slotId;
        public int? id;
        public int currentValue;
        public int neededValue;
        public int difficulty;
        public int rewardId;
        public DateTime newQuestAppearance;
    }

    public class BattleServiceInfo
    {
        public string battleId;
        public string battleToken;
        public string battleServerUrl;
    }

    public class SelfInfo
    {
        public List<int> finishedTutorMissions = new List<int>();
        public bool IsNickNameChanged;
    }

    public class PlayerState
    {
        public List<Money> moneys = new List<Money>();
        public List<Card> cards = new List<Card>();
        public List<Deck> decks = new List<Deck>();
        public BattleServiceInfo battleServiceInfo;
        public SelfInfo selfInfo = new SelfInfo();
    }

    public class PlayerCache
    {
        public List<int> questSlotsProgress = new List<int>();
        public bool isMusicOn = true;
        public bool isSoundOn = true;
        public List<DateTime> shownSales = new List<DateTime>();
        public int collisionTutorialPlayed;
        public bool isMythicCardTutorialShown;
        public bool enteredBattleArena;
    }

    public class TimersInfo
    {
        public int freeDailyChangeQuests;
    }

    public class ReplayInfo
    {
        public string myBattleToken;
    }

    /// <summary>
    /// Fill replaces its lists and selfInfo, but never sets battleServiceInfo.
    /// </summary>
    public PlayerState state = new PlayerState();
    /// <summary>
    /// The field defaults (music and sound on) stay in force when no cache file exists yet.
    /// </summary>
    public PlayerCache cache = new PlayerCache();
    public TimersInfo timersInfo = new TimersInfo();
    public ReplayInfo replayInfo = new ReplayInfo();
    public List<Quest> quests = new List<Quest>();
    public List<int> foundCards = new List<int>();
    public List<SpecialOfferWindow.SpecialSale> sales = new List<SpecialOfferWindow.SpecialSale>();
    public List<TutorialEnemyReplica> showedEnemyReplicas = new List<TutorialEnemyReplica>();

    /// <summary>
    /// A file under persistentDataPath, so it outlives the run.
    /// </summary>
    static string CachePath
    {
        get { return Path.Combine(Application.persistentDataPath, "player_cache.json"); }
    }

    /// <summary>
    /// Reads the progress that the last run saved on the device.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        if (File.Exists(CachePath))
        {
            // A file holding JSON null deserializes to null, so the fallback keeps cache non-null.
            cache = JsonConvert.DeserializeObject<PlayerCache>(File.ReadAllText(CachePath)) ?? new PlayerCache();
        }
    }

    /// <summary>
    /// Takes the player's state from the game server's answer: at login, and again back from a battle.
    /// </summary>
    public void Fill(JObject result)
    {
        // Whole lists are swapped rather than merged, so no entry from an earlier answer lingers;
        // foundCards, showedEnemyReplicas and replayInfo are left as they were.
        state.moneys = result["player_money"].ToObject<List<Money>>();
        state.cards = result["player_cards"].ToObject<List<Card>>();
        state.decks = result["player_decks"].ToObject<List<Deck>>();
        state.selfInfo = result["self_info"].ToObject<SelfInfo>();
        quests = result["player_quests"].ToObject<List<Quest>>();
        sales = result["player_sales"].ToObject<List<SpecialOfferWindow.SpecialSale>>();
        timersInfo = result["timers_info"].ToObject<TimersInfo>();
    }

    public void SaveCache()
    {
        // The whole file is overwritten, so a cache change that is never saved is lost at the next
        // run.
        File.WriteAllText(CachePath, JsonConvert.SerializeObject(cache, Formatting.Indented));
    }

    /// <summary>
    /// True while the player has finished no tutorial mission.
    /// </summary>
    public bool IsFirstTutorialMission()
    {
        // selfInfo is non-null at start and whenever Fill got a self_info object.
        return state.selfInfo.finishedTutorMissions.Count == 0;
    }
}
