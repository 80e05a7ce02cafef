/*
 * Extends ThingComponent for markers: InitMarker runs the base Init first, then keeps the room and
 * takes the marker ID from the object property's camp value.
 */
using UnityEngine;

namespace EllaLor
{
    public class MarkerComponent : ThingComponent
    {
        public RoomModel roomData;
        public string markerId;

        public void InitMarker(RoomModel roomData, MapNode mapNode, SYNONEX.ObjectProperty thingOp)
        {
            Init(roomData, mapNode, thingOp);
            this.roomData = roomData;
            this.markerId = thingOp.camp;
        }
    }
}
