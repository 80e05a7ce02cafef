/*
 * Serializable data classes for the shop, transaction and gift-chest exchanges. ShopItemModel
 * describes one shop entry with its price, and the request classes are built through constructors
 * from a player id, the item or chest being acted on and an AWSToken. The response classes have no
 * constructors, so their public fields are filled in one by one, for example by Unity's serializer
 * reading a reply. Fields a constructor does not set stay at their defaults: null for strings and
 * lists, 0 for ints, false for bools.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EllaLor
{
    [System.Serializable]
    public class ShopItemModel
    {
        public string shopItemId;
        public string name;
        public string description;
        public string icon;
        public ShopItemType shopItemType;
        public int shopItemValue;
        public int shopItemValue2;
        public string itemId;
        public ShopItemCurrencyType currencyType;
        public int currencyValue;
        public string localizedPriceString;

        /// <summary>
        /// The materialId parameter is stored in itemId, so callers pass the item id under that
        /// name.
        /// </summary>
        public ShopItemModel (string shopItemId, string name, string description, string icon, ShopItemType shopItemType, int shopItemValue, int shopItemValue2, string materialId, ShopItemCurrencyType currencyType, int currencyValue)
        {
            this.shopItemId = shopItemId;
            this.name = name;
            this.description = description;
            this.icon = icon;
            this.shopItemType = shopItemType;
            this.shopItemValue = shopItemValue;
            this.shopItemValue2 = shopItemValue2;
            this.itemId = materialId;
            this.currencyType = currencyType;
            this.currencyValue = currencyValue;
            // The price label always uses the "USD " prefix and does not depend on currencyType,
            // e.g. currencyValue 5 gives "USD 5".
            this.localizedPriceString = "USD " + currencyValue;
        }
    }

    [System.Serializable]
    public class ShopItemRequest
    {
        public string PlayerId;
        public string ShopItemId;
        public List<ShopItemSet> Basket;
        public string TransactionId;
        public string Receipt;
        public bool WithAd;
        public string AWSToken;

        /// <summary>
        /// The empty constructor leaves every field at its default, so an instance can be created
        /// before any value is known.
        /// </summary>
        public ShopItemRequest () { }

        /// <summary>
        /// This overload leaves TransactionId and Receipt null, unlike the longer overload below.
        /// </summary>
        public ShopItemRequest (string PlayerId, string ShopItemId, List<ShopItemSet> Basket, bool WithAd, string AWSToken)
        {
            this.PlayerId = PlayerId;
            this.ShopItemId = ShopItemId;
            this.Basket = Basket;
            this.WithAd = WithAd;
            this.AWSToken = AWSToken;
        }

        /// <summary>
        /// Same as the shorter overload, but it also sets TransactionId and Receipt.
        /// </summary>
        public ShopItemRequest (string PlayerId, string ShopItemId, List<ShopItemSet> Basket, string TransactionId, string Receipt, bool WithAd, string AWSToken)
        {
            this.PlayerId = PlayerId;
            this.TransactionId = TransactionId;
            this.ShopItemId = ShopItemId;
            this.Basket = Basket;
            this.Receipt = Receipt;
            this.WithAd = WithAd;
            this.AWSToken = AWSToken;
        }
    }

    [System.Serializable]
    public class ShopItemSet
    {
        public string ShopItemId;
        public int Quantity;

        public ShopItemSet (string ShopItemId, int Quantity)
        {
            this.ShopItemId = ShopItemId;
            this.Quantity = Quantity;
        }
    }

    /// <summary>
    /// AddCoin and AddGem stay 0 unless the reply supplies them.
    /// </summary>
    [System.Serializable]
    public class ShopItemResponse
    {
        public DDBPlayer Player;
        public List<DDBItem> Items;
        public List<DDBUnit> Units;
        public int AddCoin;
        public int AddGem;
        public string ShopItemId;
    }

    [System.Serializable]
    public class TransactionRequest
    {
        public string PlayerId;
        public string API;
        public string Refer;
        public string AWSToken;

        public TransactionRequest (string PlayerId, string API, string Refer, string AWSToken)
        {
            this.PlayerId = PlayerId;
            this.API = API;
            this.Refer = Refer;
            this.AWSToken = AWSToken;
        }
    }

    [System.Serializable]
    public class TransactionResponse
    {
        public string TransactionId;
    }

    /// <summary>
    /// Opening and deleting a gift chest take the same three fields, and HaveId picks the chest.
    /// </summary>
    [System.Serializable]
    public class OpenGiftChestRequest
    {
        public string PlayerId;
        public string HaveId;
        public string AWSToken;

        public OpenGiftChestRequest (string PlayerId, string HaveId, string AWSToken)
        {
            this.PlayerId = PlayerId;
            this.HaveId = HaveId;
            this.AWSToken = AWSToken;
        }
    }

    /// <summary>
    /// Unlike DeleteGiftChestResponse, which carries only the Chest, this reply also carries the
    /// player, the granted items and coin and gem amounts.
    /// </summary>
    [System.Serializable]
    public class OpenGiftChestResponse
    {
        public DDBPlayer Player;
        public DDBChest Chest;
        /// <summary>
        /// Despite the singular name, Item holds a list of items.
        /// </summary>
        public List<DDBItem> Item;
        public int AddCoin;
        public int AddGem;
    }

    [System.Serializable]
    public class DeleteGiftChestRequest
    {
        public string PlayerId;
        public string HaveId;
        public string AWSToken;

        public DeleteGiftChestRequest (string PlayerId, string HaveId, string AWSToken)
        {
            this.PlayerId = PlayerId;
            this.HaveId = HaveId;
            this.AWSToken = AWSToken;
        }
    }

    [System.Serializable]
    public class DeleteGiftChestResponse
    {
        public DDBChest Chest;
    }
}
