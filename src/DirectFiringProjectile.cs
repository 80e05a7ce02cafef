using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// A magic bolt that flies straight along its forward axis at a fixed speed (the caster sets
	/// only the direction). It strikes the first tile past its start that holds a target unit, or
	/// the ground it runs into, and is gone after lifeTime seconds.
	/// </summary>
	public class DirectFiringProjectile : MonoBehaviour
	{
		public float speed = 8f;
		public float lifeTime = 3f;

		int damage_physical;
		int damage_magic;
		Camp targetMask;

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

		public void Init(int physical, int magic, Camp targetMask, UnitThinker fromUnit, TowerComponent fromTower, TrapComponent fromTrap, Color color)
		{
			this.damage_physical = physical;
			this.damage_magic = magic;
			this.targetMask = targetMask;

			startMapNode = HighAngleProjectile.GetMapNode(sm.currentRoomData, transform.position);
		}

		void Update()
		{
			transform.position = transform.position + transform.forward * (speed * Time.deltaTime);
			flightTime += Time.deltaTime;

			RoomModel roomData = sm.currentRoomData;
			MapNode mapNode = HighAngleProjectile.GetMapNode(roomData, transform.position);

			if (flightTime > lifeTime || mapNode.x < 0 || mapNode.x >= roomData.w || mapNode.y < 0 || mapNode.y >= roomData.h)
			{
				Destroy(gameObject);
				return;
			}

			float groundHeight = sm.GetPositionFromMapNode(roomData, mapNode).y;
			if (transform.position.y <= groundHeight || (mapNode != startMapNode && HighAngleProjectile.HasTargetUnit(sm, mapNode, targetMask, null)))
			{
				HighAngleProjectile.Hit(sm, roomData, mapNode, AttackType.magic, damage_magic, damage_physical, damage_magic, targetMask);
				Destroy(gameObject);
			}
		}
	}
}
