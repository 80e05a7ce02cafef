/*
 * Builds one playable room for a stage and answers grid and position queries about it. MakeStage
 * loads the stage model, seeds the shared generator, loads the room's map metadata, then scatters
 * enemies, a boss, things and items onto eligible cells by random draws before instantiating a
 * RoomComponent under roomContainer. The resulting RoomModel becomes currentRoomData, which the
 * pathfinding members read: InitPathFinding builds two parallel Node grids on it, and the
 * neighbour and lookup methods index into them. Cell (x, y) maps to world space with x to the
 * right and y running toward negative z from the room's topLeft. GetRewardMax totals reward
 * figures from the same repository sets, and the gizmos draw the current room's cell flags.
 */
using System.Collections.Generic;
using UnityEngine;
using SYNONEX;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;
using Pathfinding;

namespace EllaLor
{
	public class StageManager : MonoBehaviour
	{
		/// <summary>
		/// Resolved lazily by tag on first access and cached; Unity's overloaded null test also
		/// makes it look the component up again after the cached one is destroyed.
		/// </summary>
		UnitManager _um;
		public UnitManager um
		{
			get
			{
				if (_um == null)
				{
					_um = GameObject.FindGameObjectWithTag("UnitManager").GetComponent<UnitManager>();
				}
				return _um;
			}
		}

		CameraController _cc;
		public CameraController cc
		{
			get
			{
				if (_cc == null)
				{
					_cc = GameObject.FindGameObjectWithTag("CameraController").GetComponent<CameraController>();
				}
				return _cc;
			}
		}

		/// <summary>
		/// Looked up on this same GameObject rather than by tag.
		/// </summary>
		Pathfinding.Pathfinding _pf;
		public Pathfinding.Pathfinding pf
		{
			get
			{
				if (_pf == null)
				{
					_pf = gameObject.GetComponent<Pathfinding.Pathfinding>();
				}
				return _pf;
			}
		}

		/// <summary>
		/// Every placement draw here advances GameManager's shared generator, which MakeStageData
		/// seeds per stage, so adding, removing or reordering draws changes the layout a given seed
		/// produces.
		/// </summary>
		System.Random prng
		{
			get
			{
				return GameManager.Instance.prng;
			}
		}

		[Header("Gizmo Options")]
		public bool displayNodeGizmos;
		public bool displayPathFindingGizmosA;
		public bool displayPathFindingGizmosB;
		public bool enemyMaskGizmos;
		public bool displayItemGizmos;

		[Header("Stage")]
		public StageModel currentStage;

		[Header("Room")]
		public int currentRoomId;
		public RoomModel currentRoomData;
		public RoomComponent currentRoomComponent;

		public Transform roomContainer;
		public RoomComponent roomPrefab;
		public Vector2 gridWorldSize;
		public float nodeRadius = 0.5f;
		float nodeDiameter;
		int gridSizeX, gridSizeY;

		/// <summary>
		/// The camera bounds are set from the new room before it is stored as currentRoomData.
		/// </summary>
		public void SetCurrentRoom(RoomModel roomData)
		{
			if (cc != null)
			{
				cc.SetCameraBounds(roomData);
			}

			currentRoomData = roomData;
		}

		/// <summary>
		/// Shuts the old room down before building a new one: unit thinking is switched off, the
		/// path search and its request queue are cleared, and the old room is derendered, then the
		/// stage model is loaded, populated and instantiated.
		/// </summary>
		public StageModel MakeStage(StageType stageType, int stageId, int roomId, bool makeIngameData = true)
		{
			if (currentRoomComponent != null)
			{
				currentRoomComponent.SetRoomUnitThink(false);
			}
			pf.StopFindPath();
			PathRequestManager.ClearPathRequestQueue();
			DerenderRooms(currentRoomId);
			// For a stage type other than these two, currentStage keeps its previous value and
			// that stage is rebuilt.
			if (stageType == StageType.campaign)
			{
				currentStage = RepositoryManager.Instance.GetCampaignStageData(
					GameManager.Instance.currentCampaign.campaignId, stageId);
			}
			else if (stageType == StageType.decoration)
			{
				currentStage = RepositoryManager.Instance.GetDecorationStageData(stageId);
			}

			MakeStageData(currentStage, roomId, makeIngameData);

			MakeStage();

			return currentStage;
		}

