/*
 * Runs the tutorial side of a battle: handlers for server steps that collect rage potions, kill
 * persons and shift the field, plus a one-slot system of tutorial speech balloons.
 * ShowEnemyTutorialReplica and ShowTutorialBaloon share one coroutine handle and the fields
 * currentTutorialEnemyReplica, replicaTime and onTutorialReplicaComplete. Each new request stops
 * the running balloon coroutine and finishes it through CompleteCurrentEnemyTutorialReplica before
 * starting its own, so only the latest request keeps running. After each battle step,
 * Tutorial_OnEndBattleStepScenarioAndCheckForImprovisationReplicas picks one of three things: a
 * scripted replica for the current tutorial mission, a first-use-card replica from FirstUsedCard,
 * or a random improvisation remark. Completion callbacks restore the move range that was hidden
 * for a replica and record shown replicas in Player.Instance.showedEnemyReplicas, which later
 * checks read.
 */
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Управляет полем и глобальным ходом боя.
/// </summary>
public partial class Battle : SingletonMonoBehaviour<Battle>
{
    /// <summary>
    /// Handles one server step in which persons pick up rage potions. For each entry it plays a
    /// RageAura effect on the person, consumes the cell item, updates the card panel and applies
    /// the new rage progress and coefficient. The pause of collectRagePotionsTiming happens once,
    /// after all entries, not once per person.
    /// </summary>
    private IEnumerator CollectRagePotions(JArray jPersons)
    {
        foreach (JObject jPerson in jPersons)
        {
            // The token is the key into persons and also the argument for UseCellItem and
            // UpdateCardsInPanel, so every entry must carry a token known to this battle.
            string token = jPerson["token"].Value<string>();
            Person person = persons[token];
            // The effect is placed at the person's centre and parented under the field's
            // other-objects transform, then attached to the person by PutEffectOver.
            RapidEffect effect = battleEffectPool.GetEffect("RageAura", person.GetCenterPosition(), field.otherObjectsTransform);
            person.PutEffectOver(effect);
            UseCellItem(token);
            int rageCoeef = jPerson["rage_coeff"].Value<int>();
            int rage = jPerson["rage_progress"].Value<int>();
            // The cards panel is updated with the new values before the person's own rage bar is
            // set.
            UpdateCardsInPanel(token, rage, rageCoeef);

            // The callback runs only when SetRage invokes it. For the player it raises
            // playerFilledRageBar, which the third tutorial mission reads to show the
            // RageBarFilled replica.
            person.SetRage(
                rage,
                () =>
                {
                    if (person.IsPlayer) playerFilledRageBar = true;
                }
            );
            // The coefficient is applied after SetRage, so the rage progress is set before the
            // multiplier changes.
            person.SetRageCoeff(rageCoeef);
        }
        yield return new WaitForSeconds(collectRagePotionsTiming);
    }

