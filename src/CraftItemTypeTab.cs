using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    /// <summary>
    /// Filter tab for one equipment type in the craft list; count is the number of craftable
    /// items of that type.
    /// </summary>
    public class CraftItemTypeTab : MonoBehaviour
    {
        public CraftPanel craftPanel;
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
                // A tab with nothing to craft ignores clicks, so an empty list is never built.
                if (this.count > 0)
                {
                    this.craftPanel.MakeCraftItemList(equipmentType);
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
