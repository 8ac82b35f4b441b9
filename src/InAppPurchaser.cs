/*
 * Implements Unity IAP's IStoreListener for consumable products. Init registers the product IDs
 * and waits until OnInitialized stores the controller and extension provider. BuyProductId starts
 * a purchase and waits on m_WaitResult, which ProcessPurchase sets to 1 and OnPurchaseFailed sets
 * to 0. Because ProcessPurchase returns Pending, each purchase stays open until
 * ConfirmPendingPurchase is called. That call also records the transaction ID in
 * m_ConsumeTransactionID, which BuyProductId and GetReceipt use to treat the transaction as
 * consumed. PurchaseComplete parses a receipt and routes it to the Google Play or App Store
 * callback.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// アプリ内課金IAP
/// </summary>
public
class InAppPurchaser : MonoBehaviour, IStoreListener
{
	public delegate void OnGoogleInappComplete(string json_text, string signature);
	public delegate void OnIosInappComplete(string payload);
	public delegate void OnRestore(bool success);

	private IStoreController
	m_StoreController;
	private IExtensionProvider
	m_ExtensionProvider;

	// -1:結果待ち 0:失敗 1:成功
	private int
	m_WaitResult = -1;

	/// <summary>
	/// Holds the IDs of transactions confirmed through ConfirmPendingPurchase, kept only in memory.
	/// </summary>
	private List<string>
	m_ConsumeTransactionID = new List<string>();

	public
	bool IsInitialized()
	{
		return m_StoreController != null && m_ExtensionProvider != null ? true : false;
	}

	public
	IEnumerator Init(string[] productIDs)
	{
		if(IsInitialized() == false)
		{
			var module = StandardPurchasingModule.Instance();
			var builder = ConfigurationBuilder.Instance(module);
			for(int i=0;i<productIDs.Length;i++)
			{
				builder.AddProduct(productIDs[i], ProductType.Consumable);
			}
			UnityPurchasing.Initialize(this, builder);

			// Polls each frame until OnInitialized has stored both interfaces.
			while(IsInitialized() == false)
			{
				yield return new WaitForEndOfFrame();
			}
		}
	}

	public
	IEnumerator BuyProductId(string productId, string payload, string productName)
	{
		if(IsInitialized() == false)
			yield break;

		Product p = m_StoreController.products.WithID(productId);
		if(p == null)
			yield break;

		// Refuses to start while the product holds a receipt whose transaction has not been
		// confirmed. For example, with transaction "A" unconfirmed it returns at once, and once
		// ConfirmPendingPurchase has added "A" the purchase can start.
		if(p.hasReceipt && p.transactionID != null && p.transactionID.Length > 0 && m_ConsumeTransactionID.IndexOf(p.transactionID) == -1)
			yield break;

		// Reset before InitiatePurchase so the loop waits for this purchase's own outcome.
		m_WaitResult = -1;
		m_StoreController.InitiatePurchase(p, payload);

		while(m_WaitResult == -1)
		{
			yield return new WaitForEndOfFrame();
		}
	}

	public
	bool PurchaseComplete(string receipt, OnGoogleInappComplete google_purchase_complete = null, OnIosInappComplete ios_purchase_complete = null)
	{
		// Expects top-level Store and Payload keys. A Google Play payload is itself JSON holding
		// json and signature. Returns true for those two stores even when no callback is given,
		// and false otherwise or when parsing fails.
		var dict = MiniJSON.Json.Deserialize(receipt) as Dictionary<string, object>;
		if(dict != null)
		{
			string store = dict["Store"] as string;
			string payload = dict["Payload"] as string;

			if(store == "GooglePlay")
			{
				var payloaddict = MiniJSON.Json.Deserialize(payload) as Dictionary<string, object>;
				string json = payloaddict["json"] as string;
				string signature = payloaddict["signature"] as string;
				if(google_purchase_complete != null)
				{
					google_purchase_complete(json, signature);
				}
				return true;
			}
			if(store == "AppleAppStore")
			{
				if(ios_purchase_complete != null)
				{
					ios_purchase_complete(payload);
				}
				return true;
			}
		}
		return false;
	}

	public
	void OnInitialized(IStoreController sc, IExtensionProvider ep)
	{
		m_StoreController = sc;
		m_ExtensionProvider = ep;
	}

	public
	void OnInitializeFailed(InitializationFailureReason reason)
	{
		// When initialization fails, banner ads are shown through GameMain.
		GameMain.Instance.ShowBannerAds();
	}

	public
	PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		// Pending leaves the transaction unconfirmed and releases the waiting BuyProductId.
		m_WaitResult = 1;
		return PurchaseProcessingResult.Pending;
	}

	public
	void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		m_WaitResult = 0;
	}

	public
	string GetReceipt(string productId)
	{
		if(IsInitialized() == false)
			return null;

		Product p = m_StoreController.products.WithID(productId);
		// A receipt is returned only while its transaction is not yet recorded as confirmed.
		if(p != null && p.hasReceipt && m_ConsumeTransactionID.IndexOf(p.transactionID) == -1)
		{
			return p.receipt;
		}
		return null;
	}

	public
	string GetLocalizedPriceText(string productId)
	{
		if(IsInitialized() == false)
			return string.Empty;

		Product p = m_StoreController.products.WithID(productId);
		if(p != null)
		{
			// Returns the store's localized price text, or an empty string if the store is not
			// initialized or the product is unknown.
			return p.metadata.localizedPriceString;
		}
		return string.Empty;
	}

	public
	bool ConfirmPendingPurchase(string productId)
	{
		if(IsInitialized() == false)
			return false;

		Product p = m_StoreController.products.WithID(productId);
		if(p != null)
		{
			// Returns true whenever the product exists, and records its transaction ID as
			// consumed.
			m_StoreController.ConfirmPendingPurchase(p);
			m_ConsumeTransactionID.Add(p.transactionID);
			return true;
		}
		return false;
	}

	public
	void RestorePurchase(OnRestore restore = null)
	{
		// Uses the Apple extension to restore transactions and forwards the boolean result to
		// restore if it is given.
		m_ExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions((bool result) => {
			if(restore != null)
			{
				restore(result ? true : false);
			}
		});
	}
}
