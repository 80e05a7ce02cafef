/*
 * Computes unit combat and work stats from a unit model, its upgrade record and a list of equipped
 * items indexed by the UnitEquipment slot indices, where a null entry is an empty slot. Item data,
 * upgrade rows and option definitions come from RepositoryManager.Instance, and each upgrade row
 * is found by the item's subtype name and level. The aggregate methods walk the slots and send a
 * slot's item either to a per-item method, such as GetWeaponDamage or GetArmorDefense, or to
 * GetOptionalStatFromSpecificEquipment. That method sums the item's matching option bonuses
 * through GetOptionValue. Rating methods scale their inputs by (1 + buff), and
 * GetFormationRatingAlphabet maps a score to a letter grade.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
public class Stats
{
	/// <summary>
	/// The value grows linearly with level and is then scaled by the buff. For example, baseValue
	/// 100, levelMultiplier 5, level 3 and buff 0.2 give (100 + 15) * 1.2 = 138.
	/// </summary>
	public static float GetPropValue (UnitType unitType, UnitProp unitProp, int level, float buff)
	{
		PropMap map = RepositoryManager.Instance.GetPropMap (unitType, unitProp);
		float baseValue = map.baseValue + map.levelMultiplier * level;
		float buffValue = baseValue * (1 + buff);
		return buffValue;
	}

	/// <summary>
	/// Starts from base life, upgrade life and the life options of every equipped item. The ring
	/// and amulet slots then add the accessory's own life and its upgrade subProp. unitItems must
	/// be long enough to contain both slot indices, or the indexer throws.
	/// </summary>
	public static float GetStartingLife (UnitModel unitData, UnitUpgrade unitUpgrade, List<UnitItem> unitItems)
	{
		float optionalLife = GetOptionalStatFromEquipments (UnitProp.life, unitItems);
		float equipLifeSum = unitData.baseLife + unitUpgrade.life + optionalLife;
		UnitItem ringItem = unitItems [UnitEquipment.ringSlotIndex];
		if (ringItem != null) {
			string equipmentSubType = GetEquipmentSubType (RepositoryManager.Instance.GetItemData (ringItem.itemId) as EquipmentModel);
			AccessoryModel data = RepositoryManager.Instance.GetItemData (ringItem.itemId) as AccessoryModel;
			ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (equipmentSubType, ringItem.level);
			// The cast to int drops the fraction of subProp, so 2.7 adds 2.
			equipLifeSum += data.life + (int)upgradeData.subProp;
		}

		UnitItem amuletItem = unitItems [UnitEquipment.amuletSlotIndex];
		if (amuletItem != null) {
			string equipmentSubType = GetEquipmentSubType (RepositoryManager.Instance.GetItemData (amuletItem.itemId) as EquipmentModel);
			AccessoryModel data = RepositoryManager.Instance.GetItemData (amuletItem.itemId) as AccessoryModel;
			ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (equipmentSubType, amuletItem.level);
			equipLifeSum += data.life + (int)upgradeData.subProp;
		}
		return equipLifeSum;
	}

	/// <summary>
	/// A null toolData gives 0. Otherwise unitItem must be non-null, because its level picks the
	/// upgrade row for the tool type.
	/// </summary>
	public static float GetToolEfficiency (ToolModel toolData, UnitItem unitItem)
	{
		if (toolData != null) {
			ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (toolData.toolType.ToString (), unitItem.level);
			float optionalEfficiency = GetOptionalStatFromSpecificEquipment (UnitProp.efficiency, unitItem);
			return toolData.efficiency + upgradeData.mainProp + optionalEfficiency;
		}
		return 0.0F;
	}

	/// <summary>
	/// The optional damage is chosen by damageType, and any other DamageType keeps it at 0. The
	/// weapon's base damage plus the upgrade mainProp go only to the damage type the weapon
	/// favours. For example, a non-staff weapon with damage 10, mainProp 3 and a physical option of
	/// 2 gives 15 physical, while its magic result is only its magic options.
	/// </summary>
	public static float GetWeaponDamage (WeaponModel weaponData, UnitItem unitItem, DamageType damageType)
	{
		if (weaponData != null) {
			ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (weaponData.weaponType.ToString (), unitItem.level);
			float optionalDamage = 0.0F;
			if (damageType == DamageType.physical) {
				optionalDamage = GetOptionalStatFromSpecificEquipment (UnitProp.damage_physical, unitItem);
			} else if (damageType == DamageType.magic) {
				optionalDamage = GetOptionalStatFromSpecificEquipment (UnitProp.damage_magic, unitItem);
			}
			if (weaponData.weaponType != WeaponType.staff) {
				//스태프 이외에는 물리공격력을 높임
				if (damageType == DamageType.physical) {
					return weaponData.damage + upgradeData.mainProp + optionalDamage;
				} else {
					return optionalDamage;
				}
			} else {//스태프는 마법공격력을 높임
				if (damageType == DamageType.physical) {
					return optionalDamage;
				} else {
					return weaponData.damage + upgradeData.mainProp + optionalDamage;
				}
			}
		}
		return 0.0F;
	}

	/// <summary>
	/// Defense is the armor's own defense plus the upgrade row's mainProp plus the item's defense
	/// options.
	/// </summary>
	public static float GetArmorDefense (ArmorModel armorData, UnitItem unitItem)
	{
		if (armorData != null) {
			ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (armorData.armorType.ToString (), unitItem.level);
			float optionalDefense = GetOptionalStatFromSpecificEquipment (UnitProp.defense, unitItem);
			return armorData.defense + upgradeData.mainProp + optionalDefense;
		}
		return 0.0F;
	}

	/// <summary>
	/// Block uses the upgrade row's subProp, while GetArmorDefense uses mainProp from the same row.
	/// </summary>
	public static float GetArmorBlockRate (ArmorModel armorData, UnitItem unitItem)
	{
		if (armorData != null) {
			ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (armorData.armorType.ToString (), unitItem.level);
			float optionalBlock = GetOptionalStatFromSpecificEquipment (UnitProp.rate_block, unitItem);
			return armorData.block + upgradeData.subProp + optionalBlock;

		}
		return 0.0F;
	}

	/// <summary>
	/// An amulet returns magic and a ring returns attack, each plus mainProp and the matching
	/// damage options. Any other accessory type, or null data, gives 0.
	/// </summary>
	public static float GetAccessoryDamage (AccessoryModel accessoryData, UnitItem unitItem)
	{
		if (accessoryData != null) {
			ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (accessoryData.accessoryType.ToString (), unitItem.level);
			if (accessoryData.accessoryType == AccessoryType.amulet) {
				float optionalDamage = GetOptionalStatFromSpecificEquipment (UnitProp.damage_magic, unitItem);
				return accessoryData.magic + upgradeData.mainProp + optionalDamage;
			} else if (accessoryData.accessoryType == AccessoryType.ring) {
				float optionalDamage = GetOptionalStatFromSpecificEquipment (UnitProp.damage_physical, unitItem);
				return accessoryData.attack + upgradeData.mainProp + optionalDamage;
			}
		}
		return 0.0F;
	}

	/// <summary>
	/// The weapon slot's result is assigned, not added, so only one weapon counts. Every other
	/// occupied slot adds its damage options. For physical damage the ring also adds its attack
	/// plus mainProp, and for magic damage the amulet adds its magic plus mainProp. For example,
	/// base 20, weapon 15, ring options 2, ring attack 5, ring mainProp 1 and upgrade 3 give 46.
	/// </summary>
	public static float GetDamage (UnitModel unitData, UnitUpgrade unitUpgrade, List<UnitItem> unitItems, float buff, DamageType damageType)
	{
		float unitBaseDamage = damageType == DamageType.physical ? unitData.baseAttack : unitData.baseMagicAttack;
		float weaponDamageSum = 0.0F;
		float equipmentDamageSum = 0.0F;
		for (int i = 0; i < unitItems.Count; i++) {
			if (i == UnitEquipment.weaponSlotIndex) {
				if (unitItems [i] != null) {
					WeaponModel weaponData = RepositoryManager.Instance.GetItemData (unitItems [i].itemId) as WeaponModel;
					weaponDamageSum = GetWeaponDamage (weaponData, unitItems [i], damageType);
				}
			} else {
				if (unitItems [i] != null) {
					if (damageType == DamageType.physical) {
						equipmentDamageSum += GetOptionalStatFromSpecificEquipment (UnitProp.damage_physical, unitItems [i]);
					} else {
						equipmentDamageSum += GetOptionalStatFromSpecificEquipment (UnitProp.damage_magic, unitItems [i]);
					}
				}
			}
			// A ring or amulet reaches both this block and the option branch above. Its options
			// and its own attack or magic are therefore both counted, which matches
			// GetAccessoryDamage.
			if (damageType == DamageType.physical) {
				if (i == UnitEquipment.ringSlotIndex && unitItems [i] != null) {
					AccessoryModel data = RepositoryManager.Instance.GetItemData (unitItems [i].itemId) as AccessoryModel;
					string equipmentSubType = GetEquipmentSubType (RepositoryManager.Instance.GetItemData (unitItems [i].itemId) as EquipmentModel);
					ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (equipmentSubType, unitItems [i].level);
					equipmentDamageSum += data.attack + upgradeData.mainProp;
				}
			} else {
				// damageType is rechecked here, so a DamageType that is neither physical nor magic
				// gets no accessory bonus.
				if (damageType == DamageType.magic && i == UnitEquipment.amuletSlotIndex && unitItems [i] != null) {
					AccessoryModel data = RepositoryManager.Instance.GetItemData (unitItems [i].itemId) as AccessoryModel;
					string equipmentSubType = GetEquipmentSubType (RepositoryManager.Instance.GetItemData (unitItems [i].itemId) as EquipmentModel);
					ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (equipmentSubType, unitItems [i].level);
					equipmentDamageSum += data.magic + upgradeData.mainProp;
				}
			}
		}
		int upgradeValue = damageType == DamageType.physical ? unitUpgrade.attack : unitUpgrade.magicAttack;
		float result = unitBaseDamage + weaponDamageSum + equipmentDamageSum + upgradeValue;
		return result;
		 
	}

	/// <summary>
	/// Body armor, shield and helm go through GetArmorDefense, which already includes their defense
	/// options. Other slots add only their options, so no item's options are counted twice.
	/// </summary>
	public static float GetDefense (UnitModel unitData, UnitUpgrade unitUpgrade, List<UnitItem> unitItems)
	{
		float unitBaseDefense = unitData.baseDefense;
		float armorDefenseSum = 0.0F;
		float equipmentDefenseSum = 0.0F;
		for (int i = 0; i < unitItems.Count; i++) {
			if (i == UnitEquipment.bodyarmorSlotIndex || i == UnitEquipment.shieldSlotIndex || i == UnitEquipment.helmSlotIndex) {
				if (unitItems [i] != null) {
					ArmorModel armorData = RepositoryManager.Instance.GetItemData (unitItems [i].itemId) as ArmorModel;
					armorDefenseSum += GetArmorDefense (armorData, unitItems [i]);
				}
			} else {
				if (unitItems [i] != null) {
					equipmentDefenseSum += GetOptionalStatFromSpecificEquipment (UnitProp.defense, unitItems [i]);
				}
			}

		}
		float result = unitBaseDefense + armorDefenseSum + equipmentDefenseSum + unitUpgrade.defense;
		return result;
	}

	/// <summary>
	/// No unit base is used. Block comes only from the three armor slots and from the block options
	/// on the other slots.
	/// </summary>
	public static float GetBlockRate (List<UnitItem> unitItems)
	{
		float unitBaseBlock = 0.0F;
		float armorBlockSum = 0.0F;
		float equipmentBlockSum = 0.0F;
		for (int i = 0; i < unitItems.Count; i++) {
			if (i == UnitEquipment.bodyarmorSlotIndex || i == UnitEquipment.shieldSlotIndex || i == UnitEquipment.helmSlotIndex) {
				if (unitItems [i] != null) {
					ArmorModel armorData = RepositoryManager.Instance.GetItemData (unitItems [i].itemId) as ArmorModel;
					armorBlockSum += GetArmorBlockRate (armorData, unitItems [i]);
				}
			} else {
				if (unitItems [i] != null) {
					equipmentBlockSum += GetOptionalStatFromSpecificEquipment (UnitProp.rate_block, unitItems [i]);
				}
			}

		}
		float result = unitBaseBlock + armorBlockSum + equipmentBlockSum;
		return result;
	}



	/// <summary>
	/// An empty weapon slot counts as speed 1.0. For example, an upgrade attackSpeed of 0.1 with no
	/// weapon gives 1.1. With a weapon, the result adds the weapon's speed and its upgrade subProp.
	/// </summary>
	public static float GetAttackSpeed (UnitModel unitData, UnitUpgrade unitUpgrade, List<UnitItem> unitItems)
	{
		float unitDefaultSpeed = unitUpgrade.attackSpeed;
		float equipSpeed = 0.0F;
		if (unitItems [UnitEquipment.weaponSlotIndex] != null) {
			EquipmentModel equipmentData = RepositoryManager.Instance.GetItemData (unitItems [UnitEquipment.weaponSlotIndex].itemId) as EquipmentModel;
			WeaponModel weaponData = equipmentData as WeaponModel; 
			string equipmentSubType = GetEquipmentSubType (equipmentData);
			ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (equipmentSubType, unitItems [UnitEquipment.weaponSlotIndex].level);
			equipSpeed = weaponData.speed + upgradeData.subProp;
		} else {
			equipSpeed = 1.0F;
		}
		float result = unitDefaultSpeed + equipSpeed;

		return result;
	}

	/// <summary>
	/// Same shape as GetAttackSpeed, but it reads the tool slot, the tool's speed and the tool
	/// upgrade's subProp, with 1.0 when the slot is empty.
	/// </summary>
	public static float GetWorkSpeed (UnitModel unitData, UnitUpgrade unitUpgrade, List<UnitItem> unitItems)
	{
		float unitDefaultSpeed = unitUpgrade.attackSpeed;
		float equipSpeed = 0.0F;
		if (unitItems [UnitEquipment.toolSlotIndex] != null) {
			EquipmentModel equipmentData = RepositoryManager.Instance.GetItemData (unitItems [UnitEquipment.toolSlotIndex].itemId) as EquipmentModel;
			ToolModel toolData = equipmentData as ToolModel; 
			string equipmentSubType = GetEquipmentSubType (equipmentData);
			ItemUpgrade upgradeData = RepositoryManager.Instance.GetItemUpgrade (equipmentSubType, unitItems [UnitEquipment.toolSlotIndex].level);
			equipSpeed = toolData.speed + upgradeData.subProp;
		} else {
			equipSpeed = 1.0F;
		}
		float result = unitDefaultSpeed + equipSpeed;

		return result;
	}

	/// <summary>
	/// Magic resist has no slot-specific item stat. Every occupied slot contributes only its
	/// resist_magic options.
	/// </summary>
	public static float GetMagicResist (UnitModel unitData, UnitUpgrade unitUpgrade, List<UnitItem> unitItems)
	{
		float unitBaseMagicResist = unitData.baseMagicResist;
		float equipmentMagicResistSum = 0.0F;
		for (int i = 0; i < unitItems.Count; i++) {
			if (unitItems [i] != null) {
				equipmentMagicResistSum += GetOptionalStatFromSpecificEquipment (UnitProp.resist_magic, unitItems [i]);
			}

		}
		float result = unitBaseMagicResist + equipmentMagicResistSum + unitUpgrade.magicResist;
		return result;
	}

	/// <summary>
	/// The tool slot goes through GetToolEfficiency, which includes the tool's own efficiency
	/// options. Other slots add only their options.
	/// </summary>
	public static float GetEfficiency (UnitModel unitData, UnitUpgrade unitUpgrade, List<UnitItem> unitItems, float buff)
	{
		float unitBaseEfficiency = unitData.baseEfficiency;
		float toolEfficiencySum = 0.0F;
		float equipmentEfficiencySum = 0.0F;

		for (int i = 0; i < unitItems.Count; i++) {
			if (i == UnitEquipment.toolSlotIndex) {
				if (unitItems [i] != null) {
					ToolModel toolData = RepositoryManager.Instance.GetItemData (unitItems [i].itemId) as ToolModel;
					toolEfficiencySum = GetToolEfficiency (toolData, unitItems [i]);
				}
			} else {
				if (unitItems [i] != null) {
					equipmentEfficiencySum += GetOptionalStatFromSpecificEquipment (UnitProp.efficiency, unitItems [i]);
				}
			}
		}
		float result = unitBaseEfficiency + toolEfficiencySum + equipmentEfficiencySum + unitUpgrade.efficiency;
		return result;

	}

	/// <summary>
	/// Every unit type except beast uses base rating 10, and beast uses 20. For example, a beast
	/// with itemAttack 30, bonus 5 and buff 0.1 gives (30 + 20 + 5) * 1.1 = 60.5.
	/// </summary>
	public static float GetAttackRating (int itemAttack, UnitType unitType, float attackRatingBonus, float buff)
	{
		int unitBaseRating = 10;
		if (unitType == UnitType.human) {
			unitBaseRating = 10;
		} else if (unitType == UnitType.beast) {
			unitBaseRating = 20;
		}
		float totalBaseRating = unitBaseRating;
		float modAttack = (itemAttack + totalBaseRating + attackRatingBonus) * (1 + buff);
		return modAttack;
	}

	/// <summary>
	/// A buff of 0 leaves the input unchanged, and a buff of -1 gives 0.
	/// </summary>
	public static float GetDefenseRating (int itemDefense, float buff)
	{
		float modDefense = itemDefense * (1 + buff);
		return modDefense;
	}

	/// <summary>
	/// Same base ratings and formula as GetAttackRating, applied to magic.
	/// </summary>
	public static float GetMagicRating (int itemMagic, UnitType unitType, float magicRatingBonus, float buff)
	{
		int unitBaseRating = 10;
		if (unitType == UnitType.human) {
			unitBaseRating = 10;
		} else if (unitType == UnitType.beast) {
			unitBaseRating = 20;
		}
		float totalBaseRating = unitBaseRating;
		float modMagic = (itemMagic + totalBaseRating + magicRatingBonus) * (1 + buff);
		return modMagic;
	}

	/// <summary>
	/// Same scaling as GetDefenseRating, applied to magic resist.
	/// </summary>
	public static float GetResistRating (int itemMagicResist, float buff)
	{
		float modMagicResist = itemMagicResist * (1 + buff);
		return modMagicResist;
	}

	/// <summary>
	/// A null item, a non-equipment item or itemType none gives 0. The player's own options for
	/// this copy, found by haveId, are attached to the Clone() result. The basic options and these
	/// additional options are then both scanned, and each option whose definition has the requested
	/// unitProp adds its leveled value.
	/// </summary>
	public static float GetOptionalStatFromSpecificEquipment (UnitProp unitProp, UnitItem unitItem)
	{
		if (unitItem == null) {
			return 0.0F;
		}
		var itemModel = (ItemModel)RepositoryManager.Instance.GetItemData (unitItem.itemId).Clone ();
		EquipmentModel equipData = itemModel as EquipmentModel;
		if (equipData != null) {
			equipData.additionalOption2 = RepositoryManager.Instance.GetPlayerItemOption (unitItem.haveId);
		}
		float statValue = 0.0F;
		if (equipData != null) {
			var itemType = equipData.itemType;
			if (itemType != ItemType.none) {
				if (equipData.basicOption2 != null && equipData.basicOption2.Count > 0) {
					foreach (var optionProperty in equipData.basicOption2) {
						var itemOptionData = RepositoryManager.Instance.GetItemOption (optionProperty.optionId);
						if (itemOptionData.unitProp == unitProp) {
							statValue += GetOptionValue (optionProperty.optionId, optionProperty.level);
						}
					}
				}
				if (equipData.additionalOption2 != null && equipData.additionalOption2.Count > 0) {
					foreach (var optionProperty in equipData.additionalOption2) {
						var itemOptionData = RepositoryManager.Instance.GetItemOption (optionProperty.optionId);
						if (itemOptionData.unitProp == unitProp) {
							statValue += GetOptionValue (optionProperty.optionId, optionProperty.level);
						}
					}
				}

			}
		}
		return statValue;
	}

	/// <summary>
	/// Sums one property's option bonuses over all occupied slots, whatever their slot type.
	/// </summary>
	public static float GetOptionalStatFromEquipments (UnitProp unitProp, List<UnitItem> unitItems)
	{
		float statValue = 0.0F;
		foreach (var unitItem in unitItems) {
			if (unitItem != null) {
				statValue += GetOptionalStatFromSpecificEquipment (unitProp, unitItem);
			}
		}
		return statValue;
	}

	/// <summary>
	/// The value grows by addValue per level above 1. For example, baseValue 5, addValue 2 and
	/// level 3 give 9, and level 1 gives baseValue alone.
	/// </summary>
	public static int GetOptionValue (string optionId, int optionLevel)
	{
		var option = RepositoryManager.Instance.GetItemOption (optionId);
		return option.baseValue + (optionLevel - 1) * option.addValue;
	}

	/// <summary>
	/// The returned subtype name is the key passed to GetItemUpgrade. Each branch casts to the
	/// model class that matches equipmentType, so a mismatch throws InvalidCastException. A type
	/// not listed here gives an empty string.
	/// </summary>
	public static string GetEquipmentSubType (EquipmentModel equipmentData)
	{
		string result = string.Empty;
		if (equipmentData.equipmentType == EquipmentType.weapon) {
			WeaponModel weaponData = (WeaponModel)equipmentData;
			result = weaponData.weaponType.ToString ();
		} else if (equipmentData.equipmentType == EquipmentType.tool) {
			ToolModel toolData = (ToolModel)equipmentData;
			result = toolData.toolType.ToString ();
		} else if (equipmentData.equipmentType == EquipmentType.armor) {
			ArmorModel armorData = (ArmorModel)equipmentData;
			result = armorData.armorType.ToString ();
		} else if (equipmentData.equipmentType == EquipmentType.accessory) {
			AccessoryModel acessoryData = (AccessoryModel)equipmentData;
			result = acessoryData.accessoryType.ToString ();
		}
		return result;
	}

	/// <summary>
	/// Each upper bound is inclusive, so 10 gives D and 11 gives D+, and 180 gives B+ and 181 gives
	/// A. Zero and negative scores give D. The branches cover every int, so the result is never
	/// empty.
	/// </summary>
	public static string GetFormationRatingAlphabet (int formationRating)
	{
		string result = string.Empty;
		if (formationRating <= 10) {
			result = "D";
		} else if (10 < formationRating && formationRating <= 20) {
			result = "D+";
		} else if (20 < formationRating && formationRating <= 40) {
			result = "C";
		} else if (40 < formationRating && formationRating <= 60) {
			result = "C+";
		} else if (60 < formationRating && formationRating <= 90) {
			result = "B";
		} else if (90 < formationRating && formationRating <= 180) {
			result = "B+";
		} else if (180 < formationRating && formationRating <= 210) {
			result = "A";
		} else if (210 < formationRating && formationRating <= 240) {
			result = "A+";
		} else if (240 < formationRating && formationRating <= 340) {
			result = "S";
		} else if (340 < formationRating && formationRating <= 440) {
			result = "S+";
		} else if (440 < formationRating && formationRating <= 540) {
			result = "SS";
		} else if (540 < formationRating) {
			result = "SS+";
		} 

		return result;
	}
}
}
