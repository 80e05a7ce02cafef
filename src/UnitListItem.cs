/*
 * Drives one card in the unit list of UnitInfoPanel. Init stores the panel, unit and slot type,
 * fills the card through UpdateListItem, wires the buttons and sets a grade-based background.
 * UpdateListItem and SetActiveState can be called again later to refresh the card. The use, cancel
 * and unuse buttons work together with the panel's wait-for-unit-change mode. Unuse edits
 * RepositoryManager's formation data before rebuilding the panel and lobby views and sending the
 * reset through SyncManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class UnitListItem : MonoBehaviour
    {
        UnitInfoPanel unitInfoPanel;
        public UnitModel unitData;
        public UnitSlotType unitSlotType;

        public Button button;
        public Image image;
        public Image image_weapon;
        public Image image_unittype;
        public Text text_name;
        public Image image_namebg;
        public TextMeshProUGUI text_level;
        public Image image_upgradable;
        public Image image_cardbg;
        public GameObject wrapper_rebirthpattern;
        public Image image_rebirthpattern;
        public LanguageComponent lc_level;

        public TextMeshProUGUI text_life;
        public TextMeshProUGUI text_sp;
        public Color color_default;
        public Color color_active;
        public Image image_buttonbg;
        public Color color_trainee;
        public Color color_normal;
        public Color color_master;
        public Color color_legend;
        public Image image_active;
        public Image image_portrait;
        public Slider slider_exp;
        public Image image_sliderfill;
        public Slider slider_life;
        public TextMeshProUGUI text_exp;
        public LanguageComponent lc_exp;
        public Button button_use;
        public Button button_info;
        public Button button_unuse;
        public Button button_cancel;
        public Color color_sliderfillnormal, color_sliderfillfull;
        public TextMeshProUGUI text_creationtime;

        public void Init(UnitInfoPanel unitInfoPanel, UnitModel unitData, UnitSlotType unitSlotType)
        {
            // "/" in a custom date format is the current culture's date separator, so another
            // separator may show under some cultures; the label is visible only in dev mode.
            text_creationtime.text = unitData.creationDateTime.ToString("MM/dd/yyyy");
            text_creationtime.gameObject.SetActive(SyncManager.Instance.isDevMode);
            // The fields are set before UpdateListItem because it reads unitData and
            // unitInfoPanel.
            this.unitInfoPanel = unitInfoPanel;
            this.unitData = unitData;
            this.unitSlotType = unitSlotType;
            this.UpdateListItem();

            // Clicking the card first leaves the wait-for-unit-change mode, if it is on, and then
            // makes this unit the panel's selection.
            this.button.onClick.AddListener(() =>
            {
                if (unitInfoPanel.isWaitUnitChange)
                {
                    unitInfoPanel.WaitUnitChangeState(false);
                }
                unitInfoPanel.SelectUnitListItem(this.unitData, true);
            });

            // Use leaves the slot-buy wait, enters the unit-change wait and swaps itself for
            // cancel; while the tutorial runs, it is moved on with SetUnit2.
            this.button_use.onClick.AddListener(() =>
            {
                unitInfoPanel.WaitSlotBuyState(false);
                unitInfoPanel.WaitUnitChangeState(true);
                this.button_use.gameObject.SetActive(false);
                this.button_cancel.gameObject.SetActive(true);
                if (unitInfoPanel.lm.tm.isTutorialRunning)
                {
                    unitInfoPanel.lm.tm.SetUnit2();
                }
            });

            // Cancel undoes only the wait mode and the button swap.
            this.button_cancel.onClick.AddListener(() =>
            {
                unitInfoPanel.WaitUnitChangeState(false);
                this.button_use.gameObject.SetActive(true);
                this.button_cancel.gameObject.SetActive(false);
            });

            // Unuse is shown only when the unit has a formation (see SetActiveState), so
            // GetFormation finds an entry here; it is read first so its slotIndex is still at hand
            // after the unit id is cleared and the id mapping removed.
            this.button_unuse.onClick.AddListener(() =>
            {
                Debug.Log($"UnitListItem.button_unuse.onClick()");
                Formation item = RepositoryManager.Instance.GetFormation(unitData.unitId);
                item.unitId = string.Empty;
                RepositoryManager.Instance.formationDictionaryFromUnitId.Remove(unitData.unitId);
                this.button_unuse.gameObject.SetActive(false);

                // Views are rebuilt after the local formation change, so the list, dock, lobby
                // dock and lobby units all show the unit out of its slot.
                unitInfoPanel.UpdateUnitList();
                unitInfoPanel.MakeUnitDock();
                unitInfoPanel.lum.lobbyDockPanel.Init();
                unitInfoPanel.lm.MakeLobbyUnit();

                // The reset goes out for the slot the unit left, and somethingIsChanged marks the
                // panel's data as changed.
                SyncManager.Instance.ResetFormation(PlayerManager.Instance.playerData.PlayerId, item.slotIndex);
                unitInfoPanel.somethingIsChanged = true;
            });

            UnitStyle playerUnitStyle = RepositoryManager.Instance.GetPlayerUnitStyle(unitData.unitId);
            Sprite portrait = SpriteManager.Instance.GetPortrait(unitData, playerUnitStyle);
            this.image_portrait.sprite = portrait;

            // A grade other than these four leaves the background color as it was.
            if (unitData.unitGrade == UnitGrade.trainee)
            {
                this.image_buttonbg.color = color_trainee;
            }
            else if (unitData.unitGrade == UnitGrade.normal)
            {
                this.image_buttonbg.color = color_normal;
            }
            else if (unitData.unitGrade == UnitGrade.master)
            {
                this.image_buttonbg.color = color_master;
            }
            else if (unitData.unitGrade == UnitGrade.legend)
            {
                this.image_buttonbg.color = color_legend;
            }
        }

        public void UpdateListItem()
        {
            // Cancel is hidden on each refresh, so a pending use state on this card is no longer
            // shown.
            this.button_cancel.gameObject.SetActive(false);
            Formation item = RepositoryManager.Instance.GetFormation(unitData.unitId);
            // A highlighted name background marks a unit that holds a formation slot.
            if (item != null)
            {
                this.image_namebg.color = this.color_active;
            }
            else
            {
                this.image_namebg.color = this.color_default;
            }
            this.text_name.text = unitData.name.ToString();
            this.text_level.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + unitData.unitMeta.level.ToString();
            this.lc_level.UpdateFontSize();
            this.lc_level.UpdateFontType();

            // Card color and pattern are keyed by rebirth count; for example, rebirth 2 gives
            // color key rebirthlevel_2 and sprite rebirthicon_2, and with no rebirth the pattern
            // is hidden.
            this.image_cardbg.color = RepositoryManager.Instance.GetColor("rebirthlevel_" + unitData.unitMeta.rebirth, 1.0f);
            if (unitData.unitMeta.rebirth > 0)
            {
                this.wrapper_rebirthpattern.SetActive(true);
                this.image_rebirthpattern.sprite = SpriteManager.Instance.GetSprite("rebirthicon_" + unitData.unitMeta.rebirth);
            }
            else
            {
                this.wrapper_rebirthpattern.SetActive(false);
            }

            List<UnitItem> unitEquipItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);
            UnitUpgrade unitStateUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitData.unitMeta.level);

            this.text_sp.text = unitStateUpgrade.sp.ToString();
            // Shows the computed starting life including equipped items, cut to an int by the
            // cast.
            int life = (int)Stats.GetStartingLife(unitData, unitStateUpgrade, unitEquipItems);
            this.text_life.text = life.ToString();

            // The icon takes the weapon slot first, then the tool slot, and otherwise falls back
            // to fist, giving itemmask_fist for an empty hand.
            string unitweaponParam = "fist";
            if (unitEquipItems[UnitEquipment.weaponSlotIndex] != null)
            {
                WeaponModel weaponData = (WeaponModel)(object)RepositoryManager.Instance.GetItemData(unitEquipItems[UnitEquipment.weaponSlotIndex].itemId);
                unitweaponParam = weaponData.weaponType.ToString();
            }
            else if (unitEquipItems[UnitEquipment.toolSlotIndex] != null)
            {
                ToolModel toolData = (ToolModel)(object)RepositoryManager.Instance.GetItemData(unitEquipItems[UnitEquipment.toolSlotIndex].itemId);
                unitweaponParam = toolData.toolType.ToString();
            }
            this.image_weapon.sprite = SpriteManager.Instance.GetSprite("itemmask_" + unitweaponParam);
            this.image_unittype.sprite = SpriteManager.Instance.GetSprite("unittype_" + unitData.unitType.ToString());

            // Active state follows the unit id currently selected in the panel.
            SetActiveState(this.unitInfoPanel.unitId == this.unitData.unitId);

            // Level Progress Bar
            UnitMeta currentUnitMeta = (UnitMeta)RepositoryManager.Instance.GetPlayerUnitMeta(this.unitData.unitId).Clone();
            this.image_upgradable.gameObject.SetActive(false);

            // Exp is treated as a cumulative total: the text shows it against the next level's
            // threshold, while the slider spans only the current level's range; for example,
            // thresholds 100 and 250 with exp 180 give text 180/250, slider max 150 and value 80.
            if(currentUnitMeta.level < RepositoryManager.unitUpgradeMaxLevel) {
                UnitUpgrade currentUnitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(this.unitData.unitType, currentUnitMeta.level);
                UnitUpgrade nextUnitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(this.unitData.unitType, currentUnitMeta.level + 1);
                this.text_exp.text = currentUnitMeta.exp + "/" + nextUnitUpgrade.exp.ToString();
                this.slider_exp.maxValue = nextUnitUpgrade.exp - currentUnitUpgrade.exp;
                this.slider_exp.value = currentUnitMeta.exp - currentUnitUpgrade.exp;

                // Reaching the next threshold shows the upgradable badge and the full fill color.
                if (currentUnitMeta.exp >= nextUnitUpgrade.exp)
                {
                    this.image_upgradable.gameObject.SetActive(true);
                    this.image_sliderfill.color = this.color_sliderfillfull;
                }
                else
                {
                    this.image_sliderfill.color = this.color_sliderfillnormal;
                }
            } else {
                // At max level the text becomes the translated max-level label with its font
                // refreshed, and the bar is forced full at 1 of 1.
                this.text_exp.text = LanguageManager.Instance.GetTranslate("ui_maxlevel");
                this.lc_exp.UpdateFontSize();
                this.lc_exp.UpdateFontType();
                this.slider_exp.maxValue = 1;
                this.slider_exp.value = 1;
                this.image_sliderfill.color = this.color_sliderfillfull;
            }
        }

        public void SetActiveState(bool value)
        {
            this.image_active.enabled = value;
            // Unuse is hidden first and shown again only for a selected unit that holds a
            // formation slot.
            this.button_unuse.gameObject.SetActive(false);

            // A selected unit shows use when it has no formation and unuse when it has one; an
            // unselected card hides use, and cancel is not touched here.
            if (value)
            {
                Formation item = RepositoryManager.Instance.GetFormation(unitData.unitId);
                if (item != null)
                {
                    this.button_use.gameObject.SetActive(false);
                    this.button_unuse.gameObject.SetActive(true);
                }
                else
                {
                    this.button_use.gameObject.SetActive(true);
                    this.button_unuse.gameObject.SetActive(false);
                }
            }
            else
            {
                this.button_use.gameObject.SetActive(false);
            }
        }
    }
}
