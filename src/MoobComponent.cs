/*
 * Moves a thing one grid cell at a time. MoveThing first updates the room model's thing dictionary
 * and the current room component's object lookup, then starts a coroutine that slides the
 * transform to the new cell's world position. KnockBack picks the neighbouring cell in a
 * direction. It moves only when that cell is inside the room and standable, and when it is at the
 * same height or one lower. isThingMoving rejects new moves until the coroutine ends. InitMoob
 * must run first so that roomData and the base data are set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace EllaLor
{
    public class MoobComponent : ThingComponent
    {
        /// <summary>
        /// Set by MoveThingCo for the whole slide. While it is true, MoveThing ignores calls.
        /// </summary>
        public bool isThingMoving = false;
        public RoomModel roomData;
        public float moveDuration = 0.2f;

        public MoobComponent()
        {
        }

        public void InitMoob(RoomModel roomData, MapNode mapNode, SYNONEX.ObjectProperty thingOp)
        {
            this.Init(roomData, mapNode, thingOp);
            this.roomData = roomData;
            this.isThingMoving = false;
        }


        public void MoveThing(MapNode beforeMapNode, MapNode afterMapNode, float moveDuration, System.Action<MoobComponent> callBack)
        {
            // The bookkeeping is done before the animation starts, so the room data and the room
            // component already report the thing at the new cell during the slide. Inactive
            // objects are skipped because they cannot run coroutines.
            if(isThingMoving == false && transform.gameObject.activeSelf)
            {
                roomData.SetThingOpToDictionary(afterMapNode, this.thingOp);
                roomData.ClearThingOpFromMapNode(beforeMapNode, this.thingOp);

                var currentRoomComponent = sm.currentRoomComponent;
                currentRoomComponent.PutThingGameObjectToDictionary(afterMapNode, this);
                currentRoomComponent.RemoveThingGameObject(beforeMapNode, this);

                this.StartCoroutine(MoveThingCo(beforeMapNode, afterMapNode, moveDuration, callBack));
            }
        }

        IEnumerator MoveThingCo(MapNode beforeMapNode, MapNode afterMapNode, float _moveDuration, System.Action<MoobComponent> callBack)
        {
            isThingMoving = true;
            // mapNode is updated before the target position is computed, so GetPositionFromMapNode
            // resolves the new cell.
            this.mapNode.x = afterMapNode.x;
            this.mapNode.y = afterMapNode.y;
            Vector3 initialPosition = transform.position;
            Vector3 targetPosition = sm.GetPositionFromMapNode(roomData, this.mapNode, "s", false);

            float moveTime = _moveDuration;
            float percent = 0f;

            // percent grows by deltaTime / moveTime each frame. With moveTime 0.2 at 60 fps, each
            // step is about 0.083, so the slide takes about 12 frames. Vector3.Lerp clamps t to 1,
            // so the last pass, with percent just above 1, lands exactly on the target.
            while (percent <= 1)
            {
                percent += Time.deltaTime * (1 / moveTime);
                transform.position = Vector3.Lerp(initialPosition, targetPosition, percent);
                yield return null;
            }
            isThingMoving = false;
            if(callBack != null)
            {
                callBack.Invoke(this);
            }
        }

        public void KnockBack(Direction direction)
        {           
            // MapNode is a struct, so afterMapNode is a copy and editing it leaves mapNode
            // unchanged. Up decreases y and down increases it.
            MapNode afterMapNode = mapNode;

            if (direction == Direction.up)
            {
                afterMapNode.y--;
            }
            else if (direction == Direction.right)
            {
                afterMapNode.x++;
            }
            else if (direction == Direction.down)
            {
                afterMapNode.y++;
            }
            else if (direction == Direction.left)
            {
                afterMapNode.x--;
            }

            // Targets outside 0..w-1 or 0..h-1 are dropped here, before they are used as metaNode
            // indices.
            if (afterMapNode.x < 0 || afterMapNode.x >= roomData.w || afterMapNode.y < 0 || afterMapNode.y >= roomData.h)
            {
                return;
            }

            int beforeHeight = roomData.metaNode[mapNode.x, mapNode.y].walkHeight;
            int afterHeight = roomData.metaNode[afterMapNode.x, afterMapNode.y].walkHeight;
            bool isStandable = roomData.GetStandStatus(afterMapNode);

            // Allows a walkHeight drop of 0 or 1 only. From height 3, a target of 3 or 2 passes
            // and a target of 4 or 1 does not.
            if (isStandable && afterHeight <= beforeHeight && afterHeight > beforeHeight - 2)
            {
                // Passes no callback. The move is still ignored if the thing is already moving or
                // inactive.
                this.MoveThing(mapNode, afterMapNode, this.moveDuration, null);
            }
        }
    }
}
