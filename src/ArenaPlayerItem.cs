/*
 * Fills one equipment slot in ArenaPlayerPanel: its icon, its upgrade level, one headline stat
 * chosen by equipment type, and a creation date shown only in dev mode. Clicking the slot hands
 * this item back to the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace EllaLor
{
	public class ArenaPlayerItem : MonoBehaviour
	{
		private ArenaPlayerPanel arenaPlayerPanel;
		private ItemModel itemData;
		public UnitItem unitItem;

		public Button button;

		public Image image_icon;

		public GameObject wrapper_itemlevel;
		public TMPro.TextMeshProUGUI text_itemlevel;
		public TMPro.TextMeshProUGUI text_itemvalue;
		public TMPro.TextMeshProUGUI text_creationtime;

		/// <summary>
		/// Casts itemData to EquipmentModel and then to the subtype matching equipmentType. The
		/// value of any other equipment type is left unset.
		/// </summary>
		public void InitArenaPlayerItem(ArenaPlayerPanel arenaPlayerPanel, UnitItem unitItem, ItemModel itemData)
		{
			this.arenaPlayerPanel = arenaPlayerPanel;
			this.itemData = itemData;
			this.unitItem = unitItem;

			// The level badge starts hidden and shows only for levels above 1.
			wrapper_itemlevel.SetActive(false);
			image_icon.sprite = SpriteManager.Instance.GetSprite(itemData.icon);
			text_creationtime.text = unitItem.creationDateTime.ToString("MM/dd");
			// The date is always written but shown only when SyncManager is in dev mode.
			text_creationtime.gameObject.SetActive(SyncManager.Instance.isDevMode);

			EquipmentModel equipmentModel = (EquipmentModel)itemData; 

			if(unitItem.level > 1)
			{
				wrapper_itemlevel.SetActive(true);
				// The badge shows level minus one; for example, level 3 displays "+2".
				text_itemlevel.text = "+" + (unitItem.level - 1).ToString();
			}

			if(equipmentModel.equipmentType == EquipmentType.weapon)
			{
				WeaponModel weaponModel = (WeaponModel)equipmentModel;

				// Staves use magic damage and every other weapon uses physical damage. All stat
				// values are truncated to whole numbers by the int cast.
				int weaponDamage = (int)Stats.GetWeaponDamage(weaponModel, unitItem, (weaponModel.weaponType == WeaponType.staff)?DamageType.magic:DamageType.physical);
				text_itemvalue.text = weaponDamage.ToString();
			}
			else if(equipmentModel.equipmentType == EquipmentType.tool)
			{
				ToolModel toolModel = (ToolModel)equipmentModel;

				int toolEfficiency = (int)Stats.GetToolEfficiency(toolModel, unitItem);
				text_itemvalue.text = toolEfficiency.ToString();
			}
			else if(equipmentModel.equipmentType == EquipmentType.armor)
			{
				ArmorModel armorModel = (ArmorModel)equipmentModel;

				int defenses = (int)Stats.GetArmorDefense(armorModel, unitItem);
				text_itemvalue.text = defenses.ToString();
			}
			else if(equipmentModel.equipmentType == EquipmentType.accessory)
			{
				AccessoryModel accessoryModel = (AccessoryModel)equipmentModel;

				int accessoryDamage = (int)Stats.GetAccessoryDamage(accessoryModel, unitItem);
				text_itemvalue.text = accessoryDamage.ToString();
			}

			// The click handler passes this component, so the panel gets the stored unit item
			// along with it.
			button.onClick.AddListener(() =>
			{
				arenaPlayerPanel.SelectArenaPlayerItem(this);
			});
		}
	}
}
