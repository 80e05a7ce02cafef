/*
 * Keeps one persistent store of prefabs and resolves them by id for the rest of the game. Unit,
 * health UI, spell and style prefabs come from inspector fields. Init loads block, equipment,
 * field item, thing and tower prefabs from Resources paths built from the RepositoryManager lists.
 * Init must therefore run after those lists are filled and before any Get method is used. Each Get
 * method reads only its own dictionary and returns null with a log line on a missing key, except
 * GetUnitPrefab, which indexes directly.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace EllaLor
{
    public class PrefabManager : MonoBehaviour
    {
        /// <summary>
        /// Singleton화
        /// </summary>
        private static PrefabManager _instance;
        /// <summary>
        /// If this is read before Awake has run, it searches the loaded scenes for a PrefabManager
        /// and marks it persistent. Awake on that same object then finds _instance already equal to
        /// this and does nothing.
        /// </summary>
        public static PrefabManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<PrefabManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        [Header("Focus Unit")]
        public Transform unitFocus;

        [Header("Human Unit Style")]
        public Transform[] humanUnitClothes;
        public Transform[] humanUnitHairs;
        public Transform[] humanUnitMustaches;

        public GameObject humanUnitPrefab;
        public GameObject skeletonUnitPrefab;
        public GameObject goblinUnitPrefab;
        public GameObject giantUnitPrefab;

        public GameObject[] animalUnitPrefabs;
        public GameObject[] beastUnitPrefabs;
        public GameObject[] monsterUnitPrefabs;
        public GameObject[] etcUnitPrefabs;

        [Header("Health UI")]
        public HealthUI healthUIPrefab;
        public HealthUIOverlay healthUIOverlayPrefab;

        [Header("Spell")]
        public Transform shieldSpell;

        /// <summary>
        /// Block 모델을 TileId에 따라 Load할 수 있도록 <br></br>
        /// Load 메소드를 실행해야 데이터가 저장된다
        /// </summary>
        [Header("Block")]
        public Dictionary<StageTheme, Dictionary<int, GameObject>> blockPrefabDictionary = new Dictionary<StageTheme, Dictionary<int, GameObject>>();

        /// <summary>
        /// itemId로 GameObject를 Load 할 수 있도록, <br></br>
        /// Load 메소드를 실행해야 데이터가 저장된다
        /// </summary>
        [Header("Equipment Item")]
        public List<GameObject> equipmentItemPrafabList = new List<GameObject>();
        /// <summary>
        /// Unity does not serialize Dictionary fields, so this and the other dictionaries start
        /// empty in every run and are filled only by Init.
        /// </summary>
        public Dictionary<string, GameObject> equipmentItemPrafabDictionary = new Dictionary<string, GameObject>();

        [Header("Field Item")]
        public Dictionary<string, GameObject> fieldItemPrafabDictionary = new Dictionary<string, GameObject>();

        /// <summary>
        /// Template로 ThingGameObject을 Load할 수 있도록,<br></br>
        /// Load 메소드를 실행해야 데이터가 저장된다
        /// </summary>
        [Header("Thing")]
        public Dictionary<string, GameObject> thingPrefabDictionary = new Dictionary<string, GameObject>();

        /// <summary>
        /// Tower model을 towerId로 Load할 수 있도록 <br></br>
        /// Load 메소드를 실행해야 데이터가 저장된다
        /// </summary>
        [Header("Tower")]
        public Dictionary<string, GameObject> towerPrefabDictionary = new Dictionary<string, GameObject>();

        /// <summary>
        /// Unit model을 unitId로 Load할 수 있도록 <br></br>
        /// Load 메소드를 실행해야 데이터가 저장된다
        /// </summary>
        [Header("Unit")]
        public Dictionary<string, GameObject> unitPrefabDictionary = new Dictionary<string, GameObject>();

        #region Block GameObject Get/Load
        /// <summary>
        /// Looks up in two steps, theme first and then tileId, so the log says which level was
        /// missing. For example, if the theme's blocks have tileIds 1 to 4, asking for 5 logs the
        /// second message and returns null. A key that is present can still hold null when its load
        /// found no GameObject.
        /// </summary>
        public GameObject GetBlockPrefab(StageTheme stageTheme, int blockNumber)
        {
            if (!blockPrefabDictionary.ContainsKey(stageTheme))
            {
                Debug.Log("blockPrefabDictionary do not have key:" + stageTheme.ToString());
                return null;
            }
            if (!blockPrefabDictionary[stageTheme].ContainsKey(blockNumber))
            {
                Debug.Log("blockPrefabDictionary[" + stageTheme.ToString() + "] do not have key:" + blockNumber.ToString());
                return null;
            }

            return blockPrefabDictionary[stageTheme][blockNumber];
        }
        #endregion

        #region Equipment Item GameObject Get/Load
        /// <summary>
        /// Only equipment that passed the filter in InitEquipmentItemPrefab is present. Accessories
        /// and belt, boots or gloves armor therefore log and return null here.
        /// </summary>
        public GameObject GetEquipmentItemPrefab(string itemId)
        {
            if (!equipmentItemPrafabDictionary.ContainsKey(itemId))
            {
                Debug.Log("equipmentItemPrafabDictionary do not have key :" + itemId);
                return null;
            }

            return equipmentItemPrafabDictionary[itemId];
        }
        #endregion

        #region Item GameObject Get/Load
        /// <summary>
        /// Every repository item has a key here whatever its type. A null result with no log means
        /// the key exists but its asset under prefab/item_field did not load.
        /// </summary>
        public GameObject GetFieldItemPrefab(string itemId)
        {
            if (!fieldItemPrafabDictionary.ContainsKey(itemId))
            {
                Debug.Log("fieldItemPrafabDictionary do not have key :" + itemId);
                return null;
            }

            return fieldItemPrafabDictionary[itemId];
        }
        #endregion

        #region Thing GameObject Get/Load
        public GameObject GetThingPrefab(string thingId)
        {
            if (!thingPrefabDictionary.ContainsKey(thingId))
            {
                Debug.Log("thingGameObjectDictionary do not have key: " + thingId);
                return null;
            }

            return thingPrefabDictionary[thingId];
        }
        #endregion

        #region Tower GameObject Get/Load
        public GameObject GetTowerPrefab(string towerId)
        {
            if (!towerPrefabDictionary.ContainsKey(towerId))
            {
                Debug.Log("towerPrefabDictionary do not have key: " + towerId);
                return null;
            }

            return towerPrefabDictionary[towerId];
        }
        #endregion

        #region Unit Prefab Get/Load

        /// <summary>
        /// Keeps the first PrefabManager and carries it across scene loads. A copy that arrives
        /// later, for example in a newly loaded scene, destroys its own GameObject, so only the
        /// first one's dictionaries are used.
        /// </summary>
        private void Awake()
        {
            if (_instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        /// <summary>
        /// Runs the steps in a fixed order, and an exception in one step, such as a duplicate key,
        /// stops all the steps after it.
        /// </summary>
        public void Init()
        {
            InitBlockPrefab();
            InitEquipmentItemPrefab();
            InitFieldItemPrefab();
            InitThingPrefab();
            InitTowerPrefab();
            InitUnitPrefab();
        }

        private void InitBlockPrefab()
        {
            // Only this dictionary is cleared. Each theme is also added to
            // RepositoryManager.themeDictionary, and that Add throws if the theme is already
            // there.
            blockPrefabDictionary.Clear();

            for (int i = 0; i < RepositoryManager.Instance.themeList.Count; i++)
            {
                var theme = RepositoryManager.Instance.themeList[i];

                // Enum.Parse needs themeName to match a StageTheme member name exactly and throws
                // otherwise. The same parse gives the outer key at the end of the loop.
                RepositoryManager.Instance.themeDictionary.Add((StageTheme)System.Enum.Parse(typeof(StageTheme), theme.themeName), theme);

                Dictionary<int, GameObject> subDictionary = new Dictionary<int, GameObject>();

                for (int j = 0; j < RepositoryManager.Instance.themeList[i].block.Count; j++)
                {
                    // The path is prefab/block/<themeName>/<blockName>. A missing asset or a
                    // non-GameObject asset yields null, which is stored as is.
                    var blockPrefab = Resources.Load("prefab/block/" + theme.themeName.ToString() + "/" + theme.block[j].blockName) as GameObject;

                    // When two blocks share a tileId, only the first is kept and the later one is
                    // logged, so block order decides which prefab wins.
                    if (!subDictionary.ContainsKey(RepositoryManager.Instance.themeList[i].block[j].tileId))
                    {
                        subDictionary.Add(RepositoryManager.Instance.themeList[i].block[j].tileId, blockPrefab);
                    }
                    else
                    {
                        Debug.Log("key " + RepositoryManager.Instance.themeList[i].block[j].tileId + " is already exsist");
                    }
                }

                blockPrefabDictionary.Add((StageTheme)System.Enum.Parse(typeof(StageTheme), RepositoryManager.Instance.themeList[i].themeName), subDictionary);
            }
        }

        /// <summary>
        /// Only items whose itemType is equipment are registered. Accessories, equipment type none,
        /// and armor of type belt, boots or gloves are skipped, and everything else is loaded from
        /// prefab/item_equipment/&lt;itemId&gt;.
        /// </summary>
        private void InitEquipmentItemPrefab()
        {
            equipmentItemPrafabDictionary.Clear();

            foreach (ItemModel i in RepositoryManager.Instance.itemList)
            {
                if (i.itemType == ItemType.equipment)
                {
                    // Throws InvalidCastException if an item marked as equipment is not an
                    // EquipmentModel; the ArmorModel cast below works the same way.
                    EquipmentModel e = (EquipmentModel)i;

                    //EquipmentItem중 accessory는 제외한다
                    if (e.equipmentType == EquipmentType.accessory)
                    {
                        continue;
                    }
                    else if (e.equipmentType == EquipmentType.armor)
                    {
                        ArmorModel a = (ArmorModel)e;
                        if (a.armorType == ArmorType.belt || a.armorType == ArmorType.boots || a.armorType == ArmorType.gloves)
                        {
                            //현재 Armor은 helmet, bib만 사용함
                            continue;
                        }
                    }
                    else if (e.equipmentType == EquipmentType.none)
                    {
                        Debug.LogWarning("???");
                        continue;
                    }

                    equipmentItemPrafabDictionary.Add(e.itemId, Resources.Load("prefab/item_equipment/" + e.itemId) as GameObject);
                }
            }
        }

        private void InitFieldItemPrefab()
        {
            fieldItemPrafabDictionary.Clear();

            foreach (ItemModel i in RepositoryManager.Instance.itemList)
            {
                // Each item gets an entry even when its asset is missing, and a repeated itemId
                // makes Add throw.
                fieldItemPrafabDictionary.Add(i.itemId, Resources.Load("prefab/item_field/" + i.itemId) as GameObject);
            }
        }

        private void InitThingPrefab()
        {
            thingPrefabDictionary.Clear();

            foreach (ThingModel t in RepositoryManager.Instance.thingList)
            {
                GameObject thinggameObject = Resources.Load("prefab/thing/" + t.thingId) as GameObject;
                // A failed load is stored as null, so GetThingPrefab returns null without logging
                // for that id.
                thingPrefabDictionary.Add(t.thingId, thinggameObject);
            }
        }

        private void InitTowerPrefab()
        {
            towerPrefabDictionary.Clear();

            foreach (TowerModel t in RepositoryManager.Instance.towerList)
            {
                GameObject towerGameObject = Resources.Load("prefab/tower/" + t.towerId) as GameObject;
                towerPrefabDictionary.Add(t.towerId, towerGameObject);
            }
        }

        /// <summary>
        /// The four fixed kinds go in under literal keys, and each array prefab goes in under its
        /// asset name. That name must equal the unitId that GetUnitPrefab uses for animal, beast,
        /// monster and etc units. Any key already in the dictionary makes Add throw.
        /// </summary>
        private void InitUnitPrefab()
        {
            unitPrefabDictionary.Add("human", humanUnitPrefab);
            unitPrefabDictionary.Add("skeleton", skeletonUnitPrefab);
            unitPrefabDictionary.Add("goblin", goblinUnitPrefab);
            unitPrefabDictionary.Add("giant", giantUnitPrefab);

            for (int i = 0; i < animalUnitPrefabs.Length; i++)
            {
                unitPrefabDictionary.Add(animalUnitPrefabs[i].name, animalUnitPrefabs[i]);
            }

            for (int i = 0; i < beastUnitPrefabs.Length; i++)
            {
                unitPrefabDictionary.Add(beastUnitPrefabs[i].name, beastUnitPrefabs[i]);
            }

            for (int i = 0; i < monsterUnitPrefabs.Length; i++)
            {
                unitPrefabDictionary.Add(monsterUnitPrefabs[i].name, monsterUnitPrefabs[i]);
            }

            for (int i = 0; i < etcUnitPrefabs.Length; i++)
            {
                unitPrefabDictionary.Add(etcUnitPrefabs[i].name, etcUnitPrefabs[i]);
            }

        }

        /// <summary>
        /// Human, skeleton, goblin and giant units share one prefab per type, while animal, beast,
        /// monster and etc units use their own unitId as the key. A missing key throws
        /// KeyNotFoundException rather than returning null, and any other unitType returns null.
        /// </summary>
        public GameObject GetUnitPrefab(UnitModel unitData)
        {
            if (unitData.unitType == UnitType.human)
            {
                return unitPrefabDictionary["human"];
            }
            else if (unitData.unitType == UnitType.skeleton)
            {
                return unitPrefabDictionary["skeleton"];
            }
            else if (unitData.unitType == UnitType.goblin)
            {
                return unitPrefabDictionary["goblin"];
            }
            else if (unitData.unitType == UnitType.giant)
            {
                return unitPrefabDictionary["giant"];
            }
            else if (unitData.unitType == UnitType.animal ||
                    unitData.unitType == UnitType.beast ||
                    unitData.unitType == UnitType.monster ||
                    unitData.unitType == UnitType.etc)
            {
                return unitPrefabDictionary[unitData.unitId];
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
