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
		UnitThinker fromUnit;
		TowerComponent fromTower;
		TrapComponent fromTrap;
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

		/// <summary>
		/// Only one of fromUnit, fromTower and fromTrap is set. The colour is the shot's tint.
		/// </summary>
		public void Init(int physical, int magic, Camp targetMask, UnitThinker fromUnit, TowerComponent fromTower, TrapComponent fromTrap, List<GameObject> ignore, Color color)
		{
			this.damage_physical = physical;
			this.damage_magic = magic;
			this.targetMask = targetMask;
			this.fromUnit = fromUnit;
			this.fromTower = fromTower;
			this.fromTrap = fromTrap;
			this.ignore = ignore;

			body = GetComponent<Rigidbody>();
			flightTime = 0f;
			startMapNode = GetMapNode(sm.currentRoomData, transform.position);
		}

		void Update()
		{
			if (body == null)
			{
				return;
			}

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

			float groundHeight = -3f + roomData.metaNode[mapNode.x, mapNode.y].walkHeight / 3f;

			if (body.useGravity)
			{
				if (velocity.y < 0f && transform.position.y <= groundHeight)
				{
					Hit(roomData, mapNode);
				}
			}
			else if (transform.position.y <= groundHeight || (mapNode != startMapNode && HasTargetUnit(mapNode)))
			{
				Hit(roomData, mapNode);
			}
		}

		bool HasTargetUnit(MapNode mapNode)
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
		/// Towers take damage only from a unit's shot: the tower attack needs the attacker's camp.
		/// </summary>
		void Hit(RoomModel roomData, MapNode mapNode)
		{
			List<MapNode> range = new List<MapNode>();
			range.Add(mapNode);

			sm.um.AttackUnitOnGrids(roomData, range, targetMask, damage_physical, damage_magic, mapNode, false, fromUnit);
			sm.um.AttackThingOnGrids(roomData, AttackType.missile, range, damage_physical, false, false, fromUnit);
			if (fromUnit != null)
			{
				sm.um.AttackTowerOnGrids(roomData, AttackType.missile, range, targetMask, damage_physical + damage_magic, fromUnit);
			}

			Destroy(gameObject);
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
