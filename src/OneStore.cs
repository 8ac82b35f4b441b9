/*
 * Tracks one in-app purchase: RequestPaymenet clears the receipt and transaction ID and marks the
 * result pending (-1), and PaymentResponse parses the JSON reply, storing 0 when no receipt came
 * back or 1 with the receipt and transaction ID. CommandResponse keeps the product list from a
 * product-info reply.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OneStore : MonoBehaviour
{
    /////////////////////////////////////
    // Inspector에서 입력해주어야 하는 값
    public string m_AppID="YOUR_ONESTORE_APP_ID"; // OneStore Application ID
    /////////////////////////////////////

    AndroidJavaClass m_unityPlayerClass;
    AndroidJavaObject m_currentActivity;
    AndroidJavaObject m_iapRequestAdapter;

	IapResponse.Product[] m_Products;

    static OneStore _onestore = null;
    public static OneStore Instance
    {
        get
        {
            return _onestore;
        }
    }
    
    string m_Receipt = string.Empty;
    string m_ProductID = string.Empty;
    string m_TxID = string.Empty;
    
    void Start()
    {
    }

	void Destroy()
	{
	}
    
	public void RequestPurchaseHistory(string[] productids)
	{
	}

	public void RequestProductInfo()
	{
	}

	public IEnumerator RequestPaymenet(string ProductId, string productName, string tId, string bpInfo)
	{
		m_WaitResult = -1;
		m_Receipt = string.Empty;
		m_ProductID = ProductId;
		m_TxID = string.Empty;

		yield break;
	}

    public void CommandResponse(string response)
    {
		IapResponse.Response packet = JsonUtility.FromJson<IapResponse.Response>(response);
		if (packet.method == "request_product_info")
		{
			m_Products = packet.result.product.ToArray();
		}
		if (packet.method == "request_purchase_history")
		{
		}
    }

    public void CommandError(string message)
    {
    }

    public void PaymentResponse(string response)
    {
		IapResponse.Response packet = JsonUtility.FromJson<IapResponse.Response>(response);
		// A reply with an empty method still counts as the purchase result while one is pending.
		if (packet.method == "purchase" || (packet.method == string.Empty && m_WaitResult == -1))
		{
			if (packet.result.receipt == null || packet.result.receipt == string.Empty)
			{
				m_WaitResult = 0;
			}
			else
			{
				m_WaitResult = 1;
				m_TxID = packet.result.txid;
				m_Receipt = packet.result.receipt;
			}
		}
    }

    public void PaymentError(string message)
    {
    }

    public void ReceiptVerificationResponse(string result)
    {

    }

    public void ReceiptVerificationError(string message)
    {
    }
    /// <summary>
    /// -1 pending, 0 no receipt, 1 receipt stored.
    /// </summary>
    int m_WaitResult;
}
