/*
 * Shows one timed buff offer in the shop list: its translated name and description, durations,
 * price, and how long the player's current buff of that kind still runs. InitBuffShopItemListItem
 * fills the fixed parts and checks affordability once. It also wires two purchase paths, one
 * paying currency and one after a rewarded ad; both show the panel's processing overlay and start
 * SyncManager.Instance.BuyBuff as a coroutine on this object. UpdateListItem refreshes the
 * remaining-time text and the ad button. While a buff is active it runs a single UpdateRemainTime
 * coroutine, which ticks each second and flags the owning ShopPanel when the buff runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Advertisements;

namespace EllaLor
{
    public class BuffShopItemListItem : MonoBehaviour
    {
        private ShopPanel shopPanel;
        private ShopItemModel shopItemData;
        /// <summary>
        /// Handle of the running countdown, kept so UpdateListItem can stop it before starting
        /// another, leaving at most one countdown per item.
        /// </summary>
        private Coroutine timerCoroutine;
        public Image image_icon;
        public TextMeshProUGUI text_name;
        public TextMeshProUGUI text_desc;
        public LanguageComponent lc_name;
        public LanguageComponent lc_desc;

        public TextMeshProUGUI text_duration;
        public TextMeshProUGUI text_duration2;
        public LanguageComponent lc_duration;
        public LanguageComponent lc_duration2;
        public TextMeshProUGUI text_remain;
        public LanguageComponent lc_remain;
        public Button button_buybycurrency;
        public Button button_buybyad;
        public Image image_buybycurrency;
        public Image image_buybyad;
        public TextMeshProUGUI text_currencyvalue;
        public Image image_currencytype;
        public Sprite sprite_gem;
        public Sprite sprite_coin;
        public Color color_buyable;
        public Color color_disable;

        /// <summary>
        /// Set at the end of Init; Start refreshes only if Init has already run, so an item
        /// initialised after Start gets no refresh from Start.
        /// </summary>
        private bool initialized = false;

        public TextMeshProUGUI text_buycounter;
        public Image image_remain;
        public Color color_default;
        public Color color_activated;

        public void InitBuffShopItemListItem(ShopPanel shopPanel, ShopItemModel shopItemData)
        {
            this.shopPanel = shopPanel;
            this.shopItemData = shopItemData;
            
            this.text_name.text = LanguageManager.Instance.GetTranslate("shopitem_" + this.shopItemData.shopItemId);
            this.lc_name.UpdateFontSize();
            this.lc_name.UpdateFontType();

            this.text_desc.text = LanguageManager.Instance.GetTranslate("shopitem_desc_" + this.shopItemData.shopItemId);
            this.lc_desc.UpdateFontSize();
            this.lc_desc.UpdateFontType();

            // shopItemValue and shopItemValue2 are shown as whole minutes by integer division by
            // 60, so 1800 shows 30 and 90 shows 1.
            this.text_duration.text = (this.shopItemData.shopItemValue / 60).ToString() + LanguageManager.Instance.GetTranslate("ui_minute");
            this.text_duration2.text = (this.shopItemData.shopItemValue2 / 60).ToString() + LanguageManager.Instance.GetTranslate("ui_minute");

            this.lc_duration.UpdateFontSize();
            this.lc_duration.UpdateFontType();
            this.lc_duration2.UpdateFontSize();
            this.lc_duration2.UpdateFontType();

            this.image_icon.sprite = SpriteManager.Instance.GetSprite(shopItemData.icon); ;

            // The n0 format groups thousands and drops decimals, e.g. 12500 becomes 12,500 in a
            // culture that uses commas.
            this.text_currencyvalue.text = string.Format("{0:n0}", shopItemData.currencyValue);
            // Affordability is judged once here against the gem or coin balance; e.g. with 100
            // gems and a price of 120 the button is not interactable, greyed, and the price is
            // red. It is not rechecked when the balance changes unless this runs again.
            if (this.shopItemData.currencyType == ShopItemCurrencyType.gem)
            {
                this.image_currencytype.sprite = this.sprite_gem;
                this.button_buybycurrency.interactable = PlayerManager.Instance.totalGemValue >= this.shopItemData.currencyValue;
                this.image_buybycurrency.color = PlayerManager.Instance.totalGemValue >= this.shopItemData.currencyValue ? this.color_buyable : this.color_disable;
                this.text_currencyvalue.color = PlayerManager.Instance.totalGemValue >= this.shopItemData.currencyValue ? Color.white : Color.red;
            }
            else if (this.shopItemData.currencyType == ShopItemCurrencyType.coin)
            {
                this.image_currencytype.sprite = this.sprite_coin;
                this.button_buybycurrency.interactable = PlayerManager.Instance.coin >= this.shopItemData.currencyValue;
                this.image_buybycurrency.color = PlayerManager.Instance.coin >= this.shopItemData.currencyValue ? this.color_buyable : this.color_disable;
                this.text_currencyvalue.color = PlayerManager.Instance.coin >= this.shopItemData.currencyValue ? Color.white : Color.red;
            }

            // Ad-priced items match neither branch above: the currency button is hidden and the
            // first duration label shows shopItemValue2 in minutes without the unit suffix.
            if (this.shopItemData.currencyType == ShopItemCurrencyType.ad)
            {
                this.button_buybycurrency.gameObject.SetActive(false);
                this.text_duration.text = (this.shopItemData.shopItemValue2 / 60).ToString();
            }

            // The listeners capture this item; the currency path passes false to BuyBuff, while
            // the ad path passes true from the ad callback once the ad finishes.
            this.button_buybycurrency.onClick.AddListener(() =>
            {
                shopPanel.lm.lum.processingOverUI.ShowOverUIPanel(true);
                StartCoroutine(SyncManager.Instance.BuyBuff(this.shopItemData.shopItemId, false));
            });

            // The overlay shown here is hidden again by GetBuffWithAdCallBack when the ad is
            // skipped or fails; the placement name passed to AdManager is getBuff.
            this.button_buybyad.onClick.AddListener(() =>
            {
                shopPanel.lm.lum.processingOverUI.ShowOverUIPanel(true);
                var options = new ShowOptions {resultCallback = GetBuffWithAdCallBack};
                AdManager.Instance.ShowAd(options, "getBuff");
            });

            this.initialized = true;
        }

        private void Start()
        {
            if (this.initialized)
            {
                this.UpdateListItem();
            }
        }

        /// <summary>
        /// Receives the Unity Ads show result: only Finished grants the buff, by calling BuyBuff
        /// with true; Skipped and Failed just hide the processing overlay, and the Finished case
        /// does not hide it here.
        /// </summary>
        void GetBuffWithAdCallBack(UnityEngine.Advertisements.ShowResult result)
        {
            switch (result)
            {
                case ShowResult.Finished:
                    Debug.Log(this.shopItemData.shopItemId);
                    StartCoroutine(SyncManager.Instance.BuyBuff(this.shopItemData.shopItemId, true));
                    break;
                case ShowResult.Skipped:
                    this.shopPanel.lm.lum.processingOverUI.HideOverUIPanel(false);
                    break;
                case ShowResult.Failed:
                    this.shopPanel.lm.lum.processingOverUI.HideOverUIPanel(false);
                    break;
            }
        }

        /// <summary>
        /// Recomputes the remaining time from the stored expiry and DateTime.Now rather than from a
        /// counter; the buy counter label is visible only in dev mode.
        /// </summary>
        public void UpdateListItem()
        {
            this.text_buycounter.gameObject.SetActive(SyncManager.Instance.isDevMode);
            this.text_buycounter.text = "buy counter : " + PlayerManager.Instance.GetBuyCount(this.shopItemData.shopItemId);

            System.TimeSpan timeSpan = PlayerManager.Instance.GetBuffExpireTime(this.shopItemData.shopItemId).Subtract(System.DateTime.Now);
            if (timeSpan.TotalSeconds > 0)
            {
                this.image_remain.color = this.color_activated;
                // Above one hour it shows whole hours plus minutes, e.g. 2h05m gives 2 hours 5
                // minutes. At one hour or less it shows total minutes plus seconds, so exactly
                // 1h00m gives 60 minutes 0 seconds and 59m30s gives 59 minutes 30 seconds.
                if (timeSpan.TotalHours > 1)
                {
                    this.text_remain.text = ((int)timeSpan.TotalHours).ToString() + LanguageManager.Instance.GetTranslate("ui_hour") + " " + timeSpan.Minutes.ToString() + LanguageManager.Instance.GetTranslate("ui_minute");
                }
                else
                {
                    this.text_remain.text = ((int) timeSpan.TotalMinutes).ToString() +
                                            LanguageManager.Instance.GetTranslate("ui_minute") + " " +
                                            timeSpan.Seconds.ToString() +
                                            LanguageManager.Instance.GetTranslate("ui_second");
                }

                // Stopping the previous countdown keeps repeated refreshes from stacking
                // coroutines that write the same label.
                if (this.timerCoroutine != null)
                {
                    this.StopCoroutine(this.timerCoroutine);
                }

                this.timerCoroutine = this.StartCoroutine(this.UpdateRemainTime());
            }
            else
            {
                this.text_remain.text = LanguageManager.Instance.GetTranslate("ui_nobuff");
                this.image_remain.color = this.color_default;
            }

            this.lc_remain.UpdateFontSize();
            this.lc_remain.UpdateFontType();


            // The ad button state comes from Advertisement.IsReady at refresh time only.
            this.button_buybyad.interactable = Advertisement.IsReady();

            this.image_buybyad.color = Advertisement.IsReady() ? this.color_buyable : this.color_disable;
        }

        /// <summary>
        /// Countdown loop: it writes the label, waits one second through
        /// CoroutineUtilities.WaitForRealTime, then rereads the expiry, so a renewed or extended
        /// buff is picked up.
        /// </summary>
        private IEnumerator UpdateRemainTime()
        {
            System.TimeSpan timeSpan = PlayerManager.Instance.GetBuffExpireTime(this.shopItemData.shopItemId).Subtract(System.DateTime.Now);
            // The cast truncates, so with 0.9 seconds left remainSecond is 0 and the loop ends; if
            // the buff has already lapsed, the loop body never runs.
            int remainSecond = (int)timeSpan.TotalSeconds;
            while (remainSecond > 0)
            {
                if (timeSpan.TotalHours > 1)
                {
                    this.text_remain.text = ((int)timeSpan.TotalHours).ToString() + LanguageManager.Instance.GetTranslate("ui_hour") + " " + timeSpan.Minutes.ToString() + LanguageManager.Instance.GetTranslate("ui_minute");
                }
                else
                {
                    this.text_remain.text = ((int)timeSpan.TotalMinutes).ToString() + LanguageManager.Instance.GetTranslate("ui_minute") + " " + timeSpan.Seconds.ToString() + LanguageManager.Instance.GetTranslate("ui_second");
                }
                yield return StartCoroutine(CoroutineUtilities.WaitForRealTime(1));
                
                timeSpan = PlayerManager.Instance.GetBuffExpireTime(this.shopItemData.shopItemId).Subtract(System.DateTime.Now);
                remainSecond = (int)timeSpan.TotalSeconds;
            }

            // Tells the owning ShopPanel that this buff ran out, then resets the label and
            // highlight the same way UpdateListItem does when there is no buff.
            this.shopPanel.buffStatusIsChanged = true;

            this.text_remain.text = LanguageManager.Instance.GetTranslate("ui_nobuff");
            this.image_remain.color = this.color_default;
            this.lc_remain.UpdateFontSize();
            this.lc_remain.UpdateFontType();
        }
    }
}
