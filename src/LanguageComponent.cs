using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    /// <summary>
    /// Sits on a text object and applies the current language to it: the translation of key, and
    /// the language's font and size ratio.
    /// </summary>
    public class LanguageComponent : MonoBehaviour
    {
        /// <summary>
        /// Translation key; empty on texts whose content is set by code, which keep their text.
        /// </summary>
        public string key;

        /// <summary>
        /// The size the text has in English, taken from the text the first time a size is set.
        /// </summary>
        private float defaultFontSize;

        public void UpdateText()
        {
            if (!string.IsNullOrEmpty(key))
            {
                GetComponent<TextMeshProUGUI>().text = LanguageManager.Instance.GetTranslate(key);
            }
            UpdateFontSize();
            UpdateFontType();
        }

        public void UpdateFontSize()
        {
            UpdateFontSize(LanguageManager.Instance.GetLanguageTypeFromPref());
        }

        /// <summary>
        /// Korean and Japanese texts are drawn at their ratio of the English size.
        /// </summary>
        public void UpdateFontSize(LanguageType languageType)
        {
            float ratio = 1f;
            if (languageType == LanguageType.korean)
            {
                ratio = LanguageManager.Instance.koreanSizeRatio;
            }
            else if (languageType == LanguageType.japanese)
            {
                ratio = LanguageManager.Instance.japanaseSizeRatio;
            }

            TextMeshProUGUI tmpText = GetComponent<TextMeshProUGUI>();
            if (tmpText != null)
            {
                if (defaultFontSize == 0f) defaultFontSize = tmpText.fontSize;
                tmpText.fontSize = defaultFontSize * ratio;
            }
            else
            {
                Text text = GetComponent<Text>();
                if (defaultFontSize == 0f) defaultFontSize = text.fontSize;
                text.fontSize = Mathf.RoundToInt(defaultFontSize * ratio);
            }
        }

        public void UpdateFontType()
        {
            UpdateFontType(LanguageManager.Instance.GetLanguageTypeFromPref());
        }

        /// <summary>
        /// Only TextMeshPro texts change font; the language fonts are TextMeshPro font assets.
        /// </summary>
        public void UpdateFontType(LanguageType languageType)
        {
            TextMeshProUGUI tmpText = GetComponent<TextMeshProUGUI>();
            if (tmpText != null)
            {
                tmpText.font = LanguageManager.Instance.GetFont(languageType);
            }
        }
    }
}
