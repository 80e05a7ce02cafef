/*
 * Holds a unit's equipment slots; UIManager and UnitHealth use the static indices to pick a slot
 * from such lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    /// <summary>
    /// The equipment a unit carries, one slot per index below.
    /// </summary>
    public class UnitEquipment : MonoBehaviour
    {
        public static int weaponSlotIndex = 0;
        public static int toolSlotIndex = 1;
        public static int bodyarmorSlotIndex = 2;
        public static int shieldSlotIndex = 3;
        public static int helmSlotIndex = 4;
        public static int amuletSlotIndex = 5;
        public static int ringSlotIndex = 6;
        /// <summary>
        /// Slot count, one past the ring index; UnitHealth builds an empty item list of this size.
        /// </summary>
        public static int numberOfEquipmentSlot = 7;

        public List<EquipmentSlot> equipmentSlots = new List<EquipmentSlot>();
    }
}
