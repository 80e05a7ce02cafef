using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
	/// <summary>
	/// A unit's stats, life, shield and health bar, and what happens when it is hit or dies. Life
	/// is kept in step with the unit's object property, which for a player unit is its entry in
	/// PlayerManager.playerUnitOpDictionary.
	/// </summary>
	public class UnitHealth : MonoBehaviour
	{
		[Header("Life")]
		public int life;
		public int startingLife;
		public int shield;
		public bool dead;

		[Header("Spell")]
		public bool isFrenzy;
		public bool isPotioning;
		public Coroutine frenzyCoroutine;
		public Coroutine potionCoroutine;
		public GameObject frenzyEffect;

		[Header("Stat")]
		public int damage_physical;
		public int damage_magic;
		public int efficiency;
		public int defense;
		public int magicResist;
		public float attackSpeed;
		public bool isKnockBack;

		[Header("Rate")]
		public float rate_attack;
		public float rate_defense;
		public float rate_block;
		public float rate_magic;
		public float rate_resist;

		[Header("Render")]
		public HealthUI healthUI;
		public Animator animator;

		/// <summary>
		/// Seconds a fallen unit stays in view before it goes back to the pool.
		/// </summary>
		public float recycleDelay = 1f;

		UnitThinker unitThinker;

		UIManager _uim;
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
		/// Only units in the play scene take damage.
		/// </summary>
		PlayManager pm
		{
			get
			{
				return GameObject.FindGameObjectWithTag("PlayManager").GetComponent<PlayManager>();
			}
		}

		private void OnDisable()
		{
			CancelInvoke("RecycleUnit");
		}

		/// <summary>
		/// Resets a (possibly pooled) unit for its new use and fills stats and life from its data.
		/// </summary>
		public void InitHealth(UnitThinker unitThinker)
		{
			this.unitThinker = unitThinker;

			if (animator == null)
			{
				animator = GetComponentInChildren<Animator>();
			}

			dead = false;
			shield = 0;
			isFrenzy = false;
			isPotioning = false;

			UpdateStat(unitThinker.unitData, unitThinker.unitOp);

			if (healthUI == null)
			{
				healthUI = Instantiate(PrefabManager.Instance.healthUIPrefab);
				healthUI.transform.SetParent(transform);
				healthUI.transform.localScale = new Vector3(30f / 1920f, 1.5f / 96f, 1f / 64f);
				healthUI.transform.localRotation = Quaternion.Euler(new Vector3(40f, -45f, 0f));
				healthUI.transform.localPosition = Vector3.zero;
			}
			healthUI.SetShieldActive(false);
			healthUI.SetCapacityActive(false);
			healthUI.SetHeartColor(RepositoryManager.Instance.GetColor(unitThinker.myCamp == Camp.camp_a ? "heart_red" : "heart_blue", 1f));

			UpdateProp(unitThinker.unitData, unitThinker.unitOp);
		}

		/// <summary>
		/// Stats from the unit's level (a stage unit's meta has the object property's level), its
		/// upgrade and, for a player unit, its equipped items.
		/// </summary>
		public void UpdateStat(UnitModel unitData, SYNONEX.ObjectProperty unitOp)
		{
			int level = Mathf.Clamp(unitData.unitMeta.level, 1, RepositoryManager.unitUpgradeMaxLevel);
			UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, level);

			List<UnitItem> unitItems;
			if (PlayerManager.Instance.playerUnitOpDictionary.ContainsKey(unitData.unitId))
			{
				unitItems = PlayerManager.Instance.GetUnitItems(true, unitData.unitId);
			}
			else
			{
				unitItems = new List<UnitItem>(new UnitItem[UnitEquipment.numberOfEquipmentSlot]);
			}

			startingLife = (int)Stats.GetStartingLife(unitData, unitUpgrade, unitItems);
			damage_physical = (int)Stats.GetDamage(unitData, unitUpgrade, unitItems, 0f, DamageType.physical);
			damage_magic = (int)Stats.GetDamage(unitData, unitUpgrade, unitItems, 0f, DamageType.magic);
			efficiency = (int)Stats.GetEfficiency(unitData, unitUpgrade, unitItems, 0f);
			defense = (int)Stats.GetDefense(unitData, unitUpgrade, unitItems);
			magicResist = (int)Stats.GetMagicResist(unitData, unitUpgrade, unitItems);
			attackSpeed = Stats.GetAttackSpeed(unitData, unitUpgrade, unitItems);
			isKnockBack = Stats.GetOptionalStatFromEquipments(UnitProp.knockback, unitItems) > 0f;

			// The attack and magic ratings start above 0, which keeps the hit ratios of
			// UnitManager.AttackUnitOnGrids defined.
			rate_attack = Stats.GetAttackRating((int)Stats.GetOptionalStatFromEquipments(UnitProp.rate_attack, unitItems), unitData.unitType, 0f, 0f);
			rate_defense = Stats.GetDefenseRating(defense, 0f);
			rate_block = Stats.GetBlockRate(unitItems);
			rate_magic = Stats.GetMagicRating(0, unitData.unitType, 0f, 0f);
			rate_resist = Stats.GetResistRating(magicResist, 0f);
		}

		/// <summary>
		/// Life from the object property: -1 (unset), 0 on a living unit or more than the maximum
		/// give full life. The health bar is reset to it.
		/// </summary>
		public void UpdateProp(UnitModel unitData, SYNONEX.ObjectProperty unitOp)
		{
			if (unitOp.life < 0 || unitOp.life > startingLife || (unitOp.life == 0 && !unitOp.isDead))
			{
				life = startingLife;
			}
			else
			{
				life = unitOp.life;
			}
			unitOp.life = life;

			healthUI.Init(startingLife, RepositoryManager.Instance.GetColor(unitThinker.myCamp.ToString() + "_darken", 1f));
			healthUI.SetLifeSliderActive(true);
			healthUI.UpdateHpSlider(life);
		}

		/// <summary>
		/// Fires the animator trigger (or, with isBool, sets the bool of that name) at the given
		/// playback speed.
		/// </summary>
		public void SetAnimationTrigger(string trigger, bool isBool, float speed)
		{
			animator.speed = speed;
			if (isBool)
			{
				animator.SetBool(trigger, true);
			}
			else
			{
				animator.SetTrigger(trigger);
			}
		}

		/// <summary>
		/// A shield point absorbs a whole hit. Otherwise the unit takes the damage as it comes (a
		/// unit's attack first rolls to hit against the victim's defense, block and resist rates;
		/// traps and bombs pass their raw damage with no roll), then a surviving unit may be knocked
		/// one tile in the given direction.
		/// </summary>
		public void TakeDamage(int physical, int magic, Direction direction, bool isKnockBack, UnitThinker from)
		{
			if (dead || (physical <= 0 && magic <= 0))
			{
				return;
			}

			if (shield > 0)
			{
				shield--;
				healthUI.UpdateShieldValue(shield);
				if (shield == 0)
				{
					healthUI.SetShieldActive(false);
					unitThinker.SetShieldActive(false);
				}
				uim.MakeCanvasMessageHud(transform, "Block", new Vector3(0f, 1.5f, 0f), Color.green, Color.black);
				return;
			}

			int damage = physical + magic;

			life = Mathf.Max(0, life - damage);
			unitThinker.unitOp.life = life;

			healthUI.SetLifeSliderActive(true);
			healthUI.UpdateHpSlider(life);

			if (unitThinker.isPlayerUnit)
			{
				pm.pum.dockPanel.UpdateUnitLife(unitThinker.unitData.unitId, life);
			}

			if (life == 0)
			{
				Die(from);
			}
			else if (isKnockBack)
			{
				unitThinker.unitMovement.KnockBack(direction);
			}

			uim.MakeCanvasMessageHud(transform, "-" + damage.ToString(), new Vector3(0f, 1.5f, 0f), Color.red, Color.white);
		}

		/// <summary>
		/// Frees the tile and stops thinking. A player unit leaves the spawned lists, is shown dead
		/// in the dock and leaves a tombstone; an enemy gives the killing player unit its exp. A unit
		/// with a reward drops it on its tile, as a felled tree does. The goal bars are updated and
		/// the unit goes back to the pool after recycleDelay; it stays in the room's unit list until
		/// then, as callers may be walking it.
		/// </summary>
		void Die(UnitThinker from)
		{
			dead = true;

			SYNONEX.ObjectProperty unitOp = unitThinker.unitOp;
			RoomModel roomData = unitThinker.roomData;
			MapNode mapNode = unitThinker.unitMovement.mapNode;

			unitOp.isDead = true;
			unitOp.life = 0;
			unitThinker.SetPeriodicalThinkActive(false);

			if (roomData.GetUnitOpFromMapNode(mapNode) == unitOp)
			{
				roomData.ClearUnitOpFromMapNode(mapNode);
			}

			healthUI.SetLifeSliderActive(false);
			healthUI.SetShieldActive(false);
			SetAnimationTrigger("die", false, 1f);

			PlayManager playManager = pm;
			if (unitThinker.isPlayerUnit)
			{
				string unitId = unitThinker.unitData.unitId;
				UnitManager um = playManager.um;
				um.spawnedPlayerUnitIdList.Remove(unitId);
				um.playerUnitComponents.Remove(unitThinker);
				um.playerUnitComponentDictionary.Remove(unitId);
				roomData.unitOpList.Remove(unitOp);

				PlayDockPanel dockPanel = playManager.pum.dockPanel;
				dockPanel.UpdateUnitLife(unitId, 0);
				dockPanel.UpdateUnitStatus(unitId, UnitStatus.dead);
				if (dockPanel.dockUnitWrapperDictionary.ContainsKey(unitId))
				{
					dockPanel.dockUnitWrapperDictionary[unitId].SetSpellActive(false);
					dockPanel.dockUnitWrapperDictionary[unitId].SetReviveButtonActive(!unitOp.isRevived);
				}

				um.SpawnTombstone(unitThinker);
			}
			else if (from != null && from.isPlayerUnit)
			{
				playManager.pum.panel_spoil.AddExp(from.unitData.unitId, unitOp.exp);
			}

			if (unitOp.contents != null && !unitOp.contents.Equals(string.Empty))
			{
				ItemModel itemData = RepositoryManager.Instance.GetItemData(unitOp.contents);
				SYNONEX.ObjectProperty quantityOp = new SYNONEX.ObjectProperty();
				quantityOp.objectType = itemData.itemType.ToString();
				quantityOp.direction = Direction.down;
				quantityOp.quantity = unitOp.quantity;
				unitThinker.roomComponent.AddFieldItemDynamically(itemData.itemId, quantityOp, mapNode);
			}

			playManager.pum.goalStatus.UpdateGoalStatus(roomData);

			Invoke("RecycleUnit", recycleDelay);
		}

		void RecycleUnit()
		{
			unitThinker.roomComponent.unitGameObjectList.Remove(gameObject);
			ObjectPool.Recycle(gameObject);
		}
	}
}
