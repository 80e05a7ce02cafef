/*
 * Fills one package row in the shop from a ShopItemModel and wires its buy button to
 * ShopPanel.ProcessShopItemBuy with quantity 1. Through UpdateListItem, the package is shown as
 * buyable only while the player's buy count for it is zero. After a purchase, the button is
 * disabled and the price is replaced by a translated already-bought label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class PackageShopItemListItem : MonoBehaviour
    {
        private ShopPanel shopPanel = null;
        private ShopItemModel shopItemData = null;

        public TextMeshProUGUI text_name = null;
        public TextMeshProUGUI text_desc = null;
        public LanguageComponent lc_name = null;
        public LanguageComponent lc_desc = null;
        public TextMeshProUGUI text_unitname = null;
        public TextMeshProUGUI text_gemvalue = null;
        public TextMeshProUGUI text_price = null;
        public LanguageComponent lc_price = null;
        public Button button_buypackage = null;
        public Image image_buypackage = null;
        public Image image_icon = null;
        public TextMeshProUGUI text_buycounter = null;
        public GameObject updowneffect = null;

        public Color color_buyable = Color.white;
        public Color color_disable = Color.white;

        public void InitPackageShopItemListItem(ShopPanel shopPanel, ShopItemModel shopItemData)
        {
            this.shopPanel = shopPanel;
            this.shopItemData = shopItemData;

            // Name and description come from the translation keys shopitem_ and shopitem_desc_
            // followed by the shop item id, with fonts refreshed for the current language
            // afterwards.
            text_name.text = LanguageManager.Instance.GetTranslate("shopitem_" + shopItemData.shopItemId);
            lc_name.UpdateFontSize();
            lc_name.UpdateFontType();

            text_desc.text = LanguageManager.Instance.GetTranslate("shopitem_desc_" + shopItemData.shopItemId);
            lc_desc.UpdateFontSize();
            lc_desc.UpdateFontType();

            // The localized price string is always drawn with the English font size and type,
            // whatever the UI language.
            text_price.text = shopItemData.localizedPriceString;
            lc_price.UpdateFontSize(LanguageType.english);
            lc_price.UpdateFontType(LanguageType.english);

            text_unitname.text = shopItemData.itemId;
            text_gemvalue.text = shopItemData.shopItemValue.ToString();

            image_icon.sprite = SpriteManager.Instance.GetSprite(shopItemData.icon);

            // The lambda reads the shopItemData field when clicked and buys a single unit of it.
            button_buypackage.onClick.AddListener(() =>
            {
                this.shopPanel.ProcessShopItemBuy(this.shopItemData, 1);
            });

            UpdateListItem();
        }

        public void UpdateListItem()
        {
            text_buycounter.gameObject.SetActive(SyncManager.Instance.isDevMode);
            text_buycounter.gameObject.SetActive(false);
            text_buycounter.text = "buy counter : " + PlayerManager.Instance.GetBuyCount(shopItemData.shopItemId);

            // A buy count of 0 enables the button and the effect. Any other count, e.g. 1,
            // disables the button and switches the price to the ui_alreadybuy translation in the
            // current language's font.
            if (PlayerManager.Instance.GetBuyCount(shopItemData.shopItemId) == 0)
            {
                updowneffect.gameObject.SetActive(true);
                button_buypackage.interactable = true;
                image_buypackage.color = color_buyable;
            }
            else
            {
                updowneffect.gameObject.SetActive(false);
                button_buypackage.interactable = false;
                text_price.text = LanguageManager.Instance.GetTranslate("ui_alreadybuy");
                lc_price.UpdateFontSize();
                lc_price.UpdateFontType();
                image_buypackage.color = color_disable;
            }
        }
    }

}