    /// <summary>
    /// Kills every entry whose status is killed. It then holds the step sequence until the tutorial
    /// balloon slot is empty again.
    /// </summary>
    private IEnumerator KillPersons(JArray jPersons)
    {
        // True when two or more entries have the status killed. The same value is passed to every
        // KillPerson call.
        bool bothKilled = jPersons.Count(p => p["status"].Value<string>() == "killed") >= 2;

        foreach (JObject jPerson in jPersons)
        {
            string status = jPerson["status"].Value<string>();
            // Entries with any other status are ignored here.
            if (status == "killed")
            {
                string token = jPerson["token"].Value<string>();
                KillPerson(token, bothKilled);
            }
        }
        // The coroutine does not finish while any replica is active. A Manual replica
        // keeps it waiting until that replica is stopped.
        while (currentTutorialEnemyReplica != TutorialEnemyReplica.None)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Shifts the battle field by one column, using the item types for the new column sent in the
    /// step. The persons standing in the first column are detached while the shift runs.
    /// </summary>
    private IEnumerator ShiftField(JObject jStep)
    {
        JArray jColumn = (JArray)jStep["new_battle_column"];
        // new_battle_column must be a JSON array of integers; ToObject converts it to the item
        // list passed to field.Shift.
        List<int> columnItems = jColumn.ToObject<List<int>>();

        // Сначала убираем айтемы из первой колонки
        field.RemoveItemsFromFirstColumn();

        // Убираем все фигуры с первой клетки
        DetachPersonsAtFirstColumn();

        // Ждём когда уберутся объекты
        bool fieldShifted = false;
        // The callback sets a local flag that the loop below polls every frame. If Shift calls it
        // at once, the loop ends without yielding.
        field.Shift(
            columnItems,
            () =>
            {
                fieldShifted = true;
            }
        );
        // The sound starts when the shift begins, not when it finishes.
        Audio.AudioService.Instance.Play("field_shift");

        while (!fieldShifted)
        {
            yield return null;
        }

        // Теперь назначаем позиции им во всех колонках
        AttachDetachedPersons();
    }

    /// <summary>
    /// Показать текст персонажа над головой.
    /// </summary>
    /// <param name="enemyReplica">Сообщение.</param>
    /// <param name="canBeSkipped">Можно ли пропустить сообщение.</param>
    /// <param name="onComplete">Колбек после завершения.</param>
    private void ShowEnemyTutorialReplica(TutorialEnemyReplica enemyReplica, bool canBeSkipped = true, System.Action<TutorialEnemyReplica> onComplete = null)
    {
        // Stopping the old coroutine first keeps it from running its own tail later. Completing it
        // then logs it, runs its stored callback once and hides both balloons. If no replica is
        // active, the completion step only hides any visible balloon.
        if (tutorialEnemyReplicaCoroutine != null)
        {
            StopCoroutine(tutorialEnemyReplicaCoroutine);
            CompleteCurrentEnemyTutorialReplica();
        }
        // The handle is stored so that the next request can stop this coroutine.
        tutorialEnemyReplicaCoroutine = StartCoroutine(ShowEnemyTutorialReplicaCoroutine(enemyReplica, canBeSkipped, onComplete));
    }

    /// <summary>
    /// Показать текст в бабле.
    /// </summary>
    /// <param name="enemyReplica">Сообщение.</param>
    /// <param name="baloonPosition">Положение баблона.</param>
    /// <param name="canBeSkipped">Можно ли пропустить сообщение.</param>
    /// <param name="onComplete">Колбек после завершения.</param>
    private void ShowTutorialBaloon(TutorialEnemyReplica enemyReplica, Vector3 baloonPosition, bool canBeSkipped = true, System.Action<TutorialEnemyReplica> onComplete = null)
    {
        // Uses the same stop-then-complete order as ShowEnemyTutorialReplica, because both methods
        // share one coroutine handle and one set of replica fields.
        if (tutorialEnemyReplicaCoroutine != null)
        {
            StopCoroutine(tutorialEnemyReplicaCoroutine);
            CompleteCurrentEnemyTutorialReplica();
        }
        tutorialEnemyReplicaCoroutine = StartCoroutine(ShowTutorialBaloonCoroutine(enemyReplica, baloonPosition, canBeSkipped, onComplete));
    }

    /// <summary>
    /// Shows a replica in the screen balloon at a canvas position. It then waits as the replica's
    /// type requires and finishes with an analytics event and the onComplete callback.
    /// </summary>
    private IEnumerator ShowTutorialBaloonCoroutine(TutorialEnemyReplica enemyReplica, Vector3 baloonPosition, bool canBeSkipped = true, System.Action<TutorialEnemyReplica> onComplete = null)
    {
        // The enum value must be a key of tutorialEnemyReplicaKeys; the entry supplies the text
        // key, the wait time and the type.
        TutorialReplica tutorialReplica = tutorialEnemyReplicaKeys[enemyReplica];
        string messageKey = tutorialReplica.GetKey();

        // A key already in the set is not displayed at all. The coroutine jumps to the tail: it
        // logs, clears the slot and calls onComplete at once.
        if (!allreadyShowedImprovisationReplicas.Contains(messageKey))
        {
            // Only these four improvisation replicas are added to the set, so only they are shown
            // once for as long as the set holds their key. Every other replica can be shown again.
            if (enemyReplica == TutorialEnemyReplica.ImprovisationNoMove ||
                enemyReplica == TutorialEnemyReplica.ImprovisationDanceOrFight ||
                enemyReplica == TutorialEnemyReplica.ImprovisationGoodHit ||
                enemyReplica == TutorialEnemyReplica.ImprovisationRememberShield
            )
            {
                allreadyShowedImprovisationReplicas.Add(messageKey);
            }
            BattleUI.Instance.tutorialBaloon.SetMessageKeyAndLocalize(messageKey);
            // The configured offset is added to the given canvas position. LegendaryCardTutorial
            // passes the canvas point of a card cell.
            BattleUI.Instance.tutorialBaloon.transform.position = baloonPosition + BattleUI.Instance.tutorialBaloonOffset;
            BattleUI.Instance.tutorialBaloon.Show();
            currentTutorialEnemyReplica = enemyReplica;
            // Storing the callback lets CompleteCurrentEnemyTutorialReplica run it if this
            // coroutine is stopped before it reaches its own tail.
            onTutorialReplicaComplete = onComplete;
            replicaTime = 0;
            float timeToWait = tutorialReplica.timeToWait;

            // Here the timed wait ignores clicks. Once timeToWait has passed, the balloon waits
            // for a left click while no window is open. For example, with timeToWait 2 the balloon
            // stays at least 2 seconds and then until a click. With canBeSkipped false the second
            // loop never breaks, so only an outside stop ends it.
            if (tutorialReplica.type == TutorialReplica.Type.OutTimeOrSkipped)
            {
                // replicaTime was set to 0 just above, so this loop runs until the accumulated
                // frame time reaches timeToWait. A negative value would also end it.
                while (replicaTime >= 0 && replicaTime < timeToWait)
                {
                    replicaTime += Time.deltaTime;
                    yield return null;
                }
                while (true)
                {
                    if (canBeSkipped && Input.GetMouseButtonDown(0) && !WindowManager.Instance.IsAnyWindowOpened())
                    {
                        break;
                    }
                    yield return null;
                }
            }
            else // Manual
            {
                // This loop never ends by itself. A Manual balloon stays up until the
                // coroutine is stopped, which ShowEnemyTutorialReplica and ShowTutorialBaloon do
                // before CompleteCurrentEnemyTutorialReplica hides it and runs the stored
                // callback.
                while (true)
                {
                    replicaTime += Time.deltaTime;
                    yield return null;
                }
            }
            // One more frame passes after the click or timeout before the balloon is hidden.
            yield return null;
            BattleUI.Instance.tutorialBaloon.Hide();
        }
        // The logged Replica is whatever currentTutorialEnemyReplica holds at this point. When the
        // display was skipped, that is the value the caller's completion step left, and
        // replicaTime is the last value it held.
        Analytics.Instance.LogEvent(AnalyticsEvent.TutorialBubbleSkiped, new Dictionary<string, object> { { "Replica", currentTutorialEnemyReplica }, { "Time", replicaTime } });
        currentTutorialEnemyReplica = TutorialEnemyReplica.None;
        // The stored callback is cleared before onComplete runs, so a later
        // CompleteCurrentEnemyTutorialReplica cannot call it a second time.
        onTutorialReplicaComplete = null;
        if (onComplete != null)
        {
            onComplete(enemyReplica);
        }
    }

    /// <summary>
    /// Shows a replica in the enemy's own speech balloon. It follows the same slot, analytics and
    /// callback steps as the screen balloon, but a click can cut the timed wait short.
    /// </summary>
    private IEnumerator ShowEnemyTutorialReplicaCoroutine(TutorialEnemyReplica enemyReplica, bool canBeSkipped = true, System.Action<TutorialEnemyReplica> onComplete = null)
    {
        TutorialReplica tutorialReplica = tutorialEnemyReplicaKeys[enemyReplica];
        string messageKey = tutorialReplica.GetKey();

        // As with the screen balloon, a key already used for an improvisation replica skips the
        // display and goes straight to the tail.
        if (!allreadyShowedImprovisationReplicas.Contains(messageKey))
        {
            if (enemyReplica == TutorialEnemyReplica.ImprovisationNoMove ||
                enemyReplica == TutorialEnemyReplica.ImprovisationDanceOrFight ||
                enemyReplica == TutorialEnemyReplica.ImprovisationGoodHit ||
                enemyReplica == TutorialEnemyReplica.ImprovisationRememberShield
            )
            {
                allreadyShowedImprovisationReplicas.Add(messageKey);
            }
            Person enemyPerson = GetEnemy();
            // CardDestroyed text is a format string. The localized card title, found under
            // "CellType_title_" plus enemyItemDestroyedId, fills its first placeholder; if the id
            // is 5, the title key is CellType_title_5.
            if (enemyReplica == TutorialEnemyReplica.CardDestroyed)
            {
                string message = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString(messageKey);
                string cardName = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("CellType_title_" + enemyItemDestroyedId);
                message = string.Format(message, cardName);
                enemyPerson.Baloon.SetMessage(message);
            }
            else
            {
                enemyPerson.Baloon.SetMessageKeyAndLocalize(messageKey);
            }
            enemyPerson.Baloon.Show();
            currentTutorialEnemyReplica = enemyReplica;
            onTutorialReplicaComplete = onComplete;
            replicaTime = 0;
            float timeToWait = tutorialReplica.timeToWait;

            // A click ends the wait early when canBeSkipped is true; otherwise the wait lasts
            // timeToWait. For example, with timeToWait 3 and a click at 1.2 seconds, the balloon
            // closes after about 1.2 seconds and that time is logged.
            if (tutorialReplica.type == TutorialReplica.Type.OutTimeOrSkipped)
            {
                while (replicaTime >= 0 && replicaTime < timeToWait)
                {
                    // The click is checked before this frame's time is added, so the frame of the
                    // click does not count toward replicaTime.
                    if (canBeSkipped && Input.GetMouseButtonDown(0) && !WindowManager.Instance.IsAnyWindowOpened())
                    {
                        break;
                    }
                    replicaTime += Time.deltaTime;
                    yield return null;
                }
            }
            else // Manual
            {
                // As on the map balloon, this loop ends only when the coroutine is stopped from
                // outside, so the tail below is never reached for Manual.
                while (true)
                {
                    replicaTime += Time.deltaTime;
                    yield return null;
                }
            }
            // The extra frame before hiding matches the screen balloon.
            yield return null;
            enemyPerson.Baloon.Hide();
        }
        Analytics.Instance.LogEvent(AnalyticsEvent.TutorialBubbleSkiped, new Dictionary<string, object> { { "Replica", currentTutorialEnemyReplica }, { "Time", replicaTime } });
        currentTutorialEnemyReplica = TutorialEnemyReplica.None;
        onTutorialReplicaComplete = null;
        if (onComplete != null)
        {
            onComplete(enemyReplica);
        }
    }

    /// <summary>
    /// Ends the active replica from outside its coroutine. It logs the replica with its elapsed
    /// time, frees the slot, runs the stored callback with the finished replica, and hides
    /// whichever balloons are visible.
    /// </summary>
    private void CompleteCurrentEnemyTutorialReplica()
    {
        if (currentTutorialEnemyReplica != TutorialEnemyReplica.None)
        {
            Analytics.Instance.LogEvent(AnalyticsEvent.TutorialBubbleSkiped, new Dictionary<string, object> { { "Replica", currentTutorialEnemyReplica }, { "Time", replicaTime } });
            // The value is copied before the field is reset, so the callback still receives the
            // replica that just ended.
            var replica = currentTutorialEnemyReplica;
            // The slot is freed before the callback runs. This lets KillPersons stop waiting, and
            // a callback sees no replica as active.
            currentTutorialEnemyReplica = TutorialEnemyReplica.None;
            if (onTutorialReplicaComplete != null)
            {
                onTutorialReplicaComplete(replica);
                onTutorialReplicaComplete = null;
            }
        }
        // Both balloons are hidden whether or not a replica was active, because a request may have
        // been switched from one kind of balloon to the other.
        if (GetEnemy().Baloon.IsVisible)
        {
            GetEnemy().Baloon.Hide();
        }
        if (BattleUI.Instance.tutorialBaloon.IsVisible)
        {
            BattleUI.Instance.tutorialBaloon.Hide();
        }
    }

    /// <summary>
    /// Shows the mythic card hint once per saved player cache. It collects every mythic card type
    /// in either deck, picks one cell holding such a card, and points the screen balloon at it. The
    /// balloon's text depends on whether the player owns that card.
    /// </summary>
    private void LegendaryCardTutorial()
    {
        if (!Player.Instance.cache.isMythicCardTutorialShown)
        {
            List<BattleItem> mythicalCards = new List<BattleItem>();
            // The player's deck is scanned first, so the player's mythic types come first in the
            // list. The enemy loop below adds only types not already listed.
            foreach (KeyValuePair<BattleItem, int> pair in personDeck[playerToken])
            {
                if (Balance.Instance.GetCardRarity((int)pair.Key) == CardRarity.Mythical)
                {
                    mythicalCards.Add(pair.Key);
                }
            }
            foreach (KeyValuePair<BattleItem, int> pair in personDeck[enemyToken])
            {
                if (!mythicalCards.Contains(pair.Key))
                {
                    if (Balance.Instance.GetCardRarity((int)pair.Key) == CardRarity.Mythical)
                    {
                        mythicalCards.Add(pair.Key);
                    }
                }
            }
            // If neither deck has a mythic card, nothing is shown and the cache flag stays unset.
            if (mythicalCards.Count > 0)
            {
                PointXY playerXY = field.GetXY(persons[playerToken].GetCellUnderBody());
                BattleItem type = BattleItem.UNDEFINED;
                // 100 is the starting bound for the nearest distance. It stays there until a cell
                // at least two columns from the player is accepted.
                int minSide = 100;
                Cell nearCell = null;
                bool isPlayerOwner = false;
                foreach (BattleItem battleItem in mythicalCards)
                {
                    List<Cell> cardCells = field.GetCellOfType(battleItem);
                    foreach (Cell cell in cardCells)
                    {
                        PointXY cellXY = field.GetXY(cell);
                        int distanceX = Mathf.Abs(cellXY.x - playerXY.x);
                        // side is the larger of the column and row offsets from the player's cell,
                        // so a diagonal step counts as one.
                        int side = Mathf.Abs(cellXY.x - playerXY.x) > Mathf.Abs(cellXY.y - playerXY.y) ? Mathf.Abs(cellXY.x - playerXY.x) : Mathf.Abs(cellXY.y - playerXY.y);
                        bool isSideNearer = side < minSide;
                        // This is computed from the state before this cell is considered. An
                        // equally near cell wins only if the current pick is not a player card and
                        // this card type is in the player's deck.
                        bool isSameSidePlayerOwner = side == minSide && !isPlayerOwner && personDeck[playerToken].ContainsKey(battleItem);
                        // The first cell seen is always taken, even if it is next to the player.
                        // Its distance becomes the bound only when it is two or more columns away.
                        if (nearCell == null)
                        {
                            nearCell = cell;
                            type = battleItem;
                            if (distanceX >= 2)
                            {
                                minSide = side;
                            }
                            isPlayerOwner = personDeck[playerToken].ContainsKey(battleItem);
                        }
                        else if (distanceX >= 2)
                        {
                            if (isSideNearer || isSameSidePlayerOwner)
                            {
                                type = battleItem;
                                minSide = side;
                                nearCell = cell;
                                isPlayerOwner = personDeck[playerToken].ContainsKey(battleItem);
                            }
                        }
                    }
                }
                if (nearCell != null)
                {
                    // The cell's world position is converted to a point on the UI canvas, because
                    // the screen balloon lives on the canvas.
                    Vector3 baloonPosition = nearCell.transform.position.GetPointOnCanvas(camera, App.Instance.mainCamera, App.Instance.canvas);
                    // The move range is hidden while the hint is up. Both callbacks restore it
                    // from the player's current cell.
                    field.HideMoveRange();
                    if (isPlayerOwner)
                    {
                        ShowTutorialBaloon(
                            TutorialEnemyReplica.PlayerMythicCard, baloonPosition, true,
                            (enemyReplica) =>
                            {
                                Cell cell = persons[playerToken].GetCellUnderBody();
                                PointXY cellCoords = field.GetXY(cell);
                                field.ShowMoveRange(cellCoords.x, cellCoords.y, GetPlayer().moveRange, false);
                                // The flag is set and saved only in the callback. The callback
                                // also runs when the balloon is cut short through
                                // CompleteCurrentEnemyTutorialReplica, but not if the battle ends
                                // before either happens.
                                Player.Instance.cache.isMythicCardTutorialShown = true;
                                Player.Instance.SaveCache();
                            }
                        );
                    }
                    else
                    {
                        ShowTutorialBaloon(
                            TutorialEnemyReplica.EnemyMythicCard, baloonPosition, true,
                            (enemyReplica) =>
                            {
                                Cell cell = persons[playerToken].GetCellUnderBody();
                                PointXY cellCoords = field.GetXY(cell);
                                field.ShowMoveRange(cellCoords.x, cellCoords.y, GetPlayer().moveRange, false);
                                Player.Instance.cache.isMythicCardTutorialShown = true;
                                Player.Instance.SaveCache();
                            }
                        );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs after a battle step. It picks at most one remark from the enemy for this step: a
    /// scripted replica for the current tutorial mission, a first-used-card replica, or an
    /// improvisation remark.
    /// </summary>
    private void Tutorial_OnEndBattleStepScenarioAndCheckForImprovisationReplicas()
    {
        // Nothing is shown while another replica occupies the slot or after the enemy has been
        // killed.
        if (currentTutorialEnemyReplica == TutorialEnemyReplica.None && !GetEnemy().Killed)
        {
            // The random roll happens once per call, before the branches, whether or not an
            // improvisation remark is used.
            bool needImprovisation = Balance.Instance.RandomlyCheckIfTutorialBotImprovisedAnswerNeeded();
            TutorialEnemyReplica replica = TutorialEnemyReplica.None;
            // In other battle types the switch is skipped, replica stays None, and only the
            // improvisation check below can show anything.
            if (battleType == global::BattleType.Tutorial)
            {
                // The count of finished tutorial missions picks the case, so case 0 is the first
                // mission. A count above 4 falls to default, where only improvisation remarks
                // remain.
                var mission = SingletonMonoBehaviour<Player>.Instance.state.selfInfo.finishedTutorMissions.Count;

                switch (mission)
                {
                    case 0: // миссия 1
                        if (turnId == 1)
                        {
                            ShowEnemyTutorialReplica(TutorialEnemyReplica.WeMoveSimultaneously);
                            // Each scripted branch returns, so no improvisation remark follows a
                            // scripted replica in the same step.
                            return;
                        }
                        else if (turnId == 4)
                        {
                            Cell cell = GetPlayer().GetCellUnderBody();
                            List<Cell> trapCells = field.GetCellOfType(BattleItem.PITFALL_TRAP);
                            // The highlight animation is played from its start on layer 1 of the
                            // trap animator. Its callback turns the animator off and sets the trap
                            // material colour back to white.
                            if (trapCells.Count != 0)
                            {
                                trapHighlightingController.enabled = true;
                                trapHighlightingController.Play("TrapHighlighting", 1, 0);
                                ShowEnemyTutorialReplica(
                                    TutorialEnemyReplica.Traps, true,
                                    enemyReplica =>
                                    {
                                        trapHighlightingController.enabled = false;
                                        Color originalColor = Color.white;

                                        trapMaterial.SetColor("_Color", originalColor);
                                    }
                                );
                            }
                            // On turn 4 the method returns even when the field has no pitfall
                            // traps, so that step shows nothing at all.
                            return;
                        }
                        else
                        {
                            // Unlike the other scripted branches, this one does not return, so the
                            // improvisation check below still runs afterwards; a shown ExplosionMiss
                            // counts as the turn's replica, so no improvisation replaces it.
                            if (!explosionMiss && !playerDamagedEnemy)
                            {
                                ShowEnemyTutorialReplica(TutorialEnemyReplica.ExplosionMiss, true, enemyReplica => { });
                                explosionMiss = true;
                                replica = TutorialEnemyReplica.ExplosionMiss;
                            }
                        }
                        break;
                    case 1: // миссия 2
                        if (turnId == 1)
                        {
                            // Gathers card types that appear in both decks, in the order of the
                            // enemy deck. The hand points at the nearest field cell holding one of
                            // them.
                            List<BattleItem> allPlayerItems = new List<BattleItem>();
                            foreach (KeyValuePair<BattleItem, int> pair in personDeck[enemyToken])
                            {
                                if (personDeck[playerToken].ContainsKey(pair.Key))
                                {
                                    allPlayerItems.Add(pair.Key);
                                }
                            }
                            if (allPlayerItems.Count > 0)
                            {
                                Cell playerCell = GetPlayer().GetCellUnderBody();
                                Cell nearCell = field.GetNearestCellWithItemType(playerCell, allPlayerItems);
                                if (nearCell != null)
                                {
                                    Vector3 handPosition = nearCell.transform.position.GetPointOnCanvas(camera, App.Instance.mainCamera, App.Instance.canvas);
                                    HandClicking.Instance.Show(handPosition);
                                }
                            }
                            // The move range is hidden whether or not a hand was shown, and the
                            // RedCards callback restores it and hides the hand.
                            field.HideMoveRange();
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.RedCards, true,
                                (enemyReplica) =>
                                {
                                    ShowMoveRange();
                                    HandClicking.Instance.Hide();
                                }
                            );
                            return;
                        }
                        else if (enemyItemDestroyed && !SingletonMonoBehaviour<Player>.Instance.showedEnemyReplicas.Contains(TutorialEnemyReplica.CardDestroyed))
                        {
                            field.HideMoveRange();
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.CardDestroyed, true,
                                (enemyReplica) =>
                                {
                                    Player.Instance.showedEnemyReplicas.Add(TutorialEnemyReplica.CardDestroyed);
                                    ShowMoveRange();
                                }
                            );
                            return;
                        }
                        else
                        {
                            // If FirstUsedCard shows a replica it returns that replica, which
                            // stops the improvisation remark below.
                            replica = FirstUsedCard(mission);
                        }
                        break;
                    case 2: // миссия 3
                        // The checks run in a fixed order: rage used, then rage bar filled, then
                        // card destroyed. Only the first that applies is shown in a step.
                        if (!GetEnemy().Killed && playerUsedRage && !SingletonMonoBehaviour<Player>.Instance.showedEnemyReplicas.Contains(TutorialEnemyReplica.RageUsed))
                        {
                            // The hand points at the rage multiplier on the player's HUD, in the
                            // position that element already has.
                            Vector3 handPosition = persons[playerToken].GlobalHUD.rageProgress.RageMultiplier.transform.position;
                            HandClicking.Instance.Show(handPosition);
                            field.HideMoveRange();
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.RageUsed, true,
                                (enemyReplica) =>
                                {
                                    Player.Instance.showedEnemyReplicas.Add(TutorialEnemyReplica.RageUsed);
                                    HandClicking.Instance.Hide();
                                    ShowMoveRange();
                                }
                            );
                            return;
                        }
                        else if (!GetEnemy().Killed && playerFilledRageBar && !SingletonMonoBehaviour<Player>.Instance.showedEnemyReplicas.Contains(TutorialEnemyReplica.RageBarFilled))
                        {
                            field.HideMoveRange();
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.RageBarFilled, true,
                                (enemyReplica) =>
                                {
                                    Player.Instance.showedEnemyReplicas.Add(TutorialEnemyReplica.RageBarFilled);
                                    ShowMoveRange();
                                }
                            );
                            return;
                        }
                        else if (enemyItemDestroyed && !SingletonMonoBehaviour<Player>.Instance.showedEnemyReplicas.Contains(TutorialEnemyReplica.CardDestroyed))
                        {
                            field.HideMoveRange();
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.CardDestroyed, true,
                                (enemyReplica) =>
                                {
                                    Player.Instance.showedEnemyReplicas.Add(TutorialEnemyReplica.CardDestroyed);
                                    ShowMoveRange();
                                }
                            );
                            return;
                        }
                        else
                        {
                            replica = FirstUsedCard(mission);
                        }
                        break;
                    case 3: // миссия 4
                        if (turnId == 1)
                        {
                            Cell cell = GetPlayer().GetCellUnderBody();
                            // Looks for the nearest shuriken or explosion cell. That cell is kept
                            // in tutorialCell until the replica's callback clears it.
                            Cell nearCell = field.GetNearestCellWithItemType(cell, new List<BattleItem> { BattleItem.SHURIKEN, BattleItem.EXPLOSION });
                            if (nearCell != null)
                            {
                                tutorialCell = nearCell;
                                Vector3 handPosition = nearCell.transform.position.GetPointOnCanvas(camera, App.Instance.mainCamera, App.Instance.canvas);
                                HandClicking.Instance.Show(handPosition, false);
                            }
                            // GiveInputAndRound is called with false before the replica is shown;
                            // its effect lies outside this method.
                            GiveInputAndRound(false);
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.DontLetMeUseCard, true,
                                (enemyReplica) =>
                                {
                                    tutorialCell = null;
                                    HandClicking.Instance.Hide();
                                }
                            );
                            return;
                        }
                        else if (playerUsedMace && !SingletonMonoBehaviour<Player>.Instance.showedEnemyReplicas.Contains(TutorialEnemyReplica.MaceBuff))
                        {
                            // The hand points at the player's mace buff icon, so the player must
                            // already hold that buff.
                            HandClicking.Instance.Show(GetPlayer().GlobalHUD.GetBuffIcon(BattleItem.MACE).transform.position);
                            field.HideMoveRange();
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.MaceBuff, true,
                                (enemyReplica) =>
                                {
                                    ShowMoveRange();
                                    Player.Instance.showedEnemyReplicas.Add(TutorialEnemyReplica.MaceBuff);
                                    HandClicking.Instance.Hide();
                                }
                            );
                            return;
                        }
                        else if (collisionAppeared && !SingletonMonoBehaviour<Player>.Instance.showedEnemyReplicas.Contains(TutorialEnemyReplica.Collision))
                        {
                            // The hand points at the player's rage progress bar, not at the
                            // multiplier used for RageUsed.
                            Vector3 handPosition = persons[playerToken].GlobalHUD.rageProgress.transform.position;
                            HandClicking.Instance.Show(handPosition);
                            field.HideMoveRange();
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.Collision, true,
                                enemyReplica =>
                                {
                                    HandClicking.Instance.Hide();
                                    Player.Instance.showedEnemyReplicas.Add(TutorialEnemyReplica.Collision);
                                    ShowMoveRange();
                                }
                            );
                            return;
                        }
                        else if (enemyItemDestroyed && !SingletonMonoBehaviour<Player>.Instance.showedEnemyReplicas.Contains(TutorialEnemyReplica.DragonDestroyed))
                        {
                            field.HideMoveRange();
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.DragonDestroyed, true,
                                (enemyReplica) =>
                                {
                                    Player.Instance.showedEnemyReplicas.Add(TutorialEnemyReplica.DragonDestroyed);
                                    ShowMoveRange();
                                }
                            );
                            return;
                        }
                        else
                        {
                            replica = FirstUsedCard(mission);
                        }
                        break;
                    case 4: // миссия 5
                        if (enemyUsedMace && !SingletonMonoBehaviour<Player>.Instance.showedEnemyReplicas.Contains(TutorialEnemyReplica.EnemyUseMace))
                        {
                            // The hand points at the enemy's mace buff icon.
                            HandClicking.Instance.Show(GetEnemy().GlobalHUD.GetBuffIcon(BattleItem.MACE).transform.position);
                            field.HideMoveRange();
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.EnemyUseMace, true,
                                (enemyReplica) =>
                                {
                                    Player.Instance.showedEnemyReplicas.Add(TutorialEnemyReplica.EnemyUseMace);
                                    ShowMoveRange();
                                    HandClicking.Instance.Hide();
                                }
                            );
                            return;
                        }
                        else if (enemyItemDestroyed && !SingletonMonoBehaviour<Player>.Instance.showedEnemyReplicas.Contains(TutorialEnemyReplica.CardDestroyed))
                        {
                            field.HideMoveRange();
                            ShowEnemyTutorialReplica(
                                TutorialEnemyReplica.CardDestroyed, true,
                                (enemyReplica) =>
                                {
                                    Player.Instance.showedEnemyReplicas.Add(TutorialEnemyReplica.CardDestroyed);
                                    ShowMoveRange();
                                }
                            );
                            return;
                        }
                        else
                        {
                            replica = FirstUsedCard(mission);
                        }
                        break;
                    default:
                        break;
                }
            }
            TutorialEnemyReplica imrovisationReplica = TutorialEnemyReplica.None;
            // Improvisation choices run in priority order. A clean hit, where the player damaged
            // the enemy and took no damage, is chosen without the random roll. Staying in place or
            // moving to an empty cell needs the roll. If the player stayed in place but the roll
            // failed, the empty-cell case is not tried.
            if (playerDamagedEnemy && !enemyDamagedPlayer)
            {
                imrovisationReplica = TutorialEnemyReplica.ImprovisationGoodHit;
            }
            else if (playerStayedInTheSameCell)
            {
                if (needImprovisation)
                {
                    imrovisationReplica = TutorialEnemyReplica.ImprovisationNoMove;
                }
            }
            else if (playerMovedToEmptyCell && needImprovisation)
            {
                imrovisationReplica = TutorialEnemyReplica.ImprovisationDanceOrFight;
            }
            // Any replica already shown by the mission cases, including ExplosionMiss or a
            // first-used-card replica, stops the improvisation remark.
            if (replica == TutorialEnemyReplica.None && imrovisationReplica != TutorialEnemyReplica.None)
            {
                ShowEnemyTutorialReplica(imrovisationReplica);
            }
        }
    }

    /// <summary>
    /// When the enemy damaged the player, shows a one-time replica about the card used. It returns
    /// that replica, or None if nothing was shown.
    /// </summary>
    private TutorialEnemyReplica FirstUsedCard(int mission)
    {
        if (enemyDamagedPlayer)
        {
            // The list is the player's own shown-replica list, so the callbacks below add directly
            // to what later checks read.
            List<TutorialEnemyReplica> replicas = SingletonMonoBehaviour<Player>.Instance.showedEnemyReplicas;
            // Each card type applies only in the missions listed, counted from zero as in the
            // caller. For example, with mission index 2 and a FIREWALL hit not yet recorded,
            // FirstUseFirewall is shown and returned.
            if (!replicas.Contains(TutorialEnemyReplica.FirstUseDragonBreath) && enemyDamagedPlayerCardId == BattleItem.DRAGON_BREATH && (mission == 1 || mission == 3))
            {
                ShowEnemyTutorialReplica(
                    TutorialEnemyReplica.FirstUseDragonBreath, true,
                    (enemyReplica) =>
                    {
                        replicas.Add(TutorialEnemyReplica.FirstUseDragonBreath);
                    }
                );
                return TutorialEnemyReplica.FirstUseDragonBreath;
            }
            if (!replicas.Contains(TutorialEnemyReplica.FirstUseFirewall) && enemyDamagedPlayerCardId == BattleItem.FIREWALL && (mission == 2 || mission == 4))
            {
                ShowEnemyTutorialReplica(
                    TutorialEnemyReplica.FirstUseFirewall, true,
                    (enemyReplica) =>
                    {
                        replicas.Add(TutorialEnemyReplica.FirstUseFirewall);
                    }
                );
                return TutorialEnemyReplica.FirstUseFirewall;
            }
            // A BLIZZARD hit leads to the FirstUseIceSpikes replica.
            if (!replicas.Contains(TutorialEnemyReplica.FirstUseIceSpikes) && enemyDamagedPlayerCardId == BattleItem.BLIZZARD && (mission == 2 || mission == 4))
            {
                ShowEnemyTutorialReplica(
                    TutorialEnemyReplica.FirstUseIceSpikes, true,
                    (enemyReplica) =>
                    {
                        replicas.Add(TutorialEnemyReplica.FirstUseIceSpikes);
                    }
                );
                return TutorialEnemyReplica.FirstUseIceSpikes;
            }
            if (!replicas.Contains(TutorialEnemyReplica.FirstUsePrism) && enemyDamagedPlayerCardId == BattleItem.PRIZM && (mission == 3 || mission == 4))
            {
                ShowEnemyTutorialReplica(
                    TutorialEnemyReplica.FirstUsePrism, true,
                    (enemyReplica) =>
                    {
                        replicas.Add(TutorialEnemyReplica.FirstUsePrism);
                    }
                );
                return TutorialEnemyReplica.FirstUsePrism;
            }
            // FIREBALL applies only in the fifth mission, index 4.
            if (!replicas.Contains(TutorialEnemyReplica.FirstUseFireball) && enemyDamagedPlayerCardId == BattleItem.FIREBALL && mission == 4)
            {
                ShowEnemyTutorialReplica(
                    TutorialEnemyReplica.FirstUseFireball, true,
                    (enemyReplica) =>
                    {
                        replicas.Add(TutorialEnemyReplica.FirstUseFireball);
                    }
                );
                return TutorialEnemyReplica.FirstUseFireball;
            }
        }
        // Also returned when the enemy did no damage, or when the card's replica was already
        // recorded or does not apply to this mission.
        return TutorialEnemyReplica.None;
    }

    /// <summary>
    /// Shows the player's move range again around the player's current cell, using the player's
    /// moveRange. Many tutorial callbacks use it to undo field.HideMoveRange.
    /// </summary>
    private void ShowMoveRange()
    {
        Cell cell = persons[playerToken].GetCellUnderBody();
        PointXY cellCoords = field.GetXY(cell);
        field.ShowMoveRange(cellCoords.x, cellCoords.y, GetPlayer().moveRange, false);
    }
}
