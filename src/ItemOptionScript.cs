using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    /// <summary>
    /// One stat row of an item: the stat's icon and its value. Base options, the item's own stats,
    /// use the base colour; added options use the option colour.
    /// </summary>
    public class ItemOptionScript : MonoBehaviour
    {
        public Image image_icon;
        public TextMeshProUGUI text_value;
        public LanguageComponent lc_value;
        public Color color_baseoption;
        public Color color_addoption;

        public void InitItemOption(UnitProp unitProp, float value, bool isBaseOption = false)
        {
            InitItemOption("unitprop_" + unitProp, value.ToString("0.##"), isBaseOption);
        }

        /// <summary>
        /// The value is shown as given, so it may carry TextMeshPro colour tags.
        /// </summary>
        public void InitItemOption(UnitProp unitProp, string value, bool isBaseOption = false)
        {
            InitItemOption("unitprop_" + unitProp, value, isBaseOption);
        }

        /// <summary>
        /// The value is the option's value at its level.
        /// </summary>
        public void InitItemOption(ItemOptionSet itemOptionSet, bool isBaseOption = false)
        {
            ItemOption itemOption = RepositoryManager.Instance.GetItemOption(itemOptionSet.optionId);
            InitItemOption(itemOption.unitProp, Stats.GetOptionValue(itemOptionSet.optionId, itemOptionSet.level), isBaseOption);
        }

        /// <summary>
        /// An option not yet on an item shows its base value.
        /// </summary>
        public void InitItemOption(ItemOption itemOption, bool isBaseOption = false)
        {
            InitItemOption(itemOption.unitProp, itemOption.baseValue, isBaseOption);
        }

        public void InitItemOption(string icon, string value, bool isBaseOption = false)
        {
            image_icon.sprite = SpriteManager.Instance.GetSprite(icon);
            text_value.text = value;
            text_value.color = isBaseOption ? color_baseoption : color_addoption;
            lc_value.UpdateFontSize();
            lc_value.UpdateFontType();
        }
    }
}
