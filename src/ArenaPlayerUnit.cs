/*
 * Draws one opponent unit card and links it back to the panel that created it. InitArenaPlayerUnit
 * stores the unit's model, meta and style, then reads the unit's equipment through the panel's
 * GetUnitItems, so the panel's item dictionaries must already be filled. The card shows starting
 * life and sp from the upgrade row for the unit's level, a rebirth pattern, a weapon mask icon and
 * the portrait. Its button reselects this unit in the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace EllaLor
{
    public class ArenaPlayerUnit : MonoBehaviour
    {
        ArenaPlayerPanel arenaPlayerPanel;

        public UnitModel unitData;
        public UnitMeta unitMeta;
        public UnitStyle unitStyle;

        public Button button;

        public TextMeshProUGUI text_sp;
        public TextMeshProUGUI text_life;

        public Image image_portrait;
        public Image image_weapon;

        public GameObject wrapper_rebirthpattern;
        public Image image_rebirthpattern;

        public TextMeshProUGUI text_creationtime;

        public void InitArenaPlayerUnit(ArenaPlayerPanel arenaPlayerPanel, UnitModel unitData, UnitMeta unitMeta, UnitStyle unitStyle)
        {
            this.arenaPlayerPanel = arenaPlayerPanel;
            this.unitData = unitData;
            this.unitMeta = unitMeta;
            this.unitStyle = unitStyle;
            
            int level = unitMeta.level;

            // 생성한 날짜 (임시)
            text_creationtime.text = unitData.creationDateTime.ToString("MM/dd");
            // The creation date label is filled on every card but shown only when dev mode is on.
            text_creationtime.gameObject.SetActive(SyncManager.Instance.isDevMode);

            UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, level);

            List<UnitItem> unitItems = arenaPlayerPanel.GetUnitItems(unitData.unitId);

            int startingLife = (int)Stats.GetStartingLife(unitData, unitUpgrade, unitItems);

            text_life.text = startingLife.ToString();

            text_sp.text = unitUpgrade.sp.ToString();

            // The rebirth count picks the sprite by name, so rebirth 2 uses "rebirthicon_2"; a
            // count of 0 hides the pattern.
            if (unitMeta.rebirth > 0)
            {
                wrapper_rebirthpattern.SetActive(true);
                image_rebirthpattern.sprite = SpriteManager.Instance.GetSprite("rebirthicon_" + unitMeta.rebirth.ToString());
            }
            else
            {
                wrapper_rebirthpattern.SetActive(false);
            }

            // 무기 소유 여부에 따른 이미지 처리
            string weaponType = "fist";
            // The weapon slot takes priority over the tool slot: a staff gives "itemmask_staff",
            // and with neither item equipped the mask is "itemmask_fist".
            if (unitItems[UnitEquipment.weaponSlotIndex] != null)
            {
                WeaponModel weaponModel = RepositoryManager.Instance.GetItemData(unitItems[UnitEquipment.weaponSlotIndex].itemId) as WeaponModel;
                weaponType = weaponModel.weaponType.ToString();
            }
            else if (unitItems[UnitEquipment.toolSlotIndex] != null)
            {
                ToolModel toolModel = RepositoryManager.Instance.GetItemData(unitItems[UnitEquipment.toolSlotIndex].itemId) as ToolModel;
                weaponType = toolModel.toolType.ToString();
            }
            image_weapon.sprite = SpriteManager.Instance.GetSprite("itemmask_" + weaponType);

            // 초상화
            Sprite portrait = SpriteManager.Instance.GetPortrait(unitData, unitStyle);
            image_portrait.sprite = portrait;

            // The listener captures this card, so a click reruns the panel's stat and preview
            // update for this unit.
            button.onClick.AddListener(delegate { arenaPlayerPanel.SelectArenaPlayerUnit(this); });
        }
    }
}
