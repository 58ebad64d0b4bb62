/*
 * Runs one battle scene: either a live battle driven by messages from the join_battle web socket,
 * or a replay of recorded actions when no socket is available. Awake subscribes to the Loader's
 * scene-loaded event, keeps the screen awake and fetches the effect, bullet and crater pools. When
 * the "Battle" scene is loaded, OnSceneLoadedMetagame reads the first join_battle response and
 * sends it to OnServiceMessage, or starts ReplaySequencer to feed recorded actions with randomized
 * delays. The many flags, counters and the step queue are per-battle state shared across this
 * partial class. Pausing closes the socket, resuming may reload the scene, and OnDestroy
 * unsubscribes and drops references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Jaldatia;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

public partial class Battle : SingletonMonoBehaviour<Battle>
{
    /// <summary>
    /// The new modifier hides the inherited member of the same name, so this field refers to the
    /// camera assigned here rather than the base one.
    /// </summary>
    public new UnityEngine.Camera camera;

    public BattleCamera battleCamera;

    public Field field;

    private BattleMenu menu;

    private TurnTimeout turnTimeout;

    public Transform compactHUDS;

    /// <summary>
    /// Keyed by token; GetPlayer and GetEnemy look people up with playerToken and enemyToken.
    /// </summary>
    private Dictionary<string, Person> persons = new Dictionary<string, Person>();

    /// <summary>
    /// For each token, a count per battle item.
    /// </summary>
    private Dictionary<string, Dictionary<BattleItem, int>> personDeck = new Dictionary<string, Dictionary<BattleItem, int>>();

    private Dictionary<Person, Cell> personsJumpOutCells = new Dictionary<Person, Cell>();

    private List<string> personsPerformedMoves = new List<string>();

    private int turnId;

    private bool isEnemyCardsActive;

    private bool battleEnteredFirstTime;

    private string playerToken;

    private string enemyToken;

    private BattleType battleType;

    public int battleEnvironmentId;

    private int entourage;

    public bool isReplay;

    private static string lastLocalizedEnemyNickname = null;

    private bool playerStayedInTheSameCell;

    private bool playerMovedToEmptyCell;
    private bool enemyDamagedPlayer;
    private bool playerDamagedEnemy;
    private bool playerKilledEnemy;

    private bool playerFilledRageBar;

    private BattleItem enemyDamagedPlayerCardId;

    /// <summary>
    /// ReplaySequencer waits for this to reach zero before it hands input to the player.
    /// </summary>
    private int personsInJumpCount;
    private int importantSpineAnimationsCount;
    /// <summary>
    /// OnPause checks this to avoid reloading a finished battle; ReplaySequencer sets it on the
    /// last recorded step.
    /// </summary>
    private bool finishBattleResponseHasCome;
    private bool finishBattleResponseWasHandled;

    private bool suicideResponseHasCome;

    private bool saveStatsResponseHasCome;

    private bool quitBattleResponseHasCome;

    private bool quitBattleResponseHandled;

    private bool battleStepIsProcessing;

    private JObject jFinishBattle;

    /// <summary>
    /// ReplaySequencer sends the next recorded step only after this queue is empty and
    /// battleStepIsProcessing is false.
    /// </summary>
    private Queue<JObject> battleStepsQueue = new Queue<JObject>();

    private float battleStepDurationTimer = -1;

    public GameObject personSpinedPrefab;

    public List<InfluenceTiming> handleTargetTimings = new List<InfluenceTiming>();

    public List<InfluenceTiming> missedInfluenceTimings = new List<InfluenceTiming>();

    public float utilizeItemsTiming = 0.3f;

    public float collectRagePotionsTiming = 0.3f;

    public float showMoveStatusDelay = 1.5f;

    public Animator trapHighlightingController;
    public Material trapMaterial;
    public Material grayScaledSpriteMaterial;
    public Material blueSpriteMaterial;
    public Material redSpriteMaterial;
    public Material commonSpriteMaterial;

    private int battleStateResponseHandledCount;

    private float savedTimeScale;

    private WebSocketPipe webSocketPipe;

    private BattleEffectPool battleEffectPool;

    private BulletPool bulletPool;

    private CraterPool craterPool;

    private List<UIMessage> messagesToHideBeforeNextRound = new List<UIMessage>();

    /// <summary>
    /// The constructor and the finalizer change the static counter in opposite directions, so
    /// counter equals constructed instances not yet finalized. Because finalization waits for
    /// garbage collection, a destroyed scene object can still be counted.
    /// </summary>
    private Battle()
    {
        ++counter;
    }

    private static int counter = 0;

    private Coroutine delayedShowWaitingForPlayerWindowCoroutine;

    public bool battleEndedByTimeout;

    public string PlayerToken { get { return playerToken; } }
    public string EnemyToken { get { return enemyToken; } }

    private Cell cellChoosedForJump;

    private bool waitingForHandleBattleStepResponse;

    /// <summary>
    /// playerToken must be set before calling, because a null key makes ContainsKey throw. Returns
    /// null when no person holds the token, for example before the first state message arrives.
    /// </summary>
    public Person GetPlayer()
    {
        return persons.ContainsKey(playerToken) ? persons[playerToken] : null;
    }

    public Person GetEnemy()
    {
        return persons.ContainsKey(enemyToken) ? persons[enemyToken] : null;
    }

    private PointXY playerPerformedMoveAgainstBot;

    private int unhandledTargetsCount;

    private int missedInfluenciesCount;

    /// <summary>
    /// True while either counter is positive; both must drop to zero for the influence phase to
    /// count as finished.
    /// </summary>
    bool InfluenceRoutineIsActive { get { return unhandledTargetsCount > 0 || missedInfluenciesCount > 0; } }

    private int rageCoefForInitiallyAppliedWDots;

    private BattleStep step;

    public BattleType BattleType
    {
        get { return battleType; }
    }

    /// <summary>
    /// The pipe's callbacks are cleared first, so a late socket message can't call back into a
    /// destroyed battle. The other singletons are unsubscribed only if they still exist.
    /// </summary>
    protected override void OnDestroy()
    {
        if (webSocketPipe != null)
		{
			webSocketPipe.ClearCallbacks();
		}

        if (SingletonMonoBehaviour<FacebookAdapter>.DoesInstanceExist())
		{
			SingletonMonoBehaviour<FacebookAdapter>.Instance.Unsubscribe(this);
		}
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        if (SingletonMonoBehaviour<Loader>.DoesInstanceExist())
        {
            SingletonMonoBehaviour<Loader>.Instance.SceneLoadedBattleEvent -= OnSceneLoadedMetagame;
        }

        // The fields are nulled so that this object, which the finalizer may keep alive for a
        // while, stops holding on to pools, collections and delegates.
        field = null;
        turnTimeout = null;
        menu = null;
        healthHistory = null;
        webSocketPipe = null;
        battleEffectPool = null;
        bulletPool = null;
        craterPool = null;
        messagesToHideBeforeNextRound = null;
        handleTargetTimings = null;
        missedInfluenceTimings = null;
        jFinishBattle = null;
        battleStepsQueue = null;
        persons = null;
        personDeck = null;
        personsJumpOutCells = null;
        personsPerformedMoves = null;
        tutorialEnemyReplicaCoroutine = null;
        onTutorialReplicaComplete = null;
        tutorialCell = null;

        base.OnDestroy();

        // Set after base teardown so that no time scale the battle changed carries over into the
        // next scene.
        Time.timeScale = 1;
    }

    ~Battle()
    {
        --counter;
    }

    /// <summary>
    /// Loader.Instance is used without a check, so a Loader must exist when the battle object
    /// wakes. The subscription here is what later starts the battle through OnSceneLoadedMetagame.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

		Time.timeScale = 1;

		SingletonMonoBehaviour<Loader>.Instance.SceneLoadedBattleEvent += OnSceneLoadedMetagame;
		// Keeps the device from dimming during a battle; OnDestroy restores the system setting.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

		GameObject objBattleEffectsPool = SingletonMonoBehaviour<Loader>.Instance.GetObject("BattleEffectPool");
		battleEffectPool = objBattleEffectsPool.GetComponent<BattleEffectPool>();

		GameObject objBulletPool = SingletonMonoBehaviour<Loader>.Instance.GetObject("BulletPool");
		bulletPool = objBulletPool.GetComponent<BulletPool>();

		GameObject objCreaterPool = SingletonMonoBehaviour<Loader>.Instance.GetObject("CraterPool");
		craterPool = objCreaterPool.GetComponent<CraterPool>();
    }

    /// <summary>
    /// Scene loads with any other name are ignored. A missing join_battle pipe is the only thing
    /// that turns on replay mode. Only the first stored join_battle response (index 0) is used.
    /// </summary>
    private void OnSceneLoadedMetagame(string sceneName)
    {
        if (sceneName == "Battle")
        {
			webSocketPipe = SingletonMonoBehaviour<Loader>.Instance.GetWebSocketPipe("join_battle");
            if (webSocketPipe != null)
            {
				webSocketPipe.OnMessageSuccess = OnServiceMessage;
				webSocketPipe.OnMessageError = OnServiceMessageError;
            }
            else
            {
                isReplay = true;
            }
            SceneBridge.FromReplay = isReplay;

			menu = SingletonMonoBehaviour<BattleUI>.Instance.menu;

			var noInternetConnectionWindow = SingletonMonoBehaviour<WindowManager>.Instance.GetWindow<NoInternetConnectionWindow>();
			noInternetConnectionWindow.EndBattleWindowCase = false;

			int joinBattleResponseCount = SingletonMonoBehaviour<Loader>.Instance.GetJsonResponseCount("join_battle");
			Loader.JsonResponse joinBattleResponse = SingletonMonoBehaviour<Loader>.Instance.GetJsonResponse("join_battle", 0);
			JObject jSuccess = joinBattleResponse.jSuccess;
			if (jSuccess != null)
			{
                // In both live and replay modes the timer starts hidden and the handled-state
                // counter starts at zero; ReplaySequencer repeats these two steps.
                battleStateResponseHandledCount = 0;
				turnTimeout = SingletonMonoBehaviour<BattleUI>.Instance.turnTimeout;
				turnTimeout.SetVisible(false);

                // In replay mode the service is initialised with a null pipe.
                SingletonMonoBehaviour<BattleService>.Instance.Init(webSocketPipe);

                if (isReplay)
				{
			        JArray jActions = (JArray)jSuccess["battle_actions"];
                    StartCoroutine(ReplaySequencer(jActions));
				}
                else
                {
                    // A live battle handles the join response through the same handler as later
                    // socket messages, with the pipe given as the sender.
                    OnServiceMessage(webSocketPipe, jSuccess);
                }
			}
			else
			{
				// If the error handler doesn't take the error, the loading window is kept open and
				// error_message from the response is shown as a system message.
				bool errorHandled = OnServiceMessageError(webSocketPipe, joinBattleResponse.jError);
				if (!errorHandled)
				{
					SingletonMonoBehaviour<Loader>.Instance.ForceDontCloseLoadingWindowOnEnd = true;
					string description = joinBattleResponse.jError["error_message"].Value<string>();
					MessagePool.Instance.GetMessage("System", description, "Show", true, null);
				}
			}

            // The top exit button is only turned on here, in replay mode; live battles leave it as
            // it was.
            if (isReplay)
                menu.exitBattleButtonTop.SetActive(true);

			// Replay controls start in the "playing" state: stop and rewind-unpressed are visible,
			// play and rewind-pressed are hidden.
			menu.replayButtons.SetActive(isReplay);
			menu.replayStopButton.SetActive(true);
			menu.replayPlayButton.SetActive(false);
			menu.replayRewindPressedButton.SetActive(false);
			menu.replayRewindUnpressedButton.SetActive(true);

			menu.cardsTabButton.gameObject.SetActive(!isReplay);

            // The button grid is rebuilt after all visibility changes so its layout matches the
            // buttons that are active.
            menu.leftButtonsGridBuilder.Build();
        }
    }

    /// <summary>
    /// Expects at least two actions: actions[0] and actions[1] are the opening messages, the
    /// actions from index 2 to Count-2 are battle steps, and the last action is the closing
    /// message. Example with 6 actions: 0 and 1 open the battle, steps 2, 3 and 4 play with fake
    /// delays (4 is marked as the last), and action 5 is sent after the loop. Delay ranges come
    /// from Balance, with defaults of 1–2 s for thinking and 0.8–1 s for latency.
    /// </summary>
    IEnumerator ReplaySequencer(JArray jActions)
    {
        var replayFakeThinkingTimeMin = SingletonMonoBehaviour<Balance>.Instance.GetFloat("GameSettings", "key", "replay_fake_thinking_time_min", "value", 1f);
        var replayFakeThinkingTimeMax = SingletonMonoBehaviour<Balance>.Instance.GetFloat("GameSettings", "key", "replay_fake_thinking_time_max", "value", 2f);
        var replayFakeServerLatencyMin = SingletonMonoBehaviour<Balance>.Instance.GetFloat("GameSettings", "key", "replay_fake_server_latency_min", "value", 0.8f);
        var replayFakeServerLatencyMax = SingletonMonoBehaviour<Balance>.Instance.GetFloat("GameSettings", "key", "replay_fake_server_latency_max", "value", 1f);

        battleStateResponseHandledCount = 0;
        turnTimeout = SingletonMonoBehaviour<BattleUI>.Instance.turnTimeout;
        turnTimeout.SetVisible(false);

        List<JObject> actions = jActions.ToObject<List<JObject>>();
        OnServiceMessage(webSocketPipe, actions[0]);
        // One frame passes between the two opening messages, so objects created by the first exist
        // before the second is handled.
        yield return null;
        OnServiceMessage(webSocketPipe, actions[1]);
        // Input and the first round start only after every jump animation has ended and the menu
        // reports that all items are on the field.
        while (personsInJumpCount > 0 || !menu.allItemsAlreadyOnTheField)
        {
            yield return null;
        }
        GiveInputAndRound(false);

        int cnt = actions.Count;
        for (int i = 2; i < cnt - 1; i++)
        {
            bool thisIsTheLast = i == cnt - 2;
            var fakeThingkingTime = Random.Range(replayFakeThinkingTimeMin, replayFakeThinkingTimeMax);
            yield return new WaitForSeconds(fakeThingkingTime);

            JObject jNextBattleStep = actions[i];
            // Each recorded step is staged like a live turn: a thinking pause, the player's target
            // cell marked with "ChooseCell", a latency pause, the enemy's cell marked with
            // "ChooseCellRed", another pause, and then the step itself.
            ReplayFakeMove(jNextBattleStep, PlayerToken, "ChooseCell");
            var fakeServerLatency = Random.Range(replayFakeServerLatencyMin, replayFakeServerLatencyMax);
            yield return new WaitForSeconds(fakeServerLatency);
            ReplayFakeMove(jNextBattleStep, EnemyToken, "ChooseCellRed");
            fakeServerLatency = Random.Range(replayFakeServerLatencyMin, replayFakeServerLatencyMax);
            yield return new WaitForSeconds(fakeServerLatency);

            OnServiceMessage(webSocketPipe, actions[i]);

            // On the final step the exit buttons are hidden and the battle is marked finished, so
            // a resume in OnPause won't reload it.
            if (thisIsTheLast)
            {
                menu.replayExitButton.SetActive(false);
                menu.exitBattleButtonTop.SetActive(false);
                finishBattleResponseHasCome = true;
            }

            // Holds the next recorded step back until the current one and any queued steps have
            // finished playing.
            while (battleStepIsProcessing || battleStepsQueue.Count > 0)
            {
                yield return null;
            }
        }

        OnServiceMessage(webSocketPipe, actions[cnt - 1]);
    }

    /// <summary>
    /// Scans the step's battle_step_info for MOVE_PLAYERS entries and uses a JSONPath filter to
    /// find the player entry whose token matches. If an entry is found, its x and y give the target
    /// cell. If a MOVE_PLAYERS entry has no match, the current jump highlight is cleared. When
    /// there are several MOVE_PLAYERS entries, the last matching one wins. The highlight then moves
    /// from the previous cell to the new cell, or to none. The effect is spawned and the move range
    /// hidden only when a cell was found.
    /// </summary>
    void ReplayFakeMove(JObject jBattleStep, string token, string effectName)
    {
        Cell cell = null;
        JArray jBattleStepInfo = (JArray)jBattleStep["battle_step_info"];
        for (int i = 0; i < jBattleStepInfo.Count; i++)
        {
            JObject jBattleStepInfoItem = (JObject)jBattleStepInfo[i];
            // This local variable shadows the step field, which is not changed here.
            BattleStep step = (BattleStep)jBattleStepInfoItem["step_id"].Value<int>();
            if (step == BattleStep.MOVE_PLAYERS)
            {
                JArray jPlayers = (JArray)jBattleStepInfoItem["players"];
                JObject jPerson = (JObject)jPlayers.SelectToken(string.Format("[?(@.token == '{0}')]", token));

                if (jPerson == null)
                {
                    if (cellChoosedForJump != null)
                    {
                        cellChoosedForJump.choosedForJump.SetActive(false);
                        cellChoosedForJump = null;
                    }
                }
                else
                {
                    int jPersonX = jPerson["x"].Value<int>();
                    int jPersonY = jPerson["y"].Value<int>();

                    cell = field.GetCell(jPersonX, jPersonY);
                }
            }
        }

        if (cellChoosedForJump != null)
        {
            cellChoosedForJump.choosedForJump.SetActive(false);
        }

        cellChoosedForJump = cell;

        if (cellChoosedForJump != null)
        {
            cellChoosedForJump.choosedForJump.SetActive(true);
        }

        if (cell != null)
        {
            battleEffectPool.GetEffect(effectName, cell.transform.position, field.otherObjectsTransform);
            field.HideMoveRange();
        }
    }

    /// <summary>
    /// Desktop platforms treat losing focus as a pause; mobile uses OnApplicationPause instead, so
    /// each platform sends the event to OnPause through only one of the two handlers.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        Debug.LogFormat("BattleFocus:{0}", focus);

        if (!Application.isMobilePlatform)
        {
            OnPause(!focus);
        }
    }

    private void OnApplicationPause(bool pause)
    {
		Debug.LogFormat("BattlePause:{0}", pause);

        if (Application.isMobilePlatform)
        {
            OnPause(pause);
        }
    }

    /// <summary>
    /// Pausing closes the socket. On resume, StartBattleWindow is removed from the list of opened
    /// windows, and the scene is reloaded only if the battle hasn't finished, no other window is
    /// open, and this isn't a replay.
    /// </summary>
    private void OnPause(bool pause)
    {
        if (pause)
        {
            if (webSocketPipe != null)
            {
				webSocketPipe.Close(true);
            }
        }
        else
        {
			var windows = SingletonMonoBehaviour<WindowManager>.Instance.GetOpenedWindows();
            windows.RemoveAll(w => w is StartBattleWindow);
            if (!finishBattleResponseHasCome && windows.Count == 0 && !isReplay)
            {
                CleanAndReloadBattle(null);
            }
        }
    }

	/// <summary>
	/// Every pooled object is returned before the reload, so effects, bullets, craters and messages
	/// from the current battle don't stay active in the reloaded scene.
	/// </summary>
	public void CleanAndReloadBattle(WebSocketPipe webSocketPipe = null)
    {
        battleEffectPool.ReturnAllObjects();
        bulletPool.ReturnAllObjects();
        craterPool.ReturnAllObjects();
        MessagePool.Instance.ReturnAllObjects();
        SingletonMonoBehaviour<Loader>.Instance.LoadScene("Battle", 0f, 1f, true, null);
    }

    /// <summary>
    /// Requires webSocketPipe to be set, so this can't be used in replay mode, where the pipe is
    /// null.
    /// </summary>
    public void RecreateWebSocket()
    {
        webSocketPipe.CreateAndOpen();
    }

    private List<BattleItem> itemsToShowIcon = new List<BattleItem>
    {
        BattleItem.REFLECTION,
        BattleItem.TICKING_BOMB,
    };


    public List<BattleItem> environmentItems = new List<BattleItem>
    {
        BattleItem.PITFALL_TRAP,
        BattleItem.TOTEM_RAGE_POTION,
    };

    public List<int> staticEnvironments = new List<int>
    {
       7,
       9
    };

    private readonly List<BattleItem> buffItems = new List<BattleItem>
    {
        BattleItem.SHIELD,
        BattleItem.REFLECTION,
        BattleItem.MACE,
        BattleItem.MIGHT,
        BattleItem.ARMOR,
        BattleItem.HORSESHOE_LUCK,
        BattleItem.HASTE,
        BattleItem.PANACEA,
        BattleItem.PHEONIX,
    };

    private readonly List<BattleItem> offsettedItems = new List<BattleItem>
    {
        BattleItem.SHIELD,
        BattleItem.REFLECTION,
        BattleItem.MIGHT,
        BattleItem.ARMOR,
        BattleItem.HORSESHOE_LUCK,
        BattleItem.HASTE,
        BattleItem.EVIL_EYE,
        BattleItem.VULNERABILITY,
        BattleItem.FETTERS,
        BattleItem.PHEONIX,
    };

    private readonly List<BattleItem> mythicItems = new List<BattleItem>
    {
        BattleItem.HORSESHOE_LUCK,
        BattleItem.ARMOR,
        BattleItem.FETTERS,
        BattleItem.HASTE,
    };

    /// <summary>
    /// Every ACTIVATE_ step and BATTLE_EVENT_DESTRUCT_CELLS map to true; the APPLY_ steps and
    /// WEAPON_HEAL map to false.
    /// </summary>
    readonly Dictionary<BattleStep, bool> influenceSteps = new Dictionary<BattleStep, bool>
    {
        { BattleStep.ACTIVATE_PITFALL_CELL_AFTER_MOVE, true },
        { BattleStep.ACTIVATE_AND_APPLY_HEAL_CELL, true },
        { BattleStep.ACTIVATE_AND_APPLY_DISPEL_DAMAGE, true },
        { BattleStep.ACTIVATE_EVIL_EYE_CELL, true },
        { BattleStep.APPLY_EVIL_EYE_CELL, false },
        { BattleStep.ACTIVATE_CURSE_CELL, true },
        { BattleStep.APPLY_CURSE_CELL, false },
        { BattleStep.ACTIVATE_HORSESHOE_CELL, true },
        { BattleStep.ACTIVATE_PHEONIX_CELL, true },
        { BattleStep.ACTIVATE_BUFF_CELL, true },
        { BattleStep.ACTIVATE_DEBUFF_CELL, true },
        { BattleStep.ACTIVATE_TOTEM_CELL, true },
        { BattleStep.APPLY_BUFF_EFFECTS_FOR_PLAYER, false },
        { BattleStep.APPLY_BUFF_EFFECTS_AGAINST_ENEMIES, false },
        { BattleStep.ACTIVATE_AND_APPLY_WEAPON_CELL, true },
        { BattleStep.WEAPON_HEAL, false },
        { BattleStep.APPLY_DEBUFF_EFFECTS, false },
        { BattleStep.ACTIVATE_PITFALL_CELL_AFTER_SHIFT, true },
        { BattleStep.APPLY_PRE_WDOTS, false },
        { BattleStep.APPLY_POST_WDOTS, false },
        { BattleStep.ACTIVATE_AND_INITIALLY_APPLY_WDOTS, true },
        { BattleStep.BATTLE_EVENT_DESTRUCT_CELLS, true },
    };

    /// <summary>
    /// This list and the next three each group one kind of step across the phases it can occur in,
    /// such as after a move, after a shift, after cell actions or after effects are deactivated.
    /// </summary>
    readonly List<BattleStep> deathSteps = new List<BattleStep>
    {
        BattleStep.DEATH_AFTER_MOVE,
        BattleStep.DEATH_AFTER_CELL_ACTIONS,
        BattleStep.DEATH_AFTER_SHIFT,
        BattleStep.DEATH_AFTER_DEACTIVATE_EFFECTS,
    };

    readonly List<BattleStep> collisionSteps = new List<BattleStep>
    {
        BattleStep.COLLISIONS_AFTER_MOVE,
        BattleStep.COLLISIONS_AFTER_SHIFT,
    };

    readonly List<BattleStep> utilizeItemSteps = new List<BattleStep>
    {
        BattleStep.UTILIZE_ENEMY_CELL_AFTER_MOVE,
        BattleStep.UTILIZE_ENEMY_CELL_AFTER_SHIFT,
    };

    readonly List<BattleStep> resurectSteps = new List<BattleStep>
    {
        BattleStep.RESURRECTION_AFTER_MOVE,
        BattleStep.RESURRECTION_AFTER_CELL_ACTIONS,
        BattleStep.RESURRECTION_AFTER_SHIFT,
        BattleStep.RESURRECTION_AFTER_DEACTIVATE_EFFECTS,
    };

    private Dictionary<string, List<HealthChangesShot>> healthHistory = new Dictionary<string, List<HealthChangesShot>>();

    private Coroutine botThinkingAndPerformMoveCoroutine;

    bool botPerformedMove = false;

    private bool influencesForAllInprogress;

    private TutorialEnemyReplica currentTutorialEnemyReplica;

    Coroutine tutorialEnemyReplicaCoroutine;
    private Action<TutorialEnemyReplica> onTutorialReplicaComplete;

    public Cell tutorialCell;

    private float replicaTime;

    bool explosionMiss;
    bool enemyItemDestroyed;
    int enemyItemDestroyedId;
    bool playerUsedRage;
    bool playerUsedMace;
    bool enemyUsedMace;
    bool collisionAppeared;

    public float timeBetweenFirewallLines;

    /// <summary>
    /// Maps each tutorial replica to its text key and display settings. The improvisation keys
    /// contain a {0} placeholder in their text key.
    /// </summary>
    Dictionary<TutorialEnemyReplica, TutorialReplica> tutorialEnemyReplicaKeys = new Dictionary<TutorialEnemyReplica, TutorialReplica>
    {
        { TutorialEnemyReplica.Welcome                      , new TutorialReplica("tutorial_welcome"                      , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.CardsOnField                 , new TutorialReplica("tutorial_battle2_msg_decks1"           , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.PlayerDeck                   , new TutorialReplica("tutorial_battle2_msg_decks2"           , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.EnemyDeck                    , new TutorialReplica("tutorial_battle2_msg_decks3"           , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.TakeSureken                  , new TutorialReplica("tutorial_battle2_msg_try_shuriken"     , TutorialReplica.Type.Manual          , -1, 4   ) },
        { TutorialEnemyReplica.TakeExplosion                , new TutorialReplica("tutorial_take_explosion"               , TutorialReplica.Type.Manual          , -1, 4   ) },
        { TutorialEnemyReplica.ExplosionMiss                , new TutorialReplica("tutorial_battle1_msg_miss"             , TutorialReplica.Type.Manual          , -1, 4   ) },
        { TutorialEnemyReplica.UtilizeItems                 , new TutorialReplica("tutorial_battle2_msg_grey_mace"        , TutorialReplica.Type.Manual          , -1, 4   ) },
        { TutorialEnemyReplica.Rage                         , new TutorialReplica("tutorial_battle3_msg_collect_rage"     , TutorialReplica.Type.Manual          , -1, 4   ) },
        { TutorialEnemyReplica.RageBarFilled                , new TutorialReplica("tutorial_rage_bar_filled"              , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.Traps                        , new TutorialReplica("tutorial_battle2_msg_beware_traps"     , TutorialReplica.Type.Manual          , -1, 4   ) },
        { TutorialEnemyReplica.ImprovisationNoMove          , new TutorialReplica("tutorial_improvisation_no_move_{0}"    , TutorialReplica.Type.OutTimeOrSkipped,  4, 4   ) },
        { TutorialEnemyReplica.ImprovisationDanceOrFight    , new TutorialReplica("tutorial_improvisation_dance_or_fight_{0}" , TutorialReplica.Type.OutTimeOrSkipped,  3, 4   ) },
        { TutorialEnemyReplica.ImprovisationGoodHit         , new TutorialReplica("tutorial_improvisation_good_hit_{0}"   , TutorialReplica.Type.OutTimeOrSkipped,  3, 4   ) },
        { TutorialEnemyReplica.ImprovisationRememberShield  , new TutorialReplica("tutorial_improvisation_remember_shield_{0}", TutorialReplica.Type.OutTimeOrSkipped,  3, 4   ) },
        { TutorialEnemyReplica.ImprovisationExcellentHit    , new TutorialReplica("tutorial_improvisation_excellent_hit_{0}", TutorialReplica.Type.OutTimeOrSkipped,  3, 4   ) },
        { TutorialEnemyReplica.Collision                    , new TutorialReplica("tutorial_battle3_msg_cell_conflict"    , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.ArenaUnlocked                , new TutorialReplica("tutorial_arena_unlocked"               , TutorialReplica.Type.OutTimeOrSkipped,  3, 4   ) },
        { TutorialEnemyReplica.Loose                        , new TutorialReplica("tutorial_loose"                        , TutorialReplica.Type.OutTimeOrSkipped, -1, 4   ) },
        { TutorialEnemyReplica.Explosion                        , new TutorialReplica("tutorial_battle1_msg_dynamite"               , TutorialReplica.Type.Manual          , -1, 4   ) },
        { TutorialEnemyReplica.WeMoveSimultaneously             , new TutorialReplica("tutorial_battle1_msg2"                       , TutorialReplica.Type.Manual          , -1, 4   ) },

        { TutorialEnemyReplica.RedCards                     , new TutorialReplica("tutorial_battle2_msg_red_cards"        , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.CardDestroyed                , new TutorialReplica("tutorial_battle2_msg_card_destroyed"   , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.RageUsed                     , new TutorialReplica("tutorial_rage_used"                   , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.DontLetMeUseCard             , new TutorialReplica("tutorial_battle4_dragon2"              , TutorialReplica.Type.Manual          , -1, 4   ) },
        { TutorialEnemyReplica.MaceBuff                     , new TutorialReplica("tutorial_battle4_player_took_mace"     , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.EnemyUseMace                 , new TutorialReplica("tutorial_trainer_took_mace"            , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.WinToUnlockArena             , new TutorialReplica("tutorial_battle5_msg1"                 , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.RageWillHelp                 , new TutorialReplica("tutorial_battle4_rage1"                , TutorialReplica.Type.Manual          , -1, 4   ) },
        { TutorialEnemyReplica.DragonDestroyed              , new TutorialReplica("tutorial_battle4_dragon_destroyed"     , TutorialReplica.Type.OutTimeOrSkipped, -1, 1000f) },
        { TutorialEnemyReplica.PlayerMythicCard             , new TutorialReplica("tutorial_legendary_on_field"           , TutorialReplica.Type.OutTimeOrSkipped, -1, 2   ) },
        { TutorialEnemyReplica.EnemyMythicCard              , new TutorialReplica("tutorial_enemy_legendary_on_field"     , TutorialReplica.Type.OutTimeOrSkipped, -1, 2   ) },
        { TutorialEnemyReplica.FirstUseDragonBreath         , new TutorialReplica("tutorial_first_use_6"                  , TutorialReplica.Type.OutTimeOrSkipped, -1, 6   ) },
        { TutorialEnemyReplica.FirstUseFirewall             , new TutorialReplica("tutorial_first_use_2"                  , TutorialReplica.Type.OutTimeOrSkipped, -1, 6   ) },
        { TutorialEnemyReplica.FirstUseIceSpikes            , new TutorialReplica("tutorial_first_use_1"                  , TutorialReplica.Type.OutTimeOrSkipped, -1, 6   ) },
        { TutorialEnemyReplica.FirstUsePrism                , new TutorialReplica("tutorial_first_use_4"                  , TutorialReplica.Type.OutTimeOrSkipped, -1, 6   ) },
        { TutorialEnemyReplica.FirstUseFireball             , new TutorialReplica("tutorial_first_use_3"                  , TutorialReplica.Type.OutTimeOrSkipped, -1, 6   ) },
    };

    List<string> allreadyShowedImprovisationReplicas = new List<string>();

    public float shortTutorialCloudTime = 1f;
    public float totalFlyingTime = 1f;

    public float switchInfluenceTimeInterval = 0.15f;
    public float switchEpicenterTimeInterval = 0.1f;
    public float switchPersonTimeInterval = 0.1f;
    public float timeBetweenExplosions = 0.03f;
    public float timeBetweenWavesExplosions = 0.1f;
    public float timeBetweenIceExplosions = 0.03f;
    public float timeBetweenIceWaves = 0.1f;
    float wildHerdDelay = 0.1f;
    public GameObject RageTutorialFlyingPrefab;
    public GameObject rageTutorialCloud;
}