		/// <summary>
		/// Seeds the shared generator, loads the room metadata into a new RoomModel, makes it
		/// current, and then optionally fills it with units, things and items in that order.
		/// </summary>
		private void MakeStageData(StageModel stageData, int roomId, bool makeIngameData = true)
		{
			// With useRandomSeed the seed is the current time as text; otherwise the stored seed
			// is reused, so the same seed and stageId give the same prng draws.
			if (GameManager.Instance.useRandomSeed)
			{
				GameManager.Instance.currentSeed = System.DateTime.Now.ToString();
			}
			GameManager.Instance.InitRandomGenerator(GameManager.Instance.currentSeed, stageData.stageId);

			// These defaults are always overwritten from the repository room record, so sg reaches
			// GetNewRoom as specific.
			int newRoomSizeWidth = -1;
			int newRoomSizeHeight = -1;
			StageGenerate sg = StageGenerate.random;

			currentRoomId = roomId;
			RoomModel m = RepositoryManager.Instance.GetRoom(currentRoomId);
			newRoomSizeWidth = m.roomSizeWidth;
			newRoomSizeHeight = m.roomSizeHeight;
			sg = StageGenerate.specific;

			RoomModel newRoom = GetNewRoom(stageData, currentRoomId,
									newRoomSizeWidth, newRoomSizeHeight, sg);
			stageData.roomId = newRoom.roomId;
			// Enemy count scales with room size, e.g. unitCount 2 in a room of size 3 by 2 asks
			// for 12 enemies.
			newRoom.enemyCount = stageData.unitCount * newRoom.roomSizeWidth * newRoom.roomSizeHeight;
			SetCurrentRoom(newRoom);

			// With makeIngameData false only the map metadata is loaded. The passes run in order:
			// units, then things, then items, and each later pass skips cells that earlier passes
			// occupied.
			if (makeIngameData)
			{
				ProcessUnitData(stageData, ref newRoom);
				ThingSetModel thingSet = RepositoryManager.Instance.GetThingSet(stageData.thingSetId);
				if (thingSet != null && thingSet.thingSetRecords != null)
				{
					foreach (ThingSetRecord record in thingSet.thingSetRecords)
					{
						SetThingSpawnPositionAndData(record.thingId, record.count, stageData, ref newRoom);
					}
				}
				ItemSetModel itemSet = RepositoryManager.Instance.GetItemSet(stageData.itemSetId);
				if (itemSet != null && itemSet.itemSetRecords != null)
				{
					foreach (ItemSetRecord record in itemSet.itemSetRecords)
					{
						SetItemSpawnPositionAndData(record.itemId, record.count, stageData, ref newRoom);
					}
				}
			}
		}

		/// <summary>
		/// Places up to itemPerRoomUnit times the room size in items on random free soil or grass
		/// cells. Every draw counts toward a cap of twice that target, so a crowded room can end up
		/// with fewer items.
		/// </summary>
		private void SetItemSpawnPositionAndData(string itemId, int itemPerRoomUnit, StageModel stageData,
												ref RoomModel roomData)
		{
			int countOfItemInRoom = itemPerRoomUnit * roomData.roomSizeWidth * roomData.roomSizeHeight;

			int spawnCounter = 0;

			int protectAnomaly = 0;
			while (spawnCounter < countOfItemInRoom && protectAnomaly < countOfItemInRoom * 2)
			{
				protectAnomaly++;
				int randomX = prng.Next(0, roomData.w);
				int randomY = prng.Next(0, roomData.h);

				// Draws landing on other terrain fall through without placing anything but still
				// use up an attempt.
				if (roomData.metaNode[randomX, randomY].terrainType == (int)TileType.soilSmall ||
					roomData.metaNode[randomX, randomY].terrainType == (int)TileType.soilBig ||
					roomData.metaNode[randomX, randomY].terrainType == (int)TileType.grassSmall ||
					roomData.metaNode[randomX, randomY].terrainType == (int)TileType.grassBig)
				{
					if (roomData.metaNode[randomX, randomY].isPossiblePutUnit == false)
					{
						continue;
					}
					if (roomData.GetUnitOpFromMapNode(new MapNode(randomX, randomY)) != null)
					{
						continue;
					}
					MapNode mn = new MapNode(randomX, randomY);
					List<ObjectProperty> ops1 = roomData.GetThingOpListFromMapNode(mn);
					ObjectProperty ops2 = roomData.GetTowerOpFromMapNode(mn);
					// A cell with any thing list or a tower is rejected, so items never share a
					// cell with things.
					if (ops1 == null && ops2 == null)
					{
						ItemModel itemModel = RepositoryManager.Instance.GetItemData(itemId);
						ObjectProperty op = new ObjectProperty();
						op.objectId = itemId;
						op.objectType = itemModel.itemType.ToString();

						// Quantity is stage level divided by the divider, clamped to at least 1
						// and at most unitUpgradeMaxLevel over the same divider. At level 12 a
						// coin gets 12 if the maximum allows, and any other item gets 2.
						int divider = -1;
						if (itemId.Equals("coin"))
						{
							divider = 1;
						}
						else
						{
							divider = 5;
						}

						int maxValue = RepositoryManager.unitUpgradeMaxLevel / divider;
						int quantity = Mathf.Clamp(stageData.level / divider, 1, maxValue);
						op.quantity = quantity;
						// The item goes into both the flat list and the per-cell dictionary that
						// the cell lookups read.
						roomData.itemOpList.Add(op);
						roomData.SetItemOpToDictionary(mn, op);

						spawnCounter++;
					}
					else
					{
						continue;
					}
				}
			}
		}

