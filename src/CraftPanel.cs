/*
 * Runs the lobby crafting screen. It lists craftable equipment for one category, grouped by
 * subtype, and shows the selected item's stats, materials and cost. It sends a craft request and,
 * on success, applies the returned player state and shows a result view. OpenCraftPanel builds the
 * list through MakeCraftItemList and the per-subtype builders, then fills the details with
 * MakeCraftDetailPanel, which records the selection in itemId and sets whether the craft or shop
 * button can be used. The craft button runs ProcessCraft, which checks materials again and starts
 * SyncManager's CraftItem coroutine; OnCraftItemSuccess and the OnCraftItemFail overloads take the
 * response. The itemId field, the craftItems rows and the shop basket are the state these steps
 * share.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    /// <summary>
    /// The panel is shown and hidden through its CanvasGroup, not by deactivating the GameObject,
    /// so the listeners added in Awake stay attached while it is hidden.
    /// </summary>
    public class CraftPanel : MonoBehaviour
    {
        private UIManager _uim;
        /// <summary>
        /// Looked up by tag on first access and cached. If nothing carries the UIManager tag,
        /// FindGameObjectWithTag gives null and the GetComponent call throws.
        /// </summary>
        public UIManager uim
        {
            get
            {
                if (_uim == null)
                    _uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
                return _uim;
            }
        }
        private LobbyManager _lm;
        /// <summary>
        /// Lazily found and cached in the same way as uim. Nearly every action in this panel goes
        /// through lm.lum, so this lookup must succeed before any button is used.
        /// </summary>
        public LobbyManager lm
        {
            get
            {
                // The == null test uses Unity's overloaded equality, so a destroyed manager also
                // counts as missing and is looked up again.
                if (_lm == null)
                {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }

        /// <summary>
        /// Set by SetCraftPanelActive: alpha 0 hides the panel, and blocksRaycasts false lets
        /// clicks pass through to what lies beneath.
        /// </summary>
        public CanvasGroup canvasGroup;
        public Transform transform_panelbody;

        public Button button_item;
        public Button button_close;
        public Animator animator;

        [Header("Craft Item List")]
        public ScrollRect scrollrect_craftitemlist;
        /// <summary>
        /// UpdateCraftListTabCount writes counts into these tabs by index 0 to 3, in the order
        /// weapon, tool, armor, accessory. The inspector order must match, and there can be at most
        /// four entries.
        /// </summary>
        public CraftItemTypeTab[] buttons_craftitemtypetab;
        /// <summary>
        /// The category currently listed. MakeCraftItemList sets it, and the item and confirm
        /// buttons pass it on when they open the unit info panel.
        /// </summary>
        public EquipmentType equipmentType;
        public Transform container_craftitemlist;
        public Transform craftDividerPrefab;
        public Transform craftItemPrefab;

        [Header("Detail Panel")]
        public Image image_icon; // 아이템 아이콘
        public TextMeshProUGUI text_itemname; // 아이템 이름
        public TextMeshProUGUI text_itemquality; // 아이템 등급 및 종류
        public TextMeshProUGUI text_craftlevel; // 필요 제작 레벨
        public LanguageComponent lc_itemname; // 아이템 이름
        public LanguageComponent lc_itemquality; // 아이템 등급 및 종류
        public LanguageComponent lc_craftlevel; // 필요 제작 레벨
        public Transform container_option; // 기본적인 정보 표시. 공격력, 방어력, 컨트롤 넘버 등.
        public ScrollRect scrollrect_option;
        public Transform craftItemOptionPrefab;

        [Header("Required Materials Panel")]
        public string itemId;
        public Transform container_material;
        public ScrollRect scrollrect_material;
        public Transform craftMaterialPrefab;
        public Button button_processcraft;
        public Button button_shop;
        public Image image_processcraft;
        public Image image_shop;
        /// <summary>
        /// Button tints: color_craftable goes on the craft button when it can be pressed,
        /// color_disable on whichever button is blocked, and color_hasmaterial on the shop button
        /// when materials fall short.
        /// </summary>
        public Color color_craftable;
        public Color color_disable;
        public Color color_hasmaterial;
        public TextMeshProUGUI text_processcraft;
        public TextMeshProUGUI text_craftitemcost;
        public LanguageComponent lc_processcraft;
        public LanguageComponent lc_craftitemcost;
        public Image image_craftitemcurrencytype;
        public Sprite sprite_coin;
        public Sprite sprite_gem;
        public GameObject craftLevelWarn;
        public LanguageComponent lc_craftlevelwarn;
        public TextMeshProUGUI text_craftlevelwarn;
        /// <summary>
        /// Shop items for missing materials, built by MakeBasketWithNeed in MakeCraftDetailPanel.
        /// It is only reassigned when the check with false fails, so otherwise it keeps its earlier
        /// contents.
        /// </summary>
        private List<ShopItemSet> basket = new List<ShopItemSet>();

        [Header("Craft Result")]
        public List<CraftListItem> craftItems = new List<CraftListItem>();
        public Transform transform_resultbody;
        public Image image_resulticon; // 아이템 아이콘
        public TextMeshProUGUI text_resultitemname; // 아이템 이름
        public LanguageComponent lc_resultitemname; // 아이템 이름
        public TextMeshProUGUI text_resultitemquality; // 아이템 등급 및 종류
        public LanguageComponent lc_resultitemquality; // 아이템 등급 및 종류
        public Button button_resultclose;
        public Button button_confirmitem;
        public EquipmentType craftedItemEquipmentType = EquipmentType.weapon;
        /// <summary>
        /// Have id returned by GiveItemToPlayer after a successful craft. The confirm button passes
        /// it to the unit info panel so that the new copy is shown.
        /// </summary>
        public string craftedItemHaveId;
        public Transform container_resultoption; // 기본적인 정보 표시. 공격력, 방어력, 컨트롤 넘버 등.
        public ScrollRect scrollrect_resultoption;

        /// <summary>
        /// Adds each button listener once. The lambdas read fields such as itemId and basket only
        /// when clicked, so they act on whatever the detail panel last showed.
        /// </summary>
        void Awake()
        {
            button_item.onClick.AddListener(() =>
            {
                // Closes this panel and hides the resource overlay, then opens the unit info item
                // view for the listed category and the unit that view already has selected.
                CloseCraftPanel();
                lm.lum.resourcesOverUI.HideOverUIPanel();
                lm.lum.panel_unitinfo.OpenUnitInfoPanel(UnitInfoPanelState.item, equipmentType, lm.lum.panel_unitinfo.unitId);
            });
            button_close.onClick.AddListener(() =>
            {
                // Resumes the game before closing. This is the only exit that passes true to
                // HideOverUIPanel.
                GameManager.Instance.ResumeGame();
                CloseCraftPanel();
                lm.lum.resourcesOverUI.HideOverUIPanel(true);
            });
            button_processcraft.onClick.AddListener(() =>
            {
                ProcessCraft(itemId);
            });
            button_shop.onClick.AddListener(() =>
            {
                CloseCraftPanel();
                lm.lum.resourcesOverUI.HideOverUIPanel();
                // With a non-empty basket, the shop opens on materials with those items and the
                // current item id. Otherwise it opens on gems; basket starts as an empty list, so
                // gems is the choice until a shortfall has been seen.
                if (basket!=null && basket.Count>0)
                {
                    lm.lum.panel_shop.OpenShopPanel(ShopItemType.material, basket, itemId);
                }
                else
                {
                    lm.lum.panel_shop.OpenShopPanel(ShopItemType.gem);
                }
            });
            button_resultclose.onClick.AddListener(() =>
            {
                CloseResultPanel();
            });
            button_confirmitem.onClick.AddListener(() =>
            {
                // Closes both views and shows the new copy in the unit info panel, using the have
                // id stored by OnCraftItemSuccess.
                CloseResultPanel();
                CloseCraftPanel();
                lm.lum.resourcesOverUI.HideOverUIPanel();
                lm.lum.panel_unitinfo.OpenUnitInfoPanel(UnitInfoPanelState.item, equipmentType, lm.lum.panel_unitinfo.unitId, craftedItemHaveId);
            });
        }

        /// <summary>
        /// Fills the result view for a crafted copy. Base stats come from the item data, and rolled
        /// options come from the player's stored options for haveId, which OnCraftItemSuccess
        /// writes before it calls this. The scene state becomes craft_result until CloseResultPanel
        /// sets it back to craft.
        /// </summary>
        public void OpenResultPanel(string itemId, string haveId)
        {
            Debug.Log($"CraftPanel.OpenResultPanel({itemId})");
            lm.lobbySceneState = LobbySceneState.craft_result;
            // The cast expects itemId to name equipment; other item data throws an
            // InvalidCastException here.
            EquipmentModel equipmentData = (EquipmentModel)RepositoryManager.Instance.GetItemData(itemId);
            string subtype = GetEquipmentSubType(equipmentData);

            image_resulticon.sprite = SpriteManager.Instance.GetSprite(equipmentData.icon);
            lc_resultitemname.key = $"item_{equipmentData.itemId}";
            lc_resultitemname.UpdateText();
            DestroyChildGameObject(container_resultoption);

            var playerItem = RepositoryManager.Instance.GetPlayerItemByHaveId(haveId);
            // The spell option row comes first, then type stats, then base options and finally
            // rolled options, and rows appear in the container in this order.
            if (equipmentData.spellOption != null)
            {
                MakeCraftItemOption(equipmentData.spellOption, container_resultoption, true);
            }
            // Stat rows depend on the equipment type. Weapons show damage and attack speed, tools
            // efficiency and speed, armor defense and block, and accessories magic or attack plus
            // life. Bows and crossbows label damage as missile, staffs as magic, and every other
            // weapon as physical.
            if (equipmentData.equipmentType == EquipmentType.weapon)
            {
                var weaponData = (WeaponModel)equipmentData;
                if (weaponData.weaponType == WeaponType.bow || weaponData.weaponType == WeaponType.crossbow)
                {
                    MakeCraftItemOption(UnitProp.damage_missile, weaponData.damage, container_resultoption, true);
                }
                else if (weaponData.weaponType == WeaponType.staff)
                {
                    MakeCraftItemOption(UnitProp.damage_magic, weaponData.damage, container_resultoption, true);
                }
                else
                {
                    MakeCraftItemOption(UnitProp.damage_physical, weaponData.damage, container_resultoption, true);
                }
                MakeCraftItemOption(UnitProp.speed_attack, weaponData.speed, container_resultoption, true);
            }
            else if (equipmentData.equipmentType == EquipmentType.tool)
            {
                var toolData = (ToolModel)equipmentData;
                MakeCraftItemOption(UnitProp.efficiency, toolData.efficiency, container_resultoption, true);
                MakeCraftItemOption(UnitProp.speed_efficiency, toolData.speed, container_resultoption, true);
            }
            else if (equipmentData.equipmentType == EquipmentType.armor)
            {
                var armorData = (ArmorModel)equipmentData;
                MakeCraftItemOption(UnitProp.defense, armorData.defense, container_resultoption, true);
                MakeCraftItemOption(UnitProp.rate_block, armorData.block, container_resultoption, true);
            }
            else if (equipmentData.equipmentType == EquipmentType.accessory)
            {
                var accessoryData = (AccessoryModel)equipmentData;
                // Only amulets and rings get a damage row; any other accessory type shows life
                // alone.
                if (accessoryData.accessoryType == AccessoryType.amulet)
                {
                    MakeCraftItemOption(UnitProp.damage_magic, accessoryData.magic, container_resultoption, true);
                }
                else if (accessoryData.accessoryType == AccessoryType.ring)
                {
                    MakeCraftItemOption(UnitProp.damage_physical, accessoryData.attack, container_resultoption, true);
                }
                MakeCraftItemOption(UnitProp.life, accessoryData.life, container_resultoption, true);
            }
            // Base options are flagged true, so they are drawn as base rows; the per-copy options
            // below use the default false.
            if (equipmentData.basicOption2 != null && equipmentData.basicOption2.Count > 0)
            {
                foreach (ItemOptionSet ios in equipmentData.basicOption2)
                {
                    MakeCraftItemOption(ios, container_resultoption, true);
                }
            }

            // Looked up by haveId rather than item id, so the options belong to this copy alone,
            // and two crafts of the same item can list different rows.
            var _additionalOption = RepositoryManager.Instance.GetPlayerItemOption(haveId);
            if (_additionalOption != null && _additionalOption.Count > 0)
            {
                foreach (ItemOptionSet ios in _additionalOption)
                {
                    MakeCraftItemOption(ios, container_resultoption);
                }
            }
            // A value of 1.0 scrolls the option list back to its top.
            scrollrect_resultoption.verticalNormalizedPosition = 1.0f;

            // 아이템 등급 및 종류
            text_resultitemquality.text = $"{LanguageManager.Instance.GetTranslate($"ui_quality_{equipmentData.itemQuality}")} {LanguageManager.Instance.GetTranslate($"ui_{subtype}")}";
            // The quality line is built here from two translations, for example the quality word
            // followed by the translated subtype, so the language component only refreshes font
            // size and type.
            lc_resultitemquality.UpdateFontSize();
            lc_resultitemquality.UpdateFontType();
            // The colour key follows the item's quality, as in itemquality_ followed by that
            // quality value.
            text_resultitemquality.color = RepositoryManager.Instance.GetColor($"itemquality_{equipmentData.itemQuality}");
            transform_resultbody.gameObject.SetActive(true);
        }

        public void CloseResultPanel()
        {
            // Returns to the craft state, not root, because the craft panel is still open beneath
            // the result view.
            lm.lobbySceneState = LobbySceneState.craft;
            transform_resultbody.gameObject.SetActive(false);
        }

        /// <summary>
        /// Opens on the category of itemId when one is given, or on weapons otherwise. For example,
        /// a tool id opens the tool tab, highlights that tool's row and shows its details; with no
        /// id, the details show the id that MakeCraftItemList returns.
        /// </summary>
        public void OpenCraftPanel(string itemId = null)
        {
            EquipmentType panelEquipmentType = EquipmentType.weapon;
            if (itemId != null)
            {
                // Only the category is needed here; the same cast appears again in
                // MakeCraftDetailPanel.
                EquipmentModel itemData = (EquipmentModel)RepositoryManager.Instance.GetItemData(itemId);
                panelEquipmentType = itemData.equipmentType;
            }
            lm.lobbySceneState = LobbySceneState.craft;
            lm.lum.resourcesOverUI.ShowOverUIPanel();
            SetCraftPanelActive(true);

            // 제작 가능한 아이템 목록
            string _itemId = MakeCraftItemList(panelEquipmentType, itemId); // 첫번째 아이템으로 제작 탭을 만든다
            // MakeCraftItemList has already drawn details for its first item; for a requested item
            // they are drawn again here and replace those.
            if (itemId != null)
            {
                MakeCraftDetailPanel(itemId);
            }
            else
            {
                MakeCraftDetailPanel(_itemId); // 첫번째 아이템으로 제작 탭을 만든다
            }
            // Tab counts are recomputed from the whole item list on every open.
            UpdateCraftListTabCount();
        }

        public void CloseCraftPanel()
        {
            // Only the craft view is hidden and the state set to root; the result view is left
            // alone, so the confirm button closes it first.
            lm.lobbySceneState = LobbySceneState.root;
            SetCraftPanelActive(false);
        }
        private void SetCraftPanelActive(bool value)
        {
            if (value == true)
            {
                canvasGroup.alpha = 1.0f;
                canvasGroup.blocksRaycasts = true;
            }
            else
            {
                canvasGroup.alpha = 0.0f;
                canvasGroup.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Counts craftable equipment per category across every loaded item, whatever list is
        /// shown. For example, three craftable weapons and one tool give tab texts 3, 1, 0 and 0;
        /// other categories are not counted.
        /// </summary>
        private void UpdateCraftListTabCount()
        {
            int[] tabCount = new int[4];
            var _list = RepositoryManager.Instance.itemList;
            foreach (var item in _list)
            {
                if (item.itemType == ItemType.equipment)
                {
                    var _item = (EquipmentModel)item;
                    if (_item.isCraftable == true)
                    {
                        if (_item.equipmentType == EquipmentType.weapon)
                        {
                            tabCount[0]++;
                        }
                        else if (_item.equipmentType == EquipmentType.tool)
                        {
                            tabCount[1]++;
                        }
                        else if (_item.equipmentType == EquipmentType.armor)
                        {
                            tabCount[2]++;
                        }
                        else if (_item.equipmentType == EquipmentType.accessory)
                        {
                            tabCount[3]++;
                        }
                    }
                }
            }
            // Tab i receives tabCount[i], so the tab array order is what links a tab to its
            // category.
            for (int i = 0; i < buttons_craftitemtypetab.Length; i++)
            {
                buttons_craftitemtypetab[i].text_count.text = tabCount[i].ToString();
                buttons_craftitemtypetab[i].count = tabCount[i];
            }
        }

        /// <summary>
        /// Rebuilds the list for one category. Old rows are destroyed, tabs highlight the matching
        /// category, and a divider with its craftable items is added for each subtype in a fixed
        /// order. Returns the first craftable item of the first subtype only (sword, pickaxe,
        /// bodyarmor or ring), or an empty string when that subtype has none, even if later
        /// subtypes do.
        /// </summary>
        public string MakeCraftItemList(EquipmentType equipmentType, string itemId = null)
        {
            this.equipmentType = equipmentType;
            // Destroy takes effect at the end of the frame, so old rows are still children while
            // new ones are added. craftItems is cleared so the selection loops only see new rows.
            DestroyChildGameObject(container_craftitemlist);
            this.craftItems.Clear();

            string firstItemId = string.Empty;
            foreach (CraftItemTypeTab tab in buttons_craftitemtypetab)
            {
                tab.SetButtonActive(tab.equipmentType == equipmentType);
            }
            if (equipmentType == EquipmentType.weapon)
            {
                // Entries are cast to the concrete model. An entry of a different model type under
                // this category would throw when the list is built.
                List<WeaponModel> list = RepositoryManager.Instance.itemListByEquipmentType[equipmentType].Cast<WeaponModel>().ToList();
                // The order of these calls is the order of sections on screen; only the first
                // call's result is kept.
                firstItemId = MakeCraftWeaponItemList(WeaponType.sword, list);
                MakeCraftWeaponItemList(WeaponType.mace, list);
                MakeCraftWeaponItemList(WeaponType.battleaxe, list);
                MakeCraftWeaponItemList(WeaponType.spear, list);
                MakeCraftWeaponItemList(WeaponType.polearm, list);
                MakeCraftWeaponItemList(WeaponType.staff, list);
                MakeCraftWeaponItemList(WeaponType.bow, list);
                MakeCraftWeaponItemList(WeaponType.crossbow, list);
            }
            else if (equipmentType == EquipmentType.tool)
            {
                List<ToolModel> list = RepositoryManager.Instance.itemListByEquipmentType[equipmentType].Cast<ToolModel>().ToList();
                // Pickaxe comes first, so it supplies the default selection for tools.
                firstItemId = MakeCraftToolItemList(ToolType.pickaxe, list);
                MakeCraftToolItemList(ToolType.axe, list);
            }
            else if (equipmentType == EquipmentType.armor)
            {
                List<ArmorModel> list = RepositoryManager.Instance.itemListByEquipmentType[equipmentType].Cast<ArmorModel>().ToList();
                // Body armor comes first, so it supplies the default selection for armor.
                firstItemId = MakeCraftArmorItemList(ArmorType.bodyarmor, list);
                MakeCraftArmorItemList(ArmorType.shield, list);
                MakeCraftArmorItemList(ArmorType.helm, list);
            }
            else if (equipmentType == EquipmentType.accessory)
            {
                List<AccessoryModel> list = RepositoryManager.Instance.itemListByEquipmentType[equipmentType].Cast<AccessoryModel>().ToList();
                // Rings come first, so they supply the default selection for accessories.
                firstItemId = MakeCraftAccessoryItemList(AccessoryType.ring, list);
                MakeCraftAccessoryItemList(AccessoryType.amulet, list);
            }

            // When the first subtype has no craftable item, the detail panel keeps whatever it
            // showed before.
            if (!firstItemId.Equals(string.Empty))
            {
                MakeCraftDetailPanel(firstItemId);
            }
            scrollrect_craftitemlist.verticalNormalizedPosition = 1.0f;
            // Highlights the first item's row. When itemId is given, the second loop overrides
            // this so that only the requested row stays highlighted.
            foreach (CraftListItem craftListItem in craftItems)
            {
                craftListItem.SetActiveState(craftListItem.itemData.itemId.Equals(firstItemId));
            }
            if (itemId!=null)
            {
                foreach (CraftListItem craftListItem in craftItems)
                {
                    craftListItem.SetActiveState(craftListItem.itemData.itemId.Equals(itemId));
                }
            }
            return firstItemId;
        }

        /// <summary>
        /// Adds a divider labelled with the subtype name, then one row for each craftable weapon of
        /// that subtype in ascending requireLevel, appending each row to craftItems. Returns the
        /// lowest-level id, or an empty string when there is none; the divider is added even then.
        /// </summary>
        private string MakeCraftWeaponItemList(WeaponType weaponType, List<WeaponModel> weaponList)
        {
            string firstItemId = string.Empty;
            // divider
            Transform divider = Instantiate<Transform>(craftDividerPrefab);
            // SetParent keeps the world transform by default, so scale is reset to one and
            // position to zero after parenting.
            divider.SetParent(container_craftitemlist);
            divider.localScale = Vector3.one;
            divider.position = Vector2.zero;
            var dvd = divider.GetComponent<CraftDivider>();
            dvd.InitCraftDivider(weaponType.ToString(), weaponType.ToString());
            // OrderBy is stable, so weapons with equal requireLevel keep their repository order.
            // The sorted copy is local, and the caller's list is left in its original order.
            weaponList = weaponList.OrderBy(item => item.requireLevel).ToList();
            foreach (var weapon in weaponList)
            {
                if (weapon.weaponType == weaponType)
                {
                    if (weapon.isCraftable == true)
                    {
                        // item
                        Transform item = Instantiate<Transform>(craftItemPrefab);
                        item.SetParent(container_craftitemlist);
                        item.localScale = Vector3.one;
                        item.position = Vector2.zero;
                        var ci = item.GetComponent<CraftListItem>();
                        ci.InitCraftListItem(this, weapon);

                        if (firstItemId.Equals(string.Empty))
                        {
                            firstItemId = weapon.itemId;
                        }
                        craftItems.Add(ci);
                    }
                }
            }
            return firstItemId;
        }

        /// <summary>
        /// Same steps as MakeCraftWeaponItemList, filtered by toolType and sorted by requireLevel.
        /// </summary>
        private string MakeCraftToolItemList(ToolType toolType, List<ToolModel> toolList)
        {
            string firstItemId = string.Empty;
            // divider
            Transform divider = Instantiate<Transform>(craftDividerPrefab);
            divider.SetParent(container_craftitemlist);
            divider.localScale = Vector3.one;
            divider.position = Vector2.zero;
            var dvd = divider.GetComponent<CraftDivider>();
            dvd.InitCraftDivider(toolType.ToString(), toolType.ToString());
            toolList = toolList.OrderBy(item => item.requireLevel).ToList();
            foreach (var tool in toolList)
            {
                if (tool.toolType == toolType)
                {
                    if (tool.isCraftable == true)
                    {
                        // item
                        Transform item = Instantiate<Transform>(craftItemPrefab);
                        item.SetParent(container_craftitemlist);
                        item.localScale = Vector3.one;
                        item.position = Vector2.zero;
                        var ci = item.GetComponent<CraftListItem>();
                        ci.InitCraftListItem(this, tool);

                        if (firstItemId.Equals(string.Empty))
                        {
                            firstItemId = tool.itemId;
                        }
                        craftItems.Add(ci);
                    }
                }
            }
            return firstItemId;
        }

        /// <summary>
        /// Same steps as MakeCraftWeaponItemList, filtered by armorType and sorted by requireLevel.
        /// </summary>
        private string MakeCraftArmorItemList(ArmorType armorType, List<ArmorModel> armorList)
        {
            string firstItemId = string.Empty;
            // divider
            Transform divider = Instantiate<Transform>(craftDividerPrefab);
            divider.SetParent(container_craftitemlist);
            divider.localScale = Vector3.one;
            divider.position = Vector2.zero;
            var dvd = divider.GetComponent<CraftDivider>();
            dvd.InitCraftDivider(armorType.ToString(), armorType.ToString());
            armorList = armorList.OrderBy(item => item.requireLevel).ToList();
            foreach (var armor in armorList)
            {
                if (armor.armorType == armorType)
                {
                    if (armor.isCraftable == true)
                    {
                        // item
                        Transform item = Instantiate<Transform>(craftItemPrefab);
                        item.SetParent(container_craftitemlist);
                        item.localScale = Vector3.one;
                        item.position = Vector2.zero;
                        var ci = item.GetComponent<CraftListItem>();
                        ci.InitCraftListItem(this, armor);

                        if (firstItemId.Equals(string.Empty))
                        {
                            firstItemId = armor.itemId;
                        }
                        craftItems.Add(ci);
                    }
                }
            }
            return firstItemId;
        }

        /// <summary>
        /// Same steps as MakeCraftWeaponItemList, filtered by accessoryType and sorted by
        /// requireLevel.
        /// </summary>
        private string MakeCraftAccessoryItemList(AccessoryType accessoryType, List<AccessoryModel> accessoryList)
        {
            string firstItemId = string.Empty;
            // divider
            Transform divider = Instantiate<Transform>(craftDividerPrefab);
            divider.SetParent(container_craftitemlist);
            divider.localScale = Vector3.one;
            divider.position = Vector2.zero;
            var dvd = divider.GetComponent<CraftDivider>();
            dvd.InitCraftDivider(accessoryType.ToString(), accessoryType.ToString());
            accessoryList = accessoryList.OrderBy(item => item.requireLevel).ToList();
            foreach (var accessory in accessoryList)
            {
                if (accessory.accessoryType == accessoryType)
                {
                    if (accessory.isCraftable == true)
                    {
                        // item
                        Transform item = Instantiate<Transform>(craftItemPrefab);
                        item.SetParent(container_craftitemlist);
                        item.localScale = Vector3.one;
                        item.position = Vector2.zero;
                        var ci = item.GetComponent<CraftListItem>();
                        ci.InitCraftListItem(this, accessory);

                        if (firstItemId.Equals(string.Empty))
                        {
                            firstItemId = accessory.itemId;
                        }
                        craftItems.Add(ci);
                    }
                }
            }
            return firstItemId;
        }

        /// <summary>
        /// Takes a row of the list. itemId is set first so the highlight loop compares against the
        /// new selection, and then the details are rebuilt.
        /// </summary>
        public void SelectCraftListItem(CraftListItem craftListItem)
        {
            this.itemId = craftListItem.itemData.itemId;
            foreach (var listItem in craftItems)
            {
                listItem.SetActiveState(listItem.itemData.itemId.Equals(itemId));
            }
            MakeCraftDetailPanel(craftListItem.itemData.itemId);
        }

        /// <summary>
        /// Rebuilds the details and materials for itemId and sets the button states. The craft
        /// button needs three things: a material set, a passing HasEnoughMaterialSet check with
        /// true, and requireLevel not above the player's level. When a set exists, the shop button
        /// is enabled exactly when that material check fails.
        /// </summary>
        public void MakeCraftDetailPanel(string itemId)
        {
            this.itemId = itemId;
            DestroyChildGameObject(container_option);
            // The level warning is hidden on each rebuild.
            craftLevelWarn.SetActive(false);

            EquipmentModel itemData = (EquipmentModel)RepositoryManager.Instance.GetItemData(itemId);
            image_icon.sprite = SpriteManager.Instance.GetSprite(itemData.icon);
            lc_itemname.key = $"item_{itemData.itemId}";
            lc_itemname.UpdateText();
            string subtype = GetEquipmentSubType(itemData);
            text_itemquality.text = $"{LanguageManager.Instance.GetTranslate($"ui_quality_{itemData.itemQuality}")} {LanguageManager.Instance.GetTranslate($"ui_{subtype}")}";
            lc_itemquality.UpdateFontSize();
            lc_itemquality.UpdateFontType();
            text_itemquality.color = RepositoryManager.Instance.GetColor($"itemquality_{itemData.itemQuality}");

            // A requireLevel of 5, for example, reads as the translated craft level label followed
            // by " : 5".
            text_craftlevel.text = $"{LanguageManager.Instance.GetTranslate($"ui_craftlevel")} : {itemData.requireLevel}";
            lc_craftlevel.UpdateFontSize();
            lc_craftlevel.UpdateFontType();

            if (itemData.spellOption != null)
            {
                MakeCraftItemOption(itemData.spellOption, container_option, true);
            }
            if (itemData.equipmentType == EquipmentType.weapon)
            {
                var weaponData = (WeaponModel)itemData;
                // The damage row's property follows the weapon type, as in the result panel.
                UnitProp damageProp = (weaponData.weaponType == WeaponType.bow || weaponData.weaponType == WeaponType.crossbow) ? UnitProp.damage_missile
                    : (weaponData.weaponType == WeaponType.staff) ? UnitProp.damage_magic : UnitProp.damage_physical;
                MakeCraftItemOption(damageProp, weaponData.damage, container_option, true);
                MakeCraftItemOption(UnitProp.speed_attack, weaponData.speed, container_option, true);
            }
            else if (itemData.equipmentType == EquipmentType.tool)
            {
                var toolData = (ToolModel)itemData;
                MakeCraftItemOption(UnitProp.efficiency, toolData.efficiency, container_option, true);
                MakeCraftItemOption(UnitProp.speed_efficiency, toolData.speed, container_option, true);
            }
            else if (itemData.equipmentType == EquipmentType.armor)
            {
                var armorData = (ArmorModel)itemData;
                MakeCraftItemOption(UnitProp.defense, armorData.defense, container_option, true);
                MakeCraftItemOption(UnitProp.rate_block, armorData.block, container_option, true);
            }
            else if (itemData.equipmentType == EquipmentType.accessory)
            {
                var accessoryData = (AccessoryModel)itemData;
                if (accessoryData.accessoryType == AccessoryType.amulet)
                {
                    MakeCraftItemOption(UnitProp.damage_magic, accessoryData.magic, container_option, true);
                }
                else if (accessoryData.accessoryType == AccessoryType.ring)
                {
                    MakeCraftItemOption(UnitProp.damage_physical, accessoryData.attack, container_option, true);
                }
                MakeCraftItemOption(UnitProp.life, accessoryData.life, container_option, true);
            }
            if (itemData.basicOption2 != null && itemData.basicOption2.Count > 0)
            {
                foreach (ItemOptionSet ios in itemData.basicOption2)
                {
                    MakeCraftItemOption(ios, container_option, true);
                }
            }
            // These rows come from the item data's additionalOption2 and are not flagged as base
            // rows. A final "???" row with the unitprop_random icon closes the list.
            if (itemData.additionalOption2 != null && itemData.additionalOption2.Count > 0)
            {
                foreach (ItemOptionSet ios in itemData.additionalOption2)
                {
                    MakeCraftItemOption(ios, container_option);
                }
            }
            MakeCraftItemOption("unitprop_random", "???", container_option);

            DestroyChildGameObject(container_material);
            // foreach 소모되는 아이템
            List<MaterialSet> _materials = RepositoryManager.Instance.GetMaterialSet(itemId);
            // A null set leaves the craft button disabled and does not change the cost line or the
            // shop button.
            if (_materials != null)
            {
                button_processcraft.interactable = true;

                // _coin stays -1 unless the set contains a coin or gem entry; -1 means no currency
                // cost is shown. If both entries appear, the later one wins.
                int _coin = -1;
                MaterialType coinType = MaterialType.none;
                foreach (MaterialSet materialSet in _materials)
                {
                    // Currency entries become the cost line instead of material rows. Enum.Parse
                    // is case-sensitive, so MaterialType must have members named exactly coin and
                    // gem.
                    if (materialSet.materialId.Equals("coin") || materialSet.materialId.Equals("gem"))
                    {
                        _coin = materialSet.quantity;
                        coinType = (MaterialType)System.Enum.Parse(typeof(MaterialType), materialSet.materialId);
                        continue;
                    }
                    Transform item = Instantiate<Transform>(craftMaterialPrefab);
                    item.SetParent(container_material);
                    item.localScale = Vector3.one;
                    item.position = Vector2.zero;
                    var craftMaterial = item.GetComponent<CraftMaterial>();
                    // Each row gets the requirement and the player's held quantity, for example
                    // needing 5 while holding 3.
                    var n = RepositoryManager.Instance.GetPlayerMaterialQuantity(materialSet.materialId);
                    craftMaterial.InitCraftMaterial(materialSet, n);
                }
                if (_coin != -1)
                {
                    text_craftitemcost.text = $"{_coin}";
                    text_craftitemcost.gameObject.SetActive(true);
                    image_craftitemcurrencytype.gameObject.SetActive(true);
                    // The cost text is white when PlayerManager reports enough of that currency
                    // and red otherwise.
                    if (coinType == MaterialType.coin)
                    {
                        image_craftitemcurrencytype.sprite = sprite_coin;
                        if (PlayerManager.Instance.HasEnoughCoin(_coin))
                        {
                            text_craftitemcost.color = Color.white;
                        }
                        else
                        {
                            text_craftitemcost.color = Color.red;
                        }
                    }
                    else if (coinType == MaterialType.gem)
                    {
                        image_craftitemcurrencytype.sprite = sprite_gem;
                        if (PlayerManager.Instance.HasEnoughGem(_coin))
                        {
                            text_craftitemcost.color = Color.white;
                        }
                        else
                        {
                            text_craftitemcost.color = Color.red;
                        }
                    }
                }
                else
                {
                    text_craftitemcost.gameObject.SetActive(false);
                    image_craftitemcurrencytype.gameObject.SetActive(false);
                }

                // This is the same check with true that ProcessCraft makes, so the button state
                // matches what the craft button will accept.
                if (PlayerManager.Instance.HasEnoughMaterialSet(_materials, true))
                {
                    button_processcraft.interactable = true;
                    image_processcraft.color = color_craftable;
                    button_shop.interactable = false;
                    image_shop.color = color_disable;
                }
                else
                {
                    button_processcraft.interactable = false;
                    image_processcraft.color = color_disable;
                    button_shop.interactable = true;
                    image_shop.color = color_hasmaterial;
                }
                // Make shop basket with item
                if (!PlayerManager.Instance.HasEnoughMaterialSet(_materials, false))
                {
                    // The basket uses the check with false, which can give a different answer from
                    // the check with true above.
                    this.basket = PlayerManager.Instance.MakeBasketWithNeed(_materials);
                }
            }
            else
            {
                button_processcraft.interactable = false;
                image_processcraft.color = color_disable;
            }
            // The level test runs last so it can override the material result. The level text
            // turns red only for a level shortfall and is white in the other two branches.
            if (itemData.requireLevel > PlayerManager.Instance.playerData.Level)
            {
                button_processcraft.interactable = false;
                image_processcraft.color = color_disable;
                text_craftlevel.color = Color.red;
            }
            else if (!PlayerManager.Instance.HasEnoughMaterialSet(_materials, true))
            {
                button_processcraft.interactable = false;
                image_processcraft.color = color_disable;
                text_craftlevel.color = Color.white;
            }
            else
            {
                text_craftlevel.color = Color.white;
            }
            // The cost text was set directly, so only its font type and size are refreshed.
            lc_craftitemcost.UpdateFontType();
            lc_craftitemcost.UpdateFontSize();
            // Both lists scroll back to the top for the newly shown item.
            scrollrect_option.verticalNormalizedPosition = 1.0f;
            scrollrect_material.verticalNormalizedPosition = 1.0f;
        }

        /// <summary>
        /// Each MakeCraftItemOption overload creates one option row under parent and hands its
        /// arguments to the matching ItemOptionScript.InitItemOption. isBaseOption defaults to
        /// false, which the callers leave for non-base rows.
        /// </summary>
        public void MakeCraftItemOption(UnitProp unitProp, float value, Transform parent, bool isBaseOption = false)
        {
            Transform item = Instantiate<Transform>(craftItemOptionPrefab);
            item.SetParent(parent);
            item.localScale = Vector3.one;
            item.position = Vector2.zero;
            var itemOption = item.GetComponent<ItemOptionScript>();
            itemOption.InitItemOption(unitProp, value, isBaseOption);
        }

        /// <summary>
        /// Takes an icon name and display text directly, as the "???" row does.
        /// </summary>
        public void MakeCraftItemOption(string icon, string value, Transform parent, bool isBaseOption = false)
        {
            Transform item = Instantiate<Transform>(craftItemOptionPrefab);
            item.SetParent(parent);
            item.localScale = Vector3.one;
            item.position = Vector2.zero;
            var itemOption = item.GetComponent<ItemOptionScript>();
            itemOption.InitItemOption(icon, value, isBaseOption);
        }

        /// <summary>
        /// Takes a single ItemOption, as used for an item's spellOption.
        /// </summary>
        public void MakeCraftItemOption(ItemOption itemOption, Transform parent, bool isBaseOption = false)
        {
            Transform item = Instantiate<Transform>(craftItemOptionPrefab);
            item.SetParent(parent);
            item.localScale = Vector3.one;
            item.position = Vector2.zero;
            var itemOptionScript = item.GetComponent<ItemOptionScript>();
            itemOptionScript.InitItemOption(itemOption, isBaseOption);
        }

        public void MakeCraftItemOption(ItemOptionSet itemOptionSet, Transform parent, bool isBaseOption = false)
        {
            Transform item = Instantiate<Transform>(craftItemOptionPrefab);
            item.SetParent(parent);
            item.localScale = Vector3.one;
            item.position = Vector2.zero;
            var itemOptionScript = item.GetComponent<ItemOptionScript>();
            // Spell options are drawn as text: the translated option name followed by the
            // translated spell label in parentheses. An optionId of abc, for example, uses
            // unitprop_abc both as the icon name and as the translation key.
            if (itemOptionSet.isSpellOption == false)
            {
                itemOptionScript.InitItemOption(itemOptionSet, isBaseOption);
            }
            else
            {
                itemOptionScript.InitItemOption(
                    icon: $"unitprop_{itemOptionSet.optionId}",
                    value: $"{LanguageManager.Instance.GetTranslate($"unitprop_{itemOptionSet.optionId}")}({LanguageManager.Instance.GetTranslate($"ui_spell")})",
                    isBaseOption: isBaseOption
                    );
            }
        }

        /// <summary>
        /// Shows the processing overlay, then repeats the detail panel's material check. On a
        /// shortfall the overlay is hidden and nothing is sent; otherwise the overlay stays up
        /// until a success or fail handler hides it.
        /// </summary>
        private void ProcessCraft(string itemId)
        {
            lm.lum.processingOverUI.ShowOverUIPanel();
            List<MaterialSet> _materials = RepositoryManager.Instance.GetMaterialSet(itemId);
            if (!PlayerManager.Instance.HasEnoughMaterialSet(_materials,true))
            {
                Debug.Log("not enough materials, so return craft process. fix error");
                lm.lum.processingOverUI.HideOverUIPanel();
                return;
            }
            StartCoroutine(ProcessCraftHelper(itemId));
        }

        /// <summary>
        /// Waits for SyncManager.CraftItem to finish and produces no result itself; the outcome is
        /// taken by the public handlers below.
        /// </summary>
        public IEnumerator ProcessCraftHelper(string itemId)
        {
            // 아이템 제작 서버 동기화
            yield return StartCoroutine(SyncManager.Instance.CraftItem(itemId));
        }

        /// <summary>
        /// Applies a successful craft. The record is deserialized into CraftResponse, the player
        /// data it carries is stored and a delta returned, and the recipe's non-currency materials
        /// are deducted locally. The new copy and its rolled options are then added under the
        /// server's HaveId, the details redrawn and the result opened. It reads the itemId field,
        /// so the selection must not change between sending and receiving.
        /// </summary>
        public void OnCraftItemSuccess(APIResponse response)
        {
            lm.lum.processingOverUI.HideOverUIPanel();
            SoundManager.Instance.Play("success");
            CraftResponse result = JsonConvert.DeserializeObject<CraftResponse>(response.record);
            PlayerDelta delta = PlayerManager.Instance.SetPlayerData(result.Player);

            string haveId = result.Item.HaveId;
            List<MaterialSet> _materials = RepositoryManager.Instance.GetMaterialSet(itemId);
            // Coin and gem are skipped here; the delta from SetPlayerData drives the currency
            // counters below instead.
            foreach (MaterialSet materialSet in _materials)
            {
                if (materialSet.materialId.Equals("coin") || materialSet.materialId.Equals("gem"))
                {
                    continue;
                }
                PlayerManager.Instance.UseMaterial(materialSet.materialId, materialSet.quantity);
            }
            // The returned have id is kept for the confirm button, while the option loop and
            // OpenResultPanel use the server's haveId.
            this.craftedItemHaveId = PlayerManager.Instance.GiveItemToPlayer(haveId, itemId, 1, string.Empty, result.Item.CreationDateTime);
            if (result.Item.Option != null && result.Item.Option.Count > 0)
            {
                foreach (DDBItemOptionSet option in result.Item.Option)
                {
                    RepositoryManager.Instance.PutPlayerItemOption(haveId, option.OptionId, option.OptionLevel, false);
                }
            }
            // Redraws the details so material counts, cost colour and button states reflect the
            // deduction.
            MakeCraftDetailPanel(itemId);
            // Counters animate only when the delta is non-zero, and gems update when either gem
            // kind changed.
            if (delta.Coin != 0)
            {
                lm.lum.UpdateCoinUI(delta.Coin, withAnimation: true);
            }
            if(delta.PurpleGem != 0 || delta.OrangeGem != 0)
            {
                lm.lum.UpdateGemUI(delta.PurpleGem, delta.OrangeGem, withAnimation: true);
            }
            OpenResultPanel(itemId, haveId);
        }

        /// <summary>
        /// Both overloads hide the processing overlay and show the error panel, one fed the API
        /// response and the other a plain message.
        /// </summary>
        public void OnCraftItemFail(APIResponse response)
        {
            Debug.Log($"CraftPanel.OnCraftItemFail({response.message})");
            lm.lum.processingOverUI.HideOverUIPanel();
            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(response);
        }
        public void OnCraftItemFail(string message)
        {
            Debug.Log($"CraftPanel.OnCraftItemFail({message})");
            lm.lum.processingOverUI.HideOverUIPanel();
            lm.lum.panel_error.OpenErrorPanel();
            lm.lum.panel_error.SetErrorMessage(message);
        }

        /// <summary>
        /// Returns the subtype's enum name, for example bow for a bow weapon, which callers turn
        /// into a key such as ui_bow. It returns an empty string for any other equipment type.
        /// </summary>
        private string GetEquipmentSubType(EquipmentModel equipmentData)
        {
            string subtype = string.Empty;
            if (equipmentData.equipmentType == EquipmentType.weapon)
            {
                var weaponData = (WeaponModel)equipmentData;
                subtype = weaponData.weaponType.ToString();
            }
            else if (equipmentData.equipmentType == EquipmentType.tool)
            {
                var toolData = (ToolModel)equipmentData;
                subtype = toolData.toolType.ToString();
            }
            else if (equipmentData.equipmentType == EquipmentType.armor)
            {
                var armorData = (ArmorModel)equipmentData;
                subtype = armorData.armorType.ToString();
            }
            else if (equipmentData.equipmentType == EquipmentType.accessory)
            {
                var accessoryData = (AccessoryModel)equipmentData;
                subtype = accessoryData.accessoryType.ToString();
            }
            return subtype;
        }
        /// <summary>
        /// Collects the children first and destroys them afterwards, so the Transform enumeration
        /// is not changed while it runs. Destroy completes at the end of the frame, so rows added
        /// in the same frame sit beside the old ones until then.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> _children = new List<GameObject>();
            foreach (Transform child in parent)
            {
                _children.Add(child.gameObject);
            }
            _children.ForEach(child => Destroy(child));
        }
    }
}
