/*
 * Pairs a map node with an object property, so that RoomModel can store both under one marker id.
 */
using SYNONEX;

namespace EllaLor
{
    [System.Serializable]
    public class MapNodeObjectPropertySet
    {
        public MapNode mapNode;
        public ObjectProperty op;

        public MapNodeObjectPropertySet(MapNode mapNode, ObjectProperty op)
        {
            this.mapNode = mapNode;
            this.op = op;
        }

    }
}
