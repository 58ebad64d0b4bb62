/*
 * Applies server-sent battle results to the persons on the field: health changes with floating
 * damage numbers and hit feedback, the follow-up correction reactions, buffs added or removed, and
 * chained Spine animations. ApplyHealthChanges changes health, records a HealthChangesShot in
 * healthHistory, shows the message and then starts the CheckHealthCorrects coroutine, which calls
 * the completion callback at its end; with no corrects or no health change the callback runs at
 * once. AddEffects writes buffs onto the person and, when an influence caused them, shows a
 * message styled by FormatBuffByInfluenceEpicenter, which also copies its colours onto the
 * person's HUD icons. Every UIMessage created here is added to messagesToHideBeforeNextRound.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Spine;
using SpineAnimationState = Spine.AnimationState;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using TipsAndTutorials;

using Audio;
public partial class Battle : SingletonMonoBehaviour<Battle>
{
    #region HealthChanges processing

    /// <summary>
    /// Returns the applied delta, or 0 when the target has no "health_changes". OnCorrectsIsOver is
    /// called once per call on every path: at once when there are no changes or no "corrects" key,
    /// otherwise at the end of the CheckHealthCorrects coroutine, so callers waiting on it resume
    /// either on this frame or after the reactions have played.
    /// </summary>
    private int ApplyHealthChanges(JObject jTarget, InfluenceEpicenter influenceEpicenter = null, bool throwMessage = true,
                                System.Action<JObject, JObject, InfluenceEpicenter> OnCorrectEffect = null, System.Action<InfluenceEpicenter> OnCorrectsIsOver = null)
    {
        string token = jTarget["token"].Value<string>();
        Person person = persons[token];

        int delta = 0;
        JObject jHealthChanges = (JObject)jTarget["health_changes"];
        if (jHealthChanges != null)
        {
            delta = jHealthChanges["delta"].Value<int>();

            // Health is changed before the snapshot is built, so the snapshot's result holds the
            // health after this delta.
            person.ChangeHealth(delta);

            HealthChangesShot newHealthHistory = new HealthChangesShot();
            newHealthHistory.turnId = turnId;
            // Without an epicenter the snapshot falls back to the battle's current step and
            // BattleItem.UNDEFINED as the influence id.
            newHealthHistory.step = influenceEpicenter != null ? influenceEpicenter.influence.step : this.step;
            newHealthHistory.influenceId = influenceEpicenter != null ? influenceEpicenter.influence.id : BattleItem.UNDEFINED;
            newHealthHistory.delta = delta;
            newHealthHistory.result = person.Health;

            JArray jCorrects = (JArray)jHealthChanges["corrects"];
            // An empty "corrects" array is not stored here, though it still starts the coroutine
            // further down.
            if (jCorrects != null && jCorrects.Count > 0)
            {
                newHealthHistory.corrects = new Dictionary<int, int>();
                foreach (JObject jCorrect in jCorrects)
                {
                    int id = jCorrect["id"].Value<int>();
                    int value = jCorrect["value"].Value<int>();
                    // Dictionary.Add throws on a repeated id, so each correct id may appear only
                    // once per health change.
                    newHealthHistory.corrects.Add(id, value);
                }
            }

            // Per-token history lists are created lazily on the first change for that person.
            if (!healthHistory.ContainsKey(token))
            {
                healthHistory.Add(token, new List<HealthChangesShot>());
            }
            healthHistory[token].Add(newHealthHistory);

            // Tutorial flags are only ever set to true here, and only for damage dealt by one side
            // to the other.
            if (battleType == BattleType.Tutorial)
            {
                if (person.IsEnemy && influenceEpicenter != null 
                    && influenceEpicenter.influence.person.IsPlayer
                    && delta < 0)
                {
                    playerDamagedEnemy = true;
                }

                if (person.IsPlayer && influenceEpicenter != null
                    && influenceEpicenter.influence.person.IsEnemy
                    && delta < 0)
                {
                    enemyDamagedPlayer = true;
                    enemyDamagedPlayerCardId = influenceEpicenter.influence.id;
                }
            }

            // A missing "lucky" key counts as not lucky.
            bool lucky = jHealthChanges["lucky"] != null && jHealthChanges["lucky"].Value<bool>();
            if (delta != 0)
            {
                if (throwMessage)
                {
                    string message = delta > 0 ? string.Format("+{0}", delta) : delta.ToString();

                    // The hit size as a share of max health picks the message style. For example,
                    // delta -30 with MaxHealth 100 gives 0.3, the first threshold not below it is
                    // 0.4 at index 1, so the style is "DamageValue2". The value is clamped to 1
                    // and the last threshold is 100, so the loop always matches; a MaxHealth of 0
                    // gives infinity, clamped to 1, hence "DamageValue4".
                    float percentOfMaxHealth = Mathf.Clamp01((float)Mathf.Abs(delta) / (float)person.MaxHealth);
                    List<float> percents = new List<float> { 0.2f, 0.4f, 0.6f, 100.0f };
                    for (int i = 0; i < percents.Count; ++i)
                    {
                        if (percentOfMaxHealth <= percents[i])
                        {
                            UIMessage uiMessage = MessagePool.Instance.GetMessage("Health", message, string.Format("DamageValue{0}", i + 1), false, person.MessagesCentered.transform);
                            messagesToHideBeforeNextRound.Add(uiMessage);
                            Formatter formatter = uiMessage.GetComponent<Formatter>();
                            GameObject goLuck = formatter.GetGameObject("Luck");
                            GameObject goRage = formatter.GetGameObject("Rage");
                            GameObject goItem = formatter.GetGameObject("BuffIcon");
                            bool showItemIcon = influenceEpicenter != null && influenceEpicenter.influence.step == BattleStep.APPLY_PRE_WDOTS;
                            // activeSelf is compared first so SetActive is only called when the
                            // state really changes.
                            if (goItem.activeSelf != showItemIcon)
                                goItem.SetActive(showItemIcon);
                            // Items applied in the APPLY_PRE_WDOTS step show their own icon,
                            // loaded from UI/BuffIcons by the numeric item id.
                            if (influenceEpicenter != null && influenceEpicenter.influence.step == BattleStep.APPLY_PRE_WDOTS)
                            {
                                string itemSpritePath = string.Format("UI/BuffIcons/{0}", (int)influenceEpicenter.influence.id);
                                goItem.GetComponent<Image>().sprite = Resources.Load<Sprite>(itemSpritePath);
                            }
                            bool rageApller = influenceEpicenter != null && influenceEpicenter.influence.rageAppliedAndUpgraded;
                            // Items listed in itemsToShowIcon turn the icon on even outside
                            // APPLY_PRE_WDOTS, overriding the hide done above.
                            bool showPriorityItem = influenceEpicenter != null && itemsToShowIcon.Contains(influenceEpicenter.influence.id);
                            if (goLuck.activeSelf != lucky)
                                goLuck.SetActive(lucky);
                            if (goRage.activeSelf != rageApller)
                                goRage.SetActive(rageApller);
                            if (showPriorityItem)
                            {
                                string itemSpritePath = string.Format("UI/BuffIcons/{0}", (int)influenceEpicenter.influence.id);
                                goItem.GetComponent<Image>().sprite = Resources.Load<Sprite>(itemSpritePath);
                                goItem.SetActive(showPriorityItem);
                            }
                            // Format runs after every child is toggled and every sprite set, so it
                            // works from the final visible state.
                            formatter.Format();
                            // Only the first matching threshold produces a message.
                            break;
                        }
                    }
                }

                // Hit feedback plays for any damage, even when throwMessage is false.
                if (delta < 0)
                {
                    battleEffectPool.GetEffect("BloodStroke", person.GetCenterPosition(), field.otherObjectsTransform);

                    // Skin id 2 plays the female hit sound; every other skin plays the default
                    // one.
                    SingletonMonoBehaviour<AudioService>.Instance.Play(person.skinId == 2 ? "female_person_hit" : "person_hit");

                    TrackEntry trackEntry = person.GetCurrentAnimationTrackEntry();
                    // The hit animation plays once, then a looping Idle is queued after it.
                    trackEntry = person.PlayAnimation("Hit", false, 2);
                    trackEntry = person.AddAnimation("Idle", true, null);
                }
            }

            // Here a present but empty array still starts the coroutine, which then only waits and
            // calls OnCorrectsIsOver.
            jCorrects = (JArray)jHealthChanges["corrects"];
            if (jCorrects != null)
            {
                StartCoroutine(CheckHealthCorrects(token, jCorrects, delta, jTarget, influenceEpicenter, OnCorrectEffect, OnCorrectsIsOver));
            }
            else
            {
                if (OnCorrectsIsOver != null)
                {
                    OnCorrectsIsOver(influenceEpicenter);
                }
            }

            // Builds a list of "id,level,value" entries joined by ';'. SHIELD and MIGHT levels are
            // read from the player's deck, every other id from the enemy's deck, and -1 stands for
            // a missing card. For example, a SHIELD correct of 5 with the player's shield at level
            // 3 adds "<shield id>,3,5;".
            if (influenceEpicenter != null)
            {
                StringBuilder itemsInfoStringBuilder = new StringBuilder();
                if (jCorrects != null)
                {
                    foreach (JObject jCorrect in jCorrects)
                    {
                        BattleItem id = (BattleItem)jCorrect["id"].Value<int>();
                        int value = jCorrect["value"].Value<int>();
                        string targetToken = id == BattleItem.SHIELD || id == BattleItem.MIGHT ? playerToken : enemyToken;
                        
                        itemsInfoStringBuilder.Append(
                            string.Format(
                                "{0},{1},{2};",
                                (int)id, personDeck[targetToken].ContainsKey(id) ? personDeck[targetToken][id] : -1, value
                                )
                        );
                    }
                }
                string itemsInfo = itemsInfoStringBuilder.ToString();
                if (itemsInfo.Length > 0)
                {
                    // Drops the trailing ';' left by the last entry.
                    itemsInfo = itemsInfo.Remove(itemsInfo.Length - 1, 1);
                }

                // For a player influence the rage coefficient is the person's rageCoeff plus one
                // when rage was applied and upgraded, and the card level defaults to 1 when the
                // deck lacks the item.
                if (influenceEpicenter.influence.person.IsPlayer)
                {
                    int rageCoef = influenceEpicenter.influence.rageAppliedAndUpgraded
                        ? influenceEpicenter.influence.person.rageCoeff + 1
                        : influenceEpicenter.influence.person.rageCoeff;
                    int cardlevel = personDeck[playerToken].ContainsKey(influenceEpicenter.influence.id)
                        ? personDeck[playerToken][influenceEpicenter.influence.id]
                        : 1;

                    // Only ARROW_BLEED in its activation step stores the coefficient, for the
                    // damage-over-time steps that follow.
                    if (influenceEpicenter.influence.id == BattleItem.ARROW_BLEED
                        && influenceEpicenter.influence.step == BattleStep.ACTIVATE_AND_INITIALLY_APPLY_WDOTS)
                    {
                        rageCoefForInitiallyAppliedWDots = rageCoef;
                    }
                }
                else //Enemy person
                {
                    // For an enemy influence only ARROW_BLEED in the APPLY_PRE_WDOTS step reads a
                    // card level, taken from the player's deck.
                    if (influenceEpicenter.influence.id == BattleItem.ARROW_BLEED
                        && influenceEpicenter.influence.step == BattleStep.APPLY_PRE_WDOTS)
                    {
                        int cardlevel = personDeck[playerToken].ContainsKey(influenceEpicenter.influence.id)
                            ? personDeck[playerToken][influenceEpicenter.influence.id]
                            : 1;
                        
                    }
                }
            }
        }
        else
        {
            // With no health changes the callback runs at once and the returned delta stays 0.
            if (OnCorrectsIsOver != null)
            {
                OnCorrectsIsOver(influenceEpicenter);
            }
        }

        return delta;
    }

    /// <summary>
    /// Plays one reaction per correct entry, spaced in time, then signals completion. For example,
    /// a delta of -10 with three corrects waits 0.5 s, shows the first, waits 0.5 s, shows the
    /// second, waits 0.5 s, shows the third, then waits one frame and calls OnCorrectsIsOver.
    /// </summary>
    private IEnumerator CheckHealthCorrects(string token, JArray jCorrects, int delta, JObject jTarget,
                                            InfluenceEpicenter influenceEpicenter,
                                            System.Action<JObject, JObject, InfluenceEpicenter> OnCorrect = null, 
                                            System.Action<InfluenceEpicenter> OnCorrectsIsOver = null)
    {
        Person targetPerson = persons[token];

        // The first pause is skipped when health did not change, because no damage number is shown
        // then.
        if (delta != 0)
        {
            yield return new WaitForSeconds(0.5f);
        }

        for (int i = 0; i < jCorrects.Count; ++i)
        {
            JObject jCorrect = (JObject)jCorrects[i];
            int correctId = jCorrect["id"].Value<int>();
            int value = jCorrect["value"].Value<int>();
            // Only SHIELD, ARMOR, REFLECTION, VULNERABILITY and MIGHT with a non-zero value show
            // feedback; other ids and zero values show nothing but still reach OnCorrect.
            if (correctId == (int)BattleItem.SHIELD && value != 0)
            {
                SingletonMonoBehaviour<AudioService>.Instance.Play("shield_blocked");
                RapidEffect effectReactionOnHitShield = battleEffectPool.GetEffect("ShieldReactionOnHit", targetPerson.GetCenterPosition(), targetPerson.transform);
                targetPerson.PutEffectOver(effectReactionOnHitShield);

                string localizedString = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("shield_blocked");
                UIMessage message = MessagePool.Instance.GetMessage("ShieldBlocks", localizedString, "Show", false, targetPerson.MessagesCentered.transform);
                messagesToHideBeforeNextRound.Add(message);
            }
            else if (correctId == (int)BattleItem.ARMOR && value != 0)
            {
                SingletonMonoBehaviour<AudioService>.Instance.Play("shield_blocked");
                // Unlike the shield reaction, the armor effect is parented under the field's
                // shared object transform instead of the person.
                RapidEffect effectReactionOnHitShield = battleEffectPool.GetEffect("ArmorReactionOnHit", targetPerson.GetCenterPosition(), field.otherObjectsTransform);
                targetPerson.PutEffectOver(effectReactionOnHitShield);

                // Armor reuses the shield's sound and "shield_blocked" text.
                string localizedString = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("shield_blocked");
                UIMessage message = MessagePool.Instance.GetMessage("ShieldBlocks", localizedString, "Show", false, targetPerson.MessagesCentered.transform);
                messagesToHideBeforeNextRound.Add(message);
            }
            else if (correctId == (int)BattleItem.REFLECTION && value != 0)
            {
                SingletonMonoBehaviour<AudioService>.Instance.Play("reflection_worked");
                RapidEffect effectReflectionOnHit = battleEffectPool.GetEffect("ReflectionReactionOnHit", targetPerson.GetCenterPosition(), targetPerson.transform);
                targetPerson.PutEffectOver(effectReflectionOnHit);

                string localizedString = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("reflected");
                UIMessage message = MessagePool.Instance.GetMessage("ShieldBlocks", localizedString, "Show", false, targetPerson.MessagesCentered.transform);
                messagesToHideBeforeNextRound.Add(message);
            }
            else if (correctId == (int)BattleItem.VULNERABILITY && value != 0)
            {
                string localizedString = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("vulnerability_increased");
                UIMessage message = MessagePool.Instance.GetMessage("ShieldBlocks", localizedString, "Show", false, targetPerson.MessagesCentered.transform);
                messagesToHideBeforeNextRound.Add(message);
            }
            else if (correctId == (int)BattleItem.MIGHT && value != 0)
            {
                string localizedString = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("might_added");
                UIMessage message = MessagePool.Instance.GetMessage("ShieldBlocks", localizedString, "Show", false, targetPerson.MessagesCentered.transform);
                messagesToHideBeforeNextRound.Add(message);
            }

            // OnCorrect runs for every entry, whether or not it showed any feedback.
            if (OnCorrect != null)
            {
                OnCorrect(jTarget, jCorrect, influenceEpicenter);
            }

            // No pause follows the last entry.
            if (i != jCorrects.Count - 1)
            {
                yield return new WaitForSeconds(0.5f);
            }
        }

        // Waits one frame before completion is signalled.
        yield return null;

        if (OnCorrectsIsOver != null)
        {
            OnCorrectsIsOver(influenceEpicenter);
        }
    }
    #endregion


    #region Effects

    /// <summary>
    /// Applies every entry of the target's "effects" array as a buff. Messages are shown only when
    /// an influence epicenter is given. healthChanges is displayed on the message only for PANACEA.
    /// </summary>
    private void AddEffects(JObject jTarget, InfluenceEpicenter influenceEpicenter = null, int healthChanges = 0)
    {
        string token = jTarget["token"].Value<string>();
        Person person = persons[token];

        //Buffs
        JArray jEffects = (JArray)jTarget["effects"];
        if (jEffects != null)
        {
            foreach (JObject jEffect in jEffects)
            {
                int duration = jEffect["duration"].Value<int>();
                BattleItem id = (BattleItem)jEffect["id"].Value<int>();
                int power = jEffect["power"].Value<int>();
                int initialDuration = jEffect["initial_duration"].Value<int>();
                int cardId = jEffect["by_card_id"].Value<int>();
                Luck luck = Luck.NONE;
                // A lucky effect takes its luck kind from "luck_id"; a non-lucky or unmarked one
                // keeps Luck.NONE.
                if (jEffect["lucky"] != null)
                {
                    bool lucky = jEffect["lucky"].Value<bool>();
                    if (lucky)
                    {
                        luck = (Luck)jEffect["luck_id"].Value<int>();
                        if (luck == Luck.EXTRA_DURATION)
                        {
                            // The card owner is the influence's token when there is one; without
                            // it, FETTERS belongs to the side opposite the target and any other
                            // item to the target itself.
                            string owner = string.Empty;
                            if (influenceEpicenter != null)
                                owner = influenceEpicenter.influence.token;
                            else
                                if (id == BattleItem.FETTERS)
                                    owner = token == playerToken ? enemyToken : playerToken;
                                else
                                    owner = token;

                            // EXTRA_DURATION is dropped to NONE when the owner's card level gives
                            // no extra duration above the base one. For example, base 3 and extra
                            // 3 gives NONE, while base 3 and extra 5 keeps the luck. If the
                            // owner's deck lacks the card, the luck is kept.
                            if (personDeck != null && personDeck.ContainsKey(owner) && personDeck[owner].ContainsKey(id))
                            {
                                //DesparateMeasure check
                                int level = personDeck[owner][id];
                                int baseDuration = SingletonMonoBehaviour<Balance>.Instance.GetCardDuration((int)id, level);
                                int extraDuration = SingletonMonoBehaviour<Balance>.Instance.GetCardExtraDuration((int)id, level);
                                if (extraDuration <= baseDuration)
                                    luck = Luck.NONE;
                            }
                        }
                    }
                }
                int scope = jEffect["scope"].Value<int>();
                // "move_range" is optional; when present it overwrites the person's moveRange.
                if (jEffect.TryGetValue("move_range", out var jMoveRange))
                {
                    person.moveRange = jEffect["move_range"].Value<int>();
                }

                // An existing buff is updated in place rather than added a second time.
                if (person.HasBuff(id))
                {
                    person.UpdateBuff(id, duration, power, luck);
                }
                else
                {
                    person.AddBuff(id, duration, power, luck);
                }

                if (influenceEpicenter != null)
                {
                    if (buffItems.Contains(id))
                    {
                        BattleMenu.CardInfo itemInfo = token == playerToken
                            ? menu.GetPlayerCardInfo(id)
                            : menu.GetEnemyCardInfo(id);
                        
                        // Under a mirror the message keeps a single space and no additional text,
                        // because SetStringsForUsedItem is skipped.
                        string localizedString = " ";
                        string additionalText = string.Empty;

                        if (!influenceEpicenter.influence.underMirror)
                        {
                            SetStringsForUsedItem(token, itemInfo, out localizedString, out additionalText);
                        }

                        Transform messageContainer;
                        // Items in offsettedItems use the person's offset message container; all
                        // others use the centered one.
                        if (offsettedItems.Contains(id))
                        {
                            messageContainer = persons[token].MessagesOffsetted.transform;
                        }
                        else
                        {
                            messageContainer = persons[token].MessagesCentered.transform;
                        }
                        UIMessage message = MessagePool.Instance.GetMessage("UseItem", localizedString, "Show", false, messageContainer);
                        messagesToHideBeforeNextRound.Add(message);
                        UseItemMessage useItemMessage = message.GetComponent<UseItemMessage>();

                        useItemMessage.additionalText.text = additionalText;

                        useItemMessage.buffFormatter.gameObject.SetActive(true);
                        // Only PANACEA shows the health change on the message; every other item
                        // passes 0, which hides it.
                        if (id != BattleItem.PANACEA)
                            healthChanges = 0;
                        FormatBuffByInfluenceEpicenter(token, id, duration, power, useItemMessage.buffFormatter, influenceEpicenter, jEffect, healthChanges);

                        useItemMessage.verticalFormatter.Format();
                    }
                    else
                    {
                        Transform messageContainer;
                        if (offsettedItems.Contains(id))
                        {
                            messageContainer = persons[token].MessagesOffsetted.transform;
                        }
                        else
                        {
                            messageContainer = persons[token].MessagesCentered.transform;
                        }
                        UIMessage message = MessagePool.Instance.GetMessage("Buff", string.Empty, "Show", false, messageContainer);
                        messagesToHideBeforeNextRound.Add(message);
                        Formatter buffFormatter = message.GetComponent<Formatter>();
                        FormatBuffByInfluenceEpicenter(token, id, duration, power, buffFormatter, influenceEpicenter, jEffect, healthChanges);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Styles one buff message and mirrors its text colours onto the target's compact and global
    /// HUD icons. influenceEpicenter must be non-null because its JSON is read unconditionally;
    /// AddEffects only calls this from its epicenter branch.
    /// </summary>
    private void FormatBuffByInfluenceEpicenter(string targetToken, BattleItem id, int duration, int power, Formatter buffFormatter, InfluenceEpicenter influenceEpicenter, JObject jEffect, int healthChangesDelta = 0)
    {
        bool lucky = false;
        Luck luck = Luck.NONE;
        if (jEffect["lucky"] != null)
        {
            lucky = jEffect["lucky"].Value<bool>();
            luck = (Luck)jEffect["luck_id"].Value<int>();
        }

        GameObject goLuck = buffFormatter.GetGameObject("Luck");
        GameObject goRage = buffFormatter.GetGameObject("Rage");
        BuffIcon buffIcon = buffFormatter.GetGameObject("Buff").GetComponent<BuffIcon>();
        // The icon always receives Luck.NONE; luck is shown only through the Luck object and the
        // green text colours set below.
        buffIcon.SetParameters(duration, power, id, Luck.NONE);

        if (goLuck.activeSelf != lucky)
            goLuck.SetActive(lucky);

        // The rage marker is shown whenever the influence JSON carries a "rage_upgrade" object.
        JObject jRageUpgrade = (JObject)influenceEpicenter.influence.jInfluence["rage_upgrade"];
        bool rageUpgradedAndApply = jRageUpgrade != null;
        if (goRage.activeSelf != rageUpgradedAndApply)
            goRage.SetActive(rageUpgradedAndApply);

        buffIcon.SetSprite(id);
        // Both texts are reset to white first, so each path below starts from the default colours.
        buffIcon.powerText.color = Color.white;
        buffIcon.remainingStepsText.color = Color.white;
        if (rageUpgradedAndApply)
        {
            buffIcon.powerText.color = Color.green;
        }

        if (lucky)
        {
            // Duration-type luck colours the remaining steps green, including
            // DOUBLE_DURATION_POWER; DOUBLE_POWER colours the power instead.
            if (luck == Luck.DOUBLE_DURATION || luck == Luck.TRIPLE_DURATION || luck == Luck.DOUBLE_DURATION_POWER)
            {
                buffIcon.remainingStepsText.color = Color.green;
            }
            else if (luck == Luck.DOUBLE_POWER)
            {
                buffIcon.powerText.color = Color.green;
            }
            else if (luck == Luck.EXTRA_DURATION)
            {
                //DesparateMeasure check
                int level = personDeck[influenceEpicenter.influence.token][id];
                int baseDuration = SingletonMonoBehaviour<Balance>.Instance.GetCardDuration((int)id, level);
                int extraDuration = SingletonMonoBehaviour<Balance>.Instance.GetCardExtraDuration((int)id, level);
                if (extraDuration > baseDuration)
                {
                    buffIcon.remainingStepsText.color = Color.green;
                }
                else
                {
                    buffIcon.remainingStepsText.color = Color.white;
                    goLuck.SetActive(false);
                }
            }
        }

        GameObject goHealthChanges = buffFormatter.GetGameObject("HealthChanges");
        // The "HealthChanges" child is optional in the formatter; when present it shows a signed
        // delta, such as "+5" or "-5", and is hidden for 0.
        if (goHealthChanges != null)
        {
            bool showHealthChangesDelta = healthChangesDelta != 0;
            if (goHealthChanges.activeSelf != showHealthChangesDelta)
                goHealthChanges.SetActive(showHealthChangesDelta);

            if (healthChangesDelta > 0)
                goHealthChanges.GetComponent<Text>().text = "+" + healthChangesDelta.ToString();
            else
                goHealthChanges.GetComponent<Text>().text = healthChangesDelta.ToString();
        }

        // Format runs before the colours are copied, so the HUD icons receive the final colours.
        buffFormatter.Format();
        BuffIcon buffIconCompactHUD = persons[targetToken].CompactHUD.GetBuffIcon(id);
        BuffIcon buffIconGlobalHUD = persons[targetToken].GlobalHUD.GetBuffIcon(id);
        buffIconCompactHUD.powerText.color = buffIcon.powerText.color;
        buffIconCompactHUD.remainingStepsText.color = buffIcon.remainingStepsText.color;
        buffIconGlobalHUD.powerText.color = buffIcon.powerText.color;
        buffIconGlobalHUD.remainingStepsText.color = buffIcon.remainingStepsText.color;
    }
    
    #region RemoveEffects
    /// <summary>
    /// Forwards each target to the single-target overload.
    /// </summary>
    private void RemoveEffects(JArray jTargets)
    {
        foreach (JObject jTarget in jTargets)
        {
            RemoveEffects(jTarget);
        }
    }

    /// <summary>
    /// Targets without "deactivated_effects" are skipped entirely, including their "move_range".
    /// </summary>
    private void RemoveEffects(JObject jTarget)
    {
        JArray jDeactivatedEffects = (JArray)jTarget["deactivated_effects"];
        if (jDeactivatedEffects == null)
        {
            return;
        }

        var token = jTarget["token"].Value<string>();
        Person person = persons[token];

        if (jTarget.TryGetValue("move_range", out var jMoveRange))
        {
            person.moveRange = jTarget["move_range"].Value<int>();
        }

        foreach (var item in jDeactivatedEffects)
        {
            // Each array entry is an item id given as a plain integer.
            BattleItem id = (BattleItem)(int)item;
            person.RemoveBuff(id);
        }

        //Panacea check
        bool checkPanacea = step == BattleStep.FORCE_DEACTIVATE_EFFECTS;
        if (checkPanacea && person.HasBuff(BattleItem.PANACEA))
        {
            RapidEffect panaceaPurify = battleEffectPool.GetEffect("PanaceaPurify", person.GetCenterPosition(), field.otherObjectsTransform);
            person.PutEffectOver(panaceaPurify);
        }
    }
    #endregion
    #endregion

    #region Animations
    /// <summary>
    /// Plays the given animations in order on one person and fires onUseItemMoment with data. With
    /// no animations it fires at once; otherwise it fires when the first animation raises a Spine
    /// event named "UseItem". importantSpineAnimationsCount goes up once per animation and down as
    /// each ends, so three animations add 3 and the counter returns to its earlier value once all
    /// have ended.
    /// </summary>
    private void PlayAnimation(string personToken, IList<string> animations, object data, System.Action<object> onUseItemMoment)
    {
        if (animations == null || animations.Count == 0)
        {
            if (onUseItemMoment != null)
                onUseItemMoment(data);
        }
        else
        {
            Person person = persons[personToken];
            TrackEntry te = person.PlayAnimation(animations[0], false, 1, delegate(Person _pers, SpineAnimationState _state, Spine.Event _e, object _data)
            {
                if (_e.Data.name == "UseItem")
                {
                    onUseItemMoment(_data);
                }
            }, data);
            importantSpineAnimationsCount++;
            te.End += delegate(SpineAnimationState st, int ti)
            {
                importantSpineAnimationsCount--;
            };
            // Later animations are queued after the first and counted the same way.
            for (int i = 1; i < animations.Count; ++i)
            {
                te = person.AddAnimation(animations[i], false);
                te.End += delegate (SpineAnimationState st, int ti)
                {
                    importantSpineAnimationsCount--;
                };
                importantSpineAnimationsCount++;
            }
            // The looping Idle queued last is not counted, so it never keeps the counter above
            // zero.
            person.AddAnimation("Idle", true);
        }
    }
    #endregion

    /// <summary>
    /// In a live battle the field is static when Balance says so. In a replay it is static only for
    /// the BakuFactory and Graveyard environments, whatever Balance says.
    /// </summary>
    public bool IsFieldStatic()
    {
        var fieldTypeList = new List<int>() { (int)FieldEnvironment.BakuFactory, (int)FieldEnvironment.Graveyard };
        return  (Balance.Instance.IsFieldStatic && !isReplay) || (isReplay && fieldTypeList.Contains(battleEnvironmentId));
    }
}
