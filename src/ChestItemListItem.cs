/*
 * Shows one shop chest offer with its translated name, icon and price; on click it asks
 * ShopPanel.ProcessShopItemBuy for one unit of it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class ChestItemListItem : MonoBehaviour
    {
        public Button button;

        public TextMeshProUGUI text_name;
        public LanguageComponent lc_name;

        public TextMeshProUGUI text_price;
        public Image image_currencytype;
        public Sprite sprite_coin;
        public Sprite sprite_gem;

        public Image image_icon;

        public void InitChestItemListItem(ShopPanel shopPanel, ShopItemModel shopItemData)
        {
            this.text_name.text = LanguageManager.Instance.GetTranslate("shopitem_" + shopItemData.shopItemId);
            this.lc_name.UpdateFontSize();
            this.lc_name.UpdateFontType();

            this.image_icon.sprite = SpriteManager.Instance.GetSprite(shopItemData.icon); ;

            // Only gem and coin prices are written; other currency types leave the price text and
            // currency sprite as set in the prefab. The price uses plain ToString, without the
            // thousands grouping used for buff items.
            if (shopItemData.currencyType == ShopItemCurrencyType.gem)
            {
                this.image_currencytype.sprite = this.sprite_gem;
                this.text_price.text = shopItemData.currencyValue.ToString();
            }
            else if (shopItemData.currencyType == ShopItemCurrencyType.coin)
            {
                this.image_currencytype.sprite = this.sprite_coin;
                this.text_price.text = shopItemData.currencyValue.ToString();
            }

            // The listener captures the shopPanel and shopItemData arguments, so this component
            // keeps no fields for them.
            this.button.onClick.AddListener(() =>
            {
                shopPanel.ProcessShopItemBuy(shopItemData, 1);
            });
        }
    }
}
