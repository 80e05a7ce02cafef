using System;
using System.Collections.Generic;
using UnityEngine;
using SYNONEX;

namespace EllaLor
{
	/// <summary>
	/// The scene side of one room: renders its blocks, things, towers, field items and units from
	/// the RoomModel and keeps them in lists and per-tile lookups for the game to query. Every
	/// object comes from the ObjectPool and goes back to it on DerenderRoom.
	/// </summary>
	public class RoomComponent : MonoBehaviour
	{
		public RoomModel roomData;
		public Vector3 topLeftPosition;

		[Header("Container")]
		public Transform thingContainer;

		[Header("Tower")]
		public NexusTower alphaNexusTower;
		public NexusTower bravoNexusTower;
		public Dictionary<MapNode, TowerComponent> towerGameObjectDictionary = new Dictionary<MapNode, TowerComponent>();

		[Header("Thing")]
		public List<GreenZoneComponent> greenZones = new List<GreenZoneComponent>();
		public List<GameObject> thingGameObjectList = new List<GameObject>();
		public Dictionary<MapNode, List<ThingComponent>> thingGameObjectDictionary = new Dictionary<MapNode, List<ThingComponent>>();

		[Header("Item")]
		public Dictionary<MapNode, List<FieldItem>> fieldItemDictionary = new Dictionary<MapNode, List<FieldItem>>();

		[Header("Unit")]
		public List<GameObject> unitGameObjectList = new List<GameObject>();

		[Header("Block")]
		public List<GameObject> blockGameObjectList = new List<GameObject>();

		private StageManager _sm;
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
		/// Trees, rocks and towers fall only in the play scene.
		/// </summary>
		PlayManager pm
		{
			get
			{
				return GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
			}
		}

		public void Init(RoomModel roomData)
		{
			this.roomData = roomData;
			this.topLeftPosition = roomData.topLeft;
		}

		#region Render

		/// <summary>
		/// Builds the room in layers: blocks, things, towers, field items, then units. Destroyed
		/// things, towers and items and dead units in the room data are left out. Units do not think
		/// until SetRoomUnitThink(true).
		/// </summary>
		public void RenderRoom(StageModel stageData)
		{
			RenderBlocks(stageData.theme);

			foreach (KeyValuePair<MapNode, List<ObjectProperty>> kvp in new List<KeyValuePair<MapNode, List<ObjectProperty>>>(roomData.thingOpDictionary))
			{
				foreach (ObjectProperty thingOp in new List<ObjectProperty>(kvp.Value))
				{
					if (!thingOp.isDestroyed)
					{
						RenderThing(kvp.Key, thingOp);
					}
				}
			}

			foreach (KeyValuePair<MapNode, ObjectProperty> kvp in new List<KeyValuePair<MapNode, ObjectProperty>>(roomData.towerOpDictionary))
			{
				if (!kvp.Value.isDestroyed)
				{
					RenderTower(kvp.Key, kvp.Value);
				}
			}

			foreach (KeyValuePair<MapNode, List<ObjectProperty>> kvp in new List<KeyValuePair<MapNode, List<ObjectProperty>>>(roomData.itemOpDictionary))
			{
				foreach (ObjectProperty itemOp in new List<ObjectProperty>(kvp.Value))
				{
					if (!itemOp.isDestroyed)
					{
						SpawnFieldItem(kvp.Key, itemOp);
					}
				}
			}

			foreach (KeyValuePair<MapNode, ObjectProperty> kvp in new List<KeyValuePair<MapNode, ObjectProperty>>(roomData.unitOpDictionary))
			{
				if (!kvp.Value.isDead)
				{
					RenderUnit(kvp.Key, kvp.Value);
				}
			}
		}

