using System;
using System.Collections.Generic;
using UnityEngine;
using SYNONEX;
using Pathfinding;

namespace EllaLor
{
	/// <summary>
	/// Root component of a unit. It holds the unit's data, camps and per-unit think state, and
	/// the actions its brain chooses between: attack what is in weapon range, interact with a
	/// thing, pick up items, and walk along a requested path. The brain asset is shared by many
	/// units, so all state lives here.
	/// </summary>
	public class UnitThinker : MonoBehaviour
	{
		[Header("Data")]
		public UnitModel unitData;
		public RoomModel roomData;
		public RoomComponent roomComponent;
		public ObjectProperty unitOp;
		public bool isPlayerUnit;

		[Header("Brain")]
		public UnitBrain brain;
		public MapNode targetMapNode;
		public bool isForceMove;

		[Header("Camp")]
		public Camp myCamp;
		public Camp enemyMask;

		[Header("Component")]
		public UnitHealth unitHealth;
		public UnitMovement unitMovement;
		public UnitEquipment unitEquipment;

		/// <summary>
		/// Tiles the weapon reaches, as offsets for a unit facing up (up is y - 1); turned with
		/// the unit. Without a weapon range it is the tile in front.
		/// </summary>
		[Header("Weapon")]
		public List<MapNode> weaponRange = new List<MapNode>();
		public bool isTreeWorker;
		public bool isRockWorker;

		[Header("Think State")]
		public MapNode[] path;
		public int pathIndex;
		public MapNode pathGoal;
		public bool isWaitingPath;
		public float nextPathRequestTime;
		public float nextAttackTime;
		/// <summary>
		/// Goals a path could not reach; the brain leaves them alone until unreachableResetTime.
		/// </summary>
		public List<MapNode> unreachableGoals = new List<MapNode>();
		public float unreachableResetTime;

		Coroutine periodicalThinkCoroutine;
		Transform shieldEffect;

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
		/// The ring under the unit, added by UnitManager after the unit is made.
		/// </summary>
		public UnitFocus unitFace
		{
			get
			{
				return GetComponentInChildren<UnitFocus>();
			}
		}

		#region Setup

		/// <summary>
		/// A player unit: brain, camps, target and equipment are given.
		/// </summary>
		public void Setup(UnitModel unitData, UnitStyle unitStyle, RoomModel roomData, MapNode mapNode, MapNode targetMapNode, bool isForceMove, Direction direction, UnitBrain unitBrain, ObjectProperty unitOp, List<EquipmentSlot> equipmentSlots, Camp myTeam, Camp allyMask, Camp enemyMask, RoomComponent roomComponent)
		{
			this.unitData = unitData;
			this.roomData = roomData;
			this.targetMapNode = targetMapNode;
			this.isForceMove = isForceMove;
			this.brain = unitBrain != null ? unitBrain : GetDefaultBrain(unitData);
			this.unitOp = unitOp;
			this.myCamp = myTeam;
			this.enemyMask = enemyMask;
			this.roomComponent = roomComponent;

			SetupUnit(mapNode, direction, equipmentSlots);
		}

		/// <summary>
		/// A stage or lobby unit: its camp comes from unitOp.camp (camp_a when empty), it is the
		/// enemy of every other camp, it keeps to its own tile when nothing is in sight, and its
		/// brain is picked by unit type as for player units.
		/// </summary>
		public void Setup(UnitModel unitData, UnitStyle unitStyle, RoomModel roomData, MapNode mapNode, bool isForceMove, Direction direction, ObjectProperty unitOp, RoomComponent roomComponent)
		{
			Camp camp = string.IsNullOrEmpty(unitOp.camp) ? Camp.camp_a : (Camp)Enum.Parse(typeof(Camp), unitOp.camp);
			Camp enemies = Camp.none;
			SetCampMaskStatus(ref enemies, Camp.camp_a, true);
			SetCampMaskStatus(ref enemies, Camp.camp_b, true);
			SetCampMaskStatus(ref enemies, Camp.camp_c, true);
			SetCampMaskStatus(ref enemies, camp, false);

			List<EquipmentSlot> slots = null;
			if (PlayerManager.Instance.playerUnitOpDictionary.ContainsKey(unitData.unitId))
			{
				slots = PlayerManager.Instance.GetEquipmentSlotsData(true, unitData.unitId);
			}

			Setup(unitData, unitStyle, roomData, mapNode, mapNode, isForceMove, direction, null, unitOp, slots, camp, camp, enemies, roomComponent);
		}

