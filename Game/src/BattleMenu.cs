/*
 * Builds the battle menu's card icons and card info from each side's deck JSON and from the
 * battle's environment items, reveals the field's hidden items, and drives the replay controls
 * through the global time scale. InitPlayerDeck and InitEnemyDeck clear their side's dictionary
 * and destroy the old icons before building new ones, so they can run again for a new battle. Card
 * lookups try the side's deck first and then the environment cards. StartShowingCards sets
 * IsInitialized at once, but allItemsAlreadyOnTheField only after the reveal coroutine has visited
 * every cell. Several public methods call Awake first, and its steps are safe to repeat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The battle screen's menu: both decks' card icons (from each person's "deck" of {card_id, level}), the battle
/// environment's cards, the emoji, exit and replay buttons and the rage tutorial.
/// A card's info is looked up in the side's deck, then among the environment's cards.
/// </summary>
public class BattleMenu : MonoBehaviour
{
    /// <summary>
    /// One card as the menu knows it: its item, its level (taken from the deck, or 1 for an
    /// environment card) and its localized title.
    /// </summary>
    public class CardInfo
    {
        public BattleItem id;
        public string description;
        public int level;
    }

    /// <summary>
    /// Kept so that the next InitDeck can destroy these icons before making new ones.
    /// </summary>
    public List<CardIcon> playerCardIcons = new List<CardIcon>();
    public List<CardIcon> enemyCardIcons = new List<CardIcon>();

    public GameObject exitBattleButtonTop;
    public GameObject replayButtons;
    public GameObject replayStopButton;
    public GameObject replayPlayButton;
    public GameObject replayRewindPressedButton;
    public GameObject replayRewindUnpressedButton;
    public GameObject replayExitButton;
    public TouchButton cardsTabButton;
    public GridBuilder leftButtonsGridBuilder;

    public RageTutorial rageTutorial;
    public GameObject rageTutorialFlying;

    /// <summary>
    /// Stays false while ShowingCards runs and turns true only after the last cell is checked.
    /// </summary>
    public bool allItemsAlreadyOnTheField;

    public Transform playerCardsRoot;
    public Transform enemyCardsRoot;
    public GameObject emojiButtons;
    public CardIcon cardIconPrefab;
    public float cardShowInterval = 0.1f;
    public float weaponDropTime = 0.3f;
    /// <summary>
    /// Time scale while rewind is pressed; with 3, the replay runs three times as fast.
    /// </summary>
    public float rewindTimeScale = 3f;

    /// <summary>
    /// Keyed by item, so a deck that lists a card twice keeps the level of its last entry.
    /// </summary>
    readonly Dictionary<BattleItem, CardInfo> playerCards = new Dictionary<BattleItem, CardInfo>();
    readonly Dictionary<BattleItem, CardInfo> enemyCards = new Dictionary<BattleItem, CardInfo>();
    readonly Dictionary<BattleItem, CardInfo> environmentCards = new Dictionary<BattleItem, CardInfo>();

    public bool IsInitialized { get; private set; }

    void Awake()
    {
        ChildParts.Ensure(this, ref playerCardsRoot, "PlayerCards");
        ChildParts.Ensure(this, ref enemyCardsRoot, "EnemyCards");
        // Only when unassigned is it found by name and hidden, so a repeated Awake does not hide
        // buttons that SetEmojiVisible or ShowChatMenu have shown.
        if (emojiButtons == null)
        {
            ChildParts.Ensure(this, ref emojiButtons, "EmojiButtons");
            emojiButtons.SetActive(false);
        }
        Label(replayStopButton, "Stop");
        Label(replayPlayButton, "Play");
        Label(replayRewindUnpressedButton, "Rewind");
        Label(replayRewindPressedButton, "Rewinding");
        Label(replayExitButton, "Exit");
    }

    /// <summary>
    /// Writes the label only when the button exists and its text is empty, so a text set in the
    /// scene is kept and repeated calls change nothing.
    /// </summary>
    static void Label(GameObject button, string text)
    {
        if (button != null && string.IsNullOrEmpty(ChildParts.TextOf(button).text)) ChildParts.TextOf(button).text = text;
    }

    public void InitPlayerDeck(JArray jDeck, bool isReplay)
    {
        InitDeck(jDeck, playerCards, playerCardIcons, playerCardsRoot, "Player");
    }

    public void InitEnemyDeck(JArray jDeck, bool isReplay)
    {
        InitDeck(jDeck, enemyCards, enemyCardIcons, enemyCardsRoot, "Enemy");
    }

    /// <summary>
    /// Clearing first drops the previous battle's items, and every environment item gets level 1.
    /// </summary>
    public void InitEnvironmentCards()
    {
        environmentCards.Clear();
        foreach (var id in SingletonMonoBehaviour<Battle>.Instance.environmentItems)
        {
            environmentCards[id] = NewCardInfo(id, 1);
        }
    }

    /// <summary>
    /// Shows the field's items that wait face up but unseen, one by one when displayCardsOverTime; then all items are on the field.
    /// </summary>
    public void StartShowingCards(bool displayCardsOverTime = true)
    {
        IsInitialized = true;
        allItemsAlreadyOnTheField = false;
        StartCoroutine(ShowingCards(displayCardsOverTime));
    }

    /// <summary>
    /// Walks the field column by column (x, then y) and skips cells with no item or with an item
    /// already active. When shown over time, it waits cardShowInterval after each item it reveals,
    /// so 5 hidden items take 0.5 s at 0.1.
    /// </summary>
    IEnumerator ShowingCards(bool displayCardsOverTime)
    {
        var field = SingletonMonoBehaviour<Battle>.Instance.field;
        for (int x = 0; x < field.Width; x++)
        {
            for (int y = 0; y < field.Height; y++)
            {
                var cell = field.GetCell(x, y);
                var item = cell != null ? cell.AttachedItem : null;
                if (item == null || item.gameObject.activeSelf) continue;
                item.gameObject.SetActive(true);
                if (displayCardsOverTime) yield return new WaitForSeconds(cardShowInterval);
            }
        }
        allItemsAlreadyOnTheField = true;
    }

    /// <summary>
    /// A weapon drops the items of the step's "generated_cells" face down on the field.
    /// </summary>
    public IEnumerator DropWeaponGeneratedItems(JObject jStep)
    {
        // The items are placed first, then the caller waits weaponDropTime before going on.
        SingletonMonoBehaviour<Battle>.Instance.field.GenerateHiddenItems((JArray)jStep["generated_cells"]);
        yield return new WaitForSeconds(weaponDropTime);
    }

    /// <summary>
    /// Null when neither the player's deck nor the environment has the card.
    /// </summary>
    public CardInfo GetPlayerCardInfo(BattleItem id)
    {
        return Find(playerCards, id) ?? Find(environmentCards, id);
    }

    public CardInfo GetEnemyCardInfo(BattleItem id)
    {
        return Find(enemyCards, id) ?? Find(environmentCards, id);
    }

    public CardInfo GetEnvironmentCardInfo(BattleItem id)
    {
        return Find(environmentCards, id);
    }

    /// <summary>
    /// Checks the deck only: an environment card is not the player's.
    /// </summary>
    public bool IsPlayerCard(BattleItem id)
    {
        return playerCards.ContainsKey(id);
    }

    public bool IsEnemyCard(BattleItem id)
    {
        return enemyCards.ContainsKey(id);
    }

    /// <summary>
    /// Emojis are sent in live battles other than the tutorial.
    /// </summary>
    public void SetEmojiVisible()
    {
        Awake();
        var battle = SingletonMonoBehaviour<Battle>.Instance;
        // Hidden in replays and in tutorial battles.
        emojiButtons.SetActive(!battle.isReplay && battle.BattleType != BattleType.Tutorial);
    }

    public void SetExitButtonVisible()
    {
        var battle = SingletonMonoBehaviour<Battle>.Instance;
        // Hidden only in a live tutorial battle; replays always show it.
        exitBattleButtonTop.SetActive(battle.isReplay || battle.BattleType != BattleType.Tutorial);
    }

    /// <summary>
    /// The emoji buttons stay over the end window.
    /// </summary>
    public void ShowChatMenu()
    {
        Awake();
        emojiButtons.SetActive(true);
    }

    /// <summary>
    /// An emoji button: the player shows that emoji.
    /// </summary>
    public void OnEmojiButton(int emojiId)
    {
        SingletonMonoBehaviour<Battle>.Instance.EmotePlayer(emojiId);
    }

    /// <summary>
    /// The exit button: a live battle is given up, a replay is left.
    /// </summary>
    public void OnExitButton()
    {
        var battle = SingletonMonoBehaviour<Battle>.Instance;
        // A live battle is ended through Suicide, so leaving counts as giving up.
        if (battle.isReplay) battle.Exit();
        else battle.Suicide();
    }

    public void OnReplayPlay()
    {
        // Time.timeScale applies to the whole game, so Stop also freezes scaled waits such as
        // WaitForSeconds.
        Time.timeScale = 1f;
        SetReplayButtons(false, false);
    }

    public void OnReplayStop()
    {
        Time.timeScale = 0f;
        SetReplayButtons(true, false);
    }

    public void OnReplayRewind()
    {
        Time.timeScale = rewindTimeScale;
        SetReplayButtons(false, true);
    }

    /// <summary>
    /// A stopped replay shows Play in place of Stop, and rewinding shows the pressed rewind button.
    /// After OnReplayStop, Play and the unpressed rewind button are visible.
    /// </summary>
    void SetReplayButtons(bool stopped, bool rewinding)
    {
        replayStopButton.SetActive(!stopped);
        replayPlayButton.SetActive(stopped);
        replayRewindPressedButton.SetActive(rewinding);
        replayRewindUnpressedButton.SetActive(!rewinding);
    }

    void InitDeck(JArray jDeck, Dictionary<BattleItem, CardInfo> cards, List<CardIcon> icons, Transform root, string side)
    {
        Awake();
        cards.Clear();
        foreach (var icon in icons)
        {
            if (icon != null) Destroy(icon.gameObject);
        }
        icons.Clear();
        foreach (JObject jCard in jDeck)
        {
            var id = (BattleItem)jCard["card_id"].Value<int>();
            int level = jCard["level"].Value<int>();
            cards[id] = NewCardInfo(id, level);
            // With no prefab, a bare object with a CardIcon is made. It is activated in case the
            // prefab is inactive, and SetParent(root, false) keeps its local position and scale.
            var icon = cardIconPrefab != null ? Instantiate(cardIconPrefab) : new GameObject().AddComponent<CardIcon>();
            icon.gameObject.SetActive(true);
            icon.transform.SetParent(root, false);
            icon.Init(id, level);
            // For example, "PlayerCard_SHURIKEN".
            icon.name = side + "Card_" + id;
            icons.Add(icon);
        }
    }

    static CardInfo NewCardInfo(BattleItem id, int level)
    {
        return new CardInfo
        {
            id = id,
            level = level,
            description = ChildParts.Localize("CellType_title_" + (int)id, id.ToString())
        };
    }

    static CardInfo Find(Dictionary<BattleItem, CardInfo> cards, BattleItem id)
    {
        CardInfo info;
        return cards.TryGetValue(id, out info) ? info : null;
    }
}
