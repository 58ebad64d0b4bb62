/*
 * Drives one quest slot in the quest list: it shows either a quest, with its icon, reward and
 * progress bar, or an empty slot with a countdown to the next quest. InitAsQuest and InitEmpty
 * pick the mode. The per-slot progress cache in Player lets the bar animate from the last shown
 * value, and Update plays that animation once the owner sets progressUpdateAllowed. Reward values
 * come from the Balance XML tables through InitMoneyReward and SetMoneysReward. Clicks, cheats,
 * quest changes and the empty-slot timeout are passed to the owner through Action callbacks, each
 * carrying the slot id.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System;

public class QuestElement : MonoBehaviour, IPooledObject {

    public Sprite           emptyBack;
    public Sprite           questBack;

    public Sprite           greenButtonSprite;
    public Sprite           grayButtonSprite;

    public Image            backGround;
    public Image            progress;
    public GameObject       questPrefab;
    public GameObject       emptySlot;
    public Transform        container;
    public Image            buttonImage;
    public GameObject       isNewQuest;

    QuestIcon               questIcon;

    public Text             rewardMoney,
                            rewardExp;
    public Formatter        reward;

    public GameObject       rewardWithChest;
    public Image            chestReward;
    public Text             rewardExpChest;
    public Formatter        rewardFormatter;

    public GameObject       rewardWithGems;
    public Text             gemsRewardGems,
                            gemsRewardGold,
                            gemsRewardExp;
    public Formatter        expFormatter,
                            goldFormatter,
                            gemsFormatter;

    public Image            currencyIcon;

    /// <summary>
    /// Value the bar animates from; Update sets it to newProgressValue when the animation ends.
    /// </summary>
    public int              oldProgressValue;
    public int              newProgressValue;
    /// <summary>
    /// Last whole number shown during the animation; a change triggers the counter sound.
    /// </summary>
    public int              currentProgressValue;

    public int              expReward;
    public int              goldReward;
    public int              gemsReward;
    public Animator         requestInProgressIndicator;

    public TouchButton      getRewardButton;
    public GameObject       refreshButton;
    public GameObject       cheatGetReward;
    public int              chestType;
    public Sprite           blueRefreshButtonSprite;
    public Sprite           greenRefreshButtonSprite;
    public GameObject       GetRewardText;
    public GameObject       CompleteToGetRewardText;

    /// <summary>
    /// Set by QuestInitForComplete/QuestInitForIncomplete; OnClick refuses the reward while false.
    /// </summary>
    bool                    complete            = false;

    /// <summary>
    /// Every object here is deactivated by ResetComponents before each init, so each mode shows
    /// only what it turns back on.
    /// </summary>
    public List<GameObject> allComponents       = new List<GameObject>();
    public PriceFormatter   EmptySlotTimer;

    public QuestSlotState   state;
    public Player.Quest     quest;

    /// <summary>
    /// Cleared on each InitAsQuest and after each finished animation, so the owner has to set it
    /// again for every animation.
    /// </summary>
    public bool             progressUpdateAllowed;
    /// <summary>
    /// Animation length in seconds, measured against the accumulated deltaTime.
    /// </summary>
    public float            progressTime        = 0.5f;
    public Action           OnProgressCompleted;
    float                   deltaTime;

    public List<Player.Money> moneyRewards      = new List<Player.Money>();

    public Action<int>      onCheatClick;
    public Animator         slotAnimator;
    public Action<int>      onClick;
    public Action<int>      onChangeQuest;
    public Action<int>      onEmptyQuestUpdate;

    /// <summary>
    /// The quest icon is spawned once per element and reused by every later init.
    /// </summary>
    void                    Awake() {
        GameObject iconObject       = Instantiate(questPrefab);
        iconObject.transform.SetParent(container, false);
        questIcon                   = iconObject.GetComponent<QuestIcon>();
    }

    void                    ResetComponents() {
        questIcon.gameObject.SetActive(false);
        for(int i = 0; i < allComponents.Count; ++i) {
            allComponents[i].SetActive(false);
        }
    }

    /// <summary>
    /// The bar starts from the cached progress, and the new value is written to the cache at once.
    /// The next init of this slot then animates from here. The cached value belongs to the quest
    /// that the slot showed, so a quest that takes the slot after a claim, a change or an empty
    /// slot's countdown starts from its own progress. slotId is 1-based, so slot 1 uses index
    /// 0. Update plays the animation only once progressUpdateAllowed is set.
    /// </summary>
    public void             InitAsQuest(Player.Quest quest) {

        // The ids are compared, so re-initing with the same quest keeps the cached value as the
        // start: cache 2, quest now at 5, the bar animates 2 to 5 and the cache becomes 5.
        if (this.quest != null && this.quest.id != quest.id) {
            Player.Instance.cache.questSlotsProgress[quest.slotId - 1] = quest.currentValue;
        }
        this.quest              = quest;
        ResetComponents();     // deactivating of all components
        progressUpdateAllowed   = false;
        deltaTime               = 0;
        oldProgressValue        = Player.Instance.cache.questSlotsProgress[quest.slotId-1];
        newProgressValue        = quest.currentValue;
        currentProgressValue    = oldProgressValue;
        Player.Instance.cache.questSlotsProgress[quest.slotId - 1] = newProgressValue;

        progress.gameObject.SetActive(true);
        progress.fillAmount     = ((float)oldProgressValue) / ((float)quest.neededValue);

        state                   = QuestSlotState.Quest;
        backGround.sprite       = questBack;
        questIcon.gameObject.SetActive(true);

        // A quest without an id counts as type 0, which InitMoneyReward looks up in the tutorial
        // reward table.
        int questType           = quest.id ?? 0;

        questIcon.Init(questType, oldProgressValue, quest.neededValue);
        if (quest.id != null) {
            bool showNewQuest   = !Cache.Instance.State.seenQuests.Contains(quest.id.Value);
            // The new badge shows only for quests not yet seen and not yet complete.
            showNewQuest       &= (quest.neededValue > quest.currentValue);
            isNewQuest.SetActive(showNewQuest);
        } else {
            isNewQuest.SetActive(false);
        }
        InitMoneyReward(questType, quest.difficulty);
        // This tests the old value, so a quest that reached its target since it was last shown
        // keeps the incomplete layout until Update finishes the animation and switches it over:
        // old 4, new 5, needed 5.
        if (oldProgressValue < quest.neededValue) {
            QuestInitForIncomplete();
        } else {
            QuestInitForComplete();
        }
        // Stops any empty-slot countdown coroutine left by InitEmpty.
        StopAllCoroutines();
    }

    /// <summary>
    /// Positive types are looked up by the quest's rewardId and then by difficulty; zero and
    /// negative types use the tutorial table keyed by the type itself. A chest takes precedence,
    /// then a single currency, then gold and gems together; with no chest and no money, no reward
    /// block is turned back on.
    /// </summary>
    void                    InitMoneyReward(int questType, int difficulty) {
        string request;
        XmlNode questXmlNode;
        if (questType > 0) {
            request = string.Format("row[@rank_id={0}]", quest.rewardId);
            questXmlNode = Balance.Instance.Docs["QuestRanksRewards"].SelectSingleNode(request);
            request = string.Format("subrow[@difficulty_id={0}]", difficulty);
            questXmlNode = questXmlNode.SelectSingleNode(request);
        } else {
            request = string.Format("row[@reward_id={0}]", questType);
            questXmlNode = Balance.Instance.Docs["TutorialQuestRewards"].SelectSingleNode(request);
        }

        chestType = questXmlNode.GetInt("chest_types");
        expReward = questXmlNode.GetInt("exp");
        string money = questXmlNode.GetStr("money");
        // Both are reset first, so a currency missing from the string stays 0 rather than keeping
        // the previous quest's value.
        goldReward = gemsReward = 0;
        SetMoneysReward(money, questType);

        if (questType > 0) {
            request = "subsubrow";
        } else {
            request = "subrow";
        }
        XmlNodeList additionalRewards = questXmlNode.SelectNodes(request);
        if (chestType != 0) {
            rewardWithChest.SetActive(true);
            rewardExpChest.text = expReward.ToString();
            SpriteCollection collection = Loader.Instance.GetObject<SpriteCollection>("ChestType_SpriteCollection");
            chestReward.sprite = collection.GetSprite("ChestType_" + chestType);
            rewardFormatter.Format();

        } else if ((goldReward > 0 && gemsReward == 0) || (gemsReward > 0 && goldReward == 0)) {
            reward.gameObject.SetActive(true);
            SpriteCollection collection = Loader.Instance.GetObject<SpriteCollection>("MetaGame_SpriteCollection");
            // Sprite ids 1 and 2 match the gold and gems currency ids parsed in SetMoneysReward.
            currencyIcon.sprite = goldReward > 0 ? collection.GetSprite("Currency_1") : collection.GetSprite("Currency_2");
            rewardMoney.text = goldReward > 0 ? goldReward.ToString() : gemsReward.ToString();
            rewardExp.text = expReward.ToString();
            reward.Format();
        } else if (goldReward > 0 && gemsReward > 0) {
            rewardWithGems.SetActive(true);
            gemsRewardExp.text = expReward.ToString();
            gemsRewardGems.text = gemsReward.ToString();
            gemsRewardGold.text = goldReward.ToString();
            
            expFormatter.Format();
            gemsFormatter.Format();
            goldFormatter.Format();
        }
    }

    /// <summary>
    /// For "1:100;2:5" this sets gold to 100 and gems to 5. A bad id is logged and treated as 0,
    /// which is ignored, as are unknown ids; a bad or missing amount is logged and left at 0. A
    /// later entry for the same currency overwrites an earlier one, and an empty string yields one
    /// empty entry that logs an id error.
    /// </summary>
    void SetMoneysReward(string moneys, int questType) {
        //Parsing money info from xmlNode with structure: "currencyId:amount"
        string[] splittedMoneyInfoLines = moneys.Split(';');
        for (int i = 0; i < splittedMoneyInfoLines.Length; ++i) {
            
            string[] splittedMoneyInfo = splittedMoneyInfoLines[i].Split(':');
            int currencyId = 0;
            
            try {
                currencyId = int.Parse(splittedMoneyInfo[0]);
            } catch (Exception) {
                Debug.LogError(string.Format("Incorrect currencyId for quest type = {0}!", questType));
            }

            if (currencyId == 1/*_gold*/) {
                goldReward = 0;
                try {
                    goldReward = int.Parse(splittedMoneyInfo[1]);
                } catch (Exception) {
                    Debug.LogError(string.Format("Incorrect gold reward for quest type = {0}!", questType));
                }
            } else if (currencyId == 2/*_gems*/) {
                gemsReward = 0;
                try {
                    gemsReward = int.Parse(splittedMoneyInfo[1]);
                } catch (Exception) {
                    Debug.LogError(string.Format("Incorrect gems reward for quest type = {0}!", questType));
                }
            }
        }
    }

    public void ChangeRefreshButtonSprite() {
        // Blue while free daily changes remain, green otherwise.
        if (Player.Instance.timersInfo.freeDailyChangeQuests > 0) {
            refreshButton.GetComponent<Image>().sprite = blueRefreshButtonSprite;
        } else {
            refreshButton.GetComponent<Image>().sprite = greenRefreshButtonSprite;
        }
    }

    void                    QuestInitForIncomplete() {
        complete                = false;
        refreshButton.SetActive(true);
        ChangeRefreshButtonSprite();
        buttonImage.gameObject.SetActive(true);
        buttonImage.sprite      = grayButtonSprite;
        getRewardButton.Interactable = true;
        requestInProgressIndicator.gameObject.SetActive(false);
        CompleteToGetRewardText.SetActive(true);
    }

    void                    QuestInitForComplete() {
        complete                = true;
        // The refresh button is hidden once the quest is complete, so a finished quest cannot be
        // swapped.
        refreshButton.SetActive(false);
        buttonImage.gameObject.SetActive(true);
        buttonImage.sprite      = greenButtonSprite;
        getRewardButton.Interactable = true;
        requestInProgressIndicator.gameObject.SetActive(false);
        GetRewardText.SetActive(true);
    }

    /// <summary>
    /// Logs the current server time, or that no ServerTimer exists.
    /// </summary>
    public void OnDebug() {
        if (ServerTimer.DoesInstanceExist ()) {
            Debug.Log ("Server Time " + ServerTimer.Instance.CurrentTime);
        } else {
            Debug.Log ("Server Timer does not exist");
        }
    }

    /// <summary>
    /// The countdown coroutine ticks once a second until InitAsQuest stops it. A countdown left
    /// from an earlier InitEmpty is stopped first, so only one runs.
    /// </summary>
    public void 			InitEmpty(Player.Quest quest) {
        refreshButton.SetActive(false);
        this.quest               = quest;
        ResetComponents();
        state                   = QuestSlotState.Empty;
        emptySlot.SetActive(true);
        backGround.sprite       = emptyBack;
        StopAllCoroutines();
        StartCoroutine(UpdateSlot());
    }

    void                    Update() {
        // Nothing happens unless the new value is above the old one; in that case
        // progressUpdateAllowed stays set and OnProgressCompleted is not raised.
        if(state == QuestSlotState.Quest && progressUpdateAllowed && oldProgressValue < newProgressValue) {
            if(deltaTime < progressTime) {
                // Swapping the quest is blocked while the bar is moving.
                refreshButton.GetComponent<TouchButton>().Interactable = false;
                deltaTime               += Time.deltaTime;
                // Mathf.Lerp clamps its factor to 0..1; the text shows the floored value, so going
                // from 2 to 5 shows 3 and 4 along the way with a sound at each change.
                float value             = Mathf.Lerp(oldProgressValue, newProgressValue, Utils.GetAcceleratedValue(deltaTime, progressTime));
                progress.fillAmount     = value / quest.neededValue;
                int flooredValue        = Mathf.FloorToInt(value);
                questIcon.questProgress.text = flooredValue + "/" + quest.neededValue;
                if (currentProgressValue != flooredValue) {
                    Audio.AudioService.Instance.Play ("counter");
                    currentProgressValue = flooredValue;
                }
            } else {
                // When time is up, the bar and text snap to the quest's actual value, so the end
                // state does not depend on the last frame's interpolation.
                refreshButton.GetComponent<TouchButton>().Interactable = true;
                oldProgressValue        = newProgressValue;
                progress.fillAmount     = ((float)quest.currentValue) / ((float)quest.neededValue);
                if(quest.currentValue < quest.neededValue) {
                    questIcon.questProgress.text = quest.currentValue + "/" + quest.neededValue;
                } else {
                    CompleteToGetRewardText.SetActive(false);
                    questIcon.questProgress.gameObject.SetActive(false);
                    questIcon.questComplete.SetActive(true);
                    // Reaching the target swaps the progress text for the completed mark and
                    // switches to the complete layout.
                    QuestInitForComplete();
                }
                progressUpdateAllowed   = false;
                if(OnProgressCompleted != null) {
                    OnProgressCompleted();
                }
            }
        }
    }

    /// <summary>
    /// Ticks once a second; only the Empty state does work. If there is no appearance time, the
    /// empty panel is hidden. Once the appearance time has passed, onEmptyQuestUpdate fires on
    /// every tick until an InitAsQuest stops the coroutine.
    /// </summary>
    IEnumerator             UpdateSlot() {
        while(true) {
            switch(state) {
                case QuestSlotState.Empty: {
                    if(quest.newQuestAppearance != DateTime.MaxValue) {
                        if(quest.newQuestAppearance > ServerTimer.Instance.CurrentTime) {
                            TimeSpan timeLeft = quest.newQuestAppearance.Subtract(ServerTimer.Instance.CurrentTime);
                            var localizator = EmptySlotTimer.priceText.GetComponent<Localizator>();
                            Utils.LocalizeTimeSpan(timeLeft, ref localizator);
                            EmptySlotTimer.Format();
                        } else {
                            if (onEmptyQuestUpdate != null) onEmptyQuestUpdate(quest.slotId);
                        }
                    } else {
                        emptySlot.SetActive(false);
                    }
                    break;
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    public void             OnClick() {
        // An unfinished quest shows a localized system message instead of calling onClick.
        if (!complete) {
            string failedOndoneMessage = SingletonMonoBehaviour<LocalizedStrings>.Instance.GetLocalizedString("first_complete_get_reward");
            MessagePool.Instance.GetMessage("System", failedOndoneMessage, "Show", true);
            return;
        }
        if (onClick != null) onClick(quest.slotId); 
    }

    public void             OnCheatGetReward() {
        if (onCheatClick != null) onCheatClick(quest.slotId);
    }

    public void             OnChangeQuest() {
        if(onChangeQuest != null) onChangeQuest(quest.slotId);
    }

    /// <summary>
    /// Rebuilds the slot from the Player's current quest for the same slot id, empty when that
    /// quest has no id, then plays the Show trigger.
    /// </summary>
    public void             ElementHidden() {
        Player.Quest newQuest   = Player.Instance.quests.Find(q => q.slotId == quest.slotId);
        if(newQuest.id == null) {
            InitEmpty(newQuest);
        } else {
            InitAsQuest(newQuest);
        }
        slotAnimator.SetTrigger("Show");
    }

    public void             OnCreatedInPool() {}

    public void             OnTakedOutFromPool() {}

    /// <summary>
    /// Dropping the listener keeps a reused element from calling a handler from its previous use.
    /// </summary>
    public void             OnWillBeReturnedToPool() { OnProgressCompleted = null; }

    void                    OnDestroy() {
        questIcon = null;
    }
}
