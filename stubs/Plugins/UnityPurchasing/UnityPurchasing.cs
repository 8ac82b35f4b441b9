// Stand-in for Unity IAP (UnityEngine.Purchasing): initialising succeeds with the products of the
// builder's definitions (no price, no receipt), but there is no store: every purchase is reported
// failed (PurchasingUnavailable) and restoring answers false. Only a test's own call
// (UnityPurchasing.SimulatePurchase) hands the listener a purchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending,
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ProductUnavailable,
		UserCancelled,
		Unknown,
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown,
	}

	public interface IPurchasingModule
	{
	}

	public interface IStoreExtension
	{
	}

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product, string payload);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public class ProductDefinition
	{
		public string id { get; private set; }
		public ProductType type { get; private set; }

		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
		}
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; } = string.Empty;
	}

	public class Product
	{
		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; } = new ProductMetadata();
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }

		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
		}
	}

	public class ProductCollection
	{
		private readonly List<Product> m_Products = new List<Product>();

		internal void Add(Product product)
		{
			m_Products.Add(product);
		}

		public Product WithID(string id)
		{
			return m_Products.Find(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		internal PurchaseEventArgs(Product product)
		{
			purchasedProduct = product;
		}
	}

	public class StandardPurchasingModule : IPurchasingModule
	{
		private static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

		public static StandardPurchasingModule Instance()
		{
			return s_Instance;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			m_Products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		private static StoreController s_Controller;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			s_Controller = new StoreController(listener, builder);
			// OnInitialized runs synchronously inside Initialize, with the one controller as both
			// store controller and extension provider. The real module answers later and can call
			// OnInitializeFailed, which never happens here.
			listener.OnInitialized(s_Controller, s_Controller);
		}

		/// Test hook (never called by the game): the store hands the listener a purchase of this
		/// product with this receipt, as a real store does when a payment goes through.
		public static PurchaseProcessingResult SimulatePurchase(string productId, string transactionId, string receipt)
		{
			// Initialize must have run, and productId must come from the builder's definitions;
			// otherwise s_Controller or the product is null and this throws. The receipt and
			// transaction ID stay on the product afterwards, so hasReceipt becomes true.
			Product product = s_Controller.products.WithID(productId);
			product.transactionID = transactionId;
			product.receipt = receipt;
			return s_Controller.m_Listener.ProcessPurchase(new PurchaseEventArgs(product));
		}

		private class StoreController : IStoreController, IExtensionProvider, IAppleExtensions
		{
			internal readonly IStoreListener m_Listener;
			private readonly ProductCollection m_Products = new ProductCollection();

			public StoreController(IStoreListener listener, ConfigurationBuilder builder)
			{
				m_Listener = listener;
				foreach (ProductDefinition definition in builder.m_Products)
					m_Products.Add(new Product(definition));
			}

			public ProductCollection products
			{
				get { return m_Products; }
			}

			public void InitiatePurchase(Product product, string payload)
			{
				m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
			}

			/// <summary>
			/// This does nothing, so a purchase answered Pending stays pending. The real store
			/// finishes the transaction here.
			/// </summary>
			public void ConfirmPendingPurchase(Product product)
			{
			}

			public T GetExtension<T>() where T : IStoreExtension
			{
				return this is T extension ? extension : default(T);
			}

			public void RestoreTransactions(Action<bool> callback)
			{
				if (callback != null)
					callback(false);
			}
		}
	}
}
