/*
 * Positions grid tiles over map nodes to show an attack range. UpdateAttackRange returns the
 * previous tiles to the pool, then places one melee tile per node under rangeWrapper.
 * SetAttackRangeActive shows or hides all the tiles together, and SetAttackRangePosition moves the
 * whole component.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    public class AttackRange : MonoBehaviour
    {
        private StageManager _sm;
        public Transform rangeWrapper;
        public Transform meleeGridPrefab;
        public Transform missileGridPrefab;
        public List<GameObject> gridGameObjectList = new List<GameObject>();

        /// <summary>
        /// Found once by the StageManager tag and cached in _sm; later reads reuse the cached
        /// component until it becomes null.
        /// </summary>
        public StageManager sm
        {
            get
            {
                if (_sm == null)
                {
                    _sm = GameObject.FindGameObjectWithTag("StageManager").GetComponent<StageManager>();
                }

                return _sm;
            }
        }

        public void SetAttackRangeActive(bool value)
        {
            rangeWrapper.gameObject.SetActive(value);
        }

        public void SetAttackRangePosition(RoomModel roomData, MapNode mapNode)
        {
            transform.position = sm.GetPositionFromMapNode(roomData, mapNode, "c", false);
        }

        public void UpdateAttackRange(List<MapNode> meleeRange, List<MapNode> missileRange)
        {
            // Tiles from the previous call go back to the pool before the list is cleared, so each
            // call shows only the new range; a null meleeRange leaves the range empty.
            if (gridGameObjectList.Count > 0)
            {
                for(int i = gridGameObjectList.Count - 1; i > -1; i--)
                {
                    ObjectPool.Recycle(gridGameObjectList[i]);
                }
            }

            gridGameObjectList.Clear();

            if (meleeRange != null)
            {
                for (int i = 0; i < meleeRange.Count; i++)
                {
                    var position = sm.GetPositionFromMapNode(sm.currentRoomData, meleeRange[i], "d", false);
                    float groundHeight = -3f + sm.currentRoomData.metaNode[meleeRange[i].x, meleeRange[i].y].walkHeight / 3f;
                    groundHeight = -3f + sm.currentRoomData.metaNode[meleeRange[i].x, meleeRange[i].y].flightHeight / 3f;
                    // The node height maps to world Y as -3 + height / 3, lifted by 0.01; a height
                    // of 6 gives -3 + 2 = -1, so y = -0.99.
                    position.y = groundHeight + 0.01f;
                    var grid = Instantiate(meleeGridPrefab, position, Quaternion.identity);
                    grid.transform.SetParent(rangeWrapper);
                    gridGameObjectList.Add(grid.gameObject);
                }
            }
        }
    }
}
