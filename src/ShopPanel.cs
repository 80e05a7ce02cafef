/*
 * Drives the lobby shop screen. It switches between tab panels for gems and coins, materials,
 * buffs, gifts and packages, and rebuilds a tab's rows from RepositoryManager data each time that
 * tab is shown. Purchases go out through SyncManager coroutines while a blocking overlay is shown.
 * The success and fail callbacks hide the overlay, fold the server response into PlayerManager and
 * RepositoryManager, update the lobby currency UI and the affected tab, then open a result panel.
 * The material tab keeps a basket of ShopItemSet entries, shared with whoever opened the shop, and
 * its client-side price gates the buy button. lobbySceneState stays in step with the screen: shop
 * while open, shop_buyresult while the result popup shows, root after closing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

namespace EllaLor
{
    public class ShopPanel : MonoBehaviour
    {
        private LobbyManager _lm;
        private UIManager _uim;
        /// <summary>
        /// Finds the object tagged "LobbyManager" on first access and caches its component. If no
        /// object has that tag, the lookup yields null and GetComponent throws, so the tagged
        /// object must exist before any handler here runs.
        /// </summary>
        public LobbyManager lm { get { if (_lm == null) _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); return _lm; } }
        public UIManager uim { get { if (_uim == null) _uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>(); return _uim; } }

        /// <summary>
        /// The panel is shown and hidden only through this group's alpha and raycast blocking,
        /// never by deactivating the GameObject. Awake's listeners and coroutines started on this
        /// component therefore keep running while the panel is hidden.
        /// </summary>
        public CanvasGroup canvasGroup;
        public Transform transform_panelbody;
        public Button button_close;
        public Button button_craft;

        public Animator animator;

        [Header("Category Buttons")]
        public ShopCategoryButton[] categories;

        [Header("Chest, Gem, Coin")]
        public GameObject panel_gemlist;
        public Button button_gem;
        public Button button_coin;
        public ScrollRect scrollrect_gemlist;
        public Transform container_gemlist;
        public Transform prefab_shopitem;
        /// <summary>
        /// Coin rows have their own container but sit inside the gem tab panel and its scroll view;
        /// the coin tab only scrolls that shared view further down.
        /// </summary>
        public Transform container_coinlist;

        [Header("Material")]
        public GameObject panel_materiallist;
        public Button button_material;
        public ScrollRect scrollrect_materiallist;
        public Transform container_materiallist;
        public Transform prefab_shopitem_material;
        public TextMeshProUGUI text_materialprice;
        public TextMeshProUGUI text_summary;
        public LanguageComponent lc_summary;
        public Button button_buymaterial;
        public Image image_buymaterial;
        public Color color_buyable;
        /// <summary>
        /// Swapped onto image_buymaterial by CalculateTotalMaterialBuyPrice to show whether the
        /// current basket can be bought.
        /// </summary>
        public Color color_disable;

        [Header("Gift")]
        public GameObject panel_giftlist;
        public Button button_gift;
        public ScrollRect scrollrect_giftlist;
        public Transform container_giftlist;
        public Transform prefab_shopitem_gift;
        /// <summary>
        /// Shown instead of container_giftlist when the gift chest list is empty.
        /// </summary>
        public GameObject noItemPanel;

        [Header("Buff")]
        public bool buffStatusIsChanged;
        public GameObject panel_bufflist;
        public Button button_buff;
        public ScrollRect scrollrect_bufflist;
        public Transform container_bufflist;
        public Transform prefab_shopitem_buff;

        [Header("Package")]
        public GameObject panel_packagelist;
        public Button button_package;
        public ScrollRect scrollrect_packagelist;
        public Transform container_packagelist;
        public Transform prefab_shopitem_package;

        [Header("Buy Result")]
        public Transform transform_buyresultbody;
        public Button button_confirmbuyresult;
        public Button button_closebuyresult;
        public Transform container_buyresult;
        public ScrollRect scrollrect_buyresult;
        public Transform buyResultlPrefab;

        [Header("Resources")]
        public TextMeshProUGUI text_coin;
        public TextMeshProUGUI text_purplegem;
        public TextMeshProUGUI text_orangegem;

        [Header("Chest Result Panel")]
        public ChestResultPanel panel_giftresult;

        [Header("Package Result Panel")]
        public PackageResultPanel panel_packageresult;
        
        /// <summary>
        /// Item id passed back to the craft panel by button_craft. It is set only when the shop
        /// opens on the material tab with a non-null basket, and it is reset only by the close
        /// button.
        /// </summary>
        private String craftItemId;
        /// <summary>
        /// Material purchase basket, one entry per shop item id. UpdateBasketData indexes the
        /// entries in a Dictionary, so ids must be unique. After OpenShopPanel this field holds the
        /// caller's own list object, so quantity edits made here are visible to the caller.
        /// CloseShopPanel and a successful material purchase set it to null.
        /// </summary>
        private List<ShopItemSet> basket = new List<ShopItemSet>();

        /// <summary>
        /// Row components of the last built gem, coin, material and buff tabs, cleared and refilled
        /// by the matching Make*List method; the gift and package tabs keep no such list.
        /// </summary>
        public List<ShopItemListItem> gemListItems = new List<ShopItemListItem>();
        public List<ShopItemListItem> coinListItems = new List<ShopItemListItem>();
        public List<MaterialShopItemListItem> materialListItems = new List<MaterialShopItemListItem>();
        public List<BuffShopItemListItem> buffListItems = new List<BuffShopItemListItem>();
        
        /// <summary>
        /// Registers every button listener once. The lambdas capture this panel, so each click
        /// reads fields such as basket and craftItemId as they are at click time.
        /// </summary>
        private void Awake()
        {
            this.button_close.onClick.AddListener(() => {

                // This is the only place craftItemId is reset; CloseShopPanel on its own leaves it
                // set.
                this.craftItemId = null;
                this.CloseShopPanel();

                if (lm.tm.isTutorialRunning == true)
                {
                    lm.tm.Battle1();
                }

            });

            this.button_gem.onClick.AddListener(() => {
                
                // Gem and coin rows are both rebuilt because they share panel_gemlist. The gem and
                // coin buttons differ only in the highlighted category and the scroll offset.
                this.MakeGemList();
                this.MakeCoinList();

                this.SetCategoryButtonActive(ShopItemType.gem);
                this.SetAllTapPanelInactive();
                this.panel_gemlist.SetActive(true);
                this.MoveGemListPosition(0.0f);

            });

            this.button_coin.onClick.AddListener(() => {

                this.MakeGemList();
                this.MakeCoinList();

                this.SetCategoryButtonActive(ShopItemType.coin);
                this.SetAllTapPanelInactive();
                this.panel_gemlist.SetActive(true);
                // Moves the shared content to y 303 so the coin rows below the gem rows are in
                // view; the gem button uses 0.
                this.MoveGemListPosition(303.0f);

            });

            this.button_material.onClick.AddListener(() => {

                // Rows are rebuilt from the current basket, so quantities already chosen reappear.
                // Unlike OpenShopPanel, this path leaves the price, summary and buy button as last
                // computed.
                this.MakeMaterialList(this.basket);
                
                this.SetCategoryButtonActive(ShopItemType.material);
                this.SetAllTapPanelInactive();
                this.panel_materiallist.SetActive(true);
                this.MoveMaterialListPosition(0.0f);
                
            });


            this.button_buff.onClick.AddListener(() => {

                this.MakeBuffList();

                this.SetCategoryButtonActive(ShopItemType.buff);
                this.SetAllTapPanelInactive();
                this.panel_bufflist.SetActive(true);
                this.MoveBuffListPosition(0.0f);

            });

            this.button_gift.onClick.AddListener(() => {

                this.MakeGiftList();

                this.SetCategoryButtonActive(ShopItemType.gift);
                this.SetAllTapPanelInactive();
                this.panel_giftlist.SetActive(true);
                this.MoveGiftListPosition(0.0f);

            });


            this.button_package.onClick.AddListener(() => {

                this.MakePackageList();

                this.SetCategoryButtonActive(ShopItemType.package);
                this.SetAllTapPanelInactive();
                this.panel_packagelist.SetActive(true);
                this.MovePackageListPosition(0.0f);

            });

            // The close and confirm buttons of the result popup do the same thing: hide the popup
            // and restore the shop state.
            this.button_closebuyresult.onClick.AddListener(() =>
            {

                this.CloseBuyResultPanel();

            });

            this.button_confirmbuyresult.onClick.AddListener(() =>
            {

                this.CloseBuyResultPanel();

            });

            this.button_buymaterial.onClick.AddListener(() =>
            {

                // The overlay is shown before the request starts. In this class it is hidden again
                // only in the buy success and fail callbacks.
                this.lm.lum.processingOverUI.ShowOverUIPanel(true);
                // The basket list is passed as it stands, together with a null first argument.
                StartCoroutine(SyncManager.Instance.BuyMaterial(null, this.basket));
                
            });

            this.button_craft.onClick.AddListener(() =>
            {

                // CloseShopPanel does not touch craftItemId, so reading it right after closing
                // still gives the id the shop was opened with.
                this.CloseShopPanel();
                this.lm.lum.panel_craft.OpenCraftPanel(this.craftItemId);

            });

        }

        /// <summary>
        /// Hides every tab panel. Callers then activate the one tab they want, so only that tab is
        /// visible afterwards.
        /// </summary>
        public void SetAllTapPanelInactive()
        {
            this.panel_gemlist.SetActive(false);
            this.panel_materiallist.SetActive(false);
            this.panel_bufflist.SetActive(false);
            this.panel_giftlist.SetActive(false);
            this.panel_packagelist.SetActive(false);
        }

        // package탭 활성 (프리셋에서 쓰는 아이템을 구매하는 뷰를 위해 이용)
        public void OpenShopPanel()
        {
            // Opens the package tab with no basket and no craft id, so the craft button is hidden
            // and any earlier basket is dropped.
            this.OpenShopPanel(ShopItemType.package);
        }
        
        // 원하는 탭 활성
        public void OpenShopPanel(ShopItemType shopItemType, List<ShopItemSet> basket = null, string craftItemId = null)
        {
            // craft panel에서 구동된 shop panel인지 식별(재료 구매 끝나고 돌아가기 위함)
            if (shopItemType == ShopItemType.material && basket != null)
            {
                this.craftItemId = craftItemId;
            }
            // Visibility follows the craftItemId argument, not the field. Opening on another tab
            // hides the button even if the field still holds an earlier id.
            this.button_craft.gameObject.SetActive(craftItemId == null ? false : true);

            // 패널에서 쓰이는 상태 설정
            this.lm.lobbySceneState = LobbySceneState.shop;
            // Replaces any earlier basket with the argument, so a call without a basket sets it to
            // null.
            this.basket = basket;

            this.SetShopPanelActive(true);
            this.SetCategoryButtonActive(shopItemType);
            this.SetAllTapPanelInactive();

            if (shopItemType == ShopItemType.gem || shopItemType == ShopItemType.coin)
            {
                this.panel_gemlist.SetActive(true);
                this.MakeGemList();
                this.MakeCoinList();
                // Both gem and coin open at offset 0 here, unlike the coin button, which scrolls
                // to 303.
                this.MoveGemListPosition(0.0f);
            }
            else if (shopItemType == ShopItemType.material)
            {
                this.panel_materiallist.SetActive(true);
                this.MakeMaterialList(basket);
                // Unlike the material tab button, this path refreshes the price, summary and buy
                // button for the supplied basket. For example, 3 units of an item with catalog
                // value 50 show a price of 300.
                this.CalculateTotalMaterialBuyPrice();
                this.MoveMaterialListPosition(0.0f);
            }
            else if (shopItemType == ShopItemType.buff)
            {
                this.panel_bufflist.SetActive(true);
                this.MakeBuffList();
                this.MoveBuffListPosition(0.0f);
            }
            else if (shopItemType == ShopItemType.gift)
            {
                this.panel_giftlist.SetActive(true);
                this.MakeGiftList();
                this.MoveGiftListPosition(0.0f);
            }
            else if (shopItemType == ShopItemType.package)
            {
                this.panel_packagelist.SetActive(true);
                this.MakePackageList();
                this.MovePackageListPosition(0.0f);
            }
        }

        /// <summary>
        /// Returns the lobby to its root state and hides the panel; transform_buyresultbody is left
        /// as it is.
        /// </summary>
        public void CloseShopPanel()
        {
            this.lm.lobbySceneState = LobbySceneState.root;

            this.SetShopPanelActive(false);
            // Because the basket is dropped, the next time the material tab is opened with its
            // button every row starts at 0.
            this.basket = null;
        }

        private void SetShopPanelActive(bool value)
        {
            if (value == true)
            {
                // Alpha and blocksRaycasts change together, so a hidden panel neither shows nor
                // catches clicks meant for the lobby behind it.
                this.canvasGroup.alpha = 1.0f;
                this.canvasGroup.blocksRaycasts = true;
            }
            else
            {
                this.canvasGroup.alpha = 0.0f;
                this.canvasGroup.blocksRaycasts = false;
            }
        }

        private void MoveGemListPosition(float positionY)
        {
            // Sets the content's anchored y directly; 0 is the starting offset, and the coin
            // button passes 303 to reach the coin rows.
            this.scrollrect_gemlist.content.anchoredPosition = new Vector2(0.0f, positionY);
        }

        private void MoveMaterialListPosition(float positionY)
        {
            this.scrollrect_materiallist.content.anchoredPosition = new Vector2(0.0f, positionY);
        }

        public void MoveBuffListPosition(float positionY)
        {
            this.scrollrect_bufflist.content.anchoredPosition = new Vector2(0.0f, positionY);
        }

        private void MoveGiftListPosition(float positionY)
        {
            this.scrollrect_giftlist.content.anchoredPosition = new Vector2(0.0f, positionY);
        }

        private void MovePackageListPosition(float positionY)
        {
            this.scrollrect_packagelist.content.anchoredPosition = new Vector2(0.0f, positionY);
        }

        private void MakeGemList()
        {
            // Old rows are destroyed and the tracking list cleared before rebuilding, so repeated
            // tab switches do not stack duplicate rows. Destroy only takes effect at the end of
            // the frame, so the old children are still in the container while new ones are added.
            this.DestroyChildGameObject(this.container_gemlist);
            this.gemListItems.Clear();

            List<ShopItemModel> shopItemList = RepositoryManager.Instance.GetShopItemList(ShopItemType.gem);

            foreach (var shopItem in shopItemList)
            {
                Transform transform_shopitem = Instantiate(this.prefab_shopitem);
                // SetParent keeps the world position by default, which can leave an odd scale or
                // offset under the container. Resetting local scale to one and local position to
                // zero afterwards normalises every new row.
                transform_shopitem.SetParent(this.container_gemlist);
                transform_shopitem.localScale = Vector3.one;
                transform_shopitem.localPosition = new Vector2(0.0f, 0.0f);

                ShopItemListItem shopItemListItem = transform_shopitem.GetComponent<ShopItemListItem>();
                // Each row receives this panel and its shop item model.
                shopItemListItem.InitShopItemListItem(this, shopItem);

                this.gemListItems.Add(shopItemListItem);
            }
        }

        private void MakeCoinList()
        {
            this.DestroyChildGameObject(this.container_coinlist);
            this.coinListItems.Clear();

            List<ShopItemModel> shopItemList = RepositoryManager.Instance.GetShopItemList(ShopItemType.coin);

            foreach (var shopItem in shopItemList)
            {
                // Coin rows reuse the gem row prefab and its ShopItemListItem component.
                Transform transform_shopitem = Instantiate(this.prefab_shopitem);
                transform_shopitem.SetParent(this.container_coinlist);
                transform_shopitem.localScale = Vector3.one;
                transform_shopitem.localPosition = new Vector2(0.0f, 0.0f);

                ShopItemListItem shopItemListItem = transform_shopitem.GetComponent<ShopItemListItem>();
                shopItemListItem.InitShopItemListItem(this, shopItem);

                this.coinListItems.Add(shopItemListItem);
            }
        }

        private void MakeMaterialList(List<ShopItemSet> basket)
        {
            this.DestroyChildGameObject(this.container_materiallist);
            this.materialListItems.Clear();

            List<ShopItemModel> shopItemList = RepositoryManager.Instance.GetShopItemList(ShopItemType.material);

            foreach (var shopItem in shopItemList)
            {
                Transform transform_materiallistitem = Instantiate(this.prefab_shopitem_material);
                transform_materiallistitem.SetParent(this.container_materiallist);
                transform_materiallistitem.localScale = Vector3.one;
                transform_materiallistitem.localPosition = new Vector2(0.0f, 0.0f);

                MaterialShopItemListItem materialShopItemListItem = transform_materiallistitem.GetComponent<MaterialShopItemListItem>();
                // Starting quantity for the row is the basket quantity for the same shop item id,
                // or 0 if there is none; if several entries match, the last one wins. For example,
                // a basket of {mat_a, 3} gives the mat_a row 3 and every other row 0.
                int quantity = 0;
                
                // A null or empty basket skips the lookup, so every row starts at 0.
                if(basket != null && basket.Count > 0)
                {
                    foreach(var basketItem in basket)
                    {
                        if(shopItem.shopItemId.Equals(basketItem.ShopItemId))
                        {
                            quantity = basketItem.Quantity;
                        }
                    }
                }

                materialShopItemListItem.InitMaterialShopItemListItem(this, shopItem, quantity);

                this.materialListItems.Add(materialShopItemListItem);
            }
        }

        public void MakeBuffList()
        {
            this.DestroyChildGameObject(this.container_bufflist);
            this.buffListItems.Clear();

            List<ShopItemModel> shopItemList = RepositoryManager.Instance.GetShopItemList(ShopItemType.buff);

            foreach (var shopItem in shopItemList)
            {
                Transform transform_bufflistitem = Instantiate(this.prefab_shopitem_buff);
                transform_bufflistitem.SetParent(this.container_bufflist);
                transform_bufflistitem.localScale = Vector3.one;
                transform_bufflistitem.localPosition = new Vector2(0.0f, 0.0f);

                BuffShopItemListItem buffShopItemListItem = transform_bufflistitem.GetComponent<BuffShopItemListItem>();
                buffShopItemListItem.InitBuffShopItemListItem(this, shopItem);

                this.buffListItems.Add(buffShopItemListItem);
            }
        }

        private void MakeGiftList()
        {
            this.DestroyChildGameObject(this.container_giftlist);
            
            List<ChestModel> giftchestList = RepositoryManager.Instance.giftChestList;

            // creationDate의 내림차순으로 정렬
            giftchestList.Sort((a, b) => b.creationDateTime.CompareTo(a.creationDateTime));

            // Gift rows are not kept in a list; each row gets this panel and its chest model.
            foreach (var ShopItem in giftchestList)
            {
                Transform transform_giftlistitem = Instantiate(this.prefab_shopitem_gift);
                transform_giftlistitem.SetParent(this.container_giftlist);
                transform_giftlistitem.localScale = Vector3.one;
                transform_giftlistitem.localPosition = new Vector2(0.0f, 0.0f);

                GiftChestListItem giftchestListItem = transform_giftlistitem.GetComponent<GiftChestListItem>();
                giftchestListItem.Init(this, ShopItem);

            }

            // An empty chest list shows noItemPanel and hides the container; one or more chests do
            // the reverse.
            if(giftchestList.Count > 0)
            {
                this.noItemPanel.SetActive(false);
                this.container_giftlist.gameObject.SetActive(true);
            }
            else
            {
                this.noItemPanel.SetActive(true);
                this.container_giftlist.gameObject.SetActive(false);
            }
        }

        private void MakePackageList()
        {
            // Package rows are rebuilt from the package catalog each time, with no tracking list.
            this.DestroyChildGameObject(this.container_packagelist);

            List<ShopItemModel> shopItemList = RepositoryManager.Instance.GetShopItemList(ShopItemType.package);

            foreach (var shopItem in shopItemList)
            {
                Transform transform_packagelistitem = Instantiate(this.prefab_shopitem_package);
                transform_packagelistitem.SetParent(this.container_packagelist);
                transform_packagelistitem.localScale = Vector3.one;
                transform_packagelistitem.localPosition = new Vector2(0.0f, 0.0f);

                PackageShopItemListItem packageShopItemListItem = transform_packagelistitem.GetComponent<PackageShopItemListItem>();
                packageShopItemListItem.InitPackageShopItemListItem(this, shopItem);
            }
        }

        private void UpdateMaterialList()
        {
            foreach(var materialListItem in this.materialListItems)
            {
                materialListItem.UpdateListItem();
            }
        }

        public void SelectShopItemListItem()
        {

        }

        public void UpdateShopItemDetail()
        {

        }

        /// <summary>
        /// Shows the overlay, then routes by item type. Gem and package purchases send a
        /// transaction whose reply goes to BuyGemHelper or BuyPackageHelper. Coin purchases call
        /// BuyCoin with only the id, so Quantity is not used on that path.
        /// </summary>
        public void ProcessShopItemBuy(ShopItemModel shopItemData, int Quantity)
        {
            this.lm.lum.processingOverUI.ShowOverUIPanel(true);

            if (shopItemData.shopItemType == ShopItemType.gem)
            {
                List<ShopItemSet> set = new List<ShopItemSet>();
                // The request carries a one-entry set with the chosen id and quantity, plus the
                // player id, the same id again, a false flag and the sync token.
                set.Add(new ShopItemSet(shopItemData.shopItemId, Quantity));
                ShopItemRequest transactionRequest = new ShopItemRequest(PlayerManager.Instance.playerData.PlayerId, shopItemData.shopItemId, set, false, SyncManager.Instance.awsToken);
                // Serialized with Unity's JsonUtility; the helpers later read the transaction's
                // Refer text back into ShopItemRequest with Newtonsoft's JsonConvert.
                var jsonString = JsonUtility.ToJson(transactionRequest);
                StartCoroutine(SyncManager.Instance.GetTransaction("BUYGEM", jsonString, BuyGemHelper));
            }
            else if (shopItemData.shopItemType == ShopItemType.package)
            {
                List<ShopItemSet> set = new List<ShopItemSet>();
                set.Add(new ShopItemSet(shopItemData.shopItemId, Quantity));
                ShopItemRequest transactionRequest = new ShopItemRequest(PlayerManager.Instance.playerData.PlayerId, shopItemData.shopItemId, set, false, SyncManager.Instance.awsToken);
                var jsonString = JsonUtility.ToJson(transactionRequest);
                StartCoroutine(SyncManager.Instance.GetTransaction("BUYPACKAGE", jsonString, BuyPackageHelper));
            }
            else if (shopItemData.shopItemType == ShopItemType.coin)
            {
                StartCoroutine(SyncManager.Instance.BuyCoin(shopItemData.shopItemId));
            }
            else if (shopItemData.shopItemType == ShopItemType.material)
            {
            }
        }

        public void BuyGemHelper(DDBTransaction transaction)
        {
            // Hands the transaction to PurchaseManager: HistoryId is passed as the transaction id,
            // and the item id is recovered from the Refer JSON. Ids other than gem_a to gem_f
            // match no branch, and nothing further happens here.
            string transactionId = transaction.HistoryId;
            ShopItemRequest itemRequest = JsonConvert.DeserializeObject<ShopItemRequest>(transaction.Refer);
            string shopItemId = itemRequest.ShopItemId;

            if (shopItemId == "gem_a") { PurchaseManager.Instance.BuyGemA(transactionId); }
            else if (shopItemId == "gem_b") { PurchaseManager.Instance.BuyGemB(transactionId); }
            else if (shopItemId == "gem_c") { PurchaseManager.Instance.BuyGemC(transactionId); }
            else if (shopItemId == "gem_d") { PurchaseManager.Instance.BuyGemD(transactionId); }
            else if (shopItemId == "gem_e") { PurchaseManager.Instance.BuyGemE(transactionId); }
            else if (shopItemId == "gem_f") { PurchaseManager.Instance.BuyGemF(transactionId); }
        }

        public void BuyPackageHelper(DDBTransaction transaction)
        {
            string transactionId = transaction.HistoryId;
            ShopItemRequest itemRequest = JsonConvert.DeserializeObject<ShopItemRequest>(transaction.Refer);
            string shopItemId = itemRequest.ShopItemId;

            // Same pattern as BuyGemHelper for the four package ids; any other id is ignored.
            if (shopItemId == "package_a") { PurchaseManager.Instance.BuyPackageA(transactionId); }
            else if (shopItemId == "package_b") { PurchaseManager.Instance.BuyPackageB(transactionId); }
            else if (shopItemId == "package_c") { PurchaseManager.Instance.BuyPackageC(transactionId); }
            else if (shopItemId == "package_test_a") { PurchaseManager.Instance.BuyPackageTestA(transactionId); }
        }

        public void OnShopItemBuySuccess(APIResponse response)
        {
            // Applies a purchase in a fixed order: units, then items, then the player record, then
            // the currency UI, then the tab refresh and the closing panel chosen by response.code.
            SoundManager.Instance.Play("success");

            this.lm.lum.processingOverUI.HideOverUIPanel(true);

            ShopItemResponse buyResponse = JsonConvert.DeserializeObject<ShopItemResponse>(response.record);

            // response에 Unit 데이터가 있는 경우
            if (buyResponse.Units != null && buyResponse.Units.Count > 0)
            {
                // Each unit is added to the repository and then read back by UnitId, so
                // PlayerManager receives the repository's UnitModel for that unit.
                foreach (DDBUnit jsonUnitData in buyResponse.Units)
                {
                    // add unit to repository
                    RepositoryManager.Instance.AddUnit(jsonUnitData);

                    // add unit to player data dictionary
                    UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(jsonUnitData.UnitId);
                    PlayerManager.Instance.AddPlayerUnitOp(unitData);
                }
            }
            
            // response에 Item 데이터가 있는 경우
            if (buyResponse.Items != null && buyResponse.Items.Count > 0)
            {
                // Items whose ItemType is not material, consumable or equipment are skipped.
                foreach (DDBItem jsonItemData in buyResponse.Items)
                {
                    // ITEMTYPE: material
                    if (jsonItemData.ItemType.Equals("material"))
                    {
                        // add to player material data
                        PlayerManager.Instance.AddMaterial(jsonItemData.ItemId, jsonItemData.Difference, jsonItemData.HaveId);
                    }
                    // ITEMTYPE: consumable
                    else if (jsonItemData.ItemType.Equals("consumable"))
                    {
                        // add to player consumable data
                        PlayerManager.Instance.AddConsumable(jsonItemData.ItemId, jsonItemData.Difference, jsonItemData.HaveId);
                    }
                    // ITEMTYPE: equipment
                    else if (jsonItemData.ItemType.Equals("equipment"))
                    {
                        // give item to player
                        string haveId = PlayerManager.Instance.GiveItemToPlayer(jsonItemData.HaveId, jsonItemData.ItemId, 1, string.Empty, jsonItemData.CreationDateTime);

                        // 갑옷타입의 아이템이면 유닛에 장착
                        if (jsonItemData.UnitId != null)
                        {
                            // The stored item is found by the haveId that GiveItemToPlayer
                            // returned. It is cloned, cast to UnitItem, given its owner unit and
                            // slot, and written back under the same haveId. The cast requires that
                            // equipment arriving with a UnitId is stored as a UnitItem.
                            UnitItem unitItem = (UnitItem)RepositoryManager.Instance.GetPlayerItemByHaveId(haveId).Clone();
                            unitItem.ownerId = jsonItemData.UnitId;
                            unitItem.slotIndex = jsonItemData.SlotIndex;

                            RepositoryManager.Instance.UpdatePlayerItemByHaveId(unitItem.haveId, unitItem);
                        }
                    }
                }
            }

            // SetPlayerData replaces the player record and returns the change. Buff data and the
            // buy counter are then refreshed from playerData, so these calls must come after it to
            // see the new values.
            PlayerDelta delta = PlayerManager.Instance.SetPlayerData(buyResponse.Player);
            PlayerManager.Instance.UpdateBuffData(PlayerManager.Instance.playerData.Buff);
            PlayerManager.Instance.UpdateBuyCounter(PlayerManager.Instance.playerData.BuyCounter);

            // lobby UI 반영
            if (delta.Coin != 0)
            {
                // Only non-zero deltas update the lobby. For example, a coin delta of -300 with
                // both gem deltas at 0 updates only the coin display.
                this.lm.lum.UpdateCoinUI(delta.Coin, true);
            }

            if (delta.PurpleGem != 0 || delta.OrangeGem != 0)
            {
                this.lm.lum.UpdateGemUI(delta.PurpleGem, delta.OrangeGem, true);
            }

            // shop 안에는 보석상자, 구매한 보석, 구매한 아이템이 리스트로 나뉘어져 있다
            // 재료아이템, 버프와 같이 누적하여 바로 쓰이는 아이템은 구매해서 해당 재료창에 출력되어야 한다.
            // 보석, 아이템을 구매하면 shop 안의 gift 탭에서 해당 선물 보석상자, 선물 아이템이 오픈되어 클릭해서 재화의 증가를 확인할 수 있다.

            if(response.code.Equals("BUYMATERIALSUCCESS"))
            {
                // Clearing the basket and rebuilding the tab resets every row to 0, empties the
                // summary and disables the buy button.
                this.basket = null;
                this.MakeMaterialList(this.basket);
                this.MoveMaterialListPosition(0.0f);
                this.CalculateTotalMaterialBuyPrice();
            }
            else if (response.code.Equals("BUYBUFFSUCCESS"))
            {
                this.buffStatusIsChanged = true;
                // The buff rows and the lobby buff buttons are rebuilt after the buff data was
                // refreshed above, so they show the new state.
                this.MakeBuffList();
                this.MoveBuffListPosition(0.0f);
                // button all update
                this.lm.lum.UpdateBuffButton();
            }
            else if(response.code.Equals("BUYPACKAGESUCCESS"))
            {
                this.MakePackageList();
                this.MovePackageListPosition(0.0f);
            }

            // The second branch chooses the closing step. Buff purchases open no result panel and
            // turn on auto spell for buff_autospell. Packages open the package result panel. Every
            // other code, material included, opens the buy result panel.
            if(response.code.Equals("BUYBUFFSUCCESS"))
            {
                // buy auto spell
                if (buyResponse.ShopItemId.Equals("buff_autospell"))
                {
                    GameManager.Instance.SetAutoSpell(true);
                }
            }
            else if (response.code.Equals("BUYPACKAGESUCCESS"))
            {
                this.panel_packageresult.OpenPackageResultPanel(buyResponse);
            }
            else
            {
                // buyresult panel
                this.OpenBuyResultPanel(buyResponse);
            }
        }

        public void OnShopItemBuyFail(APIResponse response)
        {
            // Both overloads hide the overlay and open the error panel; one passes the API
            // response and the other a plain message.
            this.lm.lum.processingOverUI.HideOverUIPanel(true);

            this.lm.lum.panel_error.OpenErrorPanel();
            this.lm.lum.panel_error.SetErrorMessage(response);
        }

        public void OnShopItemBuyFail(string message)
        {
            this.lm.lum.processingOverUI.HideOverUIPanel(true);

            this.lm.lum.panel_error.OpenErrorPanel();
            this.lm.lum.panel_error.SetErrorMessage(message);
        }

        public void OpenBuyResultPanel(ShopItemResponse shopItemResponse)
        {
            // Marks the popup as open; CloseBuyResultPanel sets the state back to shop.
            this.lm.lobbySceneState = LobbySceneState.shop_buyresult;

            this.DestroyChildGameObject(this.container_buyresult);

            // Adds one row each for a non-zero AddCoin and AddGem, then one row per material item;
            // other item types get no row. For example, AddCoin 500, AddGem 0 and two material
            // items give three rows.
            if (shopItemResponse.AddCoin != 0)
            {
                Transform transform_buyresultitem = Instantiate(this.buyResultlPrefab);
                transform_buyresultitem.SetParent(this.container_buyresult);
                transform_buyresultitem.localScale = Vector3.one;
                transform_buyresultitem.position = new Vector2(0.0f, 0.0f);
                CraftMaterial buyResult = transform_buyresultitem.GetComponent<CraftMaterial>();
                buyResult.InitCraftMaterial(new DDBMaterial( null , "coin", shopItemResponse.AddCoin));
            }

            if (shopItemResponse.AddGem != 0)
            {
                Transform transform_buyresultitem = Instantiate(this.buyResultlPrefab);
                transform_buyresultitem.SetParent(this.container_buyresult);
                transform_buyresultitem.localScale = Vector3.one;
                transform_buyresultitem.position = new Vector2(0.0f, 0.0f);
                CraftMaterial buyResult = transform_buyresultitem.GetComponent<CraftMaterial>();
                buyResult.InitCraftMaterial(new DDBMaterial( null ,"gem", shopItemResponse.AddGem));
            }

            if(shopItemResponse.Items != null && shopItemResponse.Items.Count > 0)
            {
                foreach(DDBItem itemData in shopItemResponse.Items)
                {
                    if (itemData.ItemType.Equals("material"))
                    {
                        Transform transform_buyresultitem = Instantiate(this.buyResultlPrefab);
                        transform_buyresultitem.SetParent(this.container_buyresult);
                        transform_buyresultitem.localScale = Vector3.one;
                        transform_buyresultitem.position = new Vector2(0.0f, 0.0f);
                        CraftMaterial buyResult = transform_buyresultitem.GetComponent<CraftMaterial>();
                        ItemModel material = RepositoryManager.Instance.GetItemData(itemData.ItemId);
                        // Material rows show the item icon, the translation key "item_" plus the
                        // item id, and Difference as text.
                        ItemResultListItem result = new ItemResultListItem(material.icon, "item_" + itemData.ItemId, itemData.Difference.ToString());
                        buyResult.InitCraftMaterial(result);
                    }
                }
            }

            // A normalized position of 1 is the top, so the popup opens scrolled to its first row.
            this.scrollrect_buyresult.verticalNormalizedPosition = 1.0f;
            this.transform_buyresultbody.gameObject.SetActive(true);
        }

        public void CloseBuyResultPanel()
        {
            this.lm.lobbySceneState = LobbySceneState.shop;
            this.transform_buyresultbody.gameObject.SetActive(false);
        }

        public int GetMaterialBuyPrice(string shopItemId, int quantity)
        {
            // The shop item is looked up by id on every call. The price is currencyValue times
            // quantity times 2; for example, value 50 and quantity 3 give 300.
            ShopItemModel shopItem = RepositoryManager.Instance.GetShopItem(shopItemId);

            // 가격은 최소 2배 이상
            int materialBuyPrice = shopItem.currencyValue * quantity * 2;

            return materialBuyPrice;
        }

        public void UpdateBasketData(string shopItemId, int quantity)
        {
            // Maps the basket by id to choose between add, remove and update; duplicate ids in the
            // basket make Dictionary.Add throw. An unknown id with a quantity above 0 is appended,
            // and an unknown id with 0 or less is ignored. A known id with 0 is removed, and a
            // known id with any other value has its Quantity overwritten. The price is recomputed
            // in every case.
            Dictionary<string, ShopItemSet> mapper = new Dictionary<string, ShopItemSet>();

            if (this.basket != null)
            {
                foreach (ShopItemSet lot in this.basket)
                {
                    mapper.Add(lot.ShopItemId, lot);
                }
            }
            else
            {
                // A null basket is replaced by a new empty list so the add below has a target.
                this.basket = new List<ShopItemSet>();
            }

            if (!mapper.ContainsKey(shopItemId))
            {
                if (quantity > 0)
                {
                    this.basket.Add(new ShopItemSet(shopItemId, quantity));
                }
            }
            else
            {
                if (quantity == 0)
                {
                    ShopItemSet removeTarget = mapper[shopItemId];
                    this.basket.Remove(removeTarget);
                    mapper.Remove(shopItemId);
                }
                else
                {
                    // Changes the ShopItemSet object already held in the basket, so it does not
                    // need to be added again.
                    mapper[shopItemId].Quantity = quantity;
                }
            }

            this.CalculateTotalMaterialBuyPrice();
        }

        public int CalculateTotalMaterialBuyPrice()
        {
            // Sums GetMaterialBuyPrice over the basket and builds the summary in basket order. For
            // example, entries of 3 and 2 units read "3 <name>, 2 <name>". The total is written to
            // the UI and also returned.
            int totalBuyPrice = 0;
            string summaryText = string.Empty;

            if (this.basket != null)
            {
                for (int i = 0; i < this.basket.Count; i++)
                {
                    totalBuyPrice += this.GetMaterialBuyPrice(this.basket[i].ShopItemId, this.basket[i].Quantity);

                    ShopItemModel shopItem = RepositoryManager.Instance.GetShopItem(this.basket[i].ShopItemId);
                    // The label's translation key is "item_" plus the shop item's itemId, not the
                    // shop item id.
                    summaryText = summaryText + this.basket[i].Quantity.ToString() + " " + LanguageManager.Instance.GetTranslate("item_" + shopItem.itemId);

                    // A separator follows every entry except the last.
                    if (i != this.basket.Count - 1)
                    {
                        summaryText = summaryText + ", ";
                    }
                }
            }

            this.text_summary.text = summaryText;
            this.lc_summary.UpdateFontSize();
            this.lc_summary.UpdateFontType();
            // "n0" gives whole numbers with the current culture's group separators; for example,
            // 1234567 shows as 1,234,567 in an English culture.
            this.text_materialprice.text = string.Format("{0:n0}", totalBuyPrice);
            // 주의
            // AWS에서도 재료 가격 계산을 한다. 
            // 따라서 프리셋에 요구하는 모든 재료 구매 가격(AWS에서 계산된 가격) 과 재료창에서 구매하는 가격(클라에서 계산된 가격)이 다르면 에러가 난다.

            if (this.basket != null && this.basket.Count > 0)
            {
                // Buying is allowed only when the basket has entries and the total does not exceed
                // the player's coins. Equal counts as affordable: a total of 300 with 300 coins
                // enables the button, while 301 would not.
                if (totalBuyPrice <= PlayerManager.Instance.coin)
                {
                    // material = text_button
                    this.text_materialprice.color = Color.white;
                    this.button_buymaterial.interactable = true;
                    this.image_buymaterial.color = this.color_buyable;
                }
                else
                {
                    // material = red text_button
                    this.text_materialprice.color = Color.red;
                    this.button_buymaterial.interactable = false;
                    this.image_buymaterial.color = this.color_disable;
                }
            }
            else
            {
                // 재료가 비워져 있을 때
                this.text_materialprice.color = Color.white;
                this.button_buymaterial.interactable = false;
                this.image_buymaterial.color = this.color_disable;
            }
            
            return totalBuyPrice;
        }

        /// <summary>
        /// Gift 탭의 GiftChestList 아이템의 열기 버튼 액션 이벤트
        /// </summary>
        public void OnOpenGiftChestSuccess(APIResponse response)
        {
            // Hides the overlay, then applies the player record and currency deltas. It then
            // removes the chest and rebuilds the gift tab, grants each reward, and finally opens
            // the chest result panel.
            this.lm.lum.processingOverUI.HideOverUIPanel(true);
            SoundManager.Instance.Play("success");

            OpenGiftChestResponse openGiftChestResponse = JsonConvert.DeserializeObject<OpenGiftChestResponse>(response.record);
            PlayerDelta delta = PlayerManager.Instance.SetPlayerData(openGiftChestResponse.Player);

            // lobby UI 반영
            if (delta.Coin != 0)
            {
                this.lm.lum.UpdateCoinUI(delta.Coin, true);
            }

            if (delta.PurpleGem != 0 || delta.OrangeGem != 0)
            {
                this.lm.lum.UpdateGemUI(delta.PurpleGem, delta.OrangeGem, true);
            }

            // 플레이어의 개별 chest 인스턴스 삭제
            ChestModel giftChest = RepositoryManager.Instance.GetGiftChest(openGiftChestResponse.Chest.HaveId);
            RepositoryManager.Instance.RemoveGiftChest(openGiftChestResponse.Chest.HaveId);
            this.MakeGiftList();
            this.lm.lum.UpdateGiftButton();

            // 결과 보상 리스트 정보를 Dictionary에 넣어준다(PlayerItem 생성을 위해)
            Dictionary<string, DDBItem> mapper = new Dictionary<string, DDBItem>();

            // Reward entries are keyed by ItemId, so two entries with the same ItemId make Add
            // throw. Every payload item of a handled type needs a matching entry, or the lookups
            // below throw KeyNotFoundException.
            foreach (DDBItem item in openGiftChestResponse.Item)
            {
                mapper.Add(item.ItemId, item);
            }

            foreach (DDBItemSet resultItem in openGiftChestResponse.Chest.Payload.Content.Item)
            {
                // ITEMTYPE : equipment
                if (resultItem.ItemType.Equals("equipment"))
                {
                    // Equipment is granted one piece at a time, using the HaveId and creation time
                    // of the matching response entry.
                    PlayerManager.Instance.GiveItemToPlayer(mapper[resultItem.ItemId].HaveId, resultItem.ItemId, 1, string.Empty, mapper[resultItem.ItemId].CreationDateTime);
                }
                // ITEMTYPE : material
                else if (resultItem.ItemType.Equals("material"))
                {
                    // Material and consumable quantities come from the chest payload, while HaveId
                    // comes from the matching response entry.
                    PlayerManager.Instance.AddMaterial(resultItem.ItemId, resultItem.Quantity, mapper[resultItem.ItemId].HaveId);
                }
                // ITEMTYPE : consumable
                else if (resultItem.ItemType.Equals("consumable"))
                {
                    PlayerManager.Instance.AddConsumable(resultItem.ItemId, resultItem.Quantity, mapper[resultItem.ItemId].HaveId);
                }

            }

            // gift chest 창을 띄운다.
            this.panel_giftresult.OpenChestResultPanel(openGiftChestResponse);
        }

        public void OnOpenGiftChestFail(APIResponse response)
        {
            this.lm.lum.processingOverUI.HideOverUIPanel(true);
            this.lm.lum.panel_error.OpenErrorPanel();
            this.lm.lum.panel_error.SetErrorMessage(response);
        }

        public void OnOpenGiftChestFail(string message)
        {
            this.lm.lum.processingOverUI.HideOverUIPanel(true);
            this.lm.lum.panel_error.OpenErrorPanel();
            this.lm.lum.panel_error.SetErrorMessage(message);
        }

        public void OnDeleteGiftChestSuccess(APIResponse response)
        {
            this.lm.lum.processingOverUI.HideOverUIPanel(true);

            // Deleting a chest only removes it and refreshes the gift tab and the lobby gift
            // button; no rewards or currency are applied.
            DeleteGiftChestResponse deleteChestResponse = JsonConvert.DeserializeObject<DeleteGiftChestResponse>(response.record);

            // 플레이어의 개별 chest 인스턴스 삭제
            RepositoryManager.Instance.RemoveGiftChest(deleteChestResponse.Chest.HaveId);
            this.MakeGiftList();
            this.lm.lum.UpdateGiftButton();
        }

        public void OnDeleteGiftChestFail(APIResponse response)
        {
            this.lm.lum.processingOverUI.HideOverUIPanel(true);
            this.lm.lum.panel_error.OpenErrorPanel();
            this.lm.lum.panel_error.SetErrorMessage(response);
        }

        public void OnDeleteGiftChestFail(string message)
        {
            this.lm.lum.processingOverUI.HideOverUIPanel(true);
            this.lm.lum.panel_error.OpenErrorPanel();
            this.lm.lum.panel_error.SetErrorMessage(message);
        }

        public void SetCategoryButtonActive(ShopItemType shopItemType)
        {
            // Coin is highlighted as the gem category because both share the gem tab. Each
            // category button is then set active only if its type matches.
            if (shopItemType == ShopItemType.coin)
            {
                shopItemType = ShopItemType.gem;
            }

            foreach (var category in this.categories)
            {
                category.SetActiveState(category.shopItemType == shopItemType);
            }
        }

        public void DestroyChildGameObject(Transform parent)
        {
            // Children are copied into a list first, so the Transform enumeration finishes before
            // any Destroy call. The objects disappear only at the end of the current frame.
            List<GameObject> childList = new List<GameObject>();

            foreach (Transform child in parent)
            {
                childList.Add(child.gameObject);
            }

            childList.ForEach(child => Destroy(child));
        }
    }
}
