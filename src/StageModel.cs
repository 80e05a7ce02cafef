/*
 * Describes a stage: the ids of the room, thing, unit and item sets it refers to, its links to the
 * previous and next stage, and its type, name, level and theme. Two lookups run on it.
 * GetEnemyIdUsingRangeValue maps a number to a unit through half-open value ranges.
 * GetRandomRoomIdFromRoomSets merges the room ids of all listed room sets and picks one uniformly.
 * StageItemSet, StageUnitSet and UnitRange are plain records.
 */
using System.Collections.Generic;
using System.Linq;

namespace EllaLor
{
    [System.Serializable]
    public class StageModel
    {        
        public int stageId;
        public List<int> roomSetIds;
        public int thingSetId;
        public int unitSetId;
        public int itemSetId;        
        public int roomId;
        public string campaignId;
        public int actId;
        public int prevStageId;
        public int nextStageId;
        public StageType stageType;
        public string stageName;
        public int unitCount;
        public int level;
        public StageTheme theme;
        public bool isMileStone;

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned, and
        /// GetEnemyIdUsingRangeValue returns null while it is.
        /// </summary>
        public List<UnitRange> stageUnitRangeList;
        public int maxStageUnitRangeValue;

        public StageModel(int stageId, List<int> roomSetId, int thingSetId, int unitSetId, int itemSetId, 
                    string campaignId, int actId, int prevStageId, int nextStageId, StageType stageType, 
                    string stageName, int unitCount, int level, StageTheme theme, bool isMilestone)
        {
            this.stageId = stageId;
            this.roomSetIds = roomSetId;
            this.thingSetId = thingSetId;
            this.unitSetId = unitSetId;
            this.itemSetId = itemSetId;            
            this.campaignId = campaignId;
            this.actId = actId;
            this.prevStageId = prevStageId;
            this.nextStageId = nextStageId;
            this.stageType = stageType;
            this.stageName = stageName;
            this.unitCount = unitCount;
            this.level = level;
            this.theme = theme;            
            this.isMileStone = isMilestone;
        }

        /// <summary>
        /// Returns the first range with startValue &lt;= value &lt; endValue. With ranges [0,50)
        /// and [50,100), a value of 50 picks the second. If no range matches, it still returns a
        /// set with an empty unitId and level 1. Null is returned only for a missing or empty list.
        /// frequency is always 0.
        /// </summary>
        public StageUnitSet GetEnemyIdUsingRangeValue(int value)
        {
            if (stageUnitRangeList == null)
            {
                return null;
            }
            if (stageUnitRangeList.Count == 0)
            {
                return null;
            }
            string unitId = string.Empty;
            int unitLevel = 1;
            for (int i = 0; i < stageUnitRangeList.Count; i++)
            {
                if (value >= stageUnitRangeList[i].startValue && value < stageUnitRangeList[i].endValue)
                {
                    unitId = stageUnitRangeList[i].unitId;
                    unitLevel = stageUnitRangeList[i].unitLevel;
                    break;
                }
            }
            return new StageUnitSet(unitId, unitLevel, 0);
        }
        
        /// <summary>
        /// A room id listed in several sets, or twice in one set, is added each time, which raises
        /// its odds. Sets [1,2] and [2] give room 2 a two-in-three chance. Set ids that the
        /// repository does not return are skipped. If no ids remain, the indexer throws.
        /// </summary>
        public int GetRandomRoomIdFromRoomSets()
        {
            List<int> roomIdList = new List<int>();
            foreach (var roomSetId in roomSetIds)
            {
                var roomSet = RepositoryManager.Instance.GetRoomSet(roomSetId);
                if (roomSet != null)
                {
                    foreach (var roomId in roomSet.roomIdList)
                    {
                        roomIdList.Add(roomId);
                    }
                }
            }

            var random = UnityEngine.Random.Range(0, roomIdList.Count);
            return roomIdList[random];
        }
    }

    [System.Serializable]
    public class StageItemSet
    {
        public string itemId;
        public int itemLevel;
        public int frequency;

        public StageItemSet(string itemId, int itemLevel, int frequency)
        {
            this.itemId = itemId;
            this.itemLevel = itemLevel;
            this.frequency = frequency;
        }
    }

    /// <summary>
    /// A unit id and level with a frequency. GetEnemyIdUsingRangeValue builds one with frequency 0.
    /// </summary>
    [System.Serializable]
    public class StageUnitSet
    {
        public string unitId;
        public int unitLevel;
        public int frequency;

        public StageUnitSet(string unitId, int unitLevel, int frequency)
        {
            this.unitId = unitId;
            this.unitLevel = unitLevel;
            this.frequency = frequency;
        }
    }

    /// <summary>
    /// One half-open band [startValue, endValue) mapped to a unit id and level. A band with
    /// endValue &lt;= startValue never matches.
    /// </summary>
    [System.Serializable]
    public struct UnitRange
    {
        public string unitId;
        public int unitLevel;

        public int startValue;
        public int endValue;

        public UnitRange(string unitId, int unitLevel, int startValue, int endValue)
        {
            this.unitId = unitId;
            this.unitLevel = unitLevel;
            this.startValue = startValue;
            this.endValue = endValue;
        }
    }

}
