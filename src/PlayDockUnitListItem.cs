/*
 * Drives one unit card in the play dock. Init stores the panel, slot and unit, sets the portrait,
 * fills the card through UpdateDockUnitListItem and sends clicks to the dock panel's
 * SelectDockListItem. UpdateDockUnitListItem reads the rebirth level, equipped items and the
 * unit's current object property from the repository and player managers. It also caches the
 * computed maximum life in startingLife, which later calls such as UpdateLifeSlider reuse, so the
 * card must be filled before them. Damage and heal flashes tint the active frame for half a
 * second, then set it according to which unit the dock panel has selected.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using TMPro;
using SYNONEX;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon;
using Amazon.CognitoSync.SyncManager;
using Amazon.CognitoSync.SyncManager.Internal;
using Newtonsoft.Json;
using Google;
using Facebook.Unity;

namespace EllaLor
{
    public class PlayDockUnitListItem : MonoBehaviour
    {
        PlayDockPanel dockPanel;
        UnitInfoPanel unitInfoPanel;

        public UnitModel unitData;
        public int slotIndex;

        public Button button;
        public Image image_cardbg;


        // Rebirths
        public GameObject wrapper_rebirthpattern;
        public Image image_rebirthpattern;

        public Animator animator;
        public Image image;
        public Image image_portrait;
        public Image image_weapon;
        public Sprite sprite_skull;
        public Sprite sprite_ghost;
        public Image image_deadicon;
        public TextMeshProUGUI text_life;
        public TextMeshProUGUI text_life2;
        public TextMeshProUGUI text_sp;
        public TextMeshProUGUI text_exp;
        public Slider slider_life;
        public Image image_active;
        public Color defaultColor;
        public Color deadColor;
        /// <summary>
        /// Maximum life computed in UpdateDockUnitListItem; UpdateLifeSlider formats against it, so
        /// it stays 0 until the card has been filled once.
        /// </summary>
        int startingLife;

        public GameObject panel_life;

        public TextMeshProUGUI text_creationtime;

        public void Init(PlayDockPanel dockPanel, UnitInfoPanel unitInfoPanel, int slotIndex, UnitModel unitData)
        {
            text_creationtime.text = unitData.creationDateTime.ToString("MM/dd");
            text_creationtime.gameObject.SetActive(SyncManager.Instance.isDevMode);
            text_creationtime.gameObject.SetActive(false);

            this.dockPanel = dockPanel;
            this.unitInfoPanel = unitInfoPanel;
            this.slotIndex = slotIndex;
            this.unitData = unitData;

            UnitStyle unitStyle = RepositoryManager.Instance.GetPlayerUnitStyle(unitData.unitId);
            Sprite portrait = SpriteManager.Instance.GetPortrait(unitData, unitStyle);
            image_portrait.sprite = portrait;

            UpdateDockUnitListItem();

            // Each call adds another listener, so a click passes this card to the dock panel once
            // for every Init call made on it.
            button.onClick.AddListener(delegate () { dockPanel.SelectDockListItem(this); });
        }

        public void UpdateDockUnitListItem()
        {
            // Update Rebirth Pattern
            image_cardbg.color = RepositoryManager.Instance.GetColor("rebirthlevel_" + unitData.unitMeta.rebirth, 1f);
            // The rebirth level picks both the background colour and the pattern sprite by key:
            // rebirth 2 reads "rebirthlevel_2" and "rebirthicon_2". Level 0 still looks up a
            // colour but hides the pattern.
            if (unitData.unitMeta.rebirth > 0)
            {
                wrapper_rebirthpattern.SetActive(true);
                image_rebirthpattern.sprite = SpriteManager.Instance.GetSprite("rebirthicon_" + unitData.unitMeta.rebirth);
            }
            else
            {
                wrapper_rebirthpattern.SetActive(false);
            }

            int level = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId).level;
            List<UnitItem> itemData = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);
            UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, level);
            // The upgrade row for the unit's type and current level, together with its equipped
            // items, feeds the starting-life calculation; the same row supplies the sp cost shown
            // below.
            startingLife = (int)Stats.GetStartingLife(unitData, unitUpgrade, itemData);

            ObjectProperty op = PlayerManager.Instance.GetPlayerUnitOp(unitData.unitId);

            // Current life comes from the live object property and the maximum from the computed
            // starting life: 30 of 120 shows "30/120" and fills the slider a quarter.
            int life = op.life;
            text_life.text = life + "/" + startingLife.ToString();
            text_life2.text = startingLife.ToString();
            slider_life.maxValue = startingLife;
            slider_life.value = life;

            text_sp.text = unitUpgrade.sp.ToString();

            // The weapon slot wins over the tool slot, and with neither equipped the icon falls
            // back to "fist". itemData is indexed directly by the slot indices, so the list must
            // reach both of them.
            string weaponType = "fist";
            if (itemData[UnitEquipment.weaponSlotIndex] != null)
            {
                WeaponModel weapon = (WeaponModel)RepositoryManager.Instance.GetItemData(itemData[UnitEquipment.weaponSlotIndex].itemId);
                weaponType = weapon.weaponType.ToString();
            }
            else if (itemData[UnitEquipment.toolSlotIndex] != null)
            {
                ToolModel tool = (ToolModel)RepositoryManager.Instance.GetItemData(itemData[UnitEquipment.toolSlotIndex].itemId);
                weaponType = tool.toolType.ToString();
            }
            image_weapon.sprite = SpriteManager.Instance.GetSprite("itemmask_" + weaponType);

            // Only dead units change status here: dead and not revived shows the skull, dead and
            // revived shows the ghost. A living unit's colour and icon are left as they were.
            if (op.isDead == true)
            {
                if (op.isRevived == false)
                {
                    SetDockUnitListItemStatus(UnitStatus.dead);
                }
                else
                {
                    SetDockUnitListItemStatus(UnitStatus.ghost);
                }
            }

            slider_life.gameObject.SetActive(true);
            panel_life.SetActive(false);
        }

        public void SetActiveState(bool value, Color color)
        {
            image_active.enabled = value;
            image_active.color = color;
        }

        /// <summary>
        /// Redraws the life bar against the cached maximum. At zero, if the unit has a formation
        /// entry, it also switches the card to dead or ghost and posts the same translated
        /// "ui_dead" message to that formation slot; without an entry only the bar and text change.
        /// </summary>
        public void UpdateLifeSlider(int life)
        {
            if (life == 0)
            {
                ObjectProperty op = PlayerManager.Instance.GetPlayerUnitOp(unitData.unitId);
                Formation findFormation = RepositoryManager.Instance.GetFormation(unitData.unitId);
                if (findFormation != null)
                {
                    if (op.isRevived == false)
                    {
                        SetDockUnitListItemStatus(UnitStatus.dead);
                        dockPanel.SetListItemMessage(findFormation.slotIndex, LanguageManager.Instance.GetTranslate("ui_dead"));
                    }
                    else
                    {
                        SetDockUnitListItemStatus(UnitStatus.ghost);
                        dockPanel.SetListItemMessage(findFormation.slotIndex, LanguageManager.Instance.GetTranslate("ui_dead"));
                    }
                }
            }

            slider_life.value = life;
            text_life.text = life + "/" + startingLife.ToString();
        }

        public void SetDockUnitListItemStatus(UnitStatus unitStatus)
        {
            // The icon is hidden first, so any status other than dead or ghost clears it; both
            // dead states share deadColor and differ only in the sprite.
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

        public void UpdateExp(int value)
        {
            text_exp.text = "+ " + value.ToString();
            animator.SetTrigger("exp");
        }

        /// <summary>
        /// TakeDamage and TakeHeal start independent coroutines, so overlapping hits each reset the
        /// frame when their own half second ends.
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

        IEnumerator TakeEffectHelper(float delay)
        {
            yield return new WaitForSeconds(delay);
            // After the flash the frame stays lit, in white, only if this card's unit is the one
            // the dock panel holds in unitId; otherwise it is hidden.
            SetActiveState(unitData.unitId.Equals(dockPanel.unitId), Color.white);
        }
    }
}
