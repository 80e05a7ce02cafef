// The host's scene builders: what Unity's scene files would hold. Each creates the scene's root objects (the ones the game
// finds by tag or FindObjectOfType), the tabs and buttons their panels hold, and what the scene holds hidden; the engine
// stand-in fills their other references with blank placeholders. Art (animation clips, prefabs, sprites) is not here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EllaLor;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor.Host
{
	public static class Scenes
	{
		/// <summary>Brains every scene with units knows by name (src/UnitManager.cs:1631-1668).</summary>
		static readonly string[] brainNames = { "swordman", "spearman", "cleric", "archer", "wizard", "miner", "lumberjack" };

		public static void Register()
		{
			Engine.RegisterScene("splash", BuildSplash);
			Engine.RegisterScene("main", BuildMain);
			Engine.RegisterScene("lobby", BuildLobby);
			Engine.RegisterScene("play", BuildPlay);
			Engine.RegisterScene("GoogleSignInSample", () => Root("GoogleSignInTest", null, typeof(GoogleSignInTest)));
			// Every button of the scenes and prefabs carries the game's click sound.
			Engine.ComponentAdded = c =>
			{
				if (c is Button)
				{
					c.gameObject.AddComponent<ButtonSoundComponent>();
				}
			};
		}

		static GameObject Root(string name, string tag, params Type[] components)
		{
			GameObject go = new GameObject(name);
			if (tag != null)
			{
				go.tag = tag;
			}
			foreach (Type t in components)
			{
				go.AddComponent(t);
			}
			return go;
		}

		static void BuildSplash()
		{
			Root("SplashManager", null, typeof(SplashManager), typeof(SplashClip));
		}

		static void BuildMain()
		{
			// The persistent singletons, each on its own object (a duplicate destroys its whole object).
			foreach (Type t in new[] { typeof(GameManager), typeof(LanguageManager), typeof(AdManager), typeof(SyncManager), typeof(RepositoryManager),
				typeof(SpriteManager), typeof(PrefabManager), typeof(AWSManager), typeof(PatchManager), typeof(PurchaseManager), typeof(PlayerManager),
				typeof(SoundManager), typeof(MusicManager) })
			{
				Root(t.Name, null, t);
			}
			Root("MainManager", "MainManager", typeof(MainManager), typeof(Consolation.Console));
			MainUIManager mum = Root("MainUIManager", "MainUIManager", typeof(MainUIManager)).GetComponent<MainUIManager>();
			// The start button waits, disabled, until the player is loaded (src/SyncManager.cs:863); the sign-in buttons until the
			// silent sign-in has been tried (src/SyncManager.cs:291-299).
			mum.button_start = Child<Button>(mum, "button_start");
			mum.button_facebooklogin = Child<Button>(mum, "button_facebooklogin");
			mum.button_googlelogin = Child<Button>(mum, "button_googlelogin");
			mum.button_start.interactable = mum.button_facebooklogin.interactable = mum.button_googlelogin.interactable = false;
			BuildHirePanel(SceneType.main);
			BuildStage();
		}

		static void BuildLobby()
		{
			TutorialManager tm = Root("LobbyManager", "LobbyManager", typeof(LobbyManager), typeof(ObjectPool), typeof(TutorialManager), typeof(Consolation.Console))
				.GetComponent<TutorialManager>();
			// The tutorial's overlays start hidden; three hold their step's button.
			foreach (FieldInfo overlay in typeof(TutorialManager).GetFields().Where(f => f.Name.StartsWith("overlay_")))
			{
				GameObject hidden = Child<Transform>(tm, overlay.Name).gameObject;
				hidden.SetActive(false);
				overlay.SetValue(tm, hidden);
			}
			tm.button_unitinfo_3 = Child<Button>(tm.overlay_unitinfo_3.transform, "button");
			tm.button_unitinfo_8 = Child<Button>(tm.overlay_unitinfo_8.transform, "button");
			tm.button_overlay_shop_1 = Child<Button>(tm.overlay_shop_1.transform, "button");
			Root("LobbyUIManager", "LobbyUIManager", typeof(LobbyUIManager));
			UIManager uim = Root("UIManager", "UIManager", typeof(UIManager)).GetComponent<UIManager>();
			// The HUD's play dock is hidden in the lobby.
			GameObject playOnly = new GameObject("PlayOnly");
			playOnly.SetActive(false);
			uim.dockPanel = playOnly.AddComponent<PlayDockPanel>();
			uim.playSpellDock = playOnly.AddComponent<PlaySpellDock>();
			uim.attackRange = playOnly.AddComponent<AttackRange>();
			Root("LobbyDockPanel", null, typeof(LobbyDockPanel)).GetComponent<LobbyDockPanel>().listItemWrappers = DockSlots<LobbyDockListItemWrapper>();
			// The hire panel calls the lobby "play" (src/HirePanel.cs:18-19).
			BuildHirePanel(SceneType.play);
			// The unit info panel's deck, unit and item tabs.
			UnitInfoPanel unitInfoPanel = Root("UnitInfoPanel", null, typeof(UnitInfoPanel)).GetComponent<UnitInfoPanel>();
			unitInfoPanel.buttons_unitinfo = Tabs<UnitInfoTabButton, UnitInfoPanelState>(unitInfoPanel,
				new[] { UnitInfoPanelState.deck, UnitInfoPanelState.unit, UnitInfoPanelState.item }, (tab, state) => tab.unitInfoPanelState = state);
			// Its unit list's type tabs, one per UnitType in enum order, as their counts are kept (src/UnitInfoPanel.cs:768-804).
			unitInfoPanel.buttons_unittypetab = Tabs<UnitTypeTab, UnitType>(unitInfoPanel, Enum.GetValues<UnitType>(), (tab, type) => tab.unitType = type);
			// Its item list's type tabs, in the order their counts are kept (src/UnitInfoPanel.cs:808-857).
			unitInfoPanel.buttons_itemtypetab = Tabs<ItemTypeTab, (ItemType, EquipmentType)>(unitInfoPanel, new[]
			{
				(ItemType.equipment, EquipmentType.weapon), (ItemType.equipment, EquipmentType.tool), (ItemType.equipment, EquipmentType.armor),
				(ItemType.equipment, EquipmentType.accessory), (ItemType.material, EquipmentType.none), (ItemType.consumable, EquipmentType.none),
			}, (tab, t) => (tab.itemType, tab.equipmentType) = t);
			// Its consumable stats hold the consumable's buttons.
			unitInfoPanel.panel_consumablestats = Child<Transform>(unitInfoPanel, "panel_consumablestats").gameObject;
			unitInfoPanel.button_useconsumableitem = Child<Button>(unitInfoPanel.panel_consumablestats.transform, "button_useconsumableitem");
			unitInfoPanel.button_sellconsumableitem = Child<Button>(unitInfoPanel.panel_consumablestats.transform, "button_sellconsumableitem");
			unitInfoPanel.button_salvageconsumableitem = Child<Button>(unitInfoPanel.panel_consumablestats.transform, "button_salvageconsumableitem");
			// The craft panel's type tabs, in the order their counts are kept (src/CraftPanel.cs:332-368).
			CraftPanel craftPanel = Root("CraftPanel", null, typeof(CraftPanel)).GetComponent<CraftPanel>();
			craftPanel.buttons_craftitemtypetab = Tabs<CraftItemTypeTab, EquipmentType>(craftPanel,
				new[] { EquipmentType.weapon, EquipmentType.tool, EquipmentType.armor, EquipmentType.accessory }, (tab, type) => tab.equipmentType = type);
			// The arena's grade tabs.
			ArenaPanel arenaPanel = Root("ArenaPanel", null, typeof(ArenaPanel)).GetComponent<ArenaPanel>();
			arenaPanel.buttons_arenagrade = Tabs<ArenaGradeTabButton, ArenaGrade>(arenaPanel, Enum.GetValues<ArenaGrade>(), (tab, grade) => tab.arenaGrade = grade);
			// Sub-panels the scene holds hidden until their panel opens them.
			ShopPanel shopPanel = Root("ShopPanel", null, typeof(ShopPanel)).GetComponent<ShopPanel>();
			// Its tab buttons (button_gem...), each lit as its category opens (coins share the gems' tab).
			shopPanel.categories = Tabs<ShopCategoryButton, ShopItemType>(shopPanel,
				new[] { ShopItemType.gem, ShopItemType.material, ShopItemType.buff, ShopItemType.gift, ShopItemType.package }, (category, type) =>
				{
					category.shopItemType = type;
					typeof(ShopPanel).GetField("button_" + type).SetValue(shopPanel, category.gameObject.AddComponent<Button>());
				});
			shopPanel.panel_giftresult = Hidden<ChestResultPanel>();
			shopPanel.panel_packageresult = Hidden<PackageResultPanel>();
			ChestPanel chestPanel = Root("ChestPanel", null, typeof(ChestPanel)).GetComponent<ChestPanel>();
			chestPanel.panel_chestresult = Hidden<ChestResultPanel>();
			chestPanel.panel_rewardchestinfo = Hidden<RewardChestInfoPanel>();
			unitInfoPanel.panel_upgradeunit = Hidden<UpgradeUnitPanel>();
			unitInfoPanel.panel_upgradeitem = Hidden<UpgradeItemPanel>();
			unitInfoPanel.panel_useitemresult = Hidden<UseItemResultPanel>();
			BuildStage();
		}

		static void BuildPlay()
		{
			Root("PlayManager", "PlayManager", typeof(PlayManager), typeof(ObjectPool), typeof(InputManager), typeof(PlayInputManager), typeof(Consolation.Console), typeof(StageClips));
			Root("PlayUIManager", "PlayUIManager", typeof(PlayUIManager));
			Root("UIManager", "UIManager", typeof(UIManager));
			Root("PlayDockPanel", null, typeof(PlayDockPanel)).GetComponent<PlayDockPanel>().listItemWrappers = DockSlots<PlayDockListItemWrapper>();
			// The result's two reward tabs: unit exp, then spoils.
			Root("StageResultPanel", null, typeof(StageResultPanel)).GetComponent<StageResultPanel>().button_stageresultrewardTab =
				new[] { new GameObject("tab_exp").AddComponent<StageResultRewardTab>(), new GameObject("tab_spoil").AddComponent<StageResultRewardTab>() };
			BuildStage();
		}

		/// <summary>The hire panel's style buttons (the unit types unit_upgrade levels, the data's weapons and tools, its hair and
		/// skin colours, the hair, mustache and cloth styles style_unit uses), its grade buttons (the grades it prices,
		/// src/HirePanel.cs:456-506) and its hire button, which the scene wires to ProcessHireUnit.</summary>
		static void BuildHirePanel(SceneType sceneType)
		{
			HirePanel hirePanel = Root("HirePanel", null, typeof(HirePanel)).GetComponent<HirePanel>();
			hirePanel.sceneType = sceneType;
			hirePanel.buttons_unittype = StyleButtons(hirePanel, StyleType.unitType, "human", "skeleton", "goblin", "giant");
			hirePanel.buttons_startitem = StyleButtons(hirePanel, StyleType.startItem, "sword_shortsword", "sword_longsword", "spear_shortspear",
				"bow_shortbow", "staff_oak", "mace_club", "pickaxe_iron", "axe_iron");
			hirePanel.buttons_haircolor = StyleButtons(hirePanel, StyleType.haircolor, "hair_A", "hair_B", "hair_C", "hair_D", "hair_E", "hair_F");
			hirePanel.buttons_skincolor = StyleButtons(hirePanel, StyleType.skincolor, "skin_A", "skin_B", "skin_C", "skin_D", "skin_E", "skin_F");
			hirePanel.buttons_hairstyle = StyleButtons(hirePanel, StyleType.hairstyle, 0, 1, 2, 3);
			hirePanel.buttons_mustachestyle = StyleButtons(hirePanel, StyleType.mustachestyle, 0, 1, 2);
			hirePanel.buttons_clothstyle = StyleButtons(hirePanel, StyleType.clothstyle, 0, 1, 2, 3, 4, 5);
			hirePanel.buttons_unitgrade = Tabs<UnitGradeButton, UnitGrade>(hirePanel,
				new[] { UnitGrade.trainee, UnitGrade.normal, UnitGrade.master }, (button, grade) => button.unitGrade = grade);
			hirePanel.button_hire = Child<Button>(hirePanel, "button_hire");
			hirePanel.button_hire.onClick.AddListener(hirePanel.ProcessHireUnit);
		}

		/// <summary>A row of the hire panel's style buttons, each with its Button and the Image it colours.</summary>
		static StyleSelectButton[] StyleButtons<V>(HirePanel hirePanel, StyleType styleType, params V[] ids)
		{
			return Tabs<StyleSelectButton, V>(hirePanel, ids, (button, id) =>
			{
				(button.panel_hire, button.styleType, button.button) = (hirePanel, styleType, button.gameObject.AddComponent<Button>());
				button.gameObject.AddComponent<Image>();
				if (id is int integerId)
				{
					button.styleIntegerId = integerId;
				}
				else
				{
					button.styleStringId = id.ToString();
				}
			});
		}

		/// <summary>An object under parent carrying a T, as a panel holds its buttons and tabs.</summary>
		static T Child<T>(Component parent, string name) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			return go.AddComponent<T>();
		}

		/// <summary>A panel's tabs, one per value, in order.</summary>
		static T[] Tabs<T, V>(Component panel, IEnumerable<V> values, Action<T, V> set) where T : Component
		{
			return values.Select(value =>
			{
				T tab = Child<T>(panel, typeof(T).Name + "_" + value);
				set(tab, value);
				return tab;
			}).ToArray();
		}

		/// <summary>A sub-panel as the scene holds it: its CanvasGroup at alpha 0, blocking no raycasts.</summary>
		static T Hidden<T>() where T : Component
		{
			T panel = Root(typeof(T).Name, null, typeof(T)).GetComponent<T>();
			CanvasGroup group = panel.gameObject.AddComponent<CanvasGroup>();
			group.alpha = 0;
			group.blocksRaycasts = false;
			typeof(T).GetField("canvasGroup").SetValue(panel, group);
			return panel;
		}

		/// <summary>The dock's slot wrappers, one per formation slot the server gives (8).</summary>
		static T[] DockSlots<T>() where T : Component
		{
			return Enumerable.Range(0, 8).Select(i => new GameObject("dockslot_" + i).AddComponent<T>()).ToArray();
		}

		/// <summary>The stage, its units and the camera, common to main, lobby and play.</summary>
		static void BuildStage()
		{
			Root("StageManager", "StageManager", typeof(StageManager), typeof(Pathfinding.Pathfinding), typeof(Pathfinding.PathRequestManager));
			// The camera rig: the controller moves the root, its pivot tilts the view, the main camera looks down the pivot from
			// 50 back (src/CameraController.cs:198,245).
			CameraController cc = Root("CameraController", "CameraController", typeof(CameraController)).GetComponent<CameraController>();
			cc.cameraPivot = new GameObject("CameraPivot").transform;
			cc.cameraPivot.SetParent(cc.transform, false);
			cc.mainCamera = new GameObject("MainCamera").AddComponent<Camera>();
			cc.mainCamera.gameObject.tag = "MainCamera";
			cc.mainCamera.transform.SetParent(cc.cameraPivot, false);
			cc.mainCamera.transform.localPosition = new Vector3(0, 0, -50);
			UnitManager um = Root("UnitManager", "UnitManager", typeof(UnitManager)).GetComponent<UnitManager>();
			// Animal, beast, monster and etc units use a brain named after their unitId.
			var named = brainNames.AsEnumerable();
			RepositoryManager rm = UnityEngine.Object.FindObjectOfType<RepositoryManager>();
			if (rm != null)
			{
				named = named.Concat(rm.stageUnitList
					.Where(u => u.unitType == UnitType.animal || u.unitType == UnitType.beast || u.unitType == UnitType.monster || u.unitType == UnitType.etc)
					.Select(u => u.unitId));
			}
			foreach (string name in named.Distinct())
			{
				NonControlBrain brain = ScriptableObject.CreateInstance<NonControlBrain>();
				brain.name = name;
				// An inspector value of the brain assets: how far a unit looks for enemies.
				brain.sight = 8;
				um.brainList.Add(brain);
			}
		}
	}

	/// <summary>
	/// Stands in for the splash animation clip, which is art and not here: the clip's end event calls
	/// SplashAnimator.LoadMainScene once the clip has played, or when a tap fires its "skip" trigger.
	/// </summary>
	public class SplashClip : MonoBehaviour
	{
		public float length = 3f;
		float elapsed;
		bool fired;

		void Update()
		{
			SplashAnimator splashAnimator = GetComponent<SplashManager>().splashAnimator;
			elapsed += Time.deltaTime;
			if (!fired && (elapsed >= length || splashAnimator.animator.triggers.Contains("skip")))
			{
				fired = true;
				splashAnimator.LoadMainScene();
			}
		}
	}

	/// <summary>
	/// Stands in for the stage's animation clips, which are art and not here, by firing their animation events: a tower's
	/// "cast" and "fire" clips call CastAction/FireAction as they end; an enabled arrow launcher's clip fires an arrow every
	/// 2 s; an enabled thorn floor's clip raises its thorns for 1 s of every 2.
	/// </summary>
	public class StageClips : MonoBehaviour
	{
		const float clipLength = 0.5f;
		const float cycle = 2f;
		readonly System.Collections.Generic.Dictionary<AttackTower, int> seen = new System.Collections.Generic.Dictionary<AttackTower, int>();
		readonly System.Collections.Generic.Dictionary<Component, float> clock = new System.Collections.Generic.Dictionary<Component, float>();

		void Update()
		{
			foreach (AttackTower tower in FindObjectsOfType<AttackTower>())
			{
				seen.TryGetValue(tower, out int count);
				for (; count < tower.animator.triggers.Count; count++)
				{
					string trigger = tower.animator.triggers[count];
					if (trigger == "cast" || trigger == "fire")
					{
						StartCoroutine(EndOfClip(tower, trigger));
					}
				}
				seen[tower] = count;
			}
			foreach (ArrowLauncherComponent launcher in FindObjectsOfType<ArrowLauncherComponent>())
			{
				if (Tick(launcher, launcher.animator) < Time.deltaTime)
				{
					launcher.FireArrow();
				}
			}
			foreach (ThornFloorComponent thorn in FindObjectsOfType<ThornFloorComponent>())
			{
				float t = Tick(thorn, thorn.animator);
				if (t >= 0 && t < Time.deltaTime)
				{
					thorn.ThornUp();
				}
				else if (t >= cycle / 2 && t < cycle / 2 + Time.deltaTime)
				{
					thorn.ThornDown();
				}
			}
		}

		/// <summary>Time into the looping clip of an enabled animator (-1 while it is off).</summary>
		float Tick(Component owner, Animator animator)
		{
			if (!animator.enabled)
			{
				clock.Remove(owner);
				return -1;
			}
			clock.TryGetValue(owner, out float t);
			clock[owner] = (t + Time.deltaTime) % cycle;
			return t;
		}

		System.Collections.IEnumerator EndOfClip(AttackTower tower, string trigger)
		{
			yield return new WaitForSeconds(clipLength);
			if (tower != null && !tower.dead)
			{
				if (trigger == "cast")
				{
					tower.CastAction();
				}
				else
				{
					tower.FireAction();
				}
			}
		}
	}
}
