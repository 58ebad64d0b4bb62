/*
 * Turns server battle JSON into live scene objects and runs the shared round flow around them.
 * JoinPerson builds each spawned Person from a person record and files it under its token in
 * persons and personDeck, which later lookups such as OnItemAddedOnField and ShowEmoji read.
 * Jumping persons wait in personsJumpOutCells until StartBattleWindow closes; personsInJumpCount
 * then counts them down, and InitialWaitingForPersonsAndCards holds the first GiveInputAndRound
 * until all have landed and the cards are placed. OnEndBattleStep hands input back after each step
 * until a finish response arrives. Closing EndBattleWindow starts a coroutine that waits briefly
 * for saved stats, returns pooled objects and loads MetaGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Audio;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Facebook.Unity;
using UnityEngine.UI;
using System.Text;

public partial class Battle : SingletonMonoBehaviour<Battle>
{
    #region common scene stuff
    // ==========================================================================================
    // BEGIN common scene stuff
    // ==========================================================================================

    Person JoinPerson(JObject jPerson, bool jumpOut)
    {
        // Each person is a fresh instance of the spine prefab, parented under the Battle
        // singleton's transform so it sits in the battle scene's hierarchy.
        GameObject spinedGo = (GameObject)Instantiate(personSpinedPrefab);

        spinedGo.transform.SetParent(SingletonMonoBehaviour<Battle>.Instance.transform);

        Person person = spinedGo.GetComponent<Person>();

        // Cosmetic values (skin, face, hat, nickname, avatar) come from the nested personalization
        // object, while health, level, position and rage come from the top-level record.
        JToken jPersonalization = jPerson["personalization"];
        person.token = ((string)jPerson["token"]);
        person.last_used_card_id = ((int?)jPerson["last_used_card_id"]);

        //split face & skin
        if (jPersonalization["skin_id"] != null)
            person.skinId = ((int?)jPersonalization["skin_id"]);
        else
            person.skinId = 1;

        // A missing face_id falls back to the Balance default face, just as a missing skin_id
        // above falls back to 1.
        person.faceId = ((int?)jPersonalization["face_id"]) ?? SingletonMonoBehaviour<Balance>.Instance.GetDefaultFaceId();

        // hatId stays 0 unless personalization.body.head exists; for example body {"head": 5}
        // gives hat 5, and a body without head, or no body at all, gives 0.
        int hatId = 0;
        bool bodyExist = (jPersonalization["body"]) != null;
        if (bodyExist)
        {
            if (((JObject)jPersonalization["body"])["head"] != null)
            {
                hatId = (int)jPersonalization["body"].ToObject<JObject>()["head"];
            }
        }
        person.hatId = hatId;

        // persons is keyed by token, and Dictionary.Add throws on a token that is already present,
        // so a token can be joined only once per battle.
        persons.Add(person.token, person);

        JArray jDeck = (JArray)jPerson["deck"];
        // The deck must be stored in personDeck here, because OnItemAddedOnField indexes
        // personDeck with both the player and the enemy token.
        InitDeckForPerson(person.token, jDeck);

        // Menu card panels are built only while battleStateResponseHandledCount is 0, so later
        // state responses in the same battle leave the shown decks alone.
        if (person.token == playerToken)
        {
            if (battleStateResponseHandledCount == 0)
            {
                menu.InitPlayerDeck(jDeck, isReplay);
            }
        }
        else
        {
            if (battleStateResponseHandledCount == 0)
            {
                menu.InitEnemyDeck(jDeck, isReplay);
            }
        }

        // The HUD, balloon and message objects are created before the GlobalHUD calls further down
        // use them.
        person.CreateCompactHud();
        person.CreateGlobalHud();
        person.CreateBaloon();
        person.CreateMessages();
        person.UpdateSkin();
        // Each landed jump lowers personsInJumpCount, floored at zero, which
        // InitialWaitingForPersonsAndCards waits on; when the player lands, the highlighted jump
        // target cell is switched off and cleared.
        person.onDidJump = (Person pers) =>
        {
            if (personsInJumpCount > 0)
            {
                personsInJumpCount--;
            }
            if (pers.token == PlayerToken && cellChoosedForJump != null)
            {
                cellChoosedForJump.choosedForJump.SetActive(false);
                cellChoosedForJump = null;
            }
        };

        person.MaxHealth = (int)jPerson["health_max"];
        person.Health = (int)jPerson["health"];
        // The player is shown as the localized "you" until they have changed their nickname; the
        // enemy is "trainer" in training and tutorial battles, otherwise the server nickname or
        // the Balance default.
        if (person.token == PlayerToken)
        {
            if (!SingletonMonoBehaviour<Player>.Instance.state.selfInfo.IsNickNameChanged)
            {
                person.Nickname = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("you");
            }
            else
            {
                person.Nickname = ((string)jPersonalization["nickname"]);
            }
            lastLocalizedPlayerNickname = person.Nickname;
        }
        else
        {
            if (battleType == BattleType.Training || battleType == BattleType.Tutorial)
            {
                person.Nickname = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("trainer");
            }
            else
            {
                person.Nickname = ((string)jPersonalization["nickname"]) ?? SingletonMonoBehaviour<Balance>.Instance.GetDefaultNickname();
            }
            lastLocalizedEnemyNickname = person.Nickname;
        }
        person.Level = (int)jPerson["level"];
        // x and y are field grid coordinates resolved to a Cell through field.GetCell.
        var i = (int)jPerson["x"];
        var j = (int)jPerson["y"];
        person.moveRange = (int)jPerson["move_range"];

        Cell targetCell = field.GetCell(i, j);
        // A jumping person starts beyond the screen edge on its cell's side: x is
        // ±orthographicSize × 1.2 × aspect, so with size 5 and aspect 1.5 it is ±9 while the view
        // edge is at 7.5, at the cell's height.
        if (jumpOut)
        {
            int directionX = -1;
            if (targetCell.transform.position.x > 0)
            {
                directionX = 1;
            }
            person.transform.position = new Vector3(directionX * (camera.orthographicSize * 1.2f) * camera.aspect, targetCell.transform.position.y, 0);
            // The person stays unattached until OnWindowClosed makes it jump to this cell when
            // StartBattleWindow closes.
            personsJumpOutCells.Add(person, targetCell);
        }
        else
        {
            targetCell.AttachPerson(person);
        }
        person.landing = jumpOut;

        AddEffects(jPerson, null, 0);

        int rageCoef = (int)jPerson["rage_coeff"];
        int rageProgress = (int)jPerson["rage_progress"];

        // Card icons switch to rage damage once rage_progress reaches Balance.rageMaxValue.
        UpdateCardsInPanel(person.token, rageProgress, rageCoef);

        person.SetRage(rageProgress);
        person.SetRageCoeff(rageCoef);
        person.GlobalHUD.rageProgress.SetRageMultiplierText(rageCoef);
        // Cups are hidden while the tutorial is active in environments numbered 4 or lower;
        // otherwise the server rating is shown.
        if (SingletonMonoBehaviour<Balance>.Instance.IsTutorialActive && SingletonMonoBehaviour<Battle>.Instance.battleEnvironmentId <= 4)
        {
            person.GlobalHUD.HideCups();
        }
        else
        {
            int rating = (int)jPerson["rating"];
            person.GlobalHUD.SetCupsNumber(rating);
        }

        person.AvatarURL = ((string)jPersonalization["avatar_url"]);
        // The avatar sprite is picked by face and skin, and the third argument is true only for
        // non-player persons; the same flag goes to SetImage.
        if (person.IsPlayer)
        {
            Sprite sprite = AvatarCollection.Get(person.faceId, person.skinId, false);

            person.GlobalHUD.SetImage(sprite, false);
        }
        else
        {
            Sprite sprite = AvatarCollection.Get(person.faceId, person.skinId, true);

            person.GlobalHUD.SetImage(sprite, true);
        }

        person.GlobalHUD.SetHatIcon(false, person.hatId, person.IsPlayer);

        // clan_info is converted with ToObject<JObject>, so the record has to contain it.
        person.GlobalHUD.SetClan(jPerson["clan_info"].ToObject<JObject>());

        // A nonempty avatar_url starts a LoadAvatar request carrying that URL.
        if (!string.IsNullOrEmpty(person.AvatarURL))
        {
            SingletonMonoBehaviour<FacebookAdapter>.Instance.Request(FacebookRequestId.LoadAvatar, new List<object>()
            {
                person.AvatarURL
            });
        }

        return person;
    }

    /// <summary>
    /// Both branches apply one rule to the player's or the enemy's icon list: below rageMaxValue
    /// every icon shows normal damage, at or above it rage damage with the coefficient; for example
    /// max 100, progress 100, coefficient 2 calls SetRageDamage(2).
    /// </summary>
    void UpdateCardsInPanel(string token, int rageProgress, int rageCoef)
    {
        if (token == PlayerToken)
        {
            for (var i = 0; i < menu.playerCardIcons.Count; i++)
            {
                if (rageProgress < SingletonMonoBehaviour<Balance>.Instance.rageMaxValue)
                {
                    menu.playerCardIcons[i].SetNormalDamage();
                }
                else
                {
                    menu.playerCardIcons[i].SetRageDamage(rageCoef);
                }
            }
        }
        else
        {
            for (var i = 0; i < menu.enemyCardIcons.Count; i++)
            {
                if (rageProgress < SingletonMonoBehaviour<Balance>.Instance.rageMaxValue)
                {
                    menu.enemyCardIcons[i].SetNormalDamage();
                }
                else
                {
                    menu.enemyCardIcons[i].SetRageDamage(rageCoef);
                }
            }
        }
    }

    /// <summary>
    /// Builds a card-to-level map from [{card_id, level}] entries, casting ids to BattleItem;
    /// assigning by index replaces any earlier deck for the token, while a card_id repeated within
    /// one deck makes Add throw.
    /// </summary>
    void InitDeckForPerson(string token, JArray jDeck)
    {
        var newDeck = new Dictionary<BattleItem, int>();
        foreach (JToken item in jDeck)
        {
            var jDeckCard = ((JObject)item);
            var cardId = Enum.ToObject(typeof(BattleItem), ((int)jDeckCard["card_id"]));
            var level = (int)jDeckCard["level"];
            newDeck.Add((BattleItem)cardId, level);
        }
        personDeck[token] = newDeck;
    }

    public void Suicide()
    {
        SingletonMonoBehaviour<BattleService>.Instance.SuicidePlayer();
    }

    /// <summary>
    /// Replays never report a win to the battle service.
    /// </summary>
    public void WinBattle()
    {
        if (!isReplay)
        {
            SingletonMonoBehaviour<BattleService>.Instance.WinBattle();
        }
    }

    public void QuitBattle()
    {
        SingletonMonoBehaviour<BattleService>.Instance.QuitBattle();
    }

    /// <summary>
    /// Runs after each battle step: clears the jump target and ticks buffs on every person, then,
    /// unless the finish response has already arrived, gives the next round and resets and hides
    /// the turn timer.
    /// </summary>
    void OnEndBattleStep()
    {
        cellChoosedForJump = null;
        foreach (var pair in persons)
        {
            pair.Value.DecreaseBuffsDurations();
        }
        if (!finishBattleResponseHasCome)
        { 
            GiveInputAndRound(true);
            LegendaryCardTutorial();

            turnTimeout.SetMaxSliderValueAsCurrentValue();
            turnTimeout.SetVisible(false);
            if (!isReplay)
            {
                // Auto show mode for the timer is used only in live battles, not replays.
                turnTimeout.SetAutoShowMode();
            }
        }

        if (battleType == BattleType.Tutorial)
        {
            Tutorial_OnEndBattleStepScenarioAndCheckForImprovisationReplicas();
        }

        // Called without a token, so the health history of every token is logged.
        FlushHealthHistory ();
    }

    /// <summary>
    /// An empty targetToken logs every token's history; otherwise only the matching token's shots
    /// are listed, under "your damages" for the player and "enemy damages" for others.
    /// </summary>
    void FlushHealthHistory (string targetToken = "", int health = -1, int maxHealth = -1)
    {
        var strBuilder = new StringBuilder();

        foreach (KeyValuePair<string, List<HealthChangesShot>> item in healthHistory)
        {
            var token = item.Key;
            if ((string.IsNullOrEmpty (targetToken)) || ((!string.IsNullOrEmpty (targetToken)) && targetToken == token))
            {
                var healthShots = item.Value;
                strBuilder.Append(token == playerToken ? "your damages" : "enemy damages");
                strBuilder.Append("\n");
                foreach (HealthChangesShot shot in healthShots)
                {
                    strBuilder.Append(shot.ToString());
                    strBuilder.Append("\n");
                }
            }
            strBuilder.Append("\n");
        }

        // Debug.Log is called only when the builder holds text.
        if (strBuilder.Length > 0)
        {
            Debug.Log(strBuilder.ToString());
        }
    }

    /// <summary>
    /// Marks the finish as handled, hides the turn timer and, in replays, restores normal speed and
    /// hides the replay controls; EndBattleWindow opens only when finishBattleResponseHasCome,
    /// using the stored jFinishBattle.
    /// </summary>
    public void HandleFinishBattleResponse()
    {
        if (isReplay)
        {
            Time.timeScale = 1.0f;
            menu.replayButtons.SetActive(false);
        }

        var noInternetWindow = SingletonMonoBehaviour<WindowManager>.Instance.GetWindow<NoInternetConnectionWindow>();

        // The no-internet window is switched to its end-battle case before the end window can
        // open.
        noInternetWindow.EndBattleWindowCase = true;

        finishBattleResponseWasHandled = true;
        turnTimeout.gameObject.SetActive(false);
        if (finishBattleResponseHasCome)
        {
            EndBattleWindow window = SingletonMonoBehaviour<WindowManager>.Instance.Open<EndBattleWindow>();
            window.HandleFinishBattle(this.jFinishBattle, this.playerToken, this.battleType, this.turnId, this.isReplay);
        }
    }

    private IEnumerator RefillPoolsPrepareAndLoadMetaGame(bool waitForSaveStats)
    {
        SingletonMonoBehaviour<LoadingWindow>.Instance.SceneName = "MetaGame";
        SingletonMonoBehaviour<LoadingWindow>.Instance.Open();

        // When waitForSaveStats is set, the loop yields once per frame until
        // saveStatsResponseHasCome or 2 seconds of deltaTime have passed; at 60 fps that is about
        // 120 frames.
        var t = 0.0f;
        var waitStatsTimeThresholt = 2.0f;		// max time to wait for save stats server comming answer - crush protection
        if (waitForSaveStats)
        {
            while (!saveStatsResponseHasCome)       // wait for server actions done!
            {
                yield return null;
                t += Time.deltaTime;
                if (waitForSaveStats && t >= waitStatsTimeThresholt)
                {
                    break;
                }
            }
        }

        
        // One extra frame passes before the pools take back their objects and MetaGame loads.
        yield return null;
        battleEffectPool.ReturnAllObjects();
        bulletPool.ReturnAllObjects();
        craterPool.ReturnAllObjects();
        MessagePool.Instance.ReturnAllObjects();

        // PreviousScene is set before loading so MetaGame can tell it was entered from a battle.
        SceneBridge.PreviousScene = Scene.Battle;
        SingletonMonoBehaviour<Loader>.Instance.LoadScene("MetaGame", globalScalePrecent: 0.0f, zeroScalePercent: 1.0f);
    }

    private void OnWindowClosed(Window window)
    {
        // Closing a QuestionWindow restores savedTimeScale: 1 resumes replay play, above 1 resumes
        // rewind, and below 1 only sets the time scale.
        if (window is QuestionWindow)
        {
            if (savedTimeScale == 1.0f) //Play pressed
            {
                menu.OnReplayPlay();
            }
            else if (savedTimeScale > 1.0f) //Rewind pressed. Check if no case 3x jumping
            {
                menu.OnReplayRewind();
            }

            Time.timeScale = savedTimeScale;
        }

        if (window.windowName == "EndBattleWindow")
        {

			SceneBridge.ReturnedFromBattle = true;		// we'll return from battle so flag needed for MetaGame
			SingletonMonoBehaviour<AudioService>.Instance.Play("music_background_menu");     // we return from battle, need to play meta game mausic

            // The menu object is destroyed only for environments above 4.
            if (battleEnvironmentId > 4) {
                UnityEngine.Object.Destroy(menu.gameObject);
            }

			// Saved stats are awaited only after a real finish response outside replays; otherwise
			// the coroutine goes straight to loading.
			var waitForSaveStats = finishBattleResponseHasCome && !isReplay;		// wait for orders if expect 
			StartCoroutine(RefillPoolsPrepareAndLoadMetaGame(waitForSaveStats));

        }
        else if (window.windowName == "StartBattleWindow")
        {
            // On first entry each queued person jumps to its cell and the counter grows by one;
            // onDidJump later counts it back down.
            if (battleEnteredFirstTime)
            {
                //Show Jump Out Persons
                foreach (var pair in personsJumpOutCells)
                {
                    pair.Key.Jump(pair.Value);
                    personsInJumpCount++;

                }
            }
            if (!menu.IsInitialized)
            {
                menu.StartShowingCards();
                //Wait For Initialization
                if (!isReplay)
                {
                    StartCoroutine(InitialWaitingForPersonsAndCards());
                }
            }
        }
    }

    private IEnumerator InitialWaitingForPersonsAndCards()
    {
        // Polls each frame until no person is mid-jump, every card item is on the field and the
        // waiting-for-players indicator is hidden.
        while (personsInJumpCount > 0 || !menu.allItemsAlreadyOnTheField || SingletonMonoBehaviour<BattleUI>.Instance.waitingForPlayers.gameObject.activeSelf)
        {
            yield return null;
        }
        // The tutorial hands control to its scenario; any other battle starts its first round.
        if (battleType == BattleType.Tutorial)
        {	
			Tutorial_AfterPersonsAndCardsSetOnField ();
        }
        else
        {
            GiveInputAndRound(true);
            LegendaryCardTutorial();
        }
    }

    /// <summary>
    /// Sums the positions of every person whose token is not the player's and divides by
    /// persons.Count − 1; with the player plus enemies at x 2 and 4 that is 6 / 2 = 3.
    /// </summary>
    public Vector3 GetAverageCenterOfEnemies()
    {
        Vector3 averageCenter = Vector3.zero;
        foreach (KeyValuePair<string, Person> pair in persons)
        {
            string token = pair.Key;
            Person person = pair.Value;
            if (token != playerToken)
            {
                averageCenter += person.transform.position;
            }
        }
        averageCenter = averageCenter / ((float)persons.Count - 1.0f);
        // DrawRay only draws a debug line in the editor view.
        Debug.DrawRay(averageCenter, Vector3.forward);
        return averageCenter;
    }

    private void GiveInputAndRound(bool mustThinkingALot = false)
    {
        // The move range is shown around the player's current cell.
        var playerCell = persons[playerToken].GetCellUnderBody();
        var point = field.GetXY(playerCell);

        field.ShowMoveRange(point.x, point.y, GetPlayer().moveRange, isReplay);

        // The round label shows turnId + 1, so turnId 0 reads as round 1.
        var roundText = string.Format("{0} {1}", SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("round"), turnId + 1);

        MessagePool.Instance.GetMessage("NextRound", roundText, "Show", false, SingletonMonoBehaviour<BattleUI>.Instance.nextRoundMessageRoot);

        // In live bot battles any running bot coroutine is stopped before a new one starts, so
        // only one bot move is pending at a time.
        if (!isReplay && battleType == BattleType.Bot)
        {
			botPerformedMove = false;
			if (botThinkingAndPerformMoveCoroutine != null) {
				StopCoroutine (botThinkingAndPerformMoveCoroutine);
			}
			botThinkingAndPerformMoveCoroutine = StartCoroutine (BotThinkingAndPerformMove (mustThinkingALot));
        }
    }

    void OnItemAddedOnField(Item item, Field.AddItemStage stage, object data)
    {
        // Both lookups use the indexer, so personDeck must already hold decks for both tokens.
        var itemInPlayerDeck = personDeck[PlayerToken].ContainsKey(item.Id);
        var itemInEnemyDeck = personDeck[EnemyToken].ContainsKey(item.Id);
        if (!isEnemyCardsActive)
        {
            // For environment, shift and show-hidden stages, non-environment items get the common
            // material if they are in the player's deck, else grayscale if only in the enemy's.
            if (stage == Field.AddItemStage.OnEnvironmentStep ||
                stage == Field.AddItemStage.OnShift ||
                stage == Field.AddItemStage.OnShowHidden)
            {
                //Show items only if It isnt an environment step
                if (!environmentItems.Contains(item.Id))
                {
                    if (itemInPlayerDeck)
                    {
                        item.spriteRenderer.material = commonSpriteMaterial;
                        item.additionalSpriteRenderer.material = commonSpriteMaterial;
                    }
                    else if (itemInEnemyDeck)
                    {
                        item.spriteRenderer.material = grayScaledSpriteMaterial;
                        item.additionalSpriteRenderer.material = grayScaledSpriteMaterial;
                    }

                    // On first entry, environment-step items are hidden unless this is the first
                    // tutorial mission.
                    if (battleEnteredFirstTime && stage == Field.AddItemStage.OnEnvironmentStep && !SingletonMonoBehaviour<Player>.Instance.IsFirstTutorialMission())
                    {
                        item.gameObject.SetActive(false);
                        item.HideRedLightAnimation();
                    }
                }

                // An item present in both decks plays the red light and keeps the common material.
                if (itemInPlayerDeck && itemInEnemyDeck && !SingletonMonoBehaviour<Player>.Instance.IsFirstTutorialMission())
                {
                    if (stage == Field.AddItemStage.OnShift || stage == Field.AddItemStage.OnShowHidden || stage == Field.AddItemStage.OnEnvironmentStep || SingletonMonoBehaviour<Player>.Instance.IsFirstTutorialMission())
                    {
                        item.PlayRedLightAnimation();
                        item.spriteRenderer.material = commonSpriteMaterial;
                    }
                }
            }
            else if (stage == Field.AddItemStage.OnAddHidden && !environmentItems.Contains(item.Id))
            {
                // For hidden items, data carries the owner token; the player's own items get
                // sprite "0" and others get "0_r".
                string ownerToken = (string)data;
                var spriteCollection = SingletonMonoBehaviour<Loader>.Instance.GetObject<SpriteCollection>("BattleItem_SpriteCollection");
                bool invisibleWhiteFlag = ownerToken == SingletonMonoBehaviour<Player>.Instance.state.battleServiceInfo.battleToken;
                if (invisibleWhiteFlag)
                {
                    item.spriteRenderer.sprite = spriteCollection.GetSprite("0");
                }
                else
                {
                    item.spriteRenderer.sprite = spriteCollection.GetSprite("0_r");
                }
            }
        }

        // Pitfall traps always get the trap material, whatever the stage or mode.
        if (item.Id == BattleItem.PITFALL_TRAP)
        {
            item.spriteRenderer.material = trapMaterial;
        }
    }

    public void EmotePlayer(int emotionId)
    {
        // The emoji shows locally at once and is then sent to the service; analytics are logged
        // only outside replays.
        ShowEmoji(PlayerToken, emotionId);
        SingletonMonoBehaviour<BattleService>.Instance.EmotePlayer(emotionId);
        if (!isReplay)
        {
            SingletonMonoBehaviour<Analytics>.Instance.LogEvent(AnalyticsEvent.BattleEmoji, new Dictionary<string, object>{
                { "EmojiId", emotionId }
            });
        }

        if (battleType == BattleType.Bot)
        {
            var probabilityNode = SingletonMonoBehaviour<Balance>.Instance.Docs["GameSettings"].SelectSingleNode("row[@key='bot_emoji_answer_probability']");
            var delayMinNode = SingletonMonoBehaviour<Balance>.Instance.Docs["GameSettings"].SelectSingleNode("row[@key='bot_emoji_answer_min_delay']");
            var delayMaxNode = SingletonMonoBehaviour<Balance>.Instance.Docs["GameSettings"].SelectSingleNode("row[@key='bot_emoji_answer_max_delay']");

            // Missing GameSettings rows fall back to probability 0.5 and delays 0.5 to 2.0
            // seconds.
            float probability = probabilityNode != null ? probabilityNode.GetFloat("value") : 0.5f;
            float delayMin = delayMinNode != null ? delayMinNode.GetFloat("value") : 0.5f;
            float delayMax = delayMaxNode != null ? delayMaxNode.GetFloat("value") : 2.0f;

            var random = UnityEngine.Random.Range(0.0f, 1.0f);

            // For example, with probability 0.3 a roll of 0.25 answers and a roll of 0.4 does not.
            var mustAnswer = random <= probability;

            if (mustAnswer)
            {
                var answerDelay = UnityEngine.Random.Range(delayMin, delayMax);
                // Random.Range with integers excludes the upper bound, so the bot picks an emoji
                // from 1 to 9.
                int emojiId = UnityEngine.Random.Range(1, 10);
                StartCoroutine(BotEmotionAnswer(answerDelay, emojiId));
            }
        }
    }

    private IEnumerator BotEmotionAnswer(float answerDelay, int emotionId)
    {
        yield return new WaitForSeconds(answerDelay);

		bool endBattleOpened = SingletonMonoBehaviour<WindowManager>.Instance.IsWindowOpened<EndBattleWindow>();
        bool timeNotPassed = SingletonMonoBehaviour<WindowManager>.Instance.GetWindow<EndBattleWindow>().timeAfterOpen < 5.0f;
        // The enemy emoji is dropped only when EndBattleWindow is open and has been open for 5
        // seconds or more.
        if (!endBattleOpened || timeNotPassed)
        {
            ShowEmoji(EnemyToken, emotionId);
        }
    }

    private void ShowEmoji(string token, int emojiId)
    {
        //if End window was opened, baloon was disabled, show emoji in the End window and return
        if (SingletonMonoBehaviour<WindowManager>.Instance.IsWindowOpened<EndBattleWindow>())
        {
            SingletonMonoBehaviour<WindowManager>.Instance.GetWindow<EndBattleWindow>().ShowEmoji(token, emojiId);
            return;
        }

        var baloon = persons[token].Baloon;

        // Ids below 7 are shown as localized text from the key emoji_N; 7 and above are shown as
        // icons.
        if (emojiId < 7)
        {
            baloon.SetMessageKeyAndLocalize(string.Format("emoji_{0}", emojiId));
        }
        else
        {
            baloon.SetEmojiIcon(emojiId);
        }

        // The balloon is shown with -1 and then hidden after the emotion_lifetime read from
        // GameSettings.
        baloon.Show(-1f);
        XmlNode xmlEmotionDuration = SingletonMonoBehaviour<Balance>.Instance.Docs["GameSettings"].SelectSingleNode("row[@key='emotion_lifetime']");
        float time = xmlEmotionDuration.GetFloat("value");
        baloon.Hide(time);
    }

    /// <summary>
    /// Missing turn_start_time or turn_period pass null and 0 to the timer.
    /// </summary>
    void UpdateTurnTimeout(JObject jResponse)
    {
        DateTime? turnStartTime = null;
        if (jResponse["turn_start_time"] != null)
        {
            turnStartTime = (DateTime?)jResponse["turn_start_time"];
        }

        int turnSecondsPeriod = 0;
        if (jResponse["turn_period"] != null)
        {
            turnSecondsPeriod = (int)jResponse["turn_period"];
        }

        turnTimeout.Init(turnStartTime, turnSecondsPeriod);
    }

    /// <summary>
    /// When the turn time runs out, the timer and move range are hidden and, if a web socket pipe
    /// exists, it waits for signs of life before the no-internet flow.
    /// </summary>
    void OnTurnTimeoutWasted()
    {
        turnTimeout.SetVisible(false);
        field.HideMoveRange();

        Debug.Log("TurnTimeout");
        if (webSocketPipe != null)
        {
            webSocketPipe.WaitForSignsOfLifeAndThenNoInternet();
        }

    }
    #endregion
}
