/*
 * Builds the quick unit bar. It first makes one empty slot for each unit the player's cap allows,
 * then one list item for each entry of formation 0 for the campaign, placed in the slot that
 * entry's slotIndex names. Built items are indexed by unitId, so UpdateUnitLife can send life
 * changes to the right bar.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    public class QuickUnitPanelScript : MonoBehaviour
    {
        public UIManager uim;

        [Header("Prefab")]
        public Transform slot_quickunit;
        public Transform listitem_quickunit;

        [Header("Quick Slot")]
        public Transform container_quickunit;

        public List<QuickUnitSlotScript> quickSlots = new List<QuickUnitSlotScript>();

        private Dictionary<string, QuickUnitListItemScript> quickUnitListItemDictionary = new Dictionary<string, QuickUnitListItemScript>();

        public void Init()
        {
            Debug.Log("QuickUnitPanelScript.Init()");

            //일단 초기화
            DestroyChildGameObject(container_quickunit);
            quickSlots.Clear();
            quickUnitListItemDictionary.Clear();

            //유저가 보유하고 있는 유닛 보드 Refresh
            List<Formation> unitFormationList = PlayerManager.Instance.GetFormation(0, StageType.campaign);
            int unitNumberCap = PlayerManager.Instance.playerData.unitNumberCap;
            // unitNumberCap fixes how many slots exist, so each formation slotIndex must be below
            // it or indexing quickSlots later throws.
            for (int i = 0; i < unitNumberCap; i++)
            {
                //슬롯 생성
                Transform slot = Instantiate(slot_quickunit);
                slot.SetParent(container_quickunit);

                QuickUnitSlotScript quickUnitSlotScript = slot.GetComponent<QuickUnitSlotScript>();
                quickUnitSlotScript.Init(i);

                // quickSlots and quickUnitListItemDictionary are cleared above, so calling
                // Init again rebuilds them from scratch.
                quickSlots.Add(quickUnitSlotScript);
            }
            foreach (Formation formation in unitFormationList)
            {
                //UnitModel
                UnitModel unitData = PlayerManager.Instance.GetPlayerUnit(formation.unitId);

                //슬롯 Refresh
                Transform listItem = Instantiate(listitem_quickunit);
                // Slots are reached by list position, which equals the index each was given in
                // Init. The item is parented under the slot's listItemWrapper.
                listItem.SetParent(quickSlots[formation.slotIndex].listItemWrapper);

                //리스트 아이템의 Item 설정
                QuickUnitListItemScript quickUnitListItemScript = listItem.GetComponent<QuickUnitListItemScript>();
                quickUnitListItemScript.Init(this, unitData, formation.slotIndex);

                // A unitId that appears twice in the formation makes Add throw.
                quickUnitListItemDictionary.Add(formation.unitId, quickUnitListItemScript);
            }
        }

        public void UpdateUnitLife(string unitId, int life)
        {
            // Life updates for units with no item, such as units outside the formation, are logged
            // and ignored.
            if (!quickUnitListItemDictionary.ContainsKey(unitId))
            {
                Debug.Log("quickUnitListItemDictionary do not have key :" + unitId);
                return;
            }

            quickUnitListItemDictionary[unitId].UpdateLifeSlider(life);
        }

        #region Common Method
        /// <summary>
        /// Children are gathered into a list before they are destroyed. Unity's Destroy takes
        /// effect at the end of the frame, so the old children still exist until then.
        /// </summary>
        public void DestroyChildGameObject(Transform parent)
        {
            List<GameObject> children = new List<GameObject>();

            foreach (Transform child in parent)
            {
                children.Add(child.gameObject);
            }

            children.ForEach(child => Destroy(child));
        }
        #endregion
    }
}
