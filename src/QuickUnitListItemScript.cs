/*
 * Shows one unit in a quick slot: its name, level and a life bar. The bar's maximum is the unit's
 * starting life, computed from its type, level and items. The panel sets it up with Init and later
 * pushes life changes through UpdateLifeSlider.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace EllaLor
{
    public class QuickUnitListItemScript : MonoBehaviour, IDropHandler
    {
        private QuickUnitPanelScript qups;
        private UnitModel unitData;

        public Button button;
        public int slotIndex;
        public string unitId;

        public Text text_name;
        public Text text_level;

        public Slider slider_life;

        private void Awake()
        {
            button.onClick.AddListener(() =>
            {
            });
        }

        public void Init(QuickUnitPanelScript qups, UnitModel unitData, int slotIndex)
        {
            this.qups = qups;
            this.unitData = unitData;
            this.slotIndex = slotIndex;

            unitId = unitData.unitId;
            text_name.text = unitData.name;

            var unitOp = PlayerManager.Instance.GetPlayerUnitOp(unitData.unitId);
            text_level.text = unitData.unitMeta.level.ToString();

            List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);
            UnitUpgrade upgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitData.unitMeta.level);
            // Starting life comes from the unit data, the upgrade for its type and level, and its
            // items; the int cast drops any fraction.
            var maximumLife = (int)Stats.GetStartingLife(unitData, upgrade, unitItems);

            slider_life.maxValue = maximumLife;

            #region Slider for Unit Life
            // The bar starts empty for a dead unit and full otherwise, so a unit with a maximum of
            // 120 shows either 0 or 120, never a partial value.
            if (unitOp.isDead)
            {
                slider_life.value = 0;
            }
            else
            {
                slider_life.value = maximumLife;
            }
            #endregion
        }

        /// <summary>
        /// Slider clamps the value to its range, so a life above the maximum shows as full.
        /// </summary>
        public void UpdateLifeSlider(int life)
        {
            slider_life.value = life;
        }

        #region Formation Swap
        public void OnDrop(PointerEventData eventData)
        {
        }
        #endregion
    }
}
