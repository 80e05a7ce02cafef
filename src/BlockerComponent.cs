/*
 * Places a blocker thing on the room grid and switches it between on and off, where on makes its
 * node an obstacle. InitBlocker runs the shared ThingComponent setup, positions the blocker from
 * the node's walk height, tints it with its assigned color, passes any contents string to an
 * attached receiver, then applies the stored on state. ReceiveMessage, from IMessageReceivable,
 * maps 1 to on and anything else to off, and every toggle that goes through ends by asking the
 * room to refresh stand status for the node.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SYNONEX;

namespace EllaLor
{
    public class BlockerComponent : ThingComponent, IMessageReceivable
    {
        public RoomModel roomData;

        public Animator animator;
        public Color offColor;
        public Color onColor;
        public Renderer lightRenderer;

        // 문이 배정받은 색상.
        public Color assignedColor;
        public Renderer dynamicRenderer;

        // 문이 receiver일 경우, 연결해줘야 하는 스위치.
        public ReceiverComponent receiver;

        public void InitBlocker(RoomModel roomData, MapNode mapNode, ObjectProperty  thingOp)
        {
            base.Init(roomData, mapNode, thingOp);
            this.roomData = roomData;
            
            SetBlockerHeight(roomData);

            // Set assigned color as object property.
            if(thingOp.color != null && !thingOp.color.Equals(String.Empty))
            {
                // Without a color name, assignedColor keeps its Inspector value, which is still
                // applied to the dynamic renderer.
                assignedColor = RepositoryManager.Instance.GetColor(thingOp.color);
            }
            dynamicRenderer.material.color = assignedColor;

            // Init receiver if necessary.
            if(receiver != null)
            {
                if(thingOp.contents != null && !thingOp.contents.Equals(String.Empty))
                {
                    receiver.InitReceiver(thingOp.contents);
                }
            }

            SetBlockerActive(thingOp.isOn);
        }

        private void SetBlockerHeight(RoomModel roomData)
        {
            // Uses walkHeight rather than terrainHeight, and every 3 height units make one world
            // unit: walkHeight 6 gives 2, so y = -1; node (3,4) in a room with h 10 lands at x
            // 3.5, z 5.5, so higher rows sit at smaller z.
            float terrainHeight = roomData.metaNode[mapNode.x, mapNode.y].walkHeight;
            float tileHeight = terrainHeight / 3;

            transform.localPosition = new Vector3(mapNode.x + 0.5f, tileHeight - 3, roomData.h - mapNode.y - 0.5f);
        }

        public void SetBlockerActive(bool value)
        {
            ObjectProperty unitOP = roomData.GetUnitOpFromMapNode(mapNode);
            List<ObjectProperty> thingOPList = roomData.GetThingOpListFromMapNode(mapNode);
            // The toggle is refused while a unit or a moob occupies the node, leaving isOn, the
            // obstacle flag and the visuals unchanged.
            if(unitOP != null)
            {
                return;
            }
            else
            {
                foreach(ObjectProperty thingOP in thingOPList)
                {
                    // objectType is parsed by name, so a string that is not a ThingType name makes
                    // Enum.Parse throw.
                    if((ThingType)System.Enum.Parse(typeof(ThingType), thingOP.objectType) == ThingType.moob)
                    {
                        return;
                    }
                }
            }
            
            // isOn is stored before the visuals change, and isObstacle follows it, which is why
            // stand status is refreshed once both are set.
            thingOp.isOn = value;

            if(thingOp.isOn)
            {
                animator.SetTrigger("on");
                lightRenderer.material.color = onColor;
                thingOp.isObstacle = true;
            }
            else
            {
                animator.SetTrigger("off");
                lightRenderer.material.color = offColor;
                thingOp.isObstacle = false;
            }

            // Update Stand Status
            roomData.UpdateStandStatus(mapNode);
        }

        public void ReceiveMessage(int value)
        {
            Debug.Log("BlockerComponent.ReceiveMessage(" + value + ")");
            Debug.Log("!!!!!!!!!!!!!!!! : " + gameObject.GetInstanceID());
            // Any value other than 1 switches the blocker off.
            SetBlockerActive(value == 1);
        }
    }
}
