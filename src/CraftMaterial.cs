using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    /// <summary>
    /// One material row: icon, translated name and quantity. Used for craft costs, salvage and
    /// buy results, and chest and package rewards.
    /// </summary>
    public class CraftMaterial : MonoBehaviour
    {
        public Image image_icon;
        public TextMeshProUGUI text_name;
        public LanguageComponent lc_name;
        public TextMeshProUGUI text_quantity;

        /// <summary>
        /// Coin and gem are not in the item table; they use the same icons and names as the chest
        /// results.
        /// </summary>
        public void InitCraftMaterial(DDBMaterial material)
        {
            string icon;
            if (material.MaterialId.Equals("coin"))
            {
                icon = "material_silvercoin";
            }
            else if (material.MaterialId.Equals("gem"))
            {
                icon = "material_gem";
            }
            else
            {
                icon = RepositoryManager.Instance.GetItemData(material.MaterialId).icon;
            }
            InitCraftMaterial(new ItemResultListItem(icon, "item_" + material.MaterialId, material.Quantity.ToString()));
        }

        public void InitCraftMaterial(ItemResultListItem itemResult)
        {
            image_icon.sprite = SpriteManager.Instance.GetSprite(itemResult.icon);
            text_name.text = LanguageManager.Instance.GetTranslate(itemResult.name);
            lc_name.UpdateFontSize();
            lc_name.UpdateFontType();
            text_quantity.text = itemResult.quantity;
        }

        /// <summary>
        /// Shows held against needed, e.g. "3/5", in red while the player holds too few.
        /// </summary>
        public void InitCraftMaterial(MaterialSet materialSet, int heldQuantity)
        {
            ItemModel material = RepositoryManager.Instance.GetItemData(materialSet.materialId);
            InitCraftMaterial(new ItemResultListItem(material.icon, "item_" + materialSet.materialId, heldQuantity + "/" + materialSet.quantity));
            text_quantity.color = heldQuantity < materialSet.quantity ? Color.red : Color.white;
        }
    }
}
