/*
 * Fills one row of a shop list from a ShopItemModel and keeps it in step with the player's
 * balances. InitShopItemListItem sets the icon, name and description, wires the button to ask the
 * owning ShopPanel to buy one unit, then calls UpdateListItem. UpdateListItem can run again later
 * to redraw quantity and price and to enable the button only when the player's gems or coins cover
 * the cost.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class ShopItemListItem : MonoBehaviour
    {
        private ShopPanel shopPanel;
        private ShopItemModel shopItemData;

        public Button button;
        public TextMeshProUGUI text_name;
        public LanguageComponent lc_name;
        public TextMeshProUGUI text_price;
        public TextMeshProUGUI text_quantity;
        public TextMeshProUGUI text_desc;
        public Image image_currencytype;
        public Sprite sprite_gem;
        public Sprite sprite_coin;
        public Image image_icon;
        public Color color_orangegem;
        public GameObject wrapper_ad;

        public TextMeshProUGUI text_buycounter;

        /// <summary>
        /// Call once per row: each call adds another click listener to the button.
        /// </summary>
        public void InitShopItemListItem(ShopPanel shopPanel, ShopItemModel shopItemData)
        {
            this.shopPanel = shopPanel;
            this.shopItemData = shopItemData;

            // Material items take their icon from the MaterialModel that the repository returns
            // for itemId, and their translation key is built from that itemId; other types use the
            // shop item's own icon and shopItemId.
            if (shopItemData.shopItemType == ShopItemType.material){
                MaterialModel materialModel = (MaterialModel)RepositoryManager.Instance.GetItemData(shopItemData.itemId);

                image_icon.sprite = SpriteManager.Instance.GetSprite(materialModel.icon);
                text_name.text = LanguageManager.Instance.GetTranslate("item_" + materialModel.itemId);
            }else{
                image_icon.sprite = SpriteManager.Instance.GetSprite(shopItemData.icon);
                text_name.text = LanguageManager.Instance.GetTranslate("shopitem_" + shopItemData.shopItemId);
            }

            text_desc.text = shopItemData.description;

            lc_name.UpdateFontSize();
            lc_name.UpdateFontType();

            button.onClick.AddListener(delegate {
                // The closure captures the passed item, and the purchase quantity is fixed at 1.
                shopPanel.ProcessShopItemBuy(shopItemData, 1);
            });

            UpdateListItem();
        }

        public void UpdateListItem()
        {
            text_buycounter.gameObject.SetActive(SyncManager.Instance.isDevMode);
            text_buycounter.gameObject.SetActive(false);
            text_buycounter.text = "buy counter : " + PlayerManager.Instance.GetBuyCount(shopItemData.shopItemId);
            // The "n0" format adds group separators and drops decimals, so 12500 shows as "12,500"
            // under an en-US culture.
            text_quantity.text = string.Format("{0:n0}", shopItemData.shopItemValue);

            wrapper_ad.SetActive(false);

            if (shopItemData.shopItemType == ShopItemType.gem){
                text_quantity.color = color_orangegem;
            }else if (shopItemData.shopItemType == ShopItemType.material){
                int materialQuantity = RepositoryManager.Instance.GetPlayerMaterialQuantity(shopItemData.itemId);
                // For materials the player's owned amount is appended in smaller text, so a pack
                // of 5 with 12 owned shows "5 (12)".
                text_quantity.text += "<size=20> (" + materialQuantity.ToString() + ")</size>";
            }

            if (shopItemData.currencyType == ShopItemCurrencyType.gem)
            {
                image_currencytype.sprite = sprite_gem;
                text_price.text = string.Format("{0:n0}", shopItemData.currencyValue);
                // A balance equal to the price is enough; with 100 gems and a price of 150 the
                // button is disabled and the price is drawn in red.
                button.interactable = (PlayerManager.Instance.totalGemValue >= shopItemData.currencyValue) ? true : false;
                text_price.color = (PlayerManager.Instance.totalGemValue >= shopItemData.currencyValue) ? Color.white : Color.red;
            }
            else if (shopItemData.currencyType == ShopItemCurrencyType.coin)
            {
                image_currencytype.sprite = sprite_coin;
                text_price.text = string.Format("{0:n0}", shopItemData.currencyValue);
                button.interactable = (PlayerManager.Instance.coin >= shopItemData.currencyValue) ? true : false;
                text_price.color = (PlayerManager.Instance.coin >= shopItemData.currencyValue) ? Color.white : Color.red;
            }
            else if (shopItemData.currencyType == ShopItemCurrencyType.cash)
            {
                // Cash items show the localized price string with no currency icon, and this
                // branch leaves button.interactable unchanged.
                image_currencytype.gameObject.SetActive(false);
                text_price.text = shopItemData.localizedPriceString;
            }
        }
    }
}