		/// <summary>
		/// The brain named after the unit's kind (swordman for humans, skeletons, goblins and
		/// giants, the unitId for the others), swordman when there is none of that name.
		/// </summary>
		UnitBrain GetDefaultBrain(UnitModel unitData)
		{
			string brainId = "swordman";
			if (unitData.unitType == UnitType.animal || unitData.unitType == UnitType.beast || unitData.unitType == UnitType.monster || unitData.unitType == UnitType.etc)
			{
				brainId = unitData.unitId;
			}

			UnitBrain unitBrain = sm.um.GetBrain(brainId);
			if (unitBrain == null)
			{
				unitBrain = sm.um.GetBrain("swordman");
			}
			return unitBrain;
		}

		/// <summary>
		/// Resets a (possibly pooled) unit object for its new use and places it. A stage unit's
		/// data has no meta, so it gets a copy with the level of its object property (the hit roll
		/// reads the level).
		/// </summary>
		void SetupUnit(MapNode mapNode, Direction direction, List<EquipmentSlot> equipmentSlots)
		{
			if (unitData.unitMeta == null)
			{
				unitData = (UnitModel)unitData.Clone();
				unitData.unitMeta = new UnitMeta(unitData.unitId, Mathf.Max(1, unitOp.level), 0, 0);
			}
			isPlayerUnit = PlayerManager.Instance.playerUnitOpDictionary.ContainsKey(unitData.unitId);

			unitHealth = GetComponent<UnitHealth>();
			unitMovement = GetComponent<UnitMovement>();
			unitEquipment = GetComponent<UnitEquipment>();
			unitEquipment.equipmentSlots = equipmentSlots;

			SetPeriodicalThinkActive(false);
			path = null;
			pathIndex = 0;
			isWaitingPath = false;
			nextPathRequestTime = 0f;
			nextAttackTime = 0f;
			unreachableGoals.Clear();

			SetWeapon();

			unitMovement.InitMovement(this, roomData, mapNode, direction, brain.isFloating);
			unitHealth.InitHealth(this);
			SetShieldActive(false);
		}

		/// <summary>
		/// Weapon range from the equipped weapon; a pickaxe makes the unit break rocks and an axe
		/// fell trees.
		/// </summary>
		void SetWeapon()
		{
			List<EquipmentSlot> equipmentSlots = unitEquipment.equipmentSlots;
			weaponRange = null;
			isTreeWorker = false;
			isRockWorker = false;

			if (equipmentSlots != null)
			{
				if (equipmentSlots.Count > UnitEquipment.weaponSlotIndex && equipmentSlots[UnitEquipment.weaponSlotIndex] != null)
				{
					WeaponModel weaponData = equipmentSlots[UnitEquipment.weaponSlotIndex].itemData as WeaponModel;
					if (weaponData != null && weaponData.range != null && weaponData.range.Count > 0)
					{
						weaponRange = weaponData.range;
					}
				}
				if (equipmentSlots.Count > UnitEquipment.toolSlotIndex && equipmentSlots[UnitEquipment.toolSlotIndex] != null)
				{
					ToolModel toolData = equipmentSlots[UnitEquipment.toolSlotIndex].itemData as ToolModel;
					if (toolData != null)
					{
						isRockWorker = toolData.toolType == ToolType.pickaxe;
						isTreeWorker = toolData.toolType == ToolType.axe;
					}
				}
			}

			if (weaponRange == null)
			{
				weaponRange = new List<MapNode>();
				weaponRange.Add(new MapNode(0, -1));
			}
		}

		#endregion

		#region Think

		/// <summary>
		/// Starts (or stops) the brain's think loop; a dead unit does not think.
		/// </summary>
		public void SetPeriodicalThinkActive(bool value)
		{
			if (periodicalThinkCoroutine != null)
			{
				StopCoroutine(periodicalThinkCoroutine);
				periodicalThinkCoroutine = null;
			}

			if (value && !unitHealth.dead)
			{
				periodicalThinkCoroutine = brain.PeriodicalThink(this);
			}
		}

