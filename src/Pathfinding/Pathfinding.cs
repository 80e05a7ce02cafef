/*
 * Finds grid paths for units with A*. PathRequestManager calls StartFindPath, and the FindPath
 * coroutine searches sm's Node grid, retraces parent links into MapNode waypoints and returns them
 * through FinishedProcessingPath. Each step costs GetDistance, and a step is allowed only onto
 * standable tiles within a walkHeight difference of 1, unless the unit floats. GetReachability
 * applies the same rules synchronously with an iteration cap and answers only yes or no. Search
 * state (gCost, hCost, parent) lives on the shared Node objects and is overwritten by each search.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EllaLor;

namespace Pathfinding
{
    public class Pathfinding : MonoBehaviour
    {
        PathRequestManager requestManager;
        StageManager sm;

        /// <summary>
        /// Handle of the latest search; StartFindPath overwrites it and StopFindPath stops it.
        /// </summary>
        Coroutine pathfindingCoroutine;

        private void Awake()
        {
            requestManager = GetComponent<PathRequestManager>();
            sm = GetComponent<StageManager>();
        }

        /// <summary>
        /// The coroutine runs the whole search synchronously up to its yield, so the result is
        /// reported at least one frame after this call.
        /// </summary>
        public void StartFindPath(UnitThinker unitThinker, MapNode startMapNode, MapNode targetMapNode, bool isFloating)
        {

            pathfindingCoroutine = StartCoroutine(FindPath(unitThinker, startMapNode, targetMapNode, isFloating));
        }

        public void StopFindPath()
        {
            if (pathfindingCoroutine != null)
            {
                StopCoroutine(pathfindingCoroutine);
            }
        }

        private IEnumerator FindPath(UnitThinker unitThinker, MapNode startMapNode, MapNode targetMapNode, bool isFloating)
        {

            MapNode[] waypoints = new MapNode[0];
            bool pathSuccess = false;

            // Both map nodes must lie inside sm.grid on both axes before they are turned into
            // Nodes; otherwise the else branch logs the coordinates, grid size, room and stage.
            if ((0 <= startMapNode.x && startMapNode.x < sm.grid.GetLength(0))
                && (0 <= startMapNode.y && startMapNode.y < sm.grid.GetLength(1))
                && (0 <= targetMapNode.x && targetMapNode.x < sm.grid.GetLength(0))
                && (0 <= targetMapNode.y && targetMapNode.y < sm.grid.GetLength(1)))
            {
                Node startNode = sm.NodeFromMapNode(startMapNode);
                Node targetNode = sm.NodeFromMapNode(targetMapNode);
                RoomModel roomData = unitThinker.roomData;

                Heap<Node> openSet = new Heap<Node>(sm.MaxSize);
                HashSet<Node> closedSet = new HashSet<Node>();
                openSet.Add(startNode);

                // Each pass takes the node the heap returns first, closes it, and ends the search
                // with success if it is the target.
                while (openSet.Count > 0)
                {
                    Node currentNode = openSet.RemoveFirst();
                    closedSet.Add(currentNode);

                    if (currentNode == targetNode)
                    {
                        pathSuccess = true;
                        break;
                    }

                    foreach (Node neighbour in sm.GetNeighbours(currentNode))
                    {
                        int currentHeight = roomData.metaNode[currentNode.gridX, currentNode.gridY].walkHeight;
                        int neighborHeight = roomData.metaNode[neighbour.gridX, neighbour.gridY].walkHeight;
                        // A step between tiles whose walkHeight differs by 2 or more is blocked;
                        // e.g. 1 to 3 is blocked but 1 to 2 is allowed. Floating units ignore
                        // height entirely.
                        bool isPassDifferentHeight = Mathf.Abs(currentHeight - neighborHeight) >= 2;

                        if (isFloating)
                        {
                            isPassDifferentHeight = false;
                        }

                        // Start and target skip the isStandable test, so a path can leave or end
                        // on a tile that is otherwise not standable.
                        if (neighbour == startNode || neighbour == targetNode)
                        {

                            if (closedSet.Contains(neighbour) || isPassDifferentHeight)
                            {
                                continue;
                            }

                        }
                        else
                        {

                            if (!neighbour.isStandable || closedSet.Contains(neighbour) || isPassDifferentHeight)
                            {
                                continue;
                            }
                        }

                        int newMovementCostToNeighbour = currentNode.gCost + GetDistance(currentNode, neighbour);
                        // A neighbour is scored when it is new to the open set or when the route
                        // through currentNode is cheaper. The parent written here is what
                        // RetracePath later follows.
                        if (newMovementCostToNeighbour < neighbour.gCost || !openSet.Contains(neighbour))
                        {
                            neighbour.gCost = newMovementCostToNeighbour;
                            neighbour.hCost = GetDistance(neighbour, targetNode);
                            neighbour.parent = currentNode;

                            if (!openSet.Contains(neighbour))
                            {
                                openSet.Add(neighbour);
                            }
                            else
                            {
                                openSet.UpdateItem(neighbour);
                            }
                        }
                    }
                }

                // The search itself finishes within one frame; this yield delays retracing and the
                // callback to the next frame, after RequestPath has returned.
                yield return null; // add this for Coroutine

                if (pathSuccess)
                {
                    waypoints = RetracePath(startNode, targetNode);
                }

                // Reports on success and on failure alike; on failure the waypoint array stays
                // empty.
                requestManager.FinishedProcessingPath(unitThinker, waypoints, pathSuccess);
            }
            else
            {
                Debug.LogError("startMapNode or targetMapNode is out of index of sm.grid");
                Debug.Log("startMapNode : " + startMapNode.ToString());
                Debug.Log("targetMapNode : " + targetMapNode.ToString());
                Debug.Log("sm.grid.GetLength(0) : " + sm.grid.GetLength(0));
                Debug.Log("sm.grid.GetLength(1) : " + sm.grid.GetLength(1));
                Debug.Log("sm.currentRoomId : " + sm.currentRoomId);
                Debug.Log("sm.currentStage.stageId : " + sm.currentStage.stageId);
            }
        }

        /// <summary>
        /// Uses the same A* rules as FindPath, but runs synchronously with the ForReachability node
        /// and neighbour lookups and returns only whether pathEnd was reached.
        /// </summary>
        public bool GetReachability(RoomModel roomData, MapNode pathStart, MapNode pathEnd, bool isFloating)
        {

            bool isReachable = false;

            Node startNode = sm.NodeFromMapNodeForReachability(pathStart);
            Node targetNode = sm.NodeFromMapNodeForReachability(pathEnd);

            Heap<Node> openSet = new Heap<Node>(sm.MaxSize);
            HashSet<Node> closedSet = new HashSet<Node>();
            openSet.Add(startNode);

            // 여기서 쓰는 반복 횟수 제한은 도달할 수 없는 상황에서 무한 반복을 방지하기 위한 것입니다.
            // 실제로 도달할 수 없는 타워나 타일이 많은 스테이지가 가끔씩 나타나기 때문입니다.
            int iterationCounter = 0;
            int maxIteraion = 100;

            while (openSet.Count > 0)
            {
                // The check passes for counter values 0 through 100, so at most 101 nodes are
                // expanded; a target still unreached after that is reported as unreachable.
                if (iterationCounter > maxIteraion)
                {
                    break;
                }

                Node currentNode = openSet.RemoveFirst();
                closedSet.Add(currentNode);

                if (currentNode == targetNode)
                {
                    isReachable = true;
                    break;
                }

                foreach (Node neighbour in sm.GetNeighboursForReachability(currentNode))
                {
                    int currentHeight = roomData.metaNode[currentNode.gridX, currentNode.gridY].walkHeight;
                    int neighborHeight = roomData.metaNode[neighbour.gridX, neighbour.gridY].walkHeight;
                    bool isPassDifferentHeight = Mathf.Abs(currentHeight - neighborHeight) >= 2;

                    if (isFloating)
                    {
                        isPassDifferentHeight = false;
                    }

                    if (neighbour == startNode || neighbour == targetNode)
                    {

                        if (closedSet.Contains(neighbour) || isPassDifferentHeight)
                        {
                            continue;
                        }

                    }
                    else
                    {

                        if (!neighbour.isStandable || closedSet.Contains(neighbour) || isPassDifferentHeight)
                        {
                            continue;
                        }
                    }



                    int newMovementCostToNeighbour = currentNode.gCost + GetDistance(currentNode, neighbour);
                    if (newMovementCostToNeighbour < neighbour.gCost || !openSet.Contains(neighbour))
                    {
                        neighbour.gCost = newMovementCostToNeighbour;
                        neighbour.hCost = GetDistance(neighbour, targetNode);
                        neighbour.parent = currentNode;

                        if (!openSet.Contains(neighbour))
                        {
                            openSet.Add(neighbour);
                        }
                        else
                        {
                            openSet.UpdateItem(neighbour);
                        }
                    }
                }

                iterationCounter++;
            }

            return isReachable;
        }

        /// <summary>
        /// Follows parent links from the end back to the start, never adding the start.
        /// NoSimplifyPath then drops path[0], the end node. For the route A-B-C-D, path is [D, C,
        /// B], waypoints become [C, B], and reversing gives [B, C]. A start equal to the end gives
        /// an empty array.
        /// </summary>
        MapNode[] RetracePath(Node startNode, Node endNode)
        {
            List<Node> path = new List<Node>();
            Node currentNode = endNode;

            while (currentNode != startNode)
            {
                path.Add(currentNode);
                if (currentNode.parent == null)
                {
                    Debug.Log("startNode:" + startNode.ToString());
                    Debug.Log("endNode:" + endNode.ToString());
                }

                currentNode = currentNode.parent;
            }

            MapNode[] waypoints = NoSimplifyPath(path);
            System.Array.Reverse(waypoints);
            return waypoints;
        }

        /// <summary>
        /// Keeps a node only when the step direction from its predecessor in the list changes. For
        /// D(3,0), C(2,0), B(1,0) both steps are (1,0), so only C is kept.
        /// </summary>
        MapNode[] SimplifyPath(List<Node> path)
        {
            List<MapNode> waypoints = new List<MapNode>();
            Vector2 directionOld = Vector2.zero;

            for (int i = 1; i < path.Count; i++)
            {
                Vector2 directionNew = new Vector2(path[i - 1].gridX - path[i].gridX, path[i - 1].gridY - path[i].gridY);
                if (directionNew != directionOld)
                {
                    waypoints.Add(path[i].mapNode);
                }
                directionOld = directionNew;
            }
            return waypoints.ToArray();
        }

        /// <summary>
        /// Copies the mapNode of every node except index 0, without merging straight runs.
        /// </summary>
        MapNode[] NoSimplifyPath(List<Node> path)
        {
            List<MapNode> waypoints = new List<MapNode>();

            for (int i = 1; i < path.Count; i++)
            {
                waypoints.Add(path[i].mapNode);
            }
            return waypoints.ToArray();
        }

        /// <summary>
        /// Manhattan distance scaled by 10: nodes 2 apart in x and 3 in y give 10 * (2 + 3) = 50.
        /// </summary>
        int GetDistance(Node nodeA, Node nodeB)
        {
            int diagonalCost = 10;

            int distX = Mathf.Abs(nodeA.gridX - nodeB.gridX);
            int distY = Mathf.Abs(nodeA.gridY - nodeB.gridY);

            return diagonalCost * (distX + distY);
        }
    }

}
