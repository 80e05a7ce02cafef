/*
 * Shows one assigned unit as a card in either dock and handles its clicks, life and status
 * changes. Init stores the dock panel, info panel, slot and unit, sets the portrait, and fills
 * stats and icons through UpdateDockUnitListItem. It then adds a click listener: in the play dock
 * a click opens the unit's info; in the info dock it either swaps the unit waiting in the info
 * panel into this card's formation or selects this unit in the info panel. LobbyDockPanel forwards
 * life and status updates to the card, and damage and heal effects read the panel's unitId to
 * decide whether the highlight stays on.
 */
using System.Collections;
using System.Collections.Generic;
using SYNONEX;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EllaLor
{
    public class LobbyDockUnitListItem : MonoBehaviour
    {
        LobbyDockPanel dockPanel;
        UnitInfoPanel unitInfoPanel;

        public UnitModel unitData;
        public int slotIndex;

        public Button button;

        public Image image_cardbg;

        public GameObject wrapper_rebirthpattern;
        public Image image_rebirthpattern;

        public Animator animator;
        public Image image;
        public Image image_portrait;
        public Image image_weapon;
        public Image image_unittype;
        
        public Sprite sprite_skull;
        public Sprite sprite_ghost;
        public Image image_deadicon;

        public TextMeshProUGUI text_life2;
        public TextMeshProUGUI text_sp;
        public TextMeshProUGUI text_exp;

        public Image image_active;

        public Color defaultColor;
        public Color deadColor;

        public DockUnitListItemType dockUnitListItemType;

        private int startingLife;

        public GameObject panel_life;
        public TextMeshProUGUI text_creationtime;

        public void Init(LobbyDockPanel dockPanel, UnitInfoPanel unitInfoPanel, int slotIndex, UnitModel unitData, DockUnitListItemType dockUnitListItemType)
        {
            // Creation date as month/day, for example "03/07", visible only in dev mode.
            text_creationtime.text = unitData.creationDateTime.ToString("MM/dd");
            text_creationtime.gameObject.SetActive(SyncManager.Instance.isDevMode);

            this.dockPanel = dockPanel;
            this.unitInfoPanel = unitInfoPanel;
            this.slotIndex = slotIndex;
            this.unitData = unitData;
            this.dockUnitListItemType = dockUnitListItemType;
            // The fields are set before UpdateDockUnitListItem, which reads unitData.
            UnitStyle unitStyle = RepositoryManager.Instance.GetPlayerUnitStyle(unitData.unitId);
            Sprite portrait = SpriteManager.Instance.GetPortrait(unitData, unitStyle);

            image_portrait.sprite = portrait;

            UpdateDockUnitListItem();

            button.onClick.AddListener(() =>
            {
                // The type is read from the field at click time, while the panels are captured
                // from this Init call. The play dock passes a null info panel, which this path
                // never touches.
                if (this.dockUnitListItemType == DockUnitListItemType.PLAYDOCK)
                {
                    dockPanel.SelectDockListItem(this);
                }
                else if (this.dockUnitListItemType == DockUnitListItemType.INFODOCK)
                {
                    if (unitInfoPanel.isWaitUnitChange)
                    {
                        // Swap: the formation that held this card's unit now holds the waiting
                        // unit. The lookup entry is removed under the old id and re-added under
                        // the new one, so its keys stay equal to formation.unitId. Add throws if
                        // the new id is already a key.
                        Formation formation = RepositoryManager.Instance.GetFormation(unitData.unitId);
                        formation.unitId = unitInfoPanel.unitId;
                        RepositoryManager.Instance.formationDictionaryFromUnitId.Remove(unitData.unitId);
                        RepositoryManager.Instance.formationDictionaryFromUnitId.Add(formation.unitId, formation);
                        unitInfoPanel.UpdateUnitList();
                        unitInfoPanel.ResetUnitUse();
                        unitInfoPanel.MakeUnitDock();
                        unitInfoPanel.lum.lobbyDockPanel.Init();
                        unitInfoPanel.WaitUnitChangeState(false);
                        unitInfoPanel.somethingIsChanged = true;
                        unitInfoPanel.lm.MakeLobbyUnit();
                        SyncManager.Instance.SetFormation(PlayerManager.Instance.playerData.PlayerId, formation.slotIndex, formation.unitId);
                    }
                    else
                    {
                        // If the info list is filtered to a different unit type, it is rebuilt
                        // with all types and this unit preselected; otherwise the unit is selected
                        // in the current list.
                        if (unitInfoPanel.unitType != UnitType.all && unitInfoPanel.unitType != this.unitData.unitType)
                        {
                            unitInfoPanel.MakeUnitList(UnitType.all, this.unitData.unitId);
                        }
                        else
                        {
                            unitInfoPanel.SelectUnitListItem(this.unitData, true);
                        }

                        unitInfoPanel.UpdateDockUnitActive(this.unitData.unitId);
                        unitInfoPanel.UpdateItemList();
                    }
                }
            });
        }

        public void UpdateDockUnitListItem()
        {
            // Background color is keyed by rebirth level, so rebirth 2 reads "rebirthlevel_2" and
            // the pattern "rebirthicon_2". Rebirth 0 hides the pattern.
            image_cardbg.color = RepositoryManager.Instance.GetColor("rebirthlevel_" + unitData.unitMeta.rebirth, 1f);

            if (unitData.unitMeta.rebirth > 0)
            {
                wrapper_rebirthpattern.SetActive(true);
                image_rebirthpattern.sprite = SpriteManager.Instance.GetSprite("rebirthicon_" + unitData.unitMeta.rebirth);
            }
            else
            {
                wrapper_rebirthpattern.SetActive(false);
            }

            int currentLevel = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId).level;
            List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);
            UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, currentLevel);
            // The shown life is the starting life computed from the unit data, the upgrade for its
            // current level and its equipped items, cast to int.
            startingLife = (int) Stats.GetStartingLife(unitData, unitUpgrade, unitItems);
            ObjectProperty op = PlayerManager.Instance.GetPlayerUnitOp(unitData.unitId);
            int currentLife = op.life;
            text_life2.text = startingLife.ToString();
            text_sp.text = unitUpgrade.sp.ToString();

            // The icon key prefers the weapon slot, then the tool slot, and otherwise stays
            // "fist", giving "itemmask_fist" for a unit with neither. unitItems must be long
            // enough to reach both slot indices.
            string weaponType = "fist";
            if (unitItems[UnitEquipment.weaponSlotIndex] != null)
            {
                WeaponModel weaponData = (WeaponModel) RepositoryManager.Instance.GetItemData(unitItems[UnitEquipment.weaponSlotIndex].itemId);
                weaponType = weaponData.weaponType.ToString();
            }
            else if (unitItems[UnitEquipment.toolSlotIndex] != null)
            {
                ToolModel toolData = (ToolModel) RepositoryManager.Instance.GetItemData(unitItems[UnitEquipment.toolSlotIndex].itemId);
                weaponType = toolData.toolType.ToString();
            }

            image_weapon.sprite = SpriteManager.Instance.GetSprite("itemmask_" + weaponType);
            image_unittype.sprite = SpriteManager.Instance.GetSprite("unittype_" + unitData.unitType.ToString());

            panel_life.SetActive(true);
        }

        public void SetActiveState(bool value, Color color)
        {
            image_active.enabled = value;
            image_active.color = color;
        }

        /// <summary>
        /// Info-dock cards ignore life updates, and only a life of 0 changes anything. The card
        /// turns dead, or ghost if the unit was already revived, and both cases show the translated
        /// dead message on its slot. A unit with no formation is left unchanged.
        /// </summary>
        public void UpdateLifeSlider(int life)
        {
            if (dockUnitListItemType == DockUnitListItemType.INFODOCK)
            {
                return;
            }

            if (life == 0)
            {
                ObjectProperty op = PlayerManager.Instance.GetPlayerUnitOp(unitData.unitId);

                Formation formation = RepositoryManager.Instance.GetFormation(unitData.unitId);
                if (formation != null)
                {
                    if (!op.isRevived)
                    {
                        SetDockUnitListItemStatus(UnitStatus.dead);
                        dockPanel.SetListItemMessage(formation.slotIndex, LanguageManager.Instance.GetTranslate("ui_dead"));
                    }
                    else
                    {
                        SetDockUnitListItemStatus(UnitStatus.ghost);
                        dockPanel.SetListItemMessage(formation.slotIndex, LanguageManager.Instance.GetTranslate("ui_dead"));
                    }

                    // Only a card whose unit is not the selected one is lowered; the selected card
                    // stays raised.
                    if (!dockPanel.unitId.Equals(unitData.unitId))
                    {
                        dockPanel.SetListItemUp(this, false);
                    }
                }
            }
        }

        public void SetDockUnitListItemStatus(UnitStatus unitStatus)
        {
            // Hides the icon first, so any status other than dead or ghost clears a previous
            // marker.
            image_deadicon.enabled = false;
            if (unitStatus == UnitStatus.dead)
            {
                image.color = deadColor;
                image_deadicon.sprite = sprite_skull;
                image_deadicon.enabled = true;
            }
            else if (unitStatus == UnitStatus.ghost)
            {
                image.color = deadColor;
                image_deadicon.sprite = sprite_ghost;
                image_deadicon.enabled = true;
            }
            else
            {
                image.color = defaultColor;
            }
        }

        /// <summary>
        /// For example, 12 shows "+ 12" and fires the animator's exp trigger.
        /// </summary>
        public void UpdateExp(int value)
        {
            text_exp.text = "+ " + value.ToString();
            animator.SetTrigger("exp");
        }

        /// <summary>
        /// Red flash that clears after 0.5 s. Earlier effect coroutines are not stopped, so each
        /// one resets the highlight 0.5 s after its own call.
        /// </summary>
        public void TakeDamage()
        {
            SetActiveState(true, Color.red);
            StartCoroutine(TakeEffectHelper(0.5f));
        }

        public void TakeHeal()
        {
            SetActiveState(true, Color.green);
            StartCoroutine(TakeEffectHelper(0.5f));
        }

        /// <summary>
        /// After the delay the highlight stays on in white only if this card's unit is the dock
        /// panel's selected unit; otherwise it is hidden.
        /// </summary>
        private IEnumerator TakeEffectHelper(float delay)
        {
            yield return new WaitForSeconds(delay);
            SetActiveState(unitData.unitId.Equals(dockPanel.unitId), Color.white);
        }
    }
}
