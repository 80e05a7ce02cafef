using System;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using SYNONEX;
using UnityEngine;
using Xunit;

namespace EllaLor.Tests
{
	/// <summary>
	/// The rules the jobs rest on: unit stats from the data rows, cloned models, type masks, room standability, the Tiled
	/// map reading and the path search. Where data is needed, the started game holds it.
	/// </summary>
	public class RuleTests
	{
		static RepositoryManager Repo => RepositoryManager.Instance;

		/// <summary>
		/// npc_0 (human) at level 3 wearing: the weapon at level 3 with an extra damage_physical 2 option, pickaxe_iron 2 with
		/// an extra efficiency 3 option, bodyarmor_leather 2, no shield, helm_leather 1, amulet_copper 2, ring_copper 3.
		/// Expected values are summed by hand from the rows of zentabex.sql (unit, unit_upgrade, item, item_upgrade, option).
		/// A staff moves the weapon's damage from physical to magic.
		/// </summary>
		[Theory]
		[InlineData("sword_longsword", 300, 137, 90, 19, 14, 2.1)]
		[InlineData("staff_oak", 300, 127, 96, 19, 14, 1.9)]
		public void StatsAddBaseUpgradeItemsItemUpgradesAndOptions(string weaponId, int life, int physical, int magic, int defense, int efficiency, double attackSpeed)
		{
			using Game game = new Game();
			UnitModel unit = Repo.GetStageUnit("npc_0");
			UnitUpgrade upgrade = Repo.GetUnitUpgrade(UnitType.human, 3);
			List<UnitItem> items = new List<UnitItem>
			{
				Item(weaponId, weaponId, 3), Item(weaponId + "_tool", "pickaxe_iron", 2), Item(weaponId + "_body", "bodyarmor_leather", 2),
				null, Item(weaponId + "_helm", "helm_leather", 1), Item(weaponId + "_amulet", "amulet_copper", 2), Item(weaponId + "_ring", "ring_copper", 3),
			};
			Repo.PutPlayerItemOption(weaponId, "damage_physical", 2, false);
			Repo.PutPlayerItemOption(weaponId + "_tool", "efficiency", 3, false);

			Assert.Equal(life, Stats.GetStartingLife(unit, upgrade, items));
			Assert.Equal(physical, Stats.GetDamage(unit, upgrade, items, 0f, DamageType.physical));
			Assert.Equal(magic, Stats.GetDamage(unit, upgrade, items, 0f, DamageType.magic));
			Assert.Equal(defense, Stats.GetDefense(unit, upgrade, items));
			Assert.Equal(efficiency, Stats.GetEfficiency(unit, upgrade, items, 0f));
			Assert.Equal(attackSpeed, Stats.GetAttackSpeed(unit, upgrade, items), 4);
			// The owned item's extra options went onto a clone; the shared item row keeps none.
			Assert.Empty(((EquipmentModel)Repo.GetItemData(weaponId)).additionalOption2);
			Assert.Equal("", game.Errors);
		}

		static UnitItem Item(string haveId, string itemId, int level)
		{
			return new UnitItem(haveId, "unit_rules", 0, itemId, level, 1, 100, string.Empty, DateTime.UtcNow);
		}

		/// <summary>
		/// Equipping edits a clone of the owned item and writes it back (HirePanel, UnitInfoPanel): the stored item moves to
		/// the new owner's slot only on the write.
		/// </summary>
		[Fact]
		public void AClonedItemWrittenBackMovesToItsNewOwnersSlot()
		{
			using Game game = new Game();
			UnitItem stored = new UnitItem("have_clone", "unit_a", 1, "pickaxe_iron", 1, 1, 100, string.Empty, DateTime.UtcNow);
			Repo.PutPlayerItem("unit_a", 1, stored);

			UnitItem edited = (UnitItem)Repo.GetPlayerItemByHaveId("have_clone").Clone();
			edited.ownerId = "unit_b";
			edited.level = 2;
			Assert.Equal(("unit_a", 1), (stored.ownerId, stored.level));

			Repo.UpdatePlayerItemByHaveId("have_clone", edited);
			Assert.Null(Repo.GetPlayerItem("unit_a", 1));
			Assert.Same(stored, Repo.GetPlayerItem("unit_b", 1));
			Assert.Equal(2, stored.level);
			Assert.Equal("", game.Errors);
		}

