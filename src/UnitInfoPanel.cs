/*
 * Drives the lobby's unit and item screen: a unit tab with the player's unit list, stat sheet and
 * formation dock, and an item tab with the inventory and its equip, sell, salvage, use and upgrade
 * actions. Opening it builds both lists and the dock from RepositoryManager data. The selection
 * lives in unitId and haveId, which the stat sheet, the item details and the compare numbers read
 * back. Equip and unequip rewrite repository entries and rebuild the views directly. The other
 * actions start a SyncManager coroutine behind a processing overlay and finish in the On...Success
 * and On...Fail handlers, which apply the response and refresh the same views.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor {
	public class UnitInfoPanel : MonoBehaviour {
		#region Property
		/// <summary>
		/// Found by tag on first use and cached in _uim. The scene needs an object tagged
		/// "UIManager" that carries a UIManager, because FindGameObjectWithTag returns null when no
		/// object has the tag. Only UpdateUnitStats uses it here, to redraw the unit preview.
		/// </summary>
		public UIManager uim {
			get {
				if (_uim == null) {
					_uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
				}
				return _uim;
			}
		}
		/// <summary>
		/// Unity's overloaded == reports a destroyed object as null, so if the cached manager is
		/// destroyed the getter searches by tag again.
		/// </summary>
		private UIManager _uim = null;

		/// <summary>
		/// Same tag lookup and cache as uim. Supplies the lobby scene state, the sun rotation, the
		/// isLevelUp flag and the tutorial manager tm, whose steps several buttons advance.
		/// </summary>
		public LobbyManager lm {
			get {
				if (_lm == null) {
					_lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
				}
				return _lm;
			}
		}
		private LobbyManager _lm = null;

		/// <summary>
		/// Same tag lookup and cache. Gives access to the hire, craft and error panels, the
		/// processing and resources overlays, the lobby dock panel and the currency counters that
		/// the response handlers update.
		/// </summary>
		public LobbyUIManager lum {
			get {
				if (_lum == null) {
					_lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>();
				}
				return _lum;
			}
		}
		private LobbyUIManager _lum = null;
		#endregion Property

		#region Field
		/// <summary>
		/// Cleared by OpenUnitInfoPanel and set to true by equip, unequip and most success handlers
		/// that change player data. The hire button copies it into the hire panel.
		/// </summary>
		public bool somethingIsChanged;
		#endregion Filed

		#region Reference
		/// <summary>
		/// The panel is shown and hidden through alpha and blocksRaycasts instead of SetActive, so
		/// its GameObject stays active and coroutines started on it keep running while it is
		/// hidden.
		/// </summary>
		public CanvasGroup canvasGroup;

		/// <summary>
		/// The tab currently shown. Both SelectTabButton overloads return early when asked for the
		/// tab already recorded here, and UpdateUnitStats and MakeItemDiff draw compare numbers
		/// only when it is item.
		/// </summary>
		public UnitInfoPanelState unitInfoPanelState;

		public Transform transform_panelbody;

		public TextMeshProUGUI text_title;
		public LanguageComponent lc_title;
		public Image icon_title;
		public Sprite icon_unit;
		public Sprite icon_item;
		public Sprite icon_placeholder;
		public Button button_hire;
		public Button button_craft;
		public Button button_close;

		[Header("Resources")]
		public TextMeshProUGUI text_coin;
		[Header("Resources")]
		public TextMeshProUGUI text_purplegem;
		[Header("Resources")]
		public TextMeshProUGUI text_orangegem;

		[Header("Tab")]
		public UnitInfoTabButton[] buttons_unitinfo;
		public GameObject tabcontent_unit;
		public GameObject tabcontent_item;
		#endregion Reference

		#region Use Dock
		[Header("Unit List")]
		public bool isWaitUnitChange;
		public UnitType unitType;
		public Transform container_unitlist;
		public ScrollRect scrollrect_unitlist;
		/// <summary>
		/// One row per unit built by MakeUnitList, in the sorted order of playerUnitList after the
		/// type filter. UpdateUnitList uses the index in this list to find the row to scroll to.
		/// </summary>
		public List<UnitListItem> unitListItems = new List<UnitListItem>();
		public Transform listitem_unit;
		public UnitTypeTab[] buttons_unittypetab;
		public Sprite sprite_coin;
		public Sprite sprite_gem;

		public Button button_unitlistsorttoggle;
		public Image image_unitlistsorttoggle;
		public Sprite sprite_sortdatetime;
		public Sprite sprite_sortlevel;

		[Header("Unit Dock")]
		public TextMeshProUGUI text_teamrating;
		public Transform container_dockunit;
		public Transform listitem_dockunit;
		public Transform listitem_dockslot;
		/// <summary>
		/// The four dock lists are cleared and refilled by MakeUnitDock: units placed in the deck,
		/// unlocked empty slots, locked slots that can be bought, and slots at or beyond
		/// unitCountPerDeck. WaitUnitChangeState highlights the first two and WaitSlotBuyState the
		/// third.
		/// </summary>
		public List<LobbyDockSlotListItem> emptySlots = new List<LobbyDockSlotListItem>();
		public List<LobbyDockUnitListItem> dockUnits = new List<LobbyDockUnitListItem>();
		public List<LobbyDockSlotListItem> buyLockSlots = new List<LobbyDockSlotListItem>();
		public List<LobbyDockSlotListItem> levelLockSlots = new List<LobbyDockSlotListItem>();
		public Transform wrapper_changewarn;

		[Header("Unit Stat")]
		public string unitId = string.Empty;
		public Text text_unitname;
		public TextMeshProUGUI text_unitlevel;
		public LanguageComponent lc_unitlevel;
		public Image image_unitclass;
		public Slider slider_exp;
		public Image image_sliderfill;
		public Color color_sliderfillnormal;
		public Color color_sliderfillfull;
		public TextMeshProUGUI text_exp;
		public LanguageComponent lc_exp;
		/// <summary>
		/// Icons for the shown unit's equipped items, rebuilt by UpdateUnitStats inside
		/// wrappers_equipment. UpdateEquippedItemActive highlights the one whose haveId is
		/// selected.
		/// </summary>
		public List<ItemListItem> equippedItems = new List<ItemListItem>();
		public Transform[] wrappers_equipment;
		public TextMeshProUGUI text_damage_physical;
		public TextMeshProUGUI text_damage_magic;
		public TextMeshProUGUI text_efficiency;
		public TextMeshProUGUI text_defense;
		public TextMeshProUGUI text_life;
		public TextMeshProUGUI text_resist_magic;
		/// <summary>
		/// Positions in text_diff of each stat's compare label, used by MakeItemDiff. text_diff
		/// needs at least six entries laid out in this order.
		/// </summary>
		public static int lifeStatIndex = 0;
		public static int efficiencyStatIndex = 1;
		public static int physicalDamageStatIndex = 2;
		public static int defenseStatIndex = 3;
		public static int magicDamageStatIndex = 4;
		public static int magicResistStatIndex = 5;
		public TextMeshProUGUI[] text_diff;
		public Button button_upgradeunit;
		public Button button_unitinfo;
		public TextMeshProUGUI text_upgradeunitcost;
		public Image image_upgradeunitcurrencytype;
		#endregion Use Dock

		#region Use Item Stat
		[Header("Item List")]
		public ItemType itemType;
		public EquipmentType equipmentType;
		public Transform container_itemlist;
		public ScrollRect scrollrect_itemlist;
		public List<ItemListItem> itemListItems = new List<ItemListItem>();

		public Transform listitem_item;
		public ItemTypeTab[] buttons_itemtypetab;
		public Button button_itemlistsorttoggle;
		public Image image_itemlistsorttoggle;

		public Button button_showequippeditemtoggle;
		public Image image_showequippeditemtoggle;
		public Color color_allitem;
		public Color color_onlyunequippeditem;

		[Header("Item Stat")]
		public string haveId = null;

		public GameObject panel_equipmentstats;
		public GameObject panel_materialstats;
		public GameObject panel_consumablestats;
		public Button button_incquantity_1;
		public Button button_incquantity_10;
		public Button button_incquantity_100;
		public Button button_decquantity_1;
		public Button button_decquantity_10;
		public Button button_decquantity_100;
		public TextMeshProUGUI text_sellquantity;
		public Button button_sellitem;
		public TextMeshProUGUI text_sellprice;

		public Image image_icon;
		public TextMeshProUGUI text_itemname;
		public LanguageComponent lc_itemname;
		public TextMeshProUGUI text_itemquality;
		public LanguageComponent lc_itemquality;

		public GameObject panel_requiredlevel;
		public TextMeshProUGUI text_requiredlevel;
		public LanguageComponent lc_requiredlevel;

		public GameObject wrapper_itemlevel;
		public TextMeshProUGUI text_itemlevel;

		public GameObject wrapper_itemquantity;
		public TextMeshProUGUI text_itemquantity;

		public GameObject panel_itemdesc;
		public TextMeshProUGUI text_itemdesc;
		public LanguageComponent lc_itemdesc;

		public Transform container_itemoption;
		public ScrollRect scrollrect_itemoption;
		public Transform itemOptionPrefab;

		public Button button_salvage;
		public Image image_salvage;
		public Color color_salvage;
		public Button button_equipitem;
		public Image image_equipitembg;
		public Button button_unequipitem;
		public Button button_upgradeitem;
		public Image image_upgradeitembg;
		public TextMeshProUGUI text_upgradeitemlabel;
		public TextMeshProUGUI text_upgradeitemcost;
		public LanguageComponent lc_upgradeitemcost;
		public TextMeshProUGUI text_reforgeitemlabel;
		public TextMeshProUGUI text_reforgeitemcost;
		public Image image_upgradeitemcurrencytype;
		public GameObject panel_noitemstats;

		[Header("Consumable")]
		public Button button_useconsumableitem;
		public Button button_sellconsumableitem;
		public Button button_salvageconsumableitem;
		public Image image_sellconsumablecurrencytype;
		public TextMeshProUGUI text_sellconsumablecurrencyvalue;

		[Header("Salvage Result")]
		public TextMeshProUGUI text_salvageresulttitle;
		public LanguageComponent lc_salvageresulttitle;
		public Transform transform_salvageresultbody;
		public Button button_confirmsalvage;
		public Button button_closesalvage;
		public Transform container_material;
		public ScrollRect scrollrect_material; //제작중에 Material쪽 ScrollRect
		public Transform craftMaterialPrefab;
		#endregion Use Item Stat

		#region Sub Panel
		[Header("Unit Upgrade Panel")]
		public UpgradeUnitPanel panel_upgradeunit;

		[Header("Item Upgrade Panel")]
		public UpgradeItemPanel panel_upgradeitem;

		[Header("Use Item Panel")]
		public UseItemResultPanel panel_useitemresult;
		#endregion Sub Panel

		#region Colors
		[Header("Colors")]
		public Color color_equipable;
		public Color color_upgradeable;
		public Color color_disable;
		#endregion Colors

		#region Private
		private bool isWaitSlotBuy = false;
		#endregion Private

		#region Public Methods
		/// <summary>
		/// Leaves the unit-swap wait state, which hides the warning and the red dock highlights.
		/// </summary>
		public void ResetUnitUse() {
			WaitUnitChangeState(false);
		}
		#endregion Public Methods

		#region MonoBehaviour
		/// <summary>
		/// Runs once per component, so each listener below is added exactly once. Besides wiring
		/// buttons, it shows sort and visibility icons that match the settings stored in
		/// GameManager. At the end it records the unit tab as current through Reset.
		/// </summary>
		void Awake() {
			#region Unit List
			// Closing hands control back to the lobby root. When the tutorial is running, it
			// advances to its next step after the panel is hidden.
			button_close.onClick.AddListener(() => {
				CloseUnitInfoPanel();
				if (somethingIsChanged) {
				}
				if (lm.tm.isTutorialRunning) {
					lm.tm.Buff1();
				}
			}
			);

			// Opens the upgrade sub-panel for the selected item. ProcessItemUpgrade and the
			// OnUpgradeItem handlers below disable and re-enable that sub-panel's button around
			// the request.
			button_upgradeitem.onClick.AddListener(() => {
				panel_upgradeitem.OpenUpgradeItemPanel(haveId);
			}
			);

			// Equips the selected item onto the selected unit, then lets the tutorial advance if
			// it is running.
			button_equipitem.onClick.AddListener(() => {
				ProcessEquipItem();
				if (lm.tm.isTutorialRunning) {
					lm.tm.SetItem5();
				}
			}
			);

			button_unequipitem.onClick.AddListener(() => {
				ProcessUnequipItem();
			}
			);

			#endregion Unit List

			#region Item List
			// Closing first resets lobbySceneState to root and restores the lobby sun before the
			// hire panel opens. The current somethingIsChanged is passed along so the hire panel
			// sees whether data changed here.
			button_hire.onClick.AddListener(() => {
				CloseUnitInfoPanel();
				lum.panel_hire.OpenHirePanel();
				lum.resourcesOverUI.ShowOverUIPanel();
				lum.panel_hire.somethingIsChanged = this.somethingIsChanged;
			}
			);
			button_craft.onClick.AddListener(() => {
				CloseUnitInfoPanel();
				lum.panel_craft.OpenCraftPanel();
			}
			);
			// Salvages the selected item. The matching result handlers are OnSalvageItemSuccess
			// and OnSalvageItemFail.
			button_salvage.onClick.AddListener(() => {
				ProcessSalvage(this.haveId);
			}
			);
			// Both the close and the confirm button of the result box only hide it and restore the
			// unitinfo scene state.
			button_closesalvage.onClick.AddListener(() => {
				CloseSalvageResultPanel();
			}
			);
			button_confirmsalvage.onClick.AddListener(() => {
				CloseSalvageResultPanel();
			}
			);

			// Sells sellQuantity units of the selected material, the amount set through the
			// quantity buttons. OnSellItemSuccess later subtracts that same field from the local
			// stock, so it must not change while the request is in flight.
			button_sellitem.onClick.AddListener(() => {
				ProcessSellItem(this.haveId, this.sellQuantity);
			}
			);
			#endregion Item List

			//유닛 업그레이드
			button_upgradeunit.onClick.AddListener(() => {
                // A pending unit swap is cancelled first so the red dock highlights and the
                // warning do not stay behind the upgrade sub-panel. This button and the info
                // button below open the same sub-panel for the shown unit.
                if (isWaitUnitChange) {
                    WaitUnitChangeState(false);
				}
				panel_upgradeunit.OpenUpgradeUnitPanel(this.unitId);
			}
			);

			button_unitinfo.onClick.AddListener(() => {
                if (isWaitUnitChange) {
                    WaitUnitChangeState(false);
				}
				panel_upgradeunit.OpenUpgradeUnitPanel(this.unitId);
			}
			);

			// Flips the stored sort between datetime and level, updates the icon and rebuilds the
			// list focused on the current unitId. A sort value other than these two leaves the
			// setting unchanged but still rebuilds.
			button_unitlistsorttoggle.onClick.AddListener(() => {
				if (GameManager.Instance.GetUnitListSort() == SortType.datetime) {
					GameManager.Instance.SetUnitListSort(SortType.level);
					image_unitlistsorttoggle.sprite = sprite_sortlevel;
				} else if (GameManager.Instance.GetUnitListSort() == SortType.level) {
					GameManager.Instance.SetUnitListSort(SortType.datetime);
					image_unitlistsorttoggle.sprite = sprite_sortdatetime;
				}
				MakeUnitList(unitType, unitId);
                if (isWaitUnitChange) {
                    WaitUnitChangeState(false);
				}
			}
			);

			// The click handler steps the setting between datetime and level.
			if (GameManager.Instance.GetUnitListSort() == SortType.datetime) {
				image_unitlistsorttoggle.sprite = sprite_sortdatetime;
			} else if (GameManager.Instance.GetUnitListSort() == SortType.level) {
				image_unitlistsorttoggle.sprite = sprite_sortlevel;
			}

			// Same toggle for the item list. Passing haveId keeps the selected item focused after
			// the rebuild.
			button_itemlistsorttoggle.onClick.AddListener(() => {
				if (GameManager.Instance.GetItemListSort() == SortType.datetime) {
					GameManager.Instance.SetItemListSort(SortType.level);
					image_itemlistsorttoggle.sprite = sprite_sortlevel;
				} else if (GameManager.Instance.GetItemListSort() == SortType.level) {
					GameManager.Instance.SetItemListSort(SortType.datetime);
					image_itemlistsorttoggle.sprite = sprite_sortdatetime;
				}
				MakeItemList(itemType, equipmentType, haveId);
			}
			);

			if (GameManager.Instance.GetItemListSort() == SortType.datetime) {
				image_itemlistsorttoggle.sprite = sprite_sortdatetime;
			} else if (GameManager.Instance.GetItemListSort() == SortType.level) {
				image_itemlistsorttoggle.sprite = sprite_sortlevel;
			}

			// Switches between listing every item and listing only items with no owner. The
			// rebuild passes no haveId, so the first listed item becomes selected.
			button_showequippeditemtoggle.onClick.AddListener(() => {
				if (GameManager.Instance.IsEquippedItemVisible()) {
					GameManager.Instance.SetEquippedItemVisible(false);
					image_showequippeditemtoggle.color = color_onlyunequippeditem;
				} else {
					GameManager.Instance.SetEquippedItemVisible(true);
					image_showequippeditemtoggle.color = color_allitem;
				}
				MakeItemList(itemType, equipmentType);
				UpdateItemListTabCount();
			}
			);

			if (GameManager.Instance.IsEquippedItemVisible()) {
				image_showequippeditemtoggle.color = color_allitem;
			} else {
				image_showequippeditemtoggle.color = color_onlyunequippeditem;
			}

			// Each step goes through UpdateSellQuantity, which clamps the result between 1 and the
			// owned quantity.
			button_incquantity_1.onClick.AddListener(() => {
				UpdateSellQuantity(1);
			}
			);

			button_incquantity_10.onClick.AddListener(() => {
				UpdateSellQuantity(10);
			});

			button_incquantity_100.onClick.AddListener(() => {
				UpdateSellQuantity(100);
			});

			button_decquantity_1.onClick.AddListener(() => {
				UpdateSellQuantity(-1);
			});

			button_decquantity_10.onClick.AddListener(() => {
				UpdateSellQuantity(-10);
			});

			button_decquantity_100.onClick.AddListener(() => {
				UpdateSellQuantity(-100);
			});

			// Records the unit tab as current before any open call, so the first OpenUnitInfoPanel
			// compares against unit.
			Reset(UnitInfoPanelState.unit);

			// The consumable sell button sells one unit, matching the fixed 1 that
			// OnSellItemSuccess removes for consumables.
			button_sellconsumableitem.onClick.AddListener(() => {
				this.ProcessSellItem(this.haveId, 1);
			}
			);

			button_salvageconsumableitem.onClick.AddListener(() => {
				this.ProcessSalvage(this.haveId);
			}
			);

			// Uses the selected consumable on the selected unit. OnUseItemSuccess applies the
			// returned exp.
			button_useconsumableitem.onClick.AddListener(() => {
				this.ProcessUse(this.haveId, unitId);
			}
			);
		}

        /// <summary>
        /// OpenUnitInfoPanel calls this after SelectTabButton, so the field holds the requested tab
        /// even when SelectTabButton returned early because the old state already matched.
        /// </summary>
        void Reset(UnitInfoPanelState state)
        {
			unitInfoPanelState = state;
			ResetUnitUse();
		}
		#endregion MonoBehaviour

		#region Title
        /// <summary>
        /// Sets the title text, the title icon and which of the hire and craft buttons is visible
        /// for the given tab. The font refresh on lc_title runs after the text changes, so the new
        /// string gets the matching size and type.
        /// </summary>
        void SetTitle(UnitInfoPanelState state)
        {
            if (state == UnitInfoPanelState.unit)
            {
				#region Using LanguageManager
				lc_title.UpdateFontSize();
				lc_title.UpdateFontType();
				text_title.text = LanguageManager.Instance.GetTranslate("ui_unit");
				lc_title.UpdateFontSize();
				lc_title.UpdateFontType();
				#endregion Using LanguageManager

				icon_title.sprite = icon_unit;
                button_hire.gameObject.SetActive(true);
                button_craft.gameObject.SetActive(false);
            }
            else if (state == UnitInfoPanelState.item)
            {
				text_title.text = LanguageManager.Instance.GetTranslate("ui_item");
				lc_title.UpdateFontSize();
				lc_title.UpdateFontType();
				icon_title.sprite = icon_item;
                button_hire.gameObject.SetActive(false);
                button_craft.gameObject.SetActive(true);
            }
        }
		#endregion Title

		#region Main Panel
        /// <summary>
        /// Opens on the unit tab, with the weapon list prepared for the item tab.
        /// </summary>
        public void OpenUnitInfoPanel()
        {
			OpenUnitInfoPanel(UnitInfoPanelState.unit, EquipmentType.weapon);
        }

        /// <summary>
        /// Builds every part of the panel in a fixed order: selection and visibility, then the tab,
        /// the lighting, the unit list, the item list, the dock, the tab counts and finally the
        /// dock highlight. unitId must not be null; haveId may be null. EquipmentType.none opens
        /// the material list instead of an equipment list.
        /// </summary>
        public void OpenUnitInfoPanel(UnitInfoPanelState state, EquipmentType equipmentType = EquipmentType.weapon, string unitId = "", string haveId = null) // 유닛 선택창에서 페이지가 넘어오면 첫 번째 아이템 선택
		{
			// Marks the lobby as in the unit info view. CloseSalvageResultPanel returns to this
			// state and CloseUnitInfoPanel returns to root.
			lm.lobbySceneState = LobbySceneState.unitinfo;

			// A non-empty id is stored before SelectTabButton runs, so switching to the item tab
			// computes stats for the requested unit. MakeUnitList later clears the field and sets
			// it again from its own focus.
			if (!unitId.Equals(string.Empty)) {
				this.unitId = unitId;
			}
			somethingIsChanged = false;

			// Destroys any item rows still parented to the list before MakeItemList recycles its
			// tracked rows and creates new ones.
			DestroyChildGameObject(container_itemlist);

			SetUnitInfoPanelActive(true);
			WaitUnitChangeState(false);

			SelectTabButton(state);
			Reset(state);

			// While the panel is open, the scene uses the field theme's light intensity and sun
			// rotation. CloseUnitInfoPanel puts back the values from lm.stageThemeInfo.
			ThemeInfo stageThemeInfo = RepositoryManager.Instance.GetThemeInfo(StageTheme.field);
			lm.SetSunRotation(stageThemeInfo.intensity, stageThemeInfo.sunRotation);

			// The unit list opens with every type shown. It focuses the requested unit, or its
			// first entry when unitId is empty or not found.
			MakeUnitList(UnitType.all, unitId);
			// EquipmentType.none selects the material list. Any other value lists equipment of
			// that type and focuses haveId when it is given.
			if (equipmentType == EquipmentType.none) { // PageType이 NONE이면 Material
				MakeItemList(ItemType.material, equipmentType, haveId); // 아이템 선택창에서 페이지가 넘어오면 첫 번째 아이템 선택
			} else {
				MakeItemList(ItemType.equipment, equipmentType, haveId); // 아이템 선택창에서 페이지가 넘어오면 첫 번째 아이템 선택
			}
			MakeUnitDock();
			UpdateUnitListTabCount();
			UpdateItemListTabCount();
			// MakeUnitList highlighted the old dock entries, and MakeUnitDock then replaced them.
			// The highlight therefore has to be applied again to the new entries.
			UpdateDockUnitActive(this.unitId);
		}

		/// <summary>
		/// Recycles the item rows to ObjectPool, hides the panel through its canvas group and
		/// restores the lobby's own sun settings. The unit rows and dock entries stay until the
		/// next build destroys them.
		/// </summary>
		public void CloseUnitInfoPanel()
		{
			lm.lobbySceneState = LobbySceneState.root;

			foreach (ItemListItem itemListItem in itemListItems) {
				if (itemListItem != null) {
					ObjectPool.Recycle(itemListItem.gameObject);
				}
			}
			SetUnitInfoPanelActive(false);
			lm.SetSunRotation(lm.stageThemeInfo.intensity, lm.stageThemeInfo.sunRotation);
		}

		/// <summary>
		/// Alpha hides the panel visually and blocksRaycasts stops it from taking clicks, so a
		/// hidden panel does not intercept input meant for the lobby.
		/// </summary>
		void SetUnitInfoPanelActive(bool value)
		{
			if (value) {
				canvasGroup.alpha = 1f;
				canvasGroup.blocksRaycasts = true;
			}
			else {
				canvasGroup.alpha = 0f;
				canvasGroup.blocksRaycasts = false;
			}
		}
		#endregion Main Panel
			
		#region Unit List Panel
		/// <summary>
		/// Updates the hire and craft buttons on every call, then returns if the tab is already
		/// current. Otherwise it marks the chosen tab button, swaps the content and refreshes the
		/// chosen list. For the item tab it also shows stats for the selected unit.
		/// </summary>
		public void SelectTabButton(UnitInfoTabButton tabButton)
		{
			button_hire.gameObject.SetActive(false);
			button_craft.gameObject.SetActive(false);
			if(tabButton.unitInfoPanelState == UnitInfoPanelState.unit) {
				button_hire.gameObject.SetActive(true);
			} else {
                if (isWaitUnitChange) {
                    WaitUnitChangeState(false);
				}
				button_craft.gameObject.SetActive(true);
			}
			if (unitInfoPanelState == tabButton.unitInfoPanelState) {
				return;
			}
			foreach (UnitInfoTabButton _tabButton in buttons_unitinfo)
			{
				_tabButton.SetTabActive((_tabButton.unitInfoPanelState == tabButton.unitInfoPanelState));
			}

			tabcontent_unit.SetActive(false);
			tabcontent_item.SetActive(false);

			// The state field is set before UpdateUnitStats below, so that call sees the item tab
			// and draws the compare numbers for the selected item.
			if(tabButton.unitInfoPanelState == UnitInfoPanelState.unit) {
				tabcontent_unit.SetActive(true);
				unitInfoPanelState = UnitInfoPanelState.unit;

				UpdateUnitList();
				ResetDiffText();
			} else if (tabButton.unitInfoPanelState == UnitInfoPanelState.item) {
				tabcontent_item.SetActive(true);
				unitInfoPanelState = UnitInfoPanelState.item;
				UpdateItemList();

				UnitModel unitData = null;
				// With no unit selected, the first entry of playerUnitList is used, so this path
				// expects the player to own at least one unit.
				if (unitId == null || unitId.Equals(string.Empty)) {
					unitData = RepositoryManager.Instance.playerUnitList[0];
					unitId = unitData.unitId;
				} else {
					unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
				}
				UpdateUnitStats(unitData);
			}

			if (lm.tm.isTutorialRunning) {
				lm.tm.SetItem2();
			}
		}

		/// <summary>
		/// Same button and tab handling as the overload above, but it skips the list refresh and
		/// the tutorial hook. It stores the new state only at the end, so UpdateUnitStats here runs
		/// while the old state is still recorded.
		/// </summary>
		public void SelectTabButton(UnitInfoPanelState state)
		{
			button_hire.gameObject.SetActive(false);
			button_craft.gameObject.SetActive(false);
			if (state == UnitInfoPanelState.unit) {
				button_hire.gameObject.SetActive(true);
			} else {
                if (isWaitUnitChange) {
                    WaitUnitChangeState(false);
				}
				button_craft.gameObject.SetActive(true);
			}
			if (unitInfoPanelState == state) {
				return;
			}
			foreach (UnitInfoTabButton _tabButton in buttons_unitinfo) {
				_tabButton.SetTabActive((_tabButton.unitInfoPanelState == state));
			}
			tabcontent_unit.SetActive(false);
			tabcontent_item.SetActive(false);
			if (state == UnitInfoPanelState.unit) {
				tabcontent_unit.SetActive(true);
				ResetDiffText();
			} else if (state == UnitInfoPanelState.item) {
				tabcontent_item.SetActive(true);
				UnitModel unitData = null;
				if (unitId == null || unitId.Equals(string.Empty)) {
					unitData = RepositoryManager.Instance.playerUnitList[0];
					unitId = unitData.unitId;
				} else {
					unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
				}
				UpdateUnitStats(unitData);
			}
			unitInfoPanelState = state;
		}

		/// <summary>
		/// Both methods only set the state field; no tab visuals change. SelectItemListItem uses
		/// ShowItemPanel.
		/// </summary>
		void ShowUnitPanel()
		{
			unitInfoPanelState = UnitInfoPanelState.unit;
		}


		public void ShowItemPanel()
		{
			unitInfoPanelState = UnitInfoPanelState.item;
		}

		/// <summary>
		/// Refreshes each unit row and highlights the row whose unit matches unitId. It then moves
		/// the scroll content only as far as needed to make the selected row visible. The layout
		/// numbers assume rows of three items 122 high, gaps of 10 and a viewport 350 high.
		/// </summary>
		public void UpdateUnitList()
		{
			int selectedIndex = -1;
			for (int i = 0; i < unitListItems.Count; i++) {
				unitListItems[i].UpdateListItem();
				unitListItems[i].SetActiveState(unitListItems[i].unitData.unitId.Equals(unitId));
				if (unitListItems[i].unitData.unitId.Equals(unitId)) {
					selectedIndex = i;
				}
			}

			float containerHeight = 350;
			float unitListItemHeight = 122;
			float unitListItemGap = 10;
			int maxItemCountPerRow = 3;

			int totalItem = unitListItems.Count;
			int totalRowCount = Mathf.CeilToInt((float)totalItem / (float)maxItemCountPerRow);

			// With no match, selectedIndex stays -1. C# integer division truncates toward zero, so
			// -1 / 3 is 0 and the first row is used.
			int selectedRowIndex = selectedIndex / maxItemCountPerRow;

			// Worked example: 10 units make 4 rows, so the list is 122*4 + 10*5 = 538 high and can
			// scroll up to maxY = 538 - 350 = 188. Selecting index 7 gives row 2, currentY = 2*132
			// = 264, clampY_bottom = 264 - 350 + 122 + 20 = 56, clampY = 188 and clampY_top = 56.
			float totalListHeight = unitListItemHeight * totalRowCount + unitListItemGap * (totalRowCount + 1);
			float minY = 0;
			float maxY = totalListHeight - containerHeight;
			maxY = maxY < 0 ? 0 : maxY;
			float currentY = selectedRowIndex * (unitListItemHeight + unitListItemGap);
			float clampY_bottom = currentY - containerHeight + unitListItemHeight + unitListItemGap * 2;
			float clampY = currentY > maxY ? maxY : currentY;
			float clampY_top = clampY_bottom < minY ? minY : clampY_bottom;
			RectTransform contentRT = container_unitlist.GetComponent<RectTransform>();
			// The content moves only when its y lies outside clampY_bottom..currentY. In the
			// example, a y of 0 is clamped to 56, scrolling just far enough to reveal row 2, while
			// a y already between 56 and 264 is left alone.
			if (contentRT.anchoredPosition.y < clampY_bottom || contentRT.anchoredPosition.y > currentY) {
				float y = Mathf.Clamp(contentRT.anchoredPosition.y, clampY_top, clampY);
				contentRT.anchoredPosition = new Vector2(contentRT.anchoredPosition.x, y);
			}
		}

		/// <summary>
		/// Rebuilds the unit rows for one unit type, or for all types, and selects a unit.
		/// focusUnitId must not be null. An empty or unmatched id selects the first unit that
		/// passes the filter.
		/// </summary>
		public void MakeUnitList(UnitType unitType, string focusUnitId = "")
		{
			this.unitType = unitType;
			// Old rows are destroyed and the tracked list is cleared before ResetUnitStats empties
			// unitId, so nothing refers to the previous selection while the rows are rebuilt.
			DestroyChildGameObject(container_unitlist);
			unitListItems.Clear();

			ResetUnitStats();

			int focusedIndex = -1;

			foreach (UnitTypeTab tab in buttons_unittypetab)
			{
				tab.SetButtonActive(tab.unitType == unitType);
			}
			UnitModel focusUnitData = null;
			int count = RepositoryManager.Instance.playerUnitList.Count;

			// The sort runs on RepositoryManager's own playerUnitList, so anything else reading
			// that list sees the new order. Datetime puts the oldest unit first.
			if (GameManager.Instance.GetUnitListSort() == SortType.datetime) {
				RepositoryManager.Instance.playerUnitList.Sort((a, b) => {
					return (a.creationDateTime).CompareTo(b.creationDateTime);
				});
			} else if (GameManager.Instance.GetUnitListSort() == SortType.level) {
				// Level order is descending by rebirth * unitUpgradeMaxLevel + level, so one
				// rebirth outranks any level. A unit at rebirth 1, level 1 scores
				// unitUpgradeMaxLevel + 1 and sorts above a unit at rebirth 0 and maximum level.
				RepositoryManager.Instance.playerUnitList.Sort((a, b) => {
					return (b.unitMeta.rebirth * RepositoryManager.unitUpgradeMaxLevel + b.unitMeta.level).CompareTo(a.unitMeta.rebirth * RepositoryManager.unitUpgradeMaxLevel + a.unitMeta.level);
				});
			}
			for (int i = 0; i < count; i++) {
				UnitModel unitData = RepositoryManager.Instance.playerUnitList[i];
				if (unitType != UnitType.all) {
					if (unitData.unitType != unitType) {
						continue;
					}
				}
				// The first unit that passes the filter is the default focus. A later exact match
				// on focusUnitId replaces it, so the match wins wherever it sits.
				if (focusUnitData == null) { //Default
					focusUnitData = unitData;
					focusedIndex = i;
				}
				if (!focusUnitId.Equals(string.Empty)) {
					if (unitData.unitId.Equals(focusUnitId)) {
						focusUnitData = unitData;
						focusedIndex = i;
					}
				}
				Transform newListItem = Instantiate(listitem_unit);
				newListItem.name = "Button_unit_" + unitData.name;
				newListItem.SetParent(container_unitlist);
				newListItem.localScale = Vector3.one;
				newListItem.position = Vector2.zero;
				UnitListItem listItem = newListItem.GetComponent<UnitListItem>();
				listItem.Init(this, unitData, UnitSlotType.list);
				unitListItems.Add(listItem);
			}

			// If the filter left no units, unitId stays empty after ResetUnitStats and only an
			// error is logged.
			if (focusUnitData != null) {
				this.unitId = focusUnitData.unitId;
				SelectUnitListItem(focusUnitData, false);
			} else {
				Debug.LogError("what happend? no unit?");
			}
			// Forces the canvas layout to be recomputed now, so the newly parented rows have their
			// positions in this frame.
			Canvas.ForceUpdateCanvases();
		}

		/// <summary>
		/// Counts units per type into an array indexed by UnitType values, which requires human,
		/// skeleton, goblin, beast and all to have values no greater than giant. Tab i gets
		/// tabCount[i], so buttons_unittypetab must be ordered like the enum and be no longer than
		/// the array.
		/// </summary>
		void UpdateUnitListTabCount()
		{
			int[] tabCount = new int[(int)UnitType.giant + 1];

			//카운팅
			foreach (UnitModel unit in RepositoryManager.Instance.playerUnitList)
			{
				if (unit.unitType == UnitType.human)
				{
					tabCount[(int)UnitType.human]++;
				}
				else if (unit.unitType == UnitType.skeleton)
				{
					tabCount[(int)UnitType.skeleton]++;
				}
				else if (unit.unitType == UnitType.goblin)
				{
					tabCount[(int)UnitType.goblin]++;
				}
				else if (unit.unitType == UnitType.giant)
				{
					tabCount[(int)UnitType.giant]++;
				}
				else if (unit.unitType == UnitType.beast)
				{
					tabCount[(int)UnitType.beast]++;
				}
			}
			tabCount[(int)UnitType.all] = RepositoryManager.Instance.playerUnitList.Count;

			for (int i = 0; i < buttons_unittypetab.Length; i++) {
				buttons_unittypetab[i].text_count.text = tabCount[i].ToString();
				buttons_unittypetab[i].count = tabCount[i];
			}
		}

		/// <summary>
		/// Fills six fixed slots: weapon, tool, armor and accessory equipment, then materials, then
		/// consumables. buttons_itemtypetab must therefore have at most six tabs in that order.
		/// Entries with quantity below 1 are skipped, and equipped items count only while equipped
		/// items are visible, mirroring the ownerId filter in MakeItemList.
		/// </summary>
		void UpdateItemListTabCount()
		{
			int[] tabCount = new int[6];

			//카운팅
			foreach (UnitItem unitItem in RepositoryManager.Instance.playerItemList) {
				if (unitItem.quantity < 1) {
					continue;
				}
				ItemModel itemData = RepositoryManager.Instance.GetItemData(unitItem.itemId);
				if (itemData.itemType == ItemType.equipment) {
					EquipmentModel equipmentData = (EquipmentModel)itemData;
					if (GameManager.Instance.IsEquippedItemVisible()) {
						if (equipmentData.equipmentType == EquipmentType.weapon) {
							tabCount[0]++;
						} else if (equipmentData.equipmentType == EquipmentType.tool) {
							tabCount[1]++;
						} else if (equipmentData.equipmentType == EquipmentType.armor) {
							tabCount[2]++;
						} else if (equipmentData.equipmentType == EquipmentType.accessory) {
							tabCount[3]++;
						}
					} else {
						if (unitItem.ownerId == null) {
							if (equipmentData.equipmentType == EquipmentType.weapon) {
								tabCount[0]++;
							} else if (equipmentData.equipmentType == EquipmentType.tool) {
								tabCount[1]++;
							} else if (equipmentData.equipmentType == EquipmentType.armor) {
								tabCount[2]++;
							} else if (equipmentData.equipmentType == EquipmentType.accessory) {
								tabCount[3]++;
							}
						}
					}
				} else if (itemData.itemType == ItemType.material) {
					tabCount[4]++;
				} else if (itemData.itemType == ItemType.consumable) {
					tabCount[5]++;
				}
			}

			for (int i = 0; i < buttons_itemtypetab.Length; i++) {
				buttons_itemtypetab[i].text_count.text = tabCount[i].ToString();
				buttons_itemtypetab[i].count = tabCount[i];
			}
		}

		/// <summary>
		/// Shows the given unit's stats, then refreshes the unit rows, which scrolls to the
		/// selection, and highlights the unit in the dock. UpdateUnitStats sets unitId first, so
		/// the two later calls see the new selection.
		/// </summary>
		public void SelectUnitListItem(UnitModel unitData, bool isPanelMove)
		{
			if (isPanelMove) {
				if (unitInfoPanelState == UnitInfoPanelState.unit) { //do nothing;
                } else if (unitInfoPanelState == UnitInfoPanelState.item) {
				}
			}
			UpdateUnitStats(unitData);
			UpdateUnitList();
			UpdateDockUnitActive(unitData.unitId);
		}

		/// <summary>
		/// Empties the stat sheet and unitId. Callers that need a unit afterwards must select one
		/// again, as MakeUnitList does.
		/// </summary>
		public void ResetUnitStats()
		{
			unitId = string.Empty;
			text_unitname.text = string.Empty;
			text_unitlevel.text = string.Empty;
			image_unitclass.enabled = false;
			slider_exp.maxValue = 0;
			slider_exp.value = 0;
			text_exp.text = string.Empty;
			foreach (Transform wrapper in wrappers_equipment) {
				DestroyChildGameObject(wrapper);
			}
		}

		/// <summary>
		/// Redraws the preview, level, exp bar, upgrade cost, equipment icons and the six stat
		/// totals for one unit, and stores its id in unitId. Each total is the unit's base value
		/// plus the upgrade row for its current level, plus item values from the equipped slots. A
		/// total is highlighted when its item part is non-zero.
		/// </summary>
		public void UpdateUnitStats(UnitModel unitData)
		{
			List<EquipmentSlot> equipmentSlotDataList = PlayerManager.Instance.GetEquipmentSlotsData(true, unitData.unitId);
			uim.UpdateUnitPreview(unitData, RepositoryManager.Instance.GetPlayerUnitStyle(unitData.unitId), equipmentSlotDataList);
			unitId = unitData.unitId;
			UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);
			// The upgrade row for the current level supplies the level bonus added to every base
			// stat below.
			UnitUpgrade unitUpgradeData = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitMeta.level);
			List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);

			text_unitname.text = unitData.name;
			text_unitlevel.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + unitData.unitMeta.level;
			lc_unitlevel.UpdateFontSize();
			lc_unitlevel.UpdateFontType();
			image_unitclass.enabled = true;

			button_upgradeunit.gameObject.SetActive(false);
			button_unitinfo.gameObject.SetActive(false);
			// Below the maximum level, the bar fills toward the next level's exp threshold. For
			// example, exp 40 with a next threshold of 100 shows 40/100 and the info button. At
			// 100 or more, the bar takes the full colour and the upgrade button appears instead.
			if (unitMeta.level < RepositoryManager.unitUpgradeMaxLevel) {
				image_upgradeunitcurrencytype.gameObject.SetActive(true);
				text_upgradeunitcost.gameObject.SetActive(true);

				UnitUpgrade nowUnitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitMeta.level);
				UnitUpgrade nextUnitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitMeta.level + 1);
				text_exp.text = unitMeta.exp + "/" + nextUnitUpgrade.exp;
				slider_exp.maxValue = nextUnitUpgrade.exp;
				slider_exp.value = unitMeta.exp;

				if (nextUnitUpgrade.currencyType == MaterialType.coin) {
					image_upgradeunitcurrencytype.sprite = sprite_coin;
				} else if (nextUnitUpgrade.currencyType == MaterialType.gem) {
					image_upgradeunitcurrencytype.sprite = sprite_gem;
				}
				text_upgradeunitcost.text = string.Format("{0:n0}", nextUnitUpgrade.currencyValue);

				if (unitMeta.exp >= nextUnitUpgrade.exp) {
					image_sliderfill.color = color_sliderfillfull;
					button_upgradeunit.gameObject.SetActive(true);
					// The cost turns red when the player lacks enough of the currency the next
					// upgrade asks for, coin or gem; otherwise it is white.
					if (!PlayerManager.Instance.HasEnoughCoin(nextUnitUpgrade.currencyValue) && nextUnitUpgrade.currencyType == MaterialType.coin) {
						text_upgradeunitcost.color = Color.red;
					} else if (!PlayerManager.Instance.HasEnoughGem(nextUnitUpgrade.currencyValue) && nextUnitUpgrade.currencyType == MaterialType.gem) {
						text_upgradeunitcost.color = Color.red;
					} else {
						text_upgradeunitcost.color = Color.white;
					}
				} else {
					button_unitinfo.gameObject.SetActive(true);

					image_sliderfill.color = color_sliderfillnormal;
				}
			} else {
				button_unitinfo.gameObject.SetActive(true);

				image_upgradeunitcurrencytype.gameObject.SetActive(false);
				text_upgradeunitcost.gameObject.SetActive(false);
				text_exp.text = LanguageManager.Instance.GetTranslate("ui_maxlevel");
				lc_exp.UpdateFontSize();
				lc_exp.UpdateFontType();
				slider_exp.maxValue = 1;
				slider_exp.value = 1;
				image_sliderfill.color = color_sliderfillfull;
			}


			// Equipment icons are rebuilt for every slot index covered by wrappers_equipment.
			// Slots 0 and 1 share wrapper 0. ProcessEquipItem takes off whatever is in the other
			// of those two slots, so at most one icon lands there.
			foreach (Transform wrapper in wrappers_equipment) {
				DestroyChildGameObject(wrapper);
			}
			equippedItems.Clear();
			for (int i = 0; i < wrappers_equipment.Length; i++) {
				UnitItem unitItem = RepositoryManager.Instance.GetPlayerItem(unitId, i);
				int gameObjectIndex = i;
				if (i == 0 || i == 1) {
					gameObjectIndex = 0;
				}
				if (unitItem != null) {
					ItemModel itemData = RepositoryManager.Instance.GetItemData(unitItem.itemId);

					Transform newListItem = Instantiate(listitem_item);
					newListItem.name = "Button_item_" + itemData.name;
					newListItem.SetParent(wrappers_equipment[gameObjectIndex]);
					newListItem.localScale = Vector3.one;
					newListItem.localPosition = Vector2.zero;
					ItemListItem listItem = newListItem.GetComponent<ItemListItem>();
					listItem.Init(this, unitItem, itemData, ItemSlotType.equipment);
					equippedItems.Add(listItem);
				}
			}
			int baseLife = (int)Stats.GetStartingLife(unitData, unitUpgradeData, unitItems);
			int baseDamage = (int)Stats.GetDamage(unitData, unitUpgradeData, unitItems, 0, DamageType.physical);
			int baseMagicDamage = (int)Stats.GetDamage(unitData, unitUpgradeData, unitItems, 0, DamageType.magic);
			int baseDefense = (int)Stats.GetDefense(unitData, unitUpgradeData, unitItems);
			int baseEfficiency = (int)Stats.GetEfficiency(unitData, unitUpgradeData, unitItems, 0);
			int baseMagicDefense = (int)Stats.GetMagicResist(unitData, unitUpgradeData, unitItems);
			//Total Life
			int totalBaseLife = unitData.baseLife + unitUpgradeData.life;
			// The life bonus starts from the options on all equipped items. The ring and amulet
			// blocks below add their own life values to it.
			int optionalLife = 0;
			optionalLife += (int)Stats.GetOptionalStatFromEquipments(UnitProp.life, unitItems);

			//Total Damage
			int totalBaseAttack = unitData.baseAttack + unitUpgradeData.attack;
			int totalWeaponAttack = 0;
			int totalStaffAttack = 0;

			// unitItems is indexed by UnitEquipment's slot indices, with null for an empty slot. A
			// staff adds its damage plus the upgrade main value to the magic total; any other
			// weapon adds to the physical total.
			UnitItem weaponData = unitItems[UnitEquipment.weaponSlotIndex];
			if (weaponData != null) {
				string subType = GetEquipmentSubType((EquipmentModel)RepositoryManager.Instance.GetItemData(weaponData.itemId));
				WeaponModel equipmentData = (WeaponModel)RepositoryManager.Instance.GetItemData(weaponData.itemId);
				ItemUpgrade weaponItemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(subType, weaponData.level);
				if (equipmentData.weaponType == WeaponType.staff) {
					totalStaffAttack += equipmentData.damage + weaponItemUpgradeData.mainProp;
				} else {
					totalWeaponAttack += equipmentData.damage + weaponItemUpgradeData.mainProp;
				}
			}

			// The ring adds attack to the physical total and life to the life bonus. The amulet
			// below adds magic instead of attack.
			UnitItem ringData = unitItems[UnitEquipment.ringSlotIndex];
			if (ringData != null) {
				string subType = GetEquipmentSubType((EquipmentModel)RepositoryManager.Instance.GetItemData(ringData.itemId));
				AccessoryModel accessoryData = (AccessoryModel)RepositoryManager.Instance.GetItemData(ringData.itemId);
				ItemUpgrade accessoryItemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(subType, ringData.level);
				totalWeaponAttack += accessoryData.attack + accessoryItemUpgradeData.mainProp;
				optionalLife += accessoryData.life + (int)accessoryItemUpgradeData.subProp;
			}

			UnitItem amuletData = unitItems[UnitEquipment.amuletSlotIndex];
			if (amuletData != null) {
				string subType = GetEquipmentSubType((EquipmentModel)RepositoryManager.Instance.GetItemData(amuletData.itemId));
				AccessoryModel accessoryData = (AccessoryModel)RepositoryManager.Instance.GetItemData(amuletData.itemId);
				ItemUpgrade accessoryItemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(subType, amuletData.level);
				totalStaffAttack += accessoryData.magic + accessoryItemUpgradeData.mainProp;
				optionalLife += accessoryData.life + (int)accessoryItemUpgradeData.subProp;
			}
			// Option bonuses from all equipped items are added last, then the total is formatted.
			totalWeaponAttack += (int)Stats.GetOptionalStatFromEquipments(UnitProp.damage_physical, unitItems);
			string attack = string.Empty;
			// Worked example: base attack 12 plus upgrade attack 3 gives 15. A sword with damage 8
			// and upgrade main value 2 gives 10, so the label shows 25 inside a colour tag. If the
			// item part sums to exactly 0, the plain 15 is shown.
			if (totalWeaponAttack != 0) {
				attack = $"<color=#4EAFFF>{totalBaseAttack + totalWeaponAttack}</color>";
			} else {
				attack = totalBaseAttack.ToString();
			}
			int totalBaseMagicAttack = unitData.baseMagicAttack + unitUpgradeData.magicAttack;
			
			totalStaffAttack += (int)Stats.GetOptionalStatFromEquipments(UnitProp.damage_magic, unitItems);
			string magicAtk = string.Empty;
			if (totalStaffAttack != 0) {
				magicAtk = $"<color=#4EAFFF>{totalBaseMagicAttack + totalStaffAttack}</color>";
			} else {
				magicAtk = totalBaseMagicAttack.ToString();
			}

			//Total Efficiency
			int totalBaseEfficienct = unitData.baseEfficiency + unitUpgradeData.efficiency;
			// Efficiency follows the same pattern, with the tool slot as its only main item
			// source.
			int totalToolEfficiency = 0;

			UnitItem toolData = unitItems[UnitEquipment.toolSlotIndex];
			if (toolData != null) {
				string subType = GetEquipmentSubType((EquipmentModel)RepositoryManager.Instance.GetItemData(toolData.itemId));
				ToolModel equipmentData = (ToolModel)RepositoryManager.Instance.GetItemData(toolData.itemId);
				ItemUpgrade itemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(subType, toolData.level);
				totalToolEfficiency += equipmentData.efficiency + itemUpgradeData.mainProp;
			}
			totalToolEfficiency += (int)Stats.GetOptionalStatFromEquipments(UnitProp.efficiency, unitItems);
			string efficiency = string.Empty;
			if (totalToolEfficiency != 0) {
				efficiency = $"<color=#4EAFFF>{totalBaseEfficienct + totalToolEfficiency}</color>";
			} else {
				efficiency = totalBaseEfficienct.ToString();
			}

			//Total Defense
			int totalBaseDefense = unitData.baseDefense + unitUpgradeData.defense;
			// Body armor, shield and helm each add their defense plus upgrade main value before
			// the option bonuses.
			int totalArmorDefense = 0;
			UnitItem bodyArmorData = unitItems[UnitEquipment.bodyarmorSlotIndex];
			if (bodyArmorData != null) {
				string subType = GetEquipmentSubType((EquipmentModel)RepositoryManager.Instance.GetItemData(bodyArmorData.itemId));
				ArmorModel equipmentData = (ArmorModel)RepositoryManager.Instance.GetItemData(bodyArmorData.itemId);
				ItemUpgrade itemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(subType, bodyArmorData.level);
				totalArmorDefense += equipmentData.defense + itemUpgradeData.mainProp;
			}
			UnitItem shieldData = unitItems[UnitEquipment.shieldSlotIndex];
			if (shieldData != null) {
				string subType = GetEquipmentSubType((EquipmentModel)RepositoryManager.Instance.GetItemData(shieldData.itemId));
				ArmorModel equipmentData = (ArmorModel)RepositoryManager.Instance.GetItemData(shieldData.itemId);
				ItemUpgrade itemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(subType, shieldData.level);
				totalArmorDefense += equipmentData.defense + itemUpgradeData.mainProp;
			}
			UnitItem helmData = unitItems[UnitEquipment.helmSlotIndex];
			if (helmData != null) {
				string subType = GetEquipmentSubType((EquipmentModel)RepositoryManager.Instance.GetItemData(helmData.itemId));
				ArmorModel equipmentData = (ArmorModel)RepositoryManager.Instance.GetItemData(helmData.itemId);
				ItemUpgrade itemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(subType, helmData.level);
				totalArmorDefense += equipmentData.defense + itemUpgradeData.mainProp;
			}
			totalArmorDefense += (int)Stats.GetOptionalStatFromEquipments(UnitProp.defense, unitItems);
			string defense = string.Empty;
			if (totalArmorDefense != 0) {
				defense = $"<color=#4EAFFF>{totalBaseDefense + totalArmorDefense}</color>";
			} else {
				defense = totalBaseDefense.ToString();
			}

			//Magic Resist
			int totalMagicResist = unitData.baseMagicResist + unitUpgradeData.magicResist;
			// Magic resist gets no main item value, only option bonuses.
			int totalMagicResistDef = (int)Stats.GetOptionalStatFromEquipments(UnitProp.resist_magic, unitItems);
			string magicResist = string.Empty;
			if (totalMagicResistDef != 0) {
				magicResist = $"<color=#4EAFFF>{totalMagicResist + totalMagicResistDef}</color>";
			} else {
				magicResist = totalMagicResist.ToString();
			}

			string life_string = string.Empty;
			if (optionalLife != 0) {
				life_string = $"<color=#4EAFFF>{totalBaseLife + optionalLife}</color>";
			} else {
				life_string = totalBaseLife.ToString();
			}

			text_damage_physical.text = attack;
			text_damage_magic.text = magicAtk;
			text_efficiency.text = efficiency;
			text_defense.text = defense;
			text_life.text = life_string;
			text_resist_magic.text = magicResist;

			ResetDiffText();
			// The compare labels are cleared and, on the item tab, drawn again for the selected
			// item against this unit's new stats.
			if (unitInfoPanelState == UnitInfoPanelState.item) {
				//스탯 Update 후에 선택된걸 가지고 비교 처리
				MakeItemDiff();
			}
		}
		#endregion Unit List Panel

		#region Unit Dock Panel
		/// <summary>
		/// Highlights the dock entry holding the given unit and clears the rest in white. Every
		/// dock entry must carry unitData.
		/// </summary>
		public void UpdateDockUnitActive(string unitId)
		{
			foreach (LobbyDockUnitListItem dockUnit in dockUnits)
			{
				dockUnit.SetActiveState(dockUnit.unitData.unitId.Equals(unitId), Color.white);
			}
		}

		/// <summary>
		/// Highlights the equipped icon whose haveId matches. MakeItemList passes string.Empty when
		/// its list is empty.
		/// </summary>
		public void UpdateEquippedItemActive(string haveId)
		{
			foreach (ItemListItem equippedItem in equippedItems) {
				equippedItem.SetActiveState(equippedItem.unitItem.haveId.Equals(haveId));
			}
		}
		#endregion Unit Dock Panel

		#region Item List Panel
		/// <summary>
		/// Fills the compare labels with what equipping the selected item would change for the
		/// selected unit: the item's option and main values minus those of the item already in the
		/// same slot. Nothing is drawn when no item is found, the item already belongs to this
		/// unit, it is not equipment, the unit is a giant, or the unit tab is current. Callers run
		/// ResetDiffText first, since only non-zero labels are switched on here.
		/// </summary>
		void MakeItemDiff()
		{
			bool willMakeItemDiff = true;
			UnitItem itemData = RepositoryManager.Instance.GetPlayerItemByHaveId(haveId);
			if (itemData == null || (itemData.ownerId != null && itemData.ownerId.Equals(unitId))) {
				willMakeItemDiff = false;
				return;
			}
			ItemModel itemModel = RepositoryManager.Instance.GetItemData(itemData.itemId);
			if (itemModel == null || itemModel.itemType != ItemType.equipment) {
				willMakeItemDiff = false;
				return;
			}
			UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
			if (unitData.unitType == UnitType.giant) {
				willMakeItemDiff = false;
				return;
			}
			if (unitInfoPanelState == UnitInfoPanelState.unit) {
				willMakeItemDiff = false;
				return;
			}

			//Equipment만 스탯 보여줌
			//유닛이 장착할 수 있는 상태만 뷰에 보여줌

			//현재 유닛 스탯에서 뺐다 꼈을때의 델타스탯을 비교함
			if (willMakeItemDiff)
			{
				//부위 인덱스
				int equipmentIndex = -1;
				EquipmentModel equipmentData = (EquipmentModel)itemModel;

				//아이템 속성 + 레벨별로 증가되는 속성 적용
				int life = (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.life, itemData);
				int efficiency = (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.efficiency, itemData);
				int damage_physical = (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.damage_physical, itemData);
				int defense = (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.defense, itemData);
				int damage_magic = (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.damage_magic, itemData);
				int magic_resist = (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.resist_magic, itemData);

				// The upgrade row for the item's current level gives its main value, which the
				// branches below add to the stat that matches the item's slot.
				ItemUpgrade itemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(Stats.GetEquipmentSubType(equipmentData), itemData.level);

				// Worked example with no extra options: a sword with damage 10 and main value 2
				// adds 12 physical. If the unit wears an axe with damage 8 and main value 1, 9 is
				// subtracted below, so the physical label shows +3 in green. A staff instead puts
				// its damage into magic, so magic rises and physical falls.
				if (equipmentData.equipmentType == EquipmentType.weapon) {
					WeaponModel weaponData = (WeaponModel)equipmentData;
					equipmentIndex = UnitEquipment.weaponSlotIndex;

					if (weaponData.weaponType == WeaponType.staff) {
						damage_magic += weaponData.damage + itemUpgradeData.mainProp;
					} else {
						damage_physical += weaponData.damage + itemUpgradeData.mainProp;
					}
				}
				else if (equipmentData.equipmentType == EquipmentType.tool) {
					ToolModel toolData = (ToolModel)equipmentData;
					equipmentIndex = UnitEquipment.toolSlotIndex;

					efficiency += toolData.efficiency + itemUpgradeData.mainProp;
				}
				else if (equipmentData.equipmentType == EquipmentType.armor) {
					ArmorModel armorData = (ArmorModel)equipmentData;
					if (armorData.armorType == ArmorType.bodyarmor) {
						equipmentIndex = UnitEquipment.bodyarmorSlotIndex;
					} else if (armorData.armorType == ArmorType.shield) {
						equipmentIndex = UnitEquipment.shieldSlotIndex;
					} else if (armorData.armorType == ArmorType.helm) {
						equipmentIndex = UnitEquipment.helmSlotIndex;
					}
					defense += armorData.defense + itemUpgradeData.mainProp;
				}
				else if (equipmentData.equipmentType == EquipmentType.accessory) {
					AccessoryModel accessoryData = (AccessoryModel)equipmentData;
					if (accessoryData.accessoryType == AccessoryType.amulet) {
						equipmentIndex = UnitEquipment.amuletSlotIndex;
						damage_magic += accessoryData.magic + itemUpgradeData.mainProp;
					} else if (accessoryData.accessoryType == AccessoryType.ring) {
						equipmentIndex = UnitEquipment.ringSlotIndex;

						damage_physical += accessoryData.attack + itemUpgradeData.mainProp;
					}
				}

				// Looks up the item worn in the slot picked above. When the slot is empty, the
				// candidate's values stand as they are.
				UnitItem equippedItemData = RepositoryManager.Instance.GetPlayerItem(unitId, equipmentIndex);
				if(equippedItemData != null) {
					EquipmentModel equippedEquipmentData = (EquipmentModel)RepositoryManager.Instance.GetItemData(equippedItemData.itemId);

					//아이템 속성 + 레벨별로 증가되는 속성 적용
					//어차피 이 부분이 실행됐다는건 장착중인 아이템이 있다는 소리니까 대입 때리는게 아니라 그냥 빼줌
					life -= (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.life, equippedItemData);
					efficiency -= (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.efficiency, equippedItemData);
					damage_physical -= (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.damage_physical, equippedItemData);
					defense -= (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.defense, equippedItemData);
					damage_magic -= (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.damage_magic, equippedItemData);
					magic_resist -= (int)Stats.GetOptionalStatFromSpecificEquipment(UnitProp.resist_magic, equippedItemData);

					ItemUpgrade equippedItemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(Stats.GetEquipmentSubType(equippedEquipmentData), equippedItemData.level);

					if(equippedEquipmentData.equipmentType == EquipmentType.weapon) {
						WeaponModel equippedWeaponData = (WeaponModel)equippedEquipmentData;
						equipmentIndex = UnitEquipment.weaponSlotIndex;

						if(equippedWeaponData.weaponType == WeaponType.staff) {
							damage_magic -= equippedWeaponData.damage + equippedItemUpgradeData.mainProp;
						} else {
							damage_physical -= equippedWeaponData.damage + equippedItemUpgradeData.mainProp;
						}
					}
					else if(equippedEquipmentData.equipmentType == EquipmentType.tool) {
						ToolModel equippedToolData = (ToolModel)equippedEquipmentData;
						equipmentIndex = UnitEquipment.toolSlotIndex;

						efficiency -= equippedToolData.efficiency + equippedItemUpgradeData.mainProp;
					}
					else if(equippedEquipmentData.equipmentType == EquipmentType.armor) {
						ArmorModel equippedArmorData = (ArmorModel)equippedEquipmentData;
						if(equippedArmorData.armorType == ArmorType.bodyarmor) {
							equipmentIndex = UnitEquipment.bodyarmorSlotIndex;
						} else if(equippedArmorData.armorType == ArmorType.shield) {
							equipmentIndex = UnitEquipment.shieldSlotIndex;
						} else if(equippedArmorData.armorType == ArmorType.helm) {
							equipmentIndex = UnitEquipment.helmSlotIndex;
						}

						defense -= equippedArmorData.defense + equippedItemUpgradeData.mainProp;
					}
					else if(equippedEquipmentData.equipmentType == EquipmentType.accessory) {
						AccessoryModel equippedAccessoryData = (AccessoryModel)equippedEquipmentData;
						if(equippedAccessoryData.accessoryType == AccessoryType.amulet) {
							equipmentIndex = UnitEquipment.amuletSlotIndex;

							damage_magic -= equippedAccessoryData.magic + equippedItemUpgradeData.mainProp;
						} else if(equippedAccessoryData.accessoryType == AccessoryType.ring) {
							equipmentIndex = UnitEquipment.ringSlotIndex;

							damage_physical -= equippedAccessoryData.attack + equippedItemUpgradeData.mainProp;
						}
					}
				} else { //장착중인 장비가 없ㅇ면 그냥 Diff로 보여줌
				}

				//diff창 보여주면 댐
				if (life != 0) {
					// Positive values get a leading + and turn green. Negative values already
					// carry a minus from ToString and turn red. Zero leaves the label hidden.
					text_diff[lifeStatIndex].gameObject.SetActive(true);
					text_diff[lifeStatIndex].text = life > 0 ? "+" + life : life.ToString();
					text_diff[lifeStatIndex].color = life > 0 ? Color.green : Color.red;
				}
				if (efficiency != 0) {
					text_diff[efficiencyStatIndex].gameObject.SetActive(true);
					text_diff[efficiencyStatIndex].text = efficiency > 0 ? "+" + efficiency : efficiency.ToString();
					text_diff[efficiencyStatIndex].color = efficiency > 0 ? Color.green : Color.red;
				}
				if (damage_physical != 0) {
					text_diff[physicalDamageStatIndex].gameObject.SetActive(true);
					text_diff[physicalDamageStatIndex].text = damage_physical > 0 ? "+" + damage_physical : damage_physical.ToString();
					text_diff[physicalDamageStatIndex].color = damage_physical > 0 ? Color.green : Color.red;
				}
				if (defense != 0) {
					text_diff[defenseStatIndex].gameObject.SetActive(true);
					text_diff[defenseStatIndex].text = defense > 0 ? "+" + defense : defense.ToString();
					text_diff[defenseStatIndex].color = defense > 0 ? Color.green : Color.red;
				}
				if (damage_magic != 0) {
					text_diff[magicDamageStatIndex].gameObject.SetActive(true);
					text_diff[magicDamageStatIndex].text = damage_magic > 0 ? "+" + damage_magic : damage_magic.ToString();
					text_diff[magicDamageStatIndex].color = damage_magic > 0 ? Color.green : Color.red;
				}
				if (magic_resist != 0) {
					text_diff[magicResistStatIndex].gameObject.SetActive(true);
					text_diff[magicResistStatIndex].text = magic_resist > 0 ? "+" + magic_resist : magic_resist.ToString();
					text_diff[magicResistStatIndex].color = magic_resist > 0 ? Color.green : Color.red;
				}
			}
		}

		/// <summary>
		/// Hides every compare label. MakeItemDiff switches back on only the ones it fills.
		/// </summary>
		void ResetDiffText()
		{
			foreach (TextMeshProUGUI diffText in text_diff)
			{
				diffText.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Same refresh and scroll logic as UpdateUnitList, applied to the item rows, with five
		/// items per row 76 high, gaps of 10 and a header gap of 10 at top and bottom.
		/// </summary>
		public void UpdateItemList()
		{
			int selectedIndex = -1;
			for (int i = 0; i < itemListItems.Count; i++) {
				itemListItems[i].UpdateListItem();
				itemListItems[i].SetActiveState(itemListItems[i].unitItem.haveId.Equals(haveId));
				if (itemListItems[i].unitItem.haveId.Equals(haveId)) {
					selectedIndex = i;
				}
			}

			float containerHeight = 350;
			float unitListItemHeight = 76;
			float unitListItemGap = 10;
			float headerGap = 10;
			int maxItemCountPerRow = 5;

			int totalItem = itemListItems.Count;
			int totalRowCount = Mathf.CeilToInt((float)totalItem / (float)maxItemCountPerRow);

			int selectedRowIndex = selectedIndex / maxItemCountPerRow;

			// Example: 12 items make 3 rows, so the list is (76+10)*3 + 20 - 10 = 268 high. That
			// is under 350, so maxY clamps to 0. For selected index 9, row 1 gives currentY 86 and
			// clampY_bottom -168. Any y outside -168..86 is clamped into 0..0, so a list shorter
			// than the viewport is put back at 0 whenever it has to move.
			float totalListHeight = (unitListItemHeight + unitListItemGap) * totalRowCount + headerGap * 2 - unitListItemGap;
			float minY = 0;
			float maxY = totalListHeight - containerHeight;
			maxY = maxY < 0 ? 0 : maxY;
			float currentY = selectedRowIndex * (unitListItemHeight + unitListItemGap);
			float clampY_bottom = currentY - containerHeight + unitListItemHeight + unitListItemGap * 2;
			float clampY = currentY > maxY ? maxY : currentY;
			float clampY_top = clampY_bottom < minY ? minY : clampY_bottom;
			RectTransform contentRT = container_itemlist.GetComponent<RectTransform>();
			if (contentRT.anchoredPosition.y < clampY_bottom || contentRT.anchoredPosition.y > currentY) {
				float y = Mathf.Clamp(contentRT.anchoredPosition.y, clampY_top, clampY);
				contentRT.anchoredPosition = new Vector2(contentRT.anchoredPosition.x, y);
			}
		}

		/// <summary>
		/// Rebuilds the inventory rows for one item type and, for equipment, one equipment type. It
		/// then picks a selection and returns its haveId, or null when nothing is listed. Tab
		/// counts are refreshed first, and ResetItemStats sets haveId to "-1" before the rows are
		/// made.
		/// </summary>
		public string MakeItemList(ItemType itemType, EquipmentType equipmentType, string focusHaveId = null)
		{
			this.itemType = itemType;
			this.equipmentType = equipmentType;

			UpdateItemListTabCount(); //스태미나와 다르게 리스트 생성 시마다 카운팅을 해줘야 됨

			//cell갯수가 다른 리스트로 바뀌거나 스태미나처럼 시간이 흐르면 리셋해줘야함
			foreach (ItemListItem itemListItem in itemListItems) {
				// Rows from the previous build go back to ObjectPool before the tracked list is
				// cleared, and the scroll view returns to the top.
				if (itemListItem != null) {
					ObjectPool.Recycle(itemListItem.gameObject);
				}
			}
			itemListItems.Clear();
			scrollrect_itemlist.verticalNormalizedPosition = 1;
			ResetItemStats();

			foreach (ItemTypeTab tab in buttons_itemtypetab)
			{
				tab.SetButtonActive(tab.itemType == itemType && tab.equipmentType == equipmentType);
			}

			// playerItemList is sorted in place, so RepositoryManager's list keeps the new order.
			// Datetime puts the oldest item first; level puts the highest level first.
			List<UnitItem> itemDataList = RepositoryManager.Instance.playerItemList;

			if (GameManager.Instance.GetItemListSort() == SortType.datetime) {
				itemDataList.Sort((a, b) => {
					return (a.creationDateTime).CompareTo(b.creationDateTime);
				});
			} else if (GameManager.Instance.GetItemListSort() == SortType.level) {
				itemDataList.Sort((a, b) => {
					return (b.level).CompareTo(a.level);
				});
			}

			UnitItem focusItemData = null;

			for (int i = 0; i < itemDataList.Count; i++)
			{
				// Items with an ownerId are worn by some unit and are left out while equipped
				// items are hidden.
				if (GameManager.Instance.IsEquippedItemVisible() == false) {
					if (itemDataList[i].ownerId != null)
						continue;
				}

				if (itemDataList[i].quantity < 1) //최초 지급 아이템이 아니면 소진한 항목은 보여주지 않음
					continue;

				ItemModel itemData = RepositoryManager.Instance.GetItemData(itemDataList[i].itemId);
				//리스트로 보여주는 아이템 타입을 적용할지 결정
				if (this.itemType != itemData.itemType)
				{
					continue;
				}
				// For equipment the equipment type must also match, so each equipment tab lists
				// only its own kind.
				if (this.itemType == ItemType.equipment)
				{
					EquipmentModel equipmentDatas = (EquipmentModel)itemData;
					if (equipmentType != equipmentDatas.equipmentType)
					{
						continue;
					}
				}
				else if (this.itemType == ItemType.material)
				{
					// Coin and gem are material entries but are never listed here.
					MaterialModel materialData = (MaterialModel)itemData;
					if (materialData.materialType == MaterialType.coin || materialData.materialType == MaterialType.gem)
						continue;
				}

				// As in MakeUnitList, the first passing item is the default, and a later haveId
				// match on focusHaveId replaces it.
				if (focusItemData == null)
				{
					focusItemData = itemDataList[i];
				}

				if (focusHaveId != null) {
					if (itemDataList[i].haveId == focusHaveId)
					{
						focusItemData = itemDataList[i];
					}
				}

				Transform newListItem = Instantiate(listitem_item);
				newListItem.name = "Button_item_" + itemData.name;
				newListItem.SetParent(container_itemlist);
				newListItem.localScale = Vector3.one;
				newListItem.localPosition = Vector2.zero;

				ItemListItem listItem = newListItem.GetComponent<ItemListItem>();
				listItem.Init(this, itemDataList[i], itemData, ItemSlotType.inventory);

				itemListItems.Add(listItem);
			}

			// When focusHaveId is found, that item is selected and its details are shown. Without
			// focusHaveId, the first listed item is selected instead.
			if (focusItemData != null) {
				if (focusHaveId != null) {
					if (focusHaveId.Equals(focusItemData.haveId)) {
						haveId = focusHaveId;
						panel_noitemstats.SetActive(false);
						SelectItemListItem(focusItemData, RepositoryManager.Instance.GetItemData(focusItemData.itemId), false);
						UpdateEquippedItemActive(haveId);
						return focusHaveId;
					}
					// When focusHaveId is given but was filtered out, haveId still takes that
					// value and the details are not redrawn here. ProcessEquipItem passes the
					// just-equipped haveId in that case and calls UpdateItemStats itself
					// afterwards.
					haveId = focusHaveId;
					panel_noitemstats.SetActive(false);
					UpdateEquippedItemActive(haveId);
					return focusHaveId;
				}
				haveId = focusItemData.haveId;
				panel_noitemstats.SetActive(false);
				SelectItemListItem(focusItemData, RepositoryManager.Instance.GetItemData(focusItemData.itemId), false);
				UpdateEquippedItemActive(haveId);
				return focusItemData.haveId;
			}
			// An empty list shows the no-item panel, clears the equipped highlights and returns
			// null. OnSellItemSuccess checks for null before reading haveId again.
			panel_noitemstats.SetActive(true);
			UpdateEquippedItemActive(string.Empty);
			return null;
		}

		/// <summary>
		/// Shows the item's details, highlights and scrolls to its row, and redraws the compare
		/// labels. When isPanelMove is true and the unit tab is current, the state field switches
		/// to item first, which changes the value MakeItemDiff checks.
		/// </summary>
		public void SelectItemListItem(UnitItem unitItem, ItemModel itemData, bool isPanelMove)
		{
			if (isPanelMove) { // Unit List Item 클릭으로 진입했을때 state 상태에 따라 다르게 처리, Item List Item 클릭 시에는 별도 처리
				if(unitInfoPanelState == UnitInfoPanelState.unit) {
					ShowItemPanel();
				} else if(unitInfoPanelState == UnitInfoPanelState.item) { //do nothing;
				}
			}
			UpdateItemStats(unitItem, itemData);
			UpdateItemList();
			ResetDiffText();
			MakeItemDiff();
		}

		/// <summary>
		/// "-1" marks that no item is selected. The equip and unequip buttons are made interactable
		/// again, so the next selection starts from usable buttons.
		/// </summary>
		public void ResetItemStats()
		{
			haveId = "-1";

			text_itemname.text = string.Empty;
			text_itemdesc.text = string.Empty;
			button_equipitem.interactable = true;
			button_unequipitem.interactable = true;
		}

		/// <summary>
		/// Treats itemId as a material: the price is currencyValue times quantity, so a
		/// currencyValue of 25 and a quantity of 4 give 100. A non-material id fails the cast.
		/// </summary>
		public int GetSellPrice(string itemId, int quantity)
		{
			MaterialModel materialData = (MaterialModel)RepositoryManager.Instance.GetItemData(itemId);
			return materialData.currencyValue * quantity;
		}

		/// <summary>
		/// Number of units the sell button sends. UpdateItemStats resets it whenever a material is
		/// shown.
		/// </summary>
		public int sellQuantity = 1;
		/// <summary>
		/// Adds value to sellQuantity, clamps the result between 1 and the owned quantity, then
		/// shows the count and the n0-formatted price. With 37 owned, +100 from 1 gives 37, and a
		/// following -10 gives 27.
		/// </summary>
		public int UpdateSellQuantity(int value)
		{
			UnitItem unitItemData = RepositoryManager.Instance.GetPlayerItemByHaveId(haveId);

			sellQuantity = Mathf.Clamp((sellQuantity + value), 1, unitItemData.quantity);
			int sellPrice = GetSellPrice(unitItemData.itemId, sellQuantity);

			text_sellquantity.text = sellQuantity.ToString();
			text_sellprice.text = string.Format("{0:n0}", sellPrice);

			return sellQuantity;
		}

		/// <summary>
		/// Fills the details panel for one item. It hides every type-specific part, shows the parts
		/// for equipment, material or consumable, then sets the quality colour and the action
		/// buttons. haveId is stored first because UpdateEquipmentItemDesc reads the random options
		/// through that field.
		/// </summary>
		public void UpdateItemStats(UnitItem unitItem, ItemModel itemData)
		{
			haveId = unitItem.haveId;

			panel_equipmentstats.SetActive(false);
			panel_materialstats.SetActive(false);
			panel_consumablestats.SetActive(false);

			image_icon.sprite = SpriteManager.Instance.GetSprite(itemData.icon);
			text_itemname.text = LanguageManager.Instance.GetTranslate("item_" + itemData.itemId);
			lc_itemname.UpdateFontSize();
			lc_itemname.UpdateFontType();

			button_equipitem.gameObject.SetActive(false);
			button_equipitem.interactable = true;
			image_equipitembg.color = color_equipable;
			button_unequipitem.gameObject.SetActive(false);
			button_unequipitem.interactable = true;

			button_salvage.gameObject.SetActive(false);
			button_sellitem.gameObject.SetActive(false);
			text_requiredlevel.gameObject.SetActive(false);
			scrollrect_itemoption.gameObject.SetActive(false);
			panel_itemdesc.gameObject.SetActive(false);

			if (itemData.itemType == ItemType.equipment)
			{
				panel_equipmentstats.SetActive(true);
				scrollrect_itemoption.gameObject.SetActive(true);
				
				EquipmentModel equipmentData = (EquipmentModel)itemData;
				string subType = GetEquipmentSubType(equipmentData);
				text_itemquality.text = LanguageManager.Instance.GetTranslate("ui_quality_" + itemData.itemQuality) + " " + LanguageManager.Instance.GetTranslate("ui_" + subType);

				button_salvage.gameObject.SetActive(true);

				button_upgradeitem.interactable = true;
				text_upgradeitemcost.gameObject.SetActive(true);
				text_reforgeitemcost.gameObject.SetActive(true);
				image_upgradeitemcurrencytype.gameObject.SetActive(true);

				text_requiredlevel.gameObject.SetActive(true);
				text_requiredlevel.text = LanguageManager.Instance.GetTranslate("ui_requiredlevel") + " : " + equipmentData.requireLevel;
				lc_requiredlevel.UpdateFontSize();
				lc_requiredlevel.UpdateFontType();
			}
			else if (itemData.itemType == ItemType.material)
			{
				panel_materialstats.SetActive(true);
				panel_itemdesc.gameObject.SetActive(true);
				// Stacks over 999 start at 10, with ±10 and ±100 steps; smaller stacks start at 1,
				// with ±1 and ±10 steps. For 1500 owned, the first sell shows 10 units.
				if (unitItem.quantity > 999) {
					sellQuantity = 10;
					button_incquantity_1.gameObject.SetActive(false);
					button_decquantity_1.gameObject.SetActive(false);
					button_incquantity_100.gameObject.SetActive(true);
					button_decquantity_100.gameObject.SetActive(true);
				} else {
					sellQuantity = 1;
					button_incquantity_1.gameObject.SetActive(true);
					button_decquantity_1.gameObject.SetActive(true);
					button_incquantity_100.gameObject.SetActive(false);
					button_decquantity_100.gameObject.SetActive(false);
				}
				int sellPrice = GetSellPrice(itemData.itemId, sellQuantity);
				text_sellquantity.text = sellQuantity.ToString();
				text_sellprice.text = sellPrice.ToString();

				MaterialModel materialDatas = (MaterialModel)itemData;
				string subType = materialDatas.materialType.ToString();
				text_itemquality.text = LanguageManager.Instance.GetTranslate("ui_quality_" + itemData.itemQuality) + " " + LanguageManager.Instance.GetTranslate("ui_material_" + subType);
				button_sellitem.gameObject.SetActive(true);

				text_upgradeitemcost.gameObject.SetActive(false);
				text_reforgeitemcost.gameObject.SetActive(false);
				image_upgradeitemcurrencytype.gameObject.SetActive(false);

				text_requiredlevel.gameObject.SetActive(true);
				text_requiredlevel.text = LanguageManager.Instance.GetTranslate("ui_quantity") + " : " + unitItem.quantity;
				lc_requiredlevel.UpdateFontSize();
				lc_requiredlevel.UpdateFontType();
			}
			else if (itemData.itemType == ItemType.consumable) {
				panel_consumablestats.SetActive(true);
				panel_itemdesc.gameObject.SetActive(true);

				ConsumableModel consumableData = (ConsumableModel)itemData;
				string subType = consumableData.consumableType.ToString();
				text_itemquality.text = LanguageManager.Instance.GetTranslate("ui_quality_" + itemData.itemQuality) + " " + LanguageManager.Instance.GetTranslate("ui_consumable_" + subType);
				
				text_requiredlevel.gameObject.SetActive(true);
				text_requiredlevel.text = LanguageManager.Instance.GetTranslate("ui_quantity") + " : " + unitItem.quantity;
				lc_requiredlevel.UpdateFontSize();
				lc_requiredlevel.UpdateFontType();
			}
			else
			{
				Debug.LogError("왜 여기로 온거지?");
			}
			// The quality colour comes from RepositoryManager under the key "itemquality_" plus
			// the quality.
			text_itemquality.color = RepositoryManager.Instance.GetColor("itemquality_" + itemData.itemQuality);
			lc_itemquality.UpdateFontSize();
			lc_itemquality.UpdateFontType();

			if (itemData.itemType == ItemType.equipment) {
				// Level 1 is the unenhanced item, so the badge shows level minus one: level 3
				// shows +2.
				if (unitItem.level > 1) {
					wrapper_itemlevel.SetActive(true);
					text_itemlevel.text = "+" + (unitItem.level - 1);
				}
				EquipmentModel equipmentData = (EquipmentModel)itemData;
				UpdateEquipmentItemDesc(unitItem, equipmentData);

				string subType = GetEquipmentSubType(equipmentData);

				// Below itemMaxLevel, the cost shown is for the next level's upgrade row. The
				// button stays interactable either way; only the cost text turns red when the
				// player lacks the coin or gem.
				if (unitItem.level < RepositoryManager.itemMaxLevel) {
					button_upgradeitem.gameObject.SetActive(true);
					text_upgradeitemlabel.gameObject.SetActive(true);
					image_upgradeitemcurrencytype.gameObject.SetActive(true);

					ItemUpgrade itemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(subType, (unitItem.level + 1));
					int upgradeCost = itemUpgradeData.currencyValue;
					if (itemUpgradeData.currencyType == MaterialType.coin) {
						image_upgradeitemcurrencytype.sprite = sprite_coin;
						text_upgradeitemcost.text = string.Format("{0:n0}", upgradeCost);

						if (PlayerManager.Instance.HasEnoughCoin(upgradeCost)) {
							button_upgradeitem.interactable = true;
							image_upgradeitembg.color = color_upgradeable;
							text_upgradeitemcost.color = Color.white;
						} else {
							button_upgradeitem.interactable = true;
							image_upgradeitembg.color = color_upgradeable;
							text_upgradeitemcost.color = Color.red;
						}
					} else if (itemUpgradeData.currencyType == MaterialType.gem) {
						image_upgradeitemcurrencytype.sprite = sprite_gem;

						text_upgradeitemcost.text = string.Format("{0:n0}", upgradeCost);
						
						if (PlayerManager.Instance.HasEnoughGem(upgradeCost)) {
							button_upgradeitem.interactable = true;
							image_upgradeitembg.color = color_upgradeable;
							text_upgradeitemcost.color = Color.white;
						}
						else {
							button_upgradeitem.interactable = true;
							image_upgradeitembg.color = color_upgradeable;
							text_upgradeitemcost.color = Color.red;
						}
					}
				} else {
					// At the maximum level the cost text shows the translated max-level label, and
					// the currency icon and upgrade label are hidden.
					button_upgradeitem.interactable = true;
					image_upgradeitembg.color = color_upgradeable;
					text_upgradeitemlabel.gameObject.SetActive(false);
					image_upgradeitemcurrencytype.gameObject.SetActive(false);
					text_upgradeitemcost.text = LanguageManager.Instance.GetTranslate("ui_maxlevel");
					text_upgradeitemcost.color = Color.white;
					lc_upgradeitemcost.UpdateFontSize();
					lc_upgradeitemcost.UpdateFontType();
				}

				// Giants and beasts see a disabled equip button. Other units see unequip, with
				// salvage disabled, when this unit owns the item, and equip, with salvage enabled,
				// otherwise. unitId must name an existing unit here.
				UnitModel selectedUnitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
				if (selectedUnitData.unitType != UnitType.giant && selectedUnitData.unitType != UnitType.beast) {
					if (unitItem.ownerId != null && unitItem.ownerId.Equals(unitId)) {
						//장착된 상태
						button_unequipitem.gameObject.SetActive(true);
						button_salvage.interactable = false;
						image_salvage.color = color_disable;
					} else {
						//미장착
						button_equipitem.gameObject.SetActive(true);
						button_salvage.interactable = true;
						image_salvage.color = color_salvage;
					}
				} else {
					button_equipitem.gameObject.SetActive(true);
					button_equipitem.interactable = false;
					image_equipitembg.color = color_disable;
				}

				// The required level applies only before the unit's first rebirth; after any
				// rebirth the equip button stays as set above. ProcessEquipItem applies the same
				// rule.
				UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitId);
				if (equipmentData.requireLevel > unitMeta.level && unitMeta.rebirth == 0) {
					button_equipitem.interactable = false;
					image_equipitembg.color = color_disable;
				}
			} else if (itemData.itemType == ItemType.material) {
				// Material 아이템 타입에 대한 처리 했으며, 우측 Action Bar는 모두 Disable 처리
				MaterialModel materialData = (MaterialModel)itemData;
				// Materials show a disabled equip button and no unequip button.
				UpdateMaterialItemDesc(unitItem, materialData);
				button_unequipitem.gameObject.SetActive(false);
				button_equipitem.gameObject.SetActive(true); // 착용버튼은 기본 Set
				button_equipitem.interactable = false; // 착용버튼은 Disable
			} else if (itemData.itemType == ItemType.consumable) {
				ConsumableModel consumableData = (ConsumableModel)itemData;
				UpdateConsumableItemDesc(unitItem, consumableData);
			}
		}

		/// <summary>
		/// Rebuilds the option rows for one equipment item in a fixed order: spell option, main
		/// stat, secondary stat, basic options, then the player's random options. The main stat is
		/// the base value plus the upgrade row's main value for the item's level, and the secondary
		/// stat uses the row's sub value. The headline number comes last, from the Stats helper for
		/// the equipment type.
		/// </summary>
		void UpdateEquipmentItemDesc(UnitItem unitItem, EquipmentModel equipmentData)
		{
			//Item Option Init
			wrapper_itemlevel.SetActive(unitItem.level > 1);
			DestroyChildGameObject(container_itemoption);

			string itemGroup = GetEquipmentSubType(equipmentData);
			ItemUpgrade itemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(itemGroup, unitItem.level);

			if (equipmentData.spellOption != null) {
				MakeItemOption(equipmentData.spellOption, true);
			}

			if (equipmentData.equipmentType == EquipmentType.weapon)
			{
				WeaponModel weaponData = (WeaponModel)equipmentData;
				//기본 대미지 옵션 처리
				if(weaponData.weaponType == WeaponType.bow || weaponData.weaponType == WeaponType.crossbow) {
					// Bows and crossbows label their damage as missile damage, staves as magic
					// damage and all other weapons as physical damage.
					MakeItemOption(UnitProp.damage_missile, weaponData.damage + itemUpgradeData.mainProp, true);
				} else if(weaponData.weaponType == WeaponType.staff) {
					MakeItemOption(UnitProp.damage_magic, (weaponData.damage + itemUpgradeData.mainProp), true);
				} else {
					MakeItemOption(UnitProp.damage_physical, (weaponData.damage + itemUpgradeData.mainProp), true);
				}

				MakeItemOption(UnitProp.speed_attack, (weaponData.speed + itemUpgradeData.subProp), true);
			}
			else if (equipmentData.equipmentType == EquipmentType.tool)
			{
				ToolModel toolData = (ToolModel)equipmentData;
				MakeItemOption(UnitProp.efficiency, (toolData.efficiency + itemUpgradeData.mainProp), true);
				MakeItemOption(UnitProp.speed_efficiency, (toolData.speed + itemUpgradeData.subProp), true);
			}
			else if (equipmentData.equipmentType == EquipmentType.armor)
			{
				ArmorModel armorData = (ArmorModel)equipmentData;
				MakeItemOption(UnitProp.defense, (armorData.defense + itemUpgradeData.mainProp), true);
				MakeItemOption(UnitProp.rate_block, (armorData.block + itemUpgradeData.subProp), true);
			}
			else if (equipmentData.equipmentType == EquipmentType.accessory)
			{
				AccessoryModel accessoryData = (AccessoryModel)equipmentData;
				if (accessoryData.accessoryType == AccessoryType.amulet) {
					MakeItemOption(UnitProp.damage_magic, (accessoryData.magic + itemUpgradeData.mainProp), true);
				} else if (accessoryData.accessoryType == AccessoryType.ring) {
					MakeItemOption(UnitProp.damage_physical, (accessoryData.attack + itemUpgradeData.mainProp), true);
				}

				MakeItemOption(UnitProp.life, (accessoryData.life + itemUpgradeData.subProp), true);
			}

			if (equipmentData.basicOption2 != null && equipmentData.basicOption2.Count > 0) {
				foreach (ItemOptionSet itemOptionSet in equipmentData.basicOption2) {
					MakeItemOption(itemOptionSet, true);
				}
			}

			//랜덤옵션 처리
			List<ItemOptionSet> itemOptionSetList = RepositoryManager.Instance.GetPlayerItemOption(this.haveId);
			// Random options are read through this.haveId, so the field must already point at
			// unitItem, as UpdateItemStats ensures.
			if (itemOptionSetList != null && itemOptionSetList.Count > 0) {
				foreach (ItemOptionSet itemOptionSet in itemOptionSetList) {
					MakeItemOption(itemOptionSet);
				}
			}

			//무기, 도구, 방어구, 악세사리에 공통옵션, 랜덤옵션이 적용된 이후에 능력치를 다시 계산
			if (equipmentData.equipmentType == EquipmentType.weapon) {
				WeaponModel weaponData = (WeaponModel)equipmentData;
				int damage = (int)Stats.GetWeaponDamage(weaponData, unitItem, weaponData.weaponType == WeaponType.staff ? DamageType.magic : DamageType.physical);
				text_itemquantity.text = damage.ToString();
			} else if (equipmentData.equipmentType == EquipmentType.tool) {
				ToolModel toolData = (ToolModel)equipmentData;
				int toolEfficiency = (int)Stats.GetToolEfficiency(toolData, unitItem);
				text_itemquantity.text = toolEfficiency.ToString();
			} else if (equipmentData.equipmentType == EquipmentType.armor) {
				ArmorModel armorData = (ArmorModel)equipmentData;
				int armorDefense = (int)Stats.GetArmorDefense(armorData, unitItem);
				text_itemquantity.text = armorDefense.ToString();
			} else if (equipmentData.equipmentType == EquipmentType.accessory) {
				AccessoryModel accessoryData = (AccessoryModel)equipmentData;
				int accessoryAttack = (int)Stats.GetAccessoryDamage(accessoryData, unitItem);
				text_itemquantity.text = accessoryAttack.ToString();
			}
			// Scrolls the options back to the top for each new item.
			scrollrect_itemoption.verticalNormalizedPosition = 1f;
		}

		void UpdateMaterialItemDesc(UnitItem unitItem, MaterialModel materialData)
		{
			wrapper_itemlevel.SetActive(false);
			// Stacks above 1000 are shown in whole thousands, truncated: 2750 shows 2K, while
			// exactly 1000 shows 1000.
			if (unitItem.quantity > 1000) {
				int k_quantity = unitItem.quantity / 1000;
				text_itemquantity.text = k_quantity.ToString() + "K";
			} else {
				text_itemquantity.text = unitItem.quantity.ToString();
			}
			DestroyChildGameObject(container_itemoption);
			text_itemdesc.text = LanguageManager.Instance.GetTranslate("item_desc_" + materialData.itemId);
			lc_itemdesc.UpdateFontSize();
			lc_itemdesc.UpdateFontType();
		}

		/// <summary>
		/// Same quantity and description display as for materials, plus the consumable's sell value
		/// and currency icon.
		/// </summary>
		void UpdateConsumableItemDesc(UnitItem unitItem, ConsumableModel consumableData)
		{
			wrapper_itemlevel.SetActive(false);
			if (unitItem.quantity > 1000) {
				int k_quantity = unitItem.quantity / 1000;
				text_itemquantity.text = k_quantity.ToString() + "K";
			} else {
				text_itemquantity.text = unitItem.quantity.ToString();
			}
			DestroyChildGameObject(container_itemoption);
			text_itemdesc.text = LanguageManager.Instance.GetTranslate("item_desc_" + consumableData.itemId);
			lc_itemdesc.UpdateFontSize();
			lc_itemdesc.UpdateFontType();
			text_sellconsumablecurrencyvalue.text = string.Format("{0:n0}", consumableData.currencyValue);
			if (consumableData.currencyType == ShopItemCurrencyType.coin) {
				image_sellconsumablecurrencytype.sprite = sprite_coin;
			}
			else if (consumableData.currencyType == ShopItemCurrencyType.gem) {
				image_sellconsumablecurrencytype.sprite = sprite_gem;
			}
		}

		#region Equip
		/// <summary>
		/// Equips the selected item on the selected unit locally. It calls SyncManager.EquipItem,
		/// refuses giants and units below the required level before their first rebirth, and
		/// assigns the slot for the item's type. It then takes off whatever blocks that slot,
		/// writes the item back, and rebuilds the lists, stats, dock and lobby dock.
		/// </summary>
		public void ProcessEquipItem()
		{
			if (haveId == "-1" || unitId.Equals(string.Empty)) {
				Debug.Log("haveId is -1 fix logical error");
			}

			SoundManager.Instance.Play("equipment");
			SyncManager.Instance.EquipItem(unitId, haveId);

			UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
			if (unitData.unitType == UnitType.giant) {
				Debug.LogError("자이언트는 아이템을 장착할수 없어");
				return;
			}
			// The entry is cloned and edited, and the change reaches the repository only through
			// UpdatePlayerItemByHaveId.
			UnitItem itemData = (UnitItem)RepositoryManager.Instance.GetPlayerItemByHaveId(haveId).Clone();
			EquipmentModel equipmentData = (EquipmentModel)RepositoryManager.Instance.GetItemData(itemData.itemId);

			if (unitData.unitMeta.rebirth == 0 && equipmentData.requireLevel > unitData.unitMeta.level) {
				Debug.Log("unitData.unitMeta.rebirth : " + unitData.unitMeta.rebirth);
				Debug.LogError("아이템의 요구레벨이 유닛의 레벨보다 높아");
				return;
			}

			// Slot numbers used here: weapon 0, tool 1, body armor 2, shield 3, helm 4, amulet 5,
			// ring 6.
			itemData.ownerId = unitId;
			if (equipmentData.equipmentType == EquipmentType.weapon) {
				itemData.slotIndex = 0;
			}
			else if (equipmentData.equipmentType == EquipmentType.tool) {
				itemData.slotIndex = 1;
			}
			else if (equipmentData.equipmentType == EquipmentType.accessory) {
				AccessoryModel accessory = (AccessoryModel)equipmentData;
				if (accessory.accessoryType == AccessoryType.amulet) {
					itemData.slotIndex = 5;
				}
				else if (accessory.accessoryType == AccessoryType.ring) {
					itemData.slotIndex = 6;
				}
			}
			else if (equipmentData.equipmentType == EquipmentType.armor) {
				ArmorModel armor = (ArmorModel)equipmentData;
				if (armor.armorType == ArmorType.bodyarmor) {
					itemData.slotIndex = 2;
				}
				else if (armor.armorType == ArmorType.shield) {
					itemData.slotIndex = 3;
				}
				else if (armor.armorType == ArmorType.helm) {
					itemData.slotIndex = 4;
				}
			}

			//같은 부위의 장비가 이미 장착이 되어있으면 해제 시킨 후 장착 처리
			UnitItem alreadyEquippedItem = RepositoryManager.Instance.GetPlayerItem(unitId, itemData.slotIndex);
			// Whatever occupies the target slot loses its owner and gets slot -1.
			if (alreadyEquippedItem != null) {
				alreadyEquippedItem = (UnitItem)alreadyEquippedItem.Clone();
				alreadyEquippedItem.ownerId = null;
				alreadyEquippedItem.slotIndex = -1;

				RepositoryManager.Instance.UpdatePlayerItemByHaveId(alreadyEquippedItem.haveId, alreadyEquippedItem);
			}
			//0번, 1번 슬롯은 서로 벗겨냄
			if (itemData.slotIndex == 0 || itemData.slotIndex == 1) {
				// Weapon and tool exclude each other: equipping into slot 0 also takes off slot 1,
				// and the reverse.
				int alreadyEquippedSlotIndex;
				if (itemData.slotIndex == 0) {
					alreadyEquippedSlotIndex = 1;
				} else {
					alreadyEquippedSlotIndex = 0;
				}

				UnitItem alreadyEquippedItem2 = RepositoryManager.Instance.GetPlayerItem(unitId, alreadyEquippedSlotIndex);
				if(alreadyEquippedItem2 != null) {
					alreadyEquippedItem2 = (UnitItem)alreadyEquippedItem2.Clone();
					alreadyEquippedItem2.ownerId = null;
					alreadyEquippedItem2.slotIndex = -1;

					RepositoryManager.Instance.UpdatePlayerItemByHaveId(alreadyEquippedItem2.haveId, alreadyEquippedItem2);
				}
			}

			//장비 장착
			RepositoryManager.Instance.UpdatePlayerItemByHaveId(this.haveId, itemData);

			//데이터 정보를 토대로 업데이트 처리
			UpdateUnitList();
			// While equipped items are visible, the row stays and only needs a refresh. Otherwise
			// the item drops out of the list, and the rebuild is given its haveId so haveId keeps
			// pointing at it for UpdateItemStats below.
			if (GameManager.Instance.IsEquippedItemVisible()) {
				UpdateItemList();
			} else {
				MakeItemList(this.itemType, this.equipmentType, itemData.haveId);
			}
			UpdateUnitStats(unitData);
			UpdateItemStats(itemData, equipmentData);
			MakeUnitDock();

			UpdateEquippedItemActive(itemData.haveId);

			lum.lobbyDockPanel.Init();

			somethingIsChanged = true;

			// With equipped items hidden, the compare labels are cleared after the rebuild.
			if (!GameManager.Instance.IsEquippedItemVisible()) {
				ResetDiffText();
			}
		}

		#endregion Equip

		#region Unequip
		/// <summary>
		/// Takes the selected item off its unit, clearing the owner and setting the slot to -1,
		/// then runs the same refresh as equipping. SyncManager.UnequipItem is called first.
		/// </summary>
		public void ProcessUnequipItem()
		{
			if (haveId == "-1" || unitId.Equals(string.Empty)) {
				Debug.Log("haveId is -1 fix logical error");
			}

			SyncManager.Instance.UnequipItem(unitId, haveId);

			UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);

			UnitItem itemData = (UnitItem)RepositoryManager.Instance.GetPlayerItemByHaveId(haveId).Clone();
			EquipmentModel equipmentData = (EquipmentModel)RepositoryManager.Instance.GetItemData(itemData.itemId);
			//장착되어 잇는 아이템을 해제상태로 변경
			itemData.ownerId = null;
			itemData.slotIndex = -1;
			//장비 해제
			RepositoryManager.Instance.UpdatePlayerItemByHaveId(this.haveId, itemData);

			//데이터 정보를 토대로 업데이트 처리
			UpdateUnitList();
			if (GameManager.Instance.IsEquippedItemVisible()) {
				UpdateItemList();
			} else {
				MakeItemList(this.itemType, this.equipmentType, this.haveId);
			}
			UpdateUnitStats(unitData);
			UpdateItemStats(itemData, equipmentData);
			MakeUnitDock();

			lum.lobbyDockPanel.Init();

			somethingIsChanged = true;
		}
		#endregion Unequip

		void ProcessItemReforge(string haveId)
		{
			Debug.Log("UnitInfoPanel.ProcessItemReforge(" + haveId + ")");
		}

		/// <summary>
		/// Shows the processing overlay and disables the upgrade sub-panel's button until
		/// OnUpgradeItemSuccess or OnUpgradeItemFail turns it back on.
		/// </summary>
		public void ProcessItemUpgrade(string haveId)
		{
			lum.processingOverUI.ShowOverUIPanel();
			StartCoroutine(ProcessItemUpgradeHelper(haveId));
			panel_upgradeitem.button_upgrade.interactable = false;
		}

		/// <summary>
		/// Waits for SyncManager's upgrade coroutine. The results are applied by the callback
		/// handlers, not here.
		/// </summary>
		public IEnumerator ProcessItemUpgradeHelper(string haveId)
		{
			yield return StartCoroutine(SyncManager.Instance.UpgradeItem(haveId));
		}

		/// <summary>
		/// Returns the enum name of the weapon, tool, armor or accessory type. That name is the key
		/// for GetItemUpgrade and for the "ui_" translation. Any other equipment type gives
		/// string.Empty.
		/// </summary>
		string GetEquipmentSubType(EquipmentModel equipmentData)
		{
			string subType = string.Empty;
			if (equipmentData.equipmentType == EquipmentType.weapon) {
				WeaponModel weaponData = (WeaponModel)equipmentData;
				subType = weaponData.weaponType.ToString();
			} else if (equipmentData.equipmentType == EquipmentType.tool) {
				ToolModel toolData = (ToolModel)equipmentData;
				subType = toolData.toolType.ToString();
			} else if (equipmentData.equipmentType == EquipmentType.armor) {
				ArmorModel armorData = (ArmorModel)equipmentData;
				subType = armorData.armorType.ToString();
			} else if (equipmentData.equipmentType == EquipmentType.accessory) {
				AccessoryModel accessoryData = (AccessoryModel)equipmentData;
				subType = accessoryData.accessoryType.ToString();
			}
			return subType;
		}
		#endregion Item List Panel

		#region LUnit Dock
		/// <summary>
		/// Rebuilds the formation dock from the deck. Below unitCountPerDeck, an unlocked slot
		/// shows its unit or an empty slot, and a locked slot shows a purchasable one. At or above
		/// unitCountPerDeck, the slot shows as level-locked. Each placed unit adds rebirth * 10 +
		/// level to the rating, which Stats converts to a letter.
		/// </summary>
		public void MakeUnitDock()
		{
			DestroyChildGameObject(container_dockunit);
			dockUnits.Clear();
			emptySlots.Clear();
			buyLockSlots.Clear();
			levelLockSlots.Clear();

			//각 슬롯 위치마다 인덱스는 bg_maker와 동일
			List<Formation> formationSlots = RepositoryManager.Instance.GetDeck();
			int ratingValue = 0;
			for (int i = 0; i < formationSlots.Count; i++)
			{
				Formation slotInfo = RepositoryManager.Instance.GetFormationFromSlotIndex(i);

				//최대로 배치할 수 있는 수 만큼 계산
				if(i < PlayerManager.Instance.unitCountPerDeck) {
					if (!slotInfo.isLocked) {
						//unitId가 있는게 아니면 비어있는 슬롯으로 표시
						if (!slotInfo.unitId.Equals(string.Empty)) {
							Transform newListItem = Instantiate(listitem_dockunit);
							newListItem.SetParent(container_dockunit);
							newListItem.localScale = Vector3.one;

							LobbyDockUnitListItem listItem = newListItem.GetComponent<LobbyDockUnitListItem>();
							dockUnits.Add(listItem);

							// The unit is looked up by the deck entry's unitId, which must exist
							// in playerUnitDictionary.
							UnitModel unitData = RepositoryManager.Instance.playerUnitDictionary[formationSlots[i].unitId];
							listItem.Init(null, this, i, unitData, DockUnitListItemType.INFODOCK);
							// Example: units at level 5, rebirth 0 and level 3, rebirth 1 give 5 +
							// 13 = 18.
							ratingValue += (unitData.unitMeta.rebirth * 10) + unitData.unitMeta.level;
						} else {
							Transform newListItem = Instantiate(listitem_dockslot);
							newListItem.SetParent(container_dockunit);
							newListItem.localScale = Vector3.one;

							LobbyDockSlotListItem listItem = newListItem.GetComponent<LobbyDockSlotListItem>();
							emptySlots.Add(listItem);
							listItem.InitDockSlotListItem(null, this, i, SlotStatus.unlock, DockUnitListItemType.INFODOCK);
						}
					}
					//구매 가능
					else {
						Transform newListItem = Instantiate(listitem_dockslot);
						newListItem.SetParent(container_dockunit);
						newListItem.localScale = Vector3.one;

						LobbyDockSlotListItem listItem = newListItem.GetComponent<LobbyDockSlotListItem>();
						listItem.InitDockSlotListItem(null, this, i, SlotStatus.locked_purchase, DockUnitListItemType.INFODOCK);

						buyLockSlots.Add(listItem);
					}
				}
				//구매 불가
				else {
					Transform newListItem = Instantiate(listitem_dockslot);
					newListItem.SetParent(container_dockunit);
					newListItem.localScale = Vector3.one;

					LobbyDockSlotListItem listItem = newListItem.GetComponent<LobbyDockSlotListItem>();
					listItem.InitDockSlotListItem(null, this, i, SlotStatus.locked_level, DockUnitListItemType.INFODOCK);

					levelLockSlots.Add(listItem);
				}
			}
			text_teamrating.text = Stats.GetFormationRatingAlphabet(ratingValue);
		}
		#endregion LUnit Dock
		
		#region Unit List

		/// <summary>
		/// Turns the red highlight on or off for each purchasable locked slot.
		/// </summary>
		public void WaitSlotBuyState(bool value)
		{
			isWaitSlotBuy = value;
			foreach (LobbyDockSlotListItem buyLockSlot in buyLockSlots)
			{
				buyLockSlot.SetActiveState(value, Color.red);
			}
		}

        /// <summary>
        /// Entering the state shows the warning and marks every dock unit and empty slot in red as
        /// a target. Leaving it hides the cancel, use and unuse buttons on every unit row and
        /// returns the dock entries to white, which also clears the selection highlight from
        /// UpdateDockUnitActive.
        /// </summary>
        public void WaitUnitChangeState(bool value) {
            isWaitUnitChange = value;
            wrapper_changewarn.gameObject.SetActive(value);
            if (value) {
                foreach (LobbyDockUnitListItem dockUnit in dockUnits) {
                    dockUnit.SetActiveState(true, Color.red);
                }
                foreach (LobbyDockSlotListItem emptySlot in emptySlots) {
                    emptySlot.SetActiveState(true, Color.red);
                }
            } else {
                foreach (UnitListItem unitListItem in unitListItems) {
                    unitListItem.button_cancel.gameObject.SetActive(false);
                    unitListItem.button_use.gameObject.SetActive(false);
                    unitListItem.button_unuse.gameObject.SetActive(false);
                }
                foreach (LobbyDockUnitListItem dockUnit in dockUnits) {
                    dockUnit.SetActiveState(false, Color.white);
                }
                foreach (LobbyDockSlotListItem emptySlot in emptySlots) {
                    emptySlot.SetActiveState(false, Color.white);
                }
            }
        }
		#endregion Unit List

		#region Item Option
		/// <summary>
		/// Adds one option row under container_itemoption. Rows accumulate until
		/// UpdateEquipmentItemDesc or the desc methods destroy the container's children.
		/// </summary>
		public void MakeItemOption(UnitProp unitProp, float value, bool isBaseOption = false)
		{
			Transform newOptionItem = Instantiate(itemOptionPrefab);
			newOptionItem.SetParent(container_itemoption);
			newOptionItem.localScale = Vector3.one;
			newOptionItem.position = Vector2.zero;
			ItemOptionScript itemOption = newOptionItem.GetComponent<ItemOptionScript>();
			itemOption.InitItemOption(unitProp, value, isBaseOption);
		}

		public void MakeItemOption(ItemOptionSet itemOptionSet, bool isBaseOption = false)
		{
			Transform newOptionItem = Instantiate(itemOptionPrefab);
			newOptionItem.SetParent(container_itemoption);
			newOptionItem.localScale = Vector3.one;
			newOptionItem.position = Vector2.zero;
			ItemOptionScript itemOption = newOptionItem.GetComponent<ItemOptionScript>();
			// A spell option gets the key "unitprop_" plus optionId and a label of that
			// translation followed by the translated spell marker in brackets. Other options are
			// passed to the row unchanged.
			if (!itemOptionSet.isSpellOption) {
				itemOption.InitItemOption(itemOptionSet, isBaseOption);
			} else {
				itemOption.InitItemOption("unitprop_" + itemOptionSet.optionId, LanguageManager.Instance.GetTranslate("unitprop_" + itemOptionSet.optionId) + "(" + LanguageManager.Instance.GetTranslate("ui_spell") + ")", isBaseOption);
			}
		}
		#endregion Item Option

		#region Sell	
		/// <summary>
		/// Shows the processing overlay and sends the sale; OnSellItemSuccess and OnSellItemFail
		/// hide it again. Salvage and use below follow the same pattern with their own handlers.
		/// </summary>
		void ProcessSellItem(string haveId, int quantity)
		{
			lum.processingOverUI.ShowOverUIPanel();
			StartCoroutine(ProcessSellItemHelper(haveId, quantity));
		}

		public IEnumerator ProcessSellItemHelper(string haveId, int quantity)
		{
			yield return StartCoroutine(SyncManager.Instance.SellItem(haveId, quantity));
		}
		#endregion Sell	

		#region Salvage	
		void ProcessSalvage(string haveId)
		{
			lum.processingOverUI.ShowOverUIPanel();
			StartCoroutine(ProcessSalvageHelper(haveId));
		}

		public IEnumerator ProcessSalvageHelper(string haveId)
		{
			yield return StartCoroutine(SyncManager.Instance.SalvageItem(haveId));

		}
		#endregion Sell

		#region Use
		void ProcessUse(string haveId, string unitId)
		{
			lum.processingOverUI.ShowOverUIPanel();
			StartCoroutine(ProcessUseHelper(haveId, unitId));
		}

		public IEnumerator ProcessUseHelper(string haveId, string unitId)
		{
			yield return StartCoroutine(SyncManager.Instance.UseItem(haveId, unitId));
		}
		#endregion Use
		#region Callback Handler

		#region Upgrade Item
		/// <summary>
		/// Applies a successful item upgrade. It hides the overlay, re-enables the upgrade button,
		/// applies the returned player data and animates any currency change. It then raises the
		/// stored level of the returned item by one and redraws the unit stats, item rows, item
		/// details and upgrade sub-panel.
		/// </summary>
		public void OnUpgradeItemSuccess(APIResponse response)
		{
			lum.processingOverUI.HideOverUIPanel();
			panel_upgradeitem.button_upgrade.interactable = true;
			SoundManager.Instance.Play("success");

			ItemUpgradeResponse deserializedResponse = JsonConvert.DeserializeObject<ItemUpgradeResponse>(response.record);
			PlayerDelta playerDelta = PlayerManager.Instance.SetPlayerData(deserializedResponse.Player);
			// SetPlayerData returns the change in each currency, and the counters animate only for
			// currencies that changed.
			if (playerDelta.Coin != 0) {
				lum.UpdateCoinUI(playerDelta.Coin, true);
			}
			if (playerDelta.PurpleGem != 0 || playerDelta.OrangeGem != 0) {
				lum.UpdateGemUI(playerDelta.PurpleGem, playerDelta.OrangeGem, true);
			}

			string haveId = deserializedResponse.Item.HaveId;
			UnitItem itemData = (UnitItem)RepositoryManager.Instance.GetPlayerItemByHaveId(haveId).Clone();
			EquipmentModel equipmentData = (EquipmentModel)RepositoryManager.Instance.GetItemData(itemData.itemId);
			string itemGroup = GetEquipmentSubType(equipmentData);
			ItemUpgrade itemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(itemGroup, itemData.level + 1);
			itemData.level++;
			RepositoryManager.Instance.UpdatePlayerItemByHaveId(itemData.haveId, itemData);

			UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);

			UpdateUnitStats(unitData);
			UpdateItemList();
			UpdateItemStats(itemData, equipmentData);

			somethingIsChanged = true;
			panel_upgradeitem.UpdateUpgradeItemPanel(haveId);
		}

		/// <summary>
		/// Each failure handler, here and for the other requests, hides the overlay, re-enables the
		/// button where one was disabled, and opens the error panel with either the response or the
		/// plain message.
		/// </summary>
		public void OnUpgradeItemFail(APIResponse response)
		{
			Debug.Log("UnitInfoPanel.OnUpgradeItemFail(" + response.message + ")");
			lum.processingOverUI.HideOverUIPanel();
			panel_upgradeitem.button_upgrade.interactable = true;
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(response);
		}

		public void OnUpgradeItemFail(string message)
		{
			Debug.Log("UnitInfoPanel.OnUpgradeItemFail(" + message + ")");
			lum.processingOverUI.HideOverUIPanel();
			panel_upgradeitem.button_upgrade.interactable = true;
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(message);
		}
		#endregion Callback Handler

		#region Upgrade Unit
		/// <summary>
		/// Copies the returned level and exp onto the unit's meta, then rebuilds the rows, stats,
		/// info dock and lobby dock.
		/// </summary>
		public void OnUpgradeUnitSuccess(APIResponse response)
		{
			lum.processingOverUI.HideOverUIPanel();
			panel_upgradeunit.button_upgrade.interactable = true;
			SoundManager.Instance.Play("success");

			UnitUpgradeResponse deserializedResponse = JsonConvert.DeserializeObject<UnitUpgradeResponse>(response.record);
			PlayerDelta playerDelta = PlayerManager.Instance.SetPlayerData(deserializedResponse.Player);
			if (playerDelta.Coin != 0) {
				lum.UpdateCoinUI(playerDelta.Coin, true);
			}
			if (playerDelta.PurpleGem != 0 || playerDelta.OrangeGem != 0) {
				lum.UpdateGemUI(playerDelta.PurpleGem, playerDelta.OrangeGem, true);
			}

			string unitId = deserializedResponse.Unit.UnitId;
			UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitId);
			unitMeta.level = deserializedResponse.Unit.UnitMeta.Level;
			unitMeta.exp = deserializedResponse.Unit.UnitMeta.Exp;

			UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);

			UpdateUnitList();
			UpdateUnitStats(unitData);
			//유닛을 업그레이드 하면 formation의 레이팅 값이 바껴서 유닛 도크가 재배치됨
			MakeUnitDock();
			//유닛이 변경되었으므로 RootCanvas Dock도 변경
			lum.lobbyDockPanel.Init();

			somethingIsChanged = true;
			panel_upgradeunit.UpdateUpgradeUnitPanel(unitId);
		}

		public void OnUpgradeUnitFail(APIResponse response)
		{
			Debug.Log("UnitInfoPanel.OnUpgradeUnitFail(" + response.message + ")");
			lum.processingOverUI.HideOverUIPanel();
			panel_upgradeunit.button_upgrade.interactable = true;
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(response);
		}

		public void OnUpgradeUnitFail(string message)
		{
			Debug.Log("UnitInfoPanel.OnUpgradeUnitFail(" + message + ")");
			lum.processingOverUI.HideOverUIPanel();
			panel_upgradeunit.button_upgrade.interactable = true;
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(message);
		}
		#endregion Upgrade Unit

		#region Rebirth Unit
		/// <summary>
		/// Works like the unit upgrade handler, but also copies rebirth and the six base stats from
		/// the response onto the stored unit.
		/// </summary>
		public void OnRebirthUnitSuccess(APIResponse response)
		{
			lum.processingOverUI.HideOverUIPanel();
			SoundManager.Instance.Play("success");

			UnitRebirthResponse deserializedResponse = JsonConvert.DeserializeObject<UnitRebirthResponse>(response.record);
			PlayerDelta playerDelta = PlayerManager.Instance.SetPlayerData(deserializedResponse.Player);
			if (playerDelta.Coin != 0) {
				lum.UpdateCoinUI(playerDelta.Coin, true);
			}
			if (playerDelta.PurpleGem != 0 || playerDelta.OrangeGem != 0) {
				lum.UpdateGemUI(playerDelta.PurpleGem, playerDelta.OrangeGem, true);
			}

			string unitId = deserializedResponse.Unit.UnitId;
			UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitId);
			unitMeta.level = deserializedResponse.Unit.UnitMeta.Level;
			unitMeta.exp = deserializedResponse.Unit.UnitMeta.Exp;
			unitMeta.rebirth = deserializedResponse.Unit.UnitMeta.Rebirth;

			UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
			unitData.baseLife = deserializedResponse.Unit.BaseLife;
			unitData.baseEfficiency = deserializedResponse.Unit.BaseEfficiency;
			unitData.baseAttack = deserializedResponse.Unit.BaseAttack;
			unitData.baseDefense = deserializedResponse.Unit.BaseDefense;
			unitData.baseMagicAttack = deserializedResponse.Unit.BaseMagicAttack;
			unitData.baseMagicResist = deserializedResponse.Unit.BaseMagicResist;

			UpdateUnitList();
			UpdateUnitStats(unitData);
			//유닛을 업그레이드 하면 formation의 레이팅 값이 바껴서 유닛 도크가 재배치됨
			MakeUnitDock();
			//유닛이 변경되었으므로 RootCanvas Dock도 변경
			lum.lobbyDockPanel.Init();

			somethingIsChanged = true;
			panel_upgradeunit.UpdateUpgradeUnitPanel(unitId);
		}

		public void OnRebirthUnitFail(APIResponse response)
		{
			Debug.Log("UnitInfoPanel.OnRebirthUnitFail(" + response.message + ")");
			lum.processingOverUI.HideOverUIPanel();
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(response);
		}

		public void OnRebirthUnitFail(string message)
		{
			Debug.Log("UnitInfoPanel.OnRebirthUnitFail(" + message + ")");
			lum.processingOverUI.HideOverUIPanel();
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(message);
		}
		#endregion Upgrade Unit

		#region Sell Item
		/// <summary>
		/// Applies a sale: materials subtract sellQuantity locally and consumables subtract 1. If
		/// stock remains, the same item is shown again and the quantity resets to 1. If it ran out,
		/// the list is rebuilt and, when not empty, the price is shown for the new first item. A
		/// result box then lists the coin gained and the combined gems.
		/// </summary>
		public void OnSellItemSuccess(APIResponse response)
		{
			SoundManager.Instance.Play("coin_use");
			lum.processingOverUI.HideOverUIPanel();
			
			SellResponse deserializedResponse = JsonConvert.DeserializeObject<SellResponse>(response.record);
			PlayerDelta playerDelta = PlayerManager.Instance.SetPlayerData(deserializedResponse.Player);
			if (playerDelta.Coin != 0) {
				lum.UpdateCoinUI(playerDelta.Coin, true);
			}
			if (playerDelta.PurpleGem != 0 || playerDelta.OrangeGem != 0) {
				lum.UpdateGemUI(playerDelta.PurpleGem, playerDelta.OrangeGem, true);
			}

			ItemModel itemData = RepositoryManager.Instance.GetItemData(deserializedResponse.Item.ItemId);
			if (itemData.itemType == ItemType.material) {
				// The local stock is reduced by sellQuantity, the value sent with the request, not
				// by a count taken from the response.
				PlayerManager.Instance.UseMaterial(deserializedResponse.Item.ItemId, sellQuantity);

				if (deserializedResponse.Item.Quantity != 0) {
					UpdateItemList();
					UnitItem newUnitItem = RepositoryManager.Instance.GetPlayerItemByHaveId(haveId);
					ItemModel newItemData = RepositoryManager.Instance.GetItemData(newUnitItem.itemId);
					UpdateItemStats(newUnitItem, newItemData);

					sellQuantity = 1;
					int sellPrice = GetSellPrice(newItemData.itemId, sellQuantity);
					text_sellquantity.text = sellQuantity.ToString();
					text_sellprice.text = sellPrice.ToString();
				} else {
					if (MakeItemList(itemType, equipmentType) != null) {
						UnitItem newUnitItem = RepositoryManager.Instance.GetPlayerItemByHaveId(haveId);
						ItemModel newItemData = RepositoryManager.Instance.GetItemData(newUnitItem.itemId);

						sellQuantity = 1;
						int sellPrice = GetSellPrice(newItemData.itemId, sellQuantity);
						text_sellquantity.text = sellQuantity.ToString();
						text_sellprice.text = sellPrice.ToString();
					}
				}
			} else if (itemData.itemType == ItemType.consumable) {
				PlayerManager.Instance.UseConsumable(deserializedResponse.Item.ItemId, 1);
				if (deserializedResponse.Item.Quantity != 0) {
					UpdateItemList();
					UnitItem newUnitItem = RepositoryManager.Instance.GetPlayerItemByHaveId(haveId);
					ItemModel newItemData = RepositoryManager.Instance.GetItemData(newUnitItem.itemId);
					UpdateItemStats(newUnitItem, newItemData);
				} else {
					if (MakeItemList(itemType, equipmentType) != null) {
					}
				}
			}

			// Only positive gains are listed, and purple and orange gems are merged into one gem
			// entry.
			List<DDBMaterial> materialList = new List<DDBMaterial>();
			if (playerDelta.Coin > 0) {
				materialList.Add(new DDBMaterial("coin", playerDelta.Coin));
			}
			if (playerDelta.PurpleGem + playerDelta.OrangeGem > 0) {
				materialList.Add(new DDBMaterial("gem", (playerDelta.PurpleGem + playerDelta.OrangeGem)));
			}
			OpenSalvageResultPanel(materialList, LanguageManager.Instance.GetTranslate("ui_sellresult"));

			somethingIsChanged = true;
		}

		public void OnSellItemFail(APIResponse response)
		{
			Debug.Log("UnitInfoPanel.OnSellItemFail(" + response.message + ")");
			lum.processingOverUI.HideOverUIPanel();
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(response);
		}

		public void OnSellItemFail(string message)
		{
			Debug.Log("UnitInfoPanel.OnSellItemFail(" + message + ")");
			lum.processingOverUI.HideOverUIPanel();
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(message);
		}
		#endregion Sell Item

		#region Use Item
		/// <summary>
		/// Applies a used consumable. It sets lm.isLevelUp when the unit levelled, applies player
		/// data, writes the returned exp and removes one consumable. It then refreshes or rebuilds
		/// the item list, opens the result panel and redraws the selected unit's stats.
		/// </summary>
		public void OnUseItemSuccess(APIResponse response)
		{
			Debug.Log("UnitInfoPanel.OnUseItemSuccess()");
			lum.processingOverUI.HideOverUIPanel();

			UseItemResponse deserializedResponse = JsonConvert.DeserializeObject<UseItemResponse>(response.record);

			//레벨업 처리
			if (deserializedResponse.IsLevelUp) {
				Debug.Log("Level Up!!!!");
				lm.isLevelUp = true;
				somethingIsChanged = true;
			}

			PlayerDelta playerDelta = PlayerManager.Instance.SetPlayerData(deserializedResponse.Player);

			DDBUnit deserializedUnitResponse = deserializedResponse.Unit;
			// Only exp is copied from the response here, and UpdatePlayerUnitMeta stores the meta.
			UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(deserializedUnitResponse.UnitId);
			unitMeta.exp = deserializedUnitResponse.UnitMeta.Exp;
			RepositoryManager.Instance.UpdatePlayerUnitMeta(unitMeta);

			PlayerManager.Instance.UseConsumable(deserializedResponse.Item.ItemId, 1);
			// When the stack is used up, the list is rebuilt and selects its first item. Otherwise
			// the same item is read again and its quantity shown.
			if (deserializedResponse.Item.Quantity == 0) {
				MakeItemList(itemType, equipmentType);
			} else {
				UnitItem newUnitItem = RepositoryManager.Instance.GetPlayerItemByHaveId(haveId);
				ItemModel newItemData = RepositoryManager.Instance.GetItemData(newUnitItem.itemId);
				UpdateItemList();
				UpdateItemStats(newUnitItem, newItemData);
			}
			panel_useitemresult.OpenUseItemResultPanel(deserializedResponse);

			UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
			UpdateUnitStats(unitData);
		}

		public void OnUseItemFail(APIResponse response)
		{
			Debug.Log("UnitInfoPanel.OnUseItemFail(" + response.message + ")");
			lum.processingOverUI.HideOverUIPanel();
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(response);
		}

		public void OnUseItemFail(string message)
		{
			Debug.Log("UnitInfoPanel.OnUseItemFail(" + message + ")");
			lum.processingOverUI.HideOverUIPanel();
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(message);
		}
		#endregion Use Item

		#region Salvage Item
		/// <summary>
		/// Adds each returned material to the player. If the salvaged entry reached 0, it is
		/// deleted, the list is rebuilt with its first remaining item selected, and the unit stats
		/// are redrawn. Otherwise the new quantity is stored and the rows are refreshed. The
		/// returned materials are shown in the result box.
		/// </summary>
		public void OnSalvageItemSuccess(APIResponse response)
		{
			SoundManager.Instance.Play("fix");
			lum.processingOverUI.HideOverUIPanel();

			SalvageResponse deserializedResponse = JsonConvert.DeserializeObject<SalvageResponse>(response.record);
			
			//분해 값 증가 처리
			foreach (DDBMaterial material in deserializedResponse.Material) {
				PlayerManager.Instance.AddMaterial(material.MaterialId, material.Quantity, material.HaveId);
			}

			if (deserializedResponse.Item.Quantity == 0) {
				UnitItem unitItem = RepositoryManager.Instance.GetPlayerItemByHaveId(deserializedResponse.Item.HaveId);
				RepositoryManager.Instance.DeletePlayerItemByHaveId(unitItem);

				MakeItemList(itemType, equipmentType);
				UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);
				UpdateUnitStats(unitData); //Equipped Item 처리
			} else {
				UnitItem unitItem = RepositoryManager.Instance.GetPlayerItemByHaveId(deserializedResponse.Item.HaveId);
				RepositoryManager.Instance.SetPlqyerItemQuantity(unitItem, deserializedResponse.Item.Quantity);
				UpdateItemList();
			}
			OpenSalvageResultPanel(deserializedResponse.Material, LanguageManager.Instance.GetTranslate("ui_salvageresult"));
			somethingIsChanged = true;
		}

		public void OnSalvageItemFail(APIResponse response)
		{
			Debug.Log("UnitInfoPanel.OnSalvageItemFail(" + response.message + ")");
			lum.processingOverUI.HideOverUIPanel();
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(response);
		}

		public void OnSalvageItemFail(string message)
		{
			Debug.Log("UnitInfoPanel.OnSalvageItemFail(" + message + ")");
			lum.processingOverUI.HideOverUIPanel();
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(message);
		}
		#endregion Salvage Item

		#region Common
		/// <summary>
		/// Destroy only takes effect at the end of the current frame, so the old children are still
		/// present, and still counted, while new ones are created in the same frame.
		/// </summary>
		public void DestroyChildGameObject(Transform parent)
		{
			List<GameObject> children = new List<GameObject>();

			// Loop through all of our children
			foreach (Transform child in parent)
			{
				// Add this child to a list
				children.Add(child.gameObject);
			}

			// Now that we have a list we can destroy EVERYTHING
			children.ForEach(child => Destroy(child));
		}
		#endregion Common
		#endregion Callback Handler

		#region Salvage Result
		/// <summary>
		/// Shows the result box for either a sale or a salvage, with the given title and one row
		/// per material, scrolled to the top. It sets lobbySceneState to salvageresult until
		/// CloseSalvageResultPanel sets it back to unitinfo.
		/// </summary>
		public void OpenSalvageResultPanel(List<DDBMaterial> materialList, string panelTitle)
		{
			Debug.Log("UnitInfoPanel.OpenSalvageResultPanel(" + panelTitle + ")");
			lm.lobbySceneState = LobbySceneState.salvageresult;

			#region Using LanguageManager
			text_salvageresulttitle.text = panelTitle;
			lc_salvageresulttitle.UpdateFontSize();
			lc_salvageresulttitle.UpdateFontType();
			#endregion Using LanguageManager

			DestroyChildGameObject(container_material);
			foreach (DDBMaterial material in materialList) {
				Transform newMaterial = Instantiate(craftMaterialPrefab);
				newMaterial.SetParent(container_material);
				newMaterial.localScale = Vector3.one;
				newMaterial.position = Vector2.zero;
				CraftMaterial craftMaterial = newMaterial.GetComponent<CraftMaterial>();
				craftMaterial.InitCraftMaterial(material);
			}
			scrollrect_material.verticalNormalizedPosition = 1;
			transform_salvageresultbody.gameObject.SetActive(true);
		}

		public void CloseSalvageResultPanel()
		{
			lm.lobbySceneState = LobbySceneState.unitinfo;
			transform_salvageresultbody.gameObject.SetActive(false);
		}
		#endregion Salvage Result
		#region Buy Slot		
		#region Callback Handler
		/// <summary>
		/// Applies a bought deck slot: currency update first, then the returned slot index is
		/// unlocked locally.
		/// </summary>
		public void OnBuyFormationSuccess(APIResponse response)
		{
			lum.processingOverUI.HideOverUIPanel();
			SoundManager.Instance.Play("success");

			BuyFormationResponse deserializedResponse = JsonConvert.DeserializeObject<BuyFormationResponse>(response.record);
			PlayerDelta playerDelta = PlayerManager.Instance.SetPlayerData(deserializedResponse.Player);
			if (playerDelta.Coin != 0) {
				lum.UpdateCoinUI(playerDelta.Coin, true);
			}
			if (playerDelta.PurpleGem != 0 || playerDelta.OrangeGem != 0) {
				lum.UpdateGemUI(playerDelta.PurpleGem, playerDelta.OrangeGem, true);
			}

			int slotIndex = deserializedResponse.SlotIndex;
			Formation formationInfo = RepositoryManager.Instance.GetFormationFromSlotIndex(slotIndex);
			formationInfo.isLocked = false;

			// Both docks are rebuilt so the bought slot shows as an unlocked empty slot.
			MakeUnitDock();
			lum.lobbyDockPanel.Init();
			somethingIsChanged = true;
		}

		public void OnBuyFormationFail(APIResponse response)
		{
			lum.processingOverUI.HideOverUIPanel();
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(response);
		}

		public void OnBuyFormationFail(string message)
		{
			lum.processingOverUI.HideOverUIPanel();
			lum.panel_error.OpenErrorPanel();
			lum.panel_error.SetErrorMessage(message);
		}
		#endregion Callback Handler
		#endregion Buy Slot
	}
}
