using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    /// <summary>
    /// Header row of one equipment subtype group in the craft list.
    /// </summary>
    public class CraftDivider : MonoBehaviour
    {
        public Image image_icon;
        public TextMeshProUGUI text_title;
        public LanguageComponent lc_title;

        /// <summary>
        /// Both arguments are a subtype name such as "sword": the title is its "ui_" translation,
        /// as in the craft detail panel, and the icon its "itemmask_" sprite, as on the unit card.
        /// </summary>
        public void InitCraftDivider(string title, string icon)
        {
            text_title.text = LanguageManager.Instance.GetTranslate("ui_" + title);
            lc_title.UpdateFontSize();
            lc_title.UpdateFontType();
            image_icon.sprite = SpriteManager.Instance.GetSprite("itemmask_" + icon);
        }
    }
}
