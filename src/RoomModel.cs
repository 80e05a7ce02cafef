/*
 * Holds the grid data for one room: per-cell MetaNode data, optional pathfinding grids, lookups
 * from cell to the things, items, towers and units placed there, and lookups from marker id to
 * cell. The Set and Clear methods on those lookups end by calling UpdateStandStatus. That method
 * recomputes whether the cell is free and writes the result to metaNode and to both grids when
 * they are present, so all three stay in step. The constructor turns a size in room units into
 * cell counts and fills every cell with defaults. SetRoomPosition places the room's origin in
 * world cells.
 */
using System.Collections.Generic;
using UnityEngine;
using SYNONEX;

namespace EllaLor
{
    [System.Serializable]
    public class RoomModel
    {
        public int roomId;

        public int roomPositionX;
        public int roomPositionY;
        public int roomSizeWidth;
        public int roomSizeHeight;

        /// <summary>
        /// Each room unit spans meterPerRoomSize cells plus one separating cell, minus the final
        /// separator. With the default 11, a width of 2 gives 2 * 12 - 1 = 23 cells.
        /// </summary>
        public RoomModel(int roomId, int roomSizeWidth, int roomSizeHeight)
        {
            this.roomId = roomId;

            this.w = roomSizeWidth * (meterPerRoomSize + 1) - 1;
            this.roomSizeWidth = roomSizeWidth;
            
            this.h = roomSizeHeight * (meterPerRoomSize + 1) - 1;
            this.roomSizeHeight = roomSizeHeight;

            // The array must be allocated before SetDefaultDataToMetaNode writes into it.
            metaNode = new MetaNode[w, h];
            SetDefaultDataToMetaNode();
        }

        /// <summary>
        /// x and y are the room's origin in world cells, set by SetRoomPosition. w and h are its
        /// size in cells, set by the constructor.
        /// </summary>
        public int x;
        public int y;
        public int w;
        public int h;
        /// <summary>
        /// World point at the room's x and its far y edge. The room's y axis maps to world z, so
        /// x=12, y=0, h=23 gives (12, 0, 23).
        /// </summary>
        public Vector3 topLeft
        {
            get
            {
                return new Vector3((float)x, 0.0f, (float)(y + h));
            }
        }

        public MetaNode[,] metaNode;

        /// <summary>
        /// Static and mutable, so one value is shared by every room. The constructor and
        /// SetRoomPosition read it each time they run.
        /// </summary>
        public static int meterPerRoomSize = 11;

        [Header("Unit")]
        public int enemyCount;

        [Header("Pathfinding")]
        public Node[,] grid;
        /// <summary>
        /// Indexed like metaNode. UpdateStandStatus copies isStandable into either grid only when
        /// that grid is set.
        /// </summary>
        public Node[,] gridForReachability;

        // dictionary key = mapnode of position for data, value = object property for thiing in this map node.
        [Header("Thing")]
        public List<ObjectProperty> thingOpList = new List<ObjectProperty>();
        /// <summary>
        /// A cell can hold several things. A cell that has never had one has no entry.
        /// </summary>
        public Dictionary<MapNode, List<ObjectProperty>> thingOpDictionary = new Dictionary<MapNode, List<ObjectProperty>>();

        /// <summary>
        /// Creates the list on first use. Adding the same thing twice stores it twice.
        /// </summary>
        public void SetThingOpToDictionary(MapNode mapNode, ObjectProperty thingOp)
        {
            if (thingOpDictionary.ContainsKey(mapNode) == false)
            {
                thingOpDictionary.Add(mapNode, new List<ObjectProperty>());
            }
            thingOpDictionary[mapNode].Add(thingOp);
            UpdateStandStatus(mapNode);
        }
        /// <summary>
        /// Returns the stored list itself, not a copy. Null means nothing was ever placed on the
        /// cell; an empty list means things were placed and later removed.
        /// </summary>
        public List<ObjectProperty> GetThingOpListFromMapNode(MapNode mapNode)
        {
            if (thingOpDictionary.ContainsKey(mapNode) == false)
            {
                return null;
            }
            return thingOpDictionary[mapNode];
        }
        /// <summary>
        /// When the cell has no entry, this logs and returns false without updating the stand
        /// status. Otherwise it removes one occurrence of the thing and returns whether one was
        /// found. An emptied list stays in the dictionary.
        /// </summary>
        public bool ClearThingOpFromMapNode(MapNode mapNode, ObjectProperty thingOp)
        {
            if (thingOpDictionary.ContainsKey(mapNode) == false)
            {
                Debug.Log("thingOpDictionary do not have key: " + mapNode.ToString());
                return false;
            }

            var result = thingOpDictionary[mapNode].Remove(thingOp);
            UpdateStandStatus(mapNode);
            return result;
        }


