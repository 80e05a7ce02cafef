/*
 * Lists what opening a chest granted, both for reward chests from the chest screen and for gift
 * chests from the shop. Each Open overload records where it came from, switches the lobby to the
 * matching result state, shows the panel and rebuilds the rows; either button closes it and puts
 * the lobby back into the recorded state. Rows are built as ItemResultListItem values, coin and
 * gem first and then items, and each one is rendered by a CraftMaterial on a prefab instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class ChestResultPanel : MonoBehaviour
    {
        private LobbyManager _lm;
        /// <summary>
        /// Both managers are looked up by tag on first use and cached, so each tag must exist in
        /// the scene.
        /// </summary>
        public LobbyManager lm
        {
            get
            {
                if(_lm == null)
                {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }

        private LobbyUIManager _lum;
        public LobbyUIManager lum
        {
            get
            {
                if(_lum == null)
                {
                    _lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>();
                }
                return _lum;
            }
        }

        public CanvasGroup canvasGroup;
        public Button button_close;

        public Transform container_chestresult;
        public Transform chestResultPrefab;
        public Button button_confirm;

        /// <summary>
        /// State restored on close: chest after a reward result, shop after a gift result.
        /// </summary>
        public LobbySceneState from;

        void Awake()
        {
            button_close.onClick.AddListener( () => { CloseChestResultPanel(); } );
            button_confirm.onClick.AddListener( () => { CloseChestResultPanel(); } );
        }

        public void OpenChestResultPanel(OpenRewardChestResponse orcr)
        {
            from = LobbySceneState.chest;

            lm.lobbySceneState = LobbySceneState.chest_rewardresult;
            SetChestResultPanelActive(true);

            UpdateChestResultPanel(orcr);
        }

        public void OpenChestResultPanel(OpenGiftChestResponse ogcr)
        {
            from = LobbySceneState.shop;

            lm.lobbySceneState = LobbySceneState.shop_giftresult;
            SetChestResultPanelActive(true);

            UpdateChestResultPanel(ogcr);
        }

        public void CloseChestResultPanel()
        {
            lm.lobbySceneState = from;
            SetChestResultPanelActive(false);
        }

        private void SetChestResultPanelActive(bool value)
        {
            if(value)
            {
                canvasGroup.alpha = 1;
                canvasGroup.blocksRaycasts = true;
            }
            else
            {
                canvasGroup.alpha = 0;
                canvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Coin and gem rows appear only for non-zero amounts, and a reward chest adds at most one
        /// consumable row, always with quantity 1. Example: AddCoin 50, AddGem 0 and one consumable
        /// give two rows, coin then the item.
        /// </summary>
        private void UpdateChestResultPanel(OpenRewardChestResponse orcr)
        {
            DestroyChildGameObject(container_chestresult);

            List<ItemResultListItem> resultItemList = new List<ItemResultListItem>();

            // Step 1. Make predefined items
            if(orcr.AddCoin != 0)
            {
                resultItemList.Add(new ItemResultListItem("material_silvercoin", "item_coin", orcr.AddCoin.ToString()));
            }
            if(orcr.AddGem != 0)
            {
                resultItemList.Add(new ItemResultListItem("material_gem", "item_gem", orcr.AddGem.ToString()));
            }
            
            // Step 2. Make item within RewardChest.
            if(orcr.Consumable != null)
            {
                ItemModel item = RepositoryManager.Instance.GetItemData(orcr.Consumable.ItemId);
                // The name key is item_ plus the item id, the same pattern as item_coin and
                // item_gem.
                resultItemList.Add(new ItemResultListItem(item.icon, "item_" + item.itemId, 1.ToString()));
            }
            
            // Step 3. Instantiate ChestResult.
            foreach(ItemResultListItem item2 in resultItemList)
            {
                Transform chestResult = Instantiate(chestResultPrefab);
                chestResult.SetParent(container_chestresult);
                chestResult.localScale = Vector3.one;
                chestResult.position = Vector2.zero;
                
                CraftMaterial script = chestResult.GetComponent<CraftMaterial>();
                script.InitCraftMaterial(item2);
            }
        }

        /// <summary>
        /// Unlike the reward version, each item in the gift chest payload becomes a row with its
        /// own quantity, so Chest, Payload and Content must all be present.
        /// </summary>
        private void UpdateChestResultPanel(OpenGiftChestResponse ogcr)
        {
            DestroyChildGameObject(container_chestresult);

            List<ItemResultListItem> resultItemList = new List<ItemResultListItem>();

            // Step 1. Make predefined items
            if(ogcr.AddCoin != 0)
            {
                resultItemList.Add(new ItemResultListItem("material_silvercoin", "item_coin", ogcr.AddCoin.ToString()));
            }
            if(ogcr.AddGem != 0)
            {
                resultItemList.Add(new ItemResultListItem("material_gem", "item_gem", ogcr.AddGem.ToString()));
            }
            
            // Step 2. Make item within RewardChest.
            foreach(DDBItemSet ddbItemSet in ogcr.Chest.Payload.Content.Item)
            {
                ItemModel item = RepositoryManager.Instance.GetItemData(ddbItemSet.ItemId);
                resultItemList.Add(new ItemResultListItem(item.icon, "item_" + ddbItemSet.ItemId, ddbItemSet.Quantity.ToString()));
            }

            // Step 3. Instantiate ChestResult.
            foreach(ItemResultListItem item in resultItemList)
            {
                Transform chestResult = Instantiate(chestResultPrefab);
                chestResult.SetParent(container_chestresult);
                chestResult.localScale = Vector3.one;
                chestResult.position = Vector2.zero;
                
                CraftMaterial script = chestResult.GetComponent<CraftMaterial>();
                script.InitCraftMaterial(item);
            }
        }

        /// <summary>
        /// Same list-then-destroy teardown as in ChestPanel; the old rows disappear at the end of
        /// the frame.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> children = new List<GameObject>();
            foreach(Transform child in parent)
            {
                children.Add(child.gameObject);
            }

            children.ForEach(child => Destroy(child));
        }
    }

    /// <summary>
    /// Row data handed to CraftMaterial.InitCraftMaterial: an icon name, a name key and the
    /// quantity already formatted as text.
    /// </summary>
    public class ItemResultListItem
    {
        public string icon;
        public string name;
        public string quantity;

        public ItemResultListItem(string icon, string name, string quantity)
        {
            this.icon = icon;
            this.name = name;
            this.quantity = quantity;
        }
    }
}
