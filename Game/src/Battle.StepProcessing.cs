/*
 * Plays back one battle step received as JSON. ProcessBattleStep walks the "battle_step_info"
 * array in order and dispatches each sub-step by its step_id, either to a coroutine that it waits
 * on (influences, deaths, collisions, jumps, item use, field shift) or to an immediate state
 * update. The shared fields battleStepIsProcessing, step, influencesForAllInprogress and
 * importantSpineAnimationsCount let other code see when playback or an animation is still running.
 * After the last sub-step, if someone is marked killed and no finish-battle response has arrived
 * outside a replay, it waits up to three seconds and then asks the game service for the last
 * battle info, which opens the end-battle window. The remaining methods hold the collision
 * tutorial animation, death handling for each battle type, and helpers that reorder, attach,
 * detach, destroy or add persons.
 */
using Ionic.Zlib;
using Matrix;
using Matrix.Xml;
using Newtonsoft.Json.Linq;
using Spine;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public partial class Battle : SingletonMonoBehaviour<Battle> {
    /// <summary>
    /// battleStepIsProcessing stays true for the whole run, across every yield, and is cleared only
    /// after the last sub-step.
    /// </summary>
    private IEnumerator ProcessBattleStep(JObject jBattleStep) {
        battleStepIsProcessing = true;
        battleStepDurationTimer = 0.001f;

        string botBehaviour = null;
        // A missing "behaviour" key and one holding JSON null both leave botBehaviour null, which
        // hides the behaviour panel below; the old text is left in place but not shown.
        if (jBattleStep["behaviour"] != null && jBattleStep["behaviour"].Type != JTokenType.Null) {
            botBehaviour = jBattleStep["behaviour"].Value<string>();
            BattleUI.Instance.botBehaviourText.text = botBehaviour;
        }
        bool showBotBehaviour = botBehaviour != null;
        // SetActive is called only when the panel's state actually has to change.
        if (BattleUI.Instance.botBehaviourRoot.activeSelf != showBotBehaviour) {
            BattleUI.Instance.botBehaviourRoot.SetActive(showBotBehaviour);
        }

        var jSteps = (JArray)jBattleStep["battle_step_info"];
        for (int sIndex = 0; sIndex < jSteps.Count; sIndex++) {
            var jStep = (JObject)jSteps[sIndex];
            var jPrevStep = (JObject)(sIndex > 0 ? jSteps[sIndex - 1] : null);
            var jNextStep = (JObject)(sIndex < jSteps.Count - 1 ? jSteps[sIndex + 1] : null);

            // The step field holds the id of the sub-step being played and is reset to NONE once
            // all of them are done.
            step = (BattleStep)jStep["step_id"].Value<int>();
            BattleStep prevStep = (BattleStep)(jPrevStep != null ? jPrevStep["step_id"].Value<int>() : 0);
            BattleStep nextStep = (BattleStep)(jNextStep != null ? jNextStep["step_id"].Value<int>() : 0);

            var jPersons = (JArray)jStep["players"];
            // The enemy's entry is moved to index 0 of the array in place, so every handler below
            // gets the enemy before the other persons.
            this.SetEnemyFirst(ref jPersons);

            // Only the first matching branch of this chain runs, tested in order: influence,
            // death, collision, item use, and so on. The second chain further down is checked on
            // its own, so one step id can match a branch in each chain.
            if (influenceSteps.ContainsKey(step)) {
                // influenceSteps maps each influence step to the flag that is passed on as
                // useCellItem.
                bool useCellItem = influenceSteps[step];

                // The flag is raised before the coroutine starts. The while loops below keep the
                // step from advancing until both it and InfluenceRoutineIsActive are false.
                influencesForAllInprogress = true;
                yield return StartCoroutine(InfluencesForAll(jPersons, OnInfluenceStartsWithAnimation, OnInfluenceEpicenter, step, useCellItem));

                while(influencesForAllInprogress) yield return null;
                while (InfluenceRoutineIsActive) yield return null;
            } else if(deathSteps.Contains(step)) {
                yield return StartCoroutine(KillPersons(jPersons));
            }else if (collisionSteps.Contains(step)) {
                Cell cell = GetPlayer().GetCellUnderBody();

                // The collision tutorial counter is increased and saved at every collision step,
                // before any animation plays.
                Player.Instance.cache.collisionTutorialPlayed++;
                Player.Instance.SaveCache();

                // The order matters: the rage tutorial plays first, then the persons jump, then
                // targets are handled with no second argument.
                yield return StartCoroutine(this.TutorialCollision());

                yield return StartCoroutine(JumpPersons(jPersons));

                this.HandleTargets(jPersons, null);

                // collisionAppeared is set only in tutorial battles.
                if (battleType == BattleType.Tutorial) {
                    collisionAppeared = true;
                }
            } else if (utilizeItemSteps.Contains(step)) {
                yield return StartCoroutine(UtilizeItems(jPersons));
            } else if (step == BattleStep.SYNC_PLAYER_STATES) {
                Sync(jPersons);
            } else if (step == BattleStep.SHOW_HIDDEN_CELLS) {
                JArray jShowedCells = (JArray)jStep["opened_cells"];
                field.ShowHiddenItems(jShowedCells);
            } else if (resurectSteps.Contains(step)) {
                JArray jPlayers = (JArray)jStep["players"];
                yield return StartCoroutine(this.ActivatePheonix(jPlayers));
            } else if (step == BattleStep.MOVE_PLAYERS) {
                #region Self.Display
                Cell cellBefore = GetPlayer().GetCellUnderBody();

                // This JSONPath filter picks the entry whose token equals the player's.
                // SelectToken returns null when nothing matches and throws when more than one
                // entry matches.
                string jPath = string.Format("[?(@.token == '{0}')]", PlayerToken);
                var jPlayer = (JObject)jPersons.SelectToken(jPath);
                // If the player has no entry in this move, the highlight on the cell chosen for
                // the jump is hidden and the reference is dropped.
                if (jPlayer == null) {
                    if(cellChoosedForJump != null) {
                        cellChoosedForJump.choosedForJump.SetActive(false);
                        cellChoosedForJump = null;
                    }
                }

                yield return StartCoroutine(JumpPersons(jPersons));

                Cell cellAfter = GetPlayer().GetCellUnderBody();

                // Example: cellBefore A and cellAfter A gives stayed true and movedToEmpty false.
                // cellAfter B with no AttachedItem gives stayed false and movedToEmpty true.
                playerStayedInTheSameCell = cellBefore == cellAfter;
                playerMovedToEmptyCell = cellAfter != cellBefore && cellAfter.AttachedItem == null;
                #endregion
            } else if (step == BattleStep.ACTIVATE_RAGE_POTION_CELL) {
                yield return StartCoroutine(CollectRagePotions(jPersons));
            } else if (step == BattleStep.GENERATE_CELLS) {
                JArray jGeneratedCells = (JArray)jStep["generated_cells"];
                field.GenerateHiddenItems(jGeneratedCells);
            }

            // This second dispatch runs after the first chain for the same sub-step.
            if(step == BattleStep.WEAPON_GENERATE_CELLS) {
                yield return StartCoroutine(menu.DropWeaponGeneratedItems(jStep));
            } else if (step == BattleStep.SHIFT_FIELD) {
                while (influencesForAllInprogress) yield return null;
                while (InfluenceRoutineIsActive) yield return null;

                yield return StartCoroutine(ShiftField(jStep));
                // One extra frame is yielded after the shift, before the next sub-step starts.
                yield return null;
            } else if (step == BattleStep.DEACTIVATE_EFFECTS || step == BattleStep.FORCE_DEACTIVATE_EFFECTS) {
                // Both deactivate step kinds are handled the same way.
                RemoveEffects(jPersons);
            }
        }

        // State is reset before OnEndBattleStep runs, so that callback already sees playback as
        // finished.
        step = BattleStep.NONE;
        battleStepIsProcessing = false;
        this.OnEndBattleStep();

        bool someOneKilled = false;
        // The scan stops at the first person marked Killed.
        foreach (KeyValuePair<string, Person> pair in this.persons) {
            Person pers = pair.Value;
            if (pers.Killed) {
                someOneKilled = true;
                break;
            }
        }

        // The wait is started but not yielded on, so this coroutine ends right away.
        if (someOneKilled && !finishBattleResponseHasCome && !isReplay) {
            this.StartCoroutine(WaitForFinishBattleResponse());
        }
    }

    /// <summary>
    /// Polls once per frame and adds Time.deltaTime, giving up once three seconds have passed; at
    /// 60 fps that is about 180 frames. If the response arrives during that time, nothing more is
    /// done.
    /// </summary>
    private IEnumerator WaitForFinishBattleResponse() {
        float t = 0f;
        float waitTimeThresholt = 3f;
        while (!finishBattleResponseHasCome) {
            yield return null;
            t += Time.deltaTime;

            if (t >= waitTimeThresholt) break;
        }

        // The loop can end in two ways, on arrival or on timeout, so arrival is checked again
        // here.
        if (finishBattleResponseHasCome) yield break;

        Debug.Log("No finish battle response has come! =(");
        // The result is routed to HandleLastBattleInfo; the three other arguments are passed as
        // null.
        GameService.Instance.GetLastBattleInfo(HandleLastBattleInfo, null, null, null);
    }

    /// <summary>
    /// Opens the end-battle window in one of two ways: with the server's finish data when it
    /// matches the current battle and has a result, or otherwise as a Draw built from the locally
    /// kept nicknames.
    /// </summary>
    public void HandleLastBattleInfo(HttpRequest httpReq, JObject jResponse) {
        // The "last_battle_info" key must be present; only a JSON null value is treated as no
        // info.
        if (jResponse["last_battle_info"].Type != JTokenType.Null) {
            var jLastBattleInfo = (JObject)jResponse["last_battle_info"];
            var jMe = (JObject)jLastBattleInfo["me"];

            string token = jMe["token"].Value<string>();
            string battleId = jLastBattleInfo["battle_id"].Value<string>();

            // The battle id in the response is compared with the one stored in the player's state.
            bool sameBattle = Player.Instance.state.battleServiceInfo.battleId == battleId;
            // A missing key and one that holds JSON null both count as no result.
            bool hasResult = jLastBattleInfo["finish_battle_info"] != null && jLastBattleInfo["finish_battle_info"].Type != JTokenType.Null;
            
            bool ok = sameBattle && hasResult;

            // This flag is set whenever last_battle_info is non-null, whether or not it matches
            // the current battle.
            battleEndedByTimeout = true;

            if (ok) {
                // This local battleType comes from the response, not from the field of the same
                // name.
                var battleType = (BattleType)jLastBattleInfo["battle_type"].Value<int>();
                var turnId = jLastBattleInfo["turn_id"].Value<int>();

                var jFinishBattleInfo = (JObject)jLastBattleInfo["finish_battle_info"];

                var window = SingletonMonoBehaviour<WindowManager>.Instance.Open<EndBattleWindow>();
                window.HandleFinishBattle(jFinishBattleInfo, token, battleType, turnId, isReplay);
            } else {
                if (!sameBattle) Debug.Log("last_battle_info, battleId != _battleId");
                if (!hasResult) Debug.Log("finish_battle_info == null");

                EndBattleWindow window = SingletonMonoBehaviour<WindowManager>.Instance.Open<EndBattleWindow>();
                // Fallback: the window shows a draw with zeros and -1 in place of the server
                // values.
                window.Init(lastLocalizedPlayerNickname, lastLocalizedEnemyNickname, BattleResult.Draw, 0, -1, 0, isReplay);
            }
        } else {
            Debug.Log("No last battle info!");

            EndBattleWindow window = SingletonMonoBehaviour<WindowManager>.Instance.Open<EndBattleWindow>();
            window.Init(lastLocalizedPlayerNickname, lastLocalizedEnemyNickname, BattleResult.Draw, 0, -1, 0, isReplay);
        }
    }

    /// <summary>
    /// Plays the collision cloud on the player's cell, hides both persons for
    /// shortTutorialCloudTime seconds, then ends the cloud and shows them again.
    /// </summary>
    private IEnumerator StandardCollision() {
        Cell cell = GetPlayer().GetCellUnderBody();
        rageTutorialCloud.gameObject.SetActive(true);
        rageTutorialCloud.transform.position = cell.transform.position;
        rageTutorialCloud.GetComponent<Animator>().SetTrigger("RageCloudTutorial");
        PlayCollisionAudio();
        persons[playerToken].gameObject.SetActive(false);
        persons[enemyToken].gameObject.SetActive(false);
        yield return new WaitForSeconds(shortTutorialCloudTime);
        rageTutorialCloud.GetComponent<Animator>().SetTrigger("RageCloudTutorialEnd");
        persons[playerToken].gameObject.SetActive(true);
        persons[enemyToken].gameObject.SetActive(true);
    }

    /// <summary>
    /// Plays the rage tutorial: the cloud appears over the player's cell, each rage point flies
    /// from a person's HUD to the tutorial counter, and the two totals then fight. Each animator
    /// waits until normalizedTime reaches 1, meaning one full play of its current state. Example:
    /// player rage 3 gives three flights, and the counter shows 1, 2 and 3 in turn.
    /// </summary>
    private IEnumerator TutorialCollision() {
        menu.rageTutorial.enemyRage.gameObject.SetActive(true);
        menu.rageTutorial.heroRage.gameObject.SetActive(true);
        menu.rageTutorial.rageFight.gameObject.SetActive(false);
        Cell cell = GetPlayer().GetCellUnderBody();
        rageTutorialCloud.SetActive(true);
        rageTutorialCloud.transform.position = cell.transform.position;
        rageTutorialCloud.GetComponent<Animator>().SetTrigger("RageCloudTutorial");
        PlayCollisionAudio();
        persons[playerToken].Hide();
        persons[enemyToken].Hide();
        menu.rageTutorial.gameObject.SetActive(true);
        // The field cell's world position is mapped onto the UI canvas, so the tutorial panel sits
        // over the collision.
        Vector3 position = Utils.GetPointOnCanvas(cell.transform.position, camera, SingletonMonoBehaviour<App>.Instance.mainCamera, SingletonMonoBehaviour<App>.Instance.canvas);
        menu.rageTutorial.transform.position = position;
        // The persons are hidden by this point, but their rage values are still read as the loop
        // bounds.
        for (int i = 0; i < persons[playerToken].rage; ++i) {
            yield return StartCoroutine(RageTutorFlying(persons[playerToken].GlobalHUD.rageProgress.transform.position, menu.rageTutorial.heroRage.transform.position));
            menu.rageTutorial.SetHeroRage(i + 1);
            while (menu.rageTutorial.heroRage.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) {
                yield return null;
            }
        }
        for (int i = 0; i < persons[enemyToken].rage; ++i) {
            yield return StartCoroutine(RageTutorFlying(persons[enemyToken].GlobalHUD.rageProgress.transform.position, menu.rageTutorial.enemyRage.transform.position));
            menu.rageTutorial.SetEnemyRage(i + 1);
            while (menu.rageTutorial.enemyRage.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) {
                yield return null;
            }
        }
        menu.rageTutorial.enemyRage.gameObject.SetActive(false);
        menu.rageTutorial.heroRage.gameObject.SetActive(false);
        menu.rageTutorial.rageFight.gameObject.SetActive(true);
        menu.rageTutorial.RagesFight(persons[playerToken].rage, persons[enemyToken].rage);
        while (menu.rageTutorial.rageFight.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f) {
            yield return null;
        }
        // The cloud end trigger fires only after the fight animation has fully played.
        rageTutorialCloud.GetComponent<Animator>().SetTrigger("RageCloudTutorialEnd");
        menu.rageTutorial.gameObject.SetActive(false);
        persons[playerToken].Show();
        persons[enemyToken].Show();

        yield return null;
    }

    private void PlayCollisionAudio() {
        // One person with skinId 2 gives the mixed sound, both give the women sound, and neither
        // gives the default sound.
        if((persons[playerToken].skinId == 2 && persons[enemyToken].skinId == 2)) {
            Audio.AudioService.Instance.Play("person_collision_women");
        } else if (persons[playerToken].skinId == 2 || persons[enemyToken].skinId == 2){
            Audio.AudioService.Instance.Play("person_collision_mix");
        } else {
            Audio.AudioService.Instance.Play("person_collision");
        }
    }

    /// <summary>
    /// Moves the flying icon with quadratic easing, because progress is (t/T) squared. Example:
    /// with T = 1 s the icon has covered only 25% of the way at t = 0.5 s. The last frame can push
    /// t past T, and Lerp clamps the result at finish.
    /// </summary>
    private IEnumerator RageTutorFlying(Vector3 start, Vector3 finish) {
        float flyingTime = 0f;
        menu.rageTutorialFlying.SetActive(true);
        while (flyingTime < totalFlyingTime) {
            flyingTime += Time.deltaTime;
            menu.rageTutorialFlying.transform.position = Vector3.Lerp(start, finish, flyingTime / totalFlyingTime * (flyingTime / totalFlyingTime));
            yield return null;
        }
        menu.rageTutorialFlying.SetActive(false);
    }

    /// <summary>
    /// Moves the player's entry to the front of the array in place. A null array or a missing token
    /// leaves the order unchanged.
    /// </summary>
    private void SetPlayerFirst(ref JArray jPersons) {
        if (jPersons != null) {
            string path = string.Format("[?(@.token == '{0}')]", PlayerToken);
            JObject jPerson = (JObject)jPersons.SelectToken(path);
            if (jPerson != null) {
                jPersons.RemoveItem(jPerson);
                jPersons.Insert(0, jPerson);
            }
        }
    }

    /// <summary>
    /// Does the same as SetPlayerFirst, but for the enemy's token; it runs before every sub-step.
    /// </summary>
    private void SetEnemyFirst(ref JArray jPersons) {
        if (jPersons != null) {
            string path = string.Format("[?(@.token == '{0}')]", EnemyToken);
            JObject jPerson = (JObject)jPersons.SelectToken(path);
            if (jPerson != null) {
                jPersons.RemoveItem(jPerson);
                jPersons.Insert(0, jPerson);
            }
        }
    }

    /// <summary>
    /// Marks the person killed, removes their buffs and compact HUD, then plays the defeat or death
    /// animation that fits the battle type. Each of these animations raises
    /// importantSpineAnimationsCount, and its End handler lowers it again, so a count of zero means
    /// no death animation is still playing.
    /// </summary>
    private void KillPerson(string token, bool bothKilled) {
        Person person = persons[token];
        person.Killed = true;
        person.ReturnPermanentBuffEffectsToPool();
        person.RemoveAllBuffs();
        person.CompactHUD.gameObject.SetActive(false);
        
        // Rage auras are returned to the pool for every person, not only for the one who was
        // killed.
        foreach (var p in persons) {
            if(p.Value.rageAuraPermanent != null) {
                battleEffectPool.ReturnEffect(p.Value.rageAuraPermanent);
                p.Value.rageAuraPermanent = null;
            }
        }

        foreach (var cardIcon in menu.enemyCardIcons) cardIcon.SetNormalDamage();
        foreach (var cardIcon in menu.playerCardIcons) cardIcon.SetNormalDamage();


        Cell cellUnderBody = person.GetCellUnderBody();
        PointXY xy = field.GetXY(cellUnderBody);

        person.enabled = false;

        // Outside tutorial and training, a body near the edge turns toward it. Example: with Width
        // 8, columns 0 and 1 face left and column 7 faces right.
        if (battleType != BattleType.Tutorial && battleType != BattleType.Training) {
            if (xy.x < 2)
                person.OrientateToLeft();
            else if (xy.x > field.Width - 2)
                person.OrientateToRight();
        }

        if (battleType == BattleType.Tutorial) {

            if (person.IsPlayer) {
                // When the player dies in the tutorial, the animation starts at once, alongside
                // the replica.
                this.ShowEnemyTutorialReplica(TutorialEnemyReplica.Loose, true, null);

                TrackEntry entry = person.PlayAnimation("Defeated", false, 1);

                Audio.AudioService.Instance.Play(person.skinId == 2 ? "female_person_dead" : "person_dead");

                entry.End += delegate (Spine.AnimationState st, int ti) {
                    importantSpineAnimationsCount--;
                };

                importantSpineAnimationsCount++;
            } else {
                // When the enemy dies, the replica chosen depends on whether both died or how many
                // tutorial missions are finished. The death animation then starts only in the
                // replica's callback.
                if(bothKilled) {
                    this.ShowEnemyTutorialReplica(TutorialEnemyReplica.Loose, true, (r) => {
                        TrackEntry entry = person.PlayAnimation("Defeated", false, 1);

                        Audio.AudioService.Instance.Play(person.skinId == 2 ? "female_person_dead" : "person_dead");

                        entry.End += delegate (Spine.AnimationState st, int ti) {
                            importantSpineAnimationsCount--;
                        };

                        importantSpineAnimationsCount++;
                    });
                } else if (Player.Instance.state.selfInfo.finishedTutorMissions.Count == 4) {
                    this.ShowEnemyTutorialReplica(TutorialEnemyReplica.ArenaUnlocked, true, (r) => {
                        TrackEntry entry = person.PlayAnimation("Defeated", false, 1);

                        Audio.AudioService.Instance.Play(person.skinId == 2 ? "female_person_dead" : "person_dead");

                        entry.End += delegate (Spine.AnimationState st, int ti) {
                            importantSpineAnimationsCount--;
                        };

                        importantSpineAnimationsCount++;
                    });
                } else {
                    this.ShowEnemyTutorialReplica(TutorialEnemyReplica.ImprovisationExcellentHit, true, (r) => {
                        TrackEntry entry = person.PlayAnimation("Defeated", false, 1);

                        Audio.AudioService.Instance.Play(person.skinId == 2 ? "female_person_dead" : "person_dead");

                        entry.End += delegate (Spine.AnimationState st, int ti) {
                            importantSpineAnimationsCount--;
                        };

                        importantSpineAnimationsCount++;
                    });
                }
            }
        } else if (battleType == BattleType.Training) {
            // Track 1 is cleared and the animation plays on track 2, so no overlay left on track 1
            // is shown on top of the death.
            person.ClearAnimationTrack(1);

            TrackEntry entry = person.PlayAnimation("Defeated", false, 2);

            Audio.AudioService.Instance.Play(person.skinId == 2 ? "female_person_dead" : "person_dead");

            entry.End += delegate (Spine.AnimationState st, int ti) { importantSpineAnimationsCount--; };

            importantSpineAnimationsCount++;
        } else {
            person.ClearAnimationTrack(1);

            TrackEntry entry = person.PlayAnimation("Death", false, 2);

            Audio.AudioService.Instance.Play(person.skinId == 2 ? "female_person_dead" : "person_dead");

            entry.End += delegate (Spine.AnimationState st, int ti) { importantSpineAnimationsCount--; };

            importantSpineAnimationsCount++;
        }
    }

    /// <summary>
    /// Detaches all persons from every cell in the field's first column.
    /// </summary>
    private void DetachPersonsAtFirstColumn() {
        List<Cell> cells = field.GetFirstColumnCells();
        for (int i = 0; i < cells.Count; i++) {
            cells[i].DetachAllPersons();
        }
    }

    /// <summary>
    /// Re-attaches each person to the cell under their body if that cell doesn't list them. Persons
    /// with no cell under them are skipped.
    /// </summary>
    private void AttachDetachedPersons() {
        foreach (KeyValuePair<string, Person> pair in this.persons) {
            Person pers = pair.Value;

            Cell cellUnderPlayerBody = pers.GetCellUnderBody();
            if (cellUnderPlayerBody != null && !cellUnderPlayerBody.IsPersonAttached(pers)) {
                cellUnderPlayerBody.AttachPerson(pers);
            }
        }
    }

    /// <summary>
    /// Destroys every person's GameObject, then empties persons, personDeck and personsJumpOutCells
    /// together, so no entry is left pointing to a destroyed object.
    /// </summary>
    private void RemovePersons() {
        foreach (KeyValuePair<string, Person> pair in this.persons) {
            Person pers = pair.Value;
            GameObject.Destroy(pers.gameObject);
        }
        this.persons.Clear();
        this.personDeck.Clear();
        this.personsJumpOutCells.Clear();
    }

    /// <summary>
    /// Passes each entry to JoinPerson in array order, with the same jumpOut flag for all of them.
    /// </summary>
    private void PostPersons(JArray jPersons, bool jumpOut) {
        foreach (JObject jPerson in jPersons) {
            this.JoinPerson(jPerson, jumpOut);
        }
    }
}
