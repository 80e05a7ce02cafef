/*
 * A serializable pair of integer grid coordinates with value equality and componentwise addition
 * and subtraction. It serves as the cell key for RoomModel's dictionaries and as the position type
 * for movement.
 */
namespace EllaLor
{
    [System.Serializable]
    public struct MapNode
    {
        public int x;
        public int y;

        public MapNode(int _x, int _y)
        {
            this.x = _x;
            this.y = _y;
        }

        public string ToString()
        {
            // Formats as "(x,y)": a node at x=3, y=-1 gives "(3,-1)". The log messages in
            // RoomModel use this form.
            return "("+ x.ToString() +","+ y.ToString() +")";
        }

        public static bool operator ==(MapNode a, MapNode b)
        {
            return a.x == b.x && a.y == b.y;
        }

        public static bool operator !=(MapNode a, MapNode b)
        {
            return a.x != b.x || a.y != b.y;
        }

        /// <summary>
        /// Adds component by component: (2,5) + (1,-1) gives (3,4). Subtraction works the same way.
        /// </summary>
        public static MapNode operator +(MapNode a, MapNode b)
        {
            return new MapNode(a.x + b.x, a.y + b.y);
        }

        public static MapNode operator -(MapNode a, MapNode b)
        {
            return new MapNode(a.x - b.x, a.y - b.y);
        }
    }
}
