/*
 * Shows one material in the shop list and lets the player set how many to buy with plus and minus
 * buttons of 1 and 10. Init stores the panel and the shop item, loads the material's icon and
 * translated name, and then refreshes the display. Every quantity change is clamped, sent to the
 * shop panel's basket and priced by the panel, so the basket and the displayed price follow the
 * current quantity.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class MaterialShopItemListItem : MonoBehaviour
    {
        #region Field

        private ShopPanel shopPanel;
        private ShopItemModel shopItemData;
        public int quantity;


        #endregion

        #region Properties

        public Image image_icon;
        public TextMeshProUGUI text_name;
        public LanguageComponent lc_name;
        public Button button_incquantity_1;
        public Button button_incquantity_10;
        public Button button_decquantity_1;
        public Button button_decquantity_10;
        public TextMeshProUGUI text_quantity;
        public TextMeshProUGUI text_price;
        public TextMeshProUGUI text_buycounter;

        #endregion

        #region Unity Method

        private void Awake()
        {
            button_incquantity_1.onClick.AddListener(() =>
            {
                UpdateBuyQuantity(1);
            });
            button_incquantity_10.onClick.AddListener(() =>
            {
                UpdateBuyQuantity(10);
            });
            button_decquantity_1.onClick.AddListener(() =>
            {                
                UpdateBuyQuantity(-1);
            });
            button_decquantity_10.onClick.AddListener(() =>
            {
                UpdateBuyQuantity(-10);
            });
        }

        #endregion

        #region Encapsulation Method

        /// <summary>
        /// This must run before any quantity button is pressed, because each update uses the
        /// shopPanel and shopItemData set here.
        /// </summary>
        public void InitMaterialShopItemListItem(ShopPanel shopPanel, ShopItemModel shopItemData, int quantity)
        {
            this.shopPanel = shopPanel;
            this.shopItemData = shopItemData;
            this.quantity = quantity;

            // The cast throws an InvalidCastException if the item stored under this ID is not a
            // MaterialModel.
            MaterialModel materialData = (MaterialModel)RepositoryManager.Instance.GetItemData(shopItemData.itemId);

            image_icon.sprite = SpriteManager.Instance.GetSprite(materialData.icon);
            // The translation key is "item_" followed by the item ID, so an item m01 is looked up
            // as "item_m01".
            text_name.text = LanguageManager.Instance.GetTranslate("item_" + materialData.itemId);

            lc_name.UpdateFontSize();
            lc_name.UpdateFontType();

            UpdateListItem();
        }

        public void UpdateListItem()
        {
            text_buycounter.gameObject.SetActive(SyncManager.Instance.isDevMode);
            text_buycounter.gameObject.SetActive(false);
            text_buycounter.text = "buy counter : " + PlayerManager.Instance.GetBuyCount(shopItemData.shopItemId);

            // A step of zero reapplies the clamp, sends the current quantity to the basket and
            // redraws the quantity and price.
            UpdateBuyQuantity(0);
        }

        private void UpdateBuyQuantity(int value)
        {
            // The quantity is clamped to 0..999. For example, 995 plus 10 gives 999, and 3 minus
            // 10 gives 0.
            quantity = Mathf.Clamp(quantity + value, 0, 999);
            shopPanel.UpdateBasketData(shopItemData.shopItemId, quantity);
            int price = shopPanel.GetMaterialBuyPrice(shopItemData.shopItemId, quantity);
            text_quantity.text = quantity.ToString();
            // The {0:n0} format adds group separators and no decimals, so 12500 shows as 12,500 in
            // cultures that group with commas.
            text_price.text = string.Format("{0:n0}", price);
        }

        #endregion
    }
}
