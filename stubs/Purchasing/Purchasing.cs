// Stand-in for Unity IAP (UnityEngine.Purchasing): a small store in the shape of Unity IAP's API, with no real store.
// It ALWAYS answers unpaid: every InitiatePurchase ends in IStoreListener.OnPurchaseFailed(product, PaymentDeclined).
// Only a test's own call to StandInStore.PayNextPurchaseForTest() makes the next purchase pay; nothing in host or src calls it.
//
// Usage (PurchaseManager):
//   ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
//   builder.AddProduct("gem_a", ProductType.Consumable);             // ... one per shop item id
//   UnityPurchasing.Initialize(this, builder);                        // this : IStoreListener; OnInitialized(controller, extensions) at once
//   controller.InitiatePurchase("gem_a");                             // answers at once:
//     paid   -> ProcessPurchase(e): e.purchasedProduct.definition.id / .receipt; return PurchaseProcessingResult.Complete
//     unpaid -> OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined)
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
	}

	public enum PurchaseFailureReason
	{
		ProductUnavailable,
		PaymentDeclined,
	}

	public enum InitializationFailureReason
	{
	}

	public interface IPurchasingModule
	{
	}

	public interface IExtensionProvider
	{
	}

	public interface IStoreController
	{
		void InitiatePurchase(string productId);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		/// <summary>The store receipt (JSON), null until paid.</summary>
		public string receipt { get; internal set; }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public class ConfigurationBuilder
	{
		internal readonly Dictionary<string, ProductDefinition> products = new Dictionary<string, ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products[id] = new ProductDefinition { id = id };
			return this;
		}
	}

	public static class UnityPurchasing
	{
		/// <summary>
		/// Calls the listener's OnInitialized at once with the stand-in store.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			listener.OnInitialized(new StandInStore(listener, builder), new StandInStore.Extensions());
		}
	}

	/// <summary>
	/// The store: unpaid unless a test has called PayNextPurchaseForTest.
	/// </summary>
	public class StandInStore : IStoreController
	{
		private static bool payNext;
		private readonly IStoreListener listener;
		private readonly ConfigurationBuilder builder;

		internal StandInStore(IStoreListener listener, ConfigurationBuilder builder)
		{
			this.listener = listener;
			this.builder = builder;
		}

		/// <summary>
		/// Test-only: the next purchase pays (gets a receipt). Nothing in host or src calls this.
		/// </summary>
		public static void PayNextPurchaseForTest()
		{
			payNext = true;
		}

		public void InitiatePurchase(string productId)
		{
			if (!builder.products.TryGetValue(productId, out ProductDefinition definition))
			{
				listener.OnPurchaseFailed(new Product { definition = new ProductDefinition { id = productId } }, PurchaseFailureReason.ProductUnavailable);
				return;
			}
			Product product = new Product { definition = definition };
			if (!payNext)
			{
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
				return;
			}
			payNext = false;
			product.receipt = JsonConvert.SerializeObject(new Dictionary<string, string>
			{
				{ "Store", "StandInStore" },
				{ "TransactionID", Guid.NewGuid().ToString() },
				{ "Payload", productId },
			});
			listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
		}

		internal class Extensions : IExtensionProvider
		{
		}
	}
}
