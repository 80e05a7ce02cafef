/*
 * Two serializable records keyed by spellId. SpellModel holds a spell's name, icon, description,
 * sp, slot index and cool time. PlayerSpell records a slot index and a quantity for a spell id.
 * Neither has behaviour beyond copying its constructor arguments.
 */
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class SpellModel
    {
        public string spellId;
        public string name;
        public string icon;
        public string description;
        public float sp;
        public int slotIndex;
        public int coolTime;

        public SpellModel(string spellId, string name, string icon, string description, float sp, int slotIndex, int coolTime)
        {
            this.spellId = spellId;
            this.name = name;
            this.icon = icon;
            this.description = description;
            this.sp = sp;
            this.slotIndex = slotIndex;
            this.coolTime = coolTime;
        }
    }


    [System.Serializable]
    public class PlayerSpell
    {
        public string spellId;
        public int slotIndex;
        public int quantity;

        public PlayerSpell(string spellId, int slotIndex, int quantity)
        {
            this.spellId = spellId;
            this.slotIndex = slotIndex;
            this.quantity = quantity;
        }
    }

}
