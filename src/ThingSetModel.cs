/*
 * Groups ThingSetRecord entries, each pairing a thing id with a count, under one thingSetId.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class ThingSetModel
    {
        public int thingSetId;
        public List<ThingSetRecord> thingSetRecords = new List<ThingSetRecord>();

        /// <summary>
        /// Stores the given list as it is, replacing the field's initial empty list. A null
        /// argument leaves the field null.
        /// </summary>
        public ThingSetModel(int thingSetId, List<ThingSetRecord> thingSetRecords)
        {
            this.thingSetId = thingSetId;
            this.thingSetRecords = thingSetRecords;
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by the caller alter this set.
        /// </summary>
        public List<ThingSetRecord> GetThingSetRecords()
        {
            return thingSetRecords;
        }
    }

    [System.Serializable]
    public class ThingSetRecord
    {
        public string thingId;                      
        public int count;                            

        public ThingSetRecord(string thingId, int count)
        {
            this.thingId = thingId;
            this.count = count;
        }
    }
}
