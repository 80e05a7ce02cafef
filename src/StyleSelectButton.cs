/*
 * A selectable option in the hire panel. Each button is set in the inspector to one style category
 * and forwards a click to the matching Select method on HirePanel. It passes styleStringId for
 * unit type, start item, skin color and hair color, and styleIntegerId for hair, mustache and
 * cloth styles.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor {
    public class StyleSelectButton : MonoBehaviour
    {
        public HirePanel panel_hire;
        public Button button;
        public string styleStringId;
        public int styleIntegerId;
        public Color defaultColor;
        public Color activeColor;
        public StyleType styleType;

        private void Awake()
        {
            button.onClick.AddListener(() => {
                if(styleType == StyleType.unitType)
                {
                    // styleStringId must be an exact UnitType name, otherwise Enum.Parse throws
                    // ArgumentException.
                    panel_hire.SelectUnitType((UnitType)System.Enum.Parse(typeof(UnitType), styleStringId), true);
                }
                else if (styleType == StyleType.startItem)
                {
                    panel_hire.SelectStartItem(styleStringId, true);
                }
                else if (styleType == StyleType.skincolor)
                {
                    panel_hire.SelectSkinColor(styleStringId, true);
                }
                else if (styleType == StyleType.haircolor)
                {
                    panel_hire.SelectHairColor(styleStringId, true);
                }
                else if (styleType == StyleType.hairstyle)
                {
                    panel_hire.SelectHairStyle(styleIntegerId, true);
                }
                else if (styleType == StyleType.mustachestyle)
                {
                    panel_hire.SelectMustacheStyle(styleIntegerId, true);
                }
                else if (styleType == StyleType.clothstyle)
                {
                    panel_hire.SelectClothStyle(styleIntegerId, true);
                }
            });
        }
        /// <summary>
        /// Tints the Image on this same GameObject, fetching it with GetComponent on every call.
        /// </summary>
        public void SetButtonActive(bool value) {

            if(value)
            {
                gameObject.GetComponent<Image>().color = activeColor;
            }
            else
            {
                gameObject.GetComponent<Image>().color = defaultColor;
            }
        }


        void Update()
        {

        }




    }
}
