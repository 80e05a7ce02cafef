/*
 * Spawns, looks up and tracks units in the current room, and carries out the spells that player
 * units cast. Each spell method checks the caster's SP against a level-scaled cost, checks the
 * caster or target, then pays SP and refreshes the SP display. Area spells build lists of map
 * nodes and pass each list to the three AttackXOnGrids methods, which hit units, things and towers
 * in the current room component. Player spawning fills several shared collections together:
 * playerUnitComponents, playerUnitComponentDictionary, spawnedPlayerUnitIdList and the room's unit
 * lists. The spell and heal code then relies on those collections agreeing. Stage, UI and play
 * managers are found by scene tag and cached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
	public class UnitManager : MonoBehaviour
	{
		private StageManager _sm;

		private UIManager _uim;

		private PlayUIManager _pum;

		/// <summary>
		/// Prefabs that the effect code instantiates at map positions. The spawn, heal and frenzy
		/// effects are optional: their code is skipped when the field is left unassigned.
		/// </summary>
		[Header("Effect")]
		public GameObject playerUnitSpawnEffect;
		public GameObject playerUnitHealEffect;
		public GameObject explosionEffect;
		public GameObject explosionEffectWithBurnt;
		public GameObject hitEffect;
		public GameObject slashEffect;
		public GameObject frenzySpellEffect;
		public GameObject thornFloorEffect;
		public GameObject arrowRainEffect;

		//Units
		public bool isWaitUnitSpawn;

		/// <summary>
		/// Live thinkers of spawned player units. UpdateUnitStatAndProp walks this list, and
		/// TrySpawnPlayerUnit adds to it together with the dictionary below.
		/// </summary>
		public List<UnitThinker> playerUnitComponents = new List<UnitThinker>();
		/// <summary>
		/// Player unit thinkers keyed by unit id. Spell code indexes it directly with the caster or
		/// target id, so an id must be present before a spell touches that unit.
		/// </summary>
		public Dictionary<string, UnitThinker> playerUnitComponentDictionary = new Dictionary<string, UnitThinker>();

		[Header("Brain")]
		public List<UnitBrain> brainList = new List<UnitBrain>();
		public Dictionary<string, UnitBrain> brainDictionary = new Dictionary<string, UnitBrain>();

		/// <summary>
		/// Forwards the shared System.Random held by GameManager.
		/// </summary>
		System.Random prng
		{
			get
			{
				return GameManager.Instance.prng;
			}
		}

		/// <summary>
		/// Finds the StageManager by its scene tag on first use and caches it. Unity's overloaded
		/// null check makes a destroyed cached object compare equal to null, so it is looked up
		/// again after a scene change.
		/// </summary>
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
		/// Same cached tag lookup as sm, for the UIManager.
		/// </summary>
		public UIManager uim
		{
			get
			{
				if (_uim == null)
				{
					_uim = GameObject.FindGameObjectWithTag("UIManager").GetComponent<UIManager>();
				}
				return _uim;
			}
		}

		/// <summary>
		/// Same cached tag lookup as sm, for the PlayUIManager.
		/// </summary>
		public PlayUIManager pum
		{
			get
			{
				if (_pum == null)
				{
					_pum = GameObject.FindGameObjectWithTag("PlayUIManager").GetComponent<PlayUIManager>();
				}
				return _pum;
			}
		}

		/// <summary>
		/// Returns null and logs the id when it is unknown, so callers must handle a null result.
		/// </summary>
		public UnitThinker GetPlayerUnitComponent(string unitId)
		{
			if (!playerUnitComponentDictionary.ContainsKey(unitId))
			{
				Debug.Log("playerUnitComponentDictionary do not have key : " + unitId);
				return null;
			}
			return playerUnitComponentDictionary[unitId];
		}

		/// <summary>
		/// Returns null and logs for an unknown id. TrySpawnPlayerUnit casts the result to
		/// NonControlBrain, and a null passes through that cast unchanged.
		/// </summary>
		public UnitBrain GetBrain(string brainId)
		{
			if (!brainDictionary.ContainsKey(brainId))
			{
				Debug.Log("brainDictionary do not have key : " + brainId);
				return null;
			}
			return brainDictionary[brainId];
		}

		/// <summary>
		/// Must run before any spawn, because TrySpawnPlayerUnit picks a brain through
		/// brainDictionary.
		/// </summary>
		public void Init()
		{
			Debug.Log("UnitManager.Init()");
			InitBrainDictionary();
		}

		private void InitBrainDictionary()
		{
			// Clearing first lets Init run again. Dictionary.Add throws if two brains in brainList
			// share a name.
			brainDictionary.Clear();

			for (int i = 0; i < brainList.Count; i++)
			{
				brainDictionary.Add(brainList[i].name, brainList[i]);
			}
		}

		/// <summary>
		/// Empties only the component list and dictionary. spawnedPlayerUnitIdList is left as it
		/// is.
		/// </summary>
		public void ClearPlayerUnitComponets()
		{
			playerUnitComponents.Clear();
			playerUnitComponentDictionary.Clear();
		}

		/// <summary>
		/// Full setup for player units. It takes a pooled instance of the unit's prefab and gives
		/// it a brain, a target node, a force-move flag and the camp masks. The caller registers
		/// the result; nothing is registered here.
		/// </summary>
		public UnitThinker MakeUnit(UnitModel unitData, UnitStyle unitStyle, RoomModel roomData, MapNode mapNode, MapNode targetMapNode, bool isForceMove, Direction direction, UnitBrain unitBrain, Camp myTeam, Camp allyMask, Camp enemyMask, SYNONEX.ObjectProperty unitOp, List<EquipmentSlot> equipmentSlots, RoomComponent roomComponent)
		{
			GameObject unitGameObject = ObjectPool.Spawn(PrefabManager.Instance.GetUnitPrefab(unitData));
			UnitThinker unitThinker = unitGameObject.GetComponent<UnitThinker>();

			// The name is based on the unit id so pooled instances can be told apart in the
			// hierarchy.
			unitThinker.name = "unit_" + unitData.unitId + "(Clone)";
			unitThinker.Setup(unitData, unitStyle, roomData, mapNode, targetMapNode, isForceMove, direction, unitBrain, unitOp, equipmentSlots, myTeam, allyMask, enemyMask, roomComponent);

			return unitThinker;
		}

		/// <summary>
		/// Shorter setup with no brain, target node or camp masks. The third TrySpawnPlayerUnit
		/// overload uses it for both its player and stage branches.
		/// </summary>
		public UnitThinker MakeUnit(UnitModel unitData, UnitStyle unitStyle, RoomModel roomData, MapNode mapNode, bool isForceMove, Direction direction, SYNONEX.ObjectProperty unitOp, RoomComponent roomComponent)
		{
			GameObject unitGameObject = ObjectPool.Spawn(PrefabManager.Instance.GetUnitPrefab(unitData));
			UnitThinker unitThinker = unitGameObject.GetComponent<UnitThinker>();

			unitThinker.name = "unit_" + unitData.unitId + "(Clone)";
			unitThinker.Setup(unitData, unitStyle, roomData, mapNode, isForceMove, direction, unitOp, roomComponent);

			return unitThinker;
		}

		/// <summary>
		/// Ids of player units that are on the map now. Spells use it to decide whether a unit has
		/// a live thinker to update, and spawning refuses an id already in it.
		/// </summary>
		public List<string> spawnedPlayerUnitIdList = new List<string>();

		/// <summary>
		/// Picks the living spawned unit with the lowest current-to-max life ratio. Units at full
		/// life are skipped. Example: units at 50/100 (0.5) and 30/120 (0.25) give the second one.
		/// Because the comparison is strict, the first unit in list order wins a tie.
		/// </summary>
		public UnitThinker FindHealTarget()
		{

			if (spawnedPlayerUnitIdList.Count == 0)
			{
				//no unit can be healed
				return null;
			}

			UnitThinker healTarget = null;
			// Starting at 1.0 means only units below full life can be chosen; null comes back when
			// all are full or dead.
			float lowestLifeRatio = 1.0f;

			foreach (string playerUnitId in spawnedPlayerUnitIdList)
			{
				if (PlayerManager.Instance.playerUnitOpDictionary[playerUnitId].isDead)
				{
					//dead unit can not be healed
					continue;
				}

				UnitModel unitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(playerUnitId);
				UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitData.unitMeta.level);
				List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);
				// Max life is computed again from the unit data, the upgrade for its level and its
				// equipped items. It is not read from the thinker.
				int maxLife = (int)Stats.GetStartingLife(unitData, unitUpgrade, unitItems);
				
                int currentLife = PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId].life;
                float currentLifeRatio = ((float)currentLife) / ((float)maxLife);

				if (maxLife != currentLife && currentLifeRatio < lowestLifeRatio)
				{
					healTarget = playerUnitComponentDictionary[playerUnitId];
					lowestLifeRatio = currentLifeRatio;
				}
			}

			return healTarget;
		}

		/// <summary>
		/// Heals target by a share of the target's max life. The share and the SP cost come from
		/// the caster's tool item level. The persistent unit property is always updated. The
		/// thinker, HUD, sound and effect are updated only when the target is spawned. Returns
		/// false when SP is short, the target id is empty or the target is dead.
		/// </summary>
		public bool UseHealSpell(UnitModel unitData, UnitItem unitItem, UnitThinker target)
		{
			string unitId = unitData.unitId;

			UnitThinker currentUnitThinker = playerUnitComponentDictionary[unitId];

			SpellModel spell = RepositoryManager.Instance.GetSpellData("spell_heal");
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			int unitLevel = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId).level;
			UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitLevel);

			int currentToolLevel = unitItem.level;
			// Integer division makes the cost step up once every 5 levels. Example with spell.sp
			// 10: level 1 to 5 costs 10, level 6 to 10 costs 20, level 11 costs 30.
			int consumedSp = (int)(spell.sp + spell.sp * ((currentToolLevel - 1) / 5));
			// The heal share grows 2.3 points per level. Level 1 heals 30%, and level 5 heals 30 +
			// 4 * 2.3 = 39.2%.
			float healLifeFactor = 30.0f + ((currentToolLevel - 1) * 2.3f);

			if (pm.currentSp < consumedSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return false;
			}

			string targetUnitId = target.unitData.unitId;
			UnitModel targetUnitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(target.unitData.unitId);

			int targetLevel = RepositoryManager.Instance.GetPlayerUnitMeta(targetUnitData.unitId).level;
			UnitUpgrade targetUnitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(targetUnitData.unitType, targetLevel);
			List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, targetUnitData.unitId);

			int maxLife = (int)Stats.GetStartingLife(targetUnitData, targetUnitUpgrade, unitItems);
			// Truncated to an int. Example: maxLife 200 at 39.2% gives 78.
			int boost = (int)(maxLife * (healLifeFactor / 100.0f));

			if (!targetUnitId.Equals(string.Empty))
			{
				if (!PlayerManager.Instance.playerUnitOpDictionary[targetUnitId].isDead)
				{
					//Give potion to target
					PlayerManager.Instance.playerUnitOpDictionary[targetUnitId].life += boost;
					// Clamped so healing never lifts life above max. Example: 150 + 78 becomes
					// 200.
					PlayerManager.Instance.playerUnitOpDictionary[targetUnitId].life = Mathf.Clamp(PlayerManager.Instance.playerUnitOpDictionary[targetUnitId].life, 0, maxLife);

					if (spawnedPlayerUnitIdList.Contains(targetUnitId))
					{
						UnitThinker targetUnitThinker = playerUnitComponentDictionary[targetUnitId];
						// The thinker's health copy is synced from the persistent property, which
						// is the value that was just changed.
						targetUnitThinker.unitHealth.life = PlayerManager.Instance.playerUnitOpDictionary[targetUnitId].life;

						if (targetUnitThinker.unitHealth.healthUI != null)
						{
							targetUnitThinker.unitHealth.healthUI.UpdateHpSlider(PlayerManager.Instance.playerUnitOpDictionary[targetUnitId].life);
						}

						uim.MakeCanvasMessageHud(targetUnitThinker.transform, "+" + boost.ToString(), new Vector3(0, 1.5f, 0), Color.green, Color.black);
						targetUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_heal"), 3);

						SoundManager.Instance.Play("eat_potion");

						// A second speech cloud goes on the caster only when it healed some other
						// unit.
						if (targetUnitThinker != currentUnitThinker)
						{
							currentUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_heal_caster"), 3);
						}

						if (playerUnitHealEffect != null)
						{
							Vector3 targetPosition = sm.GetPositionFromMapNode(sm.currentRoomData, targetUnitThinker.unitMovement.mapNode, "p");
							GameObject playerUnitHeal = Instantiate(playerUnitHealEffect, targetPosition, Quaternion.Euler(new Vector3(90, 0, 0)));
							// Parented to the target and zeroed locally so the effect follows the
							// unit as it moves.
							playerUnitHeal.transform.SetParent(targetUnitThinker.transform);
							playerUnitHeal.transform.localPosition = Vector3.zero;
						}
					}

					//Update dock panel
					pm.pum.dockPanel.UpdateUnitLife(targetUnitId, PlayerManager.Instance.playerUnitOpDictionary[targetUnitId].life);

					//Pay sp
					pm.AddSp(-consumedSp);
					pm.uim.UpdateSpUI(pm.maxSp, pm.currentSp);

					return true;
				}

				Debug.Log("the unit is dead. can not give potion to unit");
				return false;
			}

			return false;
		}

		/// <summary>
		/// Puts the caster into frenzy for 20 seconds. The cost scales with its weapon level. It
		/// fails when there is no weapon, SP is short, the unit is not a live spawned unit, or it
		/// is already in frenzy. The isFrenzy flag blocks a second overlapping cast.
		/// </summary>
		public bool UseFrenzySpell(UnitModel unitData, UnitItem weaponUnitItem)
		{
			if (weaponUnitItem == null)
			{
				Debug.LogError("no equipped weapon so item spell skipped");
				return false;
			}

			SpellModel spell = RepositoryManager.Instance.GetSpellData("spell_frenzy");
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			string currentUnitId = unitData.unitId;

			int currentWeapondLevel = weaponUnitItem.level;
			// Same 5-level cost steps as the heal spell, here keyed on the weapon level.
			int consumedSp = (int)(spell.sp + spell.sp * ((currentWeapondLevel - 1) / 5));

			if (pm.currentSp < consumedSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return false;
			}


			if (!currentUnitId.Equals(string.Empty) && !PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isDead && spawnedPlayerUnitIdList.Contains(currentUnitId))
			{
				UnitThinker currentUnitThinker = playerUnitComponentDictionary[currentUnitId];

				if (currentUnitThinker.unitHealth.isFrenzy == true)
				{
					Debug.LogError("This unit is already frenzy");
					return false;
				}

				currentUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_frenzy"), 3);

				currentUnitThinker.unitHealth.isFrenzy = true;
				// The timer coroutine runs on the unit's UnitHealth and its handle is stored
				// there. That ties its lifetime to that component rather than to this manager.
				currentUnitThinker.unitHealth.frenzyCoroutine = currentUnitThinker.unitHealth.StartCoroutine(UseFrenzySpellHelper(currentUnitThinker.unitHealth));

				if (frenzySpellEffect != null)
				{
					Vector3 targetPosition = sm.GetPositionFromMapNode(sm.currentRoomData, currentUnitThinker.unitMovement.mapNode, "p");
					GameObject frenzyEffect = Instantiate(frenzySpellEffect, targetPosition, Quaternion.Euler(new Vector3(90, 0, 0)));
					frenzyEffect.transform.SetParent(currentUnitThinker.transform);
					frenzyEffect.transform.localPosition = new Vector3(0.0f, 0.8f, 0.0f);
					// The effect is stored on UnitHealth so UseFrenzySpellHelper can destroy it
					// when frenzy ends.
					currentUnitThinker.unitHealth.frenzyEffect = frenzyEffect;
				}


				//Pay sp
				pm.AddSp(-consumedSp);
				pm.uim.UpdateSpUI(pm.maxSp, pm.currentSp);

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Waits 20 seconds, then clears frenzy and destroys the stored effect object.
		/// </summary>
		public IEnumerator UseFrenzySpellHelper(UnitHealth unitHealth)
		{
			yield return new WaitForSeconds(20f);
			unitHealth.isFrenzy = false;
			Destroy(unitHealth.frenzyEffect);
		}

		/// <summary>
		/// Casts cross fire for the unit selected in the dock panel, using the item in that unit's
		/// weapon slot. The unit data is cloned before it is passed on.
		/// </summary>
		public bool UseCrossFireSpell()
		{
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			string unitId = pm.pum.dockPanel.unitId;
			UnitModel unitData = (UnitModel)RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId).Clone();
			List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);

			return UseCrossFireSpell(unitData, unitItems[UnitEquipment.weaponSlotIndex]);
		}

		/// <summary>
		/// Sends cross-shaped waves out from the caster's node. Radius and damage scale with weapon
		/// level, and damage is based on the unit's physical plus magic damage. Only the waves run
		/// in a coroutine. SP is paid right away, once the caster is found to be a live spawned
		/// unit.
		/// </summary>
		public bool UseCrossFireSpell(UnitModel unitData, UnitItem weaponUnitItem)
		{
			if (weaponUnitItem == null)
			{
				Debug.LogError("no equipped weapon so item spell skipped");
				return false;
			}

			SpellModel spell = RepositoryManager.Instance.GetSpellData("spell_crossfire");
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			string currentUnitId = unitData.unitId;

			int currentWeaponLevel = weaponUnitItem.level;
			int consumedSp = (int)(spell.sp + spell.sp * ((currentWeaponLevel - 1) / 5));

			// Only this spell raises the computed cost to at least 1 SP.
			if (consumedSp < 1)
			{
				consumedSp = 1;
			}

			if (pm.currentSp < consumedSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return false;
			}

			UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);
			UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitMeta.level);
			List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);

			//Get unit's damage
			int unitMeleeDamage = (int)Stats.GetDamage(unitData, unitUpgrade, unitItems, 0.0f, DamageType.physical);
			int unitMagicDamage = (int)Stats.GetDamage(unitData, unitUpgrade, unitItems, 0.0f, DamageType.magic);
			int unitFinalDamage = unitMeleeDamage + unitMagicDamage;


			if (!currentUnitId.Equals(string.Empty) && !PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isDead && spawnedPlayerUnitIdList.Contains(currentUnitId))
			{
				UnitThinker currentUnitThinker = playerUnitComponentDictionary[currentUnitId];

				currentUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_crossfire"), 3);

				//Do action
				int radius = 3 + (3 * ((currentWeaponLevel - 1) / 3));
				// Half of the unit's damage plus about 11% more per level above 1. Example: unit
				// damage 100 at weapon level 4 gives 50 + 33.3, truncated to 83.
				int damageFactor = (int)((unitFinalDamage * 0.50f) + (unitFinalDamage * (currentWeaponLevel - 1) * 0.1111f));
				StartCoroutine(UseCrossFireSpellHelper(currentUnitThinker, radius, damageFactor));

				//Pay sp
				pm.AddSp(-consumedSp);
				pm.uim.UpdateSpUI(pm.maxSp, pm.currentSp);

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// One wave per ring distance i, from 1 to radius, 0.1 seconds apart. The origin is taken
		/// once at the start, so the cross stays where the spell was cast even if the caster moves.
		/// </summary>
		private IEnumerator UseCrossFireSpellHelper(UnitThinker unitThinker, int radius, int damage)
		{
			MapNode explosionOrigion = unitThinker.unitMovement.mapNode;

			for (int i = 1; i < radius + 1; i++)
			{
				SoundManager.Instance.Play("bomb_fire");

				RoomModel roomData = unitThinker.roomData;
				List<MapNode> range = new List<MapNode>();
				
				for (int x = -i; x < i + 1; x++)
				{
					for (int y = -i; y < i + 1; y++)
					{
						// Keeps only the four cells on the axes at exactly distance i. Example: i
						// = 2 gives (0,±2) and (±2,0) around the origin. Cells outside the room
						// are dropped.
						if ((x == 0 && i == Mathf.Abs(y)) || (y == 0 && i == Mathf.Abs(x)))
						{
							MapNode thisMapNode = explosionOrigion + new MapNode(x, y);
							if (thisMapNode.x < 0 || thisMapNode.x >= roomData.w || thisMapNode.y < 0 || thisMapNode.y >= roomData.h)
							{
								continue;
							}
							range.Add(thisMapNode);
						}
						else
						{
							continue;
						}
					}
				}

				// Units take the damage as magic only. Things get trees and rocks disabled, so
				// only grass and pots are affected. Towers take it only when their camp is in the
				// caster's enemy mask.
				AttackUnitOnGrids(unitThinker.roomData, range, unitThinker.enemyMask, 0, damage, unitThinker.unitMovement.mapNode, false, unitThinker);
				AttackThingOnGrids(unitThinker.roomData, AttackType.magic, range, damage, false, false, unitThinker);
				AttackTowerOnGrids(unitThinker.roomData, AttackType.magic, range, unitThinker.enemyMask, damage, unitThinker);

				MakeExplosionEffect(range);
				yield return new WaitForSeconds(0.1f);
			}
		}


		/// <summary>
		/// Sends a three-wide strip of waves forward in the caster's facing direction, one row per
		/// 0.1 seconds. Cost, checks and SP payment follow the same pattern as cross fire, with a
		/// steeper damage scale.
		/// </summary>
		public bool UseThornFloorSpell(UnitModel unitData, UnitItem weaponUnitItem)
		{
			if (weaponUnitItem == null)
			{
				Debug.LogError("no equipped weapon so item spell skipped");
				return false;
			}

			SpellModel spell = RepositoryManager.Instance.GetSpellData("spell_thornfloor");
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			string currentUnitId = unitData.unitId;

			int currentWeaponLevel = weaponUnitItem.level;
			int consumedSp = (int)(spell.sp + spell.sp * ((currentWeaponLevel - 1) / 5));

			if (pm.currentSp < consumedSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return false;
			}

			UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);
			UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitMeta.level);
			List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);

			//Get unit's damage
			int unitMeleeDamage = (int)Stats.GetDamage(unitData, unitUpgrade, unitItems, 0.0f, DamageType.physical);
			int unitMagicDamage = (int)Stats.GetDamage(unitData, unitUpgrade, unitItems, 0.0f, DamageType.magic);
			int unitFinalDamage = unitMeleeDamage + unitMagicDamage;


			if (!currentUnitId.Equals(string.Empty) && !PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isDead && spawnedPlayerUnitIdList.Contains(currentUnitId))
			{
				UnitThinker currentUnitThinker = playerUnitComponentDictionary[currentUnitId];

				currentUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_thornfloor"), 3);

				//Do action
				List<List<MapNode>> rangeList = GetThornFloorSpellRange(unitData, weaponUnitItem);
				// Example: unit damage 100 at weapon level 4 gives 50 + 100 * 3 * 0.1666 = 99.98,
				// truncated to 99.
				int damageFactor = (int)((unitFinalDamage * 0.50f) + (unitFinalDamage * (currentWeaponLevel - 1) * 0.1666f));
				StartCoroutine(UseThornFloorSpellHelper(currentUnitThinker, rangeList, damageFactor));


				//Pay sp
				pm.AddSp(-consumedSp);
				pm.uim.UpdateSpUI(pm.maxSp, pm.currentSp);

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Stops at the first empty row, so rows after a fully blocked row are never hit. A row is
		/// empty when all its cells are off-map or holes.
		/// </summary>
		private IEnumerator UseThornFloorSpellHelper(UnitThinker unitThinker, List<List<MapNode>> range, int damage)
		{
			for (int i = 0; i < range.Count; i++)
			{
				if (range[i].Count == 0)
				{
					break;
				}

				AttackUnitOnGrids(unitThinker.roomData, range[i], unitThinker.enemyMask, 0, damage, unitThinker.unitMovement.mapNode, false, unitThinker);
				AttackThingOnGrids(unitThinker.roomData, AttackType.magic, range[i], damage, false, false, unitThinker);
				AttackTowerOnGrids(unitThinker.roomData, AttackType.magic, range[i], unitThinker.enemyMask, damage, unitThinker);

				MakeThornFloorEffect(range[i]);
				yield return new WaitForSeconds(0.1f);
			}
		}

		/// <summary>
		/// Builds the thorn rows. Row i is centred i cells ahead of the caster, with row 0 on the
		/// caster's own cell, and includes the two side cells at right angles to the facing. Cells
		/// off the room or on hole terrain are left out. The row count is truncated from a
		/// fractional formula: level 1 gives 3 rows and level 4 gives 3 + 2.9997, truncated to 5.
		/// </summary>
		public List<List<MapNode>> GetThornFloorSpellRange(UnitModel unitData, UnitItem weaponUnitItem)
		{
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
			RoomModel roomData = pm.sm.currentRoomData;

			string currentUnitId = unitData.unitId;
			UnitThinker unitThinker = playerUnitComponentDictionary[currentUnitId];

			int currentWeaponLevel = weaponUnitItem.level;
			int upgradableRange = (int)(3 + 3 * (currentWeaponLevel - 1) * 0.3333f);

			int xChunk = 0;
			int yChunk = 0;

			if (unitThinker.unitMovement.direction == Direction.up)
			{
				// Facing up moves forward along -y and facing down along +y, so y grows downward
				// on the map.
				yChunk = -1;
			}
			else if (unitThinker.unitMovement.direction == Direction.down)
			{
				yChunk = +1;
			}
			else if (unitThinker.unitMovement.direction == Direction.right)
			{
				xChunk = +1;
			}
			else if (unitThinker.unitMovement.direction == Direction.left)
			{
				xChunk = -1;
			}

			MapNode unitMapNode = unitThinker.unitMovement.mapNode;
			List<List<MapNode>> rangeList = new List<List<MapNode>>();

			for (int i = 0; i < upgradableRange; i++)
			{
				List<MapNode> newRange = new List<MapNode>();
				MapNode fixedMapNode = unitMapNode + new MapNode((i * xChunk), (i * yChunk));
				MapNode middleMapNode = new MapNode(0, 0);
				MapNode endMapNode = new MapNode(0, 0);

				if (unitThinker.unitMovement.direction == Direction.up)
				{
					middleMapNode = fixedMapNode + new MapNode(-1, 0);
					endMapNode = fixedMapNode + new MapNode(+1, 0);
				}
				else if (unitThinker.unitMovement.direction == Direction.down)
				{
					middleMapNode = fixedMapNode + new MapNode(+1, 0);
					endMapNode = fixedMapNode + new MapNode(-1, 0);
				}
				else if (unitThinker.unitMovement.direction == Direction.right)
				{
					middleMapNode = fixedMapNode + new MapNode(0, -1);
					endMapNode = fixedMapNode + new MapNode(0, +1);
				}
				else if (unitThinker.unitMovement.direction == Direction.left)
				{
					middleMapNode = fixedMapNode + new MapNode(0, +1);
					endMapNode = fixedMapNode + new MapNode(0, -1);
				}

				List<MapNode> tempRange = new List<MapNode>();
				tempRange.Add(fixedMapNode);
				tempRange.Add(middleMapNode);
				tempRange.Add(endMapNode);

				for (int j = 0; j < tempRange.Count; j++)
				{
					// Bounds are checked before indexing metaNode, which would otherwise go out of
					// range at the map edge.
					if (tempRange[j].x < 0 || tempRange[j].x > roomData.w - 1 || tempRange[j].y < 0 || tempRange[j].y > roomData.h - 1)
					{
						continue;
					}

					MapTerrainType terrainType = (MapTerrainType)roomData.metaNode[tempRange[j].x, tempRange[j].y].terrainType;

					if (terrainType == MapTerrainType.hole)
					{
						continue;
					}

					newRange.Add(tempRange[j]);
				}

				rangeList.Add(newRange);
			}

			return rangeList;
		}



		/// <summary>
		/// Rains random hits around the caster in 5 waves 0.1 seconds apart. The cell spread and
		/// hit count grow with weapon level. Damage starts at a quarter of the unit's damage and
		/// grows by about 8.3% of it per level above 1.
		/// </summary>
		public bool UseArrowRainSpell(UnitModel unitData, UnitItem weaponUnitItem)
		{
			if (weaponUnitItem == null)
			{
				Debug.LogError("no equipped weapon so item spell skipped");
				return false;
			}

			SpellModel spell = RepositoryManager.Instance.GetSpellData("spell_arrowrain");
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			string currentUnitId = unitData.unitId;

			int currentWeaponLevel = weaponUnitItem.level;
			int consumedSp = (int)(spell.sp + spell.sp * ((currentWeaponLevel - 1) / 5));

			if (pm.currentSp < consumedSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return false;
			}

			UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId);
			UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitMeta.level);
			List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);

			//Get unit's damage
			int unitMeleeDamage = (int)Stats.GetDamage(unitData, unitUpgrade, unitItems, 0.0f, DamageType.physical);
			int unitMagicDamage = (int)Stats.GetDamage(unitData, unitUpgrade, unitItems, 0.0f, DamageType.magic);
			int unitFinalDamage = unitMeleeDamage + unitMagicDamage;


			if (!currentUnitId.Equals(string.Empty) && !PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isDead && spawnedPlayerUnitIdList.Contains(currentUnitId))
			{
				UnitThinker currentUnitThinker = playerUnitComponentDictionary[currentUnitId];

				currentUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_arrowrain"), 3);

				//Do action
				List<List<MapNode>> rangeList = GetArrowRainSpellRange(unitData, weaponUnitItem);

				int damageFactor = (int)((unitFinalDamage * 0.25f) + (unitFinalDamage * (currentWeaponLevel - 1) * 0.08333f));

				StartCoroutine(UseArrowRainSpellHelper(currentUnitThinker, rangeList, damageFactor));

				//Pay sp
				pm.AddSp(-consumedSp);
				pm.uim.UpdateSpUI(pm.maxSp, pm.currentSp);

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Same wave loop as the thorn floor helper. A cell picked twice in one wave is listed
		/// twice.
		/// </summary>
		private IEnumerator UseArrowRainSpellHelper(UnitThinker unitThinker, List<List<MapNode>> range, int damage)
		{
			for (int i = 0; i < range.Count; i++)
			{
				if (range[i].Count == 0)
				{
					break;
				}

				AttackUnitOnGrids(unitThinker.roomData, range[i], unitThinker.enemyMask, 0, damage, unitThinker.unitMovement.mapNode, false, unitThinker);
				AttackThingOnGrids(unitThinker.roomData, AttackType.magic, range[i], damage, false, false, unitThinker);
				AttackTowerOnGrids(unitThinker.roomData, AttackType.magic, range[i], unitThinker.enemyMask, damage, unitThinker);

				MakeArrowRainEffect(range[i]);
				yield return new WaitForSeconds(0.1f);
			}
		}

		public List<List<MapNode>> GetArrowRainSpellRange(UnitModel unitData, UnitItem weaponUnitItem)
		{
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
			RoomModel roomData = pm.sm.currentRoomData;

			string currentUnitId = unitData.unitId;
			UnitThinker unitThinker = playerUnitComponentDictionary[currentUnitId];

			// The number of waves is fixed at 5; only the spread and the total rain count scale
			// with level.
			int upgradableHitCnt = 5;
			// The spread grows slowly. Level 1 to 7 stays at 3 (level 7: 3 + 0.999, truncated to
			// 3), and level 8 reaches 4.
			int upgradableRange = (int)(3 + 3 * ((weaponUnitItem.level - 1) * 0.0555f));
			// Example: level 1 gives 10 and level 4 gives 10 + 6.666, truncated to 16.
			int upgradableMaxRain = (int)(10 + 10 * ((weaponUnitItem.level - 1) * 0.2222f));
			// Example: 10 / 5 = 2 per wave at level 1.
			int upgradableRainPerHit = (int)(upgradableMaxRain / upgradableHitCnt);

			MapNode unitMapNode = unitThinker.unitMovement.mapNode;

			List<List<MapNode>> randomRangeList = new List<List<MapNode>>();

			for (int i = 0; i < upgradableHitCnt; i++)
			{

				List<MapNode> newRange = new List<MapNode>();
				int rainCounter = 0;

				// The counter runs up to and including the per-wave value, so each wave holds one
				// cell more than it. At level 1 that is 3 cells per wave.
				while (rainCounter <= upgradableRainPerHit)
				{
					// UnityEngine.Random.Range with ints excludes its upper bound. With a spread
					// of 3, offsets run from -3 to 2 on each axis.
					MapNode randomMapNode = unitMapNode + new MapNode(Random.Range(-upgradableRange, upgradableRange), Random.Range(-upgradableRange, upgradableRange));

					if (randomMapNode.x < 0 || randomMapNode.x > roomData.w - 1 || randomMapNode.y < 0 || randomMapNode.y > roomData.h - 1)
					{
						// Off-map picks are not counted, so the loop keeps drawing until enough
						// in-room cells are found.
						continue;
					}
					else
					{
						newRange.Add(randomMapNode);
						rainCounter++;
					}
				}

				randomRangeList.Add(newRange);
			}

			return randomRangeList;
		}


		/// <summary>
		/// Places one burnt-explosion effect on each node of the list, rotated flat.
		/// </summary>
		public void MakeExplosionEffect(List<MapNode> range)
		{
			foreach (MapNode mapNode in range)
			{
				Vector3 position = sm.GetPositionFromMapNode(sm.currentRoomData, mapNode, "q");
				Instantiate(explosionEffectWithBurnt, position, Quaternion.Euler(new Vector3(90, 0, 0)));
			}
		}


		/// <summary>
		/// Places one thorn effect on each node, unrotated.
		/// </summary>
		public void MakeThornFloorEffect(List<MapNode> range)
		{
			foreach (MapNode mapNode in range)
			{
				Vector3 position = sm.GetPositionFromMapNode(sm.currentRoomData, mapNode, "q");
				Instantiate(thornFloorEffect, position, Quaternion.Euler(new Vector3(0, 0, 0)));
			}
		}

		/// <summary>
		/// Places one arrow effect on each node, unrotated.
		/// </summary>
		public void MakeArrowRainEffect(List<MapNode> range)
		{
			foreach (MapNode mapNode in range)
			{
				Vector3 position = sm.GetPositionFromMapNode(sm.currentRoomData, mapNode, "q");
				Instantiate(arrowRainEffect, position, Quaternion.Euler(new Vector3(0, 0, 0)));
			}
		}

		/// <summary>
		/// Returns the diamond of cells within Manhattan distance radius of mapNode, clipped to the
		/// room. Cells whose walk height differs from the centre's by more than 1 are dropped.
		/// Example: radius 1 on flat ground gives the centre and its four neighbours.
		/// </summary>
		public List<MapNode> GetBombRange(RoomModel roomData, MapNode mapNode, int radius)
		{
			List<MapNode> range = new List<MapNode>();

			for (int x = -radius; x < radius + 1; x++)
			{
				for (int y = -radius; y < radius + 1; y++)
				{
					MapNode tempMapNode = new MapNode(x, y) + mapNode;

					if (tempMapNode.x < 0 || tempMapNode.x >= roomData.w || tempMapNode.y < 0 || tempMapNode.y >= roomData.h)
					{
						continue;
					}

					int dis = Mathf.Abs(x) + Mathf.Abs(y);

					if (dis <= radius)
					{
						// The centre height is re-read on every pass; it does not change inside
						// the loop.
						int centerY = roomData.metaNode[mapNode.x, mapNode.y].walkHeight;
						int targetY = roomData.metaNode[tempMapNode.x, tempMapNode.y].walkHeight;

						if (targetY > centerY + 1)
						{
							continue;

						}
						else if (targetY < centerY - 1)
						{
							continue;
						}

						range.Add(tempMapNode);
					}
				}
			}

			return range;
		}



		/// <summary>
		/// Casts bomb for the dock panel's selected unit, passing the item in its tool slot.
		/// </summary>
		public bool UseBombSpell()
		{
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			string unitId = pm.pum.dockPanel.unitId;
			UnitModel unitData = (UnitModel)RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId).Clone();
			List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);

			return UseBombSpell(unitData, unitItems[UnitEquipment.toolSlotIndex]);
		}

		/// <summary>
		/// Places a bomb thing on the caster's current node and registers it in both the room
		/// component and the room data. The bomb's own behaviour starts in InitBomb, which receives
		/// the caster and the tool item. Cost steps every 5 tool levels.
		/// </summary>
		public bool UseBombSpell(UnitModel unitData, UnitItem toolUnitItem)
		{
			if (toolUnitItem == null)
			{
				Debug.LogError("no equipped tool so item spell skipped");
				return false;
			}

			SpellModel spell = RepositoryManager.Instance.GetSpellData("spell_bomb");
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			string currentUnitId = unitData.unitId;

			int currentToolLevel = toolUnitItem.level;
			int consumedSp = (int)(spell.sp + spell.sp * ((currentToolLevel - 1) / 5));

			if (pm.currentSp < consumedSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return false;
			}

			if (!currentUnitId.Equals(string.Empty) && !PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isDead && spawnedPlayerUnitIdList.Contains(currentUnitId))
			{
				UnitThinker currentUnitThinker = playerUnitComponentDictionary[currentUnitId];

				currentUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_bomb"), 3);

				RoomComponent currentRoomComponent = sm.currentRoomComponent;

				MapNode mapNode = currentUnitThinker.unitMovement.mapNode;

				SYNONEX.ObjectProperty thingOp = new SYNONEX.ObjectProperty();
				thingOp.objectId = "thing_bomb";
				thingOp.objectType = "bomb";
				// The bomb is marked as not an obstacle, unlike a tombstone.
				thingOp.isObstacle = false;

				GameObject prefab = PrefabManager.Instance.GetThingPrefab(thingOp.objectId);
				GameObject thingGameObject = ObjectPool.Spawn(prefab);
				BombComponent bombComponent = thingGameObject.GetComponent<BombComponent>();
				bombComponent.transform.SetParent(currentRoomComponent.thingContainer);
				bombComponent.InitBomb(currentUnitThinker.roomData, mapNode, thingOp, currentUnitThinker, unitData, toolUnitItem);

				// Both registrations are needed: the component dictionary lets attack code find
				// the object by node, and the room data records the thing property for that node.
				currentRoomComponent.PutThingGameObjectToDictionary(mapNode, bombComponent);
				currentUnitThinker.roomData.SetThingOpToDictionary(mapNode, thingOp);

				//Pay sp
				pm.AddSp(-consumedSp);
				pm.uim.UpdateSpUI(pm.maxSp, pm.currentSp);

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Places a tornado thing on the node in front of the caster, facing the caster's
		/// direction. The node is checked first: it must be inside the room, within 2 walk-height
		/// steps of the caster's node, and not a hole. Only after that come the SP check and the
		/// live-caster check.
		/// </summary>
		public bool UseTornadoSpell(UnitModel unitData, UnitItem weaponUnitItem)
		{
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			string currentUnitId = unitData.unitId;
			// The caster is read from the dictionary before any checks, so its id must already be
			// registered.
			UnitThinker currentUnitThinker = playerUnitComponentDictionary[currentUnitId];
			MapNode unitMapNode = currentUnitThinker.unitMovement.mapNode;
			MapNode castMapNode = currentUnitThinker.unitMovement.GetFrontMapNode();
			RoomModel roomData = pm.sm.currentRoomData;

			//Error checking...
			if (castMapNode.x < 0 || castMapNode.x > roomData.w - 1 || castMapNode.y < 0 || castMapNode.y > roomData.h - 1)
			{
				Debug.Log("can not make tornado on this mapnode : " + castMapNode.ToString());
				return false;
			}

			if (roomData.metaNode[castMapNode.x, castMapNode.y].walkHeight > roomData.metaNode[unitMapNode.x, unitMapNode.y].walkHeight + 2)
			{
				Debug.Log("castMapNode is too high compare to unitMapNode");
				return false;
			}

			if (roomData.metaNode[castMapNode.x, castMapNode.y].walkHeight < roomData.metaNode[unitMapNode.x, unitMapNode.y].walkHeight - 2)
			{
				Debug.Log("castMapNode is too low compare to unitMapNode");
				return false;
			}

			MapTerrainType terrainType = (MapTerrainType)roomData.metaNode[castMapNode.x, castMapNode.y].terrainType;

			if (terrainType == MapTerrainType.hole)
			{
				Debug.Log("castMapNode is hole");
				return false;
			}


			SpellModel spell = RepositoryManager.Instance.GetSpellData("spell_tornado");


			int currentToolLevel = weaponUnitItem.level;
			// Same 5-level cost steps, keyed on the weapon item's level.
			int consumedSp = (int)(spell.sp + spell.sp * ((currentToolLevel - 1) / 5));

			if (pm.currentSp < consumedSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return false;
			}


			if (!currentUnitId.Equals(string.Empty) && !PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isDead && spawnedPlayerUnitIdList.Contains(currentUnitId))
			{
				currentUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_tornado"), 3);

				RoomComponent currentRoomComponent = sm.currentRoomComponent;

				SYNONEX.ObjectProperty thingOp = new SYNONEX.ObjectProperty();
				thingOp.objectId = "thing_tornado";
				thingOp.objectType = "tornado";
				thingOp.isObstacle = false;
				thingOp.direction = currentUnitThinker.unitMovement.direction;

				GameObject prefab = PrefabManager.Instance.GetThingPrefab(thingOp.objectId);
				GameObject thingGameObject = ObjectPool.Spawn(prefab);
				TornadoComponent tornadoComponent = thingGameObject.GetComponent<TornadoComponent>();
				tornadoComponent.transform.SetParent(currentRoomComponent.thingContainer);

				// Pooled tornado instances can already carry a UnitFocus child from earlier use,
				// so one is added only when missing.
				if (tornadoComponent.GetComponentInChildren<UnitFocus>() == null)
				{
					Transform unitFocus = Instantiate(PrefabManager.Instance.unitFocus);
					unitFocus.SetParent(tornadoComponent.transform);
					unitFocus.localPosition = Vector3.zero;
					unitFocus.localScale = Vector3.one;
				}

				// The focus colour always uses camp_a's darkened colour, whatever the caster's
				// camp.
				tornadoComponent.GetComponentInChildren<UnitFocus>().InitUnitFocus(RepositoryManager.Instance.GetColor(Camp.camp_a.ToString() + "_darken"));
				tornadoComponent.InitTornado(currentUnitThinker.roomData, castMapNode, thingOp, currentUnitThinker, unitData, weaponUnitItem);


				currentRoomComponent.PutThingGameObjectToDictionary(castMapNode, tornadoComponent);
				currentUnitThinker.roomData.SetThingOpToDictionary(castMapNode, thingOp);

				//Pay sp
				pm.AddSp(-consumedSp);
				pm.uim.UpdateSpUI(pm.maxSp, pm.currentSp);

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the first living spawned unit in list order that has no shield, or null when
		/// there is none. The result does not depend on life or position.
		/// </summary>
		public UnitThinker FindShieldTarget()
		{
			if (spawnedPlayerUnitIdList.Count == 0)
			{
				//no unit can get the shield
				return null;
			}

			foreach (string playerUnitId in spawnedPlayerUnitIdList)
			{
				if (PlayerManager.Instance.playerUnitOpDictionary[playerUnitId].isDead)
				{
					//dead unit can not get the shield
					continue;
				}

				UnitThinker unitThinker = playerUnitComponentDictionary[playerUnitId];

				if (unitThinker.unitHealth.shield == 0)
				{
					return unitThinker;
				}
			}

			return null;
		}

		/// <summary>
		/// Adds 2 shield points to the target and turns on its shield visuals. Cost steps every 15
		/// tool levels: with spell.sp 10, levels 1 to 15 cost 10 and level 16 costs 20. The target
		/// must be alive and spawned, and the caster must have a non-empty id.
		/// </summary>
		public bool UseShieldSpell(UnitModel unitData, UnitItem unitItem, UnitThinker target)
		{
			string currentUnitId = unitData.unitId;

			UnitThinker currentUnitThinker = playerUnitComponentDictionary[currentUnitId];

			SpellModel spell = RepositoryManager.Instance.GetSpellData("spell_shield");
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			int currentToolLevel = unitItem.level;
			int consumedSp = (int)(spell.sp + spell.sp * ((currentToolLevel - 1) / 15));

			if (pm.currentSp < consumedSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return false;
			}

			string targetUnitId = target.unitData.unitId;

			if (!currentUnitId.Equals(string.Empty) && !PlayerManager.Instance.playerUnitOpDictionary[targetUnitId].isDead && spawnedPlayerUnitIdList.Contains(targetUnitId))
			{
				UnitThinker targetUnitThinker = playerUnitComponentDictionary[targetUnitId];

				targetUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_shield"), 3);

				// Shield points stack, so a second cast on the same unit gives 4.
				targetUnitThinker.unitHealth.shield += 2;
				targetUnitThinker.unitHealth.healthUI.UpdateShieldValue(targetUnitThinker.unitHealth.shield);
				targetUnitThinker.unitHealth.healthUI.SetShieldActive(true);
				targetUnitThinker.SetShieldActive(true);

				//Pay sp
				pm.AddSp(-consumedSp);
				pm.uim.UpdateSpUI(pm.maxSp, pm.currentSp);

				if (targetUnitThinker != currentUnitThinker)
				{
					currentUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_shield_caster"), 3);
				}

				return true;
			}

			return false;

		}

		/// <summary>
		/// Heals the caster over time by a share of its max life. The cost steps once every 30 unit
		/// levels. The isPotioning flag blocks a second cast while one is still ticking.
		/// </summary>
		public bool UsePotionSpell(UnitModel unitData)
		{
			SpellModel spell = RepositoryManager.Instance.GetSpellData("spell_potion");
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			string currentUnitId = unitData.unitId;

			int unitLevel = unitData.unitMeta.level;
			int consumedSp = (int)(spell.sp + spell.sp * ((unitLevel - 1) / 30));

			if (pm.currentSp < consumedSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return false;
			}

			UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitData.unitMeta.level);
			List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);

			int maxLife = (int)Stats.GetStartingLife(unitData, unitUpgrade, unitItems);
			// The share grows 0.69 points per level. Example: level 1 with maxLife 200 gives 40%,
			// or 80 life.
			float addedLife = (((float)maxLife) * ((40.0f + ((unitLevel - 1) * 0.690f)) / 100.0f));


			if (!currentUnitId.Equals(string.Empty) && !PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isDead && spawnedPlayerUnitIdList.Contains(currentUnitId))
			{
				UnitThinker currentUnitThinker = playerUnitComponentDictionary[currentUnitId];

				if (currentUnitThinker.unitHealth.isPotioning == true)
				{
					Debug.LogError("This unit is already potioning");
					return false;
				}

				currentUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_potion"), 3);
				SoundManager.Instance.Play("eat_potion");

				currentUnitThinker.unitHealth.isPotioning = true;
				// The ticking coroutine runs on the unit's UnitHealth and its handle is stored in
				// potionCoroutine.
				currentUnitThinker.unitHealth.potionCoroutine = currentUnitThinker.unitHealth.StartCoroutine(UsePotionSpellHelper(unitData, currentUnitThinker, maxLife, addedLife));


				//Pay sp
				pm.AddSp(-consumedSp);
				pm.uim.UpdateSpUI(pm.maxSp, pm.currentSp);

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Adds a tenth of addedLife, truncated, up to 10 times at 0.5-second intervals. Example:
		/// 80 gives 8 per tick. It stops early when the unit dies or reaches startingLife, then
		/// clears isPotioning. Each tick updates the persistent property, the thinker's health, the
		/// HP bar, a floating +N label and the dock panel.
		/// </summary>
		public IEnumerator UsePotionSpellHelper(UnitModel unitData, UnitThinker unitThinker, int startingLife, float addedLife)
		{
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			int addedLifePerLoop = (int)(addedLife / 10.0f);

			for (int i = 0; i < 10; i++)
			{
				if (PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId].isDead)
				{
					break;
				}

				PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId].life += addedLifePerLoop;
				// Clamped to startingLife, which the caller passes as the unit's max life, so a
				// full unit ends the loop at the check below.
				PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId].life = Mathf.Clamp(PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId].life, 0, startingLife);

				unitThinker.unitHealth.life = PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId].life;

				if (unitThinker.unitHealth.healthUI != null)
				{
					unitThinker.unitHealth.healthUI.UpdateHpSlider(PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId].life);
				}

				uim.MakeCanvasMessageHud(unitThinker.transform, "+" + addedLifePerLoop.ToString(), new Vector3(0, 1.5f, 0), Color.green, Color.black);

				pm.pum.dockPanel.UpdateUnitLife(unitData.unitId, PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId].life);

				if (PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId].life == startingLife)
				{
					break;
				}

				yield return new WaitForSeconds(0.5f);
			}

			unitThinker.unitHealth.isPotioning = false;
		}

		/// <summary>
		/// Brings a dead unit back once, at full life, on its tombstone's node. The unit must be
		/// dead, not yet revived, and have a tombstone in the current room. Cost steps every 15
		/// unit levels. SP is paid only when the respawn succeeds.
		/// </summary>
		public bool UseReviveSpell(UnitModel unitData)
		{
			string currentUnitId = unitData.unitId;

			SpellModel spell = RepositoryManager.Instance.GetSpellData("spell_revive");
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			UnitMeta unitMeta = RepositoryManager.Instance.GetPlayerUnitMeta(currentUnitId);
			int unitLevel = RepositoryManager.Instance.GetPlayerUnitMeta(unitData.unitId).level;
			UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitLevel);
			List<UnitItem> unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);

			int toolLevel = unitMeta.level;
			int consumedSp = (int)(spell.sp + spell.sp * ((toolLevel - 1) / 15));

			if (pm.currentSp < consumedSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return false;
			}

			int maxLife = (int)Stats.GetStartingLife(unitData, unitUpgrade, unitItems);


			if (!currentUnitId.Equals(string.Empty))
			{
				if (PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isDead && (PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isRevived == false))
				{
					TombstoneComponent tombstoneComponent = sm.currentRoomComponent.GetTombstoneComponent(currentUnitId);

					if (tombstoneComponent != null)
					{
						// isDead is cleared before spawning because TrySpawnPlayerUnit refuses
						// dead units. isRevived is set so the same unit cannot be revived a second
						// time.
						PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isDead = false;
						PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].isRevived = true;
						PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].life = maxLife;

						pm.pum.dockPanel.UpdateUnitLife(currentUnitId, PlayerManager.Instance.playerUnitOpDictionary[currentUnitId].life);
						pm.pum.dockPanel.UpdateUnitStatus(currentUnitId, UnitStatus.ready);
						pm.pum.dockPanel.SetListItemUp(currentUnitId, true);

						// The tombstone is destroyed before the spawn, because the spawn below
						// uses that same node.
						tombstoneComponent.DestroyTombstone();

						// TrySpawnPlayerUnit checks SP and the spawned list again but does not
						// charge SP; the payment follows here on success.
						bool isSpawned = TrySpawnPlayerUnit(currentUnitId, tombstoneComponent.mapNode, consumedSp) != null;

						if (isSpawned)
						{
							SoundManager.Instance.Play("revive");
							GetPlayerUnitComponent(currentUnitId).unitFace.SetDeadRingActive(true);

							//pay sp
							pm.AddSp(-consumedSp);
							UnitThinker spawnedUnitThinker = GetPlayerUnitComponent(currentUnitId);
							spawnedUnitThinker.unitHealth.healthUI.SetMessageCloudActive(true, LanguageManager.Instance.GetTranslate("msg_revive"), 3);
							pm.uim.UpdateSpUI(pm.maxSp, pm.currentSp);
						}
						else 
						{
							Debug.Log("unit is not spawned");
						}

						
						return isSpawned;
					}
					else
					{
						Debug.Log("tombstoneComponent is null");
					}
				}
			}
			else
			{
				Debug.Log("targetUnitId is empty");
			}

			return false;
		}

		public bool UseKeySpell()
		{
			return false;
		}




		/// <summary>
		/// Deals fixed damage to every unit in the current room component whose camp is in
		/// targetMask and whose node is in range. The hit direction is worked out from origin
		/// relative to the victim. There is no hit roll. The units come from the room component's
		/// list, not from the roomData argument.
		/// </summary>
		public void AttackUnitOnGrids(RoomModel roomData, List<MapNode> range, Camp targetMask, int damage_physical, int damage_magic, MapNode origin, bool isKnockBack, UnitThinker fromUnitThinker)
		{
			RoomComponent currentRoomComponent = sm.currentRoomComponent;

			foreach (GameObject unitGameObject in currentRoomComponent.unitGameObjectList)
			{
				UnitThinker unitThinker = unitGameObject.GetComponent<UnitThinker>();

				if (UnitThinker.GetCampMaskStatus(targetMask, unitThinker.myCamp) && range.Contains(unitThinker.unitMovement.mapNode))
				{
					Direction direction = Direction.none;
					MapNode fromMapNode = origin;
					MapNode toMapNode = unitThinker.unitMovement.mapNode;

					// dx and dy point from the victim to the source. Example: origin (2,5) and
					// victim (5,5) give dx -3, dy 0, so the source is read as on the right.
					int dx = fromMapNode.x - toMapNode.x;
					int dy = fromMapNode.y - toMapNode.y;


					//direction of damage source relative to target
					if (dx < 0)
					{
						// When |dx| equals |dy| the vertical branch wins: dy > 0 gives up, and
						// anything else gives down, including a source on the victim's own cell.
						if (Mathf.Abs(dx) > Mathf.Abs(dy))
						{
							direction = Direction.right;
						}
						else
						{
							if (dy > 0)
							{
								direction = Direction.up;
							}
							else
							{
								direction = Direction.down;
							}
						}
					}
					else
					{
						if (Mathf.Abs(dx) > Mathf.Abs(dy))
						{
							direction = Direction.left;
						}
						else
						{
							if (dy > 0)
							{
								direction = Direction.up;
							}
							else
							{
								direction = Direction.down;
							}
						}
					}

					unitThinker.unitHealth.TakeDamage(damage_physical, damage_magic, direction, isKnockBack, fromUnitThinker);
				}
			}
		}

		/// <summary>
		/// Deals damage with a separate roll for the melee part and for the magic part. Each chance
		/// comes from the attacker's and victim's rates and levels and is clamped to 45 to 95. A
		/// part is applied when its roll falls below its chance. When neither part lands, a miss or
		/// block label is shown instead. The hit direction is the attacker's facing, not a
		/// direction from its position.
		/// </summary>
		public void AttackUnitOnGrids(RoomModel roomData, UnitHealth attackerHealth, List<MapNode> range, Camp targetMask, int damage_melee, int damage_magic, MapNode origin, bool isKnockBack, UnitThinker fromUnitThinker)
		{
			RoomComponent currentRoomComponent = sm.currentRoomComponent;
			UnitThinker attackerThinker = attackerHealth.GetComponent<UnitThinker>();

			foreach (GameObject unitGameObject in currentRoomComponent.unitGameObjectList)
			{
				UnitThinker victimThinker = unitGameObject.GetComponent<UnitThinker>();

				if (UnitThinker.GetCampMaskStatus(targetMask, victimThinker.myCamp) && range.Contains(victimThinker.unitMovement.mapNode))
				{
					UnitHealth victimHealth = victimThinker.GetComponent<UnitHealth>();

					//1. calculate hit ratio
					float meleeHitRatio = 350.0f * (attackerHealth.rate_attack / (attackerHealth.rate_attack + victimHealth.rate_defense + victimHealth.rate_block)) * (attackerThinker.unitData.unitMeta.level / ((float)attackerThinker.unitData.unitMeta.level + (float)victimThinker.unitData.unitMeta.level));
					float magicHitRatio = 350.0f * (attackerHealth.rate_magic / (attackerHealth.rate_magic + victimHealth.rate_resist)) * (attackerThinker.unitData.unitMeta.level / ((float)attackerThinker.unitData.unitMeta.level + (float)victimThinker.unitData.unitMeta.level));

					float rationMeleeHitRatio = Mathf.Clamp(meleeHitRatio, 45.0f, 95.0f);
					float rationMagicHitRatio = Mathf.Clamp(magicHitRatio, 45.0f, 95.0f);

					//2. calculate direction
					Direction damageDirection = Direction.up;
					damageDirection = fromUnitThinker.unitMovement.direction;

					//3. dice
					float meleeRoll = UnityEngine.Random.Range(0.0f, 100.0f);
					float magicRoll = UnityEngine.Random.Range(0.0f, 100.0f);

					bool meleeAvoid = false;
					bool magicAvoid = false;

					// meleeAvoid being true here means the melee part is applied, as the
					// TakeDamage call below shows.
					if (meleeRoll < rationMeleeHitRatio)
					{
						meleeAvoid = true;
					}

					if (magicRoll < rationMagicHitRatio)
					{
						magicAvoid = true;
					}


					if (!meleeAvoid && !magicAvoid)
					{
						//4. play missed
						SoundManager.Instance.Play("block");

						// The label depends on the attacker's side: camp_a attackers show a red
						// Miss, and all other camps show a green Block on the player-side victim.
						if (attackerThinker.myCamp == Camp.camp_a)
						{
							uim.MakeCanvasMessageHud(victimThinker.transform, "Miss", new Vector3(0, 1.5f, 0), Color.red, Color.white);
						}
						else if (attackerThinker.myCamp != Camp.camp_a)
						{
							uim.MakeCanvasMessageHud(victimThinker.transform, "Block", new Vector3(0, 1.5f, 0), Color.green, Color.black);
						}

					}
					else
					{
						//5. hit to target
						victimThinker.unitHealth.TakeDamage(meleeAvoid == true ? damage_melee : 0, magicAvoid == true ? damage_magic : 0, damageDirection, isKnockBack, fromUnitThinker);
					}


				}
			}
		}

		/// <summary>
		/// Applies an area hit to every thing on each node in range. Grass is always cut and pots
		/// always break. Trees and rocks take damage only when their flag is set. Nodes with no
		/// thing list are skipped.
		/// </summary>
		public void AttackThingOnGrids(RoomModel roomData, AttackType attackType, List<MapNode> range, int damage_melee, bool giveDamageToTree, bool giveDamageToRock, UnitThinker from)
		{
			RoomComponent currentRoomComponent = sm.currentRoomComponent;

			foreach (MapNode mapNode in range)
			{
				List<ThingComponent> thingList = currentRoomComponent.GetThingGameObjectListFromMapNode(mapNode);

				if (thingList != null)
				{
					foreach (ThingComponent thingComponent in thingList)
					{
						if (thingComponent.thingType == ThingType.grass)
						{
							GrassComponent grassComponent = thingComponent.GetComponent<GrassComponent>();
							grassComponent.CutGrass();
						}
						else if (thingComponent.thingType == ThingType.pot)
						{
							PotComponent potComponent = thingComponent.GetComponent<PotComponent>();
							potComponent.BreakePot();
						}
						else if (thingComponent.thingType == ThingType.tree && giveDamageToTree)
						{
							TreeComponent treeComponent = thingComponent.GetComponent<TreeComponent>();
							treeComponent.TakeDamage(damage_melee, Direction.random, from);
						}
						else if (thingComponent.thingType == ThingType.rock && giveDamageToRock)
						{
							RockComponent rockComponent = thingComponent.GetComponent<RockComponent>();
							rockComponent.TakeDamage(damage_melee, from);
						}
					}
				}
				else
				{
					continue;
				}
			}


		}

		/// <summary>
		/// Damages the tower on each node in range when its camp is in targetMask. The call goes to
		/// the component matching its tower type. A tower without the matching component is skipped
		/// quietly.
		/// </summary>
		public void AttackTowerOnGrids(RoomModel roomData, AttackType attackType, List<MapNode> range, Camp targetMask, int damage, UnitThinker from)
		{
			RoomComponent currentRoomComponent = sm.currentRoomComponent;

			foreach (MapNode mapNode in range)
			{
				TowerComponent towerComponent = currentRoomComponent.GetTowerGameObjectFromMapNode(mapNode);

				if (towerComponent != null)
				{
					if (UnitThinker.GetCampMaskStatus(targetMask, towerComponent.camp))
					{
						if (towerComponent != null)
						{
							if (towerComponent.towerType == TowerType.domain)
							{
								DomainTower domainTower = towerComponent.GetComponent<DomainTower>();
								if (domainTower != null)
								{
									domainTower.DomainTowerTakeDamage(damage, from, from.myCamp);
								}
							}
							else if (towerComponent.towerType == TowerType.attack)
							{
								AttackTower attackTower = towerComponent.GetComponent<AttackTower>();

								if (attackTower != null)
								{
									attackTower.AttackTowerTakeDamage(damage, from, from.myCamp);
								}
							}
							else if (towerComponent.towerType == TowerType.nexus)
							{
								NexusTower nexusTower = towerComponent.GetComponent<NexusTower>();

								if (nexusTower != null)
								{
									nexusTower.NexusTowerTakeDamage(damage, from, from.myCamp);
								}
							}


						}
					}
				}
				else
				{
					continue;
				}
			}
		}


		/// <summary>
		/// Spawns the unit on the first node in list order that the current room reports as
		/// standable. It returns null when no node qualifies or the single-node spawn refuses.
		/// </summary>
		public UnitThinker TrySpawnPlayerUnit(string unitId, List<MapNode> mapNodes, int neededSp)
		{
			bool hit = false;
			MapNode emptyMapNode = new MapNode(0, 0);

			foreach (MapNode mapNode in mapNodes)
			{
				if (sm.currentRoomData.GetStandStatus(mapNode))
				{
					hit = true;
					emptyMapNode = mapNode;
					break;
				}
			}


			if (hit)
			{
				return TrySpawnPlayerUnit(unitId, emptyMapNode, neededSp);
			}
			else
			{
				return null;
			}

		}

		/// <summary>
		/// Spawns a player unit on the player camp, hostile to camp_b and camp_c. The brain is
		/// chosen from its type and gear, and the target comes from the control panel state. The
		/// unit is then registered in every shared list. It returns null when the unit is already
		/// spawned, is dead, or SP is below neededSp. SP is only checked here and never charged.
		/// </summary>
		public UnitThinker TrySpawnPlayerUnit(string unitId, MapNode mapNode, int neededSp)
		{
			PlayManager pm = GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();

			if (spawnedPlayerUnitIdList.Contains(unitId))
			{
				//Already on the map
				return null;
			}

			RoomComponent currentRoomComponent = sm.currentRoomComponent;

			if (PlayerManager.Instance.playerUnitOpDictionary[unitId].isDead)
			{
				//Dead unit
				return null;
			}


			UnitModel playerUnitData = RepositoryManager.Instance.GetPlayerUnitDataFromUnitId(unitId);


			if (pm.currentSp < neededSp)
			{
				uim.toastPanel.AddToast(LanguageManager.Instance.GetTranslate("toast_notenoughsp"));
				return null;
			}


			Camp myTeam = Camp.camp_a;
			Camp allyMask = Camp.none;
			Camp enemyMask = Camp.none;

			// The enemy mask is built by setting two camp bits. The ally mask stays empty.
			UnitThinker.SetCampMaskStatus(ref enemyMask, Camp.camp_b, true);
			UnitThinker.SetCampMaskStatus(ref enemyMask, Camp.camp_c, true);


			List<EquipmentSlot> equipmentSlots = PlayerManager.Instance.GetEquipmentSlotsData(true, unitId);

			// Default brain. Humanoids with no recognised weapon and no pickaxe or axe tool also
			// end up with it.
			string brainId = "swordman";

			if (playerUnitData.unitType == UnitType.human || playerUnitData.unitType == UnitType.skeleton || playerUnitData.unitType == UnitType.goblin)
			{
				// The weapon slot decides first; the tool slot is consulted only when there is no
				// weapon at all.
				if (equipmentSlots[UnitEquipment.weaponSlotIndex].itemData != null)
				{
					WeaponModel weaponData = (WeaponModel)equipmentSlots[UnitEquipment.weaponSlotIndex].itemData;

					if (weaponData.weaponType == WeaponType.spear || weaponData.weaponType == WeaponType.polearm)
					{
						brainId = "spearman";
					}
					else if (weaponData.weaponType == WeaponType.mace || weaponData.weaponType == WeaponType.battleaxe)
					{
						brainId = "cleric";
					}
					else if (weaponData.weaponType == WeaponType.bow || weaponData.weaponType == WeaponType.crossbow)
					{
						brainId = "archer";
					}
					else if (weaponData.weaponType == WeaponType.staff)
					{
						brainId = "wizard";
					}
				}
				else if (equipmentSlots[UnitEquipment.toolSlotIndex].itemData != null)
				{
					ToolModel toolData = (ToolModel)equipmentSlots[UnitEquipment.toolSlotIndex].itemData;

					if (toolData.toolType == ToolType.pickaxe)
					{
						brainId = "miner";
					}
					else if (toolData.toolType == ToolType.axe)
					{
						brainId = "lumberjack";
					}

				}

			}
			else if (playerUnitData.unitType == UnitType.giant)
			{
				brainId = "swordman";
			}
			//Animal, Monster
			else if (playerUnitData.unitType == UnitType.animal || playerUnitData.unitType == UnitType.beast || playerUnitData.unitType == UnitType.monster || playerUnitData.unitType == UnitType.etc)
			{
				// Animals, beasts, monsters and etc. types use their own unit id as the brain id.
				// GetBrain returns null when no brain of that name was set up.
				brainId = playerUnitData.unitId;
			}


			NonControlBrain defaultNonControlBrain = (NonControlBrain)GetBrain(brainId);

			MapNode targetMbnode = mapNode;

			// By default a spawned unit heads for the enemy nexus when one exists, otherwise it
			// stays on its spawn node.
			if (currentRoomComponent.bravoNexusTower != null)
			{
				targetMbnode = currentRoomComponent.bravoNexusTower.mapNode;
			}

			bool isForceMove = false;

			// The advance state aims units at the enemy nexus. Hold keeps them on the spawn node,
			// retreat sends them to the own nexus, and gather sends them to the chosen node. Any
			// other state keeps the default set above.
			if (pm.pum.panel_control.controlState == ControlState.advance)
			{
				isForceMove = false;

				if (currentRoomComponent.bravoNexusTower != null)
				{
					targetMbnode = currentRoomComponent.bravoNexusTower.mapNode;
				}
				else
				{
					Debug.LogError("There is no bravoNexus");
					targetMbnode = mapNode;
				}

			}
			else if (pm.pum.panel_control.controlState == ControlState.hold)
			{
				isForceMove = true;
				targetMbnode = mapNode;
			}
			else if (pm.pum.panel_control.controlState == ControlState.retreat)
			{
				isForceMove = true;

				if (currentRoomComponent.alphaNexusTower != null)
				{
					targetMbnode = currentRoomComponent.alphaNexusTower.mapNode;
				}
				else
				{
					Debug.LogError("There is no alphaNexus");
					targetMbnode = mapNode;
				}
			}
			else if (pm.pum.panel_control.controlState == ControlState.gather)
			{
				isForceMove = true;
				targetMbnode = pm.pum.panel_control.gatherMapNode;
			}

			// Player units always spawn facing down.
			Direction direction = Direction.down;

			UnitThinker unitThinker = MakeUnit(PlayerManager.Instance.playerUnitDatasDictionary[unitId], RepositoryManager.Instance.GetPlayerUnitStyle(unitId),
					sm.currentRoomData, mapNode, targetMbnode, isForceMove, direction, defaultNonControlBrain,
					myTeam, allyMask, enemyMask, PlayerManager.Instance.playerUnitOpDictionary[unitId], equipmentSlots, currentRoomComponent);


			// Pooled instances can keep a UnitFocus child from earlier use, so one is added only
			// when missing.
			if (unitThinker.GetComponentInChildren<UnitFocus>() == null)
			{
				Transform unitFocus = Instantiate(PrefabManager.Instance.unitFocus);
				unitFocus.SetParent(unitThinker.transform);
				unitFocus.localPosition = Vector3.zero;
				unitFocus.localScale = Vector3.one;
			}

			unitThinker.GetComponentInChildren<UnitFocus>().InitUnitFocus(RepositoryManager.Instance.GetColor(myTeam.ToString() + "_darken"));
			unitThinker.SetPeriodicalThinkActive(true);
			playerUnitComponents.Add(unitThinker);
			// Dictionary.Add throws on an existing key, so the id must have been removed, for
			// example by ClearPlayerUnitComponets, whenever it is absent from
			// spawnedPlayerUnitIdList.
			playerUnitComponentDictionary.Add(unitId, unitThinker);

			spawnedPlayerUnitIdList.Add(unitId);
			currentRoomComponent.unitGameObjectList.Add(unitThinker.gameObject);
			sm.currentRoomData.unitOpList.Add(PlayerManager.Instance.playerUnitOpDictionary[unitId]);
			// The room data gets the unit's property both in its unit list and in its per-node
			// dictionary for the spawn node.
			sm.currentRoomData.SetUnitOpToDictionary(mapNode, PlayerManager.Instance.playerUnitOpDictionary[unitId]);

            if (playerUnitSpawnEffect != null)
            {
                Vector3 position = sm.GetPositionFromMapNode(sm.currentRoomData, mapNode, "r");
                Instantiate(playerUnitSpawnEffect, position, Quaternion.Euler(new Vector3(90, 0, 0)));
            }

			SoundManager.Instance.Play("waterdrop");


			return unitThinker;
		}

		//Enemy Unit
		public UnitThinker TrySpawnPlayerUnit(bool isPlayerUnit, UnitModel unitData, MapNode mapNode, Direction direction)
		{
			RoomComponent currentRoomComponent = sm.currentRoomComponent;

			if (isPlayerUnit)
			{
				//Make Player Unit
				UnitThinker playerUnitThinker = MakeUnit(unitData, RepositoryManager.Instance.GetPlayerUnitStyle(unitData.unitId) ,sm.currentRoomData, mapNode, false, direction, PlayerManager.Instance.playerUnitOpDictionary[unitData.unitId], currentRoomComponent);
				return playerUnitThinker;
			}



			//Make Stage Unit
			SYNONEX.ObjectProperty enemyOp = new SYNONEX.ObjectProperty();
			enemyOp.objectId = unitData.unitId;
			enemyOp.level = 1;
			enemyOp.objectType = UnitType.human.ToString();
			enemyOp.life = -1;
			enemyOp.camp = Camp.camp_c.ToString();

			UnitThinker enemyUnitThinker = MakeUnit(unitData, RepositoryManager.Instance.GetStageUnitStyle(unitData.unitId) ,sm.currentRoomData, mapNode, false, direction, enemyOp, currentRoomComponent);
			return enemyUnitThinker;
		}

		/// <summary>
		/// Re-reads each listed player unit's equipment from PlayerManager and recomputes its stats
		/// and props. The equipment has to be set before UpdateStat and UpdateProp run.
		/// </summary>
		public void UpdateUnitStatAndProp()
		{
			foreach (UnitThinker thinker in playerUnitComponents)
			{
				UnitModel unitData = thinker.unitData;
				SYNONEX.ObjectProperty unitOp = PlayerManager.Instance.playerUnitOpDictionary[thinker.unitData.unitId];

				thinker.unitEquipment.equipmentSlots = PlayerManager.Instance.GetEquipmentSlotsData(true, unitData.unitId);
				thinker.unitHealth.UpdateStat(unitData, unitOp);
				thinker.unitHealth.UpdateProp(unitData, unitOp);
			}
		}


		/// <summary>
		/// Picks one reward by weighted random choice over the stage unit's reward table, or
		/// returns null when the table is missing or empty. Each entry takes a half-open range
		/// [start, start + frequency). Example: coin 6 and gem 4 give [0,6) and [6,10), so a roll
		/// of 7 picks gem.
		/// </summary>
		public UnitReward GetUnitReward(string unitId, int unitLevel)
		{
			List<UnitReward> rewardDataList = RepositoryManager.Instance.GetStageUnitRewards(unitId);

			if (rewardDataList == null || rewardDataList.Count == 0)
			{
				return null;
			}
			else
			{

				List<RewardRange> tempRangeList = new List<RewardRange>();
				int totalSize = 0;

				for (int i = 0; i < rewardDataList.Count; i++)
				{
					RewardRange tempRange = new RewardRange(rewardDataList[i].itemId, totalSize, totalSize + rewardDataList[i].frequency);
					totalSize += rewardDataList[i].frequency;
					tempRangeList.Add(tempRange);
				}

				// When all frequencies are zero, the total is 0 and Unity's int Random.Range(0, 0)
				// returns 0. No empty range contains 0, so the method falls through to null.
				int randomResult = Random.Range(0, totalSize);

				for (int i = 0; i < tempRangeList.Count; i++)
				{
					if (randomResult >= tempRangeList[i].startValue)
					{
						if (randomResult < tempRangeList[i].endValue)
						{
							//Make Reward
							int divideLevel = -1;

							// Coins scale one per unit level and other items one per 5 levels.
							// Example: at level 12, coin gives 12 and other items give 2. Both are
							// clamped to at least 1 and at most the max upgrade level divided by
							// the same divisor.
							if (tempRangeList[i].itemId.Equals("coin"))
							{
								divideLevel = 1;
							}
							else
							{
								divideLevel = 5;
							}

							int maxCount = RepositoryManager.unitUpgradeMaxLevel / divideLevel;

							return new UnitReward(unitId, tempRangeList[i].itemId, Mathf.Clamp(unitLevel / divideLevel, 1, maxCount), 0);
						}
						else
						{
							continue;
						}
					}
					else
					{
						continue;
					}
				}

				return null;
			}
		}

		[Header("Spawn Related")]
		public string isWaitUnitId = string.Empty;

		/// <summary>
		/// Sets isWaitUnitSpawn.
		/// </summary>
		public void WaitUnitSpawnState(bool value)
		{
			isWaitUnitSpawn = value;

		}

		/// <summary>
		/// Handles of running tombstone coroutines, stopped together by ClearTombstoneCounter.
		/// </summary>
		public List<Coroutine> tombstoneCounterList = new List<Coroutine>();




        public void ClearTombstoneCounter()
        {
            foreach(Coroutine c in tombstoneCounterList)
            {
                // Null handles are skipped before StopCoroutine is called on the rest. The list is
                // then emptied.
                if(c != null)
                {
                    StopCoroutine(c);
                }
            }

            tombstoneCounterList.Clear();
        }

		/// <summary>
		/// Puts a tombstone on the dead unit's node. It is an obstacle thing, registered in the
		/// room data, in the component's thing list and in its per-node dictionary. After that the
		/// node's stand status is recomputed. UseReviveSpell later finds the tombstone through the
		/// room component by unit id.
		/// </summary>
		public void SpawnTombstone(UnitThinker unitThinker)
        {
			GameObject prefab = PrefabManager.Instance.GetThingPrefab("thing_tombstone");
			GameObject thingGameObject = ObjectPool.Spawn(prefab);
			TombstoneComponent tombstoneComponent = thingGameObject.GetComponent<TombstoneComponent>();
			tombstoneComponent.transform.SetParent(sm.currentRoomComponent.thingContainer);

			//Update roomData
			SYNONEX.ObjectProperty thingOp = new SYNONEX.ObjectProperty();
			thingOp.objectId = "thing_tombstone";
			thingOp.objectType = "tombstone";
			thingOp.isObstacle = true;


			tombstoneComponent.InitTombstone(this, sm.currentRoomData, unitThinker.unitMovement.mapNode, thingOp, unitThinker);
			sm.currentRoomData.SetThingOpToDictionary(unitThinker.unitMovement.mapNode, thingOp);
			sm.currentRoomComponent.thingGameObjectList.Add(thingGameObject);
			sm.currentRoomComponent.PutThingGameObjectToDictionary(unitThinker.unitMovement.mapNode, tombstoneComponent);
			// Recomputed last, after the obstacle has been recorded, so the node is no longer
			// reported as standable to spawn code.
			sm.currentRoomData.UpdateStandStatus(unitThinker.unitMovement.mapNode);


        }
	}
}
