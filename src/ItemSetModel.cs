/*
 * Holds a numbered set as a list of records, each pairing an item ID with a count. The constructor
 * replaces the initial empty list with the caller's list, so the model and the caller share one
 * list. GetItemSetRecords returns that same list, not a copy.
 */
using System;
using System.Collections.Generic;

namespace EllaLor
{
    [Serializable]
    public class ItemSetModel
    {
        public int itemSetId;

        public int level;
        public int count;

        public List<ItemSetRecord> itemSetRecords = new List<ItemSetRecord>();

        public ItemSetModel(int itemSetId, List<ItemSetRecord> itemSetRecords)
        {
            this.itemSetId = itemSetId;
            // If null is passed, the field becomes null and the initial empty list is discarded;
            // level and count are not set here.
            this.itemSetRecords = itemSetRecords;
        }

        public List<ItemSetRecord> GetItemSetRecords()
        {
            return itemSetRecords;
        }
    }

    [Serializable]
    public class ItemSetRecord
    {
        public string itemId;
        public int count;

        public ItemSetRecord(string itemId, int count)
        {
            this.itemId = itemId;
            this.count = count;
        }
    }
}