		/// <summary>
		/// A new squad order: the unit drops its path and heads for the new target.
		/// </summary>
		public void SetTargetMapNode(MapNode targetMapNode, bool isForceMove)
		{
			this.targetMapNode = targetMapNode;
			this.isForceMove = isForceMove;
			path = null;
		}

		/// <summary>
		/// False while the unit is dead, stepping, waiting for a path, or before the room's
		/// pathfinding grid exists.
		/// </summary>
		public bool IsReadyToThink()
		{
			if (unitHealth.dead || unitMovement.isMoving || isWaitingPath || roomData.grid == null)
			{
				return false;
			}

			if (Time.time > unreachableResetTime)
			{
				unreachableGoals.Clear();
				unreachableResetTime = Time.time + 5f;
			}

			return true;
		}

		/// <summary>
		/// On the target tile, or at the end of the path to it.
		/// </summary>
		public bool IsAtDestination()
		{
			return unitMovement.mapNode == targetMapNode || (path != null && pathGoal == targetMapNode && pathIndex >= path.Length);
		}

		public bool IsUnreachable(MapNode mapNode)
		{
			return unreachableGoals.Contains(mapNode);
		}

		#endregion

		#region Attack

		/// <summary>
		/// Attacks when an enemy unit, an enemy tower, or a tree, rock (workers) or pot (player
		/// units) is in weapon range, facing it first. While the weapon is not ready the unit
		/// waits there. False when nothing is in range.
		/// </summary>
		public bool TryAttack()
		{
			Direction[] directions = { unitMovement.direction, Direction.up, Direction.right, Direction.down, Direction.left };

			foreach (Direction direction in directions)
			{
				List<MapNode> range = GetAttackRange(direction);
				if (range.Count == 0 || !HasAttackTarget(range))
				{
					continue;
				}

				if (Time.time < nextAttackTime)
				{
					return true;
				}

				unitMovement.SetDirection(direction);
				Attack(range);
				return true;
			}

			return false;
		}

		/// <summary>
		/// The weapon offsets turned to the facing: right maps (x, y) to (-y, x), down to (-x, -y)
		/// and left to (y, -x). Other facings reach nothing.
		/// </summary>
		public List<MapNode> GetAttackRange(Direction direction)
		{
			List<MapNode> range = new List<MapNode>();

			foreach (MapNode offset in weaponRange)
			{
				MapNode turned;
				if (direction == Direction.up)
				{
					turned = offset;
				}
				else if (direction == Direction.right)
				{
					turned = new MapNode(-offset.y, offset.x);
				}
				else if (direction == Direction.down)
				{
					turned = new MapNode(-offset.x, -offset.y);
				}
				else if (direction == Direction.left)
				{
					turned = new MapNode(offset.y, -offset.x);
				}
				else
				{
					continue;
				}

				MapNode mapNode = unitMovement.mapNode + turned;
				if (mapNode.x >= 0 && mapNode.x < roomData.w && mapNode.y >= 0 && mapNode.y < roomData.h)
				{
					range.Add(mapNode);
				}
			}

			return range;
		}