		/// <summary>
		/// Places up to thingPerRoomUnit times the room size in things on free soil cells, with the
		/// same attempt cap as items, and fills in per-type data such as ore contents.
		/// </summary>
		private void SetThingSpawnPositionAndData(string thingId, int thingPerRoomUnit, StageModel stageData,
												ref RoomModel roomData)
		{
			int countOfThingInRoom = thingPerRoomUnit * roomData.roomSizeWidth * roomData.roomSizeHeight;
			int spawnCounter = 0;
			int stageLevel = stageData.level;
			float lwrInc = (stageLevel - 1) * (5f / 29f);   // 0 from 1 to 5 from 30 level
			// Each rate is 200 halved once per level step still missing, with the exponent clamped
			// to 0..4. At level 1 the rates are stone 200, copper 100, iron 50, obsidian 25,
			// diamond 12 (sum 387); at level 30 every rate is 200.
			int RateStone = (int)(200f * (1.0f / Mathf.Pow(2f, Mathf.Clamp(0f - lwrInc, 0f, 4f))));
			int RateCopper = (int)(200f * (1.0f / Mathf.Pow(2f, Mathf.Clamp(1f - lwrInc, 0f, 4f))));
			int RateIron = (int)(200f * (1.0f / Mathf.Pow(2f, Mathf.Clamp(2f - lwrInc, 0f, 4f))));
			int RateObsidian = (int)(200f * (1.0f / Mathf.Pow(2f, Mathf.Clamp(3f - lwrInc, 0f, 4f))));
			int RateDiamond = (int)(200f * (1.0f / Mathf.Pow(2f, Mathf.Clamp(4f - lwrInc, 0f, 4f))));

			int sumRateValue = RateStone + RateCopper + RateIron + RateObsidian + RateDiamond;
			int protectAnomaly = 0;
			while (spawnCounter < countOfThingInRoom && protectAnomaly < countOfThingInRoom * 2)
			{
				protectAnomaly++;
				int randomX = prng.Next(0, roomData.w);
				int randomY = prng.Next(0, roomData.h);

				// Things only go on soil tiles, a narrower set than items, which also accept
				// grass.
				if (roomData.metaNode[randomX, randomY].terrainType == (int)TileType.soilSmall ||
					roomData.metaNode[randomX, randomY].terrainType == (int)TileType.soilBig)
				{
					if (roomData.metaNode[randomX, randomY].isPossiblePutUnit == false)
					{
						continue;
					}
					if (roomData.GetUnitOpFromMapNode(new MapNode(randomX, randomY)) != null)
					{
						continue;
					}
					MapNode mn = new MapNode(randomX, randomY);
					List<ObjectProperty> ops1 = roomData.GetThingOpListFromMapNode(mn);
					ObjectProperty ops2 = roomData.GetTowerOpFromMapNode(mn);
					if (ops1 == null && ops2 == null)
					{
						ThingModel thingModel = RepositoryManager.Instance.GetThingData(thingId);
						ObjectProperty op = new ObjectProperty();
						op.objectId = thingId;
						op.objectType = thingModel.thingType.ToString();
						op.isObstacle = thingModel.isObstacle;
						// The generic ids thing_grass and thing_tree become theme-specific ids;
						// trees and rocks carry contents, life -1 and exp equal to the stage
						// level.
						if (thingId.Equals("thing_flower"))
						{
							op.direction = Direction.random;
						}
						else if (thingModel.thingType == ThingType.grass)
						{
							if (thingId.Equals("thing_grass"))
							{
								op.objectId = "thing_grass_" + stageData.theme.ToString();
							}
							op.direction = Direction.random;
						}
						else if (thingModel.thingType == ThingType.tree)
						{
							if (thingId.Equals("thing_tree"))
							{
								op.objectId = "thing_tree_" + stageData.theme.ToString();
							}
							op.direction = Direction.random;
							op.contents = "lumber";
							op.life = -1;
							op.exp = stageData.level;
						}
						else if (thingModel.thingType == ThingType.rock)
						{
							op.direction = Direction.random;
							if (thingId.Equals("thing_rock_stone"))
							{
								op.contents = "ore_stone";
							}
							else if (thingId.Equals("thing_rock_copper"))
							{
								op.contents = "ore_copper";
							}
							else if (thingId.Equals("thing_rock_iron"))
							{
								op.contents = "ore_iron";
							}
							else if (thingId.Equals("thing_rock_obsidian"))
							{
								op.contents = "ore_obsidian";
							}
							else if (thingId.Equals("thing_rock_diamond"))
							{
								op.contents = "ore_diamond";
							}
							else if (thingId.Equals("thing_rock"))
							{
								// Drawn from UnityEngine.Random rather than prng. The rarest ore
								// is tested first against cumulative sums: at level 1, values
								// below 12 give diamond, below 37 obsidian, below 87 iron, below
								// 187 copper, and the rest, up to 386, give stone.
								int rand = UnityEngine.Random.Range(0, sumRateValue);
								if (rand < RateDiamond)
								{
									op.objectId = "thing_rock_diamond";
									op.contents = "ore_diamond";
								}
								else if (rand < RateDiamond + RateObsidian)
								{
									op.objectId = "thing_rock_obsidian";
									op.contents = "ore_obsidian";
								}
								else if (rand < RateDiamond + RateObsidian + RateIron)
								{
									op.objectId = "thing_rock_iron";
									op.contents = "ore_iron";
								}
								else if (rand < RateDiamond + RateObsidian + RateIron + RateCopper)
								{
									op.objectId = "thing_rock_copper";
									op.contents = "ore_copper";
								}
								else if (rand < RateDiamond + RateObsidian + RateIron + RateCopper + RateStone)
								{
									op.objectId = "thing_rock_stone";
									op.contents = "ore_stone";
								}
							}
							op.life = -1;
							op.exp = stageData.level;
						}
						roomData.thingOpList.Add(op);
						roomData.SetThingOpToDictionary(mn, op);

						spawnCounter++;
					}
					else
					{
						continue;
					}
				}
			}
		}

