using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// A shell or arrow that flies from the velocity its launcher gave the Rigidbody. There is no
	/// physics engine here, so the flight is stepped each frame (gravity -18 while useGravity, as
	/// AttackTower's launch data assumes) and the hit is found on the map grid: a falling shell
	/// strikes the tile where it comes down to walk height; a flat arrow strikes the first tile
	/// past its start that holds a target unit, or the ground it runs into.
	/// </summary>
	public class HighAngleProjectile : MonoBehaviour
	{
		public float gravity = -18f;
		public float lifeTime = 5f;

		int damage_physical;
		int damage_magic;
		Camp targetMask;
		List<GameObject> ignore;

		Rigidbody body;
		float flightTime;
		MapNode startMapNode;

		StageManager _sm;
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

		public void Init(int physical, int magic, Camp targetMask, UnitThinker fromUnit, TowerComponent fromTower, TrapComponent fromTrap, List<GameObject> ignore, Color color)
		{
			this.damage_physical = physical;
			this.damage_magic = magic;
			this.targetMask = targetMask;
			this.ignore = ignore;

			body = GetComponent<Rigidbody>();
			startMapNode = GetMapNode(sm.currentRoomData, transform.position);
		}

		void Update()
		{
			float deltaTime = Time.deltaTime;
			Vector3 velocity = body.velocity;
			if (body.useGravity)
			{
				velocity.y += gravity * deltaTime;
				body.velocity = velocity;
			}
			transform.position = transform.position + velocity * deltaTime;
			flightTime += deltaTime;

			RoomModel roomData = sm.currentRoomData;
			MapNode mapNode = GetMapNode(roomData, transform.position);

			if (flightTime > lifeTime || mapNode.x < 0 || mapNode.x >= roomData.w || mapNode.y < 0 || mapNode.y >= roomData.h)
			{
				Destroy(gameObject);
				return;
			}

			float groundHeight = sm.GetPositionFromMapNode(roomData, mapNode).y;

			if (body.useGravity)
			{
				if (velocity.y < 0f && transform.position.y <= groundHeight)
				{
					Hit(sm, roomData, mapNode, AttackType.missile, damage_physical, damage_physical, damage_magic, targetMask);
					Destroy(gameObject);
				}
			}
			else if (transform.position.y <= groundHeight || (mapNode != startMapNode && HasTargetUnit(sm, mapNode, targetMask, ignore)))
			{
				Hit(sm, roomData, mapNode, AttackType.missile, damage_physical, damage_physical, damage_magic, targetMask);
				Destroy(gameObject);
			}
		}

		/// <summary>Whether a living unit of the target camps, not in ignore, stands on the tile.</summary>
		public static bool HasTargetUnit(StageManager sm, MapNode mapNode, Camp targetMask, List<GameObject> ignore)
		{
			foreach (GameObject unitGameObject in sm.currentRoomComponent.unitGameObjectList)
			{
				if (ignore != null && ignore.Contains(unitGameObject))
				{
					continue;
				}

				UnitThinker unitThinker = unitGameObject.GetComponent<UnitThinker>();
				if (!unitThinker.unitHealth.dead && UnitThinker.GetCampMaskStatus(targetMask, unitThinker.myCamp) && unitThinker.unitMovement.mapNode == mapNode)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A shot landing on a tile hits its units and things (with thingDamage). Towers are left
		/// alone: the tower attack needs an attacking unit, and towers and traps fire these shots.
		/// </summary>
		public static void Hit(StageManager sm, RoomModel roomData, MapNode mapNode, AttackType attackType, int thingDamage, int physical, int magic, Camp targetMask)
		{
			List<MapNode> range = new List<MapNode>();
			range.Add(mapNode);

			sm.um.AttackUnitOnGrids(roomData, range, targetMask, physical, magic, mapNode, false, null);
			sm.um.AttackThingOnGrids(roomData, attackType, range, thingDamage, false, false, null);
		}

		/// <summary>
		/// World position to map tile; the map's y runs against world z from the room's top edge.
		/// </summary>
		public static MapNode GetMapNode(RoomModel roomData, Vector3 position)
		{
			Vector3 topLeft = roomData.topLeft;
			return new MapNode((int)System.Math.Floor(position.x - topLeft.x), (int)System.Math.Floor(topLeft.z - position.z));
		}
	}
}
