/*
 * Handles battle server messages by dispatching on "action_id". A "get_battle_state" snapshot
 * rebuilds the field, environment card pool, persons, avatars and items, then branches on room
 * status: "waiting" opens the start window and reports readiness, and "active" resumes the round
 * after a reconnect. Other actions update the turn timeout, queue battle steps, mark moves, show
 * emoji, or set completion flags and store the finish payload for later handling. The rest of the
 * code simulates the bot's thinking delay, records performed moves, and plays influences person by
 * person. Those influence coroutines share the unhandledTargetsCount and missedInfluenciesCount
 * counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Audio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public partial class Battle : SingletonMonoBehaviour<Battle>
{
	/// <summary>
	/// Only one branch runs per message, because each branch compares against a different action
	/// id. The win/quit/finish/save_stats checks form a second if chain, separate from the first.
	/// </summary>
	void OnServiceMessage(WebSocketPipe webSocketPipe, JObject jResponse)
	{
		string response = jResponse ["action_id"].Value<string> ();

		// turn_id is taken from any message that carries it, before dispatch, so the turnId checks
		// below already see the new value.
		if (jResponse ["turn_id"] != null) {
			
			turnId = jResponse ["turn_id"].Value<int>();
		}

		if (response == "get_battle_state") {

			SingletonMonoBehaviour<BattleUI>.Instance.botBehaviourRoot.SetActive(false);

			turnTimeout.SetVisible(false);
			// Plain assignment rather than += means a repeated snapshot replaces the handler
			// instead of stacking a second one.
			turnTimeout.TimeWastedEvent = OnTurnTimeoutWasted;

			UpdateTurnTimeout(jResponse);

			// The timeout auto-shows only once a turn is under way (turnId above 0) and never in a
			// replay.
			if (turnId != 0 && !isReplay) {
				turnTimeout.SetAutoShowMode();
			}

			// активны ли карты противника
			isEnemyCardsActive = jResponse["is_enemy_cards_active"].Value<Boolean>();

			// The local token comes from the battle service info, then the replay info, and only
			// then from the first player in the snapshot.
			if (SingletonMonoBehaviour<Player>.Instance.state.battleServiceInfo != null) {
				playerToken = SingletonMonoBehaviour<Player>.Instance.state.battleServiceInfo.battleToken;
			} else if (SingletonMonoBehaviour<Player>.Instance.replayInfo.myBattleToken != null) {
				playerToken = SingletonMonoBehaviour<Player>.Instance.replayInfo.myBattleToken;
			} else {
				playerToken = jResponse ["players"].First["token"].Value<string> ();
			}

			// JSONPath filters split the two players by token. Newtonsoft's SelectToken throws if
			// more than one entry matches, so these queries rely on a two-player list.
			string query = string.Format ("$.players[?(@.token == '{0}')]", playerToken);
			JObject jCurrentPlayer = (JObject)jResponse.SelectToken (query);

			query = string.Format ("$.players[?(@.token != '{0}')]", playerToken);
			JObject jEnemy = (JObject)jResponse.SelectToken (query);

			enemyToken = jEnemy ["token"].Value<string> ();

			string roomStatus = jResponse["room_status"].Value<string>();
			// "waiting" means the battle has not started yet; any other status means the client is
			// rejoining a running battle.
			battleEnteredFirstTime = roomStatus == "waiting";

			int x = jCurrentPlayer ["initial_x"].Value<int>();
			int y = jCurrentPlayer ["initial_y"].Value<int>();

			JArray jCells = (JArray)jResponse["cells"];

			battleEnvironmentId = jResponse ["battle_env_id"].Value<int>();

			// The field must be built here, because field.GetCell and field.CreateItems further
			// down read its cells.
			field.CreateField(jCells, OnCellChoosed, x, y);

			battleType = (BattleType)jResponse["battle_type"].Value<int>();
			SceneBridge.battleType = BattleType;

			// для тренировочного боя может придти площадка из другого окружения
			string xPath = string.Format ("row[@id={0}]", battleEnvironmentId);
			XmlNode xn = SingletonMonoBehaviour<Balance>.Instance.Docs["BattleEnvironments"].SelectSingleNode(xPath);

			entourage = xn.GetInt ("back_type");

			// пул карточек окружения
			environmentItems.Clear();

			string cardsPool = xn.GetStr("cards_pool");
			// cards_pool holds entries separated by ';', and each entry holds comma-separated
			// values with the item id first. For example, "3,1;7,2;" adds items 3 and 7, and the
			// empty entry left by the trailing ';' is skipped.
			string[] cards = cardsPool.Split(';');

			for (int i = 0; i < cards.Length; ++i) {
				if (cards[i] != string.Empty) {
					string[] itemId = cards[i].Split(',');
					environmentItems.Add((BattleItem)int.Parse(itemId[0]));
				}
			}
		
			field.CreateEntourage(entourage);

			JArray jPersons = (JArray)jResponse["players"];

			// обработка каждого игрока
			PostPersons (jPersons, battleEnteredFirstTime);

			// bothPlayersMovie is true when nobody or everybody has moved. With two players and
			// one move it is false, and only then does the enemy balloon show move status.
			int countPlayerWhoMoved = jResponse.SelectTokens("$.players[?(@.is_moved == true)]").Count();
			var bothPlayersMovie = countPlayerWhoMoved == 0 || countPlayerWhoMoved == jPersons.Count;
			foreach (JObject player in jPersons) {
				string token = player["token"].Value<string>();
				bool isMoved = player ["is_moved"].Value<Boolean>();

				if (isMoved) {
					personsPerformedMoves.Add(token);
					
					// After a reconnect, this re-highlights the jump cell the local player had
					// already picked this turn.
					if (player["move_position"] != null && token == PlayerToken) {
						int moveToX = player["move_position"]["x"].Value<int>();
						int moveToY = player["move_position"]["y"].Value<int>();

						Cell c = field.GetCell(moveToX, moveToY);
						c.choosedForJump.SetActive(true);
						cellChoosedForJump = c;
					}
				}
				
				// The move-status balloon appears only in player-vs-player battles, only for the
				// enemy, and never replaces a text balloon.
				if (BattleType == BattleType.Player && !bothPlayersMovie && token != PlayerToken) {
					var baloon = persons[token].Baloon;
					if (baloon.ContentType != BaloonContentType.Text) {
						baloon.SetMovePerformedInfo(isMoved);
						baloon.Show();
					}
				}
				
				if (token != PlayerToken) {
					Image playerImage = GetEnemy().GlobalHUD.playerImage;
					// The avatar is filled only while the image is empty or still the placeholder,
					// so a repeated snapshot does not overwrite a loaded picture.
					if (playerImage.sprite == null || playerImage.sprite.name == "UnknownPersonIcon") {
						JObject personalization = player["personalization"].ToObject<JObject>();
						// A missing or null face_id falls back to the default face from Balance.
						int faceId = personalization.Value<int?>("face_id") ?? SingletonMonoBehaviour<Balance>.Instance.GetDefaultFaceId();
						int hatId = 0;
						bool hasBody = personalization["body"] != null;
						// The hat id stays 0 unless personalization contains both body and
						// body.head.
						bool hasHead = hasBody && personalization["body"].ToObject<JObject>()["head"] != null;
						if (hasBody && hasHead) {
							hatId = personalization["body"].ToObject<JObject>()["head"].Value<int>();
						}
						GetEnemy().hatId = hatId;
						JToken jSkinId;
						int skinId = 1;
						// The skin defaults to 1 when skin_id is absent or null.
						if (personalization.TryGetValue("skin_id", out jSkinId)) {
							skinId = personalization["skin_id"].Value<int?>() ?? 1;
						}
						var sprite = AvatarCollection.Get(faceId, skinId, true, false);
						GetEnemy().GlobalHUD.SetImage(sprite, true);
						GetEnemy().GlobalHUD.SetHatIcon(false, GetEnemy().hatId, false);
						GetEnemy().faceId = faceId;
						GetEnemy().UpdateSkin();
					}
				} else {
					Image playerImage = GetPlayer().GlobalHUD.playerImage;
					if (playerImage.sprite == null || playerImage.sprite.name == "UnknownPersonIcon") {
						playerImage.sprite = AvatarCollection.PlayerFace;
					}
				}
			}
		
			// включаем адишки в сцене ставим внутри корневой интерфейс(UI)
			field.onItemAddedOnField = OnItemAddedOnField;
			// The callback is assigned before CreateItems so that items created during this call
			// can already be reported through it.
			field.CreateItems(jCells);
		
			JArray jGeneratedItems = (JArray)jResponse["generated_cells"];
			if (jGeneratedItems != null) {
				field.GenerateHiddenItems(jGeneratedItems);
			}


			// The counter is 0 only on the first snapshot, so menu cards, emoji, exit button and
			// left buttons are set up once and not on reconnect snapshots.
			if (battleStateResponseHandledCount == 0) {

				menu.InitEnvironmentCards();
				menu.SetEmojiVisible();
				menu.SetExitButtonVisible();
				
				menu.leftButtonsGridBuilder.Build();
			}


			messagesToHideBeforeNextRound.Clear();

			// Any previous delayed-window coroutine is stopped before a new one starts, so a
			// repeated "waiting" snapshot keeps a single timer.
			if (roomStatus == "waiting") {
			
				var enemy = persons.First(kv => kv.Key != PlayerToken);
			
				var window = SingletonMonoBehaviour<WindowManager>.Instance.Open<StartBattleWindow>();
				window.Init(persons[PlayerToken].Nickname, enemy.Value.Nickname);
			
				SingletonMonoBehaviour<BattleUI>.Instance.waitingForPlayers.gameObject.SetActive(true);

				if (delayedShowWaitingForPlayerWindowCoroutine != null) {
					StopCoroutine(delayedShowWaitingForPlayerWindowCoroutine);
				}
				delayedShowWaitingForPlayerWindowCoroutine = StartCoroutine(DelayedShowWaitingForPlayerWindow());
			
				if (!isReplay) {
					SingletonMonoBehaviour<BattleService>.Instance.ReadyToStart();
				}
			
				if (!isReplay) {
					SingletonMonoBehaviour<Analytics>.Instance.LogEvent(AnalyticsEvent.BattleStarted, new Dictionary<string, object> {
						{ "BattleType", battleType },
						{ "BattleDeck", personDeck[PlayerToken] }
					});
				}
			
				// The first live battle that is neither training nor tutorial logs arena step 16
				// once. The flag is saved to the cache so this does not repeat in later sessions.
				if (battleType != BattleType.Training && !isReplay && battleType != BattleType.Tutorial && !SingletonMonoBehaviour<Player>.Instance.cache.enteredBattleArena) {
					SingletonMonoBehaviour<Analytics>.Instance.LogEvent(AnalyticsEvent.TutorialStepComplete, new Dictionary<string, object> { { "MainStepId", 16 } });
					SingletonMonoBehaviour<Player>.Instance.cache.enteredBattleArena = true;
					SingletonMonoBehaviour<Player>.Instance.SaveCache();
				}
			
				if (battleType == BattleType.Tutorial) {
					// Finished missions plus one gives the current mission number. For example, 2
					// finished gives 3, which maps to step 8; mission 1, or any number above 5,
					// leaves 0 and logs nothing.
					int completedTutorCount = SingletonMonoBehaviour<Player>.Instance.state.selfInfo.finishedTutorMissions.Count + 1;
					int analyticsTutorialStepId = 0;
					switch (completedTutorCount) {
						case 2:
							analyticsTutorialStepId = 6;
							break;
					
						case 3:
							analyticsTutorialStepId = 8;
							break;
					
						case 4:
							analyticsTutorialStepId = 10;
							break;
					
						case 5:
							analyticsTutorialStepId = 13;
							break;
					}
					if (analyticsTutorialStepId != 0 && !isReplay) {
						SingletonMonoBehaviour<Analytics>.Instance.LogEvent(AnalyticsEvent.TutorialStepComplete, new Dictionary<string, object> { { "MainStepId", analyticsTutorialStepId } });
					}
				}
			} else if (roomStatus == "active") {
				if (!isReplay) {
					SingletonMonoBehaviour<Analytics>.Instance.LogEvent(AnalyticsEvent.TrackBattleOrMetaGameReady, null);
				}
				
				SingletonMonoBehaviour<BattleUI>.Instance.waitingForPlayers.gameObject.SetActive(false);
				if (delayedShowWaitingForPlayerWindowCoroutine != null) {
					StopCoroutine(delayedShowWaitingForPlayerWindowCoroutine);
					delayedShowWaitingForPlayerWindowCoroutine = null;
				}
				if (SingletonMonoBehaviour<WindowManager>.Instance.IsWindowOpened<WaitingForPlayersWindow>()) {
					SingletonMonoBehaviour<WindowManager>.Instance.Close<WaitingForPlayersWindow>();
				}
			
				// In this branch roomStatus is "active", so battleEnteredFirstTime is false and
				// cards are shown over time.
				bool displayCardsOverTime = !battleEnteredFirstTime;
			
				if (battleStateResponseHandledCount == 0 || !menu.IsInitialized) {
					menu.StartShowingCards(displayCardsOverTime);
				}
			
				// A tutorial at turn 0 runs its setup scenario; later turns resume input. Outside
				// the tutorial, input is given only if the local player has not yet moved this
				// turn, so rejoining after a move does not allow a second one.
				if (battleType == BattleType.Tutorial) {
					if (turnId == 0) {
						Tutorial_AfterPersonsAndCardsSetOnField();
					} else {
						GiveInputAndRound(false);
						Tutorial_OnEndBattleStepScenarioAndCheckForImprovisationReplicas();
					}
				} else {
					if (!personsPerformedMoves.Contains(PlayerToken)) {
						GiveInputAndRound(false);
						LegendaryCardTutorial();
					}
				}
			
				if (!isReplay) {
					SingletonMonoBehaviour<Analytics>.Instance.LogEvent(AnalyticsEvent.BattleReconnected, null);
				}
			
				if (!AudioService.Instance.IsPlaying("music_background_battle")) {
					AudioService.Instance.Play("music_background_battle");
				}
			} else if (roomStatus == "closed") {
			}
		
			// The count is incremented last, so every check above sees 0 while the first snapshot
			// is handled.
			battleStateResponseHandledCount += 1;
		} else if (response == "ready_to_start") {
		} else if (response == "battle_started") {
			// battle_started repeats the cleanup of the "active" branch: the waiting UI, the
			// delayed coroutine and the waiting window.
			if (!isReplay) {
				SingletonMonoBehaviour<Analytics>.Instance.LogEvent(AnalyticsEvent.TrackBattleOrMetaGameReady, null);
			}
		
			UpdateTurnTimeout(jResponse);
		
			SingletonMonoBehaviour<BattleUI>.Instance.waitingForPlayers.gameObject.SetActive(false);
		
			if (delayedShowWaitingForPlayerWindowCoroutine != null) {
				StopCoroutine(delayedShowWaitingForPlayerWindowCoroutine);
				delayedShowWaitingForPlayerWindowCoroutine = null;
			}
		
			if (SingletonMonoBehaviour<WindowManager>.Instance.IsWindowOpened<WaitingForPlayersWindow>()) {
				SingletonMonoBehaviour<WindowManager>.Instance.Close<WaitingForPlayersWindow>();
			}
		
			if (!isReplay) {
				turnTimeout.SetAutoShowMode();
			}
			// для случаев обновления страницы - дать возможность сделать ход там где не ходил
			if (!battleEnteredFirstTime) {
				GiveInputAndRound(true);
			}
		
			// Resets the step timer and forgets the chosen jump cell, since a new round is
			// starting.
			battleStepDurationTimer = -1f;
		
			cellChoosedForJump = null;
		} else if (response == "battle_step") {
		
			// The timeout is refreshed at once even though the step itself is processed later from
			// the queue.
			UpdateTurnTimeout(jResponse);

			// Добавляем новый шаг в очередь
			// Может прийти несколько battle_step
			battleStepsQueue.Enqueue(jResponse);
		} else if (response == "move_player") {
			// Shows a "not moved" status on the enemy balloon, delayed by showMoveStatusDelay.
			if (battleType == BattleType.Tutorial) {
				CompleteCurrentEnemyTutorialReplica();
			}
			GetEnemy().Baloon.SetMovePerformedInfo(false);
			GetEnemy().Baloon.Show(showMoveStatusDelay);
		} else if (response == "move_performed") {
			string token = jResponse["token"].Value<string>();
			OnMovePerformed( token );
		} else if (response == "emotion_appeared") {
			string token = jResponse["token"].Value<string>();
			int emotionId = jResponse["emotion_id"].Value<int>();
			ShowEmoji(token, emotionId);
		} else if (response == "suicide_player") {
		
			field.HideMoveRange();
		
			suicideResponseHasCome = true;
		}
		
		if (response == "win_battle") {
			field.HideMoveRange();

			quitBattleResponseHasCome = true;
		} else if (response == "quit_battle") {
			field.HideMoveRange();

			quitBattleResponseHasCome = true;
		} else if (response == "finish_battle") {
			// Only flags are set here and the payload is kept in jFinishBattle; move range and
			// timer are hidden straight away.
			finishBattleResponseHasCome = true;
			field.HideMoveRange();
			turnTimeout.SetVisible(false);
			jFinishBattle = jResponse;
		} else if (response == "save_stats") {
			// SceneBridge receives a chest slot only when the message carries one.
			if (jResponse["chest_slot_id"] != null) {
				SceneBridge.RecievedChestSlot = jResponse["chest_slot_id"].Value<int>();
			}
			saveStatsResponseHasCome = true;
		}
	}

	void StopBattleSound() {
		AudioService.Instance.Stop("turn_timer");
		AudioService.Instance.Stop("person_under_rage");
		AudioService.Instance.Stop("music_background_battle");
	}
	
	/// <summary>
	/// Picks a random think time between the GameSettings minimum and maximum, defaulting to 2 and
	/// 8 seconds. The time is capped at the remaining turn time minus a 2-second margin, floored at
	/// 0. For example, a draw of 6 s with 5 s left gives min(6, 3) = 3 s. Without mustThinkingALot
	/// the think time is 0.
	/// </summary>
	IEnumerator BotThinkingAndPerformMove(bool mustThinkingALot) {

		XmlNode xnBotThinkingMinTime = SingletonMonoBehaviour<Balance>.Instance.Docs["GameSettings"].SelectSingleNode("row[@key='bot_thinking_min_time']");
		XmlNode xnBotThinkingMaxTime = SingletonMonoBehaviour<Balance>.Instance.Docs["GameSettings"].SelectSingleNode("row[@key='bot_thinking_max_time']");

		float thinkTime = 0;

		if (mustThinkingALot) {

			// пауза - думает что походить	
			float minTime = xnBotThinkingMinTime != null ? xnBotThinkingMinTime.GetFloat("value") : 2f;
			float maxTime = xnBotThinkingMaxTime != null ? xnBotThinkingMaxTime.GetFloat("value") : 8f;

			thinkTime = Random.Range(minTime, maxTime);

			if (turnTimeout.IsInitialized) {
				float timeToTurnEnd = (float)turnTimeout.GetRemainingTime().TotalSeconds;

				float serverResponseWaitSafetyLimit = 2.0f;
				float localMaximum = timeToTurnEnd - serverResponseWaitSafetyLimit;
				if (localMaximum < 0) localMaximum = 0;

				thinkTime = Mathf.Min(thinkTime, localMaximum);
			}
		} 
		
		// One frame is always yielded, so the bot's move is never reported in the frame the
		// coroutine starts.
		yield return null;

		float t = 0;

		while (t < thinkTime) {
			t += Time.deltaTime;
			
			// If the player's move against the bot arrives during the wait, the loop stops and the
			// bot's move is not reported here. botPerformedMove is still set afterwards.
			if (playerPerformedMoveAgainstBot != null) {
				break;
			}
			
			yield return null;
		}

		if (playerPerformedMoveAgainstBot == null) {
			OnMovePerformed(EnemyToken);
		}

		botPerformedMove = true;
	}

	/// <summary>
	/// Records the token as moved and shows the move status on its balloon, unless the balloon
	/// shows text. The delay applies only if the balloon was hidden; otherwise -1 is passed.
	/// </summary>
	void OnMovePerformed(string token) {
		var person = persons[token];
		var baloon = person.Baloon;

		personsPerformedMoves.Add(token);

		if (baloon.ContentType != BaloonContentType.Text) {
			baloon.SetMovePerformedInfo(true);
			bool showSticker = !baloon.gameObject.activeSelf;
			float delay = showSticker ? showMoveStatusDelay : -1.0f;

			baloon.Show(delay);
		}

		// когда "сделали ход" конечный игрок, скрываем у начального стикер "противник сделал ход"
		// делаем только если у конечного была выбрана ячейка (Сообщаем ячейку о том что у нее игрок)
		bool beginPlayerMoved = personsPerformedMoves.Count == persons.Count - 1 && !personsPerformedMoves.Contains(PlayerToken);
		// beginPlayerMoved holds when every person except one has moved and the one left is the
		// local player. For example, with 2 persons, an enemy move gives Count 1 == 2 - 1. If the
		// local player already chose a jump cell, all balloons are then hidden.
		bool hasChoosenCell = beginPlayerMoved && cellChoosedForJump != null;
		if (hasChoosenCell) {
			foreach (var p in persons) {
				p.Value.Baloon.Hide();			
			}
		}
	}

	/// <summary>
	/// Avatars are matched by URL, so one downloaded sprite updates every person with that URL; a
	/// null sprite or empty URL is ignored.
	/// </summary>
	void OnPlayerAvatarUpdate(string url, Sprite sprite) {
		if (sprite != null && !string.IsNullOrEmpty(url)) {
			foreach (var person in persons) {
				if (url.Equals(person.Value.AvatarURL)) {
					person.Value.GlobalHUD.SetImage(sprite, false);
					person.Value.GlobalHUD.SetHatIcon(true, person.Value.hatId, person.Value.IsPlayer);
				}
			}
		}
	}

	public bool PlayerHasMirror() {
		// True when the local player's deck has a MIRROR entry.
		return personDeck[playerToken].ContainsKey(BattleItem.MIRROR);
	}

	public int PlayerLastPlayedCard() {
		// A null last used card is reported as 0.
		return persons[playerToken].last_used_card_id ?? 0;
	}

	public int EnemyLastPlayedCard() {
		return persons[enemyToken].last_used_card_id ?? 0;
	}

	/// <summary>
	/// Plays each person's influences one after another, pausing switchPersonTimeInterval between
	/// persons but not after the last. influencesForAllInprogress is cleared only when all persons
	/// have finished.
	/// </summary>
	IEnumerator InfluencesForAll(JArray jPersons, Func<Influence, IList<string>> onInfluence, Action<InfluenceEpicenter> onInfluenceEpicenter, BattleStep step, bool useCellItem = false) {
		
		JObject lastPerson = (JObject)jPersons.Last();

		foreach (JObject jPerson in jPersons) {
			yield return StartCoroutine(Influences(jPerson, onInfluence, onInfluenceEpicenter, step, useCellItem) );

			if (jPerson != lastPerson) {
				yield return new WaitForSeconds(switchPersonTimeInterval);
			}
		}
		
		influencesForAllInprogress = false;
	}

	/// <summary>
	/// Sums the targets over all epicenters; an epicenter without a "targets" array adds nothing.
	/// For example, epicenters with 2, none and 1 targets give 3.
	/// </summary>
	int GetInfluencedTargetsCount(JObject jInfluence) {
		int result = 0;
		JArray jEpicenters = (JArray)jInfluence["epicenters"];

		foreach (JObject jEpicenter in jEpicenters) {
			if (jEpicenter["targets"] != null) {
				JArray jTargets = (JArray)jEpicenter["targets"];
				result += jTargets.Count();
			}
		}

		return result;
	}

	IEnumerator Influences(JObject jPerson, Func<Influence, IList<string>> onInfluence, Action<InfluenceEpicenter> onInfluenceEpicenter, BattleStep step, bool useCellItem = false) {
		string token = jPerson["token"].Value<string>();
		JArray jInfluences = (JArray)jPerson["influences"];

		// A single Influence instance is reused for all of this person's influences; each loop
		// pass overwrites its fields.
		var influence = new Influence();
		influence.step = step;
		influence.token = token;
		influence.person = persons[token];
		influence.personCell = persons[token].GetCellUnderBody();
		
		JObject lastInfluence = null;

		if (jInfluences.Count > 0) {
			lastInfluence = (JObject)jInfluences.Last();
		}

		foreach (JObject jInfluence in jInfluences) {
			JToken temp;
			// under_mirror defaults to false when the key is absent.
			if (jInfluence.TryGetValue("under_mirror", out temp)) {
				influence.underMirror = jInfluence["under_mirror"].Value<bool>();
			} else {
				influence.underMirror = false;
			}
			influence.id = (BattleItem)jInfluence["id"].Value<int>();
			influence.rageAppliedAndUpgraded = jInfluence["rage_upgrade"] != null;
			// Once set, playerUsedRage stays true for later influences.
			if (!playerUsedRage) {
				playerUsedRage = influence.rageAppliedAndUpgraded && influence.person.IsPlayer;
			}
			influence.jInfluence = jInfluence;

			IList<string> animations = null;
			if (onInfluence != null) {
				animations = onInfluence(influence);
			}

			// The cell's item is used only when it matches the influence id or is a MIRROR.
			if ( useCellItem ) {
				Item item = influence.personCell.AttachedItem;
				if (item == null) {
					Debug.Log(string.Format("Person cell have no attached item, person token {0}", influence.person.token));
				} else if (item.Id == influence.id || item.Id == BattleItem.MIRROR) {
					UseCellItem(influence.token);
				} else {
					Debug.Log(item.Id != influence.id);
				}
			}

			int influencedTargetsCount = GetInfluencedTargetsCount(jInfluence);
			// unhandledTargetsCount accumulates across influences. A miss is recorded only when
			// the running total is still 0 after adding, not merely when this influence has no
			// targets.
			unhandledTargetsCount += influencedTargetsCount;

			if (unhandledTargetsCount == 0) {
				// воздействие без целей(miss)
				missedInfluenciesCount++;
				// The miss counter is decremented later by the timing coroutine, without blocking
				// this loop.
				StartCoroutine(WaitAndNoteInfluenceIsOver(influence));
			}

			// ждем окончания анимации idle, анимация воздействия(e1, e2, etc) зациклена, ожидание выполнения начальной анимации это ок
			while (influence.person.GetCurrentAnimationTrackEntry().animation.Name != "Idle") {
				yield return null;
			}

			// The callback given to PlayAnimation runs the pre-epicenter step and then starts the
			// epicenter coroutine for that influence.
			PlayAnimation(token, animations, influence, data => {
				var theInfluence = (Influence)data;
				OnBeforeInfluenceEpicentersStarts(theInfluence);
				StartCoroutine(ForeachEpicenter(theInfluence, onInfluenceEpicenter));
				return;
			});

			// The pause between influences is skipped after the last one.
			if (jInfluence != lastInfluence) {
				yield return new WaitForSeconds(switchInfluenceTimeInterval);
			}
		
			// ждем обработку onInfluence и получения данных за все цели influence для места
			// при "мисе" от заклинания выходим из этой корутины для бегающего в цикле параллельно
			while (InfluenceRoutineIsActive) { 
				yield return null;
			}
		}
	}

	/// <summary>
	/// Looks up the wait for this influence id, falling back to the UNDEFINED entry, then
	/// decrements missedInfluenciesCount after that many seconds.
	/// </summary>
	IEnumerator WaitAndNoteInfluenceIsOver(Influence influence) {
		InfluenceTiming influenceTiming = missedInfluenceTimings.Find(it => it.influence == influence.id);

		if (influenceTiming == null) {
			influenceTiming = missedInfluenceTimings.Find(it => it.influence == BattleItem.UNDEFINED);
		}

		yield return new WaitForSeconds(influenceTiming.timing);

		missedInfluenciesCount--;
	}
}
