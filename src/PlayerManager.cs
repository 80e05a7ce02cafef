using System;
using System.Collections.Generic;
using UnityEngine;
using SYNONEX;

namespace EllaLor
{
	/// <summary>
	/// Persistent singleton holding the client copy of the player: the server record, currencies,
	/// buffs, buy counters and each unit's run state. Inventory calls go to RepositoryManager.
	/// </summary>
	public class PlayerManager : MonoBehaviour
	{
		private static PlayerManager _instance;

		public DDBPlayer playerData;

		// Currencies, refreshed from playerData; totalGemValue is purple plus orange.
		public int coin;
		public int purpleGem;
		public int orangeGem;
		public int totalGemValue;

		public int stageId;
		public string socialName;
		public DateTime lastSyncTime;
		public int unitCountPerDeck;

		/// <summary>
		/// Run state per player unit (life, isDead, isRevived), keyed by unitId.
		/// </summary>
		public Dictionary<string, ObjectProperty> playerUnitOpDictionary = new Dictionary<string, ObjectProperty>();

		private Dictionary<string, DateTime> buffExpireTimes = new Dictionary<string, DateTime>();
		private Dictionary<string, int> buyCounter = new Dictionary<string, int>();

		public static PlayerManager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = FindObjectOfType<PlayerManager>();
					DontDestroyOnLoad(_instance.gameObject);
				}

