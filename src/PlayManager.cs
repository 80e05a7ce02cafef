/*
 * Runs one play session of a campaign. On Start it prepares the scene and loads a stage, and every
 * later stage change goes back through LoadStage. LoadStage resets SP, the timer, the room, the
 * camera, the docks and the helper coroutines in a fixed order. During a stage, coroutines refill
 * SP, count down the time limit and, when switched on, cast spells and spawn deck units for the
 * player, all spending from the shared currentSp. Clear, defeat and timeout each pass through a
 * guard on isLoadingStage, so only the first of them opens the result panel until the next
 * LoadStage clears the flag. Other managers are reached through cached properties that look them
 * up by tag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    public class PlayManager : MonoBehaviour
    {
        #region Variable

        // Manager
        private StageManager _sm;
        /// <summary>
        /// Backing fields for the lazy properties below; each stays null until its property is
        /// first read.
        /// </summary>
        private UIManager _uim;
        private PlayUIManager _pum;
        private UnitManager _um;
        private CameraController _cc;
        private ObjectPool _op;

        // Background
        [Header("Background")]

        // Background Renderer
        public Renderer backgroundRenderer;

        // Sun
        public Light sun;

        // SP
        [Header("SP")]

        // SP
        public int maxSp;
        /// <summary>
        /// maxSp is the cap and startSp the opening amount, and InitSp computes both from the
        /// player level on every stage load. currentSp is the live pool: spawning and spells spend
        /// it, and SpAutoFillCo refills it.
        /// </summary>
        public int startSp;
        public int currentSp;
        /// <summary>
        /// Handle of the running SP refill coroutine, kept so LoadStage can stop the old one before
        /// it starts a new one with the current level and boost state.
        /// </summary>
        private Coroutine spGenerator;

        // Auto Spell
        public bool isAutoSpellOn;

        // Auto Spawn
        public bool isAutoSpawn;

        // Follow Camera
        public bool isFollowCamera;

        // Use Flag
        public bool isUseFlag;

        // Is Loading Stage
        public bool isLoadingStage;

        // Reward Transaction
        [Header("Reward Transaction")]
        public DDBTransaction rewardTransaction;

        // Play Scene State
        [Header("Play State")]
        public PlaySceneState playSceneState;
        /// <summary>
        /// True for three seconds after a first back press at the root state; a second press inside
        /// that window quits the application.
        /// </summary>
        private bool isWaitExit;

        // Load Stage Counter
        [Header("Load Stage Counter")]
        public int loadStageCounter;

        // Player Level Up
        [Header("Player Level Up")]
        public bool isLevelUp;

        // Stage Record
        [Header("Stage Record")]
        public bool isClearGift;

        // Timer Coroutine
        private Coroutine timerCoroutine;

        // Stage Clear Coroutine
        private Coroutine stageClearCoroutine;

        // AutoSpell Coroutine
        private Coroutine autoSpellCoroutine;

        // AutoSpawn Coroutine
        private Coroutine autoSpawnCoroutine;

        // Tutorial Coroutine
        private Coroutine tutorialCoroutine;

        #endregion

        #region Manager

        /// <summary>
        /// Unity's object bool test treats a destroyed component as null, so each property searches
        /// again by tag whenever its cache is empty or destroyed. If no object carries the tag, the
        /// GetComponent call on the missing object throws.
        /// </summary>
        public StageManager sm => _sm ? _sm : _sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
        public UIManager uim => _uim ? _uim : _uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
        public PlayUIManager pum => _pum ? _pum : _pum = GameObject.FindGameObjectWithTag("PlayUIManager").GetComponent<PlayUIManager>();
        public UnitManager um => _um ? _um : _um = GameObject.FindGameObjectWithTag("UnitManager").GetComponent<UnitManager>();
        public CameraController cc => _cc ? _cc : _cc = GameObject.FindGameObjectWithTag("CameraController").GetComponent<CameraController>();
        /// <summary>
        /// Unlike the other managers, the pool is read from this same GameObject rather than found
        /// by tag.
        /// </summary>
        public ObjectPool op => _op ? _op : _op = gameObject.GetComponent<ObjectPool>();

        #endregion

        #region Stage Clear Defeat Helper

        /// <summary>
        /// Waits the given seconds of scaled game time, then opens the result panel as a clear,
        /// passing the spoil panel's current experience and spoil dictionaries.
        /// </summary>
        public System.Collections.IEnumerator StageClearHelper(float delay)
        {
            yield return new WaitForSeconds(delay);
            pum.panel_stageresult.OpenStageResultPanel(StageResultType.clear, pum.panel_spoil.expDictionary, pum.panel_spoil.spoilDictionary, true);
        }

        /// <summary>
        /// Same as StageClearHelper but opens the panel as a defeat; StageClearFailure starts it
        /// with a two second delay.
        /// </summary>
        public System.Collections.IEnumerator StageDefeatHelper(float delay)
        {
            yield return new WaitForSeconds(delay);
            pum.panel_stageresult.OpenStageResultPanel(StageResultType.defeat, pum.panel_spoil.expDictionary, pum.panel_spoil.spoilDictionary, true);
        }

        #endregion

        #region Unity Lifecycle Function

        private void Awake()
        {
        }

        /// <summary>
        /// Runs once when the scene starts: it stops the screen from sleeping, marks the game as in
        /// the play scene and sets the back-button state to root, then builds the stage through
        /// Init.
        /// </summary>
        private void Start()
        {
            // Keep Device Awake
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // Set GameManager Scene Status
            GameManager.Instance.sceneStatus = SceneStatus.play;

            // Set Play Scene State
            playSceneState = PlaySceneState.root;

            // Init
            Init();
        }

        /// <summary>
        /// Order matters here. Pools are prepared before any manager initializes. The toggle values
        /// are read from GameManager before LoadStage because LoadStage reads isAutoSpawn to
        /// restart spawning and isUseFlag to show the flag.
        /// </summary>
        public void Init()
        {
            // Init Startup Pools
            op.InitStartupPools();

            // Init Manager
            pum.Init();
            uim.Init();
            um.Init();

            // Auto Spawn
            isAutoSpawn = GameManager.Instance.GetAutoSpawn();
            // Each toggle is read from GameManager's stored setting and pushed to its button, so
            // the play UI starts out matching the saved choice.
            pum.SetAutoSpawnButtonState(isAutoSpawn);

            // Follow Camera
            isFollowCamera = GameManager.Instance.GetFollowCamera();
            pum.SetFollowCameraButtonState(isFollowCamera);
            // The camera keeps its own copy of the follow setting, so it is set as well as the
            // button.
            cc.isFollowCamera = isFollowCamera;

            // Use Flag
            isUseFlag = GameManager.Instance.GetUseFlag();
            pum.SetUseFlagButtonState(isUseFlag);

            // Load Stage
            LoadStage(PlayerManager.Instance.playerData.LastPlayCampaign, PlayerManager.Instance.stageId, null, StageLoadType.court);

            // Set Camera Zoom and Perspective Mode
            cc.SetCameraSize(GameManager.Instance.GetCameraZoom());
            // Zoom and projection come from the stored settings and are applied after the first
            // stage has been built.
            cc.SetCameraProjection(GameManager.Instance.IsCameraOrthographic());
        }

        private void Update()
        {
            // Unity reports the Android back button as KeyCode.Escape, so this one check covers
            // both the hardware back key and a keyboard Escape. Both platform branches end in the
            // same handler.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Debug.Log("BACK!");
                if (Application.platform == RuntimePlatform.Android)
                {
                    OnPressBackButton();
                }
                else
                {
                    OnPressBackButton();
                }
            }
        }

        /// <summary>
        /// What a back press does depends on playSceneState. At root it needs two presses within
        /// three seconds to quit. In pause or stage info it closes that panel and resumes the game.
        /// At the stage result it does nothing.
        /// </summary>
        private void OnPressBackButton()
        {
            // Logs the state that decides which branch runs below.
            Debug.Log("PlayManager.OnPressBackButton() : " + playSceneState.ToString());

            // Root Scene
            if (playSceneState == PlaySceneState.root)
            {
                if (isWaitExit)
                {
                    Debug.Log("Quit Application");
                    Application.Quit();
                }
                else
                {
                    isWaitExit = true;

                    // Display Toast Panel
                    uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_backtoquit"), ToastType.info, 3f);
                    // Invoke finds the method by its name string after three seconds, the same
                    // length as the toast. If OnPressBackButtonHelper is renamed without changing
                    // this string, isWaitExit is never reset.
                    Invoke("OnPressBackButtonHelper", 3f);
                }
            }
            // Pause Scene
            else if (playSceneState == PlaySceneState.pause)
            {
                pum.panel_pause.ClosePausePanel();
                GameManager.Instance.ResumeGame();
            }
            // Stage Information Panel
            else if (playSceneState == PlaySceneState.stageinfo)
            {
                pum.panel_stageinfo.CloseStageInfo();
                GameManager.Instance.ResumeGame();
            }
            // Stage Result Panel
            else if (playSceneState == PlaySceneState.stageresult)
            {
            }
        }

        /// <summary>
        /// Ends the double-press window opened by OnPressBackButton, so the next back press only
        /// shows the toast again.
        /// </summary>
        private void OnPressBackButtonHelper ()
        {
            isWaitExit = false;
        }

        public void SetBackgroundColor(Color color)
        {
            // Reading material (not sharedMaterial) makes Unity give this renderer its own
            // material instance, so only this background changes color.
            backgroundRenderer.material.color = color;
        }

        /// <summary>
        /// LoadStage supplies the intensity and rotation from the current campaign theme.
        /// </summary>
        public void SetSunRotation(float intensity, Quaternion sunRotation)
        {
            sun.intensity = intensity;
            sun.transform.rotation = sunRotation;
        }

        /// <summary>
        /// Entry point for loading by stage id alone. It sets the campaign, lets the stage data
        /// pick one room from its room sets at random, and forwards to the overload that takes an
        /// explicit room id, which does all the setup.
        /// </summary>
        public void LoadStage(string campaignId, int stageId, System.Action callback, StageLoadType stageLoadType)
        {
            // Get Campaign Data
            GameManager.Instance.SetCampaign(RepositoryManager.Instance.GetCampaign(campaignId));

            // Load Campaign Stage Data
            StageModel campaignStageData = RepositoryManager.Instance.GetCampaignStageData(GameManager.Instance.currentCampaign.campaignId, stageId);

            // Random Room Sets
            int roomId = campaignStageData.GetRandomRoomIdFromRoomSets();

            // Load Stage
            LoadStage(campaignId, stageId, roomId, callback, stageLoadType);
        }

        /// <summary>
        /// Rebuilds play state for a stage in a fixed order. First SP and its refill, then the room
        /// with its rendering and pathfinding, the timer, the dock and spell UI, the flag, and the
        /// camera position and bounds. After that come unit bookkeeping and the caller's callback,
        /// then auto spell, auto spawn and tutorial coroutines, and last the reward request and
        /// pending gift toasts. isLoadingStage is cleared only after the automatic coroutines have
        /// been restarted.
        /// </summary>
        public void LoadStage(string campaignId, int stageId, int roomId, System.Action callback, StageLoadType stageLoadType)
        {
            // Load Stage Counter
            loadStageCounter++;

            // Get Campaign Data
            GameManager.Instance.SetCampaign(RepositoryManager.Instance.GetCampaign(campaignId));

            // Set Stage Information
            GameManager.Instance.currentStageId = stageId;

            // Set Player Last Play Stage
            PlayerManager.Instance.stageId = stageId;

            // Init SP
            InitSp(PlayerManager.Instance.playerData.Level);
            // The SP UI is refreshed at once so the bar shows the new start value before the first
            // refill tick.
            uim.UpdateSpUI(maxSp, currentSp);

            // SP Generator
            if (spGenerator != null)
            {
                // Stopping the old refill first keeps a single SP coroutine running; otherwise
                // each load would add another refill loop on top of the last.
                StopCoroutine(spGenerator);
            }
            bool isSpBoost = false;
            System.TimeSpan sinceStart = PlayerManager.Instance.GetBuffExpireTime("buff_spboost").Subtract(System.DateTime.Now);
            // The boost counts as active only while at least one whole second remains. An expiry
            // 0.8 seconds away gives (int)0.8 = 0, so no boost, and an expiry in the past gives
            // zero or a negative value.
            int duration = (int)sinceStart.TotalSeconds;

            // Check SP Boost Buff
            if (duration > 0)
            {
                isSpBoost = true;
            }
            // The SP bar's animation trigger follows the boost state chosen above.
            uim.spAnimator.SetTrigger(isSpBoost ? "boost" : "reset");
            spGenerator = StartCoroutine(SpAutoFillCo(PlayerManager.Instance.playerData.Level, isSpBoost));

            // Load Campaign Stage Data
            StageModel campaignStageData = RepositoryManager.Instance.GetCampaignStageData(GameManager.Instance.currentCampaign.campaignId, stageId);

            // Make Stage
            sm.MakeStage(StageType.campaign, GameManager.Instance.currentStageId, roomId, true);

            // Override Game Static Setting
            ThemeInfo campaignThemeInfo = RepositoryManager.Instance.GetThemeInfo(campaignStageData.theme);
            // Sky color and sun come from the theme named by the stage data, not from the scene's
            // own lighting.
            SetBackgroundColor(campaignThemeInfo.skyColor);
            SetSunRotation(campaignThemeInfo.intensity, campaignThemeInfo.sunRotation);


            cc.isCutScene = false;
            // Rooms at least as tall as they are wide get the vertical angle. A 3 by 3 room, or
            // one 2 wide and 4 high, is vertical; one 4 wide and 2 high is horizontal.
            cc.SetCameraAngle(sm.currentRoomData.roomSizeHeight >= sm.currentRoomData.roomSizeWidth ? CameraAngleType.vertical : CameraAngleType.horizontal);

            // Process Room Render
            sm.ProcessRoomRender(campaignStageData, sm.currentRoomData);

            // Init Pathfinding Grid
            sm.InitPathFinding(sm.currentRoomData);

            // Init Room Component
            RoomComponent roomComponent = sm.currentRoomComponent;
            // Turns on unit thinking for the new room; StageClearSuccess and StageClearFailure
            // turn it off again.
            roomComponent.SetRoomUnitThink(true);

            // Stage Timer
            SetTimer(60 * sm.currentRoomData.roomSizeWidth * sm.currentRoomData.roomSizeHeight);

            // Init Unit Dock
            uim.dockPanel.unitId = string.Empty;
            // The dock selection is cleared and the gather button disabled together, the same
            // pairing AutoSpawnHelper uses before it reselects a unit.
            pum.panel_control.button_gather.interactable = false;
            uim.dockPanel.InitListItemMessage();

            // Init Spell Dock
            uim.playSpellDock.ClearPlaySpellDock();
            // The spell dock is emptied, moved back to position 0 and hidden, so no spell from the
            // previous stage stays selectable.
            uim.playSpellDock.SetSpellDockPosition(0);
            uim.playSpellDock.SetSpellDockActive(false);

            // Init Attack Range
            uim.attackRange.SetAttackRangeActive(false);

            // Init Toast
            uim.toastPanel.Reset();

            // Init Flag
            pum.flag.SetFlagPosition(sm.currentRoomData, roomComponent.bravoNexusTower.mapNode);
            // The flag is placed at the bravo nexus tower's map node and shown only when the
            // use-flag setting is on.
            pum.flag.SetFlagActive(isUseFlag);

            // Init PlayUIManager
            pum.LoadStage(campaignStageData, sm.currentRoomData);

            // Init SpoilPanel
            pum.panel_spoil.ResetSpoilPanel();

            // Buff UI
            pum.UpdateBuffButton();

            // Camera Target to None
            cc.targetUnitMovement = null;

            // Set Camera Current Position
            MapNode alphaNode = sm.currentRoomData.GetMarker("alpha");
            MapNode cameraNode = sm.currentRoomData.GetMarker("camera");
            // A marker equal to (-1, -1) is treated as no camera marker in this room. In that case
            // the alpha marker is used for both the start position and the follow position.
            if (cameraNode != new MapNode(-1, -1))
            {
                // Override
                cc.SetCameraPosition(cameraNode);
                cc.followCameraMapNode = cameraNode;
            }
            else
            {
                cc.SetCameraPosition(alphaNode);
                cc.followCameraMapNode = alphaNode;
            }

            // Adjust Camera Bound base on Nexus Tower Position
            cc.AdjustCameraBound();

            // Renewal OP
            PlayerManager.Instance.ResetPlayerUnitOp();
            // Per-stage unit bookkeeping is wiped here, so no unit from the previous stage counts
            // as spawned. AutoSpawnHelper and AutoSpellHelper read spawnedPlayerUnitIdList to
            // decide what to spawn or target.
            um.spawnedPlayerUnitIdList.Clear();
            um.ClearPlayerUnitComponets();
            um.ClearTombstoneCounter();
            // The unit dock is rebuilt only after the bookkeeping above is cleared, so it starts
            // from the reset unit state.
            uim.dockPanel.Init();

            // Init Control Panel for Stage cost
            pum.panel_control.Init();

            // Execute Callback
            if (callback != null)
            {
                // LoadStageHelper passes the stage transition's close method here. The transition
                // therefore closes after the room and UI are rebuilt but before automatic play
                // restarts.
                callback();
            }

            // Auto Spell
            bool isAutoSpellActive = false;
            sinceStart = PlayerManager.Instance.GetBuffExpireTime("buff_autospell").Subtract(System.DateTime.Now);
            duration = (int)sinceStart.TotalSeconds;
            // Uses the same whole-second test as the SP boost. Without an active autospell buff,
            // the stored setting is forced off and any running auto-spell loop is stopped, so the
            // setting does not outlast the buff.
            if (duration > 0)
            {
                isAutoSpellActive = true;
            }

            if (isAutoSpellActive)
            {
                // With the buff active, the player's saved toggle decides whether the loop
                // restarts; AutoSpell stops an earlier instance before starting a new one.
                isAutoSpellOn = GameManager.Instance.GetAutoSpell();
                if (isAutoSpellOn)
                {
                    AutoSpell();
                    pum.SetAutoSpellButtonState(true);
                }
                else
                {
                    pum.SetAutoSpellButtonState(false);
                }
            }
            else
            {
                GameManager.Instance.SetAutoSpell(false);
                isAutoSpellOn = false;
                pum.SetAutoSpellButtonState(false);
                StopAutoSpell();
            }

            // Auto Spawn
            if (isAutoSpawn)
            {
                // AutoSpawn likewise stops an earlier spawn loop before starting a fresh one.
                AutoSpawn();
            }

            // Load Stage Flag
            isLoadingStage = false;

            // A tutorial sequence still running from the previous stage is stopped and its
            // highlights reset before a new one may start.
            if (tutorialCoroutine != null)
            {
                StopCoroutine(tutorialCoroutine);
            }

            pum.tutorialHelper.Reset();
            // The flag's outline highlight is hidden on every load; none of the tutorial helpers
            // below turns it on.
            pum.flag.helper_outline.SetActive(false);
            // In the tutorial campaign only stage ids 1 to 5 have a sequence: ids 1, 2, 3, 4 and 5
            // start the One, Two, Five, Six and Ten helpers. Any other stage runs none.
            if (GameManager.Instance.currentCampaign.campaignId.Equals("tutorial") && sm.currentStage.stageId == 1)
            {
                tutorialCoroutine = StartCoroutine(TutorialOneHelper());
            }
            else if (GameManager.Instance.currentCampaign.campaignId.Equals("tutorial") && sm.currentStage.stageId == 2)
            {
                tutorialCoroutine = StartCoroutine(TutorialTwoHelper());
            }
            else if (GameManager.Instance.currentCampaign.campaignId.Equals("tutorial") && sm.currentStage.stageId == 3)
            {
                tutorialCoroutine = StartCoroutine(TutorialFiveHelper());
            }
            else if (GameManager.Instance.currentCampaign.campaignId.Equals("tutorial") && sm.currentStage.stageId == 4)
            {
                tutorialCoroutine = StartCoroutine(TutorialSixHelper());
            }
            else if (GameManager.Instance.currentCampaign.campaignId.Equals("tutorial") && sm.currentStage.stageId == 5)
            {
                tutorialCoroutine = StartCoroutine(TutorialTenHelper());
            }

            // DDB
            RewardMax reward = sm.GetRewardMax(campaignStageData);
            string jsonRewardMax = JsonUtility.ToJson(reward);
            // The stage's maximum reward is serialized to JSON and sent to SyncManager with the
            // "PROGRESSREWARD" type. The transaction comes back later through
            // PutRewardTransactionHelper, so right after this call rewardTransaction can still
            // hold the previous stage's value.
            StartCoroutine(SyncManager.Instance.GetTransaction("PROGRESSREWARD", jsonRewardMax, PutRewardTransactionHelper));

            // Level Up Gift
            if (isLevelUp)
            {
                // The level-up and clear-gift flags are one-shot: the toast appears on the next
                // stage load and the flag is reset.
                isLevelUp = false;
                uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_islevelup"), ToastType.info, 5f);
            }

            // Clear Gift
            if (isClearGift)
            {
                isClearGift = false;
                uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_iscleargift"), ToastType.info, 5f);
            }
        }

        private void PutRewardTransactionHelper(DDBTransaction transaction)
        {
            // Callback for the GetTransaction request started in LoadStage; it keeps the latest
            // transaction it receives.
            rewardTransaction = transaction;
        }

        // Stage Time Limit
        public void SetTimer (int value)
        {
            // Restarting the timer stops the previous countdown first, so two countdowns never
            // both run out and call StageClearFailure.
            if (timerCoroutine != null)
            {
                StopTimer();
            }
            timerCoroutine = StartCoroutine(SetTimerHelper(value));
        }

        public void StopTimer()
        {
            if (timerCoroutine != null)
            {
                StopCoroutine(timerCoroutine);
            }
            // The display is zeroed whenever the countdown is stopped, including before a restart,
            // when the new countdown overwrites it on its first tick.
            pum.text_time.text = "00:00";
        }

        /// <summary>
        /// Decrements before displaying. For example, SetTimer(360) from a 2 by 3 room shows 05:59
        /// at once, shows 00:00 on its 360th step, and calls StageClearFailure one second later. A
        /// count of zero or less fails the stage at once.
        /// </summary>
        private System.Collections.IEnumerator SetTimerHelper(int count)
        {
            // Decrease timer until it reaches 0
            while (count > 0)
            {
                count--;

                // Update UI Text
                int minute = (int)(count / 60f);
                // Whole minutes come from truncating count / 60. A count of 125 becomes 124 after
                // the decrement, giving 2 minutes and 4 seconds, shown as "02:04".
                int second = count % 60;
                pum.text_time.text = minute.ToString("00") + ":" + second.ToString("00");

                // Wait 1 sec
                yield return new WaitForSeconds(1f);
            }

            // Timer Expired
            StageClearFailure();
        }

        // Campaign Play Next Step
        public void LoadNextStage()
        {
            // A nextStageId of -1 marks the last stage; then the player goes back to the lobby
            // instead of loading another stage.
            if (sm.currentStage.nextStageId != -1)
            {
                pum.stageTransition.OpenStageTransition(LoadStageHelper, GameManager.Instance.currentCampaign.campaignId, sm.currentStage.nextStageId, StageLoadType.advance);
            }
            else
            {
                // Return to Lobby
                LoadLobbyScene();
            }
        }

        /// <summary>
        /// Reloads the same stage id through the transition; the first LoadStage overload picks a
        /// room again at random.
        /// </summary>
        public void LoadCurrentStage()
        {
            pum.stageTransition.OpenStageTransition(LoadStageHelper, GameManager.Instance.currentCampaign.campaignId, sm.currentStage.stageId, StageLoadType.court);
        }

        public void LoadPrevStage()
        {
            // With no previous stage the current stage is reloaded instead, still flagged as a
            // retreat.
            if (sm.currentStage.prevStageId != -1)
            {
                pum.stageTransition.OpenStageTransition(LoadStageHelper, GameManager.Instance.currentCampaign.campaignId, sm.currentStage.prevStageId, StageLoadType.retreat);
            }
            else
            {
                pum.stageTransition.OpenStageTransition(LoadStageHelper, GameManager.Instance.currentCampaign.campaignId, sm.currentStage.stageId, StageLoadType.retreat);
            }
        }

        /// <summary>
        /// Called by the stage transition. Passing CloseStageTransition as the callback makes
        /// LoadStage close the transition once the new stage is set up.
        /// </summary>
        public void LoadStageHelper(string campaignId, int stageId, StageLoadType stageLoadType)
        {
            LoadStage(campaignId, stageId, pum.stageTransition.CloseStageTransition, stageLoadType);
        }

        // Stage Result
        public void StageClearSuccess()
        {
            // This guard makes clear, defeat and timeout exclusive: whichever comes first wins,
            // and later calls return until LoadStage resets the flag.
            if (isLoadingStage)
            {
                return;
            }

            // Set Load Stage Flag
            isLoadingStage = true;

            // Unit thinking, the running path search and queued path requests are all stopped, so
            // nothing moves during the two seconds before the result panel opens.
            sm.currentRoomComponent.SetRoomUnitThink(false);
            sm.pf.StopFindPath();
            Pathfinding.PathRequestManager.ClearPathRequestQueue();

            // Disable Stage Timer
            StopTimer();

            StartCoroutine(StageClearHelper(2f));
        }

        /// <summary>
        /// Mirror of StageClearSuccess that ends in a defeat. It is called by the timer when it
        /// runs out and by CheckAllUnitGhost when every deck unit is dead.
        /// </summary>
        public void StageClearFailure()
        {
            if (isLoadingStage)
            {
                return;
            }

            // Set Load Stage Flag
            isLoadingStage = true;

            // Room Unit Think
            sm.currentRoomComponent.SetRoomUnitThink(false);
            sm.pf.StopFindPath();
            Pathfinding.PathRequestManager.ClearPathRequestQueue();

            // Disable Stage Timer
            StopTimer();

            StartCoroutine(StageDefeatHelper(2f));
        }

        /// <summary>
        /// Uses the same countdown format as SetTimerHelper, but first shows the reload caption as
        /// the stage name and, when done, reloads the current stage instead of failing it.
        /// </summary>
        private System.Collections.IEnumerator StageReloadHelper(int count)
        {
            // Set Stage Name
            pum.text_stagename.text = LanguageManager.Instance.GetTranslate("ui_reloadstage");
            // The localized label's font size and type are refreshed after its text changes.
            pum.lc_stagename.UpdateFontSize();
            pum.lc_stagename.UpdateFontType();

            // Decrease timer until it reaches 0
            while (count > 0)
            {
                count--;

                // Update UI Text
                int minute = (int)(count / 60f);
                int second = count % 60;
                pum.text_time.text = minute.ToString("00") + ":" + second.ToString("00");

                // Wait 1 sec
                yield return new WaitForSeconds(1f);
            }
            // The reload goes through the stage transition like any other retry.
            LoadCurrentStage();
        }

        // SP Function
        private void InitSp(int playerLevel)
        {
            // Max SP and Start SP
            maxSp = 20 + (playerLevel - 1) * 10;
            // Level 1 gives a max of 20 and a start of 10. Each further level adds 10 to the max
            // and 2 to the start, so level 5 gives 60 and 18.
            startSp = 10 + (playerLevel - 1) * 2;

            // One-shot override: the flag is consumed here, so only the next stage load starts
            // with full SP.
            if (GameManager.Instance.startWithFullSP)
            {
                GameManager.Instance.startWithFullSP = false;
                startSp = maxSp;
            }

            // Set Current Sp
            currentSp = startSp;
        }

        public void AddSp(int value)
        {
            // The result is clamped into 0..maxSp. Negative values spend SP, overfill is dropped,
            // and spending more than is held leaves 0.
            currentSp = Mathf.Clamp(currentSp + value, 0, maxSp);
        }

        private System.Collections.IEnumerator SpAutoFillCo(int playerLevel, bool spBoost)
        {
            float fillTick = 0.02586207f;
            // Each level above 1 shortens the refill interval by fillTick: level 1 waits 1 second
            // per SP, level 10 about 0.767 and level 30 about 0.25. The boost halves whatever the
            // level gives.
            float spFillDelay = 1f - ((playerLevel - 1) * fillTick);

            if (spBoost)
            {
                spFillDelay = spFillDelay / 2f;
            }

            while (true)
            {
                yield return new WaitForSeconds(spFillDelay);
                AddSp(1);
                // AddSp only changes the number, so the UI is refreshed after every tick.
                uim.UpdateSpUI(maxSp, currentSp);
            }
        }

        // Auto Spell 
        public void AutoSpell()
        {
            StopAutoSpell();
            // Stopping first keeps at most one auto-spell loop alive.
            autoSpellCoroutine = StartCoroutine(AutoSpellHelper());
        }

        public void StopAutoSpell()
        {
            if (autoSpellCoroutine != null)
            {
                StopCoroutine(autoSpellCoroutine);
            }
        }

        /// <summary>
        /// After a 1 second start, each pass tries at most one spell, in this order: revive a dead
        /// unit, shield a spawned ally, heal a spawned ally below half life, then let a caster with
        /// no weapon and no tool drink a potion. A successful spell ends the pass; if a step casts
        /// nothing, the next step is tried. While isLoadingStage is set the loop only waits.
        /// </summary>
        private System.Collections.IEnumerator AutoSpellHelper()
        {
            // Initial delay before starting the auto-spell
            float initialDelay = 1f;
            float spellDelay = 0.5f; // Delay between each spell execution
            // The pause between passes is 3 seconds; the 0.5 above is replaced before it is ever
            // used.
            spellDelay = 3f;

            yield return new WaitForSeconds(initialDelay);
            while (true)
            {
                // Check Loading
                if (isLoadingStage)
                {
                    yield return new WaitForSeconds(spellDelay);
                    continue;
                }

                // Get formation list
                List<Formation> formationList = RepositoryManager.Instance.GetDeck();
                List<UnitModel> unitDataList = new List<UnitModel>();

                // Candidates are deck slots with a unit id that is not yet on the field.
                foreach (Formation formation in formationList)
                {
                    if (!um.spawnedPlayerUnitIdList.Contains(formation.unitId) && !formation.unitId.Equals(string.Empty))
                    {
                        unitDataList.Add(RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(formation.unitId));
                    }
                }

                // numberOfSpawnableUnit starts at the candidate count and drops for each candidate
                // whose op entry is marked dead, leaving the units that could still be spawned.
                int numberOfSpawnableUnit = unitDataList.Count;
                foreach (UnitModel unitData in unitDataList)
                {
                    if (um.spawnedPlayerUnitIdList.Contains(unitData.unitId))
                    {
                        numberOfSpawnableUnit--;
                        continue;
                    }
                    if (PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId].isDead)
                    {
                        numberOfSpawnableUnit--;
                        continue;
                    }
                }

                // Skip Revive                
                if (numberOfSpawnableUnit > 0 && GameManager.Instance.GetAutoSpawn())
                {
                    // While auto spawn is on and an alive unit still waits to be spawned, the
                    // whole pass is skipped (revive, shield, heal and potion alike), so no SP goes
                    // to spells while a spawn is pending.
                    yield return new WaitForSeconds(spellDelay);
                    continue;
                }

                // Auto Spell Revive
                TombstoneComponent[] tombstones;
                // FindObjectsOfTypeAll also returns inactive objects, so disabled tombstones are
                // included; tombstones without a unit id are skipped below.
                tombstones = Resources.FindObjectsOfTypeAll(typeof(TombstoneComponent)) as TombstoneComponent[];
                SpellModel reviveSpellData = RepositoryManager.Instance.GetSpellData(SpellType.spell_revive.ToString());
                bool useReviveSpell = false;

                if (tombstones.Length > 0)
                {
                    foreach (TombstoneComponent tombstone in tombstones)
                    {
                        if (string.IsNullOrEmpty(tombstone.unitId))
                        {
                            continue;
                        }

                        UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(tombstone.unitId);

                        // UnitMeta
                        UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);
                        int level = unitMeta.level;
                        // Integer division makes the cost rise in steps of 15 unit levels. With a
                        // base sp of 5, levels 1 to 15 cost 5, levels 16 to 30 cost 10 and levels
                        // 31 to 45 cost 15.
                        int spellCost = (int)(reviveSpellData.sp + (reviveSpellData.sp * ((level - 1) / 15)));

                        if (currentSp >= spellCost)
                        {
                            // Only the first tombstone whose unit the pool can afford is tried,
                            // and the loop breaks whether or not UseReviveSpell succeeds. On
                            // success, that unit's dock entry shows its spell and hides the revive
                            // button.
                            useReviveSpell = um.UseReviveSpell(unitData);
                            if (useReviveSpell)
                            {
                                pum.dockPanel.dockUnitWrapperDictionary[unitData.unitId].SetSpellActive(true);
                                pum.dockPanel.dockUnitWrapperDictionary[unitData.unitId].SetReviveButtonActive(false);
                            }
                            break;
                        }
                    }
                }

                if (useReviveSpell)
                {
                    yield return new WaitForSeconds(spellDelay);
                    continue;
                }

                // Auto Spell Shield Actor
                List<UnitThinker> shieldCasters = GetUnitWithShieldSpell();
                SpellModel shieldSpellData = RepositoryManager.Instance.GetSpellData(SpellType.spell_shield.ToString());
                bool useShieldSpell = false;

                // For each shield caster the cost rises in steps of 15 weapon levels, and the
                // caster's dock cooldown must be ready. The first living spawned ally with shield
                // below 1 is the target. A success ends both loops.
                if (shieldCasters.Count > 0)
                {
                    foreach (UnitThinker shieldCaster in shieldCasters)
                    {
                        if (useShieldSpell)
                        {
                            break;
                        }

                        string unitId = shieldCaster.unitData.unitId;
                        UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
                        List<UnitItem> items = PlayerManager.Instance.GetUnitItems(true, unitId);

                        int weaponLevel = items[UnitEquipment.weaponSlotIndex].level;
                        int spellCost = (int)(shieldSpellData.sp + (shieldSpellData.sp * ((weaponLevel - 1) / 15)));
                        // The cooldown checked and reset here belongs to the caster's dock entry,
                        // not the target's.
                        PlayDockListItemWrapper dockUnitWrapper = pum.dockPanel.dockUnitWrapperDictionary[unitId];

                        // unitDataList is reused as the list of spawned deck units for each
                        // caster, so it is cleared before being refilled.
                        unitDataList.Clear();

                        if (currentSp >= spellCost && dockUnitWrapper.isCoolReady)
                        {
                            foreach (Formation formation in formationList)
                            {
                                if (um.spawnedPlayerUnitIdList.Contains(formation.unitId) && !formation.unitId.Equals(string.Empty))
                                {
                                    unitDataList.Add(RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(formation.unitId));
                                }
                            }

                            foreach (UnitModel unitDataElement in unitDataList)
                            {
                                UnitThinker unitComponent = um.GetPlayerUnitComponent(unitDataElement.unitId);
                                if (!unitComponent.unitHealth.dead)
                                {
                                    if (unitComponent.unitHealth.shield < 1 && currentSp >= spellCost)
                                    {
                                        // Passes the caster's data and weapon together with the
                                        // chosen ally's component.
                                        useShieldSpell = um.UseShieldSpell(unitData, items[UnitEquipment.weaponSlotIndex], unitComponent);
                                        if (useShieldSpell)
                                        {
                                            // Zeroing coolTimeCurrent and clearing isCoolReady
                                            // puts the caster's dock entry into cooldown, which
                                            // the isCoolReady check reads on later passes.
                                            dockUnitWrapper.coolTimeCurrent = 0f;
                                            dockUnitWrapper.isCoolReady = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (useShieldSpell)
                {
                    yield return new WaitForSeconds(spellDelay);
                    continue;
                }

                // Auto Spell Heal Caster
                List<UnitThinker> healCasters = GetUnitWithHealSpell();
                SpellModel healSpellData = RepositoryManager.Instance.GetSpellData(SpellType.spell_heal.ToString());
                bool useHealSpell = false;

                if (healCasters.Count > 0)
                {
                    foreach (UnitThinker healCaster in healCasters)
                    {
                        if (useHealSpell)
                        {
                            break;
                        }

                        string unitId = healCaster.unitData.unitId;
                        UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
                        List<UnitItem> items = PlayerManager.Instance.GetUnitItems(true, unitId);

                        int weaponLevel = items[UnitEquipment.weaponSlotIndex].level;
                        int spellCost = (int)(healSpellData.sp + (healSpellData.sp * ((weaponLevel - 1) / 15)));
                        // Heal follows the shield pattern: the cost rises in steps of 15 weapon
                        // levels, and the caster's cooldown gates the cast and is reset on
                        // success.
                        PlayDockListItemWrapper dockUnitWrapper = pum.dockPanel.dockUnitWrapperDictionary[unitId];

                        unitDataList.Clear();

                        if (currentSp >= spellCost && dockUnitWrapper.isCoolReady)
                        {
                            foreach (Formation formation in formationList)
                            {
                                if (um.spawnedPlayerUnitIdList.Contains(formation.unitId) && !formation.unitId.Equals(string.Empty))
                                {
                                    unitDataList.Add(RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(formation.unitId));
                                }
                            }

                            foreach (UnitModel unitDataElement in unitDataList)
                            {
                                UnitThinker unitComponent = um.GetPlayerUnitComponent(unitDataElement.unitId);
                                if (!unitComponent.unitHealth.dead)
                                {
                                    // Unit Meta
                                    UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitDataElement.unitId);

                                    // Unit Upgrade
                                    UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitDataElement.unitType, unitMeta.level);

                                    // Life
                                    int startingLife = unitComponent.unitHealth.startingLife;
                                    int currentLife = unitComponent.unitHealth.life;

                                    // Half life uses integer division: a starting life of 25 gives
                                    // 12, so the ally qualifies at 11 or less; 100 gives 50, so it
                                    // qualifies at 49 or less.
                                    if (currentLife < startingLife / 2 && currentSp >= spellCost)
                                    {
                                        useHealSpell = um.UseHealSpell(unitData, items[UnitEquipment.weaponSlotIndex], unitComponent);
                                        if (useHealSpell)
                                        {
                                            dockUnitWrapper.coolTimeCurrent = 0f;
                                            dockUnitWrapper.isCoolReady = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (useHealSpell)
                {
                    yield return new WaitForSeconds(spellDelay);
                    continue;
                }

                // Auto Spell Potion User
                List<UnitThinker> potionCasters = GetUnitWithPotionSpell();
                SpellModel potionSpellData = RepositoryManager.Instance.GetSpellData(SpellType.spell_potion.ToString());
                bool usePotionSpell = false;

                // Potion users treat themselves. The caster must not already be potioning, must be
                // below half its starting life, and must afford the cost.
                if (potionCasters.Count > 0)
                {
                    foreach (UnitThinker potionCaster in potionCasters)
                    {
                        if (usePotionSpell)
                        {
                            break;
                        }

                        string unitId = potionCaster.unitData.unitId;
                        UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);

                        // Unit Meta
                        UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);

                        // Unit Upgrade
                        UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitMeta.level);

                        // Life
                        int startingLife = potionCaster.unitHealth.startingLife;
                        int currentLife = potionCaster.unitHealth.life;

                        int level = unitMeta.level;
                        // This cost rises in steps of 30 unit levels instead of 15, so a unit at
                        // level 31 pays twice the base.
                        int spellCost = (int)(potionSpellData.sp + (potionSpellData.sp * ((level - 1) / 30)));
                        PlayDockListItemWrapper dockUnitWrapper = pum.dockPanel.dockUnitWrapperDictionary[unitId];

                        if (!potionCaster.unitHealth.isPotioning && currentLife < startingLife / 2 && currentSp >= spellCost)
                        {
                            usePotionSpell = um.UsePotionSpell(unitData);

                            if (usePotionSpell)
                            {
                                // On success the potion user's dock entry goes into cooldown, the
                                // same way as for shield and heal.
                                dockUnitWrapper.coolTimeCurrent = 0f;
                                dockUnitWrapper.isCoolReady = false;
                                break;
                            }
                        }
                    }
                }

                if (usePotionSpell)
                {
                    yield return new WaitForSeconds(spellDelay);
                    continue;
                }

                // Delay before next spell attempt
                yield return new WaitForSeconds(spellDelay);
            }
        }

        /// <summary>
        /// Lists spawned, not-dead deck units whose equipped weapon carries the shield spell
        /// option. The item data is cast to WeaponModel, so whatever fills the weapon slot has to
        /// be weapon item data or the cast throws.
        /// </summary>
        private List<UnitThinker> GetUnitWithShieldSpell()
        {
            // Result List
            List<UnitThinker> resultList = new List<UnitThinker>();

            // Get Deck Data
            List<Formation> deckData = RepositoryManager.Instance.GetDeck();

            // Get Unit Ids Which equip Spell Shield
            foreach (Formation deckElement in deckData)
            {
                if (!string.IsNullOrEmpty(deckElement.unitId))
                {
                    // Get equipments
                    List<UnitItem> items = PlayerManager.Instance.GetUnitItems(true, deckElement.unitId);

                    // Equipment slots can be null; only a filled weapon slot is inspected.
                    if (items[UnitEquipment.weaponSlotIndex] != null)
                    {
                        // Get items
                        UnitItem weaponData = items[UnitEquipment.weaponSlotIndex];

                        // Item Data
                        WeaponModel weaponItemData = (WeaponModel)RepositoryManager.Instance.GetItemData(weaponData.itemId);

                        if (weaponItemData.spellOption != null)
                        {
                            // Matches the weapon's spell option id against the shield spell's enum
                            // name and requires the unit to be on the field.
                            if (weaponItemData.spellOption.optionId.Equals(SpellType.spell_shield.ToString()) && um.spawnedPlayerUnitIdList.Contains(deckElement.unitId))
                            {
                                if (!PlayerManager.Instance.playerUnitOpDictionary[deckElement.unitId].isDead)
                                {
                                    // Get Unit Component
                                    UnitThinker healUnit = um.GetPlayerUnitComponent(deckElement.unitId);
                                    resultList.Add(healUnit);
                                }
                            }
                        }
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Uses the same filter as GetUnitWithShieldSpell, matching the heal spell option instead.
        /// </summary>
        private List<UnitThinker> GetUnitWithHealSpell()
        {
            // Result List
            List<UnitThinker> resultList = new List<UnitThinker>();

            // Get Deck Data
            List<Formation> deckData = RepositoryManager.Instance.GetDeck();

            // Get Unit Ids Which equip Spell Heal
            foreach (Formation deckElement in deckData)
            {
                if (!string.IsNullOrEmpty(deckElement.unitId))
                {
                    // Get equipments
                    List<UnitItem> items = PlayerManager.Instance.GetUnitItems(true, deckElement.unitId);

                    if (items[UnitEquipment.weaponSlotIndex] != null)
                    {
                        // Get items
                        UnitItem weaponData = items[UnitEquipment.weaponSlotIndex];

                        // Item Data
                        WeaponModel weaponItemData = (WeaponModel)RepositoryManager.Instance.GetItemData(weaponData.itemId);

                        if (weaponItemData.spellOption != null)
                        {
                            if (weaponItemData.spellOption.optionId.Equals(SpellType.spell_heal.ToString()) && um.spawnedPlayerUnitIdList.Contains(deckElement.unitId))
                            {
                                if (!PlayerManager.Instance.playerUnitOpDictionary[deckElement.unitId].isDead)
                                {
                                    // Get Unit Component
                                    UnitThinker healUnit = um.GetPlayerUnitComponent(deckElement.unitId);
                                    resultList.Add(healUnit);
                                }
                            }
                        }
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Picks spawned, not-dead deck units whose weapon and tool slots are both empty;
        /// AutoSpellHelper uses these as potion users.
        /// </summary>
        private List<UnitThinker> GetUnitWithPotionSpell ()
        {
            // Result List
            List<UnitThinker> resultList = new List<UnitThinker>();

            // Get Deck Data
            List<Formation> deckData = RepositoryManager.Instance.GetDeck();

            // Get Unit Ids Which equip neither Weapon nor Tool
            foreach (Formation deckElement in deckData)
            {
                if (!string.IsNullOrEmpty(deckElement.unitId))
                {
                    // Get equipments
                    List<UnitItem> items = PlayerManager.Instance.GetUnitItems(true, deckElement.unitId);

                    // Both slots must be null and the unit must be on the field; a unit holding
                    // either item is left out.
                    if (items[UnitEquipment.weaponSlotIndex] == null && items[UnitEquipment.toolSlotIndex] == null && um.spawnedPlayerUnitIdList.Contains(deckElement.unitId))
                    {
                        if (!PlayerManager.Instance.playerUnitOpDictionary[deckElement.unitId].isDead)
                        {
                            // Get Unit Component
                            UnitThinker healUnit = um.GetPlayerUnitComponent(deckElement.unitId);
                            resultList.Add(healUnit);
                        }
                    }
                }
            }
            return resultList;
        }

        // AutoSpawn
        public void AutoSpawn()
        {
            // Stopping first keeps at most one spawn loop alive.
            StopAutoSpawn();
            autoSpawnCoroutine = StartCoroutine(AutoSpawnHelper());
        }

        public void StopAutoSpawn()
        {
            if (autoSpawnCoroutine != null)
            {
                StopCoroutine(autoSpawnCoroutine);
            }
        }

        /// <summary>
        /// After a 1 second start, each pass collects deck units not yet spawned and tries them in
        /// deck order. It waits 1 second after every candidate whether or not it spawned, so a pass
        /// with three candidates takes at least three seconds. A pass with nothing to spawn, or
        /// with no successful spawn, waits one more second. isLoadingStage is checked only at the
        /// start of each pass.
        /// </summary>
        private System.Collections.IEnumerator AutoSpawnHelper()
        {
            float initialDelay = 1f;
            float spawnDelay = 1f;
            yield return new WaitForSeconds(initialDelay);

            while (true)
            {
                // Check Loading
                if (isLoadingStage)
                {
                    yield return new WaitForSeconds(spawnDelay);
                    continue;
                }

                // Get formation list
                List<Formation> formationList = RepositoryManager.Instance.GetDeck();
                List<UnitModel> unitDataList = new List<UnitModel>();
                foreach (Formation formation in formationList)
                {
                    if (!um.spawnedPlayerUnitIdList.Contains(formation.unitId) && !formation.unitId.Equals(string.Empty))
                    {
                        unitDataList.Add(RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(formation.unitId));
                    }
                }

                // Check if there're unit to spawn
                if (unitDataList.Count == 0)
                {
                    yield return new WaitForSeconds(spawnDelay);
                    continue;
                }

                // Records whether any candidate in this pass spawned.
                bool spawnSuccess = false;
                foreach (UnitModel unitData in unitDataList)
                {
                    // Unit Meta
                    UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);

                    // Unit Upgrade
                    UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitMeta.level);

                    // unitUpgrade.sp for the unit's current level is both the affordability test
                    // and the amount deducted after a successful spawn.
                    if (currentSp >= unitUpgrade.sp)
                    {
                        // Get Green Zone Coordinate
                        List<MapNode> greenZoneCoordinateList = new List<MapNode>();
                        // Only camp_a green zones are offered as spawn points.
                        foreach (GreenZoneComponent greenZoneComponent in sm.currentRoomComponent.greenZones)
                        {
                            if (greenZoneComponent.camp != Camp.camp_a)
                            {
                                continue;
                            }
                            greenZoneCoordinateList.Add(greenZoneComponent.mapNode);
                        }

                        // Spawn
                        if (um.TrySpawnPlayerUnit(unitData.unitId, greenZoneCoordinateList, unitUpgrade.sp) != null)
                        {
                            // Update UnitDock
                            Formation formation = RepositoryManager.Instance.GetFormation(unitData.unitId);
                            // On a successful spawn, the dock slot for that unit's formation shows
                            // the running text and SP drops by the spawn cost.
                            uim.dockPanel.SetListItemMessage(formation.slotIndex, LanguageManager.Instance.GetTranslate("ui_running"));

                            // Deduct SP
                            AddSp(-unitUpgrade.sp);
                            uim.UpdateSpUI(maxSp, currentSp);
                            spawnSuccess = true;

                            // If nothing was selected, SelectDockListItem(null) is called. If a
                            // unit still in the dock was selected, the selection is cleared and
                            // the gather button disabled, then that same unit is selected again.
                            // Otherwise the selection falls back to null.
                            if (string.IsNullOrEmpty(uim.dockPanel.unitId))
                            {
                                uim.dockPanel.SelectDockListItem(null);
                            }
                            else if (uim.dockPanel.dockUnitDictionary.ContainsKey(uim.dockPanel.unitId))
                            {
                                string unitId = uim.dockPanel.unitId;
                                uim.dockPanel.unitId = string.Empty;
                                pum.panel_control.button_gather.interactable = false;
                                uim.dockPanel.SelectDockListItem(uim.dockPanel.dockUnitDictionary[unitId]);
                            }
                            else
                            {
                                uim.dockPanel.SelectDockListItem(null);
                            }

                            // The newly spawned unit's dock entry shows its spell and hides its
                            // label.
                            pum.dockPanel.dockUnitWrapperDictionary[unitData.unitId].SetSpellActive(true);
                            pum.dockPanel.dockUnitWrapperDictionary[unitData.unitId].SetLabelActive(false);
                        }
                    }
                    yield return new WaitForSeconds(spawnDelay);
                }

                // With no successful spawn this pass, the loop waits an extra second before
                // collecting candidates again.
                if (!spawnSuccess)
                {
                    yield return new WaitForSeconds(spawnDelay);
                    continue;
                }
            }
        }

        /// <summary>
        /// Fails the stage when no tombstone remains in the room and every non-empty deck slot's op
        /// entry is dead. While any tombstone exists it returns at once. A deck with no units also
        /// ends in StageClearFailure, because the flag is never cleared.
        /// </summary>
        public void CheckAllUnitGhost()
        {
            // Spawn Complete and Check Tombstone
            var tombstoneCount = 0;
            foreach (GameObject gameObject in sm.currentRoomComponent.thingGameObjectList)
            {
                // Counts GameObjects in the room's thing list that carry a TombstoneComponent.
                if (gameObject.GetComponent<TombstoneComponent>() != null)
                {
                    tombstoneCount++;
                }
            }
            if (tombstoneCount != 0)
            {
                return;
            }

            // Set Total Unit Ghost Flag
            bool totalUnitGhostFlag = true;

            List<Formation> formationList = RepositoryManager.Instance.GetDeck();
            foreach (Formation formation in formationList)
            {
                if (formation.unitId.Equals(string.Empty))
                {
                    continue;
                }

                var playerUnitData = PlayerManager.Instance.GetPlayerUnitOp(formation.unitId);
                // One unit that is not dead is enough to stop the check.
                if (!playerUnitData.isDead)
                {
                    totalUnitGhostFlag = false;
                    break;
                }
            }

            if (totalUnitGhostFlag)
            {
                StageClearFailure();
            }
        }

        // Stage Tutorial
        private System.Collections.IEnumerator TutorialOneHelper()
        {
            // Counts units only in the first unitCountPerDeck deck slots. With none, a single 12
            // second hint is shown. Otherwise four 6 second steps highlight auto spawn and then
            // the unit dock, with resets between them. Both paths end with a 6 second wait and a
            // final reset.
            pum.tutorialHelper.Reset();

            yield return new WaitForSeconds(1f);

            // Check if User has no Unit in Deck
            List<Formation> formationList = RepositoryManager.Instance.GetDeck();
            int unitCountInDeck = 0;
            for (int i = 0; i < formationList.Count; i++)
            {
                // Over Spawn Count
                if (i < PlayerManager.Instance.unitCountPerDeck)
                {
                    Formation formation = formationList[i];
                    if (!formation.unitId.Equals(string.Empty))
                    {
                        unitCountInDeck++;
                    }
                }
            }
            if (unitCountInDeck == 0)
            {
                uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_1_1"), ToastType.info, 12f);
            }
            else
            {
                pum.tutorialHelper.Reset();
                pum.tutorialHelper.helper_autospawn.SetActive(true);
                uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_1_6"), ToastType.info, 6f);

                yield return new WaitForSeconds(6f);
                pum.tutorialHelper.Reset();
                uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_1_3"), ToastType.info, 6f);

                yield return new WaitForSeconds(6f);
                pum.tutorialHelper.helper_autospawn.SetActive(true);
                pum.tutorialHelper.helper_unitdock.SetActive(true);
                uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_1_4"), ToastType.info, 6f);

                yield return new WaitForSeconds(6f);
                pum.tutorialHelper.Reset();
                uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_1_5"), ToastType.info, 6f);
            }
            yield return new WaitForSeconds(6f);
            pum.tutorialHelper.Reset();
        }

        private System.Collections.IEnumerator TutorialTwoHelper()
        {
            pum.tutorialHelper.Reset();

            yield return new WaitForSeconds(1f);

            // The first 12 second step, which points at the unit dock, is shown only while auto
            // spawn is off; the SP and currency steps always follow.
            if (!GameManager.Instance.GetAutoSpawn())
            {
                pum.tutorialHelper.helper_unitdock.SetActive(true);
                uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_2_1"), ToastType.info, 12f);
                yield return new WaitForSeconds(12f);
            }

            pum.tutorialHelper.Reset();
            pum.tutorialHelper.helper_playersp.SetActive(true);
            uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_2_2"), ToastType.info, 12f);
            yield return new WaitForSeconds(12f);

            pum.tutorialHelper.Reset();
            pum.tutorialHelper.helper_currency.SetActive(true);
            uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_2_3"), ToastType.info, 12f);
            yield return new WaitForSeconds(12f);

            pum.tutorialHelper.Reset();
        }

        private System.Collections.IEnumerator TutorialFiveHelper()
        {
            pum.tutorialHelper.Reset();

            yield return new WaitForSeconds(1f);

            // This AddToast overload takes the duration before the type and an extra icon name
            // string.
            uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_5_1"), 12f, ToastType.info, "pickaxe_ironpickaxe");
            yield return new WaitForSeconds(12f);

            pum.tutorialHelper.Reset();
            uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_5_2"), 12f, ToastType.info, "material_iron");
            yield return new WaitForSeconds(12f);

            pum.tutorialHelper.Reset();
        }

        private System.Collections.IEnumerator TutorialSixHelper()
        {
            pum.tutorialHelper.Reset();

            yield return new WaitForSeconds(1f);

            uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_6_1"), 12f, ToastType.info, "axe_ironaxe");
            yield return new WaitForSeconds(12f);

            pum.tutorialHelper.Reset();
            uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_6_2"), 12f, ToastType.info, "material_lumber");
            yield return new WaitForSeconds(12f);

            pum.tutorialHelper.Reset();
            uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_6_3"), ToastType.info, 12f);
            yield return new WaitForSeconds(12f);

            pum.tutorialHelper.Reset();
        }

        private System.Collections.IEnumerator TutorialTenHelper()
        {
            pum.tutorialHelper.Reset();

            yield return new WaitForSeconds(1f);

            uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_10_4"), ToastType.info, 12f);
            yield return new WaitForSeconds(12f);

            // The buff highlight stays on through the second 12 second toast and is removed by the
            // final reset.
            pum.tutorialHelper.helper_buff.SetActive(true);

            uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("tutorial_10_5"), ToastType.info, 12f);
            yield return new WaitForSeconds(12f);

            pum.tutorialHelper.Reset();
        }

        // Back to Home
        private void OnApplicationFocus(bool hasFocus)
        {
            // Only on Android and iOS, losing focus at the root state opens the pause panel and
            // pauses the game. Other states and platforms are left as they are.
            if (Application.platform == (RuntimePlatform.Android) || Application.platform == (RuntimePlatform.IPhonePlayer))
            {
                if (!hasFocus)
                {
                    if (playSceneState == PlaySceneState.root)
                    {
                        pum.panel_pause.OpenPausePanel();
                        GameManager.Instance.PauseGame();
                    }
                }
            }
        }

        // Test Application Reload
        public void TestApplicationReload()
        {
            // Restarts from the splash scene through GameManager.
            GameManager.Instance.LoadSplashScene();
        }

        // Load Lobby
        public void LoadLobbyScene()
        {
            // GameManager's lobby load is handed to the scene transition as a callback, so the
            // scene change runs through that transition.
            uim.sceneTransition.OpenSceneTransition(GameManager.Instance.LoadLobbyScene);
        }

        #endregion
    }
}
