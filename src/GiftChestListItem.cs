/*
 * Fills one row of a gift chest list from a chest record and keeps its remaining-time label
 * counting down. Init picks Korean or English text, wires the open and delete buttons to
 * SyncManager coroutines shown behind a processing overlay, sets visible controls by chest status
 * and marks the row initialized. Start calls UpdateListItem only after Init has run. That call
 * writes the first label and starts a coroutine that rewrites it once a second until expiry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class GiftChestListItem : MonoBehaviour
    {
        LobbyManager _lm;
        ShopPanel shopPanel;

        public Image image_icon;
        public TextMeshProUGUI text_title;
        public TextMeshProUGUI text_description;
        public TextMeshProUGUI text_quantity;
        public LanguageComponent lc_title;
        public LanguageComponent lc_description;
        public GameObject wrapper_remain;
        public TextMeshProUGUI text_remain;
        public LanguageComponent lc_remain;
        public Button button_open;
        public Button button_delete;

        private ChestModel chestData;
        private Coroutine timerCoroutine;
        /// <summary>
        /// Set at the end of Init; Start checks it so a row that was never filled does not read
        /// chestData.
        /// </summary>
        private bool initialized;

        public LobbyManager lm
        {
			get {
                if (_lm == null) _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                return _lm;
            }
		}

        public void Init(ShopPanel shopPanel, ChestModel chestData)
        {
            this.shopPanel = shopPanel;
            this.chestData = chestData;
            image_icon.sprite = SpriteManager.Instance.GetSprite(chestData.payload.Icon);
            // Korean is used only when the preference is Korean and the Korean title is non-empty;
            // otherwise title and description both fall back to English.
            if (LanguageManager.Instance.GetLanguageTypeFromPref() == LanguageType.korean &&
                chestData.payload.Title.Korean != null && !chestData.payload.Title.Korean.Equals(string.Empty))
            {
                text_title.text = chestData.payload.Title.Korean;
                text_description.text = chestData.payload.Description.Korean;
            }
            else
            {
                text_title.text = chestData.payload.Title.English;
                text_description.text = chestData.payload.Description.English;
            }
            this.lc_title.UpdateFontSize();
            this.lc_title.UpdateFontType();
            this.lc_description.UpdateFontSize();
            this.lc_description.UpdateFontType();
            text_quantity.text = chestData.payload.Quantity.ToString();

            this.button_open.onClick.AddListener(() =>
            {
                // The overlay is shown before the request starts; the coroutine runs on this
                // component, so Unity stops it if this object is destroyed or deactivated.
                lm.lum.processingOverUI.ShowOverUIPanel(true);
                StartCoroutine(SyncManager.Instance.OpenGiftChest(PlayerManager.Instance.playerData.PlayerId, this.chestData.haveId));
            });

            this.button_delete.onClick.AddListener(() =>
            {
                lm.lum.processingOverUI.ShowOverUIPanel(true);
                StartCoroutine(SyncManager.Instance.DeleteGiftChest(PlayerManager.Instance.playerData.PlayerId, this.chestData.haveId));
            });

            // Statuses other than waiting and opened leave the buttons and timer as they are in
            // the prefab.
            if (chestData.chestStatus == ChestStatus.waiting)
            {
                button_open.gameObject.SetActive(true);
                button_delete.gameObject.SetActive(false);
                wrapper_remain.SetActive(true);
            }
            else if (chestData.chestStatus == ChestStatus.opened)
            {
                button_open.gameObject.SetActive(false);
                button_delete.gameObject.SetActive(true);
                wrapper_remain.SetActive(false);
            }

            this.initialized = true;
        }

        void Start()
        {
            if (initialized) UpdateListItem();
        }

        public void UpdateListItem()
        {
            // Remaining time is measured against the local clock, DateTime.Now.
            TimeSpan timeSpan = chestData.expireDateTime.Subtract(System.DateTime.Now);
            if (timeSpan.TotalSeconds > 0.0f)
            {
                // Over one hour, the label shows whole hours and the minute part, so 2 h 5 min 30
                // s reads as 2 hours 5 minutes. At one hour or less it shows total minutes and
                // seconds, such as 45 minutes 10 seconds.
                if (timeSpan.TotalHours > 1.0f)
                {
                    text_remain.text = ((int)timeSpan.TotalHours).ToString() + LanguageManager.Instance.GetTranslate("ui_hour") + " " + timeSpan.Minutes.ToString() + LanguageManager.Instance.GetTranslate("ui_minute");
                }
                else
                {
                    text_remain.text = ((int)timeSpan.TotalMinutes).ToString() + LanguageManager.Instance.GetTranslate("ui_minute") + " " + timeSpan.Seconds.ToString() + LanguageManager.Instance.GetTranslate("ui_second");
                }
                // Any running countdown is stopped first, so repeated calls leave only one
                // coroutine writing the label.
                if (timerCoroutine != null) StopCoroutine(timerCoroutine);
                timerCoroutine = StartCoroutine(UpdateRemainTime());
            }
            else
            {
                text_remain.text = "expired";
            }
            lc_remain.UpdateFontSize();
            lc_remain.UpdateFontType();
        }

        IEnumerator UpdateRemainTime()
        {
            TimeSpan timeSpan = chestData.expireDateTime.Subtract(System.DateTime.Now);
            // Seconds are truncated, so with under one second left the loop body never runs and
            // the label goes straight to expired.
            int remainSecond = (int)timeSpan.TotalSeconds;
            while (remainSecond > 0)
            {
                if (timeSpan.TotalHours > 1.0f)
                {
                    text_remain.text = ((int)timeSpan.TotalHours).ToString() + LanguageManager.Instance.GetTranslate("ui_hour") + " " + timeSpan.Minutes.ToString() + LanguageManager.Instance.GetTranslate("ui_minute");
                }
                else
                {
                    text_remain.text = ((int)timeSpan.TotalMinutes).ToString() + LanguageManager.Instance.GetTranslate("ui_minute") + " " + timeSpan.Seconds.ToString() + LanguageManager.Instance.GetTranslate("ui_second");
                }

                //wait for 1 second realtime.
                yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(1.0f));

                // The time is recomputed from the clock after each wait instead of being
                // decremented, so a late wakeup does not make the label drift.
                timeSpan = chestData.expireDateTime.Subtract(System.DateTime.Now);
                remainSecond = (int)timeSpan.TotalSeconds;
            }
            text_remain.text = "expired";
        }

    }
}