		bool HasAttackTarget(List<MapNode> range)
		{
			foreach (GameObject unitGameObject in roomComponent.unitGameObjectList)
			{
				UnitThinker other = unitGameObject.GetComponent<UnitThinker>();
				if (!other.unitHealth.dead && GetCampMaskStatus(enemyMask, other.myCamp) && range.Contains(other.unitMovement.mapNode))
				{
					return true;
				}
			}

			foreach (MapNode mapNode in range)
			{
				TowerComponent towerComponent = roomComponent.GetTowerGameObjectFromMapNode(mapNode);
				if (towerComponent != null && !towerComponent.dead && GetCampMaskStatus(enemyMask, towerComponent.camp))
				{
					return true;
				}

				List<ThingComponent> thingList = roomComponent.GetThingGameObjectListFromMapNode(mapNode);
				if (thingList != null)
				{
					foreach (ThingComponent thingComponent in thingList)
					{
						if (IsWorkTarget(thingComponent) || (isPlayerUnit && thingComponent.thingType == ThingType.pot && !thingComponent.thingOp.isDestroyed))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		bool IsWorkTarget(ThingComponent thingComponent)
		{
			if (thingComponent.thingOp.isDestroyed)
			{
				return false;
			}
			return (isTreeWorker && thingComponent.thingType == ThingType.tree) || (isRockWorker && thingComponent.thingType == ThingType.rock);
		}

		/// <summary>
		/// One blow on every tile of the range: units (with the hit roll), things (workers use
		/// their efficiency on trees and rocks) and towers. The next blow waits 1 / attackSpeed
		/// seconds, half that in frenzy.
		/// </summary>
		void Attack(List<MapNode> range)
		{
			float cooldown = 1f / Mathf.Max(0.1f, unitHealth.attackSpeed);
			if (unitHealth.isFrenzy)
			{
				cooldown = cooldown / 2f;
			}
			nextAttackTime = Time.time + cooldown;

			unitHealth.SetAnimationTrigger("attack", false, 1f);

			UnitManager um = sm.um;
			MapNode origin = unitMovement.mapNode;
			um.AttackUnitOnGrids(roomData, unitHealth, range, enemyMask, unitHealth.damage_physical, unitHealth.damage_magic, origin, unitHealth.isKnockBack, this);
			int thingDamage = (isTreeWorker || isRockWorker) ? unitHealth.efficiency : unitHealth.damage_physical;
			um.AttackThingOnGrids(roomData, AttackType.melee, range, thingDamage, isTreeWorker, isRockWorker, this);
			um.AttackTowerOnGrids(roomData, AttackType.melee, range, enemyMask, unitHealth.damage_physical + unitHealth.damage_magic, this);
		}

		#endregion

		#region Interact

		/// <summary>
		/// A player unit on or next to a closed unlocked chest opens it, and next to a shrine or
		/// switcher that is off turns it on.
		/// </summary>
		public bool TryInteract()
		{
			if (!isPlayerUnit)
			{
				return false;
			}

			MapNode here = unitMovement.mapNode;
			MapNode[] mapNodes = { here, UnitMovement.GetNeighbour(here, Direction.up), UnitMovement.GetNeighbour(here, Direction.right), UnitMovement.GetNeighbour(here, Direction.down), UnitMovement.GetNeighbour(here, Direction.left) };

			foreach (MapNode mapNode in mapNodes)
			{
				List<ThingComponent> thingList = roomComponent.GetThingGameObjectListFromMapNode(mapNode);
				if (thingList == null)
				{
					continue;
				}

				foreach (ThingComponent thingComponent in thingList)
				{
					if (!IsInteractable(thingComponent))
					{
						continue;
					}

					if (mapNode != here)
					{
						unitMovement.SetDirection(unitMovement.GetDirectionTo(mapNode));
					}

					if (thingComponent.thingType == ThingType.chest)
					{
						thingComponent.GetComponent<ChestComponent>().InteractChest();
					}
					else if (thingComponent.thingType == ThingType.shrine)
					{
						thingComponent.GetComponent<ShrineComponent>().InteractShrine();
					}
					else
					{
						thingComponent.GetComponent<SwitcherComponent>().InteractSwitcher();
					}
					return true;
				}
			}

			return false;
		}

		public bool IsInteractable(ThingComponent thingComponent)
		{
			if (thingComponent.thingOp.isDestroyed)
			{
				return false;
			}
			if (thingComponent.thingType == ThingType.chest)
			{
				return !thingComponent.GetComponent<ChestComponent>().isChestOpened && !thingComponent.thingOp.isLocked;
			}
			if (thingComponent.thingType == ThingType.shrine || thingComponent.thingType == ThingType.switcher)
			{
				return !thingComponent.thingOp.isOn;
			}
			return false;
		}

		/// <summary>
		/// A player unit puts the items on its tile into the spoils of the stage.
		/// </summary>
		public void PickUpFieldItems()
		{
			if (!isPlayerUnit || unitHealth.dead)
			{
				return;
			}

			foreach (ObjectProperty itemOp in roomComponent.TakeFieldItems(unitMovement.mapNode))
			{
				sm.um.pum.panel_spoil.AddSpoil(itemOp.objectId, itemOp.quantity);
			}
		}

		#endregion

		#region Search

		public UnitThinker FindNearestEnemyUnit(int sight)
		{
			UnitThinker nearest = null;
			int nearestDistance = sight + 1;

			foreach (GameObject unitGameObject in roomComponent.unitGameObjectList)
			{
				UnitThinker other = unitGameObject.GetComponent<UnitThinker>();
				if (other.unitHealth.dead || !GetCampMaskStatus(enemyMask, other.myCamp) || IsUnreachable(other.unitMovement.mapNode))
				{
					continue;
				}

				int distance = GetDistance(other.unitMovement.mapNode);
				if (distance < nearestDistance)
				{
					nearest = other;
					nearestDistance = distance;
				}
			}

			return nearest;
		}

		public TowerComponent FindNearestEnemyTower(int sight)
		{
			TowerComponent nearest = null;
			int nearestDistance = sight + 1;

			foreach (TowerComponent towerComponent in roomComponent.towerGameObjectDictionary.Values)
			{
				if (towerComponent.dead || !GetCampMaskStatus(enemyMask, towerComponent.camp) || IsUnreachable(towerComponent.mapNode))
				{
					continue;
				}

				int distance = GetDistance(towerComponent.mapNode);
				if (distance < nearestDistance)
				{
					nearest = towerComponent;
					nearestDistance = distance;
				}
			}

			return nearest;
		}

		/// <summary>
		/// For workers: the nearest tree (axe) or rock (pickaxe) in sight.
		/// </summary>
		public ThingComponent FindNearestWorkThing(int sight)
		{
			ThingComponent nearest = null;
			int nearestDistance = sight + 1;

			if (!isTreeWorker && !isRockWorker)
			{
				return null;
			}

			foreach (KeyValuePair<MapNode, List<ThingComponent>> kvp in roomComponent.thingGameObjectDictionary)
			{
				foreach (ThingComponent thingComponent in kvp.Value)
				{
					if (!IsWorkTarget(thingComponent) || IsUnreachable(kvp.Key))
					{
						continue;
					}

					int distance = GetDistance(kvp.Key);
					if (distance < nearestDistance)
					{
						nearest = thingComponent;
						nearestDistance = distance;
					}
				}
			}

			return nearest;
		}

		/// <summary>
		/// For player units: the tile of the nearest field item or interactable thing within
		/// sight.
		/// </summary>
		public bool FindNearestItemOrInteractable(int sight, out MapNode goal)
		{
			goal = unitMovement.mapNode;
			if (!isPlayerUnit)
			{
				return false;
			}

			int nearestDistance = sight + 1;

			foreach (KeyValuePair<MapNode, List<FieldItem>> kvp in roomComponent.fieldItemDictionary)
			{
				int distance = GetDistance(kvp.Key);
				if (kvp.Value.Count > 0 && distance < nearestDistance && !IsUnreachable(kvp.Key))
				{
					goal = kvp.Key;
					nearestDistance = distance;
				}
			}

			foreach (KeyValuePair<MapNode, List<ThingComponent>> kvp in roomComponent.thingGameObjectDictionary)
			{
				int distance = GetDistance(kvp.Key);
				if (distance >= nearestDistance || IsUnreachable(kvp.Key))
				{
					continue;
				}

				foreach (ThingComponent thingComponent in kvp.Value)
				{
					if (IsInteractable(thingComponent))
					{
						goal = kvp.Key;
						nearestDistance = distance;
						break;
					}
				}
			}

			return nearestDistance <= sight;
		}

		/// <summary>
		/// Manhattan distance from the unit's tile.
		/// </summary>
		public int GetDistance(MapNode mapNode)
		{
			return Mathf.Abs(mapNode.x - unitMovement.mapNode.x) + Mathf.Abs(mapNode.y - unitMovement.mapNode.y);
		}

		#endregion

		#region Move

		/// <summary>
		/// Takes one step towards the goal. A path is requested when there is none to this goal;
		/// the path ends next to the goal, and the unit steps onto the goal itself when it is free
		/// (an item's tile).
		/// </summary>
		public void MoveToward(MapNode goal)
		{
			MapNode here = unitMovement.mapNode;
			if (goal == here)
			{
				return;
			}

			if (path != null && pathGoal == goal)
			{
				if (pathIndex < path.Length)
				{
					StepAlongPath();
					return;
				}

				if (GetDistance(goal) == 1 && CanStepOn(goal))
				{
					unitMovement.MoveTo(goal, true);
					return;
				}
			}

			// Next to a taken goal, or after a failed search, the unit waits before asking again
			// (a moving goal gets a fresh path then).
			if (pathGoal == goal && Time.time < nextPathRequestTime)
			{
				return;
			}

			RequestPath(goal);
		}

		void StepAlongPath()
		{
			MapNode nextMapNode = path[pathIndex];

			if (GetDistance(nextMapNode) != 1)
			{
				path = null;
				return;
			}

			if (CanStepOn(nextMapNode))
			{
				pathIndex++;
				unitMovement.MoveTo(nextMapNode, true);
				return;
			}

			// Blocked (a unit stepped in): push a moob out of the way, otherwise plan again soon.
			Direction direction = unitMovement.GetDirectionTo(nextMapNode);
			unitMovement.SetDirection(direction);

			List<ThingComponent> thingList = roomComponent.GetThingGameObjectListFromMapNode(nextMapNode);
			if (thingList != null)
			{
				foreach (ThingComponent thingComponent in thingList)
				{
					if (thingComponent.thingType == ThingType.moob)
					{
						thingComponent.GetComponent<MoobComponent>().KnockBack(direction);
					}
				}
			}

			path = null;
			nextPathRequestTime = Time.time + 0.5f;
		}

		public bool CanStepOn(MapNode mapNode)
		{
			if (!roomData.GetStandStatus(mapNode))
			{
				return false;
			}

			MapNode here = unitMovement.mapNode;
			int heightDifference = roomData.metaNode[mapNode.x, mapNode.y].walkHeight - roomData.metaNode[here.x, here.y].walkHeight;
			return unitMovement.isFloating || Mathf.Abs(heightDifference) < 2;
		}

		void RequestPath(MapNode goal)
		{
			if (goal.x < 0 || goal.x >= roomData.w || goal.y < 0 || goal.y >= roomData.h)
			{
				return;
			}

			pathGoal = goal;
			path = null;
			isWaitingPath = true;
			nextPathRequestTime = Time.time + 0.5f;

			PathRequestManager.RequestPath(this, unitMovement.mapNode, goal, OnPathFound, brain.isFloating);
		}

		/// <summary>
		/// Path callback: the tiles run from the first step to the tile next to the goal.
		/// </summary>
		public void OnPathFound(UnitThinker unitThinker, MapNode[] newPath, bool isSuccess)
		{
			isWaitingPath = false;
			if (unitHealth.dead)
			{
				return;
			}

			pathIndex = 0;

			if (isSuccess)
			{
				path = newPath;
			}
			else
			{
				path = null;
				if (!unreachableGoals.Contains(pathGoal))
				{
					unreachableGoals.Add(pathGoal);
				}
				nextPathRequestTime = Time.time + 1f;
			}
		}

		#endregion

		#region Shield

		/// <summary>
		/// Shows or removes the shield effect around the unit.
		/// </summary>
		public void SetShieldActive(bool value)
		{
			if (value)
			{
				if (shieldEffect == null && PrefabManager.Instance.shieldSpell != null)
				{
					shieldEffect = Instantiate(PrefabManager.Instance.shieldSpell);
					shieldEffect.SetParent(transform);
					shieldEffect.localPosition = Vector3.zero;
				}
			}
			else if (shieldEffect != null)
			{
				Destroy(shieldEffect.gameObject);
				shieldEffect = null;
			}
		}

		#endregion

		#region Camp Mask

		public static bool GetCampMaskStatus(Camp mask, Camp camp)
		{
			return (mask & camp) != 0;
		}

		public static void SetCampMaskStatus(ref Camp mask, Camp camp, bool value)
		{
			if (value)
			{
				mask |= camp;
			}
			else
			{
				mask &= ~camp;
			}
		}

		#endregion
	}
}
