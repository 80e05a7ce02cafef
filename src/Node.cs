using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// One pathfinding cell. Costs and the parent link are overwritten by each search; the order
	/// is by total cost (g + h), then by the estimate h, lowest first.
	/// </summary>
	public class Node : IHeapItem<Node>
	{
		public bool isStandable;
		public int gridX;
		public int gridY;

		public int gCost;
		public int hCost;
		public Node parent;

		public Node(bool walkable, Vector3 worldPoint, int gridX, int gridY)
		{
			this.isStandable = walkable;
			this.gridX = gridX;
			this.gridY = gridY;
		}

		public MapNode mapNode
		{
			get
			{
				return new MapNode(gridX, gridY);
			}
		}

		public int fCost
		{
			get
			{
				return gCost + hCost;
			}
		}

		public int HeapIndex { get; set; }

		public int CompareTo(Node nodeToCompare)
		{
			int compare = fCost.CompareTo(nodeToCompare.fCost);
			if (compare == 0)
			{
				compare = hCost.CompareTo(nodeToCompare.hCost);
			}
			return compare;
		}
	}
}