        // dictionary key = marker Id, value = MapNode for marker.
        [Header("Marker")]
        public List<ObjectProperty> markerOpList = new List<ObjectProperty>();
        public Dictionary<string, MapNodeObjectPropertySet> markerMapnodeObjectPropertySetDictionary = new Dictionary<string, MapNodeObjectPropertySet>();
        public Dictionary<string, MapNode> markerMapNodeDictionary = new Dictionary<string, MapNode>();

        /// <summary>
        /// An unknown id returns (-1,-1), which lies outside every room grid, so indexing metaNode
        /// with it would throw.
        /// </summary>
        public MapNode GetMarker(string markerId)
        {
            if (!markerMapNodeDictionary.ContainsKey(markerId))
            {
                return new MapNode(-1, -1);
            }

            return markerMapNodeDictionary[markerId];
        }

        /// <summary>
        /// Returns null when the id is absent.
        /// </summary>
        public MapNodeObjectPropertySet GetMapNodeObjectPropertySet(string markerId)
        {
            if (!markerMapnodeObjectPropertySetDictionary.ContainsKey(markerId))
            {
                return null;
            }

            return markerMapnodeObjectPropertySetDictionary[markerId];
        }

        // dictionary key = mapnode of position for data, value = object property for item in this map node.
        [Header("Item")]
        public List<ObjectProperty> itemOpList = new List<ObjectProperty>();
        /// <summary>
        /// Placing an item also calls UpdateStandStatus. That method reads only things, units and
        /// towers, so items never change standability.
        /// </summary>
        public Dictionary<MapNode, List<ObjectProperty>> itemOpDictionary = new Dictionary<MapNode, List<ObjectProperty>>();

        public void SetItemOpToDictionary(MapNode mapNode, ObjectProperty itemOp)
        {
            if (itemOpDictionary.ContainsKey(mapNode) == false)
            {
                itemOpDictionary.Add(mapNode, new List<ObjectProperty>());
            }
            itemOpDictionary[mapNode].Add(itemOp);
            UpdateStandStatus(mapNode);
        }
        /// <summary>
        /// Returns the stored list, or null for a cell with no entry.
        /// </summary>
        public List<ObjectProperty> GetItemOpListFromMapNode(MapNode mapNode)
        {
            if (itemOpDictionary.ContainsKey(mapNode) == false)
            {
                return null;
            }
            return itemOpDictionary[mapNode];
        }


        [Header("Tower")]
        // dictionary key = mapnode of position for data, value = object property for tower in this map node.
        public List<ObjectProperty> towerOpList = new List<ObjectProperty>();
        /// <summary>
        /// Holds at most one tower per cell, unlike things and items.
        /// </summary>
        public Dictionary<MapNode, ObjectProperty> towerOpDictionary = new Dictionary<MapNode, ObjectProperty>();


        /// <summary>
        /// A second tower on an occupied cell is logged and replaces the first, instead of throwing
        /// as Dictionary.Add would.
        /// </summary>
        public void SetTowerOpToDictionary(MapNode mapNode, ObjectProperty towerOp)
        {
            if (towerOpDictionary.ContainsKey(mapNode) == false)
            {
                towerOpDictionary.Add(mapNode, towerOp);
            }
            else
            {
                Debug.Log("there is unitOp data in towerOpDictionary[" + mapNode.ToString() + "] already");
                Debug.Log("fix logical error");
                towerOpDictionary[mapNode] = towerOp;
            }
            UpdateStandStatus(mapNode);
        }
        public ObjectProperty GetTowerOpFromMapNode(MapNode mapNode)
        {
            if (towerOpDictionary.ContainsKey(mapNode) == false)
            {
                return null;
            }
            return towerOpDictionary[mapNode];
        }
        /// <summary>
        /// Returns false when no tower was there. The stand status is recomputed in either case.
        /// </summary>
        public bool ClearTowerOpFromMapNode(MapNode mapNode)
        {            
            var result = towerOpDictionary.Remove(mapNode);
            UpdateStandStatus(mapNode);
            return result;
        }




        // dictionary key = mapnode of position for data, value = object property for unit in this map node.
        public List<MapNode> unitPosition = new List<MapNode>();
        public List<ObjectProperty> unitOpList = new List<ObjectProperty>();
        /// <summary>
        /// Holds at most one unit per cell. It is keyed by the unit's cell, so moving a unit means
        /// clearing the old key and setting the new one.
        /// </summary>
        public Dictionary<MapNode, ObjectProperty> unitOpDictionary = new Dictionary<MapNode, ObjectProperty>();
        
