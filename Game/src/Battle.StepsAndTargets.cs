/*
 * Runs the battle scene's round loop and its reactions to server events. Update takes queued
 * server battle steps one per frame, and only while no step is processing. HandleBattleStep resets
 * per-round flags and UI before starting the ProcessBattleStep coroutine. OnServiceMessageError
 * maps error codes to windows, a reload or a delayed Exit. Player cell choices go to
 * BattleService, or against a bot are held until the bot has moved. Bullets that reach their
 * target apply effects and health changes through HandleTargets, and unhandledTargetsCount is
 * decremented after a per-influence delay.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

using System;
using System.Xml;
using UnityEngine.UI;
using Random = UnityEngine.Random;

using Audio;

/// <summary>
/// Battle scene root.
/// </summary>
public partial class Battle : SingletonMonoBehaviour<Battle>
{
    #region battle steps
    /// <summary>
    /// Called from Update only when battleStepIsProcessing is false and battleStepsQueue is not
    /// empty. It clears the state left by the previous round so the coroutine started at the end
    /// begins from clean flags.
    /// </summary>
    void HandleBattleStep(JObject jBattleStep)
    {
        personsPerformedMoves.Clear();

        // Hide baloons with icons
        HideBaloonsWithMoveIcons();
        field.HideMoveRange();
        DecreaseCratersRoundsRest();
        // OnCellChoosed sets this flag after a move is sent. Clearing it here lets the quit and
        // finish checks in Update proceed again.
        waitingForHandleBattleStepResponse = false;
        playerDamagedEnemy = false;
        enemyDamagedPlayer = false;
        playerFilledRageBar = false;
        enemyDamagedPlayerCardId = BattleItem.UNDEFINED;

        CompleteCurrentEnemyTutorialReplica();

        tutorialCell = null;
        if (HandClicking.Instance.gameObject.activeSelf)
        {
            HandClicking.Instance.Hide();
        }
        
        // These messages, such as the "destroyed" messages added by UtilizeItems, were shown
        // during the previous round. They are returned to the pool here, and the list is cleared
        // so none is returned twice.
        foreach (UIMessage uiMessage in messagesToHideBeforeNextRound)
        {
            MessagePool.Instance.ReturnMessage(uiMessage);
        }
        messagesToHideBeforeNextRound.Clear();

        // The step itself is processed asynchronously, so this method returns before the step has
        // been handled.
        StartCoroutine(ProcessBattleStep(jBattleStep));
    }
    #endregion

    #region HANDLING SERVICE MESSAGES
    public void OpenBadConnectIndicator()
    {
        ConnectionProblemIndicator.Instance.Show();
    }

    public void CloseBadConnectIndicator()
    {
        ConnectionProblemIndicator.Instance.Hide();
    }

    /// <summary>
    /// Returns true for codes 28, 77, 38 and 30, and for 23 and 78 in Player battles. It returns
    /// false for code 24, for 41, 4 and 132, for 23 and 78 in other battle types, and for any code
    /// not listed.
    /// </summary>
    bool OnServiceMessageError(WebSocketPipe webSocketPipe, JObject jResponse)
    {
        int errorCode = jResponse["error_code"].Value<int>();
        bool further = false;

        // Отключем загрузку, если это не просто сообщение об ошибке
        if (errorCode != 38)
        {
            // Every code except 38, unlisted ones included, opens the loading window aimed at the
            // MetaGame scene before the switch runs.
            LoadingWindow.Instance.SceneName = "MetaGame";
            LoadingWindow.Instance.Open();
        }

        switch (errorCode)
        {
            // other player quit battle
            case 24:
                // Code 24 exits after a delay only when the battle is not a Player battle. In
                // Player battles it just closes the waiting window and hides the move range.
                if (WindowManager.Instance.IsWindowOpened<WaitingForPlayersWindow>())
                {
                    WindowManager.Instance.Close<WaitingForPlayersWindow>();
                }
                if (field != null)
                    field.HideMoveRange();
                if (battleType != BattleType.Player)
                {
                    StartCoroutine(DelayedExitAfterImportantSysMessage());
                    further = false;
                }
                break;
            // battle destroy
            case 28:
                // Set before the window opens, so the loader is told not to close the loading
                // window when it finishes.
                Loader.Instance.ForceDontCloseLoadingWindowOnEnd = true;
                if (field != null)
                    field.HideMoveRange(); //он бывает null, если плохой инет был и игрок не попал на поле для битвы

                BattleSelfDestroyedWindow battleSelfDestroyedWindow = WindowManager.Instance.Open<BattleSelfDestroyedWindow>();

                // Pressing OK closes the window and calls Exit, which loads the meta game.
                battleSelfDestroyedWindow.doOnOk = () =>
                {
                    battleSelfDestroyedWindow.Close();
                    Exit();
                };

                further = true;

                break;

            // battle ended by fair play
            case 77:

                if (field != null)
                    field.HideMoveRange(); //он бывает null, если плохой инет был и игрок не попал на поле для битвы

                Loader.Instance.ForceDontCloseLoadingWindowOnEnd = true;

                BattleAdminDestroyedWindow battleAdminDestroyedWindow = WindowManager.Instance.Open<BattleAdminDestroyedWindow>();

                battleAdminDestroyedWindow.doOnOk = () =>
                {
                    battleAdminDestroyedWindow.Close();
                    Exit();
                };

                further = true;
                break;

            //BATTLE NOT FOUND
            case 23:
                
            // Case 23 has no body and falls through into this case, so both codes are handled the
            // same way.
            case 78:
                
                if (field != null)
                    field.HideMoveRange();

                // If the error arrives before battleType is set, the type stored in SceneBridge is
                // used instead.
                if (battleType == BattleType.NONE)
                    battleType = SceneBridge.battleType;
                
                if (battleType == BattleType.Player)
                {
                    Loader.Instance.ForceDontCloseLoadingWindowOnEnd = true;

                    NoBattleMasterWindow noBattleMasterWindow = WindowManager.Instance.Open<NoBattleMasterWindow>();

                    noBattleMasterWindow.doOnOk = () =>
                    {
                    	// The button is disabled while GetLastBattleInfo is pending, so repeated
                    	// presses send no extra requests. The callback passed last re-enables it,
                    	// so the player can press again.
                    	noBattleMasterWindow.okButton.interactable = false;

                        GameService.Instance.GetLastBattleInfo((httpReq, jResp) =>
                                                               {
                                                                   noBattleMasterWindow.Close();
                                                                   HandleLastBattleInfo(httpReq, jResp);
                                                               }, null, null, (httpReq) =>
                                                                              {
                                                                                  noBattleMasterWindow.okButton.interactable = true;
                                                                              });
                    };
                    further = true;
                }
                else
                {
                    Loader.Instance.ForceDontCloseLoadingWindowOnEnd = true;

                    StartCoroutine(DelayedExitAfterImportantSysMessage());
                    further = false;
                }

                break;

            //current battle not found
            case 41: case 4: case 132:

                if (field != null)
                    field.HideMoveRange();

                // Codes 41, 4 and 132 always lead to a delayed exit, whatever the battle type.
                StartCoroutine(DelayedExitAfterImportantSysMessage());
                further = false;
                break;

            case 38:  //Дублирует socket error
                further = true;
                break;
            case 30:
                CleanAndReloadBattle();
                further = true;
                break;
        }
        return further;
    }

    /// <summary>
    /// Waits 7 seconds and then opens the waiting window. It keeps the window open for the rest of
    /// join_battle_call_timeout from GameSettings; with a timeout of 20, the second wait is 20 - 7
    /// = 13 seconds. The battle is then reloaded only if every window still open is a
    /// StartBattleWindow, or none is open.
    /// </summary>
    IEnumerator DelayedShowWaitingForPlayerWindow()
    {
        float waitingForPlayersWindowDelay = 7f;

        yield return new WaitForSeconds(waitingForPlayersWindowDelay);

        var waitingForPlayersWindow = WindowManager.Instance.Open<WaitingForPlayersWindow>();

        XmlNode xnJoinBattleCallTimeout = SingletonMonoBehaviour<Balance>.Instance.Docs["GameSettings"].SelectSingleNode("row[@key='join_battle_call_timeout']");
        int joinBattleCallTimeout = xnJoinBattleCallTimeout.GetInt("value");
        float additionalWaitTime = joinBattleCallTimeout - waitingForPlayersWindowDelay;

        yield return new WaitForSeconds(additionalWaitTime);

        waitingForPlayersWindow.Close();

        var clonedOpenedWindows = WindowManager.Instance.GetOpenedWindows();

        // StartBattleWindow instances are ignored when deciding whether any other window blocks
        // the reload.
        clonedOpenedWindows.RemoveAll(w => w is StartBattleWindow);

        if (clonedOpenedWindows.Count == 0)
        {
            CleanAndReloadBattle();
        }
    }

    /// <summary>
    /// Запускает покидание битвы после отображения сообщения о системной ошибке, пришедшего в BattleScene 
    /// </summary>
    IEnumerator DelayedExitAfterImportantSysMessage()
    {
        // Setting this flag also keeps OnWindowOpened from moving the menu and showing chat when
        // the end-battle window appears.
        battleEndedByTimeout = true;
        yield return new WaitForSeconds(2f);
        Exit();
    }
    #endregion

    /// <summary>
    /// Marks the return in SceneBridge, switches from battle sound to menu music, then starts the
    /// coroutine that refills pools and loads the meta game.
    /// </summary>
    public void Exit()
    {
        SceneBridge.ReturnedFromBattle = true;

        StopBattleSound();
        AudioService.Instance.Play("music_background_menu");

        StartCoroutine(RefillPoolsPrepareAndLoadMetaGame(false));
    }

    public void OnNoInternetInCaseOfEndBattleWindow(WebSocketPipe wsp)
    {
        // The end-battle window is closed before exiting, so it is not left open during the scene
        // change.
        var endBattleWindow = WindowManager.Instance.GetWindow<EndBattleWindow>();
        endBattleWindow.Close();
        Exit();
    }

    /// <summary>
    /// The window handlers subscribed here are removed again in OnDisable.
    /// </summary>
    private void OnEnable()
    {
        WindowManager.Instance.onWindowClosed += OnWindowClosed;
        WindowManager.Instance.onWindowOpened += OnWindowOpened;
        FacebookAdapter.Instance.Subscribe(new FacebookEventSubscribe()
                                           {
                                               action = OnPlayerAvatarUpdate, id = FacebookResponseId.FRIENDS_AVATAR_UPDATED, requester = this
                                           });
    }

    void OnWindowOpened(Window window)
    {
        // The current time scale is stored when a question window opens. The replay is stopped
        // only if time was running, that is, the scale was above zero.
        if (window is QuestionWindow)
        {
            savedTimeScale = Time.timeScale;
            if (savedTimeScale > 0)
            {
                menu.OnReplayStop();
            }
        }

        if (window is EndBattleWindow)
        {
            StopBattleSound();
            // Only for environment ids above 4, and only when the battle did not end by timeout,
            // the menu is moved under BattleUI's parent. Chat is then shown for live battles but
            // not for replays.
            if (battleEnvironmentId > 4)
            {
                if (!battleEndedByTimeout)
                {
                    menu.transform.SetParent(BattleUI.Instance.transform.parent, false);
                    if (!isReplay)
                    {
                        menu.ShowChatMenu();
                    }
                }
            }
        }
    }

    void OnDisable()
    {
        // Checked first, so that unsubscribing does not touch a WindowManager that no longer
        // exists during teardown.
        if (WindowManager.DoesInstanceExist())
        {
            WindowManager.Instance.onWindowClosed -= OnWindowClosed;
            WindowManager.Instance.onWindowOpened -= OnWindowOpened;
        }

        if (MessagePool.Instance != null)
        {
            // All active messages in the "System" group are returned to the pool, so none stays
            // visible after the battle object is disabled.
            var activeMessages = MessagePool.Instance.GetActiveObjects("System");

            foreach (var messageObj in activeMessages)
            {
                MessagePool.Instance.ReturnMessage(messageObj.GetComponent<UIMessage>());
            }
        }
    }

    /// <summary>
    /// Only balloons that are visible and show an icon are hidden; balloons with other content stay
    /// on screen.
    /// </summary>
    void HideBaloonsWithMoveIcons()
    {
        foreach (var personDictEntry in persons)
        {
            var person = personDictEntry.Value;
            if (person.Baloon.IsVisible && person.Baloon.ContentType == BaloonContentType.Icon)
            {
                person.Baloon.Hide();
            }
        }
    }

    /// <summary>
    /// While a tutorial cell is set, any other cell is ignored. Against a bot, the chosen point is
    /// stored and Update sends it once botPerformedMove is true; otherwise it goes straight to
    /// BattleService with the current turnId. The previous cell's jump marker is turned off, so
    /// only one marker shows at a time.
    /// </summary>
    void OnCellChoosed(Cell cell)
    {
        if (tutorialCell != null && cell != tutorialCell)
            return;
        
       	PointXY choosedPoint = field.GetXY(cell);

        if (battleType == BattleType.Bot)
        {
            playerPerformedMoveAgainstBot = choosedPoint;
            GetEnemy().Baloon.SetMovePerformedInfo(false);
            GetEnemy().Baloon.Show(showMoveStatusDelay);
        }
        else
        {
            SingletonMonoBehaviour<BattleService>.Instance.MovePlayer(choosedPoint.x, choosedPoint.y, turnId);
        }

        if (cellChoosedForJump != null)
            cellChoosedForJump.choosedForJump.SetActive(false);

        cellChoosedForJump = cell;
        cellChoosedForJump.choosedForJump.SetActive(true);

        battleEffectPool.GetEffect("ChooseCell", cell.transform.position, field.otherObjectsTransform);
        // Blocks Update from handling a quit or finish response until HandleBattleStep clears the
        // flag for the next step.
        waitingForHandleBattleStepResponse = true;
        field.HideMoveRange();
    }

    /// <summary>
    /// Replaces the bullet's arrival callback. The bullet data is treated as an InfluenceEpicenter,
    /// its targets are handled, and the optional action runs after that.
    /// </summary>
    public void RegisterBullet(Bullet bullet, System.Action richTargetAction = null)
    {

        bullet.onRichTarget = (bulletData) =>
            {
                var influence = (InfluenceEpicenter)bulletData;

                HandleTargets(influence.jTargets, influence);

                if (richTargetAction != null)
                    richTargetAction();

            };
    }

    /// <summary>
    /// Each active crater counts down one round. HandleBattleStep calls this once per battle step.
    /// </summary>
    public void DecreaseCratersRoundsRest()
    {
        var activeCraters = craterPool.GetActiveCraters();

        foreach (Crater crater in activeCraters)
        {
            crater.DecreaseRoundsRest();
        }
    }

    void Update()
    {
        if (trapHighlightingController.enabled)
        {
            var trapAnimFloatParam = trapHighlightingController.GetFloat("TrapColor");
            // The animator float t tints the trap from white to red: t = 0 gives (1, 1, 1), and t
            // = 1 gives (1, 0, 0).
            Color trapColor = new Color(1, 1 - trapAnimFloatParam, 1 - trapAnimFloatParam);

            trapMaterial.SetColor("_Color", trapColor);
        }

        // A negative timer means the timer is stopped; only a non-negative value accumulates frame
        // time.
        if (battleStepDurationTimer >= 0f)
        {
            battleStepDurationTimer += Time.deltaTime;
        }

        if (!battleStepIsProcessing && battleStepsQueue.Count > 0)
        {
            // At most one queued step starts per frame, and only after the previous one has
            // finished processing.
            JObject jResp = battleStepsQueue.Dequeue();
            HandleBattleStep(jResp);
        }

        // The quit response is handled once. It waits until no important Spine animations are
        // running and no move is awaiting a step.
        if (quitBattleResponseHasCome && importantSpineAnimationsCount == 0 && !waitingForHandleBattleStepResponse && !quitBattleResponseHandled)
        {
            battleEndedByTimeout = true;
            HandleQuitBattle();
        }

        // Against a bot, the stored move is sent only after both the player has chosen a cell and
        // the bot has moved. Nulling the point afterwards makes sure it is sent once.
        if (battleType == BattleType.Bot && playerPerformedMoveAgainstBot != null && botPerformedMove)
        {
            SingletonMonoBehaviour<BattleService>.Instance.MovePlayer(playerPerformedMoveAgainstBot.x, playerPerformedMoveAgainstBot.y, turnId);
            playerPerformedMoveAgainstBot = null;
        }

        if (finishBattleResponseHasCome && importantSpineAnimationsCount == 0 && !finishBattleResponseWasHandled && !waitingForHandleBattleStepResponse)
        {
            // This condition reduces to suicideResponseHasCome or no step processing. The finish
            // response also waits until no tutorial enemy replica is active.
            if (suicideResponseHasCome || (!suicideResponseHasCome && !battleStepIsProcessing))
            {

                if (currentTutorialEnemyReplica == TutorialEnemyReplica.None)
                {
                    HandleFinishBattleResponse();
                }
            }

        }
    }

    /// <summary>
    /// Marks the no-internet window for the end-battle case, flags the quit as handled so Update
    /// does not repeat it, and opens the end window as a draw with zero values.
    /// </summary>
    void HandleQuitBattle()
    {
        NoInternetConnectionWindow noInternetConnectionWindow = WindowManager.Instance.GetWindow<NoInternetConnectionWindow>();
        noInternetConnectionWindow.EndBattleWindowCase = true;
        quitBattleResponseHandled = true;
        BattleResult battleResult = BattleResult.Draw;

        var endBattleWindow = WindowManager.Instance.Open<EndBattleWindow>();
        endBattleWindow.Init(persons[PlayerToken].Nickname, persons[EnemyToken].Nickname, battleResult, 0, -1, 0, isReplay);
    }

    #region Utilize items
    /// <summary>
    /// Each entry names a person token and the cell whose attached item is destroyed. A "destroyed"
    /// message with the card description is shown over that person and kept until the next round.
    /// There is a single wait after all items, not one wait per item.
    /// </summary>
    IEnumerator UtilizeItems(JArray jPersons)
    {
        foreach (JObject jPerson in jPersons)
        {
            string token = jPerson["token"].Value<string>();
            int x = jPerson["x"].Value<int>();
            int y = jPerson["y"].Value<int>();

            Cell cell = field.GetCell(x, y);
            Item item = cell.AttachedItem;

            // In tutorial battles, an item removed for the player's token is recorded as the
            // enemy's destroyed item, together with its id.
            if (token == playerToken && battleType == BattleType.Tutorial)
            {
                enemyItemDestroyed = true;
                enemyItemDestroyedId = (int)item.Id;
            }

            battleEffectPool.GetEffect("UseItem", cell.transform.position, field.otherObjectsTransform);
            GameObject.Destroy(item.gameObject);

            // The card info comes from the opposite side: for the player's token the enemy's card
            // is used, and for any other token the player's card is used.
            BattleMenu.CardInfo usedItem = token == playerToken ? menu.GetEnemyCardInfo(item.Id) : menu.GetPlayerCardInfo(item.Id);

            var destroySystemMessage = MessagePool.Instance.GetMessage("UseItem", SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("destroyed").ToUpper(),
                                                                       "Show", false,
                                                                       persons[token].MessagesCentered.transform);
            messagesToHideBeforeNextRound.Add(destroySystemMessage);
            var useItemMessage = destroySystemMessage.GetComponent<UseItemMessage>();
            useItemMessage.additionalText.text = usedItem.description;
            useItemMessage.buffFormatter.gameObject.SetActive(false);
            useItemMessage.verticalFormatter.Format();

            AudioService.Instance.Play("cell_destoryed");
        }

        yield return new WaitForSeconds(utilizeItemsTiming);
    }
    #endregion

    #region Handle targets

    /// <summary>
    /// Each target is handled in array order with the same epicenter.
    /// </summary>
    void HandleTargets(JArray jTargets, InfluenceEpicenter influenceEpicenter = null)
    {
        foreach (JObject jTarget in jTargets)
        {
            HandleTarget(jTarget, influenceEpicenter);
        }
    }

    /// <summary>
    /// Does nothing when the epicenter is null or no side has a mirror in its deck. Influences
    /// listed in environmentItems are never recorded on mirrors.
    /// </summary>
    void SetMirrorsIcon(InfluenceEpicenter influenceEpicenter)
    {
        if (influenceEpicenter != null)
        {
            bool playerHasMirrors = personDeck[playerToken].ContainsKey(BattleItem.MIRROR);
            bool enemyHasMirrors = personDeck[enemyToken].ContainsKey(BattleItem.MIRROR);
            bool mirrorExists = playerHasMirrors || enemyHasMirrors;

            bool effectReceiverIsPlayer = influenceEpicenter.influence != null && influenceEpicenter.influence.person != null && influenceEpicenter.influence.person.token == playerToken;
            bool effectReceiverIsEnemy = influenceEpicenter.influence != null && influenceEpicenter.influence.person != null && influenceEpicenter.influence.person.token == enemyToken;


            if (mirrorExists)
            {
                // When the player receives the effect and owns mirrors, the influence id is stored
                // as the last used card. It is also set on every mirror cell on the field and on
                // the player's mirror card icon.
                if (effectReceiverIsPlayer && playerHasMirrors)
                {
                    // Не зеркало окружения.
                    if (!environmentItems.Contains(influenceEpicenter.influence.id))
                    {
                        persons[playerToken].last_used_card_id = (int)influenceEpicenter.influence.id;

                        List<Cell> mirrorsCells = field.GetCellOfType(BattleItem.MIRROR);
                        foreach (Cell cell in mirrorsCells)
                        {
                            cell.AttachedItem.SetAdditionalValue((int)influenceEpicenter.influence.id);    
                        }
                        CardIcon mirrorCardIcon = menu.playerCardIcons.Find(ci => ci.id == BattleItem.MIRROR);
                        mirrorCardIcon.SetAdditionalItemId(influenceEpicenter.influence.id);
                    }
                }
                else if (effectReceiverIsEnemy && enemyHasMirrors)
                {
                    if (!environmentItems.Contains(influenceEpicenter.influence.id))
                    {
                        persons[enemyToken].last_used_card_id = (int)influenceEpicenter.influence.id;
                        
                        CardIcon mirrorCardIcon = menu.enemyCardIcons.Find(ci => ci.id == BattleItem.MIRROR);
                        mirrorCardIcon.SetAdditionalItemId(influenceEpicenter.influence.id);

                        // Field mirrors take the enemy's influence only when the player has no
                        // mirrors, so the player's mirrors keep the player's value.
                        if (!playerHasMirrors)
                        {
                            List<Cell> mirrorsCells = field.GetCellOfType(BattleItem.MIRROR);
                            foreach (Cell cell in mirrorsCells)
                            {
                                cell.AttachedItem.SetAdditionalValue((int)influenceEpicenter.influence.id);    
                            }
                        }
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Targets with effects apply health changes first and then pass the corrected value to
    /// AddEffects. Targets without effects add effects first and then apply health changes. In both
    /// orders, REFLECTION and BAT corrections are routed to their handlers, and a non-null
    /// epicenter starts the delayed decrement of unhandledTargetsCount.
    /// </summary>
    void HandleTarget(JObject jTarget, InfluenceEpicenter influenceEpicenter = null)
    {
        Debug.Log("HandleTarget");

        JArray effects = (JArray)jTarget["effects"];
            bool hasEffects = effects != null && effects.Count > 0;
        if (hasEffects)
            {
                // effect => apply health changes
                int correctValue = ApplyHealthChanges(jTarget, influenceEpicenter, false, (jt, jc, ie) =>
                                                      {
                    int id = jc["id"].Value<int>();
                    if (id == (int)BattleItem.REFLECTION)
                    {
                        CheckReflectionsShort(jc, ie);
                    }
                    else if (id == (int)BattleItem.BAT)
                    {
                        CheckBatHealShort(jt, jc, ie);
                    }
                },
                                                      ie =>
                                                      {
                    if (ie != null)
                        StartCoroutine(WaitAndNoteTargetHandled(ie));
                });
                AddEffects(jTarget, influenceEpicenter, correctValue);
            }
            else
            {
                // no effect => add effects => apply health changes
                AddEffects(jTarget, influenceEpicenter);
                ApplyHealthChanges(jTarget, influenceEpicenter, true, (jt, jc, ie) =>
                                   {
                    int id = jc["id"].Value<int>();
                    if (id == (int)BattleItem.REFLECTION)
                    {
                        CheckReflectionsShort(jc, ie);
                    }
                    else if (id == (int)BattleItem.BAT)
                    {
                        CheckBatHealShort(jt, jc, ie);
                    }
                },
                                   ie =>
                                   {
                    if (ie != null)
                        StartCoroutine(WaitAndNoteTargetHandled(ie));
                });
            }
    }

    /// <summary>
    /// A correction without a token does nothing. With a token, a partial copy of the epicenter is
    /// relabelled REFLECTION with rage reset, and a synthetic target applies the value as damage to
    /// that token; a value of 5 becomes a delta of -5.
    /// </summary>
    void CheckReflectionsShort(JObject jCorrect, InfluenceEpicenter influenceEpicenter)
    {
        BattleItem id = (BattleItem)jCorrect["id"].Value<int>();
        int value = jCorrect["value"].Value<int>();

        JToken jTemp;
        if (jCorrect.TryGetValue("token", out jTemp))
        {
            string token = jCorrect["token"].Value<string>();

            InfluenceEpicenter replicatedEpicenter = influenceEpicenter.DeepCopy_NotFull();
            replicatedEpicenter.influence.id = BattleItem.REFLECTION;
            replicatedEpicenter.influence.rageAppliedAndUpgraded = false;

            JObject replicatedJTarget = new JObject();
            JObject replicatedHealthChanges = new JObject();
            replicatedHealthChanges.Add("delta", -value);
            replicatedJTarget.Add("health_changes", replicatedHealthChanges);
            replicatedJTarget.Add("token", token);
            ApplyHealthChanges(replicatedJTarget, replicatedEpicenter, true, null, null);
        }
    }

    /// <summary>
    /// Instead of healing at once, a BatFlying bullet flies from the target's own token to the
    /// correction's token. The positive value is applied when the bullet arrives; a value of 3
    /// heals 3 at that moment.
    /// </summary>
    void CheckBatHealShort(JObject jTarget, JObject jCorrect, InfluenceEpicenter influenceEpicenter)
    {
        string token;

        int id = jCorrect["id"].Value<int>();
        int value = jCorrect["value"].Value<int>();

        JToken jTemp;
        if (jCorrect.TryGetValue("token", out jTemp))
        {
            token = jCorrect["token"].Value<string>();
            if (id == (int)BattleItem.BAT)
            {
                string casterToken = jTarget["token"].Value<string>();
                Vector3 firePoint = persons[casterToken].GetCenterPosition();
                Vector3 targetPoint = persons[token].GetCenterPosition();
                Bullet bat = bulletPool.GetBullet("BatFlying", firePoint, targetPoint, influenceEpicenter);
                Vector3 batTarget = targetPoint;
                // The target point keeps the bat's own z, so LookAt turns the bat within its plane
                // rather than tilting it toward the camera depth.
                batTarget.z = bat.transform.position.z;
                bat.transform.LookAt(batTarget, Vector3.up);
                bat.onRichTarget = (bulletData) =>
                {
                    InfluenceEpicenter replicatedEpicenter = influenceEpicenter.DeepCopy_NotFull();
                    replicatedEpicenter.influence.id = BattleItem.BAT;
                    replicatedEpicenter.influence.rageAppliedAndUpgraded = false;

                    JObject replicatedJTarget = new JObject();
                    JObject replicatedHealthChanges = new JObject();
                    replicatedHealthChanges.Add("delta", value);
                    replicatedJTarget.Add("health_changes", replicatedHealthChanges);
                    replicatedJTarget.Add("token", token);
                    ApplyHealthChanges(replicatedJTarget, replicatedEpicenter, true, null, null);
                };
            }
        }
    }

    /// <summary>
    /// Looks up the timing for the influence id and falls back to the UNDEFINED entry when there is
    /// none. After that delay, unhandledTargetsCount is decremented once.
    /// </summary>
    IEnumerator WaitAndNoteTargetHandled(InfluenceEpicenter influenceEpicenter)
    {
        var influenceTiming = handleTargetTimings.Find(it => it.influence == influenceEpicenter.influence.id);
        if (influenceTiming == null)
        {
            influenceTiming = handleTargetTimings.Find(it => it.influence == BattleItem.UNDEFINED);
        }
        yield return new WaitForSeconds(influenceTiming.timing);
        unhandledTargetsCount--;
    }

    #endregion

}
