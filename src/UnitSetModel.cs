/*
 * Groups UnitSetRecord entries under a unitSetId, each naming a unit id with a frequency, and
 * keeps one boss record apart from the list. The constructor stores the given list and boss as
 * they are and leaves level and count at 0. The getters return those same references.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class UnitSetModel
    {
        public int unitSetId;
        public int level;
        public int count;
        public UnitSetRecord boss;

        public List<UnitSetRecord> unitSetRecords = new List<UnitSetRecord>();

        public UnitSetModel(int unitSetId, List<UnitSetRecord> unitSetRecords, UnitSetRecord boss)
        {
            this.unitSetId = unitSetId;
            this.unitSetRecords = unitSetRecords;
            this.boss = boss;
        }

        public List<UnitSetRecord> GetUnitSetRecords()
        {
            return unitSetRecords;
        }

        public UnitSetRecord GetBoss()
        {
            return boss;
        }
    }

    [System.Serializable]
    public class UnitSetRecord
    {
        public string unitId;
        public int frequency;        

        /// <summary>
        /// Set on each record independently of which record is stored in UnitSetModel.boss.
        /// </summary>
        public bool isBoss;

        public UnitSetRecord(string unitId, int frequency, bool isBoss)
        {
            this.unitId = unitId;
            this.frequency = frequency;
            this.isBoss = isBoss;
        }
    }
}
