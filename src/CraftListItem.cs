/*
 * Fills one craft row from an equipment record and passes clicks on it to the given craft panel;
 * SetActiveState only shows or hides the highlight image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    /// <summary>
    /// One craftable equipment row in the craft panel, showing icon and name.
    /// </summary>
    public class CraftListItem : MonoBehaviour
    {
        public EquipmentModel itemData;

        public Button button;
        public Image image_icon;
        public Image image_active;
        public TextMeshProUGUI text_name;
        public LanguageComponent lc_name;

        public void InitCraftListItem(CraftPanel craftPanel, EquipmentModel itemData)
        {
            this.itemData = itemData;

            this.image_icon.sprite = SpriteManager.Instance.GetSprite(itemData.icon);
            // The name is looked up by the key "item_" plus the item id, the same key the material
            // rows use.
            this.text_name.text = LanguageManager.Instance.GetTranslate("item_" + itemData.itemId);
            // Applies the current language's size and font to the name text.
            this.lc_name.UpdateFontSize();
            this.lc_name.UpdateFontType();

            this.button.onClick.AddListener(() =>
            {
                craftPanel.SelectCraftListItem(this);
            });
        }

        public void SetActiveState(bool value)
        {
            this.image_active.enabled = value;
        }
    }
}