				return _instance;
			}
		}

		private void Awake()
		{
			if (_instance == null)
			{
				DontDestroyOnLoad(gameObject);
				_instance = this;
			}
			else if (_instance != this)
			{
				Destroy(gameObject);
			}
		}

		public List<UnitModel> playerUnitDatas
		{
			get { return RepositoryManager.Instance.playerUnitList; }
		}

		public Dictionary<string, UnitModel> playerUnitDatasDictionary
		{
			get { return RepositoryManager.Instance.playerUnitDictionary; }
		}

		/// <summary>
		/// Replaces the player record and refreshes the currencies and the deck size. Returns new
		/// minus old; before any record the old values count as 0.
		/// </summary>
		public PlayerDelta SetPlayerData(DDBPlayer player)
		{
			PlayerDelta delta = new PlayerDelta();
			delta.Coin = player.Coin - coin;
			delta.PurpleGem = player.PurpleGem - purpleGem;
			delta.OrangeGem = player.OrangeGem - orangeGem;
			delta.Exp = player.Exp - (playerData != null ? playerData.Exp : 0);

			playerData = player;
			lastSyncTime = DateTime.Now;
			UpdateCoinAndGemValue();
			UpdateUnitCountPerDeck();

			return delta;
		}

		public void UpdateCoinAndGemValue()
		{
			coin = playerData.Coin;
			purpleGem = playerData.PurpleGem;
			orangeGem = playerData.OrangeGem;
			totalGemValue = purpleGem + orangeGem;
		}

		public void UpdateUnitCountPerDeck()
		{
			unitCountPerDeck = RepositoryManager.Instance.GetPlayerUpgrade(playerData.Level).unitCount;
		}

		public void UpdateBuffData(List<DDBBuff> buffList)
		{
			buffExpireTimes.Clear();
			foreach (DDBBuff buff in buffList)
			{
				buffExpireTimes[buff.BuffId] = DateTime.Parse(buff.ExpireDateTime);
			}
		}

		/// <summary>
		/// A buff the player never had gives DateTime.MinValue, so it reads as expired.
		/// </summary>
		public DateTime GetBuffExpireTime(string buffId)
		{
			DateTime expireTime;
			return buffExpireTimes.TryGetValue(buffId, out expireTime) ? expireTime : DateTime.MinValue;
		}

		public void UpdateBuyCounter(Dictionary<string, int> counter)
		{
			buyCounter = counter;
		}

		public int GetBuyCount(string shopItemId)
		{
			int count;
			return buyCounter.TryGetValue(shopItemId, out count) ? count : 0;
		}

		public bool HasEnoughCoin(int amount)
		{
			return coin >= amount;
		}

		public bool HasEnoughGem(int amount)
		{
			return totalGemValue >= amount;
		}

		/// <summary>
		/// True when every material of the set is held. Coin and gem entries count only with
		/// withCurrency.
		/// </summary>
		public bool HasEnoughMaterialSet(List<MaterialSet> materials, bool withCurrency)
		{
			foreach (MaterialSet materialSet in materials)
			{
				if (!withCurrency && IsCurrency(materialSet.materialId))
				{
					continue;
				}
				if (RepositoryManager.Instance.GetPlayerMaterialQuantity(materialSet.materialId) < materialSet.quantity)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Material shop basket holding the shortfall of each material of the set; currencies are
		/// left out.
		/// </summary>
		public List<ShopItemSet> MakeBasketWithNeed(List<MaterialSet> materials)
		{
			List<ShopItemSet> basket = new List<ShopItemSet>();
			List<ShopItemModel> shopItemList = RepositoryManager.Instance.GetShopItemList(ShopItemType.material);

			foreach (MaterialSet materialSet in materials)
			{
				if (IsCurrency(materialSet.materialId))
				{
					continue;
				}
				int need = materialSet.quantity - RepositoryManager.Instance.GetPlayerMaterialQuantity(materialSet.materialId);
				if (need <= 0)
				{
					continue;
				}
				ShopItemModel shopItem = shopItemList.Find(s => s.itemId == materialSet.materialId);
				basket.Add(new ShopItemSet(shopItem.shopItemId, need));
			}
			return basket;
		}

		public bool IsStageCleared(string campaignId, int stageId)
		{
			foreach (DDBStageClearRecord record in playerData.StageClearRecord)
			{
				if (record.CampaignId == campaignId && Array.IndexOf(record.ClearedStage, stageId) >= 0)
				{
					return true;
				}
			}
			return false;
		}

		//////
		// Inventory
		//////
		public void AddMaterial(string itemId, int quantity, string haveId)
		{
			AddStackable(itemId, quantity, haveId);
		}

		public void AddConsumable(string itemId, int quantity, string haveId)
		{
			AddStackable(itemId, quantity, haveId);
		}

		public void UseMaterial(string itemId, int quantity)
		{
			UseStackable(itemId, quantity);
		}

		public void UseConsumable(string itemId, int quantity)
		{
			UseStackable(itemId, quantity);
		}

		public void SetMaterialQuantity(string itemId, int quantity, string haveId)
		{
			UnitItem stack = GetStack(itemId);
			if (stack != null)
			{
				RepositoryManager.Instance.SetPlqyerItemQuantity(stack, quantity);
			}
			else
			{
				GiveItemToPlayer(haveId, itemId, quantity, string.Empty, null);
			}
		}

		/// <summary>
		/// Adds a new unequipped item (level 1) to the player's items and returns its haveId.
		/// </summary>
		public string GiveItemToPlayer(string haveId, string itemId, int quantity, string options, string creationDateTime)
		{
			UnitItem unitItem = new UnitItem(
				haveId, null, -1, itemId, 1, quantity, 0, options,
				creationDateTime != null ? DateTime.Parse(creationDateTime) : DateTime.Now);

			return RepositoryManager.Instance.PutPlayerItem(null, -1, unitItem);
		}

		private UnitItem GetStack(string itemId)
		{
			string haveId = RepositoryManager.Instance.GetStackableItemHaveId(itemId);
			return haveId != null ? RepositoryManager.Instance.GetPlayerItemByHaveId(haveId) : null;
		}

		private void AddStackable(string itemId, int quantity, string haveId)
		{
			UnitItem stack = GetStack(itemId);
			if (stack != null)
			{
				RepositoryManager.Instance.SetPlqyerItemQuantity(stack, stack.quantity + quantity);
			}
			else
			{
				GiveItemToPlayer(haveId, itemId, quantity, string.Empty, null);
			}
		}

		/// <summary>
		/// A stack used up is removed from the player's items.
		/// </summary>
		private void UseStackable(string itemId, int quantity)
		{
			UnitItem stack = GetStack(itemId);
			if (stack.quantity > quantity)
			{
				RepositoryManager.Instance.SetPlqyerItemQuantity(stack, stack.quantity - quantity);
			}
			else
			{
				RepositoryManager.Instance.DeletePlayerItemByHaveId(stack);
			}
		}

		private static bool IsCurrency(string materialId)
		{
			return materialId.Equals("coin") || materialId.Equals("gem");
		}

		//////
		// Unit items
		//////
		/// <summary>
		/// One entry per equipment slot, in slot order, null for an empty slot. Every caller passes
		/// istest true: the player's items.
		/// </summary>
		public List<UnitItem> GetUnitItems(bool istest, string unitId)
		{
			List<UnitItem> unitItems = new List<UnitItem>();

			for (int i = 0; i < UnitEquipment.numberOfEquipmentSlot; i++)
			{
				unitItems.Add(RepositoryManager.Instance.GetPlayerItem(unitId, i));
			}
			return unitItems;
		}

		/// <summary>
		/// One EquipmentSlot per slot index of the player's unit, in slot order. A filled slot holds a
		/// clone of the item data with the item's own options.
		/// </summary>
		public List<EquipmentSlot> GetEquipmentSlotsData(bool istest, string unitId)
		{
			List<EquipmentSlot> equipmentSlotList = new List<EquipmentSlot>();

			for (int i = 0; i < UnitEquipment.numberOfEquipmentSlot; i++)
			{
				EquipmentType equipmentType = EquipmentType.none;
				if (i == UnitEquipment.weaponSlotIndex) { equipmentType = EquipmentType.weapon; }
				else if (i == UnitEquipment.toolSlotIndex) { equipmentType = EquipmentType.tool; }
				else if (i == UnitEquipment.amuletSlotIndex || i == UnitEquipment.ringSlotIndex) { equipmentType = EquipmentType.accessory; }
				else { equipmentType = EquipmentType.armor; }

				EquipmentSlot equipmentSlot = new EquipmentSlot(i, ItemSlotType.equipment, ItemType.equipment, 0, 0, equipmentType);
				equipmentSlotList.Add(equipmentSlot);

				UnitItem unitItem = RepositoryManager.Instance.GetPlayerItem(unitId, i);
				if (unitItem != null)
				{
					// Clone is virtual, so the copy keeps its Weapon/Armor/Tool/AccessoryModel type.
					EquipmentModel equipmentData = (EquipmentModel)RepositoryManager.Instance.GetItemData(unitItem.itemId).Clone();
					equipmentData.additionalOption2 = RepositoryManager.Instance.GetPlayerItemOption(unitItem.haveId);
					equipmentSlot.itemData = equipmentData;
					equipmentSlot.durability = unitItem.durability;
					equipmentSlot.quantity = unitItem.quantity;
				}
			}

			return equipmentSlotList;
		}

		//////
		// Unit run state
		//////
		/// <summary>
		/// One ObjectProperty per player unit, at full life.
		/// </summary>
		public void InitPlayerUnitOp()
		{
			playerUnitOpDictionary.Clear();
			foreach (UnitModel unitData in playerUnitDatas)
			{
				AddPlayerUnitOp(unitData);
			}
		}

		public void AddPlayerUnitOp(UnitModel unitData)
		{
			ObjectProperty unitOp = new ObjectProperty();
			unitOp.objectId = unitData.unitId;
			unitOp.camp = "camp_a";
			unitOp.life = GetStartingLife(unitData);
			playerUnitOpDictionary[unitData.unitId] = unitOp;
		}

		/// <summary>
		/// Run at each stage load: every unit alive again, at full life.
		/// </summary>
		public void ResetPlayerUnitOp()
		{
			foreach (KeyValuePair<string, ObjectProperty> pair in playerUnitOpDictionary)
			{
				pair.Value.isDead = false;
				pair.Value.isRevived = false;
				pair.Value.life = GetStartingLife(playerUnitDatasDictionary[pair.Key]);
			}
		}

		public ObjectProperty GetPlayerUnitOp(string unitId)
		{
			return playerUnitOpDictionary[unitId];
		}

		private int GetStartingLife(UnitModel unitData)
		{
			UnitUpgrade unitUpgrade = RepositoryManager.Instance.GetUnitUpgrade(unitData.unitType, unitData.unitMeta.level);
			return (int)Stats.GetStartingLife(unitData, unitUpgrade, GetUnitItems(true, unitData.unitId));
		}
	}
}