		/// <summary>
		/// Adds random enemies until the unit dictionary reaches the layout units plus enemyCount,
		/// then adds the unit set's boss on its marker.
		/// </summary>
		private void ProcessUnitData(StageModel stageData, ref RoomModel roomData)
		{
			int staticUnitCount = roomData.unitPosition.Count;
			// The count includes units already placed from the layout. protectAnomaly caps the
			// draws, so a room with fewer eligible free cells than staticUnitCount plus enemyCount
			// ends with as many enemies as fit instead of looping forever.
			int protectAnomaly = 0;
			while (roomData.unitOpDictionary.Count <
					staticUnitCount + roomData.enemyCount &&
					protectAnomaly++ < roomData.w * roomData.h * (staticUnitCount + roomData.enemyCount))
			{
				int randomX = prng.Next(0, roomData.w);
				int randomY = prng.Next(0, roomData.h);
				MapNode mn = new MapNode(randomX, randomY);

				// Skips cells already holding a layout unit or an enemy placed earlier in this
				// loop.
				if (roomData.unitPosition.Contains(mn)) continue;

				// A cell must allow both unit placement and entrance placement; the enemy mask
				// gizmo shows the same test.
				if (!roomData.metaNode[randomX, randomY].isPossiblePutUnit) continue;
				if (!roomData.metaNode[randomX, randomY].isPossiblePutUnitEntrance) continue;

				// Non-obstacle things do not block a cell. Only things already in the loaded room
				// data can be found here, because the thing pass runs after this one.
				List<ObjectProperty> profs = roomData.GetThingOpListFromMapNode(mn);
				if (profs != null)
				{
					bool hasObstacle = false;
					if (profs != null)
					{
						foreach (ObjectProperty p in profs)
						{
							if (p.isObstacle)
							{
								hasObstacle = true;
								break;
							}
						}
					}
					if (hasObstacle) continue;
				}
				ObjectProperty op2 = roomData.GetTowerOpFromMapNode(mn);
				if (op2 != null) continue;

				// Picks an enemy by a weighted range value from currentStage, which is the
				// stageData that MakeStage passes in; a null result ends the whole loop.
				int randUnitId = prng.Next(0, currentStage.maxStageUnitRangeValue);
				StageUnitSet unitIdAndValues = currentStage.GetEnemyIdUsingRangeValue(randUnitId);
				if (unitIdAndValues == null)
				{
					break;
				}

				ObjectProperty op = new ObjectProperty();
				UnitModel unitModel = RepositoryManager.Instance.stageUnitDictionary[unitIdAndValues.unitId];
				UnitReward unitReward = um.GetUnitReward(unitIdAndValues.unitId, unitIdAndValues.unitLevel);

				op.objectId = unitIdAndValues.unitId;
				op.level = unitIdAndValues.unitLevel;
				op.objectType = unitModel.unitType.ToString();
				op.life = -1;
				// Every enemy and the boss spawned here join camp_b.
				op.camp = "camp_b";

				if (unitReward != null)
				{
					op.contents = unitReward.itemId;
					op.quantity = unitReward.quantity;
				}

				op.exp = unitIdAndValues.unitLevel;

				roomData.unitPosition.Add(mn);
				roomData.unitOpList.Add(op);

				roomData.SetUnitOpToDictionary(mn, op);
			}

			// The boss is added outside the counted loop, so it comes in addition to enemyCount;
			// its level, reward lookup and exp all use the unit set level plus 5.
			UnitSetModel unitsetData = RepositoryManager.Instance.GetUnitSet(stageData.unitSetId);
			if (unitsetData != null && unitsetData.boss != null &&
				unitsetData.boss.unitId != null)
			{
				MapNode bossPoint = roomData.GetMarker("boss");
				// A missing boss marker is reported as -1,-1 and is only logged; the boss is still
				// registered at that node.
				if (bossPoint == new MapNode(-1, -1))
				{
					Debug.Log("this stage do not have boss marker so boss unit will spawned wrong position (or occur exception)");
				}
				UnitModel unitModel = RepositoryManager.Instance.stageUnitDictionary[unitsetData.boss.unitId];
				UnitReward unitReward = um.GetUnitReward(unitsetData.boss.unitId, unitsetData.level + 5);

				ObjectProperty opBoss = new ObjectProperty();
				opBoss.objectId = unitsetData.boss.unitId;
				opBoss.level = unitsetData.level + 5;
				opBoss.objectType = unitModel.unitType.ToString();
				opBoss.life = -1;
				opBoss.camp = "camp_b";
				if (unitReward != null)
				{
					opBoss.contents = unitReward.itemId;
					opBoss.quantity = unitReward.quantity;
				}
				opBoss.exp = unitsetData.level + 5;

				roomData.unitPosition.Add(bossPoint);
				roomData.unitOpList.Add(opBoss);

				roomData.SetUnitOpToDictionary(bossPoint, opBoss);
			}
		}

