using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    /// <summary>
    /// One item card in the unit info panel, in the inventory list or on an equipment slot,
    /// showing icon, upgrade level and quantity.
    /// </summary>
    public class ItemListItem : MonoBehaviour
    {
        ItemModel itemData;
        public UnitItem unitItem;

        public Button button;
        public Image image_icon;
        public Image image_active;
        public GameObject wrapper_itemlevel;
        public TextMeshProUGUI text_itemlevel;
        public GameObject wrapper_quantity;
        public TextMeshProUGUI text_quantity;

        public void Init(UnitInfoPanel unitInfoPanel, UnitItem unitItem, ItemModel itemData, ItemSlotType itemSlotType)
        {
            this.unitItem = unitItem;
            this.itemData = itemData;
            this.UpdateListItem();

            this.button.onClick.AddListener(() =>
            {
                unitInfoPanel.SelectItemListItem(this.unitItem, this.itemData, true);
                if (unitInfoPanel.lm.tm.isTutorialRunning)
                {
                    unitInfoPanel.lm.tm.SetItem4();
                }
            });
        }

        /// <summary>
        /// Level 1 is the base item, so the badge shows level minus one, as on the arena card;
        /// only stackable items show a quantity.
        /// </summary>
        public void UpdateListItem()
        {
            this.image_icon.sprite = SpriteManager.Instance.GetSprite(itemData.icon);

            this.wrapper_itemlevel.SetActive(unitItem.level > 1);
            this.text_itemlevel.text = "+" + (unitItem.level - 1).ToString();

            this.wrapper_quantity.SetActive(itemData.isStackable);
            this.text_quantity.text = unitItem.quantity.ToString();
        }

        public void SetActiveState(bool value)
        {
            this.image_active.enabled = value;
        }
    }
}
