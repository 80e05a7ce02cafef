/*
 * Sets up one placeholder slot in either the lobby play dock or the unit info dock, and wires its
 * click. InitDockSlotListItem picks the icon, the label and, for buyable info-dock slots, a gem
 * cost from the slot's status and index. It then adds a listener that captures that status and the
 * two panels. In the play dock a click only shows a toast or opens the info panel in slot-buy
 * mode. In the info dock a click either places the unit waiting in the info panel into this empty
 * slot or starts buying the slot through SyncManager.
 */
using SYNONEX;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EllaLor
{
    public class LobbyDockSlotListItem : MonoBehaviour
    {
        public TextMeshProUGUI text_message;
        public LanguageComponent lc_message;

        public Button button;

        public Image image_bg;
        public Image image_icon;
        public Sprite sprite_locked;
        public Sprite sprite_unlocked;

        /// <summary>
        /// Slot position in the deck. It also selects the level label and the purchase cost.
        /// </summary>
        public int slotIndex;
        public Image image_active;
        /// <summary>
        /// Background tint applied only to level-locked slots.
        /// </summary>
        public Color color_disable;

        public DockUnitListItemType dockUnitListItemType;

        /// <summary>
        /// Cost display, shown only for purchase-locked slots in the info dock.
        /// </summary>
        public GameObject wrapper_cost;
        public TextMeshProUGUI text_cost;

        public void InitDockSlotListItem(LobbyDockPanel dockPanel, UnitInfoPanel unitInfoPanel, int slotIndex, SlotStatus slotStatus, DockUnitListItemType dockUnitListItemType)
        {
            this.dockUnitListItemType = dockUnitListItemType;
            this.slotIndex = slotIndex;

            // These defaults are reset on every call: cost hidden and icon on. The purchase branch
            // below may flip both.
            wrapper_cost.SetActive(false);
            image_icon.enabled = true;

            if (slotStatus == SlotStatus.unlock)
            {
                image_icon.sprite = sprite_unlocked;
                text_message.text = LanguageManager.Instance.GetTranslate("ui_empty");
            }
            else if (slotStatus == SlotStatus.locked_level)
            {
                image_icon.sprite = sprite_locked;
                image_bg.color = color_disable;
                // The label is the translated level word plus a number. Slots 0 and 1 show their
                // index plus one (1 and 2), and slots 2 to 7 show 5, 9, 13, 17, 21 and 25. Any
                // other index keeps the prefab's text.
                if (slotIndex == 0)
                {
                    text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + (slotIndex + 1);
                }
                else if (slotIndex == 1)
                {
                    text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " " + (slotIndex + 1);
                }
                else if (slotIndex == 2)
                {
                    text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " 5";
                }
                else if (slotIndex == 3)
                {
                    text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " 9";
                }
                else if (slotIndex == 4)
                {
                    text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " 13";
                }
                else if (slotIndex == 5)
                {
                    text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " 17";
                }
                else if (slotIndex == 6)
                {
                    text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " 21";
                }
                else if (slotIndex == 7)
                {
                    text_message.text = LanguageManager.Instance.GetTranslate("ui_level") + " 25";
                }

                // could not select it
                if (this.dockUnitListItemType == DockUnitListItemType.INFODOCK)
                {
                    button.interactable = false;
                }
            }
            else if (slotStatus == SlotStatus.locked_purchase)
            {
                if (this.dockUnitListItemType == DockUnitListItemType.PLAYDOCK)
                {
                    text_message.text = LanguageManager.Instance.GetTranslate("ui_needpurchase");
                }
                else if (this.dockUnitListItemType == DockUnitListItemType.INFODOCK)
                {
                    image_icon.enabled = false;
                    wrapper_cost.SetActive(true);
                    text_message.text = LanguageManager.Instance.GetTranslate("ui_buyslot");
                    // Cost by slot index: 4 costs 5, 5 costs 25, 6 costs 75 and 7 costs 125. Any
                    // other index stays at 0 and so always passes the gem check below.
                    int dockAddCost = 0;

                    if (slotIndex == 4)
                    {
                        dockAddCost = 5;
                    }
                    else if (slotIndex == 5)
                    {
                        dockAddCost = 25;
                    }
                    else if (slotIndex == 6)
                    {
                        dockAddCost = 75;
                    }
                    else if (slotIndex == 7)
                    {
                        dockAddCost = 125;
                    }

                    text_cost.text = dockAddCost.ToString();

                    // For example, slot 6 costs 75; with 60 gems the cost turns red and the button
                    // is disabled. Having exactly the cost still passes.
                    if (dockAddCost > PlayerManager.Instance.totalGemValue)
                    {
                        text_cost.color = Color.red;
                        button.interactable = false;
                    }
                }
            }

            // Runs after the message is chosen, so the font settings apply to the final text.
            lc_message.UpdateFontSize();
            lc_message.UpdateFontType();

            // The listener captures slotStatus, dockPanel and unitInfoPanel from this call.
            // dockUnitListItemType and slotIndex are read from the fields at click time.
            button.onClick.AddListener(() =>
            {
                if (this.dockUnitListItemType == DockUnitListItemType.PLAYDOCK)
                {
                    if (slotStatus == SlotStatus.unlock)
                    {
                        dockPanel.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_slotempty"), ToastType.info, 3f);
                        dockPanel.SelectDockListItem(null);
                    }
                    else if (slotStatus == SlotStatus.locked_level)
                    {
                        dockPanel.uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("ui_slotlock"), ToastType.info, 3f);
                        dockPanel.SelectDockListItem(null);
                    }
                    else if (slotStatus == SlotStatus.locked_purchase)
                    {
                        dockPanel.SelectDockListItem(null);
                        // Opens the info panel with no unit and puts it into slot-buy mode for
                        // this purchase-locked slot.
                        unitInfoPanel.OpenUnitInfoPanel(UnitInfoPanelState.unit, EquipmentType.weapon, string.Empty, null);
                        unitInfoPanel.WaitSlotBuyState(true);
                    }
                }
                else if (this.dockUnitListItemType == DockUnitListItemType.INFODOCK)
                {
                    if (slotStatus == SlotStatus.unlock)
                    {
                        // Acts only while the info panel is waiting to place a unit; otherwise the
                        // click is just logged.
                        if (unitInfoPanel.isWaitUnitChange)
                        {
                            Formation formation = RepositoryManager.Instance.GetFormationFromSlotIndex(slotIndex);
                            // The formation and the unit-id lookup are updated before the lists
                            // and docks are rebuilt, so the rebuilds see the new assignment. Add
                            // throws if the unit id is already a key.
                            formation.unitId = unitInfoPanel.unitId;
                            RepositoryManager.Instance.formationDictionaryFromUnitId.Add(formation.unitId, formation);
                            unitInfoPanel.UpdateUnitList();
                            unitInfoPanel.ResetUnitUse();
                            unitInfoPanel.MakeUnitDock();
                            // Rebuilds the lobby play dock, which destroys and recreates its
                            // cards.
                            unitInfoPanel.lum.lobbyDockPanel.Init();
                            unitInfoPanel.WaitUnitChangeState(false);
                            unitInfoPanel.somethingIsChanged = true;
                            unitInfoPanel.lm.MakeLobbyUnit();
                            // The sync call comes last, after local state and views are updated.
                            SyncManager.Instance.SetFormation(PlayerManager.Instance.playerData.PlayerId, formation.slotIndex, formation.unitId);

                            // During the tutorial, placing a unit also calls the tutorial
                            // manager's SetUnit3.
                            if (unitInfoPanel.lm.tm.isTutorialRunning)
                            {
                                unitInfoPanel.lm.tm.SetUnit3();
                            }
                        }
                        else
                        {
                            Debug.Log("the slot is empty(infodock)");
                        }
                    }
                    else if (slotStatus == SlotStatus.locked_level)
                    {
                    }
                    else if (slotStatus == SlotStatus.locked_purchase)
                    {
                        // A purchase starts only when no unit is waiting to be placed, and the
                        // processing overlay is shown before the coroutine starts. The coroutine
                        // runs on this component, so Unity stops it if this object is destroyed or
                        // deactivated.
                        if (!unitInfoPanel.isWaitUnitChange)
                        {
                            unitInfoPanel.lum.processingOverUI.ShowOverUIPanel(true);
                            StartCoroutine(SyncManager.Instance.BuyFormation(PlayerManager.Instance.playerData.PlayerId, this.slotIndex));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Shows or hides the active overlay and sets its tint.
        /// </summary>
        public void SetActiveState(bool value, Color color)
        {
            image_active.enabled = value;
            image_active.color = color;
        }
    }
}