		/// <summary>
		/// Creates a RoomModel at room position 0,0 and fills its cell metadata from the text asset
		/// stored for roomId in the repository's specific map table.
		/// </summary>
		private RoomModel GetNewRoom(StageModel stageData, int roomId,
									int newRoomSizeWidth, int newRoomSizeHeight, StageGenerate sg)
		{
			int tempX = 0;
			int tempY = 0;

			RoomModel newRoom = new RoomModel(roomId, newRoomSizeWidth, newRoomSizeHeight);
			newRoom.SetRoomPosition(tempX, tempY);

			TextAsset textFile = RepositoryManager.Instance.specificMapDictionary[roomId];
			RepositoryManager.Instance.SetMetaDataToRoomData(newRoom, textFile);

			return newRoom;
		}

		/// <summary>
		/// Unity's Destroy takes effect at the end of the frame, so the old room objects briefly
		/// exist alongside the new one.
		/// </summary>
		private void MakeStage()
		{
			DestroyChildGameObject(roomContainer);

			currentRoomComponent = MakeRoom(currentRoomData);
		}

		/// <summary>
		/// The component is initialised with its data before being parented and named room_
		/// followed by the room id.
		/// </summary>
		RoomComponent MakeRoom(RoomModel roomData)
		{

			RoomComponent newRoom = Instantiate(roomPrefab);
			newRoom.Init(roomData);
			newRoom.GetComponent<Transform>().SetParent(roomContainer);
			newRoom.name = "room_" + roomData.roomId.ToString();

			return newRoom;
		}

		/* path finding */

		public Node[,] grid
		{
			// Read from currentRoomData on each access, so a new room exposes its own grids once
			// InitPathFinding has built them.
			get
			{
				return currentRoomData.grid;
			}
		}

		public Node[,] gridForReachability
		{
			get
			{
				return currentRoomData.gridForReachability;
			}
		}

		/// <summary>
		/// Cell count of the current grid, e.g. 20 by 15 gives 300.
		/// </summary>
		public int MaxSize
		{
			get
			{
				return gridSizeX * gridSizeY;
			}
		}
		/// <summary>
		/// One node per cell, so the world size equals the cell counts. The sizes come from
		/// roomData, while CreatePathFindingGrid fills currentRoomData, so the two match only when
		/// roomData is the current room.
		/// </summary>
		public void InitPathFinding(RoomModel roomData)
		{
			gridWorldSize.x = roomData.w;
			gridWorldSize.y = roomData.h;
			nodeDiameter = nodeRadius * 2;
			gridSizeX = roomData.w;
			gridSizeY = roomData.h;
			CreatePathFindingGrid();
		}

		/// <summary>
		/// Builds two separate Node instances per cell with the same walkability, so state kept on
		/// nodes of one grid does not show on the other. Each node sits at its cell centre at
		/// height 0: with topLeft (-10, 0, 5), cell (2, 3) is at (-7.5, 0, 1.5).
		/// </summary>
		void CreatePathFindingGrid()
		{
			currentRoomData.grid = new Node[gridSizeX, gridSizeY];
			currentRoomData.gridForReachability = new Node[gridSizeX, gridSizeY];
			Vector3 topLeft = currentRoomData.topLeft;

			for (int y = 0; y < gridSizeY; y++)
			{
				for (int x = 0; x < gridSizeX; x++)
				{
					Vector3 worldPoint = new Vector3(topLeft.x + x + 0.5f, 0,
													topLeft.z - y - 0.5f);
					bool walkable = currentRoomData.metaNode[x, y].isStandable;
					grid[x, y] = new Node(walkable, worldPoint, x, y);
					gridForReachability[x, y] = new Node(walkable, worldPoint, x, y);
				}
			}
		}

