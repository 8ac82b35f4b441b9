/*
 * Lists in-app items in two tabs, rebuilding the slot list from TableManager.Instance.m_Inapp
 * whenever a tab is chosen or Refresh is called. PopupShopData carries the callbacks that OnSet
 * stores. On close, the no callback runs if one is set, and the popup count raised in OnEnable is
 * lowered.
 */
using UnityEngine;
using UnityEngine.UI;
using static GameData;

public class PopupShopData
{
	public PopupShop.OnYesDelegate _onYesDelegate;
	public PopupShop.OnNoDelegate _onNoDelegate;

	public PopupShopData(PopupShop.OnYesDelegate onYesDelegate, PopupShop.OnNoDelegate onNoDelegate)
	{
		_onYesDelegate = onYesDelegate;
		_onNoDelegate = onNoDelegate;
	}
}

public class PopupShop : SPController
{
	public delegate void OnYesDelegate();
	public delegate void OnNoDelegate();

	private OnYesDelegate m_OnYesDelegate;
	private OnNoDelegate m_OnNoDelegate;

	public UIShopSlot[] m_ShopSlots;
	public UIShopFreeSlot[] m_ShopFreeSlots;
	public GameObject m_AdsBlockSlot;
	public ScrollRect m_ScrollRect;

	private int m_TapIndex;
	public Transform m_ListRoot;
	public GameObject m_GoldSlotPrefab;
	public GameObject m_BoostSlotPrefab;
	public GameObject m_PackageSlotPrefab;
	public GameObject[] m_TapActive;
	public GameObject[] m_TapButton;

	public override void OnSet(object data)
	{
		// A null argument keeps whatever delegates were stored before.
		if (data == null)
			return;

		PopupShopData shopData = (PopupShopData)data;
		m_OnYesDelegate = shopData._onYesDelegate;
		m_OnNoDelegate = shopData._onNoDelegate;
	}

	public override void OnEnable()
	{
		base.OnEnable();

		++PlayManager.Instance.PopupCount;

		// Tab 1 is always selected when the popup opens.
		ClickTap(1);

		SPManager.Instance.AddBackButtonEvent(SceneName, () =>
		{
			ClickClose();
		});
	}

	public void ClickTap(int tap)
	{
		m_TapIndex = tap;

		// The selected tab shows its active marker and hides its button; every other tab does the
		// reverse.
		for (var i = 0; i < m_TapActive.Length; i++)
			m_TapActive[i].SetActive(tap == i ? true : false);

		for (var i = 0; i < m_TapButton.Length; i++)
			m_TapButton[i].SetActive(tap == i ? false : true);

		UpdateList(tap);
	}

	public void Refresh()
	{
		UpdateList(m_TapIndex);
	}

	private void UpdateList(int tap)
	{
		// GetComponentsInChildren includes m_ListRoot itself, so the root is skipped. Destroy
		// takes effect at the end of the frame, so the old slots are still present while the new
		// ones are added.
		foreach (var iter in m_ListRoot.GetComponentsInChildren<Transform>())
		{
			if (iter == m_ListRoot)
				continue;

			Destroy(iter.gameObject);
		}

		if (tap == 0)
		{
			// Tab 0 lists boost items (shoptype 3) first, without the active check applied below.
			foreach (var row in TableManager.Instance.m_Inapp)
			{
				if (row.Value.shoptype == 3)
					CreateSlot(m_BoostSlotPrefab, row.Value);
			}
		}

		var noadsexist = false;
		foreach (var row in TableManager.Instance.m_Inapp)
		{
			if (row.Value.active == 0)
				continue;

			// Tab 0 adds shoptype 1, and tab 1 adds shoptype 2; shoptype 4 is added to tab 1 only
			// while the noads asset is 0.
			if ((tap == 0 && row.Value.shoptype == 1) ||
				(tap == 1 && row.Value.shoptype == 2) ||
				(tap == 1 && row.Value.shoptype == 4 && GameManager.Instance.m_MyAssetData.GetInt(AssetType.noads) == 0 && !noadsexist))
			{
				// Rows 8 and 14 appear only outside a package sale, and row 15 only during one.
				if (row.Key == 8 || row.Key == 14)
				{
					if (GameMain.Instance.PackageSale)
						continue;
				}

				if (row.Key == 15)
				{
					if (!GameMain.Instance.PackageSale)
						continue;
				}

				var prefab = row.Value.shoptype == 1 ? m_GoldSlotPrefab : m_PackageSlotPrefab;
				CreateSlot(prefab, row.Value);
			}
		}

		m_ScrollRect.verticalScrollbar.value = 1f;
	}

	void CreateSlot(GameObject prefab, GameData.Inapp data)
	{
		UIShopSlot slot = Instantiate(prefab).GetComponent<UIShopSlot>();
		slot.Init(data);
		slot.transform.SetParent(m_ListRoot);
		// SetParent keeps world scale by default, so the local scale is reset to 1.
		slot.transform.localScale = new Vector3(1, 1, 1);
	}

	public void ClickClose()
	{
		SPManager.Instance.Close(SceneName, "fadeout", () =>
		{
			OnCloseEvent();
		});
	}

	public void OnCloseEvent()
	{
		if (m_OnNoDelegate != null)
			m_OnNoDelegate();

		--PlayManager.Instance.PopupCount;
	}

	public void ClickInApp()
	{
		GameMain.Instance.BuyInAppProduct("noads");
	}
}
