/*
 * Runs the lobby rest screen. It counts the shared GameManager.RestTime up to
 * GameManager.maxRestTime, lists what resting will grant, and claims the rest reward either
 * directly or after a finished ad. OpenRestPanel sets the lobby state and shows the resource bar,
 * builds the contents and then makes the canvas visible. The reward buttons stay locked until
 * RestTime reaches the maximum. RequestRestReward disables both buttons and starts the SyncManager
 * request, and the public result handlers re-enable them. On success the response's player and
 * unit data are stored locally, rest time is cleared and the panel closes.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace EllaLor {

    public class RestPanel : MonoBehaviour {

        private LobbyManager _lm;

        public CanvasGroup canvasGroup;

        public Transform transform_panelbody;
        public Button button_close;
        public GameObject updowneffect_getrestbonus;
        public GameObject updowneffect_getrestbonuswithad;
        public Slider slider_rest;
        public TextMeshProUGUI text_resttime;
        public Button button_getrestbonus;
        public Button button_getrestbonuswithad;
        [Header("Rest Benefit")]
        public Transform container_benefit;
        public Transform listitem_benefit;
        public ScrollRect scrollrect_benefit;

        // Private
        private Coroutine timerCoroutine;

        /// <summary>
        /// Searches the scene for the object tagged LobbyManager only while the cache is empty, so
        /// later reads reuse the stored component.
        /// </summary>
        public LobbyManager lm {
            get {
                if (_lm == null) {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }

        private void Awake() {
            // Control
            button_close.onClick.AddListener(delegate {
                // Closing resumes the game before hiding the panel; the resource bar is hidden by
                // CloseRestPanel and once more here.
                GameManager.Instance.ResumeGame();
                CloseRestPanel();
                lm.lum.resourcesOverUI.HideOverUIPanel(true);
            });

            button_getrestbonus.onClick.AddListener(delegate {
                RequestRestReward(false);
            });

            button_getrestbonuswithad.onClick.AddListener(delegate {

                // The processing overlay stays up for the whole ad. Each handled ad result takes
                // it down again, either directly or through the reward request's result handlers.
                lm.lum.processingOverUI.ShowOverUIPanel(true);

                ShowOptions so = new ShowOptions();
                so.resultCallback = GetRestBonusWithAdCallBack;
                AdManager.Instance.ShowAd(so, "getRestBonus");
            });
        }

        /// <summary>
        /// Only a finished ad earns the ad reward; a skipped or failed view just removes the
        /// processing overlay and grants nothing.
        /// </summary>
        private void GetRestBonusWithAdCallBack(ShowResult result) {
            switch (result) {
                case ShowResult.Finished:
                    Debug.Log("GetRestBonusWithAdCallBack : ad finished");
                    RequestRestReward(true);
                    break;
                case ShowResult.Skipped:
                    Debug.Log("GetBuffWithAdCallBack : skipped");
                    lm.lum.processingOverUI.HideOverUIPanel(false);
                    break;
                case ShowResult.Failed:
                    Debug.Log("GetBuffWithAdCallBack : failed");
                    lm.lum.processingOverUI.HideOverUIPanel(false);
                    break;
            }
        }

        // Open & Close
        public void OpenRestPanel() {
            lm.lobbySceneState = LobbySceneState.rest;
            lm.lum.resourcesOverUI.ShowOverUIPanel(true);
            InitRestPanel();
            SetRestPanelActive(true);
        }

        public void CloseRestPanel() {
            lm.lobbySceneState = LobbySceneState.root;
            lm.lum.resourcesOverUI.HideOverUIPanel(true);
            SetRestPanelActive(false);
        }

        /// <summary>
        /// Hides the panel by alpha and raycast blocking only. The GameObject stays active, so
        /// UpdateRestTime keeps running after the panel closes until the next open restarts it.
        /// </summary>
        private void SetRestPanelActive(bool value) {
            if(value) {
                canvasGroup.alpha = 1f;
                canvasGroup.blocksRaycasts = true;
            }
            else {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
            }
        }

        // Init
        private void InitRestPanel() {

            // Rest Reward
            if (timerCoroutine != null) {
                // Stopping the earlier countdown keeps a single UpdateRestTime loop alive across
                // repeated opens.
                StopCoroutine(timerCoroutine);
            }
            timerCoroutine = StartCoroutine(UpdateRestTime());

            MakeRestBenefit();

            // Ad readiness is not checked here; Advertisement.IsReady is first consulted on the
            // countdown's first tick, one second later.
            button_getrestbonus.interactable = GameManager.Instance.RestTime >= GameManager.maxRestTime;
            button_getrestbonuswithad.interactable = GameManager.Instance.RestTime >= GameManager.maxRestTime;
        }

        /// <summary>
        /// Paints the rest time once immediately, then refreshes the text, slider, bounce effects
        /// and button states every second while the object is active. Example: a RestTime of 125
        /// seconds shows "02:05"; only the minutes and seconds components are printed.
        /// </summary>
        IEnumerator UpdateRestTime() {
            System.TimeSpan interval = System.TimeSpan.FromSeconds(GameManager.Instance.RestTime);
            text_resttime.text = string.Format("{0:D2}:{1:D2}", interval.Minutes, interval.Seconds);
            slider_rest.maxValue = GameManager.maxRestTime;
            slider_rest.value = GameManager.Instance.RestTime;

            while (true) {
                yield return new WaitForSeconds(1f);
                interval = System.TimeSpan.FromSeconds(GameManager.Instance.RestTime);
                text_resttime.text = string.Format("{0:D2}:{1:D2}", interval.Minutes, interval.Seconds);
                slider_rest.value = GameManager.Instance.RestTime;

                // The effects and buttons need the rest time to have reached the maximum; the ad
                // variants also need an ad to be ready.
                updowneffect_getrestbonus.SetActive(GameManager.Instance.RestTime >= GameManager.maxRestTime);
                updowneffect_getrestbonuswithad.SetActive(GameManager.Instance.RestTime >= GameManager.maxRestTime && Advertisement.IsReady());

                button_getrestbonus.interactable = GameManager.Instance.RestTime >= GameManager.maxRestTime;
                button_getrestbonuswithad.interactable = GameManager.Instance.RestTime >= GameManager.maxRestTime && Advertisement.IsReady();
            }
        }

        /// <summary>
        /// Rebuilds the benefit list from scratch: an SP row with blank values, a coin row, and one
        /// experience row per filled deck slot. value1 is the plain reward and value2 the ad
        /// reward. They use the same multipliers RequestRestReward sends, so the two must change
        /// together. Example: a level 3 player sees coins 30 and 60, and a level 4 unit sees
        /// experience 20 and 40.
        /// </summary>
        private void MakeRestBenefit() {
            // Unity destroys objects at the end of the frame, so the old rows still exist while
            // the new ones are added below.
            DestroyChildGameObject(container_benefit);     // Controll Child

            List<BenefitModel> benefitList = new List<BenefitModel>();
            benefitList.Add(new BenefitModel(LanguageManager.Instance.GetTranslate("ui_spbenefit"), string.Empty, string.Empty));
            benefitList.Add(new BenefitModel(LanguageManager.Instance.GetTranslate("ui_coin"), (PlayerManager.Instance.playerData.Level * 10).ToString(), (PlayerManager.Instance.playerData.Level * 20).ToString()));
            
            List<Formation> deck = RepositoryManager.Instance.GetDeck();
            foreach (Formation formation in deck) {
                if (!string.IsNullOrEmpty(formation.unitId)) {
                    UnitModel unitModel = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(formation.unitId);
                    // ui_expbenefit is used as a format string, with the unit's name as its first
                    // argument.
                    benefitList.Add(new BenefitModel(string.Format(LanguageManager.Instance.GetTranslate("ui_expbenefit"), unitModel.name), (unitModel.unitMeta.level * 5).ToString(), (unitModel.unitMeta.level * 10).ToString()));
                }
            }

            foreach (BenefitModel benefitModel in benefitList) {
                Transform listItem = Instantiate(listitem_benefit);
                listItem.SetParent(container_benefit);
                listItem.localScale = Vector3.one;
                listItem.position = Vector2.zero;
                RestBenefit restItem = listItem.GetComponent<RestBenefit>();
                restItem.InitRestBenefit(benefitModel.message, benefitModel.value1, benefitModel.value2);
            }

            // 1 is the top of the vertical scroll range, so the list opens at its first row.
            scrollrect_benefit.verticalNormalizedPosition = 1;
        }

        // Get Rest Reward
        private void RequestRestReward(bool withAd) {
            // Both buttons are disabled while the request is pending. The result handlers
            // re-enable them, and the next UpdateRestTime tick recomputes them from the rest time.
            lm.lum.processingOverUI.ShowOverUIPanel(true);
            button_getrestbonus.interactable = false;
            button_getrestbonuswithad.interactable = false;
            List<UnitExpSet> unitExpSet = new List<UnitExpSet>();
            int playerExp = 0;

            List<Formation> deck = RepositoryManager.Instance.GetDeck();
            foreach (Formation formation in deck) {
                if (!string.IsNullOrEmpty(formation.unitId)) {
                    UnitModel unitModel = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(formation.unitId);
                    // An ad doubles unit experience: level × 10 with an ad, level × 5 without.
                    unitExpSet.Add(new UnitExpSet(formation.unitId, withAd ? unitModel.unitMeta.level * 10 : unitModel.unitMeta.level * 5));
                }
            }

            // Player experience is sent as zero, so only currency and unit experience carry the
            // rest reward.
            ExpWrapper expSet = new ExpWrapper(playerExp, unitExpSet);
            // The first CurrencySet value matches the coin row of the benefit list: level × 20
            // with an ad, level × 10 without.
            CurrencySet currency = new CurrencySet(withAd ? PlayerManager.Instance.playerData.Level * 20 : PlayerManager.Instance.playerData.Level * 10, 0);
            RestRewardRequest requestBody = new RestRewardRequest(PlayerManager.Instance.playerData.PlayerId, currency, expSet, withAd);

            StartCoroutine(SyncManager.Instance.GetRestReward(requestBody));
        }

        /// <summary>
        /// Applies a successful reward. It parses the response record and lets PlayerManager store
        /// the returned player, then refreshes only the UI parts whose values changed. It copies
        /// the returned unit experience into the repository, resets the rest timer, flags the next
        /// game to start with full SP, and closes the panel with a toast.
        /// </summary>
        public void OnRestRewardSuccess(APIResponse response) {
            lm.lum.processingOverUI.HideOverUIPanel(true);
            button_getrestbonus.interactable = true;
            button_getrestbonuswithad.interactable = true;
            SoundManager.Instance.Play("success");

            // Struct Result
            RestRewardResponse restRewardResponse = JsonConvert.DeserializeObject<RestRewardResponse>(response.record);
            // The PlayerDelta's nonzero fields decide which coin, gem and level displays are
            // refreshed below.
            PlayerDelta restRewardSolveResult = PlayerManager.Instance.SetPlayerData(restRewardResponse.Player);

            // Update Local Data
            if (restRewardSolveResult.Coin != 0) {
                lm.lum.UpdateCoinUI(restRewardSolveResult.Coin, true);
            }
            if (restRewardSolveResult.PurpleGem != 0 || restRewardSolveResult.OrangeGem != 0) {
                lm.lum.UpdateGemUI(restRewardSolveResult.PurpleGem, restRewardSolveResult.OrangeGem, true);
            }
            if (restRewardSolveResult.Exp != 0) {
                lm.lum.UpdatePlayerLevelUI(true);
            }
            if (restRewardResponse.Units.Count > 0) {
                foreach (DDBUnit ddbUnit in restRewardResponse.Units) {
                    UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(ddbUnit.UnitId);
                    // Only experience is copied from each returned unit; the other local unit
                    // fields stay as they were.
                    unitMeta.exp = ddbUnit.UnitMeta.Exp;
                    RepositoryManager.Instance.UpdatePlayerUnitMeta(unitMeta);
                }
            }

            // Clearing RestTime locks both buttons again from the next UpdateRestTime tick until
            // rest refills.
            GameManager.Instance.RestTime = 0;
            GameManager.Instance.startWithFullSP = true;

            // Update UI
            lm.lum.UpdatePlayerSp();
            lm.lum.UpdateUnitInfoLabel();
            CloseRestPanel();
            lm.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_restcomplete"), ToastType.info, 5f);
        }

        /// <summary>
        /// Same recovery as the string overload, but the error panel receives the whole response.
        /// </summary>
        public void OnRestRewardFail(APIResponse response) {
            Debug.Log("RestPanel.OnRestRewardFail(" + response.message + ")");
            lm.lum.processingOverUI.HideOverUIPanel(true);
            button_getrestbonus.interactable = true;
            button_getrestbonuswithad.interactable = true;
            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(response);
        }

        public void OnRestRewardFail(string message) {
            Debug.Log("RestPanel.OnRestRewardFail(" + message + ")");
            lm.lum.processingOverUI.HideOverUIPanel(true);
            button_getrestbonus.interactable = true;
            button_getrestbonuswithad.interactable = true;
            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(message);
        }

        // Utility
        public void DestroyChildGameObject(Transform parent) {
            List<GameObject> childGameObjects = new List<GameObject>();
            foreach (Transform child in parent) { childGameObjects.Add(child.gameObject); }
            childGameObjects.ForEach(child => Destroy(child));
        }
        
    }
}