		/// <summary>
		/// One block per tile from the theme's block for its terrain code; holes get none.
		/// </summary>
		void RenderBlocks(StageTheme theme)
		{
			for (int y = 0; y < roomData.h; y++)
			{
				for (int x = 0; x < roomData.w; x++)
				{
					int terrainType = roomData.metaNode[x, y].terrainType;
					if (terrainType == (int)MapTerrainType.hole)
					{
						continue;
					}

					GameObject blockGameObject = ObjectPool.Spawn(PrefabManager.Instance.GetBlockPrefab(theme, terrainType));
					blockGameObject.transform.SetParent(transform);
					BlockComponent blockComponent = blockGameObject.GetComponent<BlockComponent>();
					// A tap finds its tile by a trigger on the block itself, on the "Terrain" layer (PlayInputManager).
					if (blockComponent.boxTrigger == null || blockComponent.boxTrigger.gameObject != blockGameObject)
					{
						blockComponent.boxTrigger = blockGameObject.AddComponent<BoxCollider>();
						blockComponent.boxTrigger.isTrigger = true;
					}
					blockGameObject.layer = LayerMask.NameToLayer("Terrain");
					blockComponent.InitBlock(roomData, new MapNode(x, y), (MapTerrainType)terrainType);
					blockGameObjectList.Add(blockGameObject);
				}
			}
		}

		void RenderThing(MapNode mapNode, ObjectProperty thingOp)
		{
			GameObject thingGameObject = ObjectPool.Spawn(PrefabManager.Instance.GetThingPrefab(thingOp.objectId));
			thingGameObject.transform.SetParent(thingContainer);

			ThingType thingType = string.IsNullOrEmpty(thingOp.objectType) ? ThingType.none : (ThingType)Enum.Parse(typeof(ThingType), thingOp.objectType);
			ThingComponent thingComponent;

			if (thingType == ThingType.tree)
			{
				TreeComponent treeComponent = thingGameObject.GetComponent<TreeComponent>();
				treeComponent.InitTree(roomData, mapNode, thingOp, this);
				thingComponent = treeComponent;
			}
			else if (thingType == ThingType.rock)
			{
				RockComponent rockComponent = thingGameObject.GetComponent<RockComponent>();
				rockComponent.InitRock(roomData, mapNode, thingOp, this);
				thingComponent = rockComponent;
			}
			else if (thingType == ThingType.pot)
			{
				PotComponent potComponent = thingGameObject.GetComponent<PotComponent>();
				potComponent.InitPot(roomData, mapNode, thingOp);
				thingComponent = potComponent;
			}
			else if (thingType == ThingType.chest)
			{
				ChestComponent chestComponent = thingGameObject.GetComponent<ChestComponent>();
				chestComponent.InitChest(roomData, mapNode, thingOp, thingOp.isLocked);
				thingComponent = chestComponent;
			}
			else if (thingType == ThingType.grass)
			{
				GrassComponent grassComponent = thingGameObject.GetComponent<GrassComponent>();
				grassComponent.InitGrass(roomData, mapNode, thingOp);
				thingComponent = grassComponent;
			}
			else if (thingType == ThingType.greenzone)
			{
				GreenZoneComponent greenZoneComponent = thingGameObject.GetComponent<GreenZoneComponent>();
				greenZoneComponent.InitGreenZone(roomData, mapNode, thingOp);
				greenZones.Add(greenZoneComponent);
				thingComponent = greenZoneComponent;
			}
			else if (thingType == ThingType.marker)
			{
				MarkerComponent markerComponent = thingGameObject.GetComponent<MarkerComponent>();
				markerComponent.InitMarker(roomData, mapNode, thingOp);
				thingComponent = markerComponent;
			}
			else if (thingType == ThingType.shrine)
			{
				ShrineComponent shrineComponent = thingGameObject.GetComponent<ShrineComponent>();
				shrineComponent.InitShrine(roomData, mapNode, thingOp);
				thingComponent = shrineComponent;
			}
			else if (thingType == ThingType.switcher)
			{
				SwitcherComponent switcherComponent = thingGameObject.GetComponent<SwitcherComponent>();
				switcherComponent.InitSwitcher(roomData, mapNode, thingOp);
				thingComponent = switcherComponent;
			}
			else if (thingType == ThingType.blocker)
			{
				BlockerComponent blockerComponent = thingGameObject.GetComponent<BlockerComponent>();
				blockerComponent.InitBlocker(roomData, mapNode, thingOp);
				thingComponent = blockerComponent;
			}
			else if (thingType == ThingType.moob)
			{
				MoobComponent moobComponent = thingGameObject.GetComponent<MoobComponent>();
				moobComponent.InitMoob(roomData, mapNode, thingOp);
				thingComponent = moobComponent;
			}
			else if (thingType == ThingType.trap)
			{
				TrapModel trapData = RepositoryManager.Instance.GetTrapData(thingOp.objectId);
				if (trapData.trapType == TrapType.arrowlauncher)
				{
					ArrowLauncherComponent arrowLauncherComponent = thingGameObject.GetComponent<ArrowLauncherComponent>();
					arrowLauncherComponent.InitArrowLauncher(roomData, trapData, mapNode, thingOp);
					thingComponent = arrowLauncherComponent;
				}
				else
				{
					ThornFloorComponent thornFloorComponent = thingGameObject.GetComponent<ThornFloorComponent>();
					thornFloorComponent.InitThornFloor(roomData, trapData, mapNode, thingOp);
					thingComponent = thornFloorComponent;
				}
			}
			else
			{
				thingComponent = thingGameObject.GetComponent<ThingComponent>();
				thingComponent.Init(roomData, mapNode, thingOp);
			}

			thingGameObjectList.Add(thingGameObject);
			PutThingGameObjectToDictionary(mapNode, thingComponent);
		}