		/// <summary>
		/// Returns only the four orthogonal neighbours, because centre and diagonal offsets have
		/// equal absolute values; edge cells get three and corners two. Walkability is not filtered
		/// here.
		/// </summary>
		public List<Node> GetNeighbours(Node node)
		{
			List<Node> neighbours = new List<Node>();

			for (int x = -1; x <= 1; x++)
			{
				for (int y = -1; y <= 1; y++)
				{
					if (x == 0 && y == 0 || Mathf.Abs(x) == Mathf.Abs(y))
						continue;

					int checkX;
					int checkY;

					checkX = node.gridX + x;
					checkY = node.gridY + y;

					if (checkX >= 0 && checkX < gridSizeX && checkY >= 0 && checkY < gridSizeY)
					{
						neighbours.Add(grid[checkX, checkY]);
					}
				}
			}

			return neighbours;
		}

		/// <summary>
		/// Same four-way rule as GetNeighbours, but returns nodes from the reachability grid.
		/// </summary>
		public List<Node> GetNeighboursForReachability(Node node)
		{
			List<Node> neighbours = new List<Node>();

			for (int x = -1; x <= 1; x++)
			{
				for (int y = -1; y <= 1; y++)
				{
					if (x == 0 && y == 0 || Mathf.Abs(x) == Mathf.Abs(y))
						continue;

					int checkX;
					int checkY;

					checkX = node.gridX + x;
					checkY = node.gridY + y;

					if (checkX >= 0 && checkX < gridSizeX && checkY >= 0 && checkY < gridSizeY)
					{
						neighbours.Add(gridForReachability[checkX, checkY]);
					}
				}
			}

			return neighbours;
		}

		/// <summary>
		/// No bounds check: a MapNode outside the grid throws an index exception.
		/// </summary>
		public Node NodeFromMapNode(MapNode mapNode)
		{
			return grid[mapNode.x, mapNode.y];
		}
		public Node NodeFromMapNodeForReachability(MapNode mapNode)
		{
			return gridForReachability[mapNode.x, mapNode.y];
		}

		/// <summary>
		/// Works on any room passed in. Out-of-range cells are logged with the clue and give
		/// Vector3.one. Height is -3 plus a third of the cell's walk height, or its flight height
		/// when floating: a walk height of 6 gives -1.
		/// </summary>
		public Vector3 GetPositionFromMapNode(RoomModel roomData, MapNode mapNode, string clue = "empty", bool isFloating = false)
		{
			Vector3 topLeft = roomData.topLeft;
			if (mapNode.x < 0 || mapNode.x >= roomData.w || mapNode.y < 0 || mapNode.y >= roomData.h)
			{
				Debug.Log("roomData's index do not have mapNode position : " + clue);
				return Vector3.one;
			}
			float positionOffset = -3f + roomData.metaNode[mapNode.x, mapNode.y].walkHeight / 3f;
			if (isFloating)
			{
				positionOffset = -3f + roomData.metaNode[mapNode.x, mapNode.y].flightHeight / 3f;
			}
			return new Vector3(topLeft.x + mapNode.x + 0.5f, positionOffset,
							topLeft.z - mapNode.y - 0.5f);
		}

		/// <summary>
		/// Children are collected into a list before any is destroyed.
		/// </summary>
		public void DestroyChildGameObject(Transform parent)
		{
			List<GameObject> childs = new List<GameObject>();
			foreach (Transform child in parent)
			{
				childs.Add(child.gameObject);
			}
			childs.ForEach(child => Destroy(child));
		}

