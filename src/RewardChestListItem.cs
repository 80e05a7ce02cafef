/*
 * One entry in the chest list. It shows the chest icon with either a countdown to the open time
 * and an early-open gem price, or an open-now state once that time has passed. Init binds the item
 * to its ChestPanel and ChestModel, adds the click handler and calls UpdateListItem, which picks
 * the state and restarts the countdown coroutine. Clicking a locked chest opens the shared info
 * panel; clicking an openable one sends SyncManager.OpenRewardChest directly behind the processing
 * overlay.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor {

    public class RewardChestListItem : MonoBehaviour {

        private LobbyManager _lm;
        private ChestPanel chestPanel;
        private ChestModel chestData;

        // Private
        private Coroutine timerCoroutine;

        public Image image_icon;
        public TextMeshProUGUI text_currencyvalue;
        public Image image_currencytype;
        public Sprite sprite_gem;
        public Sprite sprite_coin;
        public TextMeshProUGUI text_remain;
        public LanguageComponent lc_remain;
        public Button button;
        public Image image_bg;
        public GameObject wrapper_openbycurrency;
        public GameObject wrapper_openbytime;
        public Color color_openbycurrency;
        public Color color_openbytime;
        public GameObject updowneffect;

        public LobbyManager lm {
            get {
                if (_lm == null) {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }

        /// <summary>
        /// Must run before UpdateListItem, which reads chestData.
        /// </summary>
        public void Init(ChestPanel chestPanel, ChestModel chestData) {
            this.chestPanel = chestPanel;
            this.chestData = chestData;

            image_icon.sprite = SpriteManager.Instance.GetSprite("chest_" + chestData.chestGrade.ToString());

            button.onClick.AddListener(delegate {
                // The lock is checked at click time, so a chest whose timer ran out while the list
                // was showing opens directly.
                TimeSpan timeSpan = chestData.openDateTime.Subtract(System.DateTime.Now);
                int remainSecond = (int)timeSpan.TotalSeconds;
                if (remainSecond > 0) {
                    chestPanel.panel_rewardchestinfo.OpenRewardChestInfoPanel(chestData.haveId);
                }
                else {
                    lm.lum.processingOverUI.ShowOverUIPanel(true);
                    StartCoroutine(SyncManager.Instance.OpenRewardChest(PlayerManager.Instance.playerData.PlayerId, chestData.haveId));
                }
            });

            UpdateListItem();
        }

        public void UpdateListItem() {
            TimeSpan timeSpan = chestData.openDateTime.Subtract(System.DateTime.Now);
            if (timeSpan.TotalSeconds > 0) {
                if (timeSpan.TotalHours > 1) {
                    text_remain.text = ((int)timeSpan.TotalHours).ToString() + LanguageManager.Instance.GetTranslate("ui_hour") + " " + timeSpan.Minutes.ToString() + LanguageManager.Instance.GetTranslate("ui_minute");
                }
                else {
                    text_remain.text = ((int)timeSpan.TotalMinutes).ToString() + LanguageManager.Instance.GetTranslate("ui_minute") + " " + timeSpan.Seconds.ToString() + LanguageManager.Instance.GetTranslate("ui_second");
                }

                // Restarting keeps a single countdown per item across repeated updates.
                if(timerCoroutine != null) {
                    StopCoroutine(timerCoroutine);
                }
                timerCoroutine = StartCoroutine(UpdateRemainTime());

                wrapper_openbycurrency.SetActive(true);
                wrapper_openbytime.SetActive(false);
                image_bg.color = color_openbycurrency;
                // This price rounds the remaining seconds straight up to hours: 3600 s gives 1,
                // 3601 s gives 2, and 5400 s gives 2.
                int remainHour = Mathf.CeilToInt((float)timeSpan.TotalSeconds/ 3600f);
                text_currencyvalue.text = remainHour.ToString();
                // White when the combined gem total covers the price, red otherwise. The item
                // stays clickable either way, because a locked click only opens the info panel.
                if (PlayerManager.Instance.totalGemValue >= remainHour) {
                    text_currencyvalue.color = new Color(1f, 1f, 1f, 1f);
                }
                else {
                    text_currencyvalue.color = new Color(1f, 0f, 0f, 1f);
                }
            }
            else {
                text_remain.text = LanguageManager.Instance.GetTranslate("ui_opennow");
                wrapper_openbycurrency.SetActive(false);
                wrapper_openbytime.SetActive(true);
                image_bg.color = color_openbytime;
            }
            lc_remain.UpdateFontSize();
            lc_remain.UpdateFontType();

            // The bounce effect needs a strictly negative span, so a chest at exactly its open
            // time shows the open layout without it.
            updowneffect.SetActive(timeSpan.TotalSeconds < 0);
        }

        /// <summary>
        /// Ticks once per real-time second while at least one whole second remains, refreshing the
        /// remaining text and the price number. When it finishes it switches the item to the open
        /// layout and turns the effect on, matching the open branch of UpdateListItem.
        /// </summary>
        private IEnumerator UpdateRemainTime() {            
            TimeSpan timeSpan = chestData.openDateTime.Subtract(System.DateTime.Now);
            int remainSecond = (int)timeSpan.TotalSeconds;
            while (remainSecond > 0) {
                if (timeSpan.TotalHours > 1) {
                    text_remain.text = ((int)timeSpan.TotalHours).ToString() + LanguageManager.Instance.GetTranslate("ui_hour") + " " + timeSpan.Minutes.ToString() + LanguageManager.Instance.GetTranslate("ui_minute");
                }
                else {
                    text_remain.text = ((int)timeSpan.TotalMinutes).ToString() + LanguageManager.Instance.GetTranslate("ui_minute") + " " + timeSpan.Seconds.ToString() + LanguageManager.Instance.GetTranslate("ui_second");
                }

                yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(1f));
                timeSpan = chestData.openDateTime.Subtract(System.DateTime.Now);

                remainSecond = (int)timeSpan.TotalSeconds;

                int currencyValue = Mathf.CeilToInt((float) timeSpan.TotalSeconds / 3600f);
                text_currencyvalue.text = currencyValue.ToString();
            }
            
            text_remain.text = LanguageManager.Instance.GetTranslate("ui_opennow");
            wrapper_openbycurrency.SetActive(false);
            wrapper_openbytime.SetActive(true);
            updowneffect.SetActive(true);
            image_bg.color = color_openbytime;
        }
    }
}
