/*
 * Runs the first-lobby tutorial as a chain of overlays. Init checks a per-player PlayerPrefs flag
 * and the starting conditions, then FirstLobby asks the player whether to begin. Each public step
 * method hides every overlay and shows exactly one, and buttons wired in Awake move between some
 * of the steps. The shop step shows a processing panel and starts a free-buff coroutine through
 * SyncManager. The success handler applies the returned player data, refreshes the lobby UI and
 * advances to the next step; the failure handlers only show an error. The lobby manager references
 * are found by tag on first use and cached.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace EllaLor
{
    public class TutorialManager : MonoBehaviour
    {
        /// <summary>
        /// Found by tag on first read and then cached. An active object with this tag must exist,
        /// because FindGameObjectWithTag returns null and the GetComponent call would then throw.
        /// Unity's overloaded == also treats a destroyed component as null, so it is looked up
        /// again.
        /// </summary>
        private LobbyManager _lm;
        public LobbyManager lm
        {
            get
            {
                if (_lm == null)
                {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }
        private LobbyUIManager _lum;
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
        private UIManager _uim;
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

        /* TUTORIAL */
        public bool isTutorialRunning;

        /// <summary>
        /// Every overlay field must be assigned in the Inspector. HideAllOverlay calls SetActive on
        /// each one, so an unassigned overlay makes every step throw.
        /// </summary>
        public GameObject overlay_lobbyhire;

        public GameObject overlay_hire;

        /// <summary>
        /// Naming is offset: SetUnit1-3 show unitinfo overlays 1-3, while SetItem1-6 show unitinfo
        /// overlays 4-9.
        /// </summary>
        public GameObject overlay_unitinfo_1;
        public GameObject overlay_unitinfo_2;
        public GameObject overlay_unitinfo_3;
        public Button button_unitinfo_3;
        public GameObject overlay_unitinfo_4;
        public GameObject overlay_unitinfo_5;
        public GameObject overlay_unitinfo_6;
        public GameObject overlay_unitinfo_7;
        public GameObject overlay_unitinfo_8;
        public Button button_unitinfo_8;
        public GameObject overlay_unitinfo_9;

        public GameObject overlay_lobbybuff;
        public GameObject overlay_shop_1;
        public Button button_overlay_shop_1;
        public GameObject overlay_shop_2;

        public GameObject overlay_lobbybattle;
        public GameObject overlay_battle_1;

        /// <summary>
        /// Wires the in-overlay buttons: unitinfo_3's button goes to SetItem1, unitinfo_8's goes to
        /// SetItem6, and the shop button starts the free-buff request.
        /// </summary>
        private void Awake() {
            button_unitinfo_3.onClick.AddListener(() => {
                SetItem1();
            });
            
            button_overlay_shop_1.onClick.AddListener(() => {
                // The processing panel goes up first, and only the OnGetFreeBuff handlers hide it
                // again. It therefore stays visible until one of them runs.
                lm.lum.processingOverUI.ShowOverUIPanel(true);
                // The coroutine runs on this MonoBehaviour, so deactivating or destroying this
                // object stops the request midway.
                StartCoroutine(SyncManager.Instance.GetFreeBuff());
            });

            button_unitinfo_8.onClick.AddListener(() => {
                SetItem6();
            });
        }

        /// <summary>
        /// All four conditions must hold. The flag defaults to 1 when unset, so a new player id
        /// qualifies. For example, level 1 with 150 coins and one unit starts the tutorial, while
        /// 99 coins or two units skip it and leave the flag untouched for a later Init.
        /// </summary>
        public void Init() {
            Debug.Log("TutorialManager.Init()");
            /* Tutorial Begin */
            if (PlayerPrefs.GetInt("firstLobby_"+PlayerManager.Instance.playerData.PlayerId, 1) == 1 &&
                PlayerManager.Instance.playerData.Level == 1 &&
                PlayerManager.Instance.coin >= 100 &&
                RepositoryManager.Instance.playerUnitList.Count == 1) {
                
                FirstLobby();
            }
            /* Tutorial End */
        }

        private void FirstLobby() {
            Debug.Log("TutorialManager.FirstLobby()");
            // The flag is cleared before the player answers, so the prompt does not return for
            // this player id even when they choose no.
            PlayerPrefs.SetInt("firstLobby_"+PlayerManager.Instance.playerData.PlayerId, 0);
            // The yes callback marks the tutorial running, closes the panel and opens the first
            // overlay. The no callback only clears the running flag and closes the panel.
            lum.panel_message.OpenMessagePanel(
                lm.lobbySceneState,
                LanguageManager.Instance.GetTranslate("tutorial_firstlobby_title"),
                LanguageManager.Instance.GetTranslate("tutorial_firstlobby"),
                false,
                null,
                false,
                string.Empty,
                true,
                LanguageManager.Instance.GetTranslate("ui_yes"),
                MessagePanel.color_buttonblue,
                () => {
                    isTutorialRunning = true;
                    lum.panel_message.CloseMessagePanel();
                    HireUnit1();
                },
                true,
                LanguageManager.Instance.GetTranslate("ui_no"),
                MessagePanel.color_buttonred,
                () => {
                    isTutorialRunning = false;                
                    lum.panel_message.CloseMessagePanel();
                }
            );
        }

        /// <summary>
        /// No step checks the previous step or isTutorialRunning, so calling any step directly just
        /// jumps to its overlay.
        /// </summary>
        public void HireUnit1() {
            HideAllOverlay();        
            overlay_lobbyhire.SetActive(true);
        }

        public void HireUnit2() {
            HideAllOverlay();        
            overlay_hire.SetActive(true);
        }

        public void SetUnit1() {
            HideAllOverlay();        
            overlay_unitinfo_1.SetActive(true);
        }

        public void SetUnit2() {
            HideAllOverlay();        
            overlay_unitinfo_2.SetActive(true);
        }

        public void SetUnit3() {
            HideAllOverlay();        
            overlay_unitinfo_3.SetActive(true);
        }

        /// <summary>
        /// Shows overlay_unitinfo_4 and is reached from the unitinfo_3 button registered in Awake.
        /// </summary>
        public void SetItem1() {
            HideAllOverlay();        
            overlay_unitinfo_4.SetActive(true);
        }

        public void SetItem2() {
            HideAllOverlay();        
            overlay_unitinfo_5.SetActive(true);
        }

        public void SetItem3() {
            HideAllOverlay();        
            overlay_unitinfo_6.SetActive(true);
        }

        public void SetItem4() {
            HideAllOverlay();        
            overlay_unitinfo_7.SetActive(true);
        }

        public void SetItem5() {
            HideAllOverlay();        
            overlay_unitinfo_8.SetActive(true);
        }

        public void SetItem6() {
            HideAllOverlay();        
            overlay_unitinfo_9.SetActive(true);
        }

        public void Buff1() {
            HideAllOverlay();        
            overlay_lobbybuff.SetActive(true);
        }

        public void Buff2() {
            HideAllOverlay();        
            overlay_shop_1.SetActive(true);
        }

        public void Buff3() {
            HideAllOverlay();        
            overlay_shop_2.SetActive(true);
        }

        public void Battle1() {
            HideAllOverlay();        
            overlay_lobbybattle.SetActive(true);
        }

        public void Battle2() {
            HideAllOverlay();        
            overlay_battle_1.SetActive(true);
        }

        /// <summary>
        /// The last step shows no overlay and ends the tutorial by clearing isTutorialRunning.
        /// </summary>
        public void Battle3() {
            HideAllOverlay();        
            isTutorialRunning = false;
        }

        /// <summary>
        /// Must list every overlay field. An overlay left out of this list would stay visible
        /// alongside whichever step is shown next.
        /// </summary>
        private void HideAllOverlay() {
            overlay_lobbyhire.SetActive(false);
            overlay_hire.SetActive(false);
            overlay_unitinfo_1.SetActive(false);
            overlay_unitinfo_2.SetActive(false);
            overlay_unitinfo_3.SetActive(false);
            overlay_unitinfo_4.SetActive(false);
            overlay_unitinfo_5.SetActive(false);
            overlay_unitinfo_6.SetActive(false);
            overlay_unitinfo_7.SetActive(false);
            overlay_unitinfo_8.SetActive(false);
            overlay_unitinfo_9.SetActive(false);
            overlay_lobbybuff.SetActive(false);
            overlay_shop_1.SetActive(false);
            overlay_shop_2.SetActive(false);
            overlay_lobbybattle.SetActive(false);
            overlay_battle_1.SetActive(false);
        }

        /// <summary>
        /// Order matters here. SetPlayerData replaces the stored player first, so the Buff and
        /// BuyCounter values read on the next lines are the values just received.
        /// </summary>
        public void OnGetFreeBuffSuccess(APIResponse response) {
            SoundManager.Instance.Play("success");
            lm.lum.processingOverUI.HideOverUIPanel(true);

            FreeBuffResponse freeBuffResponse
                = JsonConvert.DeserializeObject<FreeBuffResponse>(response.record);

            PlayerDelta playerData =
                PlayerManager.Instance.SetPlayerData(freeBuffResponse.Player);

            PlayerManager.Instance.UpdateBuffData(PlayerManager.Instance.playerData.Buff);
            PlayerManager.Instance.UpdateBuyCounter(PlayerManager.Instance.playerData.BuyCounter);
            
            // Only nonzero values from the returned PlayerDelta reach the UI. For example, Coin 0
            // and PurpleGem 5 refresh the gem display but not the coin display.
            if (playerData.Coin != 0) {
                lm.lum.UpdateCoinUI(playerData.Coin, true);
            }

            if (playerData.PurpleGem != 0 || playerData.OrangeGem != 0) {
                lm.lum.UpdateGemUI(playerData.PurpleGem, playerData.OrangeGem, true);
            }

            // Marks the shop's buff list stale, rebuilds it and scrolls it to position 0, then
            // refreshes the lobby buff button.
            lm.lum.panel_shop.buffStatusIsChanged = true;
            lm.lum.panel_shop.MakeBuffList();
            lm.lum.panel_shop.MoveBuffListPosition(0);
            lm.lum.UpdateBuffButton();
            GameManager.Instance.SetAutoSpell(true);
            // The tutorial advances to the second shop overlay only after the buff data is
            // applied. On failure, overlay_shop_1 stays up, so its button can be pressed again.
            Buff3();
        }

        /// <summary>
        /// Both overloads, taking an APIResponse or a plain message, hide the processing panel and
        /// open the error panel without changing the current overlay.
        /// </summary>
        public void OnGetFreeBuffFail(APIResponse response) {
            lm.lum.processingOverUI.HideOverUIPanel(true);
            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(response);
        }

        public void OnGetFreeBuffFail(string message) {
            lm.lum.processingOverUI.HideOverUIPanel(true);
            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(message);
        }
    }
}
