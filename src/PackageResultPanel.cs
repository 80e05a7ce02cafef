/*
 * Shows what a shop package purchase granted. OpenPackageResultPanel switches the lobby state to
 * shop_packageresult, makes the panel visible and rebuilds its rows from the ShopItemResponse, and
 * both buttons close it back to the shop state. Rows are collected as ItemResultListItem entries
 * in a fixed order: units, coins, gems, then items. Each entry becomes an instance of
 * packageResultPrefab, initialised through its CraftMaterial component. Visibility is handled by
 * the CanvasGroup alone, so the object stays active while hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class PackageResultPanel : MonoBehaviour
    {
        /// <summary>
        /// Found by tag on first access and cached; later reads reuse the stored reference.
        /// </summary>
        private LobbyManager _lm = null;
        public LobbyManager lm
        {
            get
            {
                if (_lm == null)
                {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }

        private LobbyUIManager _lum = null;
        public LobbyUIManager lum
        {
            get
            {
                if (_lum == null)
                {
                    _lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>();
                }
                return _lum;
            }
        }

        public CanvasGroup canvasGroup = null;
        public Button button_close = null;
        public Transform container_packageresult = null;
        public Transform packageResultPrefab = null;
        public Button button_confirm = null;

        private void Awake()
        {

            button_close.onClick.AddListener(() =>
            {
                ClosePackageResultPanel();
            });

            button_confirm.onClick.AddListener(() =>
            {
                ClosePackageResultPanel();
            });
        }

        public void OpenPackageResultPanel(ShopItemResponse shopItemResponse)
        {
            lm.lobbySceneState = LobbySceneState.shop_packageresult;
            SetPackageResultPanelActive(true);

            UpdatePackageResultPanel(shopItemResponse);
        }

        public void ClosePackageResultPanel()
        {
            lm.lobbySceneState = LobbySceneState.shop;
            SetPackageResultPanelActive(false);
        }

        /// <summary>
        /// Alpha and blocksRaycasts change together, so a hidden panel also stops catching clicks.
        /// </summary>
        private void SetPackageResultPanelActive(bool value)
        {
            if (value)
            {
                canvasGroup.alpha = 1f;
                canvasGroup.blocksRaycasts = true;
            }
            else
            {
                canvasGroup.alpha = 0f;
                canvasGroup.blocksRaycasts = false;
            }
        }

        private void UpdatePackageResultPanel(ShopItemResponse shopItemResponse)
        {
            Debug.Log("PackageResultPanel.UpdatePackageResultPanel()");
            // Counts are logged only for lists that are present; either list may be null.
            if (shopItemResponse.Items != null)
            {
                Debug.Log("shopItemResponse.Items.Count : " + shopItemResponse.Items.Count);
            }
            
            if (shopItemResponse.Units != null)
            {
                Debug.Log("shopItemResponse.Units.Count : " + shopItemResponse.Units.Count);
            }
            
            // Rows from a previous purchase are removed before the new list is built.
            DestroyChildGameObject(container_packageresult);

            List<ItemResultListItem> resultList = new List<ItemResultListItem>();

            if (shopItemResponse.Units != null && shopItemResponse.Units.Count > 0)
            {
                foreach (DDBUnit unit in shopItemResponse.Units)
                {
                    
                    // Each unit counts as one, so a response with two units gives two rows of
                    // quantity 1.
                    resultList.Add(new ItemResultListItem
                    (
                        icon: unit.Icon,
                        name: unit.Name,
                        quantity: 1.ToString()
                    ));
                }
            }

            // Coins and gems get a row only when their amount is non-zero.
            if (shopItemResponse.AddCoin != 0)
            {
                resultList.Add(new ItemResultListItem
                (
                    icon: "material_silvercoin",
                    name: "item_coin",
                    quantity: shopItemResponse.AddCoin.ToString()
                ));
            }

            if (shopItemResponse.AddGem != 0)
            {
                resultList.Add(new ItemResultListItem
                (
                    icon: "material_gem",
                    name: "item_gem",
                    quantity: shopItemResponse.AddGem.ToString()
                ));
            }

            if (shopItemResponse.Items != null && shopItemResponse.Items.Count > 0)
            {
                foreach (DDBItem item in shopItemResponse.Items)
                {
                    // The icon comes from the item repository, the name is a key built as item_
                    // plus the item id, and the quantity is the item's Difference value.
                    ItemModel itemData = RepositoryManager.Instance.GetItemData(item.ItemId);

                    resultList.Add(new ItemResultListItem
                    (
                        icon: itemData.icon,
                        name: "item_" + item.ItemId,
                        quantity: item.Difference.ToString()
                    ));
                }
            }

            foreach(ItemResultListItem itemResult in resultList)
            {
                Transform materialTransform = Instantiate<Transform>(packageResultPrefab);
                materialTransform.SetParent(container_packageresult);
                materialTransform.localScale = Vector3.one;
                // Vector2.zero widens to (0, 0, 0), which puts the row at the world origin after
                // it joins the container.
                materialTransform.position = Vector2.zero;
                CraftMaterial craftMaterial = materialTransform.GetComponent<CraftMaterial>();
                craftMaterial.InitCraftMaterial(itemResult);
            }
        }

        /// <summary>
        /// Children are copied into a list before destroying. Destroy takes effect at the end of
        /// the frame, so old rows still exist until then.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> childList = new List<GameObject>();
            foreach (Transform child in parent)
            {
                childList.Add(child.gameObject);
            }

            childList.ForEach(child => Destroy(child));
        }
    }
}
