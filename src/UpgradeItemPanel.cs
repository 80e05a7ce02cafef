/*
 * A Unity lobby panel that shows an owned equipment item's current stats next to its next-level
 * stats, and lets the player pay coins or gems to upgrade it. OpenUpgradeItemPanel sets the lobby
 * state, stores the item's haveId, makes the panel visible and fills it through
 * UpdateUpgradeItemPanel. That method reads the item, its model and upgrade rows from
 * RepositoryManager, computes values with Stats and rebuilds the option rows. The upgrade button
 * passes the stored haveId to panel_unitinfo.ProcessItemUpgrade, so OpenUpgradeItemPanel must run
 * before a click means anything. CloseUpgradeItemPanel hides the panel and returns the lobby state
 * to unitinfo.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    public class UpgradeItemPanel : MonoBehaviour
    {
        /// <summary>
        /// Filled lazily by the lm getter. Unity's overloaded null check also treats a destroyed
        /// manager as null, so a destroyed manager triggers a fresh tag lookup.
        /// </summary>
        private LobbyManager _lm;
        public LobbyManager lm
        {
            // The first access searches the scene for the LobbyManager tag and caches the
            // component. If no object carries the tag, the lookup fails with an exception.
            get
            {
                if (_lm == null)
                {
                    _lm = GameObject.FindGameObjectWithTag("LobbyManager").GetComponent<LobbyManager>();
                }
                return _lm;
            }
        }
        private LobbyUIManager _lum;
        public LobbyUIManager lum
        {
            // Works the same way as lm, with the LobbyUIManager tag.
            get
            {
                if (_lum == null)
                {
                    _lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>();
                }
                return _lum;
            }
        }
        public UnitInfoPanel panel_unitinfo;
        public Button button_close;
        public CanvasGroup canvasGroup;
        /// <summary>
        /// Set only by OpenUpgradeItemPanel and read by the upgrade button's listener.
        /// </summary>
        string haveId;

        public Button button_upgrade;
        public Image image_upgrade;
        public TextMeshProUGUI text_upgrade;
        public LanguageComponent lc_upgrade;
        public TextMeshProUGUI text_upgradeitemcost;
        public Image image_upgradeitemcurrencytype;
        public Sprite sprite_coin;
        public Sprite sprite_gem;
        public Color color_upgradable;
        public Color color_disable;

        public GameObject icon_before;
        public GameObject icon_arrow;
        public GameObject icon_after;

        public Transform container_itemoption;
        public Transform itemOptionPrefab;

        public GameObject updowneffect_itemupgrade;

        [Header("Item Before")]
        public GameObject wrapper_itemlevel_before;
        public TextMeshProUGUI text_itemlevel_before;
        public Image image_icon_before;
        public TextMeshProUGUI text_itemvalue_before;

        [Header("Item After")]
        public GameObject wrapper_itemlevel_after;
        public TextMeshProUGUI text_itemlevel_after;
        public Image image_icon_after;
        public TextMeshProUGUI text_itemvalue_after;

        /// <summary>
        /// Listeners are registered once, here. The upgrade lambda reads the haveId field when
        /// clicked, not when registered, so it always acts on the most recently opened item.
        /// </summary>
        void Awake()
        {
            button_close.onClick.AddListener(() =>
            {
                CloseUpgradeItemPanel();
            });

            button_upgrade.onClick.AddListener(() =>
            {
                panel_unitinfo.ProcessItemUpgrade(haveId);
            });
        }

        /// <summary>
        /// The steps run in order: the lobby state is set first, then the id is stored for the
        /// button, then the panel is shown and filled.
        /// </summary>
        public void OpenUpgradeItemPanel(string haveId)
        {
            lm.lobbySceneState = LobbySceneState.itemupgrade;
            this.haveId = haveId;
            SetUpgradeItemPanelActive(true);
            UpdateUpgradeItemPanel(haveId);
        }

        public void CloseUpgradeItemPanel()
        {
            lm.lobbySceneState = LobbySceneState.unitinfo;
            SetUpgradeItemPanelActive(false);
        }

        /// <summary>
        /// Hides the panel by alpha and raycast blocking instead of deactivating it. The GameObject
        /// stays active, and hidden controls cannot receive clicks.
        /// </summary>
        private void SetUpgradeItemPanelActive(bool value)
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

        /// <summary>
        /// Public and takes the id itself, so it can be called again without reopening the panel.
        /// </summary>
        public void UpdateUpgradeItemPanel(string haveId)
        {
            // Precondition: haveId must resolve to an owned item whose itemId maps to an
            // EquipmentModel subclass. Otherwise this line or the cast on the next line fails.
            UnitItem playerItemData = RepositoryManager.Instance.GetPlayerItemByHaveId(haveId);
            EquipmentModel itemData = (EquipmentModel)RepositoryManager.Instance.GetItemData(playerItemData.itemId);
            image_icon_before.sprite = SpriteManager.Instance.GetSprite(itemData.icon);
            image_icon_after.sprite = SpriteManager.Instance.GetSprite(itemData.icon);
            // The sub-type key is an enum name, such as the weapon's weaponType. Paired with the
            // item's level, it selects the upgrade table row.
            string equipmentSubType = GetEquipmentSubType(itemData);
            ItemUpgrade itemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(equipmentSubType, playerItemData.level);

            // Old rows are cleared so repeated calls don't stack rows. Destroy is deferred to the
            // end of the frame, so old and new rows briefly coexist in this frame.
            DestroyChildGameObject(container_itemoption);

            // The level badge is the table row's level minus one. A row level of 3 shows "+2"; a
            // level of 1 or lower hides the badge.
            if (itemUpgradeData.level <= 1)
            {
                wrapper_itemlevel_before.SetActive(false);
            }
            else
            {
                wrapper_itemlevel_before.SetActive(true);
                text_itemlevel_before.text = "+" + (itemUpgradeData.level - 1).ToString();
            }
            
            // Each of these strings is a base stat plus the current row's bonus. The upgradable
            // branch later appends a green delta to them.
            string mainPropValue = string.Empty;
            string subPropValue = string.Empty;
            if (itemData.equipmentType == EquipmentType.weapon)
            {
                WeaponModel weapon = (WeaponModel)itemData;
                // Staffs are evaluated as magic damage and every other weapon as physical. The int
                // cast truncates the shown value, so 12.8 displays as "12".
                float damage = Stats.GetWeaponDamage(weapon, playerItemData, weapon.weaponType == WeaponType.staff ? DamageType.magic : DamageType.physical);
                text_itemvalue_before.text = ((int)damage).ToString();
                mainPropValue = ((float)weapon.damage + (float)itemUpgradeData.mainProp).ToString();
                subPropValue = (weapon.speed + itemUpgradeData.subProp).ToString();
            }
            else if (itemData.equipmentType == EquipmentType.tool)
            {
                ToolModel tool = (ToolModel)itemData;
                float efficiency = Stats.GetToolEfficiency(tool, playerItemData);
                text_itemvalue_before.text = ((int)efficiency).ToString();
                mainPropValue = ((float)tool.efficiency + (float)itemUpgradeData.mainProp).ToString();
                subPropValue = (tool.speed + itemUpgradeData.subProp).ToString();
            }
            else if (itemData.equipmentType == EquipmentType.armor)
            {
                ArmorModel armor = (ArmorModel)itemData;
                float armorVal = Stats.GetArmorDefense(armor, playerItemData);
                text_itemvalue_before.text = ((int)armorVal).ToString();
                mainPropValue = ((float)armor.defense + (float)itemUpgradeData.mainProp).ToString();
                subPropValue = (armor.block + itemUpgradeData.subProp).ToString();
            }
            else if (itemData.equipmentType == EquipmentType.accessory)
            {
                AccessoryModel accessory = (AccessoryModel)itemData;
                float damage = Stats.GetAccessoryDamage(accessory, playerItemData);
                text_itemvalue_before.text = ((int)damage).ToString();
                // Amulets read magic and rings read attack. Any other accessory type leaves
                // mainPropValue empty.
                if (accessory.accessoryType == AccessoryType.amulet)
                {
                    mainPropValue = ((float)accessory.magic + (float)itemUpgradeData.mainProp).ToString();
                }
                else if (accessory.accessoryType == AccessoryType.ring)
                {
                    mainPropValue = ((float)accessory.attack + (float)itemUpgradeData.mainProp).ToString();
                }
                subPropValue = (accessory.life + itemUpgradeData.subProp).ToString();
            }

            // Max-level branch: it hides the arrow and after icon, relabels the button, disables
            // it, hides the cost and lists the rows without deltas. It then returns before any
            // next-level row is looked up.
            if (playerItemData.level >= RepositoryManager.itemMaxLevel)
            {
                icon_arrow.SetActive(false);
                icon_after.SetActive(false);
                // After the key changes, the text, font size and font type are refreshed so the
                // label matches the new key.
                lc_upgrade.key = "ui_maxlevel";
                lc_upgrade.UpdateText();
                lc_upgrade.UpdateFontSize();
                lc_upgrade.UpdateFontType();

                updowneffect_itemupgrade.SetActive(false);
                button_upgrade.interactable = false;
                image_upgrade.color = color_upgradable;
                image_upgradeitemcurrencytype.gameObject.SetActive(false);
                text_upgradeitemcost.gameObject.SetActive(false);

                // Each equipment type maps to exactly two rows, its main prop and its sub prop.
                // Any other type produces no rows.
                if (itemData.equipmentType == EquipmentType.weapon)
                {
                    MakeItemOption(UnitProp.damage_physical, mainPropValue, true);
                    MakeItemOption(UnitProp.speed_attack, subPropValue, true);
                }
                else if (itemData.equipmentType == EquipmentType.tool)
                {
                    MakeItemOption(UnitProp.efficiency, mainPropValue, true);
                    MakeItemOption(UnitProp.speed_efficiency, subPropValue, true);
                }
                else if (itemData.equipmentType == EquipmentType.armor)
                {
                    MakeItemOption(UnitProp.defense, mainPropValue, true);
                    MakeItemOption(UnitProp.rate_block, subPropValue, true);
                }
                else if (itemData.equipmentType == EquipmentType.accessory)
                {
                    AccessoryModel accessory = (AccessoryModel)itemData;
                    MakeItemOption(accessory.accessoryType == AccessoryType.amulet ? UnitProp.damage_magic : UnitProp.damage_physical, mainPropValue, true);
                    MakeItemOption(UnitProp.life, subPropValue, true);
                }

                return;
            }

            // These elements are shown again because an earlier call for a max-level item may have
            // hidden them.
            icon_arrow.SetActive(true);
            icon_after.SetActive(true);
            lc_upgrade.key = "ui_upgrade";
            lc_upgrade.UpdateText();
            lc_upgrade.UpdateFontSize();
            lc_upgrade.UpdateFontType();
            image_upgradeitemcurrencytype.gameObject.SetActive(true);
            text_upgradeitemcost.gameObject.SetActive(true);

            ItemUpgrade nextItemUpgradeData = RepositoryManager.Instance.GetItemUpgrade(equipmentSubType, playerItemData.level + 1);

            // Uses the same minus-one rule as the before badge, so a next row level of 4 shows
            // "+3".
            text_itemlevel_after.text = "+" + (nextItemUpgradeData.level - 1).ToString();
            // A new UnitItem with the owned item's fields and level + 1. The Stats calls below
            // compute the after value from it instead of from the owned record.
            UnitItem fiter = new UnitItem(playerItemData.haveId, playerItemData.ownerId, playerItemData.slotIndex, playerItemData.itemId, playerItemData.level + 1, playerItemData.quantity, playerItemData.durability, playerItemData.content, playerItemData.creationDateTime);
            if (itemData.equipmentType == EquipmentType.weapon)
            {
                WeaponModel weapon = (WeaponModel)itemData;
                float damage = Stats.GetWeaponDamage(weapon, fiter, weapon.weaponType == WeaponType.staff ? DamageType.magic : DamageType.physical);
                text_itemvalue_after.text = ((int)damage).ToString();

                // The main delta is always appended as TextMeshPro rich text with one decimal. For
                // example, a next mainProp of 15 and a current one of 12 give " +3.0" in green.
                mainPropValue += "<color=green> +" + string.Format("{0:F1}", (float)nextItemUpgradeData.mainProp - (float)itemUpgradeData.mainProp) + "</color>";
                // The sub delta appears only when the next row changes subProp.
                if (nextItemUpgradeData.subProp != itemUpgradeData.subProp)
                {
                    subPropValue += "<color=green> +" + string.Format("{0:F1}", nextItemUpgradeData.subProp - itemUpgradeData.subProp) + "</color>";
                }

                MakeItemOption(UnitProp.damage_physical, mainPropValue, true);
                MakeItemOption(UnitProp.speed_attack, subPropValue, true);
            }
            else if (itemData.equipmentType == EquipmentType.tool)
            {
                ToolModel tool = (ToolModel)itemData;
                float efficiency = Stats.GetToolEfficiency(tool, fiter);
                text_itemvalue_after.text = ((int)efficiency).ToString();
                // Same delta formatting as the weapon branch, here for efficiency and tool speed.
                mainPropValue += "<color=green> +" + string.Format("{0:F1}", (float)nextItemUpgradeData.mainProp - (float)itemUpgradeData.mainProp) + "</color>";
                if (nextItemUpgradeData.subProp != itemUpgradeData.subProp)
                {
                    subPropValue += "<color=green> +" + string.Format("{0:F1}", nextItemUpgradeData.subProp - itemUpgradeData.subProp) + "</color>";
                }

                MakeItemOption(UnitProp.efficiency, mainPropValue, true);
                MakeItemOption(UnitProp.speed_efficiency, subPropValue, true);
            }
            else if (itemData.equipmentType == EquipmentType.armor)
            {
                ArmorModel armor = (ArmorModel)itemData;
                float armorVal = Stats.GetArmorDefense(armor, fiter);
                text_itemvalue_after.text = ((int)armorVal).ToString();
                // Same delta formatting as the weapon branch, here for defense and block.
                mainPropValue += "<color=green> +" + string.Format("{0:F1}", (float)nextItemUpgradeData.mainProp - (float)itemUpgradeData.mainProp) + "</color>";
                if (nextItemUpgradeData.subProp != itemUpgradeData.subProp)
                {
                    subPropValue += "<color=green> +" + string.Format("{0:F1}", nextItemUpgradeData.subProp - itemUpgradeData.subProp) + "</color>";
                }

                MakeItemOption(UnitProp.defense, mainPropValue, true);
                MakeItemOption(UnitProp.rate_block, subPropValue, true);
            }
            else if (itemData.equipmentType == EquipmentType.accessory)
            {
                AccessoryModel accessory = (AccessoryModel)itemData;
                float damage = Stats.GetAccessoryDamage(accessory, fiter);
                text_itemvalue_after.text = ((int)damage).ToString();
                // Same delta formatting as the weapon branch. An accessory type other than amulet
                // or ring gets a row holding only the delta.
                mainPropValue += "<color=green> +" + string.Format("{0:F1}", (float)nextItemUpgradeData.mainProp - (float)itemUpgradeData.mainProp) + "</color>";
                if (nextItemUpgradeData.subProp != itemUpgradeData.subProp)
                {
                    subPropValue += "<color=green> +" + string.Format("{0:F1}", nextItemUpgradeData.subProp - itemUpgradeData.subProp) + "</color>";
                }

                MakeItemOption(accessory.accessoryType == AccessoryType.amulet ? UnitProp.damage_magic : UnitProp.damage_physical, mainPropValue, true);
                MakeItemOption(UnitProp.life, subPropValue, true);
            }

            // "n0" adds group separators and no decimals, so 12500 shows as "12,500" in an English
            // culture. The color is reset to white because an earlier call may have turned it red.
            text_upgradeitemcost.text = string.Format("{0:n0}", nextItemUpgradeData.currencyValue);
            text_upgradeitemcost.color = Color.white;

            // The effect starts off and is turned on below only when the player can afford the
            // cost.
            updowneffect_itemupgrade.SetActive(false);

            // The currency type picks the sprite and the affordability check. Any other type
            // leaves the button, its tint and the effect as already set.
            if (nextItemUpgradeData.currencyType == MaterialType.coin)
            {
                image_upgradeitemcurrencytype.sprite = sprite_coin;
                if (PlayerManager.Instance.HasEnoughCoin(nextItemUpgradeData.currencyValue))
                {
                    button_upgrade.interactable = true;
                    image_upgrade.color = color_upgradable;
                    updowneffect_itemupgrade.SetActive(true);
                }
                else
                {
                    button_upgrade.interactable = false;
                    image_upgrade.color = color_disable;
                    text_upgradeitemcost.color = Color.red;
                }
            }
            else if (nextItemUpgradeData.currencyType == MaterialType.gem)
            {
                image_upgradeitemcurrencytype.sprite = sprite_gem;
                if (PlayerManager.Instance.HasEnoughGem(nextItemUpgradeData.currencyValue))
                {
                    button_upgrade.interactable = true;
                    image_upgrade.color = color_upgradable;
                    updowneffect_itemupgrade.SetActive(true);
                }
                else
                {
                    button_upgrade.interactable = false;
                    image_upgrade.color = color_disable;
                    text_upgradeitemcost.color = Color.red;
                }
            }
        }

        public void MakeItemOption(UnitProp unitProp, string value, bool isBaseOption = false)
        {
            // SetParent keeps the world transform by default, which can change the scale. The
            // scale is therefore reset to one after parenting.
            Transform itemOption = Instantiate(itemOptionPrefab);
            itemOption.SetParent(container_itemoption);
            itemOption.localScale = Vector3.one;
            itemOption.position = Vector2.zero;
            ItemOptionScript itemOptionScript = itemOption.GetComponent<ItemOptionScript>();
            // Every call in this panel passes true for isBaseOption.
            itemOptionScript.InitItemOption(unitProp, value, isBaseOption);
        }

        /// <summary>
        /// Returns the enum name of the type-specific sub-type field. An unhandled equipment type
        /// returns an empty string.
        /// </summary>
        private string GetEquipmentSubType(EquipmentModel equipmentData)
        {
            string result = string.Empty;

            switch (equipmentData.equipmentType)
            {
                case EquipmentType.weapon:
                    WeaponModel weapon = (WeaponModel)equipmentData;
                    result = weapon.weaponType.ToString();
                    break;
                case EquipmentType.tool:
                    ToolModel tool = (ToolModel)equipmentData;
                    result = tool.toolType.ToString();
                    break;
                case EquipmentType.armor:
                    ArmorModel armor = (ArmorModel)equipmentData;
                    result = armor.armorType.ToString();
                    break;
                case EquipmentType.accessory:
                    AccessoryModel accessory = (AccessoryModel)equipmentData;
                    result = accessory.accessoryType.ToString();
                    break;
            }

            return result;
        }

        public void DestroyChildGameObject(Transform parent)
        {
            // The children are collected first, so destruction doesn't run while the parent's
            // children are still being enumerated.
            List<GameObject> children = new List<GameObject>();
            foreach (Transform transform in parent)
            {
                children.Add(transform.gameObject);
            }
            children.ForEach(child => Destroy(child));
        }
    }
}