		/// <summary>
		/// Editor-only drawing of the current room, with one section per enabled toggle.
		/// </summary>
		void OnDrawGizmos()
		{
			#region DisplayNodeGizmos
			if (displayNodeGizmos)
			{
				RoomComponent roomComponent = currentRoomComponent;
				Vector3 topLeftPosition = roomComponent.topLeftPosition;

				for (int y = 0; y < roomComponent.roomData.metaNode.GetLength(1); y++)
				{
					for (int x = 0; x < roomComponent.roomData.metaNode.GetLength(0); x++)
					{
						int tileType = roomComponent.roomData.metaNode[x, y].terrainType;

						Vector3 cubePosition = topLeftPosition +
							new Vector3(x, 0, -y) +
							new Vector3(0.5f, 0, -0.5f);
						// Terrain types up to flowerShort are drawn blue and all others red.
						Gizmos.color = tileType <= (int)TileType.flowerShort ?
										Color.blue : Color.red;
						Gizmos.DrawCube(cubePosition,
							Vector3.one * 0.8f);
					}
				}
			}
			#endregion
			#region DispalyPathfindingGizmosA
			if (displayPathFindingGizmosA)
			{
				Vector3 topLeft = currentRoomData.topLeft;

				Color walkableColor = new Color(0, 0, 255, 0.5f);
				Color nonWalkableColor = new Color(255, 0, 0, 0.5f);

				if (currentRoomData.metaNode != null)
				{
					for (int y = 0; y < currentRoomData.metaNode.GetLength(1); y++)
					{
						for (int x = 0; x < currentRoomData.metaNode.GetLength(0); x++)
						{
							bool isStandable = currentRoomData.metaNode[x, y].isStandable;
							// Cubes follow terrain height: a third of terrainHeight minus 3.15.
							// Section A is shifted a quarter cell left and B a quarter cell right,
							// so both can show in one cell.
							float positionOffset = currentRoomData.metaNode[x, y].terrainHeight / 3f;

							Vector3 cubePosition = topLeft +
								new Vector3(x, positionOffset - 3.25f + 0.1f, -y) +
								new Vector3(0.5f, 0, -0.5f);
							Gizmos.color = isStandable ? walkableColor : nonWalkableColor;
							Gizmos.DrawCube(cubePosition + new Vector3(-0.25f, 0, -0.25f),
											Vector3.one * 0.5f);
						}
					}
				}
			}
			#endregion
			#region DispalyPathfindingGizmosB
			if (displayPathFindingGizmosB)
			{
				Vector3 topLeft = currentRoomData.topLeft;
				Color walkableColor = new Color(0, 0, 255, 0.5f);
				Color nonWalkableColor = new Color(255, 0, 0, 0.5f);

				if (currentRoomData.grid != null)
				{
					for (int y = 0; y < currentRoomData.grid.GetLength(1); y++)
					{
						for (int x = 0; x < currentRoomData.grid.GetLength(0); x++)
						{
							// Unlike section A, walkability is read from the pathfinding grid's
							// nodes rather than from the metadata.
							bool isStandable = currentRoomData.grid[x, y].isStandable;
							float positionOffset = currentRoomData.metaNode[x, y].terrainHeight / 3f;

							Vector3 cubePosition = topLeft +
								new Vector3(x, positionOffset - 3.25f + 0.1f, -y) +
								new Vector3(0.5f, 0, -0.5f);
							Gizmos.color = isStandable ? walkableColor : nonWalkableColor;
							Gizmos.DrawCube(cubePosition + new Vector3(0.25f, 0, -0.25f),
											Vector3.one * 0.5f);
						}
					}
				}
			}
			#endregion
			#region DispalyItemGizmos
			if (displayItemGizmos)
			{
				Vector3 topLeft = currentRoomData.topLeft;
				Color isExistItemTrueColor = new Color(255, 0, 0, 0.5f);
				Color isExistItemFalseColor = new Color(0, 0, 255, 0.5f);

				if (currentRoomData.grid != null)
				{
					for (int y = 0; y < currentRoomData.grid.GetLength(1); y++)
					{
						for (int x = 0; x < currentRoomData.grid.GetLength(0); x++)
						{
							bool exist = false;
							List<ObjectProperty> itemOpList = currentRoomData.GetItemOpListFromMapNode(
								new MapNode(x, y));
							// A cell is red only if at least one of its items is not destroyed.
							if (itemOpList != null && itemOpList.Count > 0)
							{
								int c = 0;
								foreach (var o in itemOpList)
								{
									if (!o.isDestroyed)
									{
										c++;
									}
								}
								if (c > 0)
								{
									exist = true;
								}
							}
							float positionOffset = currentRoomData.metaNode[x, y].terrainHeight / 3f;

							Vector3 cubePosition = topLeft +
								new Vector3(x, positionOffset - 3.25f + 0.1f, -y) +
								new Vector3(0.5f, 0, -0.5f);
							Gizmos.color = exist ? isExistItemTrueColor : isExistItemFalseColor;
							Gizmos.DrawCube(cubePosition + new Vector3(0.25f, 0, -0.25f),
											Vector3.one * 0.5f);
						}
					}
				}
			}
			#endregion
			#region EnemyMaskGizmos
			if (enemyMaskGizmos)
			{
				RoomComponent roomComponent = currentRoomComponent;
				Vector3 topLeftPosition = roomComponent.topLeftPosition;
				Color isExistItemTrueColor = new Color(0, 0, 255, 0.5f);
				Color isExistItemFalseColor = new Color(255, 0, 0, 0.5f);

				for (int y = 0; y < roomComponent.roomData.metaNode.GetLength(1); y++)
				{
					for (int x = 0; x < roomComponent.roomData.metaNode.GetLength(0); x++)
					{
						// Blue marks cells where ProcessUnitData may place an enemy.
						bool exist = roomComponent.roomData.metaNode[x, y].isPossiblePutUnit &&
									roomComponent.roomData.metaNode[x, y].isPossiblePutUnitEntrance;
						float positionOffset = roomComponent.roomData.metaNode[x, y].terrainHeight / 3f;

						Vector3 cubePosition = topLeftPosition +
							new Vector3(x, positionOffset - 3.25f + 0.1f, -y) +
							new Vector3(0.5f, 0, -0.5f);

						Gizmos.color = exist ? isExistItemTrueColor : isExistItemFalseColor;

						Gizmos.DrawCube(cubePosition, Vector3.one * 0.8f);
					}
				}
			}
			#endregion
		}

