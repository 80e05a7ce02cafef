/*
 * Places a grid-based object in a room and turns its body to face one of four directions. Init
 * stores the map node and direction, turns the node's grid coordinates and terrain height into a
 * local position, and then calls SetDirection. SetDirection resolves a random request to a
 * concrete direction before rotating the body. The StageManager is found by tag on first access
 * and then cached.
 */
using UnityEngine;
using SYNONEX;

namespace EllaLor
{

    public class Entity : MonoBehaviour
    {
        #region Field

        private StageManager _sm;

        #endregion

        #region Properties

        [SerializeField]
        public MapNode mapNode;
        public Direction direction;
        public Transform body;
        public StageManager sm
        {
            get
            {
                // The tag search runs only while the cache is empty, so later reads reuse the
                // StageManager found the first time.
                if (_sm == null) _sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
                return _sm;
            }
        }

        #endregion

        #region Encapsulation Method

        public void Init(RoomModel roomData, MapNode mapNode, Direction direction)
        {
            this.mapNode = mapNode;
            this.direction = direction;

            float terrainHeight = roomData.metaNode[mapNode.x, mapNode.y].terrainHeight;
            // Terrain height is divided by 3 and then lowered by 3 to give the y position. For
            // example, height 6 gives 6 / 3 - 3 = -1.
            float terrainHeight01 = terrainHeight / 3f;

            // The +0.5 offsets center the object in its cell, and z counts down from the room
            // height so grid row 0 gets the largest z. With h = 10, node (2, 0) lands at x 2.5 and
            // z 9.5.
            transform.localPosition = new Vector3(mapNode.x + 0.5f, terrainHeight01 - 3f, roomData.h - mapNode.y - 0.5f);

            SetDirection(direction);
        }

        public void SetDirection(Direction direction)
        {
            Quaternion toRotation = Quaternion.identity;

            if(direction == Direction.random)
            {
                // Random.Range with int arguments excludes the upper bound, so the result is 0 to
                // 3 and one of the four branches always matches.
                int random = Random.Range(0, 4);
                if (random == 0) direction = Direction.up;
                else if (random == 1) direction = Direction.right;
                else if (random == 2) direction = Direction.down;
                else if (random == 3) direction = Direction.left;
            }

            // The resolved value is stored, so a random request is saved as the concrete direction
            // that was picked.
            this.direction = direction;
            // Each step clockwise adds 90 degrees of yaw about the y axis, starting at 0 for up.
            if (direction == Direction.up)
            {
                toRotation = Quaternion.Euler(0f, 0f, 0f);
            }
            else if (direction == Direction.right)
            {
                toRotation = Quaternion.Euler(0f, 90f, 0f);
            }
            else if (direction == Direction.down)
            {
                toRotation = Quaternion.Euler(0f, 180f, 0f);
            }
            else if (direction == Direction.left)
            {
                toRotation = Quaternion.Euler(0f, 270f, 0f);
            }

            // Without a body the direction is still stored, but nothing rotates.
            if(body != null)
            {
                // This sets the world rotation, so any rotation of the parent has no effect on the
                // facing.
                body.transform.rotation = toRotation;
            }
        }

        #endregion
    }
}
