/*
 * Shows an arena opponent: from an ArenaPlayerResponse it indexes the opponent's equipped items,
 * spawns one unit card per filled formation slot, and fills the detail view for the selected unit.
 * OpenUpgradeUnitPanel resets the previous view, stores the response and builds the two item
 * lookups before drawing the units, because the cards and the stat math read those lookups.
 * Selecting a unit, first automatically and later from a card's button, recomputes the displayed
 * stats from base values, the unit upgrade table and equipment. It then updates the shared unit
 * preview and rebuilds the equipment icons. Closing sets the lobby state back to arena and hides
 * the panel through its CanvasGroup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    // 아레나 상대 페널
    public class ArenaPlayerPanel : MonoBehaviour
    {
        // 소속
        UIManager _uim;
        /// <summary>
        /// Found by tag on first access and cached after that; if no GameObject carries the tag,
        /// the lookup returns null and the GetComponent call throws.
        /// </summary>
        public UIManager uim
        {
            get
            {
                if (_uim == null)
                { _uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>(); }
                return _uim;
            }
        }

        LobbyManager _lm;
        /// <summary>
        /// Same lazy, cached tag lookup as uim, using the LobbyManager tag.
        /// </summary>
        public LobbyManager lm
        {
            get
            {
                if (_lm == null)
                { _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>(); }
                return _lm;
            }
        }

        LobbyUIManager _lum;
        /// <summary>
        /// Same lazy, cached tag lookup as uim, using the LobbyUIManager tag.
        /// </summary>
        public LobbyUIManager lum
        {
            get
            {
                if (_lum == null)
                { _lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>(); }
                return _lum;
            }
        }

        public Button button_close;

        public CanvasGroup canvasGroup;

        public DDBPlayer arenaPlayer;
        public List<DDBUnit> arenaPlayerUnit;
        public List<DDBItem> arenaPlayerItem;

        /// <summary>
        /// Opponent's equipped items, keyed first by owning unit id and then by equipment slot
        /// index; filled by InitArenaPlayerItemDictionary and cleared on each open.
        /// </summary>
        public Dictionary<string, Dictionary<int, UnitItem>> playerItemDictionaryByOwnerIdAndSlotIndex = new Dictionary<string, Dictionary<int, UnitItem>>();

        /// <summary>
        /// Item option sets keyed by the item's haveId; an item without options has no entry, so
        /// GetPlayerItemOption returns null for it.
        /// </summary>
        public Dictionary<string, List<ItemOptionSet>> playerItemOptionSetList = new Dictionary<string, List<ItemOptionSet>>();

        /// <summary>
        /// Cards created by MakeUnits in formation order, one per non-empty formation slot; the
        /// entry at index 0 is auto-selected after building.
        /// </summary>
        public List<ArenaPlayerUnit> arenaPlayerUnits = new List<ArenaPlayerUnit>();


        /// <summary>
        /// Indexed by formation position, so the opponent's formation must not have more entries
        /// than this array has wrappers.
        /// </summary>
        public Transform[] wrappers_unit;
        public Transform listitem_dockunit;
        public TextMeshProUGUI text_formationrating;
        public Text text_playername;
        public TextMeshProUGUI text_arenagrade;
        public TextMeshProUGUI text_arenapoint;
        public LanguageComponent lc_arenagrade;

        [Header("Unit Info")]
        public Text text_unitname;
        public TextMeshProUGUI text_unitlevel;
        public TextMeshProUGUI text_exp;
        public LanguageComponent lc_unitlevel;
        public LanguageComponent lc_exp;
        public Slider slider_exp;
        public Image image_sliderfill;
        public Color color_sliderfillnormal;
        public Color color_sliderfillfull;

        public TextMeshProUGUI text_damage_physical;
        public TextMeshProUGUI text_damage_magic;
        public TextMeshProUGUI text_efficiency;
        public TextMeshProUGUI text_defense;
        public TextMeshProUGUI text_life;
        public TextMeshProUGUI text_resist_magic;

        /// <summary>
        /// Indexed by equipment slot in MakeItems, except that slots 0 and 1 share wrapper 0.
        /// </summary>
        public Transform[] wrappers_equipment;
        public Transform listitem_item;



        private void Awake()
        {
            // The close button is wired once here; opening always goes through
            // OpenUpgradeUnitPanel.
            button_close.onClick.AddListener(delegate { CloseArenaPlayerPanel(); });
        }

        /// <summary>
        /// Order matters: the dictionaries are cleared and refilled before UpdateArenaPlayerPanel,
        /// because MakeUnits and SelectArenaPlayerUnit read them through GetUnitItems. Filling them
        /// later would compute cards and stats without any equipment.
        /// </summary>
        public void OpenUpgradeUnitPanel(ArenaPlayerResponse response)
        {
            playerItemDictionaryByOwnerIdAndSlotIndex.Clear();
            playerItemOptionSetList.Clear();

            // Clears the shared preview and the detail fields, so nothing from a previously viewed
            // unit remains if this opponent has no unit to auto-select.
            uim.ClearUnitPreview();

            text_unitname.text = string.Empty;
            text_unitlevel.text = string.Empty;
            text_exp.text = string.Empty;
            slider_exp.value = 0;

            //이전 유닛 데이터
            foreach (Transform child in wrappers_equipment)
            { DestroyChildGameObject(child); }

            // The lobby state arena_player is set here and reset to arena in
            // CloseArenaPlayerPanel.
            lm.lobbySceneState = LobbySceneState.arena_player;

            arenaPlayer = response.Player;
            arenaPlayerUnit = response.Unit;
            arenaPlayerItem = response.Item;
            
            //ArenaPlayerItemDictionary
            InitArenaPlayerItemDictionary(arenaPlayerItem);
            UpdateArenaPlayerPanel(response.Player);

            SetArenaPlayerPanelActive(true);
        }

        public void CloseArenaPlayerPanel()
        {
            lm.lobbySceneState = LobbySceneState.arena;
            SetArenaPlayerPanelActive(false);
        }

        /// <summary>
        /// 아레나 상대 페널의 활성 여부를 설정합니다.
        /// </summary>
        /// <param name="value">true = 활성, false = 비활성</param>
        void SetArenaPlayerPanelActive(bool value)
        {
            // Hiding keeps the GameObject active: alpha 0 makes it invisible, and blocksRaycasts
            // false stops it from catching clicks meant for the view beneath.
            if (value)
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
        /// 서버에서 불러온 DDBItem 리스트를 Dictionary 형태로 변환합니다.
        /// </summary>
        /// <param name="items">DDBItem의 리스트</param>
        void InitArenaPlayerItemDictionary(List<DDBItem> items)
        {
            // Only items with a non-empty UnitId, which are items assigned to a unit, are indexed;
            // all others are skipped.
            foreach (DDBItem item in items)
            {
                //UnitId
                if (!String.IsNullOrEmpty(item.UnitId))
                {
                    string haveId = item.HaveId;
                    string unitId = item.UnitId;
                    int slotIndex = item.SlotIndex;
                    
                    // A null CreationDateTime falls back to the current time; a present string
                    // that cannot be parsed makes DateTime.Parse throw.
                    UnitItem unitItem = new UnitItem(
                        haveId,
                        unitId,
                        slotIndex,
                        item.ItemId,
                        item.Level,
                        item.Quantity,
                        0,
                        null,
                        item.CreationDateTime != null ? DateTime.Parse(item.CreationDateTime) : DateTime.Now
                    );

                    // playerItemDictionaryByOwnerIdAndSlotIndex
                    if (playerItemDictionaryByOwnerIdAndSlotIndex.ContainsKey(unitId) == false)
                    { playerItemDictionaryByOwnerIdAndSlotIndex.Add(unitId, new Dictionary<int, UnitItem>()); }

                    // When two items share a unit and slot, the later one replaces the earlier:
                    // items A then B, both on unit u1 at slot 2, leave only B at [u1][2].
                    if (playerItemDictionaryByOwnerIdAndSlotIndex[unitId].ContainsKey(slotIndex) == false)
                    { playerItemDictionaryByOwnerIdAndSlotIndex[unitId].Add(slotIndex, unitItem); }
                    else
                    { playerItemDictionaryByOwnerIdAndSlotIndex[unitId][slotIndex] = unitItem; }

                    // playerItemOptionSetList
                    if (item.Option != null && item.Option.Count > 0)
                    {
                        // Options are appended under the item's haveId, so a haveId that appeared
                        // twice would end up with both option lists concatenated.
                        foreach (DDBItemOptionSet option in item.Option)
                        {
                            if (playerItemOptionSetList.ContainsKey(haveId) == false)
                            { playerItemOptionSetList.Add(haveId, new List<ItemOptionSet>()); }

                            playerItemOptionSetList[haveId].Add(new ItemOptionSet(option.OptionId, option.OptionLevel, false));
                        }
                    }
                }
            }
        }

        // 상대 플레이어 판넬 업데이트
        void UpdateArenaPlayerPanel(DDBPlayer player)
        {
            // Fills the opponent header, builds the unit cards, then selects the first card, so
            // the detail view shows a unit whenever at least one card exists.
            text_playername.text = player.Name;
            text_formationrating.text = Stats.GetFormationRatingAlphabet(player.FormationRating);
            // ArenaGrade is used as a translation key; the LanguageComponent calls that follow
            // adjust font size and type for the translated text.
            text_arenagrade.text = LanguageManager.Instance.GetTranslate(player.ArenaGrade);
            lc_arenagrade.UpdateFontSize();
            lc_arenagrade.UpdateFontType();
            text_arenapoint.text = player.ArenaPoint;
            MakeUnits();

            if (arenaPlayerUnits.Count > 0)
            {
                SelectArenaPlayerUnit(arenaPlayerUnits[0]);
            }
            
        }

        /// <summary>
        /// Existing icons are destroyed first, then each wrapper index i asks for the item in slot
        /// i. Slots 0 and 1 both go into wrapper 0: with three wrappers, the slot 0 and slot 1
        /// items sit together in wrapper 0, wrapper 1 stays empty and slot 2 goes to wrapper 2. The
        /// loop bound is wrappers_equipment.Length, so slots past that length get no icon.
        /// </summary>
        private void MakeItems(ArenaPlayerUnit arenaPlayerUnit)
        {
            foreach (Transform child in wrappers_equipment)
            { DestroyChildGameObject(child); }

            for (int i = 0; i < wrappers_equipment.Length; i++)
            {
                UnitItem unitItem = GetArenaPlayerItem(arenaPlayerUnit.unitData.unitId, i);
				
				int wrapperIndex = i;
				if (i == 0 || i == 1) wrapperIndex = 0;
                
                if (unitItem != null)
                {
                    ItemModel itemModel = RepositoryManager.Instance.GetItemData(unitItem.itemId);

                    // The icon is parented after instantiation, so its scale and local position
                    // are reset to sit at the wrapper's origin.
                    Transform itemobj = Instantiate(listitem_item);
                    itemobj.name = "Button_item_" + itemModel.name;
                    itemobj.SetParent(wrappers_equipment[wrapperIndex]);
                    itemobj.localScale = Vector3.one;
                    itemobj.localPosition = Vector2.zero;

                    ArenaPlayerItem itembt = itemobj.GetComponent<ArenaPlayerItem>();
                    // The icon gets a reference back to this panel along with the item and its
                    // repository model.
                    itembt.InitArenaPlayerItem(this, unitItem, itemModel);
                }
            }
        }

        // 캐릭터 배치
        private void MakeUnits()
        {
            Debug.Log("ArenaPlayerPanel.MakeUnits()");

            // The card list and every unit wrapper are emptied before rebuilding, so the cards
            // follow the current formation positions.
            arenaPlayerUnits.Clear();

            // 유닛 순서 유지를 위해 모두 파괴
            for (int i = 0; i < wrappers_unit.Length; i++)
            { DestroyChildGameObject(wrappers_unit[i]); }

            // 유닛 빠른 조회를 위해 딕셔너리 사용
            Dictionary<string, DDBUnit> arenaPlayerUnitDict = new Dictionary<string, DDBUnit>();
            // Dictionary.Add throws if the response lists the same UnitId twice.
            for (int i = 0; i < arenaPlayerUnit.Count; i++)
            { arenaPlayerUnitDict.Add(arenaPlayerUnit[i].UnitId, arenaPlayerUnit[i]); }

            // 플레이어 포메이션에 기준해서 유닛 생성
            for (int i = 0; i < arenaPlayer.Formation.Count; i++)
            {
                // Formation position i maps directly to wrappers_unit[i]. A null or empty UnitId
                // leaves that wrapper empty and adds no card, so arenaPlayerUnits can be shorter
                // than the formation.
                string unitId = arenaPlayer.Formation[i].UnitId;
                if (!String.IsNullOrEmpty(unitId))
                {
                    Debug.Log("unitId : " + unitId);
                    
                    Transform unitobj = Instantiate(listitem_dockunit);
                    unitobj.SetParent(wrappers_unit[i]);
                    unitobj.localScale = Vector3.one;
                    unitobj.localPosition = Vector2.zero;

                    ArenaPlayerUnit ppu = unitobj.GetComponent<ArenaPlayerUnit>();
                    arenaPlayerUnits.Add(ppu);

                    if (arenaPlayerUnitDict.ContainsKey(unitId))
                    {
                        DDBUnit ddbUnit = arenaPlayerUnitDict[unitId];

                        // UnitType and UnitGrade arrive as strings and are parsed by enum name,
                        // and Enum.Parse throws on a name the enum does not define.
                        // CreationDateTime is parsed here with no fallback, unlike the item dates.
                        UnitModel unitModel = new UnitModel(
                            unitId,
                            (UnitType)Enum.Parse(typeof(UnitType), ddbUnit.UnitType),
                            (UnitGrade)Enum.Parse(typeof(UnitGrade), ddbUnit.UnitGrade),
                            ddbUnit.Name,
                            ddbUnit.BaseAttack,
                            ddbUnit.BaseEfficiency,
                            ddbUnit.BaseDefense,
                            ddbUnit.BaseLife,
                            ddbUnit.BaseMagicAttack,
                            ddbUnit.BaseMagicResist,
                            DateTime.Parse(ddbUnit.CreationDateTime)
                        );
                        UnitMeta unitMeta = new UnitMeta(
                            ddbUnit.UnitId,
                            ddbUnit.UnitMeta.Level,
                            ddbUnit.UnitMeta.Exp,
                            ddbUnit.UnitMeta.Rebirth
                        );

                        UnitStyle unitStyle = null;
                        // Human and giant units get a HumanUnitStyle with hair, mustache and cloth
                        // styles. Skeleton and goblin units get a base UnitStyle with only hair
                        // and skin colors. Any other type is passed on with a null style.
                        if (unitModel.unitType == UnitType.human || unitModel.unitType == UnitType.giant)
                        {
                            HumanUnitStyle humanUnitStyle = new HumanUnitStyle(
                                unitId,
                                ddbUnit.UnitStyle.HairColor,
                                ddbUnit.UnitStyle.SkinColor,
                                ddbUnit.UnitStyle.ClothColor,
                                ddbUnit.UnitStyle.HairStyle,
                                ddbUnit.UnitStyle.MustacheStyle,
                                ddbUnit.UnitStyle.ClothStyle
                            );
                            unitStyle = humanUnitStyle;
                        }
                        else if (unitModel.unitType == UnitType.skeleton || unitModel.unitType == UnitType.goblin)
                        {
                            UnitStyle monsterUnitStyle = new UnitStyle(
                                unitId,
                                ddbUnit.UnitStyle.HairColor,
                                ddbUnit.UnitStyle.SkinColor
                            );
                            unitStyle = monsterUnitStyle;
                        }

                        ppu.InitArenaPlayerUnit(this, unitModel, unitMeta, unitStyle);
                    }
                    else
                    {
                        // Reached when a formation slot names a unit that is missing from the
                        // response's unit list.
                        Debug.LogError("something wrong");
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the unit has no items or has nothing in that slot; callers treat null
        /// as an empty slot.
        /// </summary>
        private UnitItem GetArenaPlayerItem(string unitId, int slotIndex)
        {
            if (playerItemDictionaryByOwnerIdAndSlotIndex.ContainsKey(unitId) == false)
            { return null; }
            if (playerItemDictionaryByOwnerIdAndSlotIndex[unitId].ContainsKey(slotIndex) == false)
            { return null; }
            return playerItemDictionaryByOwnerIdAndSlotIndex[unitId][slotIndex];
        }

        public List<UnitItem> GetUnitItems(string unitId)
        {
            // The list always has numberOfEquipmentSlot entries, with null for empty slots, so
            // callers can index it directly with the UnitEquipment slot constants.
            List<UnitItem> unitItems = new List<UnitItem>();

            for (int i = 0; i < UnitEquipment.numberOfEquipmentSlot; i++)
            {
                UnitItem unitItem = GetArenaPlayerItem(unitId, i);
                unitItems.Add(unitItem);
            }
			return unitItems;
        }

        /// <summary>
        /// Each displayed stat is a base value plus the upgrade-table entry for the unit's type and
        /// level, plus an equipment bonus. When the bonus is nonzero, the sum is shown in blue rich
        /// text; otherwise only the base value is shown, uncolored.
        /// </summary>
        public void SelectArenaPlayerUnit(ArenaPlayerUnit arenaPlayerUnit)
        {
            Debug.Log("ArenaPlayerPanel.SelectArenaPlayerUnit(" + arenaPlayerUnit.unitData.name + ")");

            text_unitname.text = arenaPlayerUnit.unitData.name;
            text_unitlevel.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + arenaPlayerUnit.unitMeta.level.ToString();
            lc_unitlevel.UpdateFontSize();
            lc_unitlevel.UpdateFontType();

            UnitModel unitData = arenaPlayerUnit.unitData;
            UnitMeta unitMeta = arenaPlayerUnit.unitMeta;

            // The upgrade row for the current level supplies the level-dependent part of every
            // stat below.
            UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitMeta.level);

            List<UnitItem> unitItems = GetUnitItems(unitData.unitId);

            // 체력 계산
            int lifeValue = unitData.baseLife + unitUpgrade.life;
            int lifePercent = 0;
            // The bonus accumulators (lifePercent, damagePhysicalB, damageMagicA, effPercent,
            // defensePercent, magicResistPercent) hold flat amounts added to the base, not
            // percentages: a base life of 100 with a bonus of 12 displays 112.
            lifePercent += (int)Stats.GetOptionalStatFromEquipments(UnitProp.life, unitItems);

            // 물리 공격력 계산
            int damagePhysicalA = unitData.baseAttack + unitUpgrade.attack;
            int damagePhysicalB = 0;
            int damageMagicA = 0;

            // The upgrade row is looked up by the weapon's subtype name and item level. A staff's
            // damage plus mainProp counts toward magic damage; any other weapon's counts toward
            // physical damage. For example, damage 8 and mainProp 2 add 10 to the physical bonus.
            UnitItem weaponUnitItem = unitItems[UnitEquipment.weaponSlotIndex];
            if (weaponUnitItem != null)
            {
                string subType = GetEquipmentSubType(RepositoryManager.Instance.GetItemData(weaponUnitItem.itemId) as EquipmentModel);

                WeaponModel weaponModel = RepositoryManager.Instance.GetItemData(weaponUnitItem.itemId) as WeaponModel;
                ItemUpgrade itemUpgrade = RepositoryManager.Instance.GetItemUpgrade(subType, weaponUnitItem.level);

                if (weaponModel.weaponType == WeaponType.staff)
                {
                    damageMagicA += weaponModel.damage + itemUpgrade.mainProp;
                }
                else
                {
                    damagePhysicalB += weaponModel.damage + itemUpgrade.mainProp;
                }
            }

            // A ring adds its attack plus mainProp to physical damage, and its life plus the
            // truncated subProp to life. The amulet below does the same, with magic in place of
            // attack.
            UnitItem ringUnitItem = unitItems[UnitEquipment.ringSlotIndex];
            if (ringUnitItem != null)
            {
                string subType = GetEquipmentSubType(RepositoryManager.Instance.GetItemData(ringUnitItem.itemId) as EquipmentModel);

                AccessoryModel accessoryModel = RepositoryManager.Instance.GetItemData(ringUnitItem.itemId) as AccessoryModel;
                ItemUpgrade itemUpgrade = RepositoryManager.Instance.GetItemUpgrade(subType, ringUnitItem.level);

                damagePhysicalB += accessoryModel.attack + itemUpgrade.mainProp;

                lifePercent += accessoryModel.life + (int)itemUpgrade.subProp;
            }

            UnitItem amuletUnitItem = unitItems[UnitEquipment.amuletSlotIndex];
            if (amuletUnitItem != null)
            {
                string subType = GetEquipmentSubType(RepositoryManager.Instance.GetItemData(amuletUnitItem.itemId) as EquipmentModel);

                AccessoryModel accessoryModel = RepositoryManager.Instance.GetItemData(amuletUnitItem.itemId) as AccessoryModel;
                ItemUpgrade itemUpgrade = RepositoryManager.Instance.GetItemUpgrade(subType, amuletUnitItem.level);

                damageMagicA += accessoryModel.magic + itemUpgrade.mainProp;

                lifePercent += accessoryModel.life + (int)itemUpgrade.subProp;
            }

            // Option stats from all equipped items are added to the physical bonus after the
            // slot-specific items.
            damagePhysicalB += (int)Stats.GetOptionalStatFromEquipments(UnitProp.damage_physical, unitItems);

            string strDamagePhysical = string.Empty;
            // Example: base attack 10 plus upgrade 5 gives 15; a bonus of 10 makes the text show
            // 25 in blue, while a bonus of 0 shows a plain 15.
            if (damagePhysicalB != 0)
            {
                strDamagePhysical = "<color=#4EAFFF>" + (damagePhysicalA + damagePhysicalB).ToString() + "</color>";
            }
            else { strDamagePhysical = damagePhysicalA.ToString(); }

            // 마법 공격력 계산
            int damageMagic = unitData.baseMagicAttack + unitUpgrade.magicAttack;
            damageMagicA += (int)Stats.GetOptionalStatFromEquipments(UnitProp.damage_magic, unitItems);

            string strDamageMagic = string.Empty;
            // Here damageMagic is the base and damageMagicA the bonus, the reverse of the letter
            // scheme used for the physical variables.
            if (damageMagicA != 0)
            {
                strDamageMagic = "<color=#4EAFFF>" + (damageMagic + damageMagicA).ToString() + "</color>";
            }
            else { strDamageMagic = damageMagic.ToString(); }

            // 효율 계산
            int effValue = unitData.baseEfficiency + unitUpgrade.efficiency;
            int effPercent = 0;
            // The efficiency bonus comes from the tool slot's efficiency plus mainProp, then from
            // efficiency option stats.
            UnitItem toolUnitItem = unitItems[UnitEquipment.toolSlotIndex];
            if (toolUnitItem != null)
            {
                string subType = GetEquipmentSubType(RepositoryManager.Instance.GetItemData(toolUnitItem.itemId) as EquipmentModel);

                ToolModel toolModel = RepositoryManager.Instance.GetItemData(toolUnitItem.itemId) as ToolModel;
                ItemUpgrade itemUpgrade = RepositoryManager.Instance.GetItemUpgrade(subType, toolUnitItem.level);

                effPercent += toolModel.efficiency + itemUpgrade.mainProp;
            }
            effPercent += (int)Stats.GetOptionalStatFromEquipments(UnitProp.efficiency, unitItems);
            string strEffPercent = string.Empty;
            if (effPercent != 0)
            {
                strEffPercent = "<color=#4EAFFF>" + (effValue + effPercent).ToString() + "</color>";
            }
            else { strEffPercent = effValue.ToString(); }

            // 방어력 계산
            int defenseValue = unitData.baseDefense + unitUpgrade.defense;
            int defensePercent = 0;
            // Body armor, shield and helm each add defense plus upgrade mainProp to one shared
            // defense bonus.
            UnitItem bodyArmorUnitItem = unitItems[UnitEquipment.bodyarmorSlotIndex];
            if (bodyArmorUnitItem != null)
            {
                string subType = GetEquipmentSubType(RepositoryManager.Instance.GetItemData(bodyArmorUnitItem.itemId) as EquipmentModel);

                ArmorModel armorModel = RepositoryManager.Instance.GetItemData(bodyArmorUnitItem.itemId) as ArmorModel;
                ItemUpgrade itemUpgrade = RepositoryManager.Instance.GetItemUpgrade(subType, bodyArmorUnitItem.level);

                defensePercent += armorModel.defense + itemUpgrade.mainProp;
            }
            UnitItem shieldUnitItem = unitItems[UnitEquipment.shieldSlotIndex];
            if (shieldUnitItem != null)
            {
                string subType = GetEquipmentSubType(RepositoryManager.Instance.GetItemData(shieldUnitItem.itemId) as EquipmentModel);

                ArmorModel armorModel = RepositoryManager.Instance.GetItemData(shieldUnitItem.itemId) as ArmorModel;
                ItemUpgrade itemUpgrade = RepositoryManager.Instance.GetItemUpgrade(subType, shieldUnitItem.level);

                defensePercent += armorModel.defense + itemUpgrade.mainProp;
            }
            UnitItem helmUnitItem = unitItems[UnitEquipment.helmSlotIndex];
            if (helmUnitItem != null)
            {
                string subType = GetEquipmentSubType(RepositoryManager.Instance.GetItemData(helmUnitItem.itemId) as EquipmentModel);

                ArmorModel armorModel = RepositoryManager.Instance.GetItemData(helmUnitItem.itemId) as ArmorModel;
                ItemUpgrade itemUpgrade = RepositoryManager.Instance.GetItemUpgrade(subType, helmUnitItem.level);

                defensePercent += armorModel.defense + itemUpgrade.mainProp;
            }
            defensePercent += (int)Stats.GetOptionalStatFromEquipments(UnitProp.defense, unitItems);

            string strDefensePercent = string.Empty;
            if (defensePercent != 0)
            {
                strDefensePercent = "<color=#4EAFFF>" + (defenseValue + defensePercent).ToString() + "</color>";
            }
            else { strDefensePercent = defenseValue.ToString(); }

            // 마법 저항력 계산
            int magicResistValue = unitData.baseMagicResist + unitUpgrade.magicResist;
            // Magic resist has no slot-specific source; only equipment option stats add to it.
            int magicResistPercent = (int)Stats.GetOptionalStatFromEquipments(UnitProp.resist_magic, unitItems);

            string strMagicResistPercent = string.Empty;
            if (magicResistPercent != 0)
            {
                strMagicResistPercent = "<color=#4EAFFF>" + (magicResistValue + magicResistPercent).ToString() + "</color>";
            }
            else { strMagicResistPercent = magicResistValue.ToString(); }

            string strLifePercent = string.Empty;
            if (lifePercent != 0)
            {
                strLifePercent = "<color=#4EAFFF>" + (lifeValue + lifePercent).ToString() + "</color>";
            }
            else { strLifePercent = lifeValue.ToString(); }

            text_damage_physical.text = strDamagePhysical;
            text_damage_magic.text = strDamageMagic;
            text_efficiency.text = strEffPercent;
            text_defense.text = strDefensePercent;
            text_life.text = strLifePercent;
            text_resist_magic.text = strMagicResistPercent;

            // Below unitUpgradeMaxLevel, the bar runs from 0 to the next level's exp requirement:
            // exp 40 with a next requirement of 100 shows 40/100 and a 40% bar. At or above the
            // max level, the bar is pinned full with the full color and the max-level label.
            if (arenaPlayerUnit.unitMeta.level < RepositoryManager.unitUpgradeMaxLevel)
            {
                UnitUpgrade beforeUpgrade = RepositoryManager.Instance.GetUnitUpgrade(arenaPlayerUnit.unitData.unitType, arenaPlayerUnit.unitMeta.level);
                UnitUpgrade nextUpgrade = RepositoryManager.Instance.GetUnitUpgrade(arenaPlayerUnit.unitData.unitType, arenaPlayerUnit.unitMeta.level + 1);

                text_exp.text = arenaPlayerUnit.unitMeta.exp + "/" + nextUpgrade.exp.ToString();
                slider_exp.maxValue = nextUpgrade.exp;
                slider_exp.value = arenaPlayerUnit.unitMeta.exp;
                image_sliderfill.color = color_sliderfillnormal;
            }
            else
            {
                text_exp.text = LanguageManager.Instance.GetTranslate("ui_maxlevel");
                lc_exp.UpdateFontSize();
                lc_exp.UpdateFontType();

                slider_exp.maxValue = 1;
                slider_exp.value = 1;
                image_sliderfill.color = color_sliderfillfull;
            }


            // The preview receives slot data built from this opponent's items; the equipment icons
            // are then rebuilt for the same unit.
            List<EquipmentSlot> equipmentSlots = GetEquipmentSlotsData(arenaPlayerUnit.unitData.unitId);

            uim.UpdateUnitPreview(arenaPlayerUnit.unitData, arenaPlayerUnit.unitStyle, equipmentSlots);

            MakeItems(arenaPlayerUnit);
        }

        /// <summary>
        /// Item icons call back here; it only logs the selected item id.
        /// </summary>
        public void SelectArenaPlayerItem(ArenaPlayerItem arenaPlayerItem)
        {
            Debug.Log("ArenaPlayerPanel.SelectArenaPlayerItem(" + arenaPlayerItem.unitItem.itemId + ")");
        }

        /// <summary>
        /// Builds numberOfEquipmentSlot EquipmentSlot entries in slot order, so
        /// equipmentSlotList[i] is the slot just added. The weapon, tool, amulet and ring indices
        /// get their own types; every other index is typed armor.
        /// </summary>
        private List<EquipmentSlot> GetEquipmentSlotsData(string unitId)
        {
            List<EquipmentSlot> equipmentSlotList = new List<EquipmentSlot>();

            for (int i = 0; i < UnitEquipment.numberOfEquipmentSlot; i++)
            {
                EquipmentType equipmentType = EquipmentType.none;
                if (i == UnitEquipment.weaponSlotIndex) { equipmentType = EquipmentType.weapon; }
                else if (i == UnitEquipment.toolSlotIndex) { equipmentType = EquipmentType.tool; }
                else if (i == UnitEquipment.amuletSlotIndex || i == UnitEquipment.ringSlotIndex) { equipmentType = EquipmentType.accessory; }
                else { equipmentType = EquipmentType.armor; }

                equipmentSlotList.Add(
                    new EquipmentSlot(i, ItemSlotType.equipment, ItemType.equipment, 0, 0, equipmentType)
                );

                // A filled slot gets the repository model's Clone() result, with additionalOption2
                // set to this opponent's options for that haveId (null when there are none), plus
                // the item's durability and quantity. Only the named body armor, shield and helm
                // indices receive armor data, so an index that matches none of the branches keeps
                // only the empty slot.
                UnitItem unitItem = GetArenaPlayerItem(unitId, i);
                if (unitItem != null)
                {
                    if (i == UnitEquipment.weaponSlotIndex)
                    {
                        WeaponModel weaponData = (WeaponModel)RepositoryManager.Instance.GetItemData(unitItem.itemId).Clone();
                        weaponData.additionalOption2 = GetPlayerItemOption(unitItem.haveId);
                        equipmentSlotList[i].itemData = weaponData;
                        equipmentSlotList[i].durability = unitItem.durability;
                        equipmentSlotList[i].quantity = unitItem.quantity;
                    }
                    else if (i == UnitEquipment.bodyarmorSlotIndex || i == UnitEquipment.shieldSlotIndex || i == UnitEquipment.helmSlotIndex)
                    {
                        ArmorModel armorData = (ArmorModel)RepositoryManager.Instance.GetItemData(unitItem.itemId).Clone();
                        armorData.additionalOption2 = GetPlayerItemOption(unitItem.haveId);
                        equipmentSlotList[i].itemData = armorData;
                        equipmentSlotList[i].durability = unitItem.durability;
                        equipmentSlotList[i].quantity = unitItem.quantity;
                    }
                    else if (i == UnitEquipment.toolSlotIndex)
                    {
                        ToolModel toolData = (ToolModel)RepositoryManager.Instance.GetItemData(unitItem.itemId).Clone();
                        toolData.additionalOption2 = GetPlayerItemOption(unitItem.haveId);
                        equipmentSlotList[i].itemData = toolData;
                        equipmentSlotList[i].durability = unitItem.durability;
                        equipmentSlotList[i].quantity = unitItem.quantity;
                    }
                    else if (i == UnitEquipment.amuletSlotIndex || i == UnitEquipment.ringSlotIndex)
                    {
                        AccessoryModel accessoryData = (AccessoryModel)RepositoryManager.Instance.GetItemData(unitItem.itemId).Clone();
                        accessoryData.additionalOption2 = GetPlayerItemOption(unitItem.haveId);
                        equipmentSlotList[i].itemData = accessoryData;
                        equipmentSlotList[i].durability = unitItem.durability;
                        equipmentSlotList[i].quantity = unitItem.quantity;
                    }
                }
            }

            return equipmentSlotList;
        }

        /// <summary>
        /// Null when the item had no options in the response.
        /// </summary>
        public List<ItemOptionSet> GetPlayerItemOption(string haveId)
        {
            if (playerItemOptionSetList.ContainsKey(haveId) == false) { return null; }

            return playerItemOptionSetList[haveId];
        }

        /// <summary>
        /// Children are collected into a list first and then destroyed; Unity's Destroy takes
        /// effect at the end of the frame, so the objects still count as children until then.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> children = new List<GameObject>();
            foreach (Transform child in parent)
            { children.Add(child.gameObject); }

            children.ForEach(child => Destroy(child));
        }

        /// <summary>
        /// Returns the subtype enum name used as the GetItemUpgrade key; for example, a weapon with
        /// weaponType staff gives "staff". An equipment type outside the four handled ones gives an
        /// empty string.
        /// </summary>
        private string GetEquipmentSubType(EquipmentModel equipmentData)
        {
            string subType = string.Empty;

            if (equipmentData.equipmentType == EquipmentType.weapon)
            {
                WeaponModel weaponModel = equipmentData as WeaponModel;
                subType = weaponModel.weaponType.ToString();
            }
            else if (equipmentData.equipmentType == EquipmentType.tool)
            {
                ToolModel toolModel = equipmentData as ToolModel;
                subType = toolModel.toolType.ToString();
            }
            else if (equipmentData.equipmentType == EquipmentType.armor)
            {
                ArmorModel armorModel = equipmentData as ArmorModel;
                subType = armorModel.armorType.ToString();
            }
            else if (equipmentData.equipmentType == EquipmentType.accessory)
            {
                AccessoryModel accessoryModel = equipmentData as AccessoryModel;
                subType = accessoryModel.accessoryType.ToString();
            }

            return subType;
        }
    }
}
