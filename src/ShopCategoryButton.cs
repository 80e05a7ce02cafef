/*
 * Marks a shop category tab as selected by showing or hiding its highlight image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class ShopCategoryButton : MonoBehaviour
    {
        public ShopItemType shopItemType;
        public Image image_active;

        public void SetActiveState(bool value)
        {
            image_active.enabled = value;
        }
    }
}