		/// <summary>The option table's comma lists become flag masks: names trimmed, a repeat counted once, none for no list.</summary>
		[Fact]
		public void MasksCombineNamedFlagsOnce()
		{
			Assert.Equal(EquipmentType.armor | EquipmentType.accessory, EnumUtil.GetEqupimentMask("armor, accessory,armor"));
			Assert.Equal(ArmorType.helm | ArmorType.shield | ArmorType.bodyarmor, EnumUtil.GetArmorMask("helm,shield,bodyarmor"));
			Assert.Equal(WeaponType.staff, EnumUtil.GetWeaponMask("staff"));
			Assert.Equal((ItemQuality)31, EnumUtil.GetQualityMask("normal,magic,rare,unique,legend"));
			Assert.Equal(ToolType.none, EnumUtil.GetToolMask(null));
		}

		/// <summary>
		/// A tile is blocked by an intact obstacle, a unit or a tower; a destroyed obstacle frees it, a dead unit frees
		/// the tile's metadata while its entry still keeps units off it. Tiles are looked up by value (fresh MapNodes).
		/// </summary>
		[Fact]
		public void RoomStandabilityFollowsObstaclesUnitsAndTowers()
		{
			RoomModel room = new RoomModel(99, 1, 1);
			Assert.Equal((11, 11), (room.w, room.h));
			ObjectProperty tree = new ObjectProperty { isObstacle = true };
			room.SetThingOpToDictionary(new MapNode(4, 6), tree);
			Assert.False(room.GetStandStatus(new MapNode(4, 6)));
			tree.isDestroyed = true;
			Assert.True(room.UpdateStandStatus(new MapNode(4, 6)));

			ObjectProperty unit = new ObjectProperty();
			room.SetUnitOpToDictionary(new MapNode(4, 6), unit);
			Assert.False(room.GetStandStatus(new MapNode(4, 6)));
			unit.isDead = true;
			Assert.False(room.UpdateStandStatus(new MapNode(4, 6)));
			Assert.True(room.metaNode[4, 6].isStandable);
			room.ClearUnitOpFromMapNode(new MapNode(4, 6));
			Assert.True(room.GetStandStatus(new MapNode(4, 6)));

			room.SetTowerOpToDictionary(new MapNode(2, 3) + new MapNode(1, 0), new ObjectProperty());
			Assert.False(room.GetStandStatus(new MapNode(3, 3)));
			Assert.True(room.GetStandStatus(new MapNode(2, 3)));
		}

