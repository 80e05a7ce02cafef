/*
 * Tab button of the unit info panel: a click hands this component to the panel's SelectTabButton,
 * and SetTabActive switches the tab image between the default and active sprite and color pairs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class UnitInfoTabButton : MonoBehaviour
    {
        public UnitInfoPanel panel_unitinfo;

        public Sprite sprite_default;
        public Sprite sprite_active;

        public Color color_default;
        public Color color_active;

        public Button button;
        public UnitInfoPanelState unitInfoPanelState;

        public Image image_tab;

        private void Awake()
        {
            this.button.onClick.AddListener(() =>
            {
                this.panel_unitinfo.SelectTabButton(this);
            });
        }

        public void SetTabActive(bool value)
        {
            this.image_tab.sprite = value ? this.sprite_active : this.sprite_default;
            this.image_tab.color = value ? this.color_active : this.color_default;
        }
    }
}