		/// <summary>
		/// A nexus of camp_a becomes the alpha (own) nexus, any other the bravo (enemy) nexus.
		/// </summary>
		void RenderTower(MapNode mapNode, ObjectProperty towerOp)
		{
			GameObject towerGameObject = ObjectPool.Spawn(PrefabManager.Instance.GetTowerPrefab(towerOp.objectId));
			towerGameObject.transform.SetParent(transform);

			TowerModel towerData = RepositoryManager.Instance.GetTowerData(towerOp.objectId);
			TowerType towerType = (TowerType)Enum.Parse(typeof(TowerType), towerOp.objectType);
			TowerComponent towerComponent;

			if (towerType == TowerType.attack)
			{
				AttackTower attackTower = towerGameObject.GetComponent<AttackTower>();
				attackTower.InitAttackTower(roomData, towerData, mapNode, towerOp);
				towerComponent = attackTower;
			}
			else if (towerType == TowerType.nexus)
			{
				NexusTower nexusTower = towerGameObject.GetComponent<NexusTower>();
				nexusTower.InitNexusTower(roomData, towerData, mapNode, towerOp, this);
				if (nexusTower.camp == Camp.camp_a)
				{
					alphaNexusTower = nexusTower;
				}
				else
				{
					bravoNexusTower = nexusTower;
				}
				towerComponent = nexusTower;
			}
			else
			{
				towerComponent = towerGameObject.GetComponent<TowerComponent>();
				towerComponent.InitTower(roomData, towerData, mapNode, towerOp);
			}

			towerGameObjectDictionary[mapNode] = towerComponent;
		}

		void RenderUnit(MapNode mapNode, ObjectProperty unitOp)
		{
			UnitModel unitData = RepositoryManager.Instance.GetStageUnit(unitOp.objectId);

			// Direction 0 means unset in the map data.
			Direction direction = (int)unitOp.direction == 0 ? Direction.down : unitOp.direction;
			UnitThinker unitThinker = sm.um.MakeUnit(unitData, RepositoryManager.Instance.GetStageUnitStyle(unitData.unitId), roomData, mapNode, false, direction, unitOp, this);
			unitThinker.transform.SetParent(transform);
			unitGameObjectList.Add(unitThinker.gameObject);
		}

