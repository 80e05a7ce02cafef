/*
 * Shows a flag on a room tile with a square of grid tiles around it. Start hides both parts.
 * SetFlagPosition recycles the previous grid, builds a new square clipped to the room, raises each
 * tile to its flight height and the flag to its walk height, then fires the animator's update
 * trigger. The StageManager is found by tag on first use and then cached.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    public class Flag : MonoBehaviour
    {
        StageManager _sm;
        
        public Transform gridWrapper;
        public Transform flagTransform;
        public Transform gridPrefab;
        public MapNode flagMapNode;
        public Animator animator;
        public GameObject helper_outline;
        /// <summary>
        /// Half-width of the grid square; the default 2 gives 5×5, so 25 tiles, fewer near room
        /// edges.
        /// </summary>
        public int radius = 2;

        public List<GameObject> gridGameObjectList = new List<GameObject>();

        public StageManager sm
        {
			get {
                if (_sm == null) _sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
                return _sm;
            }
		}

        void Start()
        {
            SetFlagActive(false);
        }

        public void SetFlagActive(bool value)
        {
            gridWrapper.gameObject.SetActive(value);
            flagTransform.gameObject.SetActive(value);
        }

        public void SetFlagPosition(RoomModel roomData, MapNode mapNode)
        {
            // Every tile from an earlier call is recycled before the list is cleared, so old grids
            // never pile up.
            if (this.gridGameObjectList.Count > 0)
            {
                for (int i = gridGameObjectList.Count - 1; i > -1; i--)
                {
                    ObjectPool.Recycle(this.gridGameObjectList[i]);
                }
            }
            this.gridGameObjectList.Clear();

            for (int y = -radius; y < radius + 1; y++)
            {
                for (int x = -radius; x < radius + 1; x++)
                {
                    MapNode h_mapNode = mapNode + new MapNode(x, y);
                    // Neighbours outside 0..w-1 or 0..h-1 are skipped; at node (0,0) with radius
                    // 2, only x and y in 0..2 remain, so 9 tiles.
                    if (h_mapNode.x < 0 || h_mapNode.x >= roomData.w || h_mapNode.y < 0 || h_mapNode.y >= roomData.h)
                    {
                        continue;
                    }

                    Vector3 gridPosition = sm.GetPositionFromMapNode(sm.currentRoomData, h_mapNode, "l", false);
                    // Stored heights map to world y as -3 + height/3; a flightHeight of 12 gives y
                    // = 1, and the tile sits 0.01 above that.
                    float h0 = (-3.0f + sm.currentRoomData.metaNode[h_mapNode.x, h_mapNode.y].walkHeight / 3.0f);
                    float h1 = (-3.0f + sm.currentRoomData.metaNode[h_mapNode.x, h_mapNode.y].flightHeight / 3.0f);

                    gridPosition.y = h1 + 0.01f;

                    Transform gridTransform = MonoBehaviour.Instantiate(gridPrefab, gridPosition, Quaternion.identity);
                    gridTransform.transform.SetParent(gridWrapper);
                    gridGameObjectList.Add(gridTransform.gameObject);
                }
            }
            this.flagMapNode = mapNode;
            flagTransform.position = sm.GetPositionFromMapNode(roomData, mapNode, "m", false);
            // Only y is replaced, so the flag keeps the x and z of the middle position but stands
            // at walk height.
            float h = (-3.0f + sm.currentRoomData.metaNode[mapNode.x, mapNode.y].walkHeight / 3.0f);
            flagTransform.position = new Vector3(flagTransform.position.x, h, flagTransform.position.z);
            
            animator.SetTrigger("update");
        }
    }
}
