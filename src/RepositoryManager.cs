/*
 * Keeps the game's static tables and the player's own data in memory as a Unity singleton. It
 * holds them as lists paired with dictionaries keyed by id, type, slot or level. Init reads the
 * static tables from zentabex.db under Application.persistentDataPath, and the order of its calls
 * matters because later loaders look up what earlier ones stored. Player units, items, formations,
 * chests and progress come in through the Init/Add methods that take DDB objects. A few mutators
 * also write rows to player.db, and every database access opens a fresh SQLiteDB, steps its
 * queries, releases them and closes the connection. Most getters log and return null for a missing
 * key, but the upgrade-table getters index directly and throw instead.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using SYNONEX;
using Newtonsoft.Json;


namespace EllaLor
{
    /// <summary>
    /// The collections are public fields, so other code can read or change them without going
    /// through these methods. Any paired list and dictionary must then be kept in step by whoever
    /// edits them.
    /// </summary>
    public class RepositoryManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake for the first instance that wakes, or by the Instance getter when something
        /// asks before any Awake has run.
        /// </summary>
        private static RepositoryManager _instance;
        /// <summary>
        /// Falls back to a scene search when no instance has registered yet, and marks the found
        /// object to survive scene loads. This needs a RepositoryManager in the loaded scene,
        /// because the result of FindObjectOfType is used without a null check.
        /// </summary>
        public static RepositoryManager Instance
        {
            get
            {
                if (_instance == null)
                { // _instance가 null이면 씬내에서 찾아와서 할당
                    _instance = FindObjectOfType<RepositoryManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        /// <summary>
        /// Upper bounds read by the level getters. GetUnitUpgrade, GetUnitLevelFromExp and
        /// GetTowerUpgrade read unitUpgradeMaxLevel, and GetPlayerLevelFromExp reads
        /// playerMaxLevel. GetItemUpgrade reads itemMaxLevel and GetTrapUpgrade reads
        /// trapUpgradeMaxLevel. They are static and not readonly, so every getter uses whatever
        /// value they hold at call time.
        /// </summary>
        public static int unitUpgradeMaxLevel = 30;
        public static int playerMaxLevel = 30;
        public static int itemMaxLevel = 10;
        public static int towerMaxLevel = 30;
        public static int trapUpgradeMaxLevel = 30;

        public static int unitRebirthMaxLevel = 5;
        public static int minUnitLevelToRebirth = 10;


        /// <summary>
        /// Filled by InitDatabaseInfo from the _database row whose key is "version". If several
        /// rows match, the last one stepped wins. If none match, the field keeps its previous
        /// value, which starts as null.
        /// </summary>
        public string databaseVersion;


        //////
        // player data
        //////
        [Header("Player")]
        public Dictionary<string, PlayerData> playerDatas = new Dictionary<string, PlayerData>();

        /// <summary>
        /// Looks up a row that InitPlayerData loaded from player.db's player table. An unknown
        /// dataId is logged and gives null.
        /// </summary>
        public PlayerData GetPlayerData(string dataId)
        {
            if (!playerDatas.ContainsKey(dataId))
            {
                Debug.Log("playerDatas do not have key :" + dataId);
                return null;
            }

            return playerDatas[dataId];
        }
        /// <summary>
        /// Replaces only entries that already exist. An unknown dataId is logged, and neither
        /// memory nor the file changes. The dictionary key is the dataId argument, but the SQL
        /// WHERE clause binds playerData.dataId, so the two must be equal for memory and file to
        /// stay matched.
        /// </summary>
        public void UpdatePlayerData(string dataId, PlayerData playerData)
        {
            if (!playerDatas.ContainsKey(dataId))
            {
                Debug.Log("playerDatas do not have key :" + dataId);
                return;
            }

            // set all data
            playerDatas[dataId] = playerData;

            // set database
            SQLiteDB sQLiteDB = new SQLiteDB();
            // player.db holds the player's own state. It is a separate file from zentabex.db,
            // which the Init* loaders read for the static tables.
            string filePath = Application.persistentDataPath + "/player.db";
            sQLiteDB.Open(filePath);
            // The four Bind calls below fill the placeholders in order: the three value columns
            // first, then the dataId for the WHERE clause.
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "update player set stringValue=?, intValue=?, floatValue=? where dataId=?");
            q.Bind(playerData.stringValue);
            q.Bind(playerData.intValue);
            q.Bind((double)playerData.floatValue);
            q.Bind(playerData.dataId);
            // A single Step runs the UPDATE. If no row has that dataId, the file stays as it was
            // while the dictionary has already been changed above.
            q.Step();
            q.Release();
            sQLiteDB.Close();
        }


        //////
        // Campaign
        //////

        [Header("Campaign")]
        public List<CampaignModel> campaignList = new List<CampaignModel>();
        /// <summary>
        /// Mirrors campaignList and is keyed by campaignId. InitCampaignList clears and fills both
        /// together, and the list keeps the ascending odr order of the query.
        /// </summary>
        public Dictionary<string, CampaignModel> campaignDictionary = new Dictionary<string, CampaignModel>();
        [Header("Campaign Progress")]
        public Dictionary<string, CampaignProgress> campaignProgressDictionary = new Dictionary<string, CampaignProgress>();

        /// <summary>
        /// Unlike most getters here, a missing campaign is reported with LogError before null is
        /// returned.
        /// </summary>
        public CampaignModel GetCampaign(string campaignId)
        {
            if (!campaignDictionary.ContainsKey(campaignId))
            {
                Debug.LogError("campaignDictionary do not have key : " + campaignId);
                return null;
            }

            return campaignDictionary[campaignId];
        }

        /// <summary>
        /// Upsert keyed by cp.campaignId: a second call with the same campaign replaces the first.
        /// It changes memory only and writes nothing to a database.
        /// </summary>
        public void SetCampaignProgress(CampaignProgress cp)
        {
            if (!campaignProgressDictionary.ContainsKey(cp.campaignId))
            {
                campaignProgressDictionary.Add(cp.campaignId, cp);
            }
            else
            {
                campaignProgressDictionary[cp.campaignId] = cp;
            }
        }
        /// <summary>
        /// Null means no progress has been set for that campaign, either through
        /// InitCampaignProgress or SetCampaignProgress.
        /// </summary>
        public CampaignProgress GetCampaignProgress(string campaignId)
        {
            if (!campaignProgressDictionary.ContainsKey(campaignId))
            {
                Debug.Log("campaignProgressDictionary do not have key : " + campaignId);
                return null;
            }

            return campaignProgressDictionary[campaignId];
        }

        //////
        // Chest Progress
        //////
        [Header("Chest Progress")]
        public Dictionary<ChestType, ChestProgress> chestProgressDictionary = new Dictionary<ChestType, ChestProgress>();
        /// <summary>
        /// Same upsert pattern as campaign progress. The key is the ChestType, so at most one
        /// progress object exists per chest type.
        /// </summary>
        public void SetChestProgress(ChestProgress cp)
        {
            if (!chestProgressDictionary.ContainsKey(cp.chestType))
            {
                chestProgressDictionary.Add(cp.chestType, cp);
            }
            else
            {
                chestProgressDictionary[cp.chestType] = cp;
            }
        }
        /// <summary>
        /// Gives null, with a log line, when no progress was loaded for that chest type.
        /// </summary>
        public ChestProgress GetChestProgress(ChestType chestType)
        {
            if (!chestProgressDictionary.ContainsKey(chestType))
            {
                Debug.Log("chestProgressDictionary do not have key : " + chestType);
                return null;
            }

            return chestProgressDictionary[chestType];
        }

        //////
        // Act
        //////

        [Header("Act")]
        public List<ActModel> actList = new List<ActModel>();
        /// <summary>
        /// Keyed by the actId column and filled alongside actList by InitActList.
        /// </summary>
        public Dictionary<int, ActModel> actDictionary = new Dictionary<int, ActModel>();

        /// <summary>
        /// Plain lookup that logs and returns null for an unknown actId.
        /// </summary>
        public ActModel GetActData(int actId)
        {
            if (!actDictionary.ContainsKey(actId))
            {
                Debug.Log("actDictionary do not have key : " + actId);
                return null;
            }

            return actDictionary[actId];
        }

        //////
        // Stage
        //////
        [Header("Stage")]
        public List<StageModel> campaignStageList = new List<StageModel>();
        /// <summary>
        /// Two-level index, campaignId then stageId. InitStageList builds it only after every
        /// campaign stage row has been read, inside the range-building pass.
        /// </summary>
        public Dictionary<string, Dictionary<int, StageModel>> campaignStageDictionary = new Dictionary<string, Dictionary<int, StageModel>>();
        public List<StageModel> arenaStageList = new List<StageModel>();
        public Dictionary<int, StageModel> arenaStageDictionary = new Dictionary<int, StageModel>();
        /// <summary>
        /// Decoration stages keyed by stageId. InitStageList adds to this list and this dictionary
        /// in the same loop, in ascending stageId order.
        /// </summary>
        public List<StageModel> decorationStageList = new List<StageModel>();
        public Dictionary<int, StageModel> decorationStageDictionary = new Dictionary<int, StageModel>();

        //////
        // Room
        //////
        [Header("Room")]
        public List<RoomModel> roomList = new List<RoomModel>();
        /// <summary>
        /// Holds only rooms whose use column is 1. specificMapDictionary is keyed by the same
        /// roomId and holds each room's map TextAsset.
        /// </summary>
        public Dictionary<int, RoomModel> roomDictionary = new Dictionary<int, RoomModel>();

        //////
        // RoomSet
        //////
        [Header("RoomSet")]
        public List<RoomSetModel> roomSetList = new List<RoomSetModel>();
        /// <summary>
        /// Keyed by roomSetId and filled together with roomSetList by InitRoomSetList.
        /// </summary>
        public Dictionary<int, RoomSetModel> roomSetDictionary = new Dictionary<int, RoomSetModel>();

        /// <summary>
        /// Logs and returns null for an unknown room set id.
        /// </summary>
        public RoomSetModel GetRoomSet(int roomSetId)
        {
            if (!roomSetDictionary.ContainsKey(roomSetId))
            {
                Debug.Log("roomSetDictionary do not have key : " + roomSetId);
                return null;
            }

            return roomSetDictionary[roomSetId];
        }

        //////
        // TiledMap
        //////
        [Header("TiledMap")]
        public Dictionary<int, TextAsset> specificMapDictionary = new Dictionary<int, TextAsset>();
        /// <summary>
        /// Nested index: theme, then room width, then room height, then every seed map asset found
        /// for that size. InitTiledMapHelper creates missing levels and replaces the innermost list
        /// on each call.
        /// </summary>
        public Dictionary<StageTheme, Dictionary<int, Dictionary<int, List<TextAsset>>>> seedMapDictionary = new Dictionary<StageTheme, Dictionary<int, Dictionary<int, List<TextAsset>>>>();

        //////
        // Color
        //////
        [Header("Color")]
        public List<ColorSet> colorSetList = new List<ColorSet>();
        /// <summary>
        /// Subsets of colorSetList, chosen by substrings of the colorId. One color can appear in
        /// more than one subset.
        /// </summary>
        public List<ColorSet> hairColorSetList = new List<ColorSet>();
        public List<ColorSet> skinColorSetList = new List<ColorSet>();
        public List<ColorSet> clothColorSetList = new List<ColorSet>();
        /// <summary>
        /// Keyed by colorId. GetColor reads it, and so do the theme colors through GetColor.
        /// </summary>
        public Dictionary<string, Color> colorDictionary = new Dictionary<string, Color>();

        //////
        // Theme
        //////
        [Header("Theme")]
        public List<ThemeInfo> themeList = new List<ThemeInfo>();
        /// <summary>
        /// Keyed by StageTheme and read by GetThemeInfo.
        /// </summary>
        public Dictionary<StageTheme, ThemeInfo> themeDictionary = new Dictionary<StageTheme, ThemeInfo>();

        /// <summary>
        /// Logs the theme's enum name and returns null when it has no entry.
        /// </summary>
        public ThemeInfo GetThemeInfo(StageTheme stageTheme)
        {
            if (!themeDictionary.ContainsKey(stageTheme))
            {
                Debug.Log("themeDictionary do not have key : " + stageTheme.ToString());
                return null;
            }

            return themeDictionary[stageTheme];
        }

        //////
        // Thing
        //////
        [Header("Thing")]
        public List<ThingModel> thingList = new List<ThingModel>();
        /// <summary>
        /// Keyed by thingId and filled with thingList by InitThingList.
        /// </summary>
        public Dictionary<string, ThingModel> thingDictionary = new Dictionary<string, ThingModel>();
        //////
        // ThingSet
        //////
        [Header("ThingSet")]
        public List<ThingSetModel> thingSetList = new List<ThingSetModel>();
        /// <summary>
        /// Keyed by thingSetId. Each model carries the thing ids and counts from thingset_thing.
        /// </summary>
        public Dictionary<int, ThingSetModel> thingSetDictionary = new Dictionary<int, ThingSetModel>();

        /// <summary>
        /// Logs and returns null for an unknown thing set id.
        /// </summary>
        public ThingSetModel GetThingSet(int thingSetId)
        {
            if (!thingSetDictionary.ContainsKey(thingSetId))
            {
                Debug.Log("thingSetDictionary do not have key : " + thingSetId);
                return null;
            }

            return thingSetDictionary[thingSetId];
        }

        //////
        // Tower
        //////
        [Header("Tower")]
        public List<TowerModel> towerList = new List<TowerModel>();
        /// <summary>
        /// Keyed by towerId. Map tower objects look their data up here by objectId.
        /// </summary>
        public Dictionary<string, TowerModel> towerDictionary = new Dictionary<string, TowerModel>();

        /// <summary>
        /// Logs and returns null for an unknown tower id.
        /// </summary>
        public TowerModel GetTowerData(string towerId)
        {
            if (!towerDictionary.ContainsKey(towerId))
            {
                Debug.Log("towerDictionary do not have key : " + towerId);
                return null;
            }

            return towerDictionary[towerId];
        }

        //////
        // Trap
        //////
        [Header("Trap")]
        public List<TrapModel> trapList = new List<TrapModel>();
        /// <summary>
        /// Keyed by trapId and filled with trapList by InitTrapList.
        /// </summary>
        public Dictionary<string, TrapModel> trapDictionary = new Dictionary<string, TrapModel>();

        /// <summary>
        /// Logs and returns null for an unknown trap id.
        /// </summary>
        public TrapModel GetTrapData(string trapId)
        {
            if (!trapDictionary.ContainsKey(trapId))
            {
                Debug.Log("trapDictionary do not have key : " + trapId);
                return null;
            }

            return trapDictionary[trapId];
        }

        //////
        // Propmap
        //////
        [Header("Propmap")]
        public Dictionary<UnitType, Dictionary<UnitProp, PropMap>> propMapDictionary = new Dictionary<UnitType, Dictionary<UnitProp, PropMap>>();

        //////
        // PlayerUnit, Formation
        //////
        [Header("PlayerUnit, Formation")]
        public List<UnitModel> playerUnitList = new List<UnitModel>();
        /// <summary>
        /// Mirrors playerUnitList and is keyed by unitId. AddUnit and PutUnitToPlayerUnitList add
        /// to both, and DeleteUnitFromPlayerUnitList removes from both.
        /// </summary>
        public Dictionary<string, UnitModel> playerUnitDictionary = new Dictionary<string, UnitModel>();
        /// <summary>
        /// Three views of the same Formation objects. The list holds every formation, the unitId
        /// index holds only formations with a non-empty unitId, and the slot index holds every
        /// formation by slotIndex.
        /// </summary>
        public List<Formation> formationList = new List<Formation>();
        public Dictionary<string, Formation> formationDictionaryFromUnitId = new Dictionary<string, Formation>();
        public Dictionary<int, Formation> formationDictionaryFromSlotIndex = new Dictionary<int, Formation>();

        //////
        // Unit Style
        //////
        public List<UnitStyle> playerUnitStyleList = new List<UnitStyle>();
        /// <summary>
        /// Keyed by unitId. PutUnitToPlayerUnitList adds to this dictionary only, while AddUnit
        /// adds to both the list and the dictionary.
        /// </summary>
        public Dictionary<string, UnitStyle> playerUnitStyleDictionary = new Dictionary<string, UnitStyle>();

        //////
        // UnitMeta = Level, Exp, Rebirth Level
        //////
        public List<UnitMeta> playerUnitMetaList = new List<UnitMeta>();
        /// <summary>
        /// Keyed by unitId with one entry per unit. The list can be longer, because
        /// PutPlayerUnitMeta appends to it even when it only overwrites an existing key.
        /// </summary>
        public Dictionary<string, UnitMeta> playerUnitMetaDictionary = new Dictionary<string, UnitMeta>();

        /// <summary>
        /// Adds a newly made human unit. The meta goes in first, in memory and as a unit_meta row.
        /// Then the unit goes into the list and the two dictionaries, and last the unit and
        /// style_unit rows are inserted over one connection. A duplicate unitId makes a
        /// Dictionary.Add throw after the meta row has already been written.
        /// </summary>
        public void PutUnitToPlayerUnitList(UnitModel unitData, UnitMeta unitMeta, HumanUnitStyle humanUnitStyle)
        {
            this.PutPlayerUnitMeta(unitMeta, true);
            unitData.unitMeta = unitMeta;

            this.playerUnitList.Add(unitData);
            this.playerUnitDictionary.Add(unitData.unitId, unitData);
            this.playerUnitStyleDictionary.Add(unitData.unitId, humanUnitStyle);

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/player.db";
            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "insert into unit (unitId, unitType, name, baseAttack, baseEfficiency, baseDefense, baseLife, baseMagicAttack, baseMagicResist) values (?, ?, ?, ?, ?, ?, ?, ?, ?)");
            q.Bind(unitData.unitId);
            // The unitType column gets the name of UnitType.human whatever type unitData carries.
            // The other columns bind in the order of the column list above.
            q.Bind(UnitType.human.ToString());
            q.Bind(unitData.name);
            q.Bind(unitData.baseAttack);
            q.Bind(unitData.baseEfficiency);
            q.Bind(unitData.baseDefense);
            q.Bind(unitData.baseLife);
            q.Bind(unitData.baseMagicAttack);
            q.Bind(unitData.baseMagicResist);
            q.Step();

            // The style row is keyed by humanUnitStyle.unitId, so it must equal unitData.unitId
            // for the two rows to belong to the same unit.
            q = new SQLiteQuery(sQLiteDB, "insert into style_unit (unitId, hairColor, skinColor, clothColor, hairStyle, mustacheStyle, clothStyle) values (?, ?, ?, ?, ?, ?, ?)");
            q.Bind(humanUnitStyle.unitId);
            q.Bind(humanUnitStyle.hairColor);
            q.Bind(humanUnitStyle.skinColor);
            q.Bind(humanUnitStyle.clothColor);
            q.Bind(humanUnitStyle.hairStyle);
            q.Bind(humanUnitStyle.mustacheStyle);
            q.Bind(humanUnitStyle.clothStyle);
            q.Step();
            q.Release();
            sQLiteDB.Close();
        }

        /// <summary>
        /// Removes the unit and its style from memory, then deletes its unit, style_unit and
        /// unit_meta rows in that order over one connection. The in-memory UnitMeta entries and any
        /// Formation that names the unit are left untouched. Removing an absent unit from the
        /// collections does nothing.
        /// </summary>
        public void DeleteUnitFromPlayerUnitList(UnitModel unitData)
        {
            this.playerUnitList.Remove(unitData);
            this.playerUnitDictionary.Remove(unitData.unitId);
            this.playerUnitStyleDictionary.Remove(unitData.unitId);

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/player.db";
            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "delete from unit where unitId=?");
            q.Bind(unitData.unitId);
            q.Step();

            q = new SQLiteQuery(sQLiteDB, "delete from style_unit where unitId=?");
            q.Bind(unitData.unitId);
            q.Step();

            q = new SQLiteQuery(sQLiteDB, "delete from unit_meta where unitId=?");
            q.Bind(unitData.unitId);
            q.Step();
            q.Release();
            sQLiteDB.Close();
        }

        /// <summary>
        /// Returns the live formationList itself, so changes made by the caller change the
        /// repository's own list.
        /// </summary>
        public List<Formation> GetDeck()
        {
            return formationList;
        }

        /// <summary>
        /// Registers a formation in memory and can insert a formation row. It is appended to the
        /// list before indexing. A repeated unitId is logged and keeps the first mapping, while a
        /// repeated slotIndex makes the slot index's Add throw with the list already appended.
        /// </summary>
        public void PutFormationData(Formation formation, bool putToDatabase)
        {
            this.formationList.Add(formation);

            // An empty unitId stands for an empty slot and is indexed only by slot. unitId must
            // not be null, since Equals is called on it.
            if (!formation.unitId.Equals(string.Empty))
            {
                if (!formationDictionaryFromUnitId.ContainsKey(formation.unitId))
                {
                    formationDictionaryFromUnitId.Add(formation.unitId, formation);
                }
                else
                {
                    Debug.Log("formationDictionary already have key :" + formation.unitId);
                }
            }
            formationDictionaryFromSlotIndex.Add(formation.slotIndex, formation);

            if (putToDatabase)
            {
                SQLiteDB sQLiteDB = new SQLiteDB();
                string filePath = Application.persistentDataPath + "/player.db";
                sQLiteDB.Open(filePath);
                // Only the unitId column is written. slotIndex and the lock flag are not part of
                // this insert.
                SQLiteQuery q = new SQLiteQuery(sQLiteDB, "insert into formation (unitId) values (?)");
                q.Bind(formation.unitId);
                q.Step();
                q.Release();
                sQLiteDB.Close();
            }
        }

        public void DeleteFormationData(Formation formation, bool deleteFromDatabase)
        {
            // The list entry and both dictionary entries for this formation are removed.
            this.formationList.Remove(formation);
            // Each index entry is dropped only if it still points at this formation. A different
            // formation that has since taken the same slot or unitId stays indexed.
            if (formationDictionaryFromSlotIndex.ContainsKey(formation.slotIndex) && formationDictionaryFromSlotIndex[formation.slotIndex] == formation)
            {
                formationDictionaryFromSlotIndex.Remove(formation.slotIndex);
            }
            // An empty unitId is a valid key to test, so empty-slot formations pass through
            // harmlessly. A null unitId would throw in ContainsKey.
            if (formationDictionaryFromUnitId.ContainsKey(formation.unitId) && formationDictionaryFromUnitId[formation.unitId] == formation)
            {
                formationDictionaryFromUnitId.Remove(formation.unitId);
            }

            if (deleteFromDatabase)
            {
                SQLiteDB sQLiteDB = new SQLiteDB();
                string filePath = Application.persistentDataPath + "/player.db";
                sQLiteDB.Open(filePath);
                // The delete matches on unitId, so it removes every formation row with that
                // unitId. For an empty slot, that means every row whose unitId is empty.
                SQLiteQuery q = new SQLiteQuery(sQLiteDB, "delete from formation where unitId=?");
                q.Bind(formation.unitId);
                q.Step();
                q.Release();
                sQLiteDB.Close();
            }
        }

        /// <summary>
        /// Returns null without logging when the unit is not owned.
        /// </summary>
        public UnitModel GetPlayerUnitDataFromUnitId(string unitId)
        {
            if (!playerUnitDictionary.ContainsKey(unitId))
            {
                return null;
            }

            return playerUnitDictionary[unitId];
        }

        /// <summary>
        /// Returns null without logging when no formation occupies that slot.
        /// </summary>
        public Formation GetFormationFromSlotIndex(int slotIndex)
        {
            if (!formationDictionaryFromSlotIndex.ContainsKey(slotIndex))
            {
                return null;
            }

            return formationDictionaryFromSlotIndex[slotIndex];
        }

        /// <summary>
        /// Returns null when the unit is in no formation. Empty slots are never found here because
        /// they are not indexed by unitId.
        /// </summary>
        public Formation GetFormation(string unitId)
        {
            if (!formationDictionaryFromUnitId.ContainsKey(unitId))
            {
                return null;
            }

            return formationDictionaryFromUnitId[unitId];
        }

        /// <summary>
        /// Writes only to player.db, matching the row by slotIndex. The in-memory indexes are not
        /// touched, so formationDictionaryFromUnitId keeps the key the formation had when it was
        /// put there.
        /// </summary>
        public void UpdateFormationData(Formation formation)
        {
            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/player.db";
            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "update formation set unitId=? where slotIndex=?");
            q.Bind(formation.unitId);
            q.Bind(formation.slotIndex);
            q.Step();
            q.Release();
            sQLiteDB.Close();
        }

        /// <summary>
        /// Logs and returns null when the unit has no style.
        /// </summary>
        public UnitStyle GetPlayerUnitStyle(string unitId)
        {
            if (!playerUnitStyleDictionary.ContainsKey(unitId))
            {
                Debug.Log("playerUnitStyleDictionary do not have key :" + unitId);
                return null;
            }

            return playerUnitStyleDictionary[unitId];
        }

        /// <summary>
        /// Appends to the list on every call and upserts the dictionary, logging when the key
        /// already existed. With putToDatabase true it also inserts a unit_meta row.
        /// </summary>
        public void PutPlayerUnitMeta(UnitMeta unitMeta, bool putToDatabase)
        {
            this.playerUnitMetaList.Add(unitMeta);

            if (!playerUnitMetaDictionary.ContainsKey(unitMeta.unitId))
            {
                playerUnitMetaDictionary.Add(unitMeta.unitId, unitMeta);
            }
            else
            {
                Debug.Log("there is key[" + unitMeta.unitId + "] already check logic");
                playerUnitMetaDictionary[unitMeta.unitId] = unitMeta;
            }

            if (putToDatabase)
            {
                SQLiteDB sQLiteDB = new SQLiteDB();
                string filePath = Application.persistentDataPath + "/player.db";
                sQLiteDB.Open(filePath);
                // Only unitId, level and exp are stored. Any rebirth level on the UnitMeta is not
                // written by this insert.
                SQLiteQuery q = new SQLiteQuery(sQLiteDB, "insert into unit_meta (unitId, level, exp) values (?, ?, ?)");
                q.Bind(unitMeta.unitId);
                q.Bind(unitMeta.level);
                q.Bind(unitMeta.exp);
                q.Step();
                q.Release();
                sQLiteDB.Close();
            }
        }

        /// <summary>
        /// Copies level and exp onto the UnitMeta already stored, instead of swapping the object.
        /// Every holder of that object, such as a UnitModel whose unitMeta was set to it, sees the
        /// new values. Rebirth is not copied, nothing is written to the database, and an unknown
        /// unitId is only logged.
        /// </summary>
        public void UpdatePlayerUnitMeta(UnitMeta unitMeta)
        {
            if (!playerUnitMetaDictionary.ContainsKey(unitMeta.unitId))
            {
                Debug.Log("playerUnitMetaDictionary do not have key :" + unitMeta.unitId);
                Debug.Log("something wrong, there is no unitMeta but you try to update. check the logic");
                return;
            }

            UnitMeta savedUnitMeta = playerUnitMetaDictionary[unitMeta.unitId];
            savedUnitMeta.level = unitMeta.level;
            savedUnitMeta.exp = unitMeta.exp;
        }

        /// <summary>
        /// Logs and returns null for a unit with no meta.
        /// </summary>
        public UnitMeta GetPlayerUnitMeta(string unitId)
        {
            if (!playerUnitMetaDictionary.ContainsKey(unitId))
            {
                Debug.Log("playerUnitMetaDictionary do not have key :" + unitId);
                return null;
            }

            return playerUnitMetaDictionary[unitId];
        }

        //////
        // Player Item
        // note : slotIndex는 장착중인 소지품 자리에 대한 값이다. 장착된것을 따로 구분하지 않으니 주의.
        //////
        [Header("Player Item")]
        public List<UnitItem> playerItemList = new List<UnitItem>();
        /// <summary>
        /// Outer key is the owning unit's id and inner key is the equipped slot. Items with a null
        /// owner are never put in this index.
        /// </summary>
        public Dictionary<string, Dictionary<int, UnitItem>> playerItemDictionaryByOwnerIdAndSlotIndex = new Dictionary<string, Dictionary<int, UnitItem>>();
        /// <summary>
        /// Keyed by haveId, one entry per owned item instance.
        /// </summary>
        public Dictionary<string, UnitItem> playerItemDictionaryByHaveId = new Dictionary<string, UnitItem>();

        /// <summary>
        /// Registers an owned item. It is always appended to the list, placed in the owner/slot
        /// index if it has an owner (overwriting that slot), and placed in the haveId index. It is
        /// also sorted into the stackable, material and consumable maps by its ItemModel. Returns
        /// the item's haveId.
        /// </summary>
        public string PutPlayerItem(string ownerId, int slotIndex, UnitItem playerItem)
        {
            this.playerItemList.Add(playerItem);

            if (ownerId != null)
            {
                if (!playerItemDictionaryByOwnerIdAndSlotIndex.ContainsKey(ownerId))
                {
                    playerItemDictionaryByOwnerIdAndSlotIndex.Add(ownerId, new Dictionary<int, UnitItem>());
                }

                if (!playerItemDictionaryByOwnerIdAndSlotIndex[ownerId].ContainsKey(slotIndex))
                {
                    playerItemDictionaryByOwnerIdAndSlotIndex[ownerId].Add(slotIndex, playerItem);
                }
                else
                {
                    playerItemDictionaryByOwnerIdAndSlotIndex[ownerId][slotIndex] = playerItem;
                }
            }

            // The itemId must already be in itemDictionary, so the item loaders in Init must have
            // run. Otherwise itemModel is null and the next line throws, after the list and owner
            // index have already been changed.
            ItemModel itemModel = GetItemData(playerItem.itemId);
            if (itemModel.isStackable)
            {
                // Remove then Add works as an overwrite: the map keeps the haveId of the last
                // stackable item put for this itemId.
                if (stackableItemDictionary.ContainsKey(playerItem.itemId))
                {
                    stackableItemDictionary.Remove(playerItem.itemId);
                }
                stackableItemDictionary.Add(playerItem.itemId, playerItem.haveId);
            }

            if (itemModel.itemType == ItemType.material)
            {
                // One UnitItem per itemId: the material map holds whichever item with this itemId
                // was put last, and GetPlayerMaterialQuantity reads it.
                if (playerMaterialDictionary.ContainsKey(playerItem.itemId))
                {
                    playerMaterialDictionary.Remove(playerItem.itemId);
                }
                playerMaterialDictionary.Add(playerItem.itemId, playerItem);
            }

            if (itemModel.itemType == ItemType.consumable)
            {
                // Same last-wins rule for consumables. GetPlayerConsumableQuantity reads the
                // quantity of the object stored here.
                if (playerConsumableDictionary.ContainsKey(playerItem.itemId))
                {
                    playerConsumableDictionary.Remove(playerItem.itemId);
                }
                playerConsumableDictionary.Add(playerItem.itemId, playerItem);
            }

            // Upsert by haveId, so putting the same haveId again replaces the mapping, although
            // the list gains a second entry.
            if (!playerItemDictionaryByHaveId.ContainsKey(playerItem.haveId))
            {
                playerItemDictionaryByHaveId.Add(playerItem.haveId, playerItem);
            }
            else
            {
                playerItemDictionaryByHaveId[playerItem.haveId] = playerItem;
            }

            return playerItem.haveId;
        }

        /// <summary>
        /// Returns null when the owner has no slots or the slot is empty. A null ownerId throws in
        /// ContainsKey.
        /// </summary>
        public UnitItem GetPlayerItem(string ownerId, int slotIndex)
        {
            if (!playerItemDictionaryByOwnerIdAndSlotIndex.ContainsKey(ownerId))
            {
                return null;
            }

            if (!playerItemDictionaryByOwnerIdAndSlotIndex[ownerId].ContainsKey(slotIndex))
            {
                return null;
            }

            return playerItemDictionaryByOwnerIdAndSlotIndex[ownerId][slotIndex];
        }

        /// <summary>
        /// Logs and returns null for an unknown haveId.
        /// </summary>
        public UnitItem GetPlayerItemByHaveId(string haveId)
        {
            if (!playerItemDictionaryByHaveId.ContainsKey(haveId))
            {
                Debug.Log("playerItemDictionaryByHaveId do not have key :" + haveId);
                return null;
            }

            return playerItemDictionaryByHaveId[haveId];
        }

        /// <summary>
        /// Changes the stored item in place and re-indexes it by owner and slot. haveId and itemId
        /// stay as they are, while owner, slot, level, quantity and durability come from
        /// newUnitItem. An unknown haveId makes unitItem null, and the first property access
        /// throws.
        /// </summary>
        public void UpdatePlayerItemByHaveId(string haveId, UnitItem newUnitItem)
        {
            UnitItem unitItem = RepositoryManager.Instance.GetPlayerItemByHaveId(haveId);

            // Owner change: for example, from unit A slot 2 to unit B slot 1. The [A][2] entry is
            // removed, the fields are copied, and the item is added at [B][1]. When the new owner
            // is null, nothing is re-added.
            if (unitItem.ownerId != newUnitItem.ownerId)
            {
                if (unitItem.ownerId != null)
                {
                    // The old owner's inner dictionary must exist, which holds for items placed
                    // with that owner through PutPlayerItem. A missing inner dictionary would
                    // throw KeyNotFoundException.
                    playerItemDictionaryByOwnerIdAndSlotIndex[unitItem.ownerId].Remove(unitItem.slotIndex);
                }

                unitItem.ownerId = newUnitItem.ownerId;
                unitItem.slotIndex = newUnitItem.slotIndex;
                unitItem.level = newUnitItem.level;
                unitItem.quantity = newUnitItem.quantity;
                unitItem.durability = newUnitItem.durability;

                if (unitItem.ownerId != null)
                {
                    if (!playerItemDictionaryByOwnerIdAndSlotIndex.ContainsKey(unitItem.ownerId))
                    {
                        playerItemDictionaryByOwnerIdAndSlotIndex.Add(unitItem.ownerId, new Dictionary<int, UnitItem>());
                    }
                    // Uses Add, so this throws if the new owner already has an item registered in
                    // the target slot.
                    playerItemDictionaryByOwnerIdAndSlotIndex[unitItem.ownerId].Add(unitItem.slotIndex, unitItem);
                }
            }
            else
            {
                if (unitItem.ownerId != null)
                {
                    // Same owner with a possible slot move: for example, A slot 2 to A slot 3
                    // removes [A][2] and later sets [A][3].
                    playerItemDictionaryByOwnerIdAndSlotIndex[unitItem.ownerId].Remove(unitItem.slotIndex);
                }
                unitItem.slotIndex = newUnitItem.slotIndex;
                unitItem.level = newUnitItem.level;
                unitItem.quantity = newUnitItem.quantity;
                unitItem.durability = newUnitItem.durability;
                if (unitItem.ownerId != null)
                {
                    // The indexer overwrites whatever item held the target slot. That other item
                    // stays in the list and the haveId index but loses its owner/slot entry.
                    playerItemDictionaryByOwnerIdAndSlotIndex[unitItem.ownerId][unitItem.slotIndex] = unitItem;
                }
            }

            playerItemDictionaryByHaveId[haveId] = unitItem;
        }

        /// <summary>
        /// Removes an owned item from every collection. The three itemId-keyed maps are cleared for
        /// this itemId even if they currently point at another item with the same itemId.
        /// </summary>
        public void DeletePlayerItemByHaveId(UnitItem unitItem)
        {
            this.playerItemList.Remove(unitItem);

            if (unitItem.ownerId != null)
            {
                playerItemDictionaryByOwnerIdAndSlotIndex[unitItem.ownerId].Remove(unitItem.slotIndex);
            }
            playerItemDictionaryByHaveId.Remove(unitItem.haveId);
            stackableItemDictionary.Remove(unitItem.itemId);
            playerMaterialDictionary.Remove(unitItem.itemId);
            playerConsumableDictionary.Remove(unitItem.itemId);
        }

        public void DeletePlayerItem(string ownerId, int slotIndex)
        {
        }

        /// <summary>
        /// Changes only the in-memory quantity. When this object is the one held in the material or
        /// consumable map, the quantity getters return the new value at once.
        /// </summary>
        public void SetPlqyerItemQuantity(UnitItem unitItem, int quantity)
        {
            unitItem.quantity = quantity;
        }

        //////
        // Stage Unit
        //////
        [Header("Stage Unit")]
        public List<UnitModel> stageUnitList = new List<UnitModel>();
        /// <summary>
        /// Template units from the unit table in zentabex.db, keyed by unitId. They are separate
        /// from the player's units.
        /// </summary>
        public Dictionary<string, UnitModel> stageUnitDictionary = new Dictionary<string, UnitModel>();

        /// <summary>
        /// Logs and returns null for an unknown template unit.
        /// </summary>
        public UnitModel GetStageUnit(string unitId)
        {
            if (!stageUnitDictionary.ContainsKey(unitId))
            {
                Debug.Log("stageUnitDictionary do not have key : " + unitId);
                return null;
            }

            return stageUnitDictionary[unitId];
        }

        //////
        // UnitSetModel
        //////
        [Header("Stage Unit Set")]
        public List<UnitSetModel> unitSetList = new List<UnitSetModel>();
        /// <summary>
        /// Keyed by unitSetId. InitStageList reads these to build each campaign stage's unit
        /// ranges.
        /// </summary>
        public Dictionary<int, UnitSetModel> unitSetDictionary = new Dictionary<int, UnitSetModel>();

        /// <summary>
        /// Returns null without logging. InitStageList treats null as a stage with no units to pick
        /// from.
        /// </summary>
        public UnitSetModel GetUnitSet(int unitSetId)
        {
            if (!unitSetDictionary.ContainsKey(unitSetId))
            {
                return null;
            }

            return unitSetDictionary[unitSetId];
        }

        //////
        // Stage Unit Reward Info, for using to reward
        //////
        [Header("Stage Unit Reward")]
        public Dictionary<string, List<UnitReward>> stageUnitRewardDictionary = new Dictionary<string, List<UnitReward>>();
        /// <summary>
        /// Appends every reward row for the unit, so one unit can have several rewards, and
        /// identical rows are kept twice.
        /// </summary>
        public void PutStageUnitReward(UnitReward unitReward)
        {
            if (!stageUnitRewardDictionary.ContainsKey(unitReward.unitId))
            {
                stageUnitRewardDictionary.Add(unitReward.unitId, new List<UnitReward>());
            }
            stageUnitRewardDictionary[unitReward.unitId].Add(unitReward);
        }

        /// <summary>
        /// Returns the live list, or null when the unit has no rewards.
        /// </summary>
        public List<UnitReward> GetStageUnitRewards(string unitId)
        {
            if (!stageUnitRewardDictionary.ContainsKey(unitId))
            {
                return null;
            }

            return stageUnitRewardDictionary[unitId];
        }

        //////
        // Stage Unit Item
        //////
        [Header("Stage Unit Item")]
        public Dictionary<string, Dictionary<int, UnitItem>> stageUnitItemDictionary = new Dictionary<string, Dictionary<int, UnitItem>>();
        /// <summary>
        /// Upsert per unit and slot: a later item for the same slot replaces the earlier one.
        /// </summary>
        public void PutStageUnitItem(string unitId, int slotIndex, UnitItem unitItem)
        {
            if (!stageUnitItemDictionary.ContainsKey(unitId))
            {
                stageUnitItemDictionary.Add(unitId, new Dictionary<int, UnitItem>());
            }

            if (!stageUnitItemDictionary[unitId].ContainsKey(slotIndex))
            {
                stageUnitItemDictionary[unitId].Add(slotIndex, unitItem);
            }
            else
            {
                stageUnitItemDictionary[unitId][slotIndex] = unitItem;
            }
        }
        /// <summary>
        /// Null when the unit or that slot has no item.
        /// </summary>
        public UnitItem GetStageUnitItem(string unitId, int slotIndex)
        {
            if (!stageUnitItemDictionary.ContainsKey(unitId))
            {
                return null;
            }

            if (!stageUnitItemDictionary[unitId].ContainsKey(slotIndex))
            {
                return null;
            }

            return stageUnitItemDictionary[unitId][slotIndex];
        }

        //////
        // Item Database
        //////
        [Header("Item Database")]
        public List<ItemModel> itemList = new List<ItemModel>();
        /// <summary>
        /// One list per EquipmentType. InitEquipmentItemList empties the list for its type before
        /// refilling it.
        /// </summary>
        public Dictionary<EquipmentType, List<ItemModel>> itemListByEquipmentType = new Dictionary<EquipmentType, List<ItemModel>>();
        /// <summary>
        /// Every loaded ItemModel keyed by itemId. Equipment, scrolls and materials all go into
        /// this single map, so an itemId must be unique across all of them.
        /// </summary>
        public Dictionary<string, ItemModel> itemDictionary = new Dictionary<string, ItemModel>();
        public Dictionary<string, GameObject> itemPrefabDictionary = new Dictionary<string, GameObject>();

        /// <summary>
        /// Returns null without logging. Callers such as PutPlayerItem and the map item objects use
        /// the result without checking it.
        /// </summary>
        public ItemModel GetItemData(string itemId)
        {
            if (!itemDictionary.ContainsKey(itemId))
            {
                return null;
            }
            return itemDictionary[itemId];
        }

        //////
        // ItemSet
        //////
        [Header("ItemSet")]
        public List<ItemSetModel> itemSetList = new List<ItemSetModel>();
        /// <summary>
        /// Keyed by itemSetId, each model carrying item ids and counts from itemset_item.
        /// </summary>
        public Dictionary<int, ItemSetModel> itemSetDictionary = new Dictionary<int, ItemSetModel>();
        /// <summary>
        /// Returns null without logging for an unknown set.
        /// </summary>
        public ItemSetModel GetItemSet(int itemSetId)
        {
            if (!itemSetDictionary.ContainsKey(itemSetId))
            {
                return null;
            }
            return itemSetDictionary[itemSetId];
        }

        //////
        // Item Option
        //////
        [Header("Item Option")]
        public List<ItemOption> itemOptionList = new List<ItemOption>();
        /// <summary>
        /// Keyed by optionId and filled by InitOptionList, which Init runs before the equipment
        /// loaders.
        /// </summary>
        public Dictionary<string, ItemOption> itemOptionDictionary = new Dictionary<string, ItemOption>();
        /// <summary>
        /// Returns null without logging for an unknown option.
        /// </summary>
        public ItemOption GetItemOption(string optionId)
        {
            if (!itemOptionDictionary.ContainsKey(optionId))
            {
                return null;
            }
            return itemOptionDictionary[optionId];
        }


        //////
        // Item Material(Craft Item)
        //////
        [Header("Item Material(Craft Item)")]
        public Dictionary<string, List<MaterialSet>> materialSetDictionary = new Dictionary<string, List<MaterialSet>>();
        /// <summary>
        /// Materials needed to craft itemId, built only for craftable equipment. Null means no
        /// material rows were found for the item.
        /// </summary>
        public List<MaterialSet> GetMaterialSet(string itemId)
        {
            if (!materialSetDictionary.ContainsKey(itemId))
            {
                return null;
            }
            return materialSetDictionary[itemId];
        }



        //////
        // Tip
        //////
        [Header("Tip")]
        public List<string> tipList = new List<string>();



        //////
        // Chest
        //////
        [Header("Chest")]
        public List<ChestModel> rewardChestList = new List<ChestModel>();
        /// <summary>
        /// Reward chests indexed two ways, by slot and by haveId, so adding and removing must touch
        /// both.
        /// </summary>
        public Dictionary<int, ChestModel> rewardChestDictionaryBySlotIndex = new Dictionary<int, ChestModel>();
        public Dictionary<string, ChestModel> rewardChestDictionaryByHaveId = new Dictionary<string, ChestModel>();

        public List<ChestModel> giftChestList = new List<ChestModel>();
        /// <summary>
        /// Gift chests are indexed only by haveId.
        /// </summary>
        public Dictionary<string, ChestModel> giftChestDictionaryByHaveId = new Dictionary<string, ChestModel>();

        /// <summary>
        /// rangeId mapped to the MapNode list built from that id's rows in the range table. Weapon
        /// models receive these lists through GetWeaponRange.
        /// </summary>
        public Dictionary<string, List<MapNode>> weaponRangeDictionary = new Dictionary<string, List<MapNode>>();
        public Dictionary<string, UnitStyle> stageUnitStyleDictionary = new Dictionary<string, UnitStyle>();
        public Dictionary<string, SpellModel> spellDictionary = new Dictionary<string, SpellModel>();

        //////
        // Shop Item
        //////
        public Dictionary<string, ShopItemModel> shopItemDictionary = new Dictionary<string, ShopItemModel>();
        public Dictionary<ShopItemType, List<ShopItemModel>> shopItemDictionaryByShopItemType = new Dictionary<ShopItemType, List<ShopItemModel>>();

        //////
        // Player Item Option
        //////
        public Dictionary<string, List<string>> playerItemOptionList = new Dictionary<string, List<string>>();
        /// <summary>
        /// Parallel to playerItemOptionList: both are keyed by haveId and appended together by
        /// PutPlayerItemOption, so position i in each describes the same option.
        /// </summary>
        public Dictionary<string, List<ItemOptionSet>> playerItemOptionSetList = new Dictionary<string, List<ItemOptionSet>>();

        //////
        // Stackable Item Dictionary
        //////
        private Dictionary<string, string> stackableItemDictionary = new Dictionary<string, string>();

        //////
        // PlayerMaterialDictionaryByItemId
        //////
        private Dictionary<string, UnitItem> playerMaterialDictionary = new Dictionary<string, UnitItem>();

        /// <summary>
        /// Maps itemId to the last consumable UnitItem put for it. It is cleared with the other
        /// item maps in InitPlayerItemFromDDB.
        /// </summary>
        private Dictionary<string, UnitItem> playerConsumableDictionary = new Dictionary<string, UnitItem>();

        //////
        // UnitRebirthTable
        //////
        private Dictionary<int, UnitRebirth> unitRebirthDictionary = new Dictionary<int, UnitRebirth>();

        //////
        // UnitUpgradeTable
        //////
        private Dictionary<UnitType, Dictionary<int, UnitUpgrade>> unitUpgradeDictionary = new Dictionary<UnitType, Dictionary<int, UnitUpgrade>>();

        //////
        // PlayerUpgradeTable
        //////
        public List<PlayerUpgrade> playerUpgradeList = new List<PlayerUpgrade>();
        /// <summary>
        /// playerUpgradeList in table order plus this map by level. GetPlayerLevelFromExp uses
        /// both.
        /// </summary>
        private Dictionary<int, PlayerUpgrade> playerUpgradeDictionary = new Dictionary<int, PlayerUpgrade>();

        //////
        // ItemUpgradeTable
        //////
        private Dictionary<string, Dictionary<int, ItemUpgrade>> itemUpgradeDictionary = new Dictionary<string, Dictionary<int, ItemUpgrade>>();

        //////
        // TowerUpgradeTable
        //////
        private Dictionary<TowerType, Dictionary<int, TowerUpgrade>> towerUpgradeDictionary = new Dictionary<TowerType, Dictionary<int, TowerUpgrade>>();

        //////
        // TrapUpgradeTable
        //////
        private Dictionary<TrapType, Dictionary<int, TrapUpgrade>> trapUpgradeDictionary = new Dictionary<TrapType, Dictionary<int, TrapUpgrade>>();



        /// <summary>
        /// The first instance to wake claims the singleton and survives scene loads. Any later copy
        /// sees a different _instance and destroys its own GameObject. If the Instance getter
        /// already assigned _instance by searching the scene, that object's own Awake meets the
        /// equal-instance case and does nothing.
        /// </summary>
        private void Awake()
        {
            if (_instance == null)
            { // _instance가 null이면 씬에 처음 시작한 오브젝트가 들어옴
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (_instance != this)
            { // 씬에 존재하는 _instance 가 자기 자신이 아니면 이미 씬에 _instance 가 들어와 있던 것
                Destroy(this.gameObject);
            }


        }

        /////////////////////////////////////////////
        /////////////////////////////////////////////
        public void Init()
        {
            // Loads every static table from zentabex.db. The order below matters: stage units come
            // before their styles, unit sets before campaign stage ranges, colors before themes,
            // weapon ranges and options before equipment, and rooms before room sets.
            Debug.Log("RepositoryManager.Init()");

            // The stopwatch is restarted around each group of loaders. Its elapsed time is
            // formatted as hours:minutes:seconds.centiseconds, for example 1234 ms gives
            // "00:00:01.23".
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Reset();
            stopwatch.Start();

            this.InitDatabaseInfo();
            this.InitCampaignList();
            this.InitActList();
            // InitStageUnitList must come before InitStageUnitStyleList, which dereferences
            // GetStageUnit for every style row. InitStageUnitSetList must come before
            // InitStageList, which calls GetUnitSet.
            this.InitStageUnitList();
            this.InitStageUnitSetList();

            TimeSpan ts = stopwatch.Elapsed;
            string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds,
                ts.Milliseconds / 10);

            stopwatch.Reset();
            stopwatch.Start();

            this.InitStageUnitReward();
            this.InitStageUnitItemList();
            this.InitStageUnitStyleList();

            // InitColorList runs before InitThemeList because theme colors are resolved through
            // GetColor, which would return white for every id if colors were not loaded yet.
            this.InitColorList();
            this.InitThemeList();
            this.InitThingList();
            this.InitThingSetList();
            this.InitTowerList();
            this.InitTrapList();
            this.InitPropMap();
            // Options are loaded before the equipment loaders, which look each item's options up
            // by id.
            this.InitOptionList();
            this.InitSpellList();
            this.InitShopItemList();

            ts = stopwatch.Elapsed;
            elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds,
                ts.Milliseconds / 10);

            stopwatch.Reset();
            stopwatch.Start();

            // Weapon ranges must exist before weapons are built, because each WeaponModel stores
            // the list returned by GetWeaponRange at build time.
            this.InitWeaponRangeList();

            // These three collections are cleared once here rather than inside each item loader,
            // because the equipment, scroll and material loaders all append to the same
            // collections. Without this, a second Init would throw on the first repeated itemId.
            itemList.Clear();
            itemDictionary.Clear();
            materialSetDictionary.Clear();
            this.InitEquipmentItemList(EquipmentType.weapon, itemListByEquipmentType, itemDictionary);
            this.InitEquipmentItemList(EquipmentType.tool, itemListByEquipmentType, itemDictionary);
            this.InitEquipmentItemList(EquipmentType.armor, itemListByEquipmentType, itemDictionary);
            this.InitEquipmentItemList(EquipmentType.accessory, itemListByEquipmentType, itemDictionary);

            // Only the scroll path builds consumables. The loader still selects every consumable
            // row.
            this.InitConsumableItemList(ConsumableType.scroll, itemDictionary);
            this.InitMaterialItemList(itemDictionary);
            this.InitItemSetList();

            ts = stopwatch.Elapsed;
            elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds,
                ts.Milliseconds / 10);

            stopwatch.Reset();
            stopwatch.Start();

            // Rooms come before room sets, matching their dependency.
            this.InitRoomList();
            this.InitRoomSetList();

            ts = stopwatch.Elapsed;
            elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds,
                ts.Milliseconds / 10);

            stopwatch.Reset();
            stopwatch.Start();

            // One call per stage type. Each call clears only its own collections.
            this.InitStageList(StageType.campaign);
            this.InitStageList(StageType.decoration);
            this.InitStageList(StageType.arena);

            ts = stopwatch.Elapsed;
            elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds,
                ts.Milliseconds / 10);

            stopwatch.Reset();
            stopwatch.Start();

            // The upgrade and rebirth tables come last, followed by the tip list.
            this.InitPlayerUpgradeTable();
            this.InitUnitUpgradeTable();
            this.InitUnitRebirthTable();
            this.InitTowerUpgradeTable();
            this.InitTrapUpgradeTable();
            this.InitItemUpgradeTable();
            this.InitTipList();

            ts = stopwatch.Elapsed;
            elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds,
                ts.Milliseconds / 10);
        }



        /////////////////////////////////////////////
        /////////////////////////////////////////////
        /////////////////////////////////////////////
        /////////////////////////////////////////////
        /////////////////////////////////////////////
        /////////////////////////////////////////////

        public List<MapNode> GetWeaponRange(string rangeId)
        {
            // Logs and returns null for an unknown rangeId. A weapon built with such an id gets a
            // null range.
            if (!weaponRangeDictionary.ContainsKey(rangeId))
            {
                Debug.Log("weaponRangeDictionary do not have key : " + rangeId);
                return null;
            }

            return weaponRangeDictionary[rangeId];
        }

        /////////////////////////////////////////////////
        private void InitWeaponRangeList()
        {
            // Set weaponRangeDictionary
            this.weaponRangeDictionary.Clear();

            // Groups the rows by rangeId, adding one MapNode per row in the order the rows come
            // back. For example, rows (r, 0, 1) and (r, 1, 0) give r the list [(0,1), (1,0)].
            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from range");

            while (q.Step())
            {
                string rangeId = q.GetString("rangeId");

                if (!this.weaponRangeDictionary.ContainsKey(rangeId))
                {
                    this.weaponRangeDictionary.Add(rangeId, new List<MapNode>());
                }

                this.weaponRangeDictionary[rangeId].Add(new MapNode(q.GetInteger("x"), q.GetInteger("y")));
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        private void InitEquipmentItemList(EquipmentType equipmentType, Dictionary<EquipmentType, List<ItemModel>> itemListByEquipmentType, Dictionary<string, ItemModel> itemDictionary)
        {
            // Ensures the per-type list exists and empties it, so repeated loading does not
            // duplicate entries for this equipment type.
            if (!itemListByEquipmentType.ContainsKey(equipmentType))
            {
                itemListByEquipmentType.Add(equipmentType, new List<ItemModel>());
            }
            itemListByEquipmentType[equipmentType].Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            // Selects equipment rows whose mainType column holds the enum's name, for example
            // EquipmentType.tool selects mainType "tool".
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from item where itemType=? and mainType=?");
            q.Bind("equipment");
            q.Bind(equipmentType.ToString());

            while (q.Step())
            {
                string itemId = q.GetString("itemId");
                // Integer flags are read as 1 meaning true and any other value meaning false.
                bool isCraftable = q.GetInteger("isCraftable") == 1 ? true : false;

                EquipmentModel equipmentModel = null;
                // Each type parses subType into its own enum. Enum.Parse throws ArgumentException
                // when the column holds a name the enum lacks.
                if (equipmentType == EquipmentType.weapon)
                {
                    string rangeId = q.GetString("rangeId");

                    WeaponType weaponType = (WeaponType)Enum.Parse(typeof(WeaponType), q.GetString("subType"));

                    equipmentModel = new WeaponModel(
                        itemId, q.GetString("name"), q.GetString("description"), q.GetString("icon"),
                        (ItemQuality)Enum.Parse(typeof(ItemQuality), q.GetString("itemQuality")),
                        q.GetInteger("isStackable") == 1 ? true : false,
                        isCraftable, q.GetInteger("durability"), q.GetInteger("requireLevel"),
                        weaponType, q.GetInteger("mainProp"), q.GetFloat("subProp"))
                    {
                        // Uses the object-initializer form to attach the range list after
                        // construction. The list is shared with weaponRangeDictionary, not copied.
                        range = GetWeaponRange(rangeId),
                    };
                }
                else if (equipmentType == EquipmentType.tool)
                {
                    equipmentModel = new ToolModel(
                        itemId, q.GetString("name"), q.GetString("description"), q.GetString("icon"),
                        (ItemQuality)Enum.Parse(typeof(ItemQuality), q.GetString("itemQuality")),
                        q.GetInteger("isStackable") == 1 ? true : false,
                        isCraftable, q.GetInteger("durability"), q.GetInteger("requireLevel"),
                        (ToolType)Enum.Parse(typeof(ToolType), q.GetString("subType")), q.GetInteger("mainProp"), q.GetFloat("subProp"));
                }
                else if (equipmentType == EquipmentType.accessory)
                {
                    equipmentModel = new AccessoryModel(
                        itemId, q.GetString("name"), q.GetString("description"), q.GetString("icon"),
                        (ItemQuality)Enum.Parse(typeof(ItemQuality), q.GetString("itemQuality")),
                        q.GetInteger("isStackable") == 1 ? true : false,
                        isCraftable, q.GetInteger("durability"), q.GetInteger("requireLevel"),
                        (AccessoryType)Enum.Parse(typeof(AccessoryType), q.GetString("subType")), q.GetInteger("mainProp"), q.GetFloat("subProp"));
                }
                else if (equipmentType == EquipmentType.armor)
                {
                    equipmentModel = new ArmorModel(
                        itemId, q.GetString("name"), q.GetString("description"), q.GetString("icon"),
                        (ItemQuality)Enum.Parse(typeof(ItemQuality), q.GetString("itemQuality")),
                        q.GetInteger("isStackable") == 1 ? true : false,
                        isCraftable, q.GetInteger("durability"), q.GetInteger("requireLevel"),
                        (ArmorType)Enum.Parse(typeof(ArmorType), q.GetString("subType")), q.GetInteger("mainProp"), q.GetFloat("subProp"));
                }

                // EquipmentItemModel에 option 관련 집어넣음
                if (equipmentModel != null)
                {
                    // A second query on the same open connection while the outer query is still
                    // stepping.
                    SQLiteQuery q2 = new SQLiteQuery(sQLiteDB, "select * from item_option where itemId=?");
                    q2.Bind(itemId);

                    while (q2.Step())
                    {
                        ItemOption itemOption = GetItemOption(q2.GetString("optionId"));

                        bool isSpellOption = q2.GetInteger("isSpellOption") == 1 ? true : false;

                        // Options without the spell flag are appended to basicOption2 in row
                        // order. A spell option is assigned rather than appended, so if an item
                        // has several, the last row wins.
                        if (!isSpellOption)
                        {
                            equipmentModel.basicOption2.Add(new ItemOptionSet(q2.GetString("optionId"), q2.GetInteger("optionLevel"), isSpellOption));
                        }
                        else
                        {
                            equipmentModel.spellOption = new ItemOptionSet(q2.GetString("optionId"), q2.GetInteger("optionLevel"), isSpellOption);
                        }
                    }
                    q2.Release();

                    itemList.Add(equipmentModel);
                    itemListByEquipmentType[equipmentType].Add(equipmentModel);
                    // Add throws if this itemId was already loaded, whether by another equipment
                    // type or by the same type.
                    itemDictionary.Add(itemId, equipmentModel);
                }

                if (isCraftable)
                {
                    // The materials are read by materialSetId but stored under the item's own
                    // itemId. Two items sharing one material set therefore each get their own copy
                    // of the list. A craftable item with no material rows gets no entry at all.
                    string materialSetId = q.GetString("materialSetId");

                    SQLiteQuery q2 = new SQLiteQuery(sQLiteDB, "select * from materialset_material where materialSetId=?");
                    q2.Bind(materialSetId);
                    while (q2.Step())
                    {
                        MaterialSet materialSet = new MaterialSet(itemId, q2.GetString("materialId"), q2.GetInteger("quantity"));
                        if (!materialSetDictionary.ContainsKey(itemId))
                        {
                            materialSetDictionary.Add(itemId, new List<MaterialSet>());
                        }
                        materialSetDictionary[itemId].Add(materialSet);
                    }
                    q2.Release();
                }
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        private void InitConsumableItemList(ConsumableType consumableType, Dictionary<string, ItemModel> itemDictionary)
        {
            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            // Selects every consumable row regardless of consumableType. The parameter decides
            // only how each row is turned into a model, so with scroll every consumable row's
            // subType must parse as a ScrollType.
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from item where itemType=?");
            q.Bind("consumable");

            while (q.Step())
            {
                string itemId = q.GetString("itemId");

                ConsumableModel consumableModel = null;
                if (consumableType == ConsumableType.scroll)
                {
                    ScrollType scrollType = (ScrollType)Enum.Parse(typeof(ScrollType), q.GetString("subType"));
                    ScrollModel scrollModel = new ScrollModel(
                       itemId, q.GetString("name"), q.GetString("description"), q.GetString("icon"),
                       (ItemQuality)Enum.Parse(typeof(ItemQuality), q.GetString("itemQuality")),
                       (ConsumableType)Enum.Parse(typeof(ConsumableType), q.GetString("mainType")), scrollType, q.GetInteger("mainProp"),
                       q.GetInteger("isStackable") == 1 ? true : false, q.GetInteger("isCraftable") == 1 ? true : false,
                       (ShopItemCurrencyType)Enum.Parse(typeof(ShopItemCurrencyType), q.GetString("currencyType")), q.GetInteger("currencyValue"));

                    consumableModel = scrollModel;
                }

                else if (consumableType == ConsumableType.book)
                {
                    Debug.LogError("Make book logic");
                }

                itemList.Add(consumableModel);
                itemDictionary.Add(itemId, consumableModel);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        private void InitMaterialItemList(Dictionary<string, ItemModel> itemDictionary)
        {
            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            // Material rows use mainType as a MaterialType name, while equipment rows use the same
            // column to select the EquipmentType.
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from item where itemType=?");
            q.Bind("material");

            while (q.Step())
            {
                string itemId = q.GetString("itemId");
                bool isCraftable = q.GetInteger("isCraftable") == 1 ? true : false;

                MaterialModel materialModel = null;
                // Currency type and value are read here as well as on scrolls, so these models can
                // carry a price.
                materialModel = new MaterialModel(
                    itemId, q.GetString("name"), q.GetString("description"), q.GetString("icon"),
                    (ItemQuality)Enum.Parse(typeof(ItemQuality), q.GetString("itemQuality")),
                    (MaterialType)Enum.Parse(typeof(MaterialType), q.GetString("mainType")),
                    q.GetInteger("isStackable") == 1 ? true : false,
                    isCraftable, q.GetInteger("mainProp"),
                    (ShopItemCurrencyType)Enum.Parse(typeof(ShopItemCurrencyType), q.GetString("currencyType")), q.GetInteger("currencyValue"));

                itemList.Add(materialModel);
                itemDictionary.Add(itemId, materialModel);
            }
            q.Release();
            sQLiteDB.Close();
        }

        //////
        // ItemSet
        //////
        private void InitItemSetList()
        {
            // Cleared here, unlike the item collections, which Init clears before its loaders run.
            itemSetList.Clear();
            itemSetDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";
            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from itemset");
            while (q.Step())
            {
                int itemSetId = q.GetInteger("itemSetId");
                // Collects the set's item ids and counts from itemset_item, in row order.
                List<ItemSetRecord> itemSetRecords = new List<ItemSetRecord>();
                SQLiteQuery q2 = new SQLiteQuery(sQLiteDB, "select * from itemset_item where itemSetId=?");
                q2.Bind(itemSetId);

                while (q2.Step())
                {
                    ItemSetRecord itemSetRecord = new ItemSetRecord(q2.GetString("itemId"), q2.GetInteger("count"));
                    itemSetRecords.Add(itemSetRecord);
                }
                q2.Release();

                ItemSetModel itemSetModel = new ItemSetModel(itemSetId, itemSetRecords);
                itemSetList.Add(itemSetModel);
                itemSetDictionary.Add(itemSetId, itemSetModel);
            }
            q.Release();
            sQLiteDB.Close();
        }


        //////
        // 데이타베이스 버전 확인을 위한 함수
        //////
        private void InitDatabaseInfo()
        {
            // Opens the static-table file only to read the version value, before any other table
            // is loaded.
            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";
            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from _database where key=?");
            q.Bind("version");
            while (q.Step())
            {
                databaseVersion = q.GetString("value");
            }
            q.Release();

            sQLiteDB.Close();
        }
        //////
        //Campaign
        //////

        private void InitCampaignList()
        {
            // Clears both collections so the list and the dictionary are rebuilt from the same
            // rows.
            this.campaignList.Clear();
            this.campaignDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            // Ascending odr sets the order of campaignList. A repeated campaignId throws in the
            // dictionary's Add.
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from campaign order by odr asc");

            while (q.Step())
            {
                string campaignId = q.GetString("campaignId");

                CampaignModel campaignModel = new CampaignModel(
                  campaignId,
                  (CampaignType)Enum.Parse(typeof(CampaignType), q.GetString("campaignType")),
                  q.GetString("name"), q.GetString("description"),
                  q.GetInteger("stageCount"),
                  q.GetString("icon"));

                this.campaignList.Add(campaignModel);
                this.campaignDictionary.Add(campaignId, campaignModel);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /// <summary>
        /// Rebuilds progress from the DDB list. Duplicate campaign ids resolve last-wins through
        /// SetCampaignProgress, and a null list throws in the foreach.
        /// </summary>
        public void InitCampaignProgress(List<DDBCampaignProgress> campaignProgress)
        {
            this.campaignProgressDictionary.Clear();

            foreach (var cp in campaignProgress)
            {
                CampaignProgress campaignProgressInstance = new CampaignProgress(cp.CampaignId, cp.LastPlayStageId, cp.MaxPlayStageId);
                this.SetCampaignProgress(campaignProgressInstance);
            }
        }

        /////////////////////////////////////////////////
        //////
        //// ChestProgress
        //////
        public void InitChestProgress(List<DDBChestProgress> chestProgress)
        {
            // Rebuilds chest progress. Each ChestType string must parse as the enum, and
            // duplicates resolve last-wins through SetChestProgress.
            this.chestProgressDictionary.Clear();

            foreach (var cp in chestProgress)
            {
                ChestProgress ChestProgressInstance = new ChestProgress((ChestType)Enum.Parse(typeof(ChestType), cp.ChestType), cp.Point, cp.Count);
                this.SetChestProgress(ChestProgressInstance);
            }
        }

        /////////////////////////////////////////////////
        //////
        // Act
        //////

        private void InitActList()
        {
            // Rebuilds the act list and its actId index from the act table.
            this.actList.Clear();
            this.actDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            // Rows come in whatever order the query returns them. A repeated actId throws in the
            // dictionary's Add.
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from act");

            while (q.Step())
            {
                int actId = q.GetInteger("actId");

                ActModel actModel = new ActModel(actId, q.GetInteger("nextAct"), q.GetString("campaignId"),
                                                    q.GetInteger("startStage"), q.GetString("name"), q.GetString("icon"));

                this.actList.Add(actModel);
                this.actDictionary.Add(actId, actModel);
            }
            q.Release();
            sQLiteDB.Close();
        }



        /////////////////////////////////////////////////
        //////
        //Stage
        //////

        private void InitStageList(StageType stageType)
        {
            // Clears only the collections for the requested type, so loading one type leaves the
            // others untouched.
            if (stageType == StageType.campaign)
            {
                this.campaignStageList.Clear();
                this.campaignStageDictionary.Clear();
            }
            else if (stageType == StageType.decoration)
            {
                this.decorationStageList.Clear();
                this.decorationStageDictionary.Clear();
            }
            else if (stageType == StageType.arena)
            {
            }

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            // Only rows of this stageType, in ascending stageId order. This gives the campaign
            // list its order, and the range pass below walks it in that order.
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from stage where stageType = ? order by stageId asc");
            q.Bind(stageType.ToString());

            while (q.Step())
            {
                int stageId = q.GetInteger("stageId");

                // get roomSetIds
                string[] roomSetIdStringArray = q.GetString("roomSetIds").Split(',');
                // The comma-separated text is parsed into ints, for example "3,7,12" gives [3, 7,
                // 12]. An empty cell or an empty piece such as "3,,7" throws a FormatException in
                // int.Parse.
                List<int> roomSetIds = Array.ConvertAll(roomSetIdStringArray, int.Parse).ToList();

                string campaignId = q.GetString("campaignId");
                int unitSetId = q.GetInteger("unitSetId");

                StageModel stageModel = new StageModel(
                    stageId, roomSetIds, q.GetInteger("thingSetId"), unitSetId, q.GetInteger("itemSetId"),
                    campaignId, q.GetInteger("actId"),
                    q.GetInteger("prevStageId"), q.GetInteger("nextStageId"),
                    (StageType)Enum.Parse(typeof(StageType), q.GetString("stageType")),
                    q.GetString("stageName"), q.GetInteger("unitCount"), q.GetInteger("level"),
                    (StageTheme)Enum.Parse(typeof(StageTheme), q.GetString("theme")), q.GetInteger("isMilestone") == 1 ? true : false);

                // Campaign stages go into the list only here; their dictionary is built in the
                // pass below. A repeated decoration stageId throws in the Add.
                if (stageType == StageType.campaign)
                {
                    this.campaignStageList.Add(stageModel);
                }
                else if (stageType == StageType.decoration)
                {
                    this.decorationStageList.Add(stageModel);
                    this.decorationStageDictionary.Add(stageId, stageModel);
                }
                else if (stageType == StageType.arena)
                {
                }
            }
            q.Release();
            sQLiteDB.Close();

            // after set all campaignStageList must set range
            if (stageType == StageType.campaign)
            {
                // For each campaign stage, builds cumulative frequency ranges from its unit set's
                // non-boss records. With records A (frequency 3) and B (frequency 5), A gets 0 to
                // 3, B gets 3 to 8, and the maximum is 8.
                for (int i = 0; i < campaignStageList.Count; i++)
                {
                    campaignStageList[i].stageUnitRangeList = new List<UnitRange>();

                    int index = 0;
                    // Needs InitStageUnitSetList to have run. With no matching set, the stage
                    // keeps an empty range list and a maximum of 0.
                    UnitSetModel unitSetModel = GetUnitSet(campaignStageList[i].unitSetId);
                    if (unitSetModel != null)
                    {
                        for (int j = 0; j < unitSetModel.unitSetRecords.Count; j++)
                        {
                            UnitRange unitRange = new UnitRange(
                                unitSetModel.unitSetRecords[j].unitId, campaignStageList[i].level,
                                index, index + unitSetModel.unitSetRecords[j].frequency);
                            campaignStageList[i].stageUnitRangeList.Add(unitRange);
                            index += unitSetModel.unitSetRecords[j].frequency;
                        }
                    }
                    // The total of all frequencies, which is the upper bound of the last range.
                    campaignStageList[i].maxStageUnitRangeValue = index;


                    // campaignStageDictionary
                    string campaignId = campaignStageList[i].campaignId;
                    // Groups stages by campaignId. A stageId already present within its campaign
                    // is logged and skipped, so the first one stays indexed while both remain in
                    // campaignStageList.
                    if (!campaignStageDictionary.ContainsKey(campaignId))
                    {
                        campaignStageDictionary.Add(campaignId, new Dictionary<int, StageModel>());
                    }

                    if (campaignStageDictionary[campaignId].ContainsKey(campaignStageList[i].stageId))
                    {
                        Debug.LogError("campaignStageDictionary[" + campaignId + "] already has key : " + campaignStageList[i].stageId);
                        continue;
                    }

                    campaignStageDictionary[campaignId].Add(campaignStageList[i].stageId, campaignStageList[i]);
                }
            }
        }

        /// <summary>
        /// Checks the campaign first and then the stage, logging which of the two was missing
        /// before returning null.
        /// </summary>
        public StageModel GetCampaignStageData(string campaignId, int stageId)
        {
            if (!campaignStageDictionary.ContainsKey(campaignId))
            {
                Debug.Log("campaignStageDictionary do not have key : " + campaignId);
                return null;
            }
            if (!campaignStageDictionary[campaignId].ContainsKey(stageId))
            {
                Debug.Log("campaignStageDictionary[" + campaignId + "] do not have key : " + stageId);
                return null;
            }
            return campaignStageDictionary[campaignId][stageId];
        }
        /// <summary>
        /// A missing decoration stage is logged as an error before null is returned.
        /// </summary>
        public StageModel GetDecorationStageData(int stageId)
        {
            if (!decorationStageDictionary.ContainsKey(stageId))
            {
                Debug.LogError("decorationStageDictionary do not have key : " + stageId);
                return null;
            }
            return decorationStageDictionary[stageId];
        }


        /////////////////////////////////////////////////
        //////
        //RoomSet
        //////

        private void InitRoomSetList()
        {
            this.roomSetList.Clear();
            this.roomSetDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from roomset");

            while (q.Step())
            {
                int roomSetId = q.GetInteger("roomSetId");

                // The roomIds column is handed over as raw text; RoomSetModel receives it
                // unparsed.
                RoomSetModel roomSetModel = new RoomSetModel(roomSetId, q.GetString("roomIds"));

                this.roomSetList.Add(roomSetModel);
                this.roomSetDictionary.Add(roomSetId, roomSetModel);
            }
            q.Release();
            sQLiteDB.Close();
        }


        /////////////////////////////////////////////////
        //////
        //Room
        //////

        private void InitRoomList()
        {
            // Rebuilds all three room collections, then replaces roomList with a new empty list
            // before filling it.
            this.roomList.Clear();
            this.roomDictionary.Clear();
            this.specificMapDictionary.Clear();

            this.roomList = new List<RoomModel>();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";
            sQLiteDB.Open(filePath);
            // Only rows with use equal to 1 are loaded, so rooms with any other value cannot be
            // found through GetRoom.
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from room where use = ?");
            q.Bind(1);

            while (q.Step())
            {
                int roomId = q.GetInteger("roomId");
                RoomModel roomModel = new RoomModel(roomId, q.GetInteger("unitWidth"), q.GetInteger("unitHeight"));

                // Each room's map is loaded from the Resources path "map/tiled/" plus its id, for
                // example room 105 gives "map/tiled/105". A missing asset, or one that is not a
                // TextAsset, is stored as null.
                string tiledMapFileName = "map/tiled/" + roomId;
                TextAsset textAsset = Resources.Load(tiledMapFileName) as TextAsset;

                this.roomList.Add(roomModel);
                this.roomDictionary.Add(roomId, roomModel);
                this.specificMapDictionary.Add(roomId, textAsset);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /// <summary>
        /// Parses the map JSON with Newtonsoft into a TiledMap and hands it to the overload below.
        /// A null textAsset throws at textAsset.text.
        /// </summary>
        public RoomModel SetMetaDataToRoomData(RoomModel roomData, TextAsset textAsset)
        {
            SYNONEX.TiledMap tiledMap = JsonConvert.DeserializeObject<SYNONEX.TiledMap>(textAsset.text);
            return SetMetaDataToRoomData(roomData, tiledMap);
        }

        /// <summary>
        /// Fills a room's per-cell metadata and object lists from a parsed map. The map must have
        /// layers named terrain, height_terrain, height_walk, height_flight, mask_unit and object,
        /// or the first lookup of a missing name throws KeyNotFoundException. The room's own lists
        /// and dictionaries are appended to, so running this twice on the same RoomModel adds every
        /// object twice.
        /// </summary>
        public RoomModel SetMetaDataToRoomData(RoomModel roomData, TiledMap map)
        {

            Dictionary<string, Layer> layerDictionary = new Dictionary<string, Layer>();
            foreach (Layer layer in map.layers)
            {
                // Add throws if two layers share a name.
                layerDictionary.Add(layer.name, layer);
            }

            // MapNode 먼저 집어넣어주고
            for (int y = 0; y < roomData.h; y++)
            {
                for (int x = 0; x < roomData.w; x++)
                {
                    // Layer data is row-major. With width 10, cell (3, 2) reads index 2 × 10 + 3 =
                    // 23.
                    roomData.metaNode[x, y].terrainType = layerDictionary["terrain"].data[y * roomData.w + x];
                    roomData.metaNode[x, y].terrainHeight = layerDictionary["height_terrain"].data[y * roomData.w + x];
                    // A 0 in the walk or flight layer means no explicit value, and the cell falls
                    // back to its terrain height. For example, terrain 2 with walk 0 gives
                    // walkHeight 2, while walk 4 gives walkHeight 4.
                    roomData.metaNode[x, y].walkHeight = layerDictionary["height_walk"].data[y * roomData.w + x] != 0 ? layerDictionary["height_walk"].data[y * roomData.w + x] : layerDictionary["height_terrain"].data[y * roomData.w + x];
                    roomData.metaNode[x, y].flightHeight = layerDictionary["height_flight"].data[y * roomData.w + x] != 0 ? layerDictionary["height_flight"].data[y * roomData.w + x] : layerDictionary["height_terrain"].data[y * roomData.w + x];

                    // Only cells whose mask_unit value equals 49 allow placing a unit; every other
                    // value gives false.
                    roomData.metaNode[x, y].isPossiblePutUnit = layerDictionary["mask_unit"].data[y * roomData.w + x] == 49 ? true : false;
                    // Entrance placement is allowed on every cell, whatever the layers hold.
                    roomData.metaNode[x, y].isPossiblePutUnitEntrance = true;
                }
            }


            // Object coordinates become cells by integer division: x / 24 and (y − 24) / 24. For
            // example, x 48 and y 72 give cell (2, 2).
            Layer objectLayer = layerDictionary["object"];
            // 유닛이 밟고 있는 타일에 대한 정보 처리
            foreach (TiledObject tiledObject in objectLayer.objects)
            {
                // gid 51 objects always record a unit position. Only those with a non-empty
                // objectId also become unit ops, and a life of 0 is rewritten to −1 before the
                // properties are stored.
                if (tiledObject.gid == 51)
                {
                    MapNode mapNode = new MapNode(tiledObject.x / 24, (tiledObject.y - 24) / 24);
                    roomData.unitPosition.Add(mapNode);

                    if (tiledObject.properties.objectId != null && !tiledObject.properties.objectId.Equals(string.Empty))
                    {
                        if (tiledObject.properties.life == 0)
                        {
                            tiledObject.properties.life = -1;
                        }

                        roomData.unitOpList.Add(tiledObject.properties);
                        roomData.SetUnitOpToDictionary(mapNode, tiledObject.properties);
                    }
                }
                else if (tiledObject.gid == 58 || tiledObject.gid == 53 || tiledObject.gid == 52 || tiledObject.gid == 55 || tiledObject.gid == 56 || tiledObject.gid == 57 || tiledObject.gid == 59 || tiledObject.gid == 60 || tiledObject.gid == 61 || tiledObject.gid == 62 || tiledObject.gid == 63 || tiledObject.gid == 64)
                {
                    // These gids become thing ops. A direction cast to 0 is rewritten to
                    // Direction.down, and a life of 0 to −1, before the properties are stored and
                    // indexed by cell.
                    string objectId = tiledObject.properties.objectId;
                    ThingType thingType = ThingType.none;
                    if (tiledObject.properties.objectType != null)
                    {
                        thingType = (ThingType)Enum.Parse(typeof(ThingType), tiledObject.properties.objectType);
                    }
                    if ((int)tiledObject.properties.direction == 0)
                    {
                        tiledObject.properties.direction = Direction.down;
                    }
                    if (tiledObject.properties.life == 0)
                    {
                        tiledObject.properties.life = -1;
                    }

                    roomData.thingOpList.Add(tiledObject.properties);
                    int x = tiledObject.x / 24;
                    int y = (tiledObject.y - 24) / 24;
                    roomData.SetThingOpToDictionary(new MapNode(x, y), tiledObject.properties);

                    // For gid 52 only, a walk or flight height still 0 after the layer fallback
                    // above is derived from terrain height. Both are 0 only when terrain height is
                    // also 0, so such a cell ends with walkHeight −1 and flightHeight 2.
                    if (tiledObject.gid == 52)
                    {
                        if (roomData.metaNode[x, y].walkHeight == 0)
                        {
                            roomData.metaNode[x, y].walkHeight = roomData.metaNode[x, y].terrainHeight - 1;
                        }
                        if (roomData.metaNode[x, y].flightHeight == 0)
                        {
                            roomData.metaNode[x, y].flightHeight = roomData.metaNode[x, y].terrainHeight + 2;
                        }
                    }
                }
                else if (tiledObject.gid == 66)
                {
                    // Markers are indexed by their contents property in two dictionaries. Two
                    // markers with the same contents make the Add throw.
                    roomData.markerOpList.Add(tiledObject.properties);
                    roomData.markerMapnodeObjectPropertySetDictionary.Add(tiledObject.properties.contents, new MapNodeObjectPropertySet(new MapNode(tiledObject.x / 24, (tiledObject.y - 24) / 24), tiledObject.properties));
                    roomData.markerMapNodeDictionary.Add(tiledObject.properties.contents, new MapNode(tiledObject.x / 24, (tiledObject.y - 24) / 24));
                }
                else if (tiledObject.gid == 54)
                {
                    // Item objects: the objectId must be a loaded itemId, or itemData is null and
                    // the type check throws.
                    string objectId = tiledObject.properties.objectId;
                    ItemType itemType = ItemType.none;
                    if (tiledObject.properties.objectType != null)
                    {
                        itemType = (ItemType)Enum.Parse(typeof(ItemType), tiledObject.properties.objectType);
                    }
                    if ((int)tiledObject.properties.direction == 0)
                    {
                        tiledObject.properties.direction = Direction.down;
                    }
                    ItemModel itemData = RepositoryManager.Instance.GetItemData(objectId);
                    if (itemData.itemType == ItemType.material)
                    {
                        MaterialModel materialModel = (MaterialModel)itemData;
                        // Coin objects always take the model's quantity. Other materials take it
                        // only when the map gave 0, so map quantity 5 stays 5 while 0 becomes the
                        // model's value.
                        if (materialModel.materialType == MaterialType.coin)
                        {
                            tiledObject.properties.quantity = materialModel.quantity;
                        }
                        else if (tiledObject.properties.quantity == 0)
                        {
                            tiledObject.properties.quantity = materialModel.quantity;
                        }
                    }
                    roomData.itemOpList.Add(tiledObject.properties);
                    roomData.SetItemOpToDictionary(new MapNode(tiledObject.x / 24, (tiledObject.y - 24) / 24), tiledObject.properties);
                }
                else if (tiledObject.gid == 65)
                {
                    // Tower objects get the same direction default as things, and a missing camp
                    // is filled before the properties are stored.
                    string objectId = tiledObject.properties.objectId;
                    TowerType towerType = TowerType.none;
                    if (tiledObject.properties.objectType != null)
                    {
                        towerType = (TowerType)Enum.Parse(typeof(TowerType), tiledObject.properties.objectType);
                    }
                    if ((int)tiledObject.properties.direction == 0)
                    {
                        tiledObject.properties.direction = Direction.down;
                    }
                    // A tower with no camp gets the default "camp_c".
                    if (tiledObject.properties.camp == null || tiledObject.properties.camp.Equals(string.Empty))
                    {
                        tiledObject.properties.camp = "camp_c";
                    }

                    TowerModel tower = RepositoryManager.Instance.GetTowerData(objectId);

                    roomData.towerOpList.Add(tiledObject.properties);
                    roomData.SetTowerOpToDictionary(new MapNode(tiledObject.x / 24, (tiledObject.y - 24) / 24), tiledObject.properties);
                }
            }

            return roomData;
        }

        /// <summary>
        /// Returns the stored RoomModel itself, not a copy. Anything SetMetaDataToRoomData writes
        /// into it stays for every later caller of GetRoom.
        /// </summary>
        public RoomModel GetRoom(int roomId)
        {
            if (!roomDictionary.ContainsKey(roomId))
            {
                Debug.Log("roomDictionary do not have key: " + roomId);
                return null;
            }
            RoomModel roomData = roomDictionary[roomId];

            return roomData;
        }


        /////////////////////////////////////////////////
        ///////
        // Unit
        ///////

        public void InitStageUnitList()
        {
            // Rebuilds the template unit list and index from the unit table, replacing the list
            // object after clearing it.
            this.stageUnitList.Clear();
            this.stageUnitDictionary.Clear();

            this.stageUnitList = new List<UnitModel>();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            // Every template unit gets the load time as its creation time. Unit type and grade
            // strings must parse as their enums.
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from unit");

            while (q.Step())
            {
                string unitId = q.GetString("unitId");

                UnitModel unitModel = new UnitModel(
                    unitId, (UnitType)Enum.Parse(typeof(UnitType), q.GetString("unitType")),
                    (UnitGrade)Enum.Parse(typeof(UnitGrade), q.GetString("unitGrade")),
                    q.GetString("name"),
                    q.GetInteger("baseAttack"), q.GetInteger("baseEfficiency"), q.GetInteger("baseDefense"),
                    q.GetInteger("baseLife"), q.GetInteger("baseMagicAttack"), q.GetInteger("baseMagicResist"), DateTime.Now);

                this.stageUnitList.Add(unitModel);
                this.stageUnitDictionary.Add(unitId, unitModel);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // unit set
        ///////

        public void InitStageUnitSetList()
        {
            this.unitSetList.Clear();
            this.unitSetDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from unitset");

            while (q.Step())
            {
                // Non-boss rows are kept in row order for range building. Boss rows are held
                // apart, and if several are flagged the last one wins; with none, the boss record
                // stays null.
                int unitSetId = q.GetInteger("unitSetId");
                List<UnitSetRecord> unitSetRecords = new List<UnitSetRecord>();
                UnitSetRecord bossUnitSetRecord = null;

                SQLiteQuery q2 = new SQLiteQuery(sQLiteDB, "select * from unitset_unit where unitSetId=?");
                q2.Bind(unitSetId);
                while (q2.Step())
                {
                    UnitSetRecord unitSetRecord = new UnitSetRecord(q2.GetString("unitId"), q2.GetInteger("frequency"), q2.GetInteger("isBoss") == 1 ? true : false);
                    if (!unitSetRecord.isBoss)
                    {
                        unitSetRecords.Add(unitSetRecord);
                    }
                    else
                    {
                        bossUnitSetRecord = unitSetRecord;
                    }
                }
                q2.Release();

                UnitSetModel unitSetModel = new UnitSetModel(
                    unitSetId, unitSetRecords, bossUnitSetRecord);

                this.unitSetList.Add(unitSetModel);
                this.unitSetDictionary.Add(unitSetId, unitSetModel);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /// <summary>
        /// Logs and returns null when a template unit has no style.
        /// </summary>
        public UnitStyle GetStageUnitStyle(string unitId)
        {
            if (!stageUnitStyleDictionary.ContainsKey(unitId))
            {
                Debug.Log("stageUnitStyleDictionary do not have key :" + unitId);
                return null;
            }

            return stageUnitStyleDictionary[unitId];
        }

        /// <summary>
        /// Needs the template units loaded first. A style row whose unitId is not a known unit
        /// makes unitModel null, and the type check throws.
        /// </summary>
        public void InitStageUnitStyleList()
        {
            this.stageUnitStyleDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from style_unit");

            while (q.Step())
            {
                string unitId = q.GetString("unitId");

                UnitModel unitModel = GetStageUnit(unitId);
                // Human and giant units get the full style with hair, mustache and cloth values.
                // Skeleton and goblin units get only hair and skin colors, and other unit types
                // get no style.
                if (unitModel.unitType == UnitType.human || unitModel.unitType == UnitType.giant)
                {
                    HumanUnitStyle humanUnitStyle = new HumanUnitStyle(
                        unitId, q.GetString("hairColor"), q.GetString("skinColor"), q.GetString("clothColor"),
                        q.GetInteger("hairStyle"), q.GetInteger("mustacheStyle"), q.GetInteger("clothStyle"));

                    this.stageUnitStyleDictionary.Add(unitId, humanUnitStyle);
                }
                else if (unitModel.unitType == UnitType.skeleton || unitModel.unitType == UnitType.goblin)
                {
                    UnitStyle unitStyle = new UnitStyle(
                        unitId, q.GetString("hairColor"), q.GetString("skinColor"));

                    this.stageUnitStyleDictionary.Add(unitId, unitStyle);
                }
                else
                {

                }

            }
            q.Release();
            sQLiteDB.Close();
        }


        /// <summary>
        /// Ensures the nested dictionaries exist, then replaces the asset list for that theme and
        /// size. For a 12×8 room the folder is "map/&lt;theme name&gt;/seed_12_8". Assets in that
        /// folder that are not TextAssets become null entries.
        /// </summary>
        private void InitTiledMapHelper(StageTheme theme, int roomSizeWidth, int roomSizeHeight)
        {
            if (!seedMapDictionary.ContainsKey(theme))
            {
                seedMapDictionary.Add(theme, new Dictionary<int, Dictionary<int, List<TextAsset>>>());
            }
            if (!seedMapDictionary[theme].ContainsKey(roomSizeWidth))
            {
                seedMapDictionary[theme].Add(roomSizeWidth, new Dictionary<int, List<TextAsset>>());
            }
            if (!seedMapDictionary[theme][roomSizeWidth].ContainsKey(roomSizeHeight))
            {
                seedMapDictionary[theme][roomSizeWidth].Add(roomSizeHeight, new List<TextAsset>());
            }

            string tiledMapFileName = "map/" + theme.ToString() + "/seed_" + roomSizeWidth.ToString() + "_" + roomSizeHeight.ToString();
            TextAsset[] textAssets = Array.ConvertAll(Resources.LoadAll(tiledMapFileName), item => item as TextAsset);
            seedMapDictionary[theme][roomSizeWidth][roomSizeHeight] = textAssets.ToList();
        }

        /// <summary>
        /// Rebuilds the full color list, its three subsets and the id index from the color table.
        /// </summary>
        private void InitColorList()
        {
            this.colorSetList.Clear();
            this.hairColorSetList.Clear();
            this.skinColorSetList.Clear();
            this.clothColorSetList.Clear();

            this.colorDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from color");

            while (q.Step())
            {
                string colorId = q.GetString("colorId");

                // Channels are stored as 0–255 and scaled into Unity's 0–1 range, for example 255
                // gives 1.0 and 128 gives about 0.502.
                Color color = new Color(q.GetInteger("red") / 255.0f, q.GetInteger("green") / 255.0f, q.GetInteger("blue") / 255.0f, q.GetInteger("alpha") / 255.0f);
                //새로운 color 값을 colorSetList에 추가
                this.colorSetList.Add(new ColorSet(colorId, color));
                //새로운 color 값을 colorDictionary에 추가  
                this.colorDictionary.Add(colorId, color);

                // Matches the substring anywhere in the id, not only at the start, and the three
                // tests are independent, so one id can land in several subsets.
                if (colorId.Contains("hair_"))
                {
                    this.hairColorSetList.Add(new ColorSet(colorId, color));
                }
                if (colorId.Contains("skin_"))
                {
                    this.skinColorSetList.Add(new ColorSet(colorId, color));
                }
                if (colorId.Contains("cloth_"))
                {
                    this.clothColorSetList.Add(new ColorSet(colorId, color));
                }
            }
            q.Release();
            sQLiteDB.Close();
        }

        /// <summary>
        /// The stored alpha is never returned; the alpha argument replaces it, with 1 as the
        /// default. Color is a struct, so setting a on the local copy leaves the dictionary's value
        /// alone. An unknown id gives opaque Color.white whatever alpha was asked for.
        /// </summary>
        public Color GetColor(string colorId, float alpha = 1.0f)
        {
            if (this.colorDictionary.ContainsKey(colorId))
            {
                Color color = this.colorDictionary[colorId];
                color.a = alpha;
                return color;
            }
            else
            {
                return Color.white;
            }
        }


        /////////////////////////////////////////////////
        ///////
        //Theme
        ///////

        //theme 정보를 담고있는 table에서 정보를 통해 themeList를 만든다.
        private void InitThemeList()
        {
            // Rebuilds the theme list from the theme table together with each theme's block rows.
            this.themeList.Clear();
            this.themeDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from theme");

            while (q.Step())
            {
                string themeName = q.GetString("themeName");

                // Block rows for this theme are read by a second query on the same connection
                // while the outer query is still stepping.
                SQLiteQuery q2 = new SQLiteQuery(sQLiteDB, "select * from theme_block where themeName=?");
                q2.Bind(themeName);

                List<BlockInfo> blockInfo = new List<BlockInfo>();
                while (q2.Step())
                {
                    blockInfo.Add(new BlockInfo(q2.GetInteger("tileId"), q2.GetString("blockName")));
                }
                q2.Release();


                // Color columns hold color ids resolved through GetColor, so unknown ids come out
                // white. The sun rotation columns are Euler angles in degrees, as Quaternion.Euler
                // takes them.
                ThemeInfo themeInfo = new ThemeInfo(q.GetString("themeName"), blockInfo,
                    GetColor(q.GetString("themeColor"), 1.0f), GetColor(q.GetString("lightColor"), 1.0f), GetColor(q.GetString("skyColor"), 1.0f),
                    q.GetFloat("intensity"), q.GetFloat("lacunarity"), Quaternion.Euler(q.GetFloat("sunRotationX"), q.GetFloat("sunRotationY"), q.GetFloat("sunRotationZ")));

                this.themeList.Add(themeInfo);
            }
            q.Release();
            sQLiteDB.Close();
        }


        /////////////////////////////////////////////////
        ///////
        //ThingSet
        ///////

        private void InitThingSetList()
        {
            // Rebuilds the thing sets from the thingset table together with their thingset_thing
            // rows.
            this.thingSetList.Clear();
            this.thingSetDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";
            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from thingset");

            while (q.Step())
            {
                int thingSetId = q.GetInteger("thingSetId");
                List<ThingSetRecord> thingSetRecords = new List<ThingSetRecord>();
                SQLiteQuery q2 = new SQLiteQuery(sQLiteDB, "select * from thingset_thing where thingSetId=?");
                q2.Bind(thingSetId);

                while (q2.Step())
                {
                    // Each record pairs a thingId with a count, kept in row order.
                    ThingSetRecord thingSetRecord = new ThingSetRecord(q2.GetString("thingId"), q2.GetInteger("count"));
                    thingSetRecords.Add(thingSetRecord);
                }
                q2.Release();

                ThingSetModel thingSetModel = new ThingSetModel(thingSetId, thingSetRecords);

                this.thingSetList.Add(thingSetModel);
                this.thingSetDictionary.Add(thingSetId, thingSetModel);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        //Thing
        ///////

        private void InitThingList()
        {
            // Rebuilds the thing list and its id index from the thing table.
            this.thingList.Clear();
            this.thingDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from thing");

            while (q.Step())
            {
                string thingId = q.GetString("thingId");
                // The obstacle flag uses the same 1-means-true rule as the other integer flags.
                ThingModel thingModel = new ThingModel(thingId, (ThingType)Enum.Parse(typeof(ThingType), q.GetString("thingType")), q.GetInteger("isObstacle") == 1 ? true : false);

                this.thingList.Add(thingModel);
                this.thingDictionary.Add(thingId, thingModel);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /// <summary>
        /// Logs and returns null for an unknown thing id.
        /// </summary>
        public ThingModel GetThingData(string thingId)
        {
            if (!thingDictionary.ContainsKey(thingId))
            {
                Debug.Log("thingDictionary do not have key : " + thingId);
                return null;
            }
            ThingModel thingModel = this.thingDictionary[thingId];
            return thingModel;
        }


        /////////////////////////////////////////////////
        ///////
        //Tower
        ///////

        private void InitTowerList()
        {
            // Rebuilds the tower list and its id index from the tower table.
            this.towerList.Clear();
            this.towerDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from tower");

            while (q.Step())
            {
                string towerId = q.GetString("towerId");
                // towerType must be an enum name. Life and attack are the base values from the
                // row.
                TowerModel towerModel = new TowerModel(towerId, (TowerType)Enum.Parse(typeof(TowerType), q.GetString("towerType")), q.GetInteger("life"), q.GetInteger("attack"));

                this.towerList.Add(towerModel);
                this.towerDictionary.Add(towerId, towerModel);
            }
            q.Release();
            sQLiteDB.Close();
        }


        /////////////////////////////////////////////////
        ///////
        //Trap
        ///////

        private void InitTrapList()
        {
            // Rebuilds the trap list and its id index from the trap table.
            this.trapList.Clear();
            this.trapDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from trap");

            while (q.Step())
            {
                string trapId = q.GetString("trapId");
                TrapModel trapModel = new TrapModel(trapId, (TrapType)Enum.Parse(typeof(TrapType), q.GetString("trapType")), q.GetInteger("attack"));

                this.trapList.Add(trapModel);
                this.trapDictionary.Add(trapId, trapModel);
            }
            q.Release();
            sQLiteDB.Close();
        }


        /////////////////////////////////////////////////
        ////////
        // Propmap Table
        ////////

        private void InitPropMap()
        {
            // Builds a unitType → unitProp → PropMap table. A repeated pair is logged and
            // overwritten, so the last row wins, unlike the upgrade tables, which keep the first
            // row.
            this.propMapDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from propmap");

            while (q.Step())
            {
                UnitType unitType = (UnitType)Enum.Parse(typeof(UnitType), q.GetString("unitType"));
                UnitProp unitProp = (UnitProp)Enum.Parse(typeof(UnitProp), q.GetString("unitProp"));
                PropMap propMap = new PropMap(q.GetFloat("baseValue"), q.GetFloat("levelMultiplier"), q.GetFloat("strengthMultiplier"), q.GetFloat("dexterityMultiplier"), q.GetFloat("vitalityMultiplier"), q.GetFloat("intelligenceMultiplier"));

                if (!propMapDictionary.ContainsKey(unitType))
                {
                    propMapDictionary.Add(unitType, new Dictionary<UnitProp, PropMap>());
                }

                if (!propMapDictionary[unitType].ContainsKey(unitProp))
                {
                    propMapDictionary[unitType].Add(unitProp, propMap);
                }
                else
                {
                    Debug.Log("something wrong here. debug it. fix it.");
                    propMapDictionary[unitType][unitProp] = propMap;
                }

            }
            q.Release();
            sQLiteDB.Close();
        }

        /// <summary>
        /// Checks the unit type first and then the prop, logging which of the two was missing
        /// before returning null.
        /// </summary>
        public PropMap GetPropMap(UnitType unitType, UnitProp unitProp)
        {
            if (!propMapDictionary.ContainsKey(unitType))
            {
                Debug.Log("propMapDictionary do not have key :" + unitType.ToString());
                return null;
            }
            if (!propMapDictionary[unitType].ContainsKey(unitProp))
            {
                Debug.Log("propMapDictionary[" + unitType.ToString() + "] do not have key :" + unitProp.ToString());
                return null;
            }

            return propMapDictionary[unitType][unitProp];
        }


        /////////////////////////////////////////////////
        ///////
        // Option
        ///////
        public void InitOptionList()
        {
            // Rebuilds the option list and its id index. Each mask column is passed through its
            // EnumUtil helper before the ItemOption is built.
            this.itemOptionList.Clear();
            this.itemOptionDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from option");

            while (q.Step())
            {
                string optionId = q.GetString("optionId");
                string equipmentMask = q.GetString("equipmentMask");
                EquipmentType equipmentType = EnumUtil.GetEqupimentMask(equipmentMask);
                string armorMask = q.GetString("armorMask");
                ArmorType armorType = EnumUtil.GetArmorMask(armorMask);
                string weaponMask = q.GetString("weaponMask");
                WeaponType weaponType = EnumUtil.GetWeaponMask(weaponMask);
                string toolMask = q.GetString("toolMask");
                ToolType toolType = EnumUtil.GetToolMask(toolMask);
                string accessoryMask = q.GetString("accessoryMask");
                AccessoryType accessoryType = EnumUtil.GetAccessoryMask(accessoryMask);
                string qualityMask = q.GetString("qualityMask");
                ItemQuality itemQuality = EnumUtil.GetQualityMask(qualityMask);

                ItemOption itemOption = new ItemOption(
                    optionId, equipmentType, armorType, weaponType, toolType, accessoryType,
                    (UnitProp)Enum.Parse(typeof(UnitProp), q.GetString("unitProp")), q.GetInteger("baseValue"), q.GetInteger("addValue"));

                this.itemOptionList.Add(itemOption);
                this.itemOptionDictionary.Add(optionId, itemOption);
            }
            q.Release();
            sQLiteDB.Close();
        }
        /////////////////////////////////////////////////
        ///////
        // Spell
        ///////
        public SpellModel GetSpellData(string spellId)
        {
            // Logs and returns null for an unknown spell.
            if (!spellDictionary.ContainsKey(spellId))
            {
                Debug.Log("spellDictionary do not have key : " + spellId);
                return null;
            }
            return spellDictionary[spellId];
        }
        /// <summary>
        /// Rebuilds spellDictionary from the spell table. A repeated spellId throws in the Add.
        /// </summary>
        public void InitSpellList()
        {
            this.spellDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from spell");

            while (q.Step())
            {
                string spellId = q.GetString("spellId");
                SpellModel spellModel = new SpellModel(spellId, q.GetString("name"), q.GetString("icon"), q.GetString("description"), q.GetFloat("sp"),
                    q.GetInteger("slotIndex"), q.GetInteger("coolTime"));
                this.spellDictionary.Add(spellId, spellModel);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // ShopItem
        ///////
        public ShopItemModel GetShopItem(string shopItemId)
        {
            if (!shopItemDictionary.ContainsKey(shopItemId))
            {
                Debug.Log("shopItemDictionary do not have key : " + shopItemId);
                return null;
            }
            return shopItemDictionary[shopItemId];
        }

        /// <summary>
        /// Returns the live list for that type, or null when no shop item of that type was loaded.
        /// </summary>
        public List<ShopItemModel> GetShopItemList(ShopItemType shopItemType)
        {
            if (!shopItemDictionaryByShopItemType.ContainsKey(shopItemType))
            {
                return null;
            }
            return shopItemDictionaryByShopItemType[shopItemType];
        }


        /// <summary>
        /// Loads only rows with use equal to 1 and groups them by ShopItemType in the order the
        /// query returns them.
        /// </summary>
        public void InitShopItemList()
        {
            this.shopItemDictionary.Clear();
            this.shopItemDictionaryByShopItemType.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from shopitem where use = ?");
            q.Bind(1);

            while (q.Step())
            {
                string shopItemId = q.GetString("shopItemId");
                string name = q.GetString("name");
                string description = q.GetString("description");
                string icon = q.GetString("icon");
                ShopItemType shopItemType = (ShopItemType)Enum.Parse(typeof(ShopItemType), q.GetString("shopItemType"));
                int shopItemValue = q.GetInteger("shopItemValue");
                int shopItemValue2 = q.GetInteger("shopItemValue2");
                string itemId = q.GetString("itemId");
                ShopItemCurrencyType currencyType = (ShopItemCurrencyType)Enum.Parse(typeof(ShopItemCurrencyType), q.GetString("currencyType"));
                int currencyValue = q.GetInteger("currencyValue");

                ShopItemModel shopItem = new ShopItemModel(
                    shopItemId, name, description, icon, shopItemType, shopItemValue, shopItemValue2, itemId, currencyType, currencyValue);

                this.shopItemDictionary.Add(shopItemId, shopItem);

                if (!shopItemDictionaryByShopItemType.ContainsKey(shopItemType))
                {
                    shopItemDictionaryByShopItemType.Add(shopItemType, new List<ShopItemModel>());
                }
                shopItemDictionaryByShopItemType[shopItemType].Add(shopItem);
            }
            q.Release();
            sQLiteDB.Close();
        }



        /////////////////////////////////////////////////
        /////////////////////////////////////////////////

        //////
        // Formation
        //////
        public void InitFormationList(List<DDBFormation> formationSet)
        {
            // Rebuilds all three formation views from the DDB list. A null UnitId becomes the
            // empty string, and such empty slots are indexed by slot only. A repeated slot index
            // or unitId makes the matching Add throw.
            this.formationList.Clear();
            this.formationDictionaryFromSlotIndex.Clear();
            this.formationDictionaryFromUnitId.Clear();

            foreach (DDBFormation formation in formationSet)
            {
                int slotIndex = formation.SlotIndex;
                string unitId = formation.UnitId != null ? formation.UnitId : string.Empty;
                bool isLocked = formation.IsLocked;

                Formation formationInstance = new Formation(slotIndex, unitId, isLocked);

                this.formationList.Add(formationInstance);
                this.formationDictionaryFromSlotIndex.Add(slotIndex, formationInstance);
                if (unitId != null && !unitId.Equals(string.Empty))
                {
                    this.formationDictionaryFromUnitId.Add(unitId, formationInstance);
                }
            }
        }

        /// <summary>
        /// Builds one owned unit from its DDB form: the model, its meta and, for known unit types,
        /// its style. UnitMeta and UnitStyle on the DDB object must be non-null for the types that
        /// read them. CreationDateTime is read with DateTime.Parse, which throws on text it cannot
        /// parse.
        /// </summary>
        public void AddUnit(DDBUnit unit)
        {
            string unitId = unit.UnitId;
            UnitModel unitModel = new UnitModel(
                    unitId, (UnitType)Enum.Parse(typeof(UnitType), unit.UnitType), (UnitGrade)Enum.Parse(typeof(UnitGrade), unit.UnitGrade), unit.Name,
                    unit.BaseAttack, unit.BaseEfficiency, unit.BaseDefense, unit.BaseLife, unit.BaseMagicAttack, unit.BaseMagicResist, DateTime.Parse(unit.CreationDateTime));

            this.playerUnitList.Add(unitModel);
            this.playerUnitDictionary.Add(unitId, unitModel);

            // unitMeta
            UnitMeta unitMeta = new UnitMeta(
                    unitId, unit.UnitMeta.Level, unit.UnitMeta.Exp, unit.UnitMeta.Rebirth);

            // The model and the stored meta share one UnitMeta object, so UpdatePlayerUnitMeta
            // changes are seen through unitModel.unitMeta.
            unitModel.unitMeta = unitMeta;
            // Passing false keeps the call from writing a unit_meta row.
            this.PutPlayerUnitMeta(unitMeta, false);

            // unitStyle
            if (unitModel.unitType == UnitType.human || unitModel.unitType == UnitType.giant)
            {
                HumanUnitStyle humanUnitStyle = new HumanUnitStyle(
                        unitId, unit.UnitStyle.HairColor, unit.UnitStyle.SkinColor, unit.UnitStyle.ClothColor,
                        unit.UnitStyle.HairStyle, unit.UnitStyle.MustacheStyle, unit.UnitStyle.ClothStyle);

                this.playerUnitStyleList.Add(humanUnitStyle);
                this.playerUnitStyleDictionary.Add(unitId, humanUnitStyle);
            }
            else if (unitModel.unitType == UnitType.skeleton || unitModel.unitType == UnitType.goblin)
            {
                UnitStyle unitStyle = new UnitStyle(
                        unitId, unit.UnitStyle.HairColor, unit.UnitStyle.SkinColor);

                this.playerUnitStyleList.Add(unitStyle);
                this.playerUnitStyleDictionary.Add(unitId, unitStyle);
            }
        }


        /// <summary>
        /// Empties unit, meta and style collections before adding, so a null list leaves the player
        /// with no units. A repeated UnitId throws inside AddUnit.
        /// </summary>
        public void InitUnitList(List<DDBUnit> unitList)
        {
            Debug.Log("RepositoryManager.InitUnitList()");
            Debug.Log("unitList.Count : " + (unitList != null ? unitList.Count : 0));

            this.playerUnitList.Clear();
            this.playerUnitDictionary.Clear();

            this.playerUnitMetaList.Clear();
            this.playerUnitMetaDictionary.Clear();

            this.playerUnitStyleList.Clear();
            this.playerUnitStyleDictionary.Clear();

            if (unitList != null)
            {
                foreach (var unit in unitList)
                {
                    this.AddUnit(unit);
                }
            }
        }


        /////////////////////////////////////////////////
        //////
        //// Chest
        //////
        public void InitChestList(ChestListResponse chestListResponse)
        {
            // Splits the response into reward and gift chests and rebuilds each group; both lists
            // must be non-null.
            List<DDBChest> rewardChestList = chestListResponse.RewardChest;
            List<DDBChest> giftChestList = chestListResponse.GiftChest;

            this.InitRewardChest(rewardChestList);
            this.InitGiftChest(giftChestList);
        }

        /// <summary>
        /// Rebuilds reward chests indexed by slot and haveId, and a repeat of either throws in the
        /// Add. A missing expire or open time becomes the load time, and reward chests get no
        /// payload.
        /// </summary>
        public void InitRewardChest(List<DDBChest> chestList)
        {
            this.rewardChestList.Clear();
            this.rewardChestDictionaryBySlotIndex.Clear();
            this.rewardChestDictionaryByHaveId.Clear();

            foreach (DDBChest chest in chestList)
            {
                string haveId = chest.HaveId;

                ChestType chestType = (ChestType)Enum.Parse(typeof(ChestType), chest.ChestType);

                ChestModel chestModel = new ChestModel(
                    haveId, chestType, (ChestGrade)Enum.Parse(typeof(ChestGrade), chest.ChestGrade),
                    (ChestStatus)Enum.Parse(typeof(ChestStatus), chest.ChestStatus),
                    chest.SlotIndex, DateTime.Parse(chest.CreationDateTime),
                    chest.ExpireDateTime != null ? DateTime.Parse(chest.ExpireDateTime) : DateTime.Now,
                    chest.OpenDateTime != null ? DateTime.Parse(chest.OpenDateTime) : DateTime.Now,
                    null);

                this.rewardChestList.Add(chestModel);
                this.rewardChestDictionaryBySlotIndex.Add(chestModel.slotIndex, chestModel);
                this.rewardChestDictionaryByHaveId.Add(chestModel.haveId, chestModel);
            }
        }

        /// <summary>
        /// Returns null without logging when no reward chest has that haveId.
        /// </summary>
        public ChestModel GetRewardChest(string haveId)
        {
            if (!this.rewardChestDictionaryByHaveId.ContainsKey(haveId))
            {
                return null;
            }
            return this.rewardChestDictionaryByHaveId[haveId];
        }
        /// <summary>
        /// Does nothing for an unknown haveId. Otherwise it drops the chest from the list and both
        /// indexes, using the chest's own slot.
        /// </summary>
        public void RemoveRewardChest(string haveId)
        {
            ChestModel chestModel = GetRewardChest(haveId);
            if (chestModel != null)
            {
                this.rewardChestList.Remove(chestModel);
                this.rewardChestDictionaryBySlotIndex.Remove(chestModel.slotIndex);
                this.rewardChestDictionaryByHaveId.Remove(chestModel.haveId);
            }
        }


        /// <summary>
        /// Returns null without logging when no gift chest has that haveId.
        /// </summary>
        public ChestModel GetGiftChest(string haveId)
        {
            if (!this.giftChestDictionaryByHaveId.ContainsKey(haveId))
            {
                return null;
            }
            return this.giftChestDictionaryByHaveId[haveId];
        }
        /// <summary>
        /// Does nothing for an unknown haveId. Otherwise it removes the chest from the gift list
        /// and its index.
        /// </summary>
        public void RemoveGiftChest(string haveId)
        {
            ChestModel chestModel = GetGiftChest(haveId);
            if (chestModel != null)
            {
                this.giftChestList.Remove(chestModel);
                this.giftChestDictionaryByHaveId.Remove(chestModel.haveId);
            }
        }

        /// <summary>
        /// Clears the gift chests, then adds each one through AddGiftChest.
        /// </summary>
        public void InitGiftChest(List<DDBChest> chestList)
        {
            this.giftChestList.Clear();
            this.giftChestDictionaryByHaveId.Clear();

            foreach (DDBChest chest in chestList)
            {
                AddGiftChest(chest);
            }
        }

        /// <summary>
        /// Builds one gift chest; only chests of type gift keep the DDB payload. Dates follow the
        /// same rules as reward chests, and a repeated haveId throws.
        /// </summary>
        public void AddGiftChest(DDBChest chest)
        {
            string haveId = chest.HaveId;

            ChestType chestType = (ChestType)Enum.Parse(typeof(ChestType), chest.ChestType);

            ChestModel chestModel = new ChestModel(
                haveId, chestType, (ChestGrade)Enum.Parse(typeof(ChestGrade), chest.ChestGrade),
                (ChestStatus)Enum.Parse(typeof(ChestStatus), chest.ChestStatus),
                chest.SlotIndex, DateTime.Parse(chest.CreationDateTime),
                chest.ExpireDateTime != null ? DateTime.Parse(chest.ExpireDateTime) : DateTime.Now,
                chest.OpenDateTime != null ? DateTime.Parse(chest.OpenDateTime) : DateTime.Now,
                chestType == ChestType.gift ? chest.Payload : null);

            this.giftChestList.Add(chestModel);
            this.giftChestDictionaryByHaveId.Add(chestModel.haveId, chestModel);
        }

        /////////////////////////////////////////////////
        ///////
        // PlayerData
        ///////
        private void InitPlayerData()
        {
            // Rebuilds playerDatas from player.db's player table. A repeated dataId throws in the
            // Add.
            this.playerDatas.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/player.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from player");

            while (q.Step())
            {
                string dataId = q.GetString("dataId");
                PlayerData playerData = new PlayerData(dataId, q.GetString("stringValue"), q.GetInteger("intValue"), q.GetFloat("floatValue"));
                this.playerDatas.Add(dataId, playerData);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        //// unit_meta
        ///////
        private void InitPlayerUnitMetaList()
        {
            // Only the dictionary is cleared; PutPlayerUnitMeta still appends to
            // playerUnitMetaList. Each row's unit must already be in playerUnitDictionary, or
            // unitModel is null and the assignment below throws. Rebirth starts at 0 because the
            // table read here carries only level and exp.
            this.playerUnitMetaDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/player.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from unit_meta");

            while (q.Step())
            {
                string unitId = q.GetString("unitId");
                int exp = q.GetInteger("exp");
                UnitModel unitModel = GetPlayerUnitDataFromUnitId(unitId);

                int level = q.GetInteger("level");

                UnitMeta unitMeta = new UnitMeta(
                     unitId, level, exp, 0);

                unitModel.unitMeta = unitMeta;

                this.PutPlayerUnitMeta(unitMeta, false);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // UnitReward
        ///////
        private void InitStageUnitReward()
        {
            // Rebuilds the reward lists from unit_reward through PutStageUnitReward, which
            // appends, so a unit can collect several rows.
            this.stageUnitRewardDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from unit_reward");

            while (q.Step())
            {
                string unitId = q.GetString("unitId");

                UnitReward unitReward = new UnitReward(
                    unitId, q.GetString("itemId"), q.GetInteger("quantity"), q.GetInteger("frequency"));

                this.PutStageUnitReward(unitReward);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // UnitItem
        ///////
        private void InitStageUnitItemList()
        {
            // Rebuilds template equipment from unit_equipment, keyed by unit and slot. Every item
            // gets haveId "-1" and the fixed values 1, −1 and an empty string, so haveId cannot
            // tell these items apart; they are reached only by unit and slot.
            this.stageUnitItemDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from unit_equipment");

            while (q.Step())
            {
                string haveId = "-1";
                string unitId = q.GetString("unitId");
                int slotIndex = q.GetInteger("slotIndex");

                UnitItem unitItem = new UnitItem(
                    haveId, unitId, slotIndex, q.GetString("itemId"), q.GetInteger("level"), 1, -1, string.Empty, DateTime.Now);

                this.PutStageUnitItem(unitId, slotIndex, unitItem);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // PlayerItem
        ///////

        public void AddPlayerItem(DDBItem itemData)
        {
            // Converts one DDB item into a UnitItem and registers it. A missing creation time
            // becomes the current time, and a null UnitId leaves the item out of the owner/slot
            // index.
            string haveId = itemData.HaveId;
            string ownerId = itemData.UnitId;
            int slotIndex = itemData.SlotIndex;
            string itemId = itemData.ItemId;
            int level = itemData.Level;
            int quantity = itemData.Quantity;

            UnitItem unitItem = new UnitItem(
                haveId, ownerId, slotIndex, itemId, level, quantity, 0, null,
                itemData.CreationDateTime != null ? DateTime.Parse(itemData.CreationDateTime) : DateTime.Now);

            this.PutPlayerItem(ownerId, slotIndex, unitItem);

            // PlayerItemOption
            if (itemData.Option != null && itemData.Option.Count > 0)
            {
                foreach (var option in itemData.Option)
                {
                    // Every DDB option is stored as a non-spell option, in the order given.
                    PutPlayerItemOption(haveId, option.OptionId, option.OptionLevel, false);
                }
            }
        }
        /// <summary>
        /// Empties the owned-item list and all item indexes, including the three itemId maps, and
        /// then re-adds the items. A null list leaves the player with no items.
        /// </summary>
        public void InitPlayerItemFromDDB(List<DDBItem> itemList)
        {
            Debug.Log("RepositoryManager.InitPlayerItemFromDDB()");
            Debug.Log("itemList.Count : " + (itemList != null ? itemList.Count : 0));

            this.playerItemList.Clear();

            this.playerItemDictionaryByOwnerIdAndSlotIndex.Clear();
            this.playerItemDictionaryByHaveId.Clear();

            this.stackableItemDictionary.Clear();
            this.playerMaterialDictionary.Clear();
            this.playerConsumableDictionary.Clear();

            if (itemList != null)
            {
                foreach (var itemData in itemList)
                {
                    this.AddPlayerItem(itemData);
                }
            }
        }

        /// <summary>
        /// Appends the option to both haveId-keyed structures in one step, which keeps their
        /// positions aligned.
        /// </summary>
        public void PutPlayerItemOption(string haveId, string optionId, int optionLevel, bool isSpellOption)
        {
            if (!playerItemOptionList.ContainsKey(haveId))
            {
                playerItemOptionList.Add(haveId, new List<string>());
            }
            playerItemOptionList[haveId].Add(optionId);

            if (!playerItemOptionSetList.ContainsKey(haveId))
            {
                playerItemOptionSetList.Add(haveId, new List<ItemOptionSet>());
            }
            playerItemOptionSetList[haveId].Add(new ItemOptionSet(optionId, optionLevel, isSpellOption));
        }

        /// <summary>
        /// Returns the live option list for the item, or null when it has none.
        /// </summary>
        public List<ItemOptionSet> GetPlayerItemOption(string haveId)
        {
            if (!playerItemOptionSetList.ContainsKey(haveId))
            {
                return null;
            }

            return playerItemOptionSetList[haveId];
        }



        /// <summary>
        /// Gives the haveId of the last stackable item put for this itemId, or logs and returns
        /// null.
        /// </summary>
        public string GetStackableItemHaveId(string itemId)
        {
            if (!stackableItemDictionary.ContainsKey(itemId))
            {
                Debug.Log("stackableItemDictionary do not have key : " + itemId);
                return null;
            }

            return stackableItemDictionary[itemId];
        }

        /// <summary>
        /// "coin" and "gem" are read from PlayerManager rather than from items. Any other id gives
        /// the quantity of the single item last put for it, not a sum over several items, and 0
        /// when none is held.
        /// </summary>
        public int GetPlayerMaterialQuantity(string materialId)
        {
            if (materialId.Equals("coin"))
            {
                return PlayerManager.Instance.coin;
            }
            if (materialId.Equals("gem"))
            {
                return PlayerManager.Instance.totalGemValue;
            }

            if (!playerMaterialDictionary.ContainsKey(materialId))
            {
                return 0;
            }
            return playerMaterialDictionary[materialId].quantity;
        }

        /// <summary>
        /// Same single-item rule as materials: 0 when no consumable with that id is held.
        /// </summary>
        public int GetPlayerConsumableQuantity(string consumableId)
        {
            if (!playerConsumableDictionary.ContainsKey(consumableId))
            {
                return 0;
            }
            return playerConsumableDictionary[consumableId].quantity;
        }

        //////
        // 현재의 DB에 unitId가 없을때까지 new GUID를 시도하여 유니크한 String갑을 받아온다.
        //////
        public string GetPlayerUnitGuid()
        {
            // Up to ten fresh GUIDs are tried, each checked against player.db's unit table over
            // its own connection. The in-memory unit dictionaries are not consulted. If all ten
            // already exist, the literal "error" is returned.
            bool isSuccessGetUnique = false;
            int loopCount = 0;

            while (!isSuccessGetUnique && loopCount < 10)
            {
                loopCount++;

                string unitId = System.Guid.NewGuid().ToString();

                SQLiteDB sQLiteDB = new SQLiteDB();
                string filePath = Application.persistentDataPath + "/player.db";

                sQLiteDB.Open(filePath);
                SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select count(*) as 'count' from unit where unitId = ?");

                q.Bind(unitId);

                q.Step();
                if (q.GetInteger("count") > 0)
                {
                    q.Release();
                    sQLiteDB.Close();
                }
                else
                {
                    isSuccessGetUnique = true;
                    q.Release();
                    sQLiteDB.Close();
                    return unitId;
                }
            }

            return "error";
        }

        /////////////////////////////////////////////////
        ///////
        // UnitRebirth
        ///////
        public UnitRebirth GetUnitRebirth(int rebirthLevel)
        {
            // Logs and returns null for a rebirth level with no row.
            if (!unitRebirthDictionary.ContainsKey(rebirthLevel))
            {
                Debug.Log("unitRebirthDictionary do not have key : " + rebirthLevel);
                return null;
            }
            return unitRebirthDictionary[rebirthLevel];
        }

        /////////////////////////////////////////////////
        ///////
        // UnitUpgrade
        ///////
        public void PutUnitUpgrade(UnitUpgrade unitUpgrade)
        {
            // The first row for each unit type and level is kept. Later duplicates are logged and
            // ignored.
            if (!unitUpgradeDictionary.ContainsKey(unitUpgrade.unitType))
            {
                unitUpgradeDictionary.Add(unitUpgrade.unitType, new Dictionary<int, UnitUpgrade>());
            }

            if (!unitUpgradeDictionary[unitUpgrade.unitType].ContainsKey(unitUpgrade.level))
            {
                unitUpgradeDictionary[unitUpgrade.unitType].Add(unitUpgrade.level, unitUpgrade);
            }
            else
            {
                Debug.Log("unitUpgradeDictionary[" + unitUpgrade.unitType + "] already have key :" + unitUpgrade.level);
            }
        }

        /// <summary>
        /// Only the upper bound is checked. A level of 0 or below, or any type or level with no
        /// row, throws KeyNotFoundException instead of returning null.
        /// </summary>
        public UnitUpgrade GetUnitUpgrade(UnitType unitType, int level)
        {
            if (level > unitUpgradeMaxLevel)
            {
                Debug.Log("level over maxlevel(30)");
                return null;
            }

            return unitUpgradeDictionary[unitType][level];
        }

        // unit의 경험치를 토대로 레벨을 반환해준다.
        public int GetUnitLevelFromExp(UnitType unitType, int exp)
        {
            if (!unitUpgradeDictionary.ContainsKey(unitType))
            {
                Debug.Log("unitUpgradeDictionary do not have key : " + unitType);
                return -1;
            }

            // The search needs exp rows for levels 1 through unitUpgradeMaxLevel for this unit
            // type. A missing level throws KeyNotFoundException. A match returns a level from 1 to
            // max-1, and exp at or above the top level's threshold returns max. Exp below the
            // level-1 threshold falls through to -1.
            for (int i = 1; i < unitUpgradeMaxLevel; i++)
            {
                UnitUpgrade nowUpgrade = unitUpgradeDictionary[unitType][i];
                UnitUpgrade nextUpgrade = unitUpgradeDictionary[unitType][i + 1];

                // The lower bound is inclusive and the upper exclusive. With thresholds 0, 100 and
                // 250 for levels 1 to 3, exp 100 and exp 150 both give level 2, and exp 250 gives
                // level 3.
                if (nowUpgrade.exp <= exp && exp < nextUpgrade.exp)
                {
                    return i;
                }
            }
            if (exp >= unitUpgradeDictionary[unitType][unitUpgradeMaxLevel].exp)
            {
                return unitUpgradeMaxLevel;
            }
            Debug.Log("Something wrong here");
            return -1;
        }

        /////////////////////////////////////////////////
        ///////
        // PlayerUpgrade
        ///////
        public PlayerUpgrade GetPlayerUpgrade(int level)
        {
            // Logs and returns null for a level with no row.
            if (!playerUpgradeDictionary.ContainsKey(level))
            {
                Debug.Log("playerUpgradeDictionary do not have key : " + level);
                return null;
            }
            return playerUpgradeDictionary[level];
        }

        // player의 경험치를 토대로 레벨을 반환해준다.
        public int GetPlayerLevelFromExp(int exp)
        {
            // Same banded search as for units, but through GetPlayerUpgrade: a missing level row
            // gives null, and the next .exp access throws. The top test uses the last entry of
            // playerUpgradeList, the last row the table returned, rather than the row for
            // playerMaxLevel.
            for (int i = 1; i < playerMaxLevel; i++)
            {
                PlayerUpgrade nowUpgrade = GetPlayerUpgrade(i);
                PlayerUpgrade nextUpgrade = GetPlayerUpgrade(i + 1);

                if (nowUpgrade.exp <= exp && exp < nextUpgrade.exp)
                {
                    return i;
                }
            }

            // 30렙 이상
            if (exp >= playerUpgradeList[playerUpgradeList.Count - 1].exp)
            {
                return playerMaxLevel;
            }


            Debug.Log("Something wrong here");
            return -1;
        }

        /// <summary>
        /// Rebuilds the player level table. The list keeps table order, and a repeated level throws
        /// in the dictionary's Add.
        /// </summary>
        private void InitPlayerUpgradeTable()
        {
            this.playerUpgradeList.Clear();
            this.playerUpgradeDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from player_upgrade");

            while (q.Step())
            {
                int level = q.GetInteger("level");
                PlayerUpgrade playerUpgrade = new PlayerUpgrade(
                    level, q.GetInteger("exp"), q.GetInteger("sp"), q.GetInteger("unitCount"));

                this.playerUpgradeList.Add(playerUpgrade);
                this.playerUpgradeDictionary.Add(level, playerUpgrade);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // UnitUpgrade
        ///////

        private void InitUnitUpgradeTable()
        {
            // Rebuilds the unit level tables through PutUnitUpgrade, which keeps the first row for
            // each type and level. currencyType is parsed as a MaterialType.
            this.unitUpgradeDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from unit_upgrade");

            while (q.Step())
            {
                UnitType unitType = (UnitType)Enum.Parse(typeof(UnitType), q.GetString("unitType"));
                UnitUpgrade unitUpgrade = new UnitUpgrade(
                    unitType, q.GetInteger("level"), q.GetInteger("exp"),
                    (MaterialType)Enum.Parse(typeof(MaterialType), q.GetString("currencyType")), q.GetInteger("currencyValue"),
                    q.GetInteger("attack"), q.GetInteger("efficiency"), q.GetInteger("defense"),
                    q.GetInteger("life"), q.GetInteger("magicAttack"), q.GetInteger("magicResist"), q.GetInteger("capacity"), q.GetInteger("sp"),
                    q.GetFloat("thinkStep"), q.GetFloat("attackSpeed"));

                this.PutUnitUpgrade(unitUpgrade);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // UnitRebirth
        ///////
        private void InitUnitRebirthTable()
        {
            // Keyed by rebirth level. A repeated level throws in the Add.
            this.unitRebirthDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from unit_rebirth");

            while (q.Step())
            {
                int level = q.GetInteger("level");

                UnitRebirth unitRebirth = new UnitRebirth(
                    q.GetInteger("level"),
                    (MaterialType)Enum.Parse(typeof(MaterialType), q.GetString("currencyType")), q.GetInteger("currencyValue"));

                unitRebirthDictionary.Add(level, unitRebirth);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // TowerUpgrade
        ///////
        private void InitTowerUpgradeTable()
        {
            // Rebuilds tower level rows through PutTowerUpgrade, which keeps the first row for
            // each tower type and level.
            this.towerUpgradeDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from tower_upgrade");

            while (q.Step())
            {
                TowerType towerType = (TowerType)Enum.Parse(typeof(TowerType), q.GetString("towerType"));
                TowerUpgrade towerUpgrade = new TowerUpgrade(
                    towerType, q.GetInteger("level"), q.GetInteger("exp"),
                    q.GetInteger("life"), q.GetInteger("attack"), q.GetInteger("capacity"));

                this.PutTowerUpgrade(towerUpgrade);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // TrapUpgrade
        ///////
        private void InitTrapUpgradeTable()
        {
            // Rebuilds trap level rows through PutTrapUpgrade, which keeps the first row for each
            // trap type and level.
            this.trapUpgradeDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from trap_upgrade");

            while (q.Step())
            {
                TrapType trapType = (TrapType)Enum.Parse(typeof(TrapType), q.GetString("trapType"));
                TrapUpgrade trapUpgrade = new TrapUpgrade(
                    trapType, q.GetInteger("level"), q.GetInteger("attack"));

                this.PutTrapUpgrade(trapUpgrade);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // ItemUpgrade
        ///////
        public void PutItemUpgrade(ItemUpgrade itemUpgrade)
        {
            // 아이템에 대한 정보이므로 subType을 key값으로 넣어준다.
            if (!itemUpgradeDictionary.ContainsKey(itemUpgrade.subType))
            {
                itemUpgradeDictionary.Add(itemUpgrade.subType, new Dictionary<int, ItemUpgrade>());
            }

            // The first row for each subType and level is kept. Later duplicates are logged and
            // ignored.
            if (!itemUpgradeDictionary[itemUpgrade.subType].ContainsKey(itemUpgrade.level))
            {
                itemUpgradeDictionary[itemUpgrade.subType].Add(itemUpgrade.level, itemUpgrade);
            }
            else
            {
                Debug.Log("itemUpgradeDictionary[" + itemUpgrade.subType + "] already have key :" + itemUpgrade.level);
            }
        }

        /// <summary>
        /// Only the upper bound is checked. An unknown subType or a missing level throws
        /// KeyNotFoundException.
        /// </summary>
        public ItemUpgrade GetItemUpgrade(string subType, int level)
        {
            if (level > itemMaxLevel)
            {
                Debug.Log("level over maxlevel(10)");
                return null;
            }

            return itemUpgradeDictionary[subType][level];
        }

        private void InitItemUpgradeTable()
        {
            // Rebuilds the item level table through PutItemUpgrade, keyed by the subType string
            // and the level.
            this.itemUpgradeDictionary.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from item_upgrade");

            while (q.Step())
            {
                string subType = q.GetString("subType");
                ItemUpgrade itemUpgrade = new ItemUpgrade(
                     subType, q.GetInteger("level"),
                    (MaterialType)Enum.Parse(typeof(MaterialType), q.GetString("currencyType")), q.GetInteger("currencyValue"),
                    q.GetInteger("mainProp"), q.GetFloat("subProp"));

                this.PutItemUpgrade(itemUpgrade);
            }
            q.Release();
            sQLiteDB.Close();
        }

        /////////////////////////////////////////////////
        ///////
        // TowerUpgrade
        ///////
        public void PutTowerUpgrade(TowerUpgrade towerUpgrade)
        {
            // Same first-row-wins rule as the other upgrade tables, keyed by tower type and level.
            if (!towerUpgradeDictionary.ContainsKey(towerUpgrade.towerType))
            {
                towerUpgradeDictionary.Add(towerUpgrade.towerType, new Dictionary<int, TowerUpgrade>());
            }

            if (!towerUpgradeDictionary[towerUpgrade.towerType].ContainsKey(towerUpgrade.level))
            {
                towerUpgradeDictionary[towerUpgrade.towerType].Add(towerUpgrade.level, towerUpgrade);
            }
            else
            {
                Debug.Log("towerUpgradeDictionary[" + towerUpgrade.towerType + "] already have key :" + towerUpgrade.level);
            }
        }

        /// <summary>
        /// Levels above unitUpgradeMaxLevel return null. Any other missing type or level throws
        /// KeyNotFoundException.
        /// </summary>
        public TowerUpgrade GetTowerUpgrade(TowerType towerType, int level)
        {
            if (level > unitUpgradeMaxLevel)
            {
                Debug.Log("level over maxlevel(" + unitUpgradeMaxLevel + ")");
                return null;
            }

            return towerUpgradeDictionary[towerType][level];
        }

        /////////////////////////////////////////////////
        ///////
        // TrapUpgrade
        ///////
        public void PutTrapUpgrade(TrapUpgrade trapUpgrade)
        {
            // Same first-row-wins rule, keyed by trap type and level.
            if (!trapUpgradeDictionary.ContainsKey(trapUpgrade.trapType))
            {
                trapUpgradeDictionary.Add(trapUpgrade.trapType, new Dictionary<int, TrapUpgrade>());
            }

            if (!trapUpgradeDictionary[trapUpgrade.trapType].ContainsKey(trapUpgrade.level))
            {
                trapUpgradeDictionary[trapUpgrade.trapType].Add(trapUpgrade.level, trapUpgrade);
            }
            else
            {
                Debug.Log("trapUpgradeDictionary[" + trapUpgrade.trapType + "] already have key :" + trapUpgrade.level);
            }
        }

        /// <summary>
        /// Levels above trapUpgradeMaxLevel return null. A missing type or level throws
        /// KeyNotFoundException.
        /// </summary>
        public TrapUpgrade GetTrapUpgrade(TrapType trapType, int level)
        {
            if (level > trapUpgradeMaxLevel)
            {
                Debug.Log("level over maxlevel(" + trapUpgradeMaxLevel + ")");
                return null;
            }

            return trapUpgradeDictionary[trapType][level];
        }


        /// <summary>
        /// Only the tip ids are kept, in the order the query returns them, and only for rows whose
        /// use column matches "1".
        /// </summary>
        private void InitTipList()
        {
            this.tipList.Clear();

            SQLiteDB sQLiteDB = new SQLiteDB();
            string filePath = Application.persistentDataPath + "/zentabex.db";

            sQLiteDB.Open(filePath);
            SQLiteQuery q = new SQLiteQuery(sQLiteDB, "select * from tip where use=?");
            q.Bind("1");

            while (q.Step())
            {
                string tipId = q.GetString("tipId");
                this.tipList.Add(tipId);
            }
            q.Release();
            sQLiteDB.Close();
        }
    }
}
