using System;
using SYNONEX;

namespace EllaLor
{
	/// <summary>
	/// Base of the room things (trees, rocks, chests, traps, ...): the map object property it was
	/// made from, its id and its type.
	/// </summary>
	public class ThingComponent : Entity
	{
		public string thingId;
		public ThingType thingType;
		public ObjectProperty thingOp;

		/// <summary>
		/// An object type left empty in the map gives ThingType.none; any other value must name a
		/// ThingType member.
		/// </summary>
		public void Init(RoomModel roomData, MapNode mapNode, ObjectProperty thingOp)
		{
			this.thingOp = thingOp;
			this.thingId = thingOp.objectId;
			this.thingType = string.IsNullOrEmpty(thingOp.objectType) ? ThingType.none : (ThingType)Enum.Parse(typeof(ThingType), thingOp.objectType);

			base.Init(roomData, mapNode, thingOp.direction);
		}

		/// <summary>
		/// The tile the thing faces: up is y - 1 and down is y + 1. Other directions give its own
		/// tile.
		/// </summary>
		public MapNode GetFrontMapNode()
		{
			return UnitMovement.GetNeighbour(mapNode, direction);
		}
	}
}
