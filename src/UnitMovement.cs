using System.Collections;
using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// A unit's place on the grid and its steps between tiles. A step claims the new tile in the
	/// room data at once and frees the old one, then slides the unit there; nothing waits on an
	/// animation event. Units stand at walk height (flight height when floating).
	/// </summary>
	public class UnitMovement : LivingEntity
	{
		public float moveDuration = 0.4f;
		public float knockBackDuration = 0.15f;
		public bool isMoving;
		public bool isFloating;

		UnitThinker unitThinker;

		public void InitMovement(UnitThinker unitThinker, RoomModel roomData, MapNode mapNode, Direction direction, bool isFloating)
		{
			this.unitThinker = unitThinker;
			this.isFloating = isFloating;
			this.mapNode = mapNode;
			this.isMoving = false;

			transform.position = sm.GetPositionFromMapNode(roomData, mapNode, "unit", isFloating);
			SetDirection(direction);
		}

		/// <summary>
		/// Steps to a neighbouring tile, facing it when turn is set, and picks up the items there.
		/// </summary>
		public void MoveTo(MapNode nextMapNode, bool turn)
		{
			RoomModel roomData = unitThinker.roomData;

			if (roomData.GetUnitOpFromMapNode(mapNode) == unitThinker.unitOp)
			{
				roomData.ClearUnitOpFromMapNode(mapNode);
			}
			roomData.SetUnitOpToDictionary(nextMapNode, unitThinker.unitOp);

			if (turn)
			{
				SetDirection(GetDirectionTo(nextMapNode));
			}
			mapNode = nextMapNode;

			Vector3 targetPosition = sm.GetPositionFromMapNode(roomData, nextMapNode, "unit", isFloating);
			StartCoroutine(MoveCo(targetPosition, turn ? moveDuration : knockBackDuration));
		}

		IEnumerator MoveCo(Vector3 targetPosition, float duration)
		{
			isMoving = true;
			Vector3 initialPosition = transform.position;
			float percent = 0f;

			while (percent < 1f)
			{
				percent += Time.deltaTime / duration;
				transform.position = Vector3.Lerp(initialPosition, targetPosition, percent);
				yield return null;
			}

			isMoving = false;
			unitThinker.PickUpFieldItems();
		}

		/// <summary>
		/// Pushes the unit one tile in the given direction, keeping its facing. Ignored while it is
		/// stepping, off the room, onto a taken tile or across a walk-height step of 2 or more.
		/// </summary>
		public void KnockBack(Direction direction)
		{
			if (isMoving)
			{
				return;
			}

			RoomModel roomData = unitThinker.roomData;
			MapNode afterMapNode = GetNeighbour(mapNode, direction);

			if (afterMapNode.x < 0 || afterMapNode.x >= roomData.w || afterMapNode.y < 0 || afterMapNode.y >= roomData.h)
			{
				return;
			}

			if (!unitThinker.CanStepOn(afterMapNode))
			{
				return;
			}

			MoveTo(afterMapNode, false);
		}

		/// <summary>
		/// The tile the unit faces: up is y - 1 and down is y + 1.
		/// </summary>
		public MapNode GetFrontMapNode()
		{
			return GetNeighbour(mapNode, direction);
		}

		/// <summary>
		/// Facing towards another tile along its larger axis; a tile straight above or below
		/// gives up or down.
		/// </summary>
		public Direction GetDirectionTo(MapNode otherMapNode)
		{
			int dx = otherMapNode.x - mapNode.x;
			int dy = otherMapNode.y - mapNode.y;

			if (Mathf.Abs(dx) > Mathf.Abs(dy))
			{
				return dx > 0 ? Direction.right : Direction.left;
			}
			return dy > 0 ? Direction.down : Direction.up;
		}

		public static MapNode GetNeighbour(MapNode mapNode, Direction direction)
		{
			if (direction == Direction.up)
			{
				mapNode.y--;
			}
			else if (direction == Direction.right)
			{
				mapNode.x++;
			}
			else if (direction == Direction.down)
			{
				mapNode.y++;
			}
			else if (direction == Direction.left)
			{
				mapNode.x--;
			}
			return mapNode;
		}
	}
}
