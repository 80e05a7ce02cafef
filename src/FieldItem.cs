/*
 * Turns a placed-object record into a field item by running the base Entity setup with the
 * record's direction, then keeping the record, its id and its parsed type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class FieldItem : Entity
    {
        public string itemId;
        public ItemType itemType;
        public List<ItemOption> additionalOption = new List<ItemOption>();

        public SYNONEX.ObjectProperty itemOp;

        public void Init(RoomModel roomData, MapNode mapNode, SYNONEX.ObjectProperty itemOp)
        {
            this.Init(roomData, mapNode, itemOp.direction);
            this.itemOp = itemOp;
            this.itemId = itemOp.objectId;
            // Enum.Parse throws ArgumentException if objectType names no ItemType member.
            this.itemType = (ItemType)Enum.Parse(typeof(ItemType), itemOp.objectType);
        }
    }
}
