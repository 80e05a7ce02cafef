/*
 * Shows a placeholder tile for a dock slot that holds no unit: an empty slot, one locked until a
 * player level, or one locked until purchase. InitDockSlotListItem sets the icon, background and
 * translated message for that status. It then binds a click that shows a matching toast and clears
 * the dock selection through PlayDockPanel.SelectDockListItem(null).
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace EllaLor
{
    public class PlayDockSlotListItem : MonoBehaviour
    {
        public TextMeshProUGUI text_message;
        public LanguageComponent lc_message;
        public Button button;
        public Image image_bg;
        public Image image_icon;
        public Sprite sprite_locked;
        public Sprite sprite_unlocked;

        public int slotIndex;

        public Image image_active;
        public Color color_disable;

        public GameObject wrapper_cost;
        public TextMeshProUGUI text_cost;

        public void InitDockSlotListItem(PlayDockPanel dockPanel, UnitInfoPanel unitInfoPanel, int slotIndex, SlotStatus slotStatus)
        {
            // The cost display is hidden for every status.
            this.slotIndex = slotIndex;
            this.wrapper_cost.SetActive(false);

            this.image_icon.enabled = true;
            if(slotStatus == SlotStatus.unlock)
            {
                this.image_icon.sprite = sprite_unlocked;
                this.text_message.text = LanguageManager.Instance.GetTranslate("ui_empty");
            }
            else if(slotStatus == SlotStatus.locked_level)
            {
                // Only level-locked slots dim the background; the purchase-locked branch leaves
                // the icon sprite and background as they were.
                this.image_icon.sprite = sprite_locked;
                this.image_bg.color = color_disable;
                // Slots 0 and 1 show levels 1 and 2. From slot 2 the level rises by 4 per slot: 5,
                // 9, 13, 17, 21, 25. Indexes past 7 keep the previous text.
                if (slotIndex == 0)
                {
                    this.text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + (slotIndex + 1).ToString();
                }
                else if (slotIndex == 1)
                {
                    this.text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + (slotIndex + 1).ToString();
                }
                else if (slotIndex == 2)
                {
                    this.text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + (5).ToString();
                }
                else if (slotIndex == 3)
                {
                    this.text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + (9).ToString();
                }
                else if (slotIndex == 4)
                {
                    this.text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + (13).ToString();
                }
                else if (slotIndex == 5)
                {
                    this.text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + (17).ToString();
                }
                else if (slotIndex == 6)
                {
                    this.text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + (21).ToString();
                }
                else if (slotIndex == 7)
                {
                    this.text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + (25).ToString();
                }
            }
            else if(slotStatus == SlotStatus.locked_purchase)
            {
                this.text_message.text = LanguageManager.Instance.GetTranslate("ui_needpurchase");
            }

            // Reapplies the language's font size and type after the text change.
            this.lc_message.UpdateFontSize();
            this.lc_message.UpdateFontType();

            // The listener captures slotStatus and dockPanel. Each call adds another listener, so
            // one init per tile gives one toast per click; PlayDockPanel.Init instantiates a fresh
            // tile for every slot.
            this.button.onClick.AddListener(() =>
            {
                if (slotStatus == SlotStatus.unlock)
                {
                    dockPanel.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_slotempty"), ToastType.info);
                    dockPanel.SelectDockListItem(null);
                }
                else if (slotStatus == SlotStatus.locked_level)
                {
                    dockPanel.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_slotlock"), ToastType.info);
                    dockPanel.SelectDockListItem(null);
                }
                else if (slotStatus == SlotStatus.locked_purchase)
                {
                    dockPanel.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_buylock"), ToastType.info);
                    dockPanel.SelectDockListItem(null);
                }
            });
        }
        /// <summary>
        /// Toggles the highlight image and sets its tint.
        /// </summary>
        public void SetActiveState(bool value, Color color)
        {
            this.image_active.enabled = value;
            this.image_active.color = color;
        }
    }
}
