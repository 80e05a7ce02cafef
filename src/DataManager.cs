/*
 * Declares the payload classes passed for item, unit and formation operations. Request classes
 * have constructors that fill every public field from same-named arguments. Response classes only
 * declare fields and have no constructor, so they start empty and are filled by assignment or by a
 * serializer. All are marked Serializable, which lets Unity's serializer handle their public
 * fields, including the nested DDB records and lists. Requests name their target by HaveId,
 * UnitId, or PlayerId with SlotIndex. Responses return DDBPlayer, DDBItem or DDBUnit records, with
 * extras such as materials, logs or a level-up flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    /// <summary>
    /// Pairs one item record with a list of materials; the list has no initializer, so it stays
    /// null until something assigns it.
    /// </summary>
    [System.Serializable]
    public class SalvageResponse
    {
        public DDBItem Item;
        public List<DDBMaterial> Material;
    }

    [System.Serializable]
    public class SellResponse
    {
        public DDBPlayer Player;
        public DDBItem Item;
    }

    [System.Serializable]
    public class ItemUpgradeResponse
    {
        public DDBPlayer Player;
        public DDBItem Item;
    }

    [System.Serializable]
    public class UnitUpgradeResponse
    {
        public DDBPlayer Player;
        public DDBUnit Unit;
    }

    [System.Serializable]
    public class UnitRebirthResponse
    {
        public DDBPlayer Player;
        public DDBUnit Unit;
    }

    /// <summary>
    /// Quantity sits beside HaveId, so one request can cover several of the same held item; the
    /// constructor applies no range check.
    /// </summary>
    [System.Serializable]
    public class SalvageRequest
    {
        public string HaveId;
        public int Quantity;
        public string AWSToken;
        /// <summary>
        /// The parameters share the field names, so "this." is required; without it each assignment
        /// would write the parameter to itself and leave the field at its default.
        /// </summary>
        public SalvageRequest(string HaveId, int Quantity, string AWSToken)
        {
            this.HaveId = HaveId;
            this.Quantity = Quantity;
            this.AWSToken = AWSToken;
        }
    }

    [System.Serializable]
    public class ItemUpgradeRequest
    {
        public string HaveId;
        public string AWSToken;
        public ItemUpgradeRequest(string HaveId, string AWSToken)
        {
            this.HaveId = HaveId;
            this.AWSToken = AWSToken;
        }
    }

    /// <summary>
    /// Equip and unequip requests carry the same three fields and differ only in type, so the type
    /// alone tells which operation is meant.
    /// </summary>
    [System.Serializable]
    public class ItemEquipRequest
    {
        public string UnitId;
        public string HaveId;
        public string AWSToken;
        public ItemEquipRequest(string UnitId, string HaveId, string AWSToken)
        {
            this.UnitId = UnitId;
            this.HaveId = HaveId;
            this.AWSToken = AWSToken;
        }
    }

    [System.Serializable]
    public class ItemUnequipRequest
    {
        public string UnitId;
        public string HaveId;
        public string AWSToken;
        public ItemUnequipRequest(string UnitId, string HaveId, string AWSToken)
        {
            this.UnitId = UnitId;
            this.HaveId = HaveId;
            this.AWSToken = AWSToken;
        }
    }

    [System.Serializable]
    public class SellItemRequest
    {
        public string HaveId;
        public int Quantity;
        public string AWSToken;
        public SellItemRequest(string HaveId, int Quantity, string AWSToken)
        {
            this.HaveId = HaveId;
            this.Quantity = Quantity;
            this.AWSToken = AWSToken;
        }
    }

    [System.Serializable]
    public class UnitUpgradeRequest
    {
        public string UnitId;
        public string AWSToken;
        public UnitUpgradeRequest(string UnitId, string AWSToken)
        {
            this.UnitId = UnitId;
            this.AWSToken = AWSToken;
        }
    }

    [System.Serializable]
    public class UnitRebirthRequest
    {
        public string UnitId;
        public string AWSToken;
        public UnitRebirthRequest(string UnitId, string AWSToken)
        {
            this.UnitId = UnitId;
            this.AWSToken = AWSToken;
        }
    }

    /// <summary>
    /// Derives from APIRequest and declares no AWSToken field of its own, unlike most requests
    /// here, so anything beyond these three fields comes from the base class.
    /// </summary>
    [System.Serializable]
    public class SetFormationRequest : APIRequest
    {
        public string PlayerId;
        public int SlotIndex;
        public string UnitId;
        public SetFormationRequest(string PlayerId, int SlotIndex, string UnitId)
        {
            this.PlayerId = PlayerId;
            this.SlotIndex = SlotIndex;
            this.UnitId = UnitId;
        }
    }

    /// <summary>
    /// Same shape as SetFormationRequest minus UnitId: player and slot index alone identify the
    /// slot to clear.
    /// </summary>
    [System.Serializable]
    public class UnsetFormationRequest : APIRequest
    {
        public string PlayerId;
        public int SlotIndex;
        public UnsetFormationRequest(string PlayerId, int SlotIndex)
        {
            this.PlayerId = PlayerId;
            this.SlotIndex = SlotIndex;
        }
    }

    [System.Serializable]
    public class BuyFormationRequest
    {
        public string PlayerId;
        public int SlotIndex;
        public string AWSToken;
        public BuyFormationRequest(string PlayerId, int SlotIndex, string AWSToken)
        {
            this.PlayerId = PlayerId;
            this.SlotIndex = SlotIndex;
            this.AWSToken = AWSToken;
        }
    }

    /// <summary>
    /// Echoes SlotIndex next to the player record, so the receiver can tell which slot the response
    /// refers to.
    /// </summary>
    [System.Serializable]
    public class BuyFormationResponse
    {
        public DDBPlayer Player;
        public int SlotIndex;
    }

    [System.Serializable]
    public class UseItemRequest
    {
        public string HaveId;
        public string UnitId;
        public string AWSToken;
        public UseItemRequest(string HaveId, string UnitId, string AWSToken)
        {
            this.HaveId = HaveId;
            this.UnitId = UnitId;
            this.AWSToken = AWSToken;
        }
    }

    /// <summary>
    /// The widest response here: player, unit and item records, a log list, and an IsLevelUp flag
    /// that is false unless set.
    /// </summary>
    [System.Serializable]
    public class UseItemResponse
    {
        public DDBPlayer Player;
        public DDBUnit Unit;
        public DDBItem Item;
        public List<DDBLogSet> Log;
        public bool IsLevelUp;
    }
}
