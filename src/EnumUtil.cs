/*
 * Parses comma-separated lists of enum names into combined flag values, with one method for each
 * item category enum, and lists the values of any enum. Each mask method trims each name, parses
 * it with Enum.Parse, and adds its value only when that bit is not yet set, so the sum acts as a
 * bitwise OR. The methods share no state and can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EllaLor
{
	public static class EnumUtil
	{
		/// <summary>
		/// T must be an enum type, or Enum.GetValues throws ArgumentException.
		/// </summary>
		public static IEnumerable<T> GetValues<T>()
		{
			return Enum.GetValues(typeof(T)).Cast<T>();
		}

		/// <summary>
		/// A null or empty string yields none. Names are case-sensitive, and an unknown name or an
		/// empty entry, such as one left by a trailing comma, makes Enum.Parse throw, which aborts
		/// the whole parse.
		/// </summary>
		public static EquipmentType GetEqupimentMask(string equipmentMaskString)
		{
			EquipmentType equipmentMask = EquipmentType.none;
			if ( string.IsNullOrEmpty(equipmentMaskString) )
			{
				return equipmentMask;
			}
			var split = equipmentMaskString.Split (',').Select (p => p.Trim ()).ToList ();
			foreach (string item in split)
			{
				EquipmentType enumValue = (EquipmentType) Enum.Parse(typeof(EquipmentType), item);
				// Math.Log of the value gives its bit position, so 8 gives 3. Shifting the mask
				// right by that amount puts the bit lowest, and % 2 tests whether it is already
				// set. Without this guard, a repeated name would add its value twice and carry
				// into the next bit: 2 + 2 = 4.
				if ( ((int)equipmentMask >> (int)Math.Log((int)enumValue, 2)) % 2 != 1 )
				{
					//이미 포함된 값이 아닌이상 비트연산 + 로 enum값을 2배수씩 증가시켜서 넣어줌
					equipmentMask = (EquipmentType)((int)equipmentMask + (int)enumValue);
				}
			}
			return equipmentMask;
		}

		/// <summary>
		/// Same parse and duplicate guard as GetEqupimentMask, applied to WeaponType names.
		/// </summary>
		public static WeaponType GetWeaponMask(string weaponMaskString)
		{
			WeaponType weaponMask = WeaponType.none;
			if ( string.IsNullOrEmpty(weaponMaskString) )
			{
				return weaponMask;
			}
			var split = weaponMaskString.Split (',').Select (p => p.Trim ()).ToList ();
			foreach (string item in split)
			{
				WeaponType enumValue = (WeaponType) Enum.Parse(typeof(WeaponType), item);
				if ( ((int)weaponMask >> (int)Math.Log((int)enumValue, 2)) % 2 != 1 )
				{
					//이미 포함된 값이 아닌이상 비트연산 + 로 enum값을 2배수씩 증가시켜서 넣어줌
					weaponMask = (WeaponType)((int)weaponMask + (int)enumValue);
				}
			}
			return weaponMask;
		}

		/// <summary>
		/// Same parse and duplicate guard, applied to ArmorType names.
		/// </summary>
		public static ArmorType GetArmorMask(string armorMaskString)
		{
			ArmorType armorMask = ArmorType.none;
			if ( string.IsNullOrEmpty(armorMaskString) )
			{
				return armorMask;
			}
			var split = armorMaskString.Split (',').Select (p => p.Trim ()).ToList ();
			foreach (string item in split)
			{
				ArmorType enumValue = (ArmorType) Enum.Parse(typeof(ArmorType), item);
				if ( ((int)armorMask >> (int)Math.Log((int)enumValue, 2)) % 2 != 1 )
				{
					//이미 포함된 값이 아닌이상 비트연산 + 로 enum값을 2배수씩 증가시켜서 넣어줌
					armorMask = (ArmorType)((int)armorMask + (int)enumValue);
				}
			}
			return armorMask;
		}

		/// <summary>
		/// Same parse and duplicate guard, applied to ToolType names.
		/// </summary>
		public static ToolType GetToolMask(string toolMaskString)
		{
			ToolType toolMask = ToolType.none;
			if ( string.IsNullOrEmpty(toolMaskString) )
			{
				return toolMask;
			}
			var split = toolMaskString.Split (',').Select (p => p.Trim ()).ToList ();
			foreach (string item in split)
			{
				ToolType enumValue = (ToolType) Enum.Parse(typeof(ToolType), item);
				if ( ((int)toolMask >> (int)Math.Log((int)enumValue, 2)) % 2 != 1 )
				{
					//이미 포함된 값이 아닌이상 비트연산 + 로 enum값을 2배수씩 증가시켜서 넣어줌
					toolMask = (ToolType)((int)toolMask + (int)enumValue);
				}
			}
			return toolMask;
		}

		/// <summary>
		/// Same parse and duplicate guard, applied to AccessoryType names.
		/// </summary>
		public static AccessoryType GetAccessoryMask(string accessoryMaskString)
		{
			AccessoryType accessoryMask = AccessoryType.none;
			if ( string.IsNullOrEmpty(accessoryMaskString) )
			{
				return accessoryMask;
			}
			var split = accessoryMaskString.Split (',').Select (p => p.Trim ()).ToList ();
			foreach (string item in split)
			{
				AccessoryType enumValue = (AccessoryType) Enum.Parse(typeof(AccessoryType), item);
				if ( ((int)accessoryMask >> (int)Math.Log((int)enumValue, 2)) % 2 != 1 )
				{
					//이미 포함된 값이 아닌이상 비트연산 + 로 enum값을 2배수씩 증가시켜서 넣어줌
					accessoryMask = (AccessoryType)((int)accessoryMask + (int)enumValue);
				}
			}
			return accessoryMask;
		}

		/// <summary>
		/// Same parse and duplicate guard, applied to ItemQuality names.
		/// </summary>
		public static ItemQuality GetQualityMask(string qualityMaskString)
		{
			ItemQuality itemQualityMask = ItemQuality.none;
			if ( string.IsNullOrEmpty(qualityMaskString) )
			{
				return itemQualityMask;
			}
			var split = qualityMaskString.Split (',').Select (p => p.Trim ()).ToList ();
			foreach (string item in split)
			{
				ItemQuality enumValue = (ItemQuality) Enum.Parse(typeof(ItemQuality), item);
				if ( ((int)itemQualityMask >> (int)Math.Log((int)enumValue, 2)) % 2 != 1 )
				{
					//이미 포함된 값이 아닌이상 비트연산 + 로 enum값을 2배수씩 증가시켜서 넣어줌
					itemQualityMask = (ItemQuality)((int)itemQualityMask + (int)enumValue);
				}
			}
			return itemQualityMask;
		}
	}
}
