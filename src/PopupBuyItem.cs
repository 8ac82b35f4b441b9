using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// 구매 팝업 데이터
/// </summary>
public class PopupBuyItemData
{
	/// <summary>
	/// 상점 아이디 인덱스
	/// </summary>
	public int _shopid;
	/// <summary>
	/// 구매 버튼 이벤트
	/// </summary>
	public PopupBuyItem.OnYesDelegate _onYesDelegate;
	/// <summary>
	/// 구매 취소 이벤트
	/// </summary>
	public PopupBuyItem.OnNoDelegate _onNoDelegate;

	/// <summary>
	/// 생성자
	/// </summary>
	/// <param name="shopid"></param>
	/// <param name="onYesDelegate"></param>
	/// <param name="onNoDelegate"></param>
	public PopupBuyItemData(int shopid, PopupBuyItem.OnYesDelegate onYesDelegate, PopupBuyItem.OnNoDelegate onNoDelegate = null)
	{
		_shopid = shopid;

		_onYesDelegate = onYesDelegate;
		_onNoDelegate = onNoDelegate;
	}
}

/// <summary>
/// 구매 팝업
/// </summary>
public class PopupBuyItem : SPController
{
	/// <summary>
	/// 구매 확인 이벤트 델리게이트
	/// </summary>
	public delegate void OnYesDelegate();
	/// <summary>
	/// 구매 취소 이벤트 델리게이트
	/// </summary>
	public delegate void OnNoDelegate();

	/// <summary>
	/// 구매 확인 이벤트
	/// </summary>
	private OnYesDelegate m_OnYesDelegate;
	/// <summary>
	/// 구매 취소 이벤트
	/// </summary>
	private OnNoDelegate m_OnNoDelegate;

	/// <summary>
	/// 제목
	/// </summary>
	public Text m_TextTitle;
	/// <summary>
	/// 이름
	/// </summary>
	public Text m_TextName;
	/// <summary>
	/// 보유 금액 텍스트
	/// </summary>
	public Text m_TextBuyValue;
	/// <summary>
	/// 보너스 금액 텍스트
	/// </summary>
	public Text m_TextBonusValue;
	/// <summary>
	/// 보너스 텍스트
	/// </summary>
	public Text m_TextBonus;
	/// <summary>
	/// 가격 텍스트
	/// </summary>
	public Text m_TextPrice;
  /// <summary>
  /// 설명 텍스트
  /// </summary>
  public Text m_TextMessage;
  /// <summary>
  /// 보유 금액 오브젝트
  /// </summary>
  public GameObject m_BuyValue;
	/// <summary>
	/// 플러스 아이콘
	/// </summary>
	public GameObject m_PlusIcon;
	/// <summary>
	/// 보너스 금액 오브젝트
	/// </summary>
	public GameObject m_BonusValue;
	/// <summary>
	/// 보너스 오브젝트
	/// </summary>
	public GameObject m_Bonus;
	/// <summary>
	/// 골드 오브젝트
	/// </summary>
	public GameObject m_Gold;
	/// <summary>
	/// 패키지 오브젝트
	/// </summary>
	public GameObject m_Package;
	/// <summary>
	/// 인앱 아이콘
	/// </summary>
	public Image m_ImageIcon;
	/// <summary>
	/// 패키지 슬롯 루트
	/// </summary>
	public Transform m_PackageListRoot;
	/// <summary>
	/// 패키지 슬롯 프리팹
	/// </summary>
	public GameObject m_PackageSlotPrefab;
	/// <summary>
	/// 구매 애니메이션
	/// </summary>
	public GameObject m_PurchaseAnim;

	/// <summary>
	/// 팝업 데이터
	/// </summary>
	private PopupBuyItemData m_PopupData;
	/// <summary>
	/// 슬롯 목록
	/// </summary>
	private List<UIBuyItemSlot> m_SlotList = new List<UIBuyItemSlot>();

	/// <summary>
	/// 데이터 세팅
	/// </summary>
	/// <param name="data"></param>
	public override void OnSet(object data)
	{
		// A null argument keeps the previous data, so the popup shows the last item again.
		if(data == null)
		{
			return;
		}

		m_PopupData = (PopupBuyItemData)data;
	}

