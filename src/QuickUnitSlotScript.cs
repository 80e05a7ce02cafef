/*
 * Holds one quick slot's index and the transform that parents its unit item.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace EllaLor
{
    public class QuickUnitSlotScript : MonoBehaviour
    {
        public Transform listItemWrapper;

        public int slotIndex;

        public void Init(int slotIndex)
        {
            this.slotIndex = slotIndex;
        }
    }
}
