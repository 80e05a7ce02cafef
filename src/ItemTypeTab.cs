using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    /// <summary>
    /// Filter tab for one item type (and equipment type) in the item list; count is the number of
    /// items it lists.
    /// </summary>
    public class ItemTypeTab : MonoBehaviour
    {
        public UnitInfoPanel unitInfoPanel;
        public ItemType itemType;
        public EquipmentType equipmentType;
        public Button button;
        public Image image_icon;
        public TextMeshProUGUI text_name;
        public TextMeshProUGUI text_count;
        public int count;
        public Color color_default;
        public Color color_active;

        void Awake()
        {
            this.button.onClick.AddListener(() =>
            {
                // A tab with no items ignores clicks, so an empty list is never built.
                if (this.count > 0)
                {
                    this.unitInfoPanel.MakeItemList(itemType, equipmentType);
                    if (this.unitInfoPanel.lm.tm.isTutorialRunning)
                    {
                        this.unitInfoPanel.lm.tm.SetItem3();
                    }
                }
            });
        }

        public void SetButtonActive(bool value)
        {
            this.image_icon.color = value ? this.color_active : this.color_default;
            this.text_name.color = value ? this.color_active : this.color_default;
            this.text_count.color = value ? this.color_active : this.color_default;
        }
    }
}
