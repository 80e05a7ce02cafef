/*
 * Runs the lobby scene. Start marks the scene as the lobby, resets the back-button state to root,
 * initializes the UI and unit managers, and builds decoration stage 2 with its theme colors and
 * light. It then reads named marker nodes from the loaded room and spawns seated deck units and
 * ten NPCs on them. Manager references are looked up lazily and cached, and the call order
 * matters: the markers come from the room that LoadStage builds, and the spawns index into those
 * marker lists. The Escape key closes the panel matching lobbySceneState, and at root a second
 * press within three seconds quits the app.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;

namespace EllaLor
{
    public class LobbyManager : MonoBehaviour
    {
        /// <summary>
        /// Backing fields for the lazy properties below; each stays null until its property is
        /// first read.
        /// </summary>
        private StageManager _sm;
        private UIManager _uim;
        private LobbyUIManager _lum;
        private UnitManager _um;
        private CameraController _cc;
        private ObjectPool _op;
        private TutorialManager _tm;

        [Header("Background")]
        public Renderer backgroundRenderer;
        public Light sun;

        /// <summary>
        /// InitSp sets these, AddSp keeps currentSp within 0..maxSp, and SpAutoFillCo adds one per
        /// tick.
        /// </summary>
        [Header("SP")]
        public int maxSp;
        public int startSp;
        public int currentSp;
        Coroutine spGenerator;

        public bool isAutoSpellOn;
        public bool isAutoSpawn;
        public bool isFollowCamera;
        public bool isUseFlag;
        public bool isLoadingStage;

        [Header("Reward Transaction")]
        public DDBTransaction rewardTransaction;

        /// <summary>
        /// OnPressBackButton reads this to pick which panel to close; in this class only Start
        /// writes it, setting it to root.
        /// </summary>
        [Header("Lobby State")]
        public LobbySceneState lobbySceneState;
        /// <summary>
        /// True during the three seconds after a first back press at root; OnPressBackButtonHelper
        /// clears it.
        /// </summary>
        private bool isWaitExit;

        [Header("Load Stage Counter")]
        public int loadStageCounter;

        [Header("Player Level Up")]
        public bool isLevelUp;

        [Header("Stage Record")]
        public bool isClearGift;

        [Header("Skip Tutorial")]
        public bool isSkipTutorial;

        [Header("Theme")]
        public ThemeInfo stageThemeInfo;

        /// <summary>
        /// InitUnitMarker fills these with 8 player markers and 10 NPC markers. MakeLobbyUnit reads
        /// them by deck slot index and NPC index.
        /// </summary>
        public List<MapNodeObjectPropertySet> playerUnitMapNodeObjectPropertyList = new List<MapNodeObjectPropertySet>();
        public List<MapNodeObjectPropertySet> npcMapNodeObjectPropertyList = new List<MapNodeObjectPropertySet>();
        /// <summary>
        /// MakeLobbyUnit adds a unit and its message coroutine in the same step, so both lists
        /// share an index, and it clears both together.
        /// </summary>
        public List<UnitThinker> playerUnit = new List<UnitThinker>();
        public List<Coroutine> playerUnitMessage = new List<Coroutine>();
        public List<UnitThinker> npc = new List<UnitThinker>();

        /// <summary>
        /// The tag search runs only while the cache is null. Unity's == also treats a destroyed
        /// component as null, so a destroyed manager is looked up again. If nothing carries the
        /// tag, FindGameObjectWithTag returns null and GetComponent throws a
        /// NullReferenceException.
        /// </summary>
        public StageManager sm
        {
            get
            {
                if (_sm == null)
                {
                    _sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
                }
                return _sm;
            }
        }
        public UIManager uim
        {
            get
            {
                if (_uim == null)
                {
                    _uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
                }
                return _uim;
            }
        }
        public LobbyUIManager lum
        {
            get
            {
                if (_lum == null)
                {
                    _lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>();
                }
                return _lum;
            }
        }
        public UnitManager um
        {
            get
            {
                if (_um == null)
                {
                    _um = GameObject.FindGameObjectWithTag("UnitManager").GetComponent<UnitManager>();
                }
                return _um;
            }
        }
        public CameraController cc
        {
            get
            {
                if (_cc == null)
                {
                    _cc = GameObject.FindGameObjectWithTag("CameraController").GetComponent<CameraController>();
                }
                return _cc;
            }
        }
        /// <summary>
        /// Unlike the tag-based properties, the pool and the tutorial manager are taken from this
        /// same GameObject.
        /// </summary>
        public ObjectPool op
        {
            get
            {
                if (_op == null)
                {
                    _op = gameObject.GetComponent<ObjectPool>();
                }
                return _op;
            }
        }
        public TutorialManager tm
        {
            get
            {
                if (_tm == null)
                {
                    _tm = gameObject.GetComponent<TutorialManager>();
                }
                return _tm;
            }
        }

        /// <summary>
        /// Both helpers only wait the given seconds and then finish, so a caller can yield on them
        /// as a delay.
        /// </summary>
        public IEnumerator StageClearHelper(float delay)
        {
            yield return new WaitForSeconds(delay);
        }

        public IEnumerator StageDefeatHelper(float delay)
        {
            yield return new WaitForSeconds(delay);
        }

        private void Awake()
        {
            
        }
        /// <summary>
        /// NeverSleep keeps a mobile screen from dimming in the lobby. The state is reset to root
        /// before Init, and tm.Init runs last, after the stage and units exist.
        /// </summary>
        private void Start()
        {
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            GameManager.Instance.sceneStatus = SceneStatus.lobby;
            lobbySceneState = LobbySceneState.root;
            Init();
            StartCoroutine(SaveRestTime());
            tm.Init();
        }
        /// <summary>
        /// Writes the running RestTime back through SetRestTime every 10 seconds. The loop ends
        /// only when Unity stops this object's coroutines.
        /// </summary>
        IEnumerator SaveRestTime()
        {
            while (true)
            {
                yield return new WaitForSeconds(10f);
                GameManager.Instance.SetRestTime(GameManager.Instance.RestTime);
            }
        }


        public void Init()
        {
            lum.Init();
            uim.Init();
            um.Init();
            LoadStage(2);
            // The markers must be read after LoadStage, because they come from sm.currentRoomData,
            // and before MakeLobbyUnit, which indexes them.
            InitUnitMarker();
            MakeLobbyUnit();
            cc.SetCameraSize(GameManager.Instance.GetCameraZoom());
            cc.SetCameraProjection(GameManager.Instance.IsCameraOrthographic());
        }

        private void Update()
        {
            // On Android the system back button arrives as KeyCode.Escape, so this check covers it
            // as well.
            if(Input.GetKeyDown(KeyCode.Escape))
            {
                Debug.Log("BACK!");
                if(Application.platform == RuntimePlatform.Android)
                {
                    OnPressBackButton();
                }
                else
                {
                    OnPressBackButton();
                }
                
            }
        }

        private void FixedUpdate()
        {
            // Adds the fixed timestep on each physics step. Unity skips FixedUpdate while
            // Time.timeScale is zero, so rest time does not grow then.
            GameManager.Instance.RestTime += Time.fixedDeltaTime;
            
        }

        /// <summary>
        /// Each branch closes only the panel named by the current state. Sub-panels close just
        /// themselves, while top-level panels may also restore the resources overlay and call
        /// ResumeGame. Any state with no branch makes the key do nothing.
        /// </summary>
        private void OnPressBackButton()
        {
            Debug.Log("PlayManager.OnPressBackButton() : " + lobbySceneState.ToString());
            if (lobbySceneState == LobbySceneState.root)
            {
                // Example: a press at t=0 shows the toast and sets the flag, and Invoke clears it
                // at t=3. A second press at t=2 quits, while a press at t=4 starts the cycle
                // again.
                if(isWaitExit)
                {
                    Debug.Log("Quit Application");
                    Application.Quit();
                }
                else
                {
                    isWaitExit = true;

                    uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_backtoquit"), ToastType.info, 3f);
                    // Invoke finds the method by its string name, so renaming
                    // OnPressBackButtonHelper stops the flag from resetting without any compile
                    // error.
                    Invoke("OnPressBackButtonHelper", 3f);
                }
                

            }
            else if (lobbySceneState == LobbySceneState.craft)
            {
                // Craft, hire and shop also bring back the resources overlay; rest, campaign and
                // message below only close their panel.
                lum.panel_craft.CloseCraftPanel();
                lum.resourcesOverUI.HideOverUIPanel(false);
                GameManager.Instance.ResumeGame();
            }
            else if (lobbySceneState == LobbySceneState.craft_result)
            {
                lum.panel_craft.CloseResultPanel();
            }
            else if (lobbySceneState == LobbySceneState.hire)
            {
                lum.panel_hire.CloseHirePanel();
                lum.resourcesOverUI.HideOverUIPanel(false);
                GameManager.Instance.ResumeGame();
            }
            else if (lobbySceneState == LobbySceneState.itemupgrade)
            {
                lum.panel_unitinfo.panel_upgradeitem.CloseUpgradeItemPanel();
            }
            else if (lobbySceneState == LobbySceneState.useitemresult)
            {
                lum.panel_unitinfo.panel_useitemresult.CloseUseItemResultPanel();
            }
            else if (lobbySceneState == LobbySceneState.player)
            {
                lum.panel_player.ClosePlayerPanel();
                GameManager.Instance.ResumeGame();
            }
            else if (lobbySceneState == LobbySceneState.setting)
            {
                lum.panel_setting.CloseSettingPanel();
                GameManager.Instance.ResumeGame();
            }
            else if (lobbySceneState == LobbySceneState.setting_contact)
            {
                lum.panel_setting.SetContactPanelActive(false);
            }
            else if (lobbySceneState == LobbySceneState.setting_credit)
            {
                lum.panel_setting.SetCreditPanelActive(false);
            }
            else if (lobbySceneState == LobbySceneState.setting_language)
            {
                lum.panel_setting.SetLanguagePanelActive(false);
            }
            else if (lobbySceneState == LobbySceneState.setting_camera)
            {
                lum.panel_setting.SetCameraPanelActive(false);
            }
            else if (lobbySceneState == LobbySceneState.shop)
            {
                lum.panel_shop.CloseShopPanel();
                lum.resourcesOverUI.HideOverUIPanel(false);
                GameManager.Instance.ResumeGame();
            }
            else if (lobbySceneState == LobbySceneState.shop_buyresult)
            {
                lum.panel_shop.CloseBuyResultPanel();
            }
            else if (lobbySceneState == LobbySceneState.shop_giftresult)
            {
                lum.panel_shop.panel_giftresult.CloseChestResultPanel();
            }
            else if (lobbySceneState == LobbySceneState.shop_packageresult)
            {
                lum.panel_shop.panel_packageresult.ClosePackageResultPanel();
            }
            else if (lobbySceneState == LobbySceneState.stageinfo)
            {
                lum.panel_stageinfo.CloseStageInfo();
                GameManager.Instance.ResumeGame();
            }
            else if (lobbySceneState == LobbySceneState.unitinfo)
            {
                lum.panel_unitinfo.CloseUnitInfoPanel();
                GameManager.Instance.ResumeGame();
            }
            else if (lobbySceneState == LobbySceneState.unitupgrade)
            {
                lum.panel_unitinfo.panel_upgradeunit.CloseUpgradeUnitPanel();
            }
            else if (lobbySceneState == LobbySceneState.salvageresult)
            {
                lum.panel_unitinfo.CloseSalvageResultPanel();
            }
            else if(lobbySceneState == LobbySceneState.chest)
            {
                lum.panel_chest.CloseChestPanel();
                GameManager.Instance.ResumeGame();
            }
            else if (lobbySceneState == LobbySceneState.chest_info)
            {
                lum.panel_chest.panel_rewardchestinfo.CloseRewardChestInfoPanel();
            }
            else if (lobbySceneState == LobbySceneState.chest_rewardresult)
            {
                lum.panel_chest.panel_chestresult.CloseChestResultPanel();
            }
            else if (lobbySceneState == LobbySceneState.arena)
            {
                lum.panel_arena.CloseArenaPanel();
                GameManager.Instance.ResumeGame();
            }
            else if (lobbySceneState == LobbySceneState.arena_player)
            {
                lum.panel_arena.panel_arenaplayer.CloseArenaPlayerPanel();
            }
            else if (lobbySceneState == LobbySceneState.rest)
            {
                lum.panel_rest.CloseRestPanel();
            }
            else if (lobbySceneState == LobbySceneState.campaign)
            {
                lum.panel_campaign.CloseCampaignPanel();
            }
            else if (lobbySceneState == LobbySceneState.message)
            {
                lum.panel_message.CloseMessagePanel();
            }
        }

        private void OnPressBackButtonHelper()
        {
            isWaitExit = false;
        }

        public void SetBackgroundColor(Color color)
        {
            // Renderer.material gives this renderer its own material instance, so the color change
            // stays off the shared material asset.
            backgroundRenderer.material.color = color;
        }

        public void SetSunRotation(float intensity, Quaternion sunRotation)
        {
            sun.intensity = intensity;
            sun.transform.rotation = sunRotation;
        }

        /// <summary>
        /// Builds the room for the given decoration stage, applies its theme's sky color and sun,
        /// then has the stage and lobby UI render it. The last two calls and InitUnitMarker read
        /// sm.currentRoomData after MakeStage.
        /// </summary>
        public void LoadStage(int stageId)
        {
            StageModel stageModel = RepositoryManager.Instance.GetDecorationStageData(stageId);
            // The room is drawn at random from the stage's room sets, so each load can produce a
            // different lobby room.
            int currentRoomId = stageModel.GetRandomRoomIdFromRoomSets();
            sm.MakeStage(StageType.decoration, stageId, currentRoomId, false);
            stageThemeInfo = RepositoryManager.Instance.GetThemeInfo(stageModel.theme);
            SetBackgroundColor(stageThemeInfo.skyColor);
            SetSunRotation(stageThemeInfo.intensity, stageThemeInfo.sunRotation);
            sm.ProcessRoomRender(stageModel, sm.currentRoomData);
            lum.LoadStage(stageModel, sm.currentRoomData);
        }

        /// <summary>
        /// Looks up markers by name, "unitposition_0" to "unitposition_7" and "npcposition_0" to
        /// "npcposition_9". Whatever each lookup returns is added as is, and MakeLobbyUnit later
        /// reads .mapNode and .op from every entry.
        /// </summary>
        public void InitUnitMarker()
        {
            playerUnitMapNodeObjectPropertyList.Clear();
            npcMapNodeObjectPropertyList.Clear();

            for (int i = 0; i < 8; i++)
            {
                MapNodeObjectPropertySet mnop = sm.currentRoomData.GetMapNodeObjectPropertySet("unitposition_" + i.ToString());
                playerUnitMapNodeObjectPropertyList.Add(mnop);
            }

            for (int i = 0; i < 10; i++)
            {
                MapNodeObjectPropertySet mnop = sm.currentRoomData.GetMapNodeObjectPropertySet("npcposition_" + i.ToString());
                npcMapNodeObjectPropertyList.Add(mnop);
            }

            
        }

        /// <summary>
        /// Before spawning, it recycles the old units, stops their message coroutines and clears
        /// all three lists. This lets it run again without leaving earlier units in the scene.
        /// </summary>
        public void MakeLobbyUnit()
        {
            foreach(var unit in playerUnit)
            {
                ObjectPool.Recycle(unit.gameObject);
            }

            foreach(var routine in playerUnitMessage)
            {
                if(routine != null)
                {
                    StopCoroutine(routine);
                }
            }

            foreach(var unit in npc)
            {
                ObjectPool.Recycle(unit.gameObject);
            }

            playerUnit.Clear();
            playerUnitMessage.Clear();
            npc.Clear();

            List<Formation> formations = RepositoryManager.Instance.GetDeck();
            // The slot index i serves both the formation lookup and the marker list, so it has to
            // stay below 8, the number of player markers.
            for(int i = 0; i < formations.Count; i++)
            {
                Formation formation = RepositoryManager.Instance.GetFormationFromSlotIndex(i);
                // Empty slots are skipped. For that reason playerUnit can hold fewer entries than
                // the deck, and its indices need not match slot numbers.
                if(!formation.unitId.Equals(string.Empty))
                {
                    UnitModel unitModel = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(formation.unitId);
                    UnitThinker unitThinker = um.TrySpawnPlayerUnit(true, unitModel, playerUnitMapNodeObjectPropertyList[i].mapNode, playerUnitMapNodeObjectPropertyList[i].op.direction);
                    unitThinker.unitHealth.SetAnimationTrigger("sit", false, 1f);
                    // Each unit gets a random animator speed between 0.8 and 1.2, so units sitting
                    // next to each other do not animate in step.
                    unitThinker.unitHealth.animator.speed = UnityEngine.Random.Range(0.8f, 1.2f);
                    unitThinker.unitHealth.healthUI.SetLifeActive(false);
                    // Player units hide both the life bar and the capacity bar, while the NPCs
                    // below hide only the life bar.
                    unitThinker.unitHealth.healthUI.SetCapacityActive(false);

                    playerUnitMessage.Add(MakeLobbyUnitMessage(unitThinker));

                    playerUnit.Add(unitThinker);
                }
            }

            List<UnitModel> unitModels = new List<UnitModel>();
            // Spawns exactly ten NPCs, with ids "npc_0" to "npc_9", one on each NPC marker in
            // order.
            for (int i = 0; i < 10; i++)
            {
                UnitModel stageUnit = RepositoryManager.Instance.GetStageUnit("npc_" + i.ToString());
                unitModels.Add(stageUnit);
                UnitThinker unitThinker = um.TrySpawnPlayerUnit(false, stageUnit, npcMapNodeObjectPropertyList[i].mapNode, npcMapNodeObjectPropertyList[i].op.direction);
                unitThinker.unitHealth.SetAnimationTrigger("sit", false, 1f);
                unitThinker.unitHealth.animator.speed = UnityEngine.Random.Range(0.8f, 1.2f);
                unitThinker.unitHealth.healthUI.SetLifeActive(false);
                npc.Add(unitThinker);
            }
        }

        private Coroutine MakeLobbyUnitMessage(UnitThinker unitThinker)
        {
            return StartCoroutine(LobbyUnitMessage(unitThinker));
        }

        /// <summary>
        /// The first wait of 0 to 20 seconds spreads the units' speech clouds apart. Each loop then
        /// shows a cloud for the truncated messageTime and waits messageTime plus 20 seconds.
        /// Example: 12.7 gives the cloud 12 seconds and the next cloud comes 32.7 seconds later.
        /// The loop runs until MakeLobbyUnit stops it.
        /// </summary>
        private IEnumerator LobbyUnitMessage(UnitThinker unitThinker)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0, 20f));
            while(true)
            {
                float messageTime = UnityEngine.Random.Range(10f, 15f);
                unitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_lobby"), (int)messageTime);
                yield return new WaitForSeconds(messageTime+20f);
            }
        }

        private void PutRewardTransactionHelper(DDBTransaction transaction)
        {
            rewardTransaction = transaction;
        }

        /// <summary>
        /// SP grows linearly with player level. At level 1 maxSp is 20 and the start is 10; at
        /// level 5 maxSp is 20+40=60 and the start is 10+8=18. currentSp starts full at startSp.
        /// </summary>
        private void InitSp(int playerLevel)
        {
            maxSp = 20 + (playerLevel - 1) * 10;
            startSp = 10 + (playerLevel - 1) * 2;
            currentSp = startSp;
        }

        public void AddSp(int value)
        {
            // The result is clamped to 0..maxSp. Example: 58 + 5 with a max of 60 gives 60, and a
            // negative value can bring it down to 0 but no lower.
            currentSp = Mathf.Clamp(currentSp + value, 0, maxSp);
        }

        /// <summary>
        /// Each level above 1 cuts the delay by fillTick, and a boost halves it. Example: level 11
        /// gives 1 - 10*0.02586207 ≈ 0.741 seconds, or about 0.371 seconds with the boost. After
        /// each tick the SP UI is refreshed with the clamped value.
        /// </summary>
        private IEnumerator SpAutoFillCo(int playerLevel, bool spBoost)
        {
            float fillTick = 0.02586207f;
            float spFillDelay = 1f - ((playerLevel - 1) * fillTick);
            if(spBoost)
            {
                spFillDelay = spFillDelay / 2f;
            }

            while (true)
            {
                yield return new WaitForSeconds(spFillDelay);
                AddSp(1);
                uim.UpdateSpUI(maxSp, currentSp);
            }
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                if(hasFocus == false)
                {
                    if(lobbySceneState == LobbySceneState.root)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Goes straight to the splash scene without the transition animation.
        /// </summary>
        public void TestApplicationReload()
        {
            GameManager.Instance.LoadSplashScene();
        }

        /// <summary>
        /// The GameManager loader is passed as a method group rather than called here; the scene
        /// transition receives it and runs it. LoadPlayScene below works the same way.
        /// </summary>
        public void LoadLobbyScene()
        {
            uim.sceneTransition.OpenSceneTransition(GameManager.Instance.LoadLobbyScene);
        }

        public void LoadPlayScene()
        {
            uim.sceneTransition.OpenSceneTransition(GameManager.Instance.LoadPlayScene);
        }
    }
}
