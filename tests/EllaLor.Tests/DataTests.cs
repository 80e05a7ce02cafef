using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace EllaLor.Tests
{
	/// <summary>The shipped database: installed by PatchManager, loaded by the repository and the language table.</summary>
	public class DataTests
	{
		/// <summary>
		/// InitCo builds zentabex.db from the shipped SQL, leaves an installed database of the same SQL alone, and rebuilds
		/// one that was built from other SQL.
		/// </summary>
		[Fact]
		public void PatchInstallsTheShippedDatabaseAndReinstallsItWhenItDiffers()
		{
			Environment.SetEnvironmentVariable("ELLALOR_DATA_PATH", Directory.CreateTempSubdirectory("ellalor-test").FullName);
			Engine.Reset();
			try
			{
				PatchManager patch = new GameObject("PatchManager").AddComponent<PatchManager>();
				string db = Application.persistentDataPath + "/zentabex.db";

				Patch(patch);
				Assert.Equal(patch.hashString, Scalar(db, "select value as v from _database where key='hash'"));
				Assert.Equal("1", Scalar(db, "select count(*) as v from campaign"));

				// Same SQL: the installed file is kept as it is.
				Execute(db, "delete from tip");
				Patch(patch);
				Assert.Equal("0", Scalar(db, "select count(*) as v from tip"));

				// Built from other SQL: rebuilt from the shipped one.
				Execute(db, "delete from campaign");
				Execute(db, "update _database set value='older' where key='hash'");
				Patch(patch);
				Assert.Equal("1", Scalar(db, "select count(*) as v from campaign"));
				Assert.Equal(patch.hashString, Scalar(db, "select value as v from _database where key='hash'"));
				Assert.Empty(Engine.Errors);
			}
			finally
			{
				Engine.Reset();
			}
		}

		/// <summary>
		/// Main's init (patch, repository, language) loads a campaign with its stages, an item with its options, upgrade
		/// rows and translations, and the title room the main screen shows stands where its map has no obstacle.
		/// </summary>
		[Fact]
		public void MainInitLoadsCampaignsItemsUpgradesTranslationsAndMaps()
		{
			using Game game = new Game();
			RepositoryManager repo = RepositoryManager.Instance;

			Assert.Equal(3, repo.GetCampaign("meadow").stageCount);
			Assert.Equal(new[] { 1, 2, 3 }, repo.campaignStageDictionary["meadow"].Keys.OrderBy(k => k));
			Assert.Equal(new[] { 13 }, repo.GetCampaignStageData("meadow", 3).roomSetIds);

			WeaponModel sword = (WeaponModel)repo.GetItemData("sword_longsword");
			Assert.Equal((WeaponType.sword, 6, 1.0f), (sword.weaponType, sword.damage, sword.speed));
			Assert.Equal("damage_physical:1", string.Join(",", sword.basicOption2.Select(o => o.optionId + ":" + o.level)));
			Assert.Equal("spell_crossfire", sword.spellOption.optionId);
			Assert.Equal(repo.GetWeaponRange("range_melee"), sword.range);
			Assert.Equal(EquipmentType.armor | EquipmentType.accessory, repo.GetItemOption("life").equipmentMask);

			ItemUpgrade ring = repo.GetItemUpgrade("ring", 3);
			Assert.Equal((2, 4.0f), (ring.mainProp, ring.subProp));
			Assert.Equal(204, repo.GetUnitUpgrade(UnitType.human, 2).life);
			// The main scene's import buttons take items by odr: materials 1-25, equipment 101-200, consumables 301-325.
			Assert.Equal("0", Scalar(Application.persistentDataPath + "/zentabex.db", "select count(*) as v from item where not (itemType = 'material' and odr between 1 and 25 or itemType = 'equipment' and odr between 101 and 200 or itemType = 'consumable' and odr between 301 and 325)"));

			Assert.Equal("Meadow", LanguageManager.Instance.GetTranslate("campaign_meadow_title", LanguageType.english));
			Assert.Equal(new[] { "Hello", "Good day", "Ready" }, LanguageManager.Instance.translateDictionary["msg_lobby"]["english"]);

			// Room 1 (map/tiled/1.json): a tree at (0,0) and a rock at (8,7) block; grass at (3,3) does not.
			RoomModel room = UnityEngine.Object.FindObjectOfType<StageManager>().currentRoomData;
			Assert.Equal(1, room.roomId);
			Assert.False(room.GetStandStatus(new MapNode(0, 0)));
			Assert.False(room.GetStandStatus(new MapNode(8, 7)));
			Assert.True(room.GetStandStatus(new MapNode(3, 3)));
			Assert.Equal("", game.Errors);
		}

		static void Patch(PatchManager patch)
		{
			patch.hashString = null;
			patch.StartCoroutine(patch.InitCo());
			Assert.True(Engine.RunUntil(() => patch.hashString != null, 10));
			Engine.Step();
		}

		static void Execute(string path, string sql)
		{
			SQLiteDB db = new SQLiteDB();
			db.Open(path);
			SQLiteQuery q = new SQLiteQuery(db, sql);
			q.Step();
			q.Release();
			db.Close();
		}

		/// <summary>The column "v" of the first row.</summary>
		static string Scalar(string path, string sql)
		{
			SQLiteDB db = new SQLiteDB();
			db.Open(path);
			SQLiteQuery q = new SQLiteQuery(db, sql);
			string value = q.Step() ? q.GetString("v") : null;
			q.Release();
			db.Close();
			return value;
		}
	}
}
