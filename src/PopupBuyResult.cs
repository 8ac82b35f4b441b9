using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 구매 결과 데이터
/// </summary>
public class PopupBuyResultData
{
	public GameData.Inapp inappdata;

	public PopupBuyResultData(GameData.Inapp _inappdata)
	{
		inappdata = _inappdata;
	}
}

/// <summary>
/// 구매 결과창
/// </summary>
public class PopupBuyResult : SPController
{
	/// <summary>
	/// 효과
	/// </summary>
	public GameObject m_PlusIcon;
	/// <summary>
	/// 보상 아이템 슬롯 리스트 루트
	/// </summary>
	public Transform m_ListRoot;
	/// <summary>
	/// 보상 아이템 슬롯 프리팹
	/// </summary>
	public GameObject m_SlotPrefab;
	/// <summary>
	/// 보너스 오브젝트
	/// </summary>
	public GameObject m_Bonus;
	/// <summary>
	/// 확인 버튼 오브젝트
	/// </summary>
	public GameObject m_ConfirmButton;
	/// <summary>
	/// 보너스 텍스트
	/// </summary>
	public Text m_TextBonus;
	/// <summary>
	/// 구매 처리 애니메이션
	/// </summary>
	public GameObject m_PurchaseAnim;

	/// <summary>
	/// 인앱 데이터
	/// </summary>
	private GameData.Inapp m_InappData;
	/// <summary>
	/// 슬롯 목록
	/// </summary>
	private List<UIBuyResultSlot> m_SlotList = new List<UIBuyResultSlot>();

	/// <summary>
	/// 데이터 세팅
	/// </summary>
	/// <param name="data"></param>
	public override void OnSet(object data)
	{
		if(data == null)
		{
			return;
		}

		PopupBuyResultData p = (PopupBuyResultData)data;

		m_InappData = p.inappdata;
	}
	
	/// <summary>
	/// 보상 아이템 리스트 갱신
	/// </summary>
	/// <param name="data"></param>
	void UpdateList(GameData.Inapp data)
	{
		// Old reward slots are removed before rebuilding; the root is skipped because
		// GetComponentsInChildren returns it too.
		Transform[] gameobj = m_ListRoot.GetComponentsInChildren<Transform>();
		foreach(Transform temp in gameobj)
		{
			if(temp == m_ListRoot)
			{
				continue;
			}
			Destroy(temp.gameObject);
		}
		m_SlotList.Clear();

		string[] itemname = new string[5]{ data.item01, data.item02, data.item03, data.item04, data.item05 };
		int[] itemvalue = new int[5]{ data.item01value, data.item02value, data.item03value, data.item04value, data.item05value };

		int reward_count = 0;
		// Same stop rule as the purchase popup: the slot list ends at the first "none",
		// "goldboost_bonus" or zero value.
		for(int i=0; i<5; i++)
		{
			if((itemname[i] == "none") || (itemname[i] == "goldboost_bonus") || (itemvalue[i] == 0))
			{
				break;
			}

			reward_count++;
		}

		for(int i = 0; i < reward_count; i++)
		{
			UIBuyResultSlot slot = Instantiate(m_SlotPrefab).GetComponent<UIBuyResultSlot>();
			slot.transform.SetParent(m_ListRoot);
			slot.transform.localScale = new Vector3(1, 1, 1);
			slot.Init(itemname[i], itemvalue[i], i == reward_count - 1 ? false : true);
			m_SlotList.Add(slot);
		}
	}

	/// <summary>
	/// 구매 처리 실행
	/// </summary>
	/// <returns></returns>
	IEnumerator Play()
	{
		GameData.Inapp inappdata = m_InappData;

		// Shop types 1 and 3 use the gold result sound.
		if(inappdata.shoptype == 1 || inappdata.shoptype == 3)
		{
			SoundManager.Instance.Play("snd_buy_result_gold", 1.0f, false);
		}
		else
		{
			SoundManager.Instance.Play("snd_buy_result_1", 1.0f, false);
		}

		m_PurchaseAnim.SetActive(true);

		// Gives the purchase animation two seconds before the rewards appear one every 0.5
		// seconds.
		yield return new WaitForSeconds(2f);

		for(int i = 0; i < m_SlotList.Count; i++)
		{
			m_SlotList[i].Display();
			SoundManager.Instance.Play("snd_buy_result_3", 1.0f, false);
			yield return new WaitForSeconds(0.5f);
		}

		string[] itemname = new string[5] { inappdata.item01, inappdata.item02, inappdata.item03, inappdata.item04, inappdata.item05 };
		int[] itemvalue = new int[5] { inappdata.item01value, inappdata.item02value, inappdata.item03value, inappdata.item04value, inappdata.item05value };

		int bonusvalue = 0;
		// Sums every "goldboost_bonus" entry, even ones after the point where the slot list
		// stopped counting.
		for(int i=0; i<5; i++)
		{
			if(itemname[i] == "goldboost_bonus")
			{
				bonusvalue += itemvalue[i];
			}
		}

		if(bonusvalue > 0)
		{
			m_TextBonus.text = StringUtil.ToStringCostIngameText("lobby_buyresult_bonus_boost", bonusvalue);

			yield return new WaitForSeconds(0.5f);

			SoundManager.Instance.Play("snd_buy_result_2", 1.0f, false);
			m_PlusIcon.SetActive(true);

			yield return new WaitForSeconds(1f);

			SoundManager.Instance.Play("snd_buy_result_2", 1.0f, false);
			m_Bonus.SetActive(true);
		}
		
		yield return new WaitForSeconds(0.3f);

		// Confirm only appears after the whole sequence, so the popup cannot be confirmed while
		// rewards are still being revealed; the back button still can.
		m_ConfirmButton.SetActive(true);
	}

	/// <summary>
	/// 활성화 됐을 때
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		SPManager.Instance.AddBackButtonEvent(SceneName, delegate { ClickConfirm(); });

		// Resets all reveal elements, because the same instance is reused for every purchase.
		m_Bonus.SetActive(false);
		m_PlusIcon.SetActive(false);
		m_PurchaseAnim.SetActive(false);
		m_ConfirmButton.SetActive(false);

		GameData.Inapp popup = m_InappData;

		UpdateList(popup);

		StartCoroutine(Play());
	}

	/// <summary>
	/// 확인 버튼 클릭
	/// </summary>
	public void ClickConfirm()
	{
		// Hiding the button first prevents a second click while the popup fades out.
		m_ConfirmButton.SetActive(false);
		SPManager.Instance.Close(SceneName, "fadeout");

		// 덜 처리된 영수증이 있으면 구매 처리
		GameMain.Instance.CheckXSollaReceipt();
	}
}
