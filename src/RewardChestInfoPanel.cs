/*
 * Shows the details of one reward chest chosen by its haveId: the icon, the localized name and
 * description, a live countdown to the open time, and a gem price for opening early.
 * OpenRewardChestInfoPanel stores the id, fills the panel and restarts the single countdown
 * coroutine. The countdown refreshes the price each second and, once time runs out, switches the
 * panel to its free-open look. The open button sends the chest's haveId to
 * SyncManager.OpenRewardChest behind the processing overlay, and both close buttons return the
 * lobby to the chest state.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace EllaLor {

    public class RewardChestInfoPanel : MonoBehaviour {

        private LobbyManager _lm;
        private LobbyUIManager _lum;

        public CanvasGroup canvasGroup;
        public Button button_close;
        public Button button_confirm;
        public Image image_icon;
        public TextMeshProUGUI text_remain;
        public LanguageComponent lc_remain;
        public TextMeshProUGUI text_name;
        public TextMeshProUGUI text_desc;
        public LanguageComponent lc_name;
        public LanguageComponent lc_desc;
        public TextMeshProUGUI text_open;
        public LanguageComponent lc_open;
        public Image image_currencytype;
        public TextMeshProUGUI text_currencyvalue;
        public Button button_openbycurrency;
        public Image image_open;

        /// <summary>
        /// Set by OpenRewardChestInfoPanel and read at click time by the open button, so the button
        /// acts on the chest last opened here.
        /// </summary>
        public string haveId;       // Selected chest have id

        public Color color_openbycurrency;
        public Color color_openbytime;

        // Private
        private Coroutine timerCoroutine;
        
        public LobbyManager lm {
            get {
                if (_lm == null) {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }

        public LobbyUIManager lum {
            get {
                if (_lum == null) {
                    _lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>();
                }
                return _lum;
            }
        }

        private void Awake() {
            // Control
            button_close.onClick.AddListener(delegate {
                CloseRewardChestInfoPanel();
            });

            button_confirm.onClick.AddListener(delegate {
                CloseRewardChestInfoPanel();
            });

            button_openbycurrency.onClick.AddListener(delegate {
                lm.lum.processingOverUI.ShowOverUIPanel(true);
                // The chest is fetched again from the repository by the stored id, and its own
                // haveId is what the request sends.
                ChestModel selectedChest = RepositoryManager.Instance.GetRewardChest(haveId);
                StartCoroutine(SyncManager.Instance.OpenRewardChest(PlayerManager.Instance.playerData.PlayerId, selectedChest.haveId));
            });
        }

        // Open & Close
        public void OpenRewardChestInfoPanel(string haveId) {
            lm.lobbySceneState = LobbySceneState.chest_info;
            this.haveId = haveId;

            SetRewardChestInfoPanelActive(true);
            UpdateRewardChestInfoPanel(haveId);

            // Only one countdown runs at a time; opening another chest replaces the previous
            // chest's timer.
            if (timerCoroutine != null) {
                StopCoroutine(timerCoroutine);
            }
            timerCoroutine = StartCoroutine(UpdateRemainTime(haveId));
        }

        public void CloseRewardChestInfoPanel() {
            lm.lobbySceneState = LobbySceneState.chest;
            SetRewardChestInfoPanelActive(false);
        }

        private void SetRewardChestInfoPanelActive(bool value) {
            if (value) {
                canvasGroup.alpha = 1f;
                canvasGroup.blocksRaycasts = true;
            }
            else {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
            }
        }

        // Utility
        private void UpdateRewardChestInfoPanel(string haveId) {

            // Restores the open-by-currency look first, because an earlier chest's finished
            // countdown may have hidden the price and changed the button colour.
            image_currencytype.gameObject.SetActive(true);
            text_currencyvalue.gameObject.SetActive(true);
            text_open.text = LanguageManager.Instance.GetTranslate("ui_opennow");
            lc_open.UpdateFontSize();
            lc_open.UpdateFontType();
            image_open.color = color_openbycurrency;

            ChestModel selectedChest = RepositoryManager.Instance.GetRewardChest(haveId);
            ChestGrade chestGrade = selectedChest.chestGrade;
            image_icon.sprite = SpriteManager.Instance.GetSprite("chest_" + selectedChest.chestGrade.ToString());
            text_name.text = LanguageManager.Instance.GetTranslate("chest_" + chestGrade);
            text_desc.text = LanguageManager.Instance.GetTranslate("chest_desc_" + chestGrade);
            lc_name.UpdateFontSize();
            lc_name.UpdateFontType();
            lc_desc.UpdateFontSize();
            lc_desc.UpdateFontType();

            TimeSpan remainTimeSpan = selectedChest.openDateTime.Subtract(System.DateTime.Now);
            // The price is one per started hour, with one second subtracted before rounding up.
            // 3600 s gives ceil(3599/3600) = 1, 3601 s gives 1, and 3602 s gives 2.
            int remainHour = Mathf.CeilToInt((float)(remainTimeSpan.TotalSeconds - 1) /3600f);
            text_currencyvalue.text = remainHour.ToString();
            // The player can pay only when the combined gem total covers the price; otherwise the
            // price turns red and the button is disabled.
            if (PlayerManager.Instance.totalGemValue >= remainHour) {
                text_currencyvalue.color = new Color(1f, 1f, 1f, 1f);
                button_openbycurrency.interactable = true;
            }
            else {
                text_currencyvalue.color = new Color(1f, 0f, 0f, 1f);
                button_openbycurrency.interactable = false;
            }
            lc_remain.UpdateFontSize();
            lc_remain.UpdateFontType();
        }
        /// <summary>
        /// Counts down in one-second real-time steps until less than one whole second remains; the
        /// int cast truncates, so 0.9 s left ends the loop. Each step refreshes only the
        /// remaining-time text and the price number. The colour and button state keep the values
        /// UpdateRewardChestInfoPanel set.
        /// </summary>
        private IEnumerator UpdateRemainTime(string haveId) {
            ChestModel chestData = RepositoryManager.Instance.GetRewardChest(haveId);
            TimeSpan timeSpan = chestData.openDateTime.Subtract(System.DateTime.Now);
            int remainSecond = (int) timeSpan.TotalSeconds;
            while (remainSecond > 0) {
                // Above one hour it shows whole hours and minutes, otherwise total minutes and
                // seconds. 5400 s shows 1 and 30 with the hour and minute labels, and exactly 3600
                // s shows 60 and 0 with the minute and second labels.
                if (timeSpan.TotalHours > 1) {
                    text_remain.text = ((int)timeSpan.TotalHours).ToString() + LanguageManager.Instance.GetTranslate("ui_hour") + " " + timeSpan.Minutes.ToString() + LanguageManager.Instance.GetTranslate("ui_minute");
                }
                else {
                    text_remain.text = ((int)timeSpan.TotalMinutes).ToString() + LanguageManager.Instance.GetTranslate("ui_minute") + " " + timeSpan.Seconds.ToString() + LanguageManager.Instance.GetTranslate("ui_second");
                }

                yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(1f));
                timeSpan = chestData.openDateTime.Subtract(System.DateTime.Now);

                remainSecond = (int) timeSpan.TotalSeconds;

                // Same price rule as in UpdateRewardChestInfoPanel, recomputed from the fresh
                // span.
                int currencyValue = Mathf.CeilToInt((float)(timeSpan.TotalSeconds - 1) / 3600f);
                text_currencyvalue.text = currencyValue.ToString();
            }
            // When time is up the price is hidden and the button takes the open-by-time colour.
            // The button is enabled whatever the gem total.
            image_currencytype.gameObject.SetActive(true);
            text_currencyvalue.gameObject.SetActive(false);
            text_open.text = LanguageManager.Instance.GetTranslate("ui_opennow");
            lc_open.UpdateFontSize();
            lc_open.UpdateFontType();
            image_open.color = color_openbytime;
            text_remain.text = "--:--";
            button_openbycurrency.interactable = true;
        }
    }
}