		/* render stage */
		public void ProcessRoomRender(StageModel stageData, RoomModel roomData)
		{
			RenderRooms(stageData);
		}
		private void RenderRooms(StageModel stageData)
		{
			currentRoomComponent.RenderRoom(stageData);
		}

		/// <summary>
		/// Does nothing when no room has been built yet.
		/// </summary>
		private void DerenderRooms(int roomId)
		{
			if (currentRoomComponent != null)
			{
				currentRoomComponent.DerenderRoom();
			}
		}

		/// <summary>
		/// Room size comes from a room picked by GetRandomRoomId from the first listed room set.
		/// Each unit gives stage level exp, stage level coin and 1 gem; a boss adds level plus 5
		/// exp and coin and 1 gem. Rocks and trees add exp, coin and gem items add their counts
		/// scaled by room size, and 10 plus level exp is added on top. Level 4, unitCount 1, a 2 by
		/// 2 room and a boss give exp 39, coin 25 and gem 5 before things and items.
		/// </summary>
		public RewardMax GetRewardMax(StageModel stageData)
		{
			int gem = 0;
			int coin = 0;
			int exp = 0;

			RoomSetModel roomSetModel = RepositoryManager.Instance.GetRoomSet(stageData.roomSetIds[0]);
			int randomRoomSetId = roomSetModel.GetRandomRoomId();
			RoomModel roomModel = RepositoryManager.Instance.GetRoom(randomRoomSetId);

			UnitSetModel unitSetModel = RepositoryManager.Instance.GetUnitSet(stageData.unitSetId);
			int countOfUnitInRoom = stageData.unitCount *
									roomModel.roomSizeWidth * roomModel.roomSizeHeight;
			exp += countOfUnitInRoom * stageData.level;
			coin += countOfUnitInRoom * stageData.level;
			gem += countOfUnitInRoom;

			if (unitSetModel != null && unitSetModel.boss != null)
			{
				// Uses the stage level here, while spawning uses the unit set level.
				exp += (stageData.level + 5);
				coin += (stageData.level + 5);
				gem++;
			}

			ThingSetModel thingSetModel = RepositoryManager.Instance.GetThingSet(stageData.thingSetId);
			if (thingSetModel != null)
			{
				foreach (var c in thingSetModel.GetThingSetRecords())
				{
					if (c.thingId.StartsWith("thing_rock") ||
						c.thingId.StartsWith("thing_tree"))
					{
						exp += c.count * roomModel.roomSizeWidth * roomModel.roomSizeHeight;
					}
				}
			}

			ItemSetModel itemSetModel = RepositoryManager.Instance.GetItemSet(stageData.itemSetId);
			if (itemSetModel != null)
			{
				foreach (var c in itemSetModel.itemSetRecords)
				{
					if (c.itemId.Equals("coin"))
					{
						coin += c.count * roomModel.roomSizeWidth * roomModel.roomSizeHeight;
					}
					else if (c.itemId.Equals("gem"))
					{
						gem += c.count * roomModel.roomSizeWidth * roomModel.roomSizeHeight;
					}
				}
			}

			int defaultStageExp = 10;
			int sumStageExp = defaultStageExp + stageData.level;
			exp += sumStageExp;

			return new RewardMax(stageData.campaignId, stageData.stageId, gem, coin, exp);
		}
	}

	/// <summary>
	/// Serializable totals from GetRewardMax for one campaign stage.
	/// </summary>
	[System.Serializable]
	public class RewardMax
	{
		public string campaignId;
		public int stageId;
		public int gem;
		public int coin;
		public int exp;
		public RewardMax(string campaignId, int stageId, int gem, int coin, int exp)
		{
			this.campaignId = campaignId;
			this.stageId = stageId;
			this.gem = gem;
			this.coin = coin;
			this.exp = exp;
		}
		/// <summary>
		/// Lists gem, coin and exp on three lines; campaignId and stageId are left out.
		/// </summary>
		public override string ToString()
		{
			string p = string.Empty;
			p += "gem : " + gem.ToString() + "\n";
			p += "coin : " + coin.ToString() + "\n";
			p += "exp : " + exp.ToString();
			return p;
		}
	}
}