        /// <summary>
        /// A second unit on an occupied cell is logged and overwrites the first.
        /// </summary>
        public void SetUnitOpToDictionary(MapNode mapNode, ObjectProperty unitOp)
        {
            if (unitOpDictionary.ContainsKey(mapNode) == false)
            {
                unitOpDictionary.Add(mapNode, unitOp);
            }
            else
            {
                Debug.Log("there is unitOp data in unitOpDictionary[" + mapNode.ToString() + "] already");
                Debug.Log("fix logical error");
                unitOpDictionary[mapNode] = unitOp;
            }
            UpdateStandStatus(mapNode);
        }
        public ObjectProperty GetUnitOpFromMapNode(MapNode mapNode)
        {
            if (unitOpDictionary.ContainsKey(mapNode) == false)
            {
                return null;
            }
            return unitOpDictionary[mapNode];
        }
        /// <summary>
        /// Returns false when the cell had no unit. The stand status is recomputed in either case.
        /// </summary>
        public bool ClearUnitOpFromMapNode(MapNode mapNode)
        {
            var result = unitOpDictionary.Remove(mapNode);
            UpdateStandStatus(mapNode);
            return result;
        }

        /// <summary>
        /// Uses the same stride as the size formula. With the default 11, position (1,2) gives
        /// x=12, y=24. A room one unit wide covers 11 of those 12 cells, which leaves a one-cell
        /// gap before the next room.
        /// </summary>
        public void SetRoomPosition(int roomPositionX, int roomPositionY)
        {
            x = roomPositionX * (meterPerRoomSize + 1);
            this.roomPositionX = roomPositionX;
            y = roomPositionY * (meterPerRoomSize + 1);
            this.roomPositionY = roomPositionY;
        }

        /// <summary>
        /// Marks every cell as wall terrain but standable. Placing or clearing objects later
        /// recomputes isStandable per cell.
        /// </summary>
        void SetDefaultDataToMetaNode()
        {
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    this.metaNode[i, j].terrainType = (int)WalkableType.wall;
                    this.metaNode[i, j].isStandable = true;
                }
            }
        }

        /// <summary>
        /// Flips y because local rows count down from the room's top edge. With x=12, y=0, h=23,
        /// world (15,0) becomes local (3,22) and world (15,22) becomes (3,0).
        /// </summary>
        public MapNode GetLocalMapNodeFromWorldMapNode(MapNode worldMapNode)
        {
            return new MapNode(worldMapNode.x - x, y + h - worldMapNode.y - 1);
        }

        /// <summary>
        /// Checks in order for a non-destroyed obstacle thing, a living unit, and a non-destroyed
        /// tower. The first one found makes the cell unstandable and the later checks are skipped.
        /// The return value comes from GetStandStatus, which is stricter than the stored flag.
        /// </summary>
        public bool UpdateStandStatus(MapNode mapNode)
        {
            bool isStandable = true;

            var thingOpList = GetThingOpListFromMapNode(mapNode);
            if (thingOpList != null)
            {
                foreach (var thingOp in thingOpList)
                {
                    if (thingOp.isObstacle && !thingOp.isDestroyed)
                    {
                        isStandable = false;
                        break;
                    }
                }
            }

            if (isStandable)
            {
                var unitOp = GetUnitOpFromMapNode(mapNode);
                if (unitOp != null && !unitOp.isDead)
                {
                    isStandable = false;
                }
            }
            
            if (isStandable)
            {
                var towerOp = GetTowerOpFromMapNode(mapNode);
                if (towerOp != null && !towerOp.isDestroyed)
                {
                    isStandable = false;
                }
            }

            // mapNode must be a local cell within 0..w-1 and 0..h-1, or the array indexing throws.
            metaNode[mapNode.x, mapNode.y].isStandable = isStandable;
            if(grid != null)
            {
                grid[mapNode.x, mapNode.y].isStandable = isStandable;
            }
            if (gridForReachability != null)
            {
                gridForReachability[mapNode.x, mapNode.y].isStandable = isStandable;
            }

            return GetStandStatus(mapNode);
        }

        /// <summary>
        /// Requires the stored flag and no unit or tower entry at all. A dead unit or a destroyed
        /// tower leaves the stored flag true but still makes this false, because only a cleared
        /// entry counts as empty.
        /// </summary>
        public bool GetStandStatus(MapNode mapNode)
        {
            return (metaNode[mapNode.x, mapNode.y].isStandable == true)
                && (GetUnitOpFromMapNode(new MapNode(mapNode.x, mapNode.y)) == null)
                && (GetTowerOpFromMapNode(new MapNode(mapNode.x, mapNode.y)) == null);
        }
        /// <summary>
        /// Returns true unless some thing on the cell is a non-destroyed obstacle. A cell with no
        /// list, or with an empty one, returns true. Units and towers are ignored.
        /// </summary>
        public bool GetThingStatus(MapNode mapNode)
        {
            var thingOpList = GetThingOpListFromMapNode(mapNode);
            if (thingOpList != null)
            {
                foreach (var thingOp in thingOpList)
                {
                    if (thingOp.isObstacle && !thingOp.isDestroyed)
                    {
                        return false;
                    }
                }
            }
            else
            {
                return true;
            }
            return true;
        }
    }

    
}
