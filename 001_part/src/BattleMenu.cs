using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// The battle screen's menu: both decks' card icons, the replay and exit buttons and the rage tutorial.
/// </summary>
public class BattleMenu : MonoBehaviour
{
    public class CardInfo
    {
        public BattleItem id;
        public string description;
        public int level;
    }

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

    public bool allItemsAlreadyOnTheField;

    public bool IsInitialized { get; private set; }

    public void InitPlayerDeck(JArray jDeck, bool isReplay)
    {
        throw new NotImplementedException();
    }

    public void InitEnemyDeck(JArray jDeck, bool isReplay)
    {
        throw new NotImplementedException();
    }

    public void InitEnvironmentCards()
    {
        throw new NotImplementedException();
    }

    public void StartShowingCards(bool displayCardsOverTime = true)
    {
        throw new NotImplementedException();
    }

    public IEnumerator DropWeaponGeneratedItems(JObject jStep)
    {
        throw new NotImplementedException();
    }

    public CardInfo GetPlayerCardInfo(BattleItem id)
    {
        throw new NotImplementedException();
    }

    public CardInfo GetEnemyCardInfo(BattleItem id)
    {
        throw new NotImplementedException();
    }

    public CardInfo GetEnvironmentCardInfo(BattleItem id)
    {
        throw new NotImplementedException();
    }

    public bool IsPlayerCard(BattleItem id)
    {
        throw new NotImplementedException();
    }

    public bool IsEnemyCard(BattleItem id)
    {
        throw new NotImplementedException();
    }

    public void SetEmojiVisible()
    {
        throw new NotImplementedException();
    }

    public void SetExitButtonVisible()
    {
        throw new NotImplementedException();
    }

    public void ShowChatMenu()
    {
        throw new NotImplementedException();
    }

    public void OnReplayPlay()
    {
        throw new NotImplementedException();
    }

    public void OnReplayStop()
    {
        throw new NotImplementedException();
    }

    public void OnReplayRewind()
    {
        throw new NotImplementedException();
    }
}
