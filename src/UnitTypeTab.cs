/*
 * Filter tab for one unit type: a click rebuilds the panel's unit list for unitType with an empty
 * second argument, and SetButtonActive tints the icon, name and count with the active or default
 * color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class UnitTypeTab : MonoBehaviour
    {
        public UnitInfoPanel unitInfoPanel;
        public UnitType unitType;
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
                // With a count of zero the click does nothing, so empty types never rebuild the
                // list.
                if (this.count > 0)
                {
                    this.unitInfoPanel.MakeUnitList(unitType, string.Empty);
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
