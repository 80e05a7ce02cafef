/*
 * Holds a room set parsed from a comma-separated id string and picks one of its room ids at
 * random.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class RoomSetModel
    {
        public int roomSetId;
        public List<int> roomIdList = new List<int>();

        public RoomSetModel(int roomSetId, string roomIdString)
        {
            this.roomSetId = roomSetId;
            // Every part must parse as an int. "3,7,9" gives [3,7,9], while an empty part or stray
            // text makes int.Parse throw.
            var intArray = System.Array.ConvertAll(roomIdString.Split(','), int.Parse);
            this.roomIdList = intArray.ToList();
        }

        public int GetRandomRoomId()
        {
            // The int overload of Range excludes the maximum, so the index is always below Count.
            var index = UnityEngine.Random.Range(0, roomIdList.Count);
            return roomIdList[index];
        }
    }
}