	/// <summary>
	/// 슬록 갱신
	/// </summary>
	/// <param name="data"></param>
	void UpdatePackageList(GameData.Inapp data)
	{
		// GetComponentsInChildren includes the root itself, which is skipped. Destroy takes effect
		// at frame end, so the old slots stay alive during this call.
		Transform[] gameobj = m_PackageListRoot.GetComponentsInChildren<Transform>();
		foreach(Transform temp in gameobj)
		{
			if(temp == m_PackageListRoot)
			{
				continue;
			}
			Destroy(temp.gameObject);
		}
		m_SlotList.Clear();

		string[] itemname = new string[5]{ data.item01, data.item02, data.item03, data.item04, data.item05 };
		int[] itemvalue = new int[5]{ data.item01value, data.item02value, data.item03value, data.item04value, data.item05value };

		int reward_count = 0;
		// Counting stops at the first "none", "goldboost_bonus" or zero value. Rewards are
		// expected to come first in item01..05, and anything after a stop entry is never shown.
		for(int i=0; i<5; i++)
		{
			if((itemname[i] == "none") || (itemname[i] == "goldboost_bonus") || (itemvalue[i] == 0))
			{
				break;
			}

			reward_count++;
		}

		// Starting y moves up 30 for every empty row below five: three rewards give 141 + 2*30 =
		// 201.
		float y = 141 + ((5 - reward_count) * 30);
		for(int i=0; i<reward_count; i++)
		{
			UIBuyItemSlot slot = Instantiate(m_PackageSlotPrefab).GetComponent<UIBuyItemSlot>();
			slot.transform.SetParent(m_PackageListRoot);
			slot.transform.localScale = new Vector3(1, 1, 1);
			// Every slot except the last gets true, so the last one is treated differently.
			slot.Init(itemname[i], itemvalue[i], i == reward_count - 1 ? false : true, y);
			m_SlotList.Add(slot);
		}

    // Ids 8 and 14 show the package ad message and id 7 shows the gold boost description. These
    // ids are hard-coded here and must match the inapp table.
    if ((data.id == 8) || (data.id == 14) || (data.id == 7))
    {
      m_TextMessage.gameObject.SetActive(true);
      m_TextMessage.text = StringUtil.GetIngameText((data.id == 14) || (data.id == 8) ? "item_packagead_purchase_msg" : "shop_goldboost_add_desc");
    }
    else
    {
      m_TextMessage.gameObject.SetActive(false);
    }
	}

	/// <summary>
	/// 활성화 됐을 때
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		SPManager.Instance.AddBackButtonEvent(SceneName, delegate { ClickClose(); });
		// Needs OnSet to have supplied data first; the delegates are copied here so that closing
		// uses the values current at open time.
		PopupBuyItemData popup = m_PopupData;
		m_OnYesDelegate = popup._onYesDelegate;
		m_OnNoDelegate = popup._onNoDelegate;

		GameData.Inapp inappdata = TableManager.Instance.GetInapp(popup._shopid);

		// Shop type 1 uses the gold layout; 2, 3 and 4 use the package layout.
		m_Gold.SetActive(inappdata.shoptype == 1 ? true : false);
		m_Package.SetActive((inappdata.shoptype == 2) || (inappdata.shoptype == 3) || (inappdata.shoptype == 4) ? true : false);

		if(inappdata.shoptype == 1)
		{
			m_TextTitle.text = StringUtil.GetIngameText("shop_gold_tap");
			m_TextName.text = StringUtil.GetIngameText("item_name_" + inappdata.id);
			m_TextBuyValue.text = inappdata.maindesc;

			// An empty extradesc01 hides the bonus, its value and the plus icon together. The
			// bonus texts are only written when it is set.
			m_Bonus.SetActive(inappdata.extradesc01 != string.Empty ? true : false);
			m_BonusValue.SetActive(inappdata.extradesc01 != string.Empty ? true : false);
			m_PlusIcon.SetActive(inappdata.extradesc01 != string.Empty ? true : false);
			if(inappdata.extradesc01 != string.Empty)
			{
				m_TextBonusValue.text = inappdata.extradesc01;
				m_TextBonus.text = "+" + inappdata.extradesc02;
			}

			m_ImageIcon.sprite = inappdata.sprite_icon;
			// Resizes the icon to the sprite's native pixel size, since sprites can differ between
			// items.
			m_ImageIcon.SetNativeSize();
		}
		else if((inappdata.shoptype == 2) || (inappdata.shoptype == 3) || (inappdata.shoptype == 4))
		{
			// Type 3 uses the item 7 name as its title instead of the package tab title.
			m_TextTitle.text = inappdata.shoptype == 3 ? StringUtil.GetIngameText("item_name_7") : StringUtil.GetIngameText("shop_package_tap");
			UpdatePackageList(inappdata);
		}
		else if(m_Bonus != null)
		{
			m_Bonus.SetActive(false);
		}

		// 로컬 가격 갱신 처리
		if(GameMain.Instance.m_InAppPurchaser.IsInitialized())
		{
			string sku = inappdata.sku;

			m_TextPrice.text = GameMain.Instance.m_InAppPurchaser.GetLocalizedPriceText(sku);
		}
	}

	/// <summary>
	/// 확인 버튼 클릭
	/// </summary>
	public void ClickConfirm()
	{
		// The yes callback runs after the fade-out close finishes, not on the click itself.
		SPManager.Instance.Close(SceneName, "fadeout", delegate { OnCloseEvent(true); });
	}

	/// <summary>
	/// 페이스북 로그인
	/// </summary>
	public void ClickFacebookLogin()
	{
		// 페이스북 로그인 호출
		GameMain.Instance.FacebookLogin();
	}

	/// <summary>
	/// 닫기 버튼 클릭
	/// </summary>
	public void ClickClose()
	{
		// Closing, including the back button, reports a cancel through the no callback.
		SPManager.Instance.Close(SceneName, "fadeout", delegate { OnCloseEvent(false); });
	}

	/// <summary>
	/// 창 제거 이벤트
	/// </summary>
	public void OnCloseEvent(bool confirm)
	{
		if(confirm)
		{
			if(m_OnYesDelegate != null)
			{
				m_OnYesDelegate();
			}
		}
		else
		{
			if(m_OnNoDelegate != null)
			{
				m_OnNoDelegate();
			}
		}
	}
}