		void SpawnFieldItem(MapNode mapNode, ObjectProperty itemOp)
		{
			GameObject itemGameObject = ObjectPool.Spawn(PrefabManager.Instance.GetFieldItemPrefab(itemOp.objectId));
			itemGameObject.transform.SetParent(transform);

			FieldItem fieldItem = itemGameObject.GetComponent<FieldItem>();
			fieldItem.Init(roomData, mapNode, itemOp);

			if (!fieldItemDictionary.ContainsKey(mapNode))
			{
				fieldItemDictionary.Add(mapNode, new List<FieldItem>());
			}
			fieldItemDictionary[mapNode].Add(fieldItem);
		}

		/// <summary>
		/// Sends every rendered object back to the pool and empties the lookups.
		/// </summary>
		public void DerenderRoom()
		{
			SetRoomUnitThink(false);

			foreach (GameObject unitGameObject in unitGameObjectList)
			{
				ObjectPool.Recycle(unitGameObject);
			}
			unitGameObjectList.Clear();

			List<GameObject> thingGameObjects = new List<GameObject>(thingGameObjectList);
			foreach (List<ThingComponent> thingList in thingGameObjectDictionary.Values)
			{
				foreach (ThingComponent thingComponent in thingList)
				{
					if (!thingGameObjects.Contains(thingComponent.gameObject))
					{
						thingGameObjects.Add(thingComponent.gameObject);
					}
				}
			}
			foreach (GameObject thingGameObject in thingGameObjects)
			{
				ObjectPool.Recycle(thingGameObject);
			}
			thingGameObjectList.Clear();
			thingGameObjectDictionary.Clear();
			greenZones.Clear();

			foreach (TowerComponent towerComponent in towerGameObjectDictionary.Values)
			{
				ObjectPool.Recycle(towerComponent.gameObject);
			}
			towerGameObjectDictionary.Clear();
			alphaNexusTower = null;
			bravoNexusTower = null;

			foreach (List<FieldItem> fieldItems in fieldItemDictionary.Values)
			{
				foreach (FieldItem fieldItem in fieldItems)
				{
					ObjectPool.Recycle(fieldItem.gameObject);
				}
			}
			fieldItemDictionary.Clear();

			foreach (GameObject blockGameObject in blockGameObjectList)
			{
				ObjectPool.Recycle(blockGameObject);
			}
			blockGameObjectList.Clear();
		}

		#endregion

		#region Unit

		/// <summary>
		/// Starts or stops the think loop of every living unit in the room.
		/// </summary>
		public void SetRoomUnitThink(bool value)
		{
			foreach (GameObject unitGameObject in new List<GameObject>(unitGameObjectList))
			{
				UnitThinker unitThinker = unitGameObject.GetComponent<UnitThinker>();
				if (!unitThinker.unitHealth.dead)
				{
					unitThinker.SetPeriodicalThinkActive(value);
				}
			}
		}

		#endregion

		#region Thing

		public void PutThingGameObjectToDictionary(MapNode mapNode, ThingComponent thingComponent)
		{
			if (!thingGameObjectDictionary.ContainsKey(mapNode))
			{
				thingGameObjectDictionary.Add(mapNode, new List<ThingComponent>());
			}
			if (!thingGameObjectDictionary[mapNode].Contains(thingComponent))
			{
				thingGameObjectDictionary[mapNode].Add(thingComponent);
			}
		}

		/// <summary>
		/// Drops the thing from the tile. A thing that is then on no tile at all (gone, not moved)
		/// also leaves thingGameObjectList.
		/// </summary>
		public void RemoveThingGameObject(MapNode mapNode, ThingComponent thingComponent)
		{
			if (thingGameObjectDictionary.ContainsKey(mapNode))
			{
				thingGameObjectDictionary[mapNode].Remove(thingComponent);
			}

			foreach (List<ThingComponent> thingList in thingGameObjectDictionary.Values)
			{
				if (thingList.Contains(thingComponent))
				{
					return;
				}
			}
			thingGameObjectList.Remove(thingComponent.gameObject);
		}

