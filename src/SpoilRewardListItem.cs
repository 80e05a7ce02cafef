/*
 * Fills one reward row from a MaterialModel. It shows a translated material-type label, a
 * translated item name followed by " : +" and the added amount, and the material's icon. After
 * each text changes, its LanguageComponent refreshes the font size and type.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class SpoilRewardListItem : MonoBehaviour
    {
        public TextMeshProUGUI text_spoiltype;
        public LanguageComponent lc_spoiltype;
        public Image image_icon;
        public TextMeshProUGUI text_namequantity;
        public LanguageComponent lc_namequantity;

        public void Init (MaterialModel materialData, int addQuantity)
        {
            text_spoiltype.text = LanguageManager.Instance.GetTranslate("ui_materialtype_" + materialData.materialType);
            lc_spoiltype.UpdateFontSize();
            lc_spoiltype.UpdateFontType();

            // The translation key is "item_" plus itemId, e.g. addQuantity 3 appends " : +3".
            text_namequantity.text = LanguageManager.Instance.GetTranslate("item_" + materialData.itemId) + " : +" + addQuantity;
            lc_namequantity.UpdateFontSize();
            lc_namequantity.UpdateFontType();

            image_icon.sprite = SpriteManager.Instance.GetSprite(materialData.icon);
        }
    }
}
