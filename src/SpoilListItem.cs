/*
 * One row in the spoil list. The row's icon comes from the item's repository data through
 * SpriteManager, and UpdateQuantity later replaces the number shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class SpoilListItem : MonoBehaviour
    {
        public Image image_icon;
        public TextMeshProUGUI text_quantity;

        public void InitSpoilListItem (string itemId, int quantity)
        {
            ItemModel itemData = RepositoryManager.Instance.GetItemData(itemId);

            image_icon.sprite = SpriteManager.Instance.GetSprite(itemData.icon);
            UpdateQuantity(quantity);
        }

        public void UpdateQuantity (int value)
        {
            // The text is replaced, not added to, so callers pass the running total.
            text_quantity.text = value.ToString();
        }
    }
}