		/// <summary>
		/// A copy, so a thing that breaks while the caller walks the list does not disturb it. Null
		/// when nothing was ever put on the tile.
		/// </summary>
		public List<ThingComponent> GetThingGameObjectListFromMapNode(MapNode mapNode)
		{
			if (!thingGameObjectDictionary.ContainsKey(mapNode))
			{
				return null;
			}
			return new List<ThingComponent>(thingGameObjectDictionary[mapNode]);
		}

		public TombstoneComponent GetTombstoneComponent(string unitId)
		{
			foreach (List<ThingComponent> thingList in thingGameObjectDictionary.Values)
			{
				foreach (ThingComponent thingComponent in thingList)
				{
					TombstoneComponent tombstoneComponent = thingComponent as TombstoneComponent;
					if (tombstoneComponent != null && tombstoneComponent.unitId == unitId)
					{
						return tombstoneComponent;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A fallen tree gives the "+1 SP" it shows and counts towards the goal.
		/// </summary>
		public void OnTreeFall(TreeComponent treeComponent)
		{
			AddSpAndUpdateGoal(1);
		}

		public void OnRockBreak(RockComponent rockComponent)
		{
			AddSpAndUpdateGoal(1);
		}

		void AddSpAndUpdateGoal(int sp)
		{
			PlayManager playManager = pm;
			playManager.AddSp(sp);
			playManager.uim.UpdateSpUI(playManager.maxSp, playManager.currentSp);
			UpdateGoalStatus();
		}

		void UpdateGoalStatus()
		{
			pm.pum.goalStatus.UpdateGoalStatus(roomData);
		}

		#endregion

		#region Tower

		public TowerComponent GetTowerGameObjectFromMapNode(MapNode mapNode)
		{
			if (!towerGameObjectDictionary.ContainsKey(mapNode))
			{
				return null;
			}
			return towerGameObjectDictionary[mapNode];
		}

		public void RemoveTowerGameObject(MapNode mapNode, TowerComponent towerComponent)
		{
			if (towerGameObjectDictionary.ContainsKey(mapNode) && towerGameObjectDictionary[mapNode] == towerComponent)
			{
				towerGameObjectDictionary.Remove(mapNode);
			}
			UpdateGoalStatus();
		}

		/// <summary>
		/// The enemy nexus falling clears the stage; the own nexus falling loses it.
		/// </summary>
		public void OnTowerDead(TowerComponent towerComponent, UnitThinker fromUnitThinker)
		{
			UpdateGoalStatus();

			if (towerComponent == bravoNexusTower)
			{
				pm.StageClearSuccess();
			}
			else if (towerComponent == alphaNexusTower)
			{
				pm.StageClearFailure();
			}
		}

		#endregion

		#region Item

		/// <summary>
		/// Adds an item dropped during play (from a tree, rock, pot, chest or enemy) to the room
		/// data and the scene.
		/// </summary>
		public void AddFieldItemDynamically(string itemId, ObjectProperty op, MapNode mapNode)
		{
			op.objectId = itemId;
			roomData.itemOpList.Add(op);
			roomData.SetItemOpToDictionary(mapNode, op);
			SpawnFieldItem(mapNode, op);
		}

		/// <summary>
		/// Takes every item lying on the tile: each is marked destroyed in the room data and its
		/// object goes back to the pool. Returns their object properties (empty when none).
		/// </summary>
		public List<ObjectProperty> TakeFieldItems(MapNode mapNode)
		{
			List<ObjectProperty> takenItemOps = new List<ObjectProperty>();
			if (!fieldItemDictionary.ContainsKey(mapNode))
			{
				return takenItemOps;
			}

			foreach (FieldItem fieldItem in fieldItemDictionary[mapNode])
			{
				fieldItem.itemOp.isDestroyed = true;
				takenItemOps.Add(fieldItem.itemOp);
				ObjectPool.Recycle(fieldItem.gameObject);
			}
			fieldItemDictionary.Remove(mapNode);

			return takenItemOps;
		}

		#endregion
	}
}
