using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
    /// <summary>
    /// Scene HUD found by the tag "UIManager" in the lobby and in play: toasts, the scene
    /// transition, the SP gauge, the play dock and spell dock, the attack range and floating
    /// message huds, and the lobby unit preview.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        [Header("Toast")]
        public ToastPanel toastPanel;

        [Header("Scene Transition")]
        public SceneTransition sceneTransition;

        [Header("SP")]
        public TextMeshProUGUI text_sp;
        public Slider slider_sp;
        public Animator spAnimator;

        [Header("Play Dock")]
        public PlayDockPanel dockPanel;
        public PlaySpellDock playSpellDock;
        public AttackRange attackRange;

        [Header("Unit Preview")]
        public Image image_unitpreview;
        public Image image_unitpreviewitem;

        [Header("Canvas Hud")]
        public CanvasHud prefab_canvashud;
        public Transform container_canvashud;

        /// <summary>
        /// The transition object is activated in Awake so that it is active before Init closes it.
        /// </summary>
        private void Awake()
        {
            sceneTransition.gameObject.SetActive(true);
        }

        /// <summary>
        /// Closes the transition the previous scene opened before loading this one.
        /// </summary>
        public void Init()
        {
            sceneTransition.CloseSceneTransition();
        }

        public void UpdateSpUI(int max, int current)
        {
            text_sp.text = current + "/" + max;
            slider_sp.maxValue = max;
            slider_sp.value = current;
        }

        /// <summary>
        /// Shows the unit's weapon range around the node it stands on; a unit without a weapon
        /// shows no tiles.
        /// </summary>
        public void UpdateAttackGrid(UnitThinker unitThinker)
        {
            RoomModel roomData = unitThinker.roomData;
            MapNode mapNode = unitThinker.unitMovement.mapNode;
            attackRange.SetAttackRangePosition(roomData, mapNode);

            List<MapNode> meleeRange = new List<MapNode>();
            UnitItem weaponUnitItem = PlayerManager.Instance.GetUnitItems(true, unitThinker.unitData.unitId)[UnitEquipment.weaponSlotIndex];
            if (weaponUnitItem != null)
            {
                WeaponModel weaponData = (WeaponModel)RepositoryManager.Instance.GetItemData(weaponUnitItem.itemId);
                foreach (MapNode offset in weaponData.range)
                {
                    MapNode node = mapNode + offset;
                    // Tiles outside the room are left out.
                    if (node.x >= 0 && node.x < roomData.w && node.y >= 0 && node.y < roomData.h)
                    {
                        meleeRange.Add(node);
                    }
                }
            }
            attackRange.UpdateAttackRange(meleeRange, null);
        }

        /// <summary>
        /// Spawns a floating text over the target; the hud destroys itself after its lifetime.
        /// </summary>
        public void MakeCanvasMessageHud(Transform target, string message, Vector3 offset, Color fontColor, Color outlineColor)
        {
            CanvasHud canvasHud = Instantiate(prefab_canvashud);
            canvasHud.transform.SetParent(container_canvashud);
            canvasHud.transform.localScale = Vector3.one;
            canvasHud.Init(target, message, offset, fontColor, outlineColor);
        }

        /// <summary>
        /// Shows the unit's portrait and the item mask of its weapon, else of its tool, as the hire
        /// panel does: a unit holding neither, and a giant, show the fist.
        /// </summary>
        public void UpdateUnitPreview(UnitModel unitData, UnitStyle unitStyle, List<EquipmentSlot> equipmentSlots)
        {
            string weaponTypeStr = "fist";
            WeaponModel weapon = equipmentSlots[UnitEquipment.weaponSlotIndex].itemData as WeaponModel;
            ToolModel tool = equipmentSlots[UnitEquipment.toolSlotIndex].itemData as ToolModel;
            if (weapon != null)
            {
                weaponTypeStr = weapon.weaponType.ToString();
            }
            else if (tool != null)
            {
                weaponTypeStr = tool.toolType.ToString();
            }
            if (unitData.unitType == UnitType.giant)
            {
                weaponTypeStr = "fist";
            }
            image_unitpreviewitem.sprite = SpriteManager.Instance.GetSprite("itemmask_" + weaponTypeStr);
            image_unitpreview.sprite = SpriteManager.Instance.GetPortrait(unitData, unitStyle);
            image_unitpreview.enabled = true;
            image_unitpreviewitem.enabled = true;
        }

        public void ClearUnitPreview()
        {
            image_unitpreview.enabled = false;
            image_unitpreviewitem.enabled = false;
        }
    }
}
