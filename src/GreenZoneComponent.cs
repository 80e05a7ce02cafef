/*
 * Holds a zone's owning camp and colours it to match. Init parses the camp string from the record,
 * and SetGreenZoneCamp writes the camp back to the record and picks the colour.
 */
using UnityEngine;
using SYNONEX;

namespace EllaLor
{
    public class GreenZoneComponent : ThingComponent
    {
        public RoomModel roomData;

        public Camp camp;
        public new Renderer renderer;


        public void InitGreenZone(RoomModel roomData, MapNode mapNode, ObjectProperty thingOp)
        {
            this.Init(roomData, mapNode, thingOp);

            this.roomData = roomData;

            SetGreenZoneCamp((Camp)System.Enum.Parse(typeof(Camp), thingOp.camp));
        }
        
        public void SetGreenZoneCamp(Camp camp)
        {
            this.camp = camp;
            this.thingOp.camp = camp.ToString();

            // camp_a and camp_b use their own repository colour with argument 0.75, and camp_c
            // uses grey with 1.0; any other camp leaves the colour unchanged.
            if (this.camp == Camp.camp_a || this.camp == Camp.camp_b)
            {
                renderer.material.color = RepositoryManager.Instance.GetColor(this.camp.ToString(), 0.75f);
            }
            else if (this.camp == Camp.camp_c)
            {
                renderer.material.color = RepositoryManager.Instance.GetColor("grey", 1.0f);
            }
        }
    }
}