		/// <summary>
		/// Map 12 (map/tiled/12.json) read into its room: object pixels become tiles, heights fall back to the terrain,
		/// mask_unit 49 allows units, towers/units/items/markers land in their tables with the map's defaults applied.
		/// </summary>
		[Fact]
		public void TiledMapFillsTheRoomsTilesAndObjects()
		{
			using Game game = new Game();
			RoomModel room = Repo.SetMetaDataToRoomData(new RoomModel(12, 1, 1), Repo.specificMapDictionary[12]);

			Assert.Equal((69, 9, 9), (room.metaNode[0, 3].terrainType, room.metaNode[0, 3].walkHeight, room.metaNode[0, 3].flightHeight));
			Assert.True(room.metaNode[4, 7].isPossiblePutUnit);
			Assert.False(room.metaNode[4, 8].isPossiblePutUnit);

			Assert.Equal("camp_b", room.GetTowerOpFromMapNode(new MapNode(5, 1)).camp);
			Assert.Equal("camp_a", room.GetTowerOpFromMapNode(new MapNode(5, 9)).camp);
			Assert.Equal("tower_attack", room.GetTowerOpFromMapNode(new MapNode(8, 2)).objectId);
			Assert.Equal(new MapNode(5, 9), room.GetMarker("alpha"));
			Assert.Equal(("skeleton_a", -1), (room.GetUnitOpFromMapNode(new MapNode(3, 3)).objectId, room.GetUnitOpFromMapNode(new MapNode(3, 3)).life));
			// The map's coin is worth the coin row's quantity (1); other materials keep the map's own (2).
			Assert.Equal(1, room.GetItemOpListFromMapNode(new MapNode(3, 4)).Single().quantity);
			Assert.Equal(2, room.GetItemOpListFromMapNode(new MapNode(3, 5)).Single().quantity);
			Assert.Equal(Direction.down, room.GetThingOpListFromMapNode(new MapNode(3, 9)).Single().direction);
			// The chest holds a material, as the stage result takes every spoil for one.
			Assert.IsType<MaterialModel>(Repo.GetItemData(room.GetThingOpListFromMapNode(new MapNode(9, 1)).Single().contents));

			Assert.False(room.GetStandStatus(new MapNode(0, 0)));
			Assert.False(room.GetStandStatus(new MapNode(5, 1)));
			Assert.True(room.GetStandStatus(new MapNode(2, 9)));
			Assert.Equal("", game.Errors);
		}

		/// <summary>
		/// A path from (0,5) to a tower at (4,5) past a wall at x=2, y=0..7: walkers go round below it (10 moves; the
		/// waypoints leave out the target), a wall of height steps stops walkers too, floaters cross it straight (4 moves).
		/// </summary>
		[Theory]
		[InlineData("obstacle", false, 9)]
		[InlineData("height", false, 9)]
		[InlineData("height", true, 3)]
		public void PathGoesRoundAWallTheShortestWay(string wall, bool floating, int waypoints)
		{
			RoomModel room = new RoomModel(98, 1, 1);
			for (int y = 0; y <= 7; y++)
			{
				if (wall == "obstacle")
				{
					room.SetThingOpToDictionary(new MapNode(2, y), new ObjectProperty { isObstacle = true });
				}
				else
				{
					room.metaNode[2, y].walkHeight = 2;
				}
			}
			MapNode start = new MapNode(0, 5), target = new MapNode(4, 5);
			room.SetTowerOpToDictionary(target, new ObjectProperty());

			Engine.Reset();
			GameObject stage = new GameObject("rules_stage");
			stage.SetActive(false);
			StageManager sm = stage.AddComponent<StageManager>();
			stage.AddComponent<Pathfinding.Pathfinding>();
			stage.AddComponent<PathRequestManager>();
			stage.SetActive(true);
			UnitThinker walker = new GameObject("rules_walker").AddComponent<UnitThinker>();
			walker.roomData = room;
			sm.currentRoomData = room;
			sm.InitPathFinding(room);
			PathRequestManager.ClearPathRequestQueue();

			MapNode[] path = null;
			bool found = false;
			PathRequestManager.RequestPath(walker, start, target, (u, p, ok) => { path = p; found = ok; }, floating);
			Assert.True(Engine.RunUntil(() => path != null, 2));
			Assert.Empty(Engine.Errors);
			Engine.Reset();

			Assert.True(found);
			Assert.Equal(waypoints, path.Length);
			MapNode[] steps = new[] { start }.Concat(path).Append(target).ToArray();
			for (int i = 1; i < steps.Length; i++)
			{
				Assert.Equal(1, Math.Abs(steps[i].x - steps[i - 1].x) + Math.Abs(steps[i].y - steps[i - 1].y));
			}
			Assert.Equal(floating, path.Any(n => n.x == 2 && n.y <= 7));
		}
	}
}
