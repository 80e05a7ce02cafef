using UnityEngine;
using UnityEngine.Purchasing;

namespace EllaLor
{
    /// <summary>
    /// In-app purchase of gems and packages. A paid purchase hands the store receipt to the game
    /// server through SyncManager; a failed one hides the shop's processing overlay.
    /// </summary>
    public class PurchaseManager : MonoBehaviour, IStoreListener
    {
        private static PurchaseManager _instance;

        public static PurchaseManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<PurchaseManager>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        private IStoreController storeController;

        /// <summary>
        /// The server transaction (DDBTransaction.HistoryId) of the purchase in progress.
        /// </summary>
        private string transactionId;

        private LobbyUIManager _lum;
        /// <summary>
        /// The shop is in the lobby; found by tag on first use after each lobby load.
        /// </summary>
        public LobbyUIManager lum
        {
            get
            {
                if (_lum == null)
                {
                    _lum = GameObject.FindGameObjectWithTag("LobbyUIManager").GetComponent<LobbyUIManager>();
                }
                return _lum;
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

        /// <summary>
        /// The gem and package shop items are sold through the store; the store product id is the
        /// shop item id.
        /// </summary>
        public void Init()
        {
            Debug.Log("PurchaseManager.Init()");
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (ShopItemType shopItemType in new[] { ShopItemType.gem, ShopItemType.package })
            {
                foreach (ShopItemModel shopItem in RepositoryManager.Instance.GetShopItemList(shopItemType))
                {
                    builder.AddProduct(shopItem.shopItemId, ProductType.Consumable);
                }
            }
            UnityPurchasing.Initialize(this, builder);
        }

        public void BuyGemA(string transactionId) { BuyProduct("gem_a", transactionId); }
        public void BuyGemB(string transactionId) { BuyProduct("gem_b", transactionId); }
        public void BuyGemC(string transactionId) { BuyProduct("gem_c", transactionId); }
        public void BuyGemD(string transactionId) { BuyProduct("gem_d", transactionId); }
        public void BuyGemE(string transactionId) { BuyProduct("gem_e", transactionId); }
        public void BuyGemF(string transactionId) { BuyProduct("gem_f", transactionId); }

        public void BuyPackageA(string transactionId) { BuyProduct("package_a", transactionId); }
        public void BuyPackageB(string transactionId) { BuyProduct("package_b", transactionId); }
        public void BuyPackageC(string transactionId) { BuyProduct("package_c", transactionId); }
        public void BuyPackageTestA(string transactionId) { BuyProduct("package_test_a", transactionId); }

        private void BuyProduct(string productId, string transactionId)
        {
            this.transactionId = transactionId;
            storeController.InitiatePurchase(productId);
        }

        public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
        {
            storeController = controller;
        }

        public void OnInitializeFailed(InitializationFailureReason error)
        {
            Debug.Log("PurchaseManager.OnInitializeFailed(" + error + ")");
        }

        /// <summary>
        /// Only a paid purchase gets here; the server verifies the receipt and grants the item.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            string shopItemId = e.purchasedProduct.definition.id;
            string receipt = e.purchasedProduct.receipt;
            if (shopItemId.StartsWith("gem_"))
            {
                StartCoroutine(SyncManager.Instance.BuyGem(shopItemId, transactionId, receipt));
            }
            else
            {
                StartCoroutine(SyncManager.Instance.BuyPackage(shopItemId, transactionId, receipt));
            }
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            Debug.Log("PurchaseManager.OnPurchaseFailed(" + product.definition.id + ", " + failureReason + ")");
            lum.panel_shop.OnShopItemBuyFail(failureReason.ToString());
        }
    }
}
