using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text;

/// <summary>
/// 플래그 설정 창
/// </summary>
public class PopupFlag : SPController
{
	/// <summary>
	/// 입력 필드
	/// </summary>
	public InputField m_Input;
	/// <summary>
	/// 변경 버튼
	/// </summary>
	public Button m_ButtonChange;
	/// <summary>
	/// 키워드 변경 텍스트
	/// </summary>
	public Text m_TextCurKeyword;
	/// <summary>
	/// 슬롯 프리팹
	/// </summary>
	public GameObject m_SlotPrefab;
	/// <summary>
	/// 모드 목록
	/// </summary>
	public GameObject[] m_FlagMode;
	/// <summary>
	/// 추천단어 버튼
	/// </summary>
	public GameObject m_RecentButton;
	/// <summary>
	/// 추천단어 슬롯 루트
	/// </summary>
	public Transform m_ListRoot;

	/// <summary>
	/// 이전 키워드
	/// </summary>
	private string m_PrevInput;
	/// <summary>
	/// 변경할 키워드
	/// </summary>
	private string m_Keyword;
	/// <summary>
	/// 요청 타이머
	/// </summary>
	private float m_UserRequestTimer = 0.0f;

	/// <summary>
	/// 활성화 됐을 때
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		SPManager.Instance.AddBackButtonEvent(SceneName, delegate { ClickClose(); });
		string keyword = GameManager.Instance.m_MyAssetData.GetString(AssetType.flag);
		m_TextCurKeyword.text = keyword;
		m_Keyword = keyword;
		m_Input.text = string.Empty;
		m_ButtonChange.interactable = true;
		// The input stays locked until ClickInput; the label shows the current keyword in the
		// meantime.
		m_Input.interactable = false;
		m_TextCurKeyword.gameObject.SetActive(true);

		m_UserRequestTimer = 0.0f;

		bool empty = true;
		// The suggestions button is shown only if at least one of the first three m_Flag entries
		// has a keyword.
		for(int i=0; i<3; i++)
		{
			Flag data = GameManager.Instance.m_Flag[i];
			if(data.keyword != string.Empty)
			{
				empty = false;
				break;
			}
		}

		m_RecentButton.SetActive(empty ? false : true);

		FlagMode(0);
	}

	/// <summary>
	/// 매 프레임 갱신
	/// </summary>
	void Update()
	{
		if(m_UserRequestTimer > 0.0f)
		{
			// Counts down a 5 second cooldown between suggestion requests and clamps it at 0.
			m_UserRequestTimer -= Time.deltaTime;

			if(m_UserRequestTimer <= 0.0f)
			{
				m_UserRequestTimer = 0.0f;
			}
		}
	}

	/// <summary>
	/// 추천 키워드 선택 버튼 클릭
	/// </summary>
	public void ClickRecentFlag(int mode)
	{
		if(mode == 0)
		{
			FlagMode(0);
			return;
		}

		StartCoroutine(OpenRecentFlag());
	}

	/// <summary>
	/// 추천 키워드 열기
	/// </summary>
	/// <returns></returns>
	IEnumerator OpenRecentFlag()
	{
		// The wait overlay covers the login attempt.
		NetworkWait.Open(true, true);

		// 온라인 인증 상태가 아니면 처리
		if(!GameManager.Instance.IsOnline())
		{
			yield return StartCoroutine(GameManager.Instance.LoginServer());

			// 로그인 서버 실패
			if(!GameManager.Instance.IsOnline())
			{
				NetworkWait.Close();
				SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server", 0, null), "fadein");
				yield break;
			}
		}

		bool req = false;

		// While the cooldown runs, cached suggestions are shown without a new request.
		if(m_UserRequestTimer > 0.0f)
		{
			FlagMode(1);
		}
		else
		{
			m_UserRequestTimer = 5.0f;

			// When the request is sent, the wait overlay stays open. It is not closed here, so the
			// response handling has to close it.
			if(GameManager.Instance.SendFlagCountRequest())
			{
				req = true;
				NetworkWait.Open(true, true);
			}
			else
			{
				FlagMode(1);
			}
		}

		if(!req)
		{
			NetworkWait.Close();
		}
	}

	/// <summary>
	/// 모드 변경
	/// </summary>
	/// <param name="mode"></param>
	public void FlagMode(int mode)
	{
		for(int i=0; i<m_FlagMode.Length; i++)
		{
			m_FlagMode[i].SetActive(i == mode ? true : false);
		}

		if(mode == 1)
		{
			UpdateList();
		}
	}

	/// <summary>
	/// 텍스트 입력 처리
	/// </summary>
	public void OnInputChange()
	{
		string text = m_Input.text;

		// 입력하는 그대로 출력
		m_TextCurKeyword.text = text;

		// 글자가 15바이트를 넘어가면 입력된 이전 값으로 변경
		byte[] chArr = Encoding.UTF8.GetBytes(text);
		// The limit is 15 UTF-8 bytes, not characters: five 3-byte Hangul characters fill it.
		// Input that goes over reverts to the last valid text.
		if(chArr.Length > 15)
		{
			m_Input.text = m_PrevInput;
		}
		else
		{
			// 바이트 체크 끝났다면 이전 값 변경
			m_PrevInput = text;
		}
	}

	/// <summary>
	/// 텍스트 입력 종료 처리
	/// </summary>
	public void OnInputEnd()
	{
		string text = m_Input.text;

		// 최소 글자 체크
		byte[] bytearr = Encoding.UTF8.GetBytes(text);
		// Under 3 bytes the keyword is rejected and the stored flag is shown again; m_Keyword
		// keeps its earlier value.
		if(bytearr.Length < 3)
		{
			m_Input.text = GameManager.Instance.m_MyAssetData.GetString(AssetType.flag);
			m_TextCurKeyword.text = GameManager.Instance.m_MyAssetData.GetString(AssetType.flag);
		}
		else
		{
			m_Keyword = text;
		}

		// Always returns the popup to display mode with the chosen keyword on the label.
		m_Input.text = string.Empty;
		m_TextCurKeyword.text = m_Keyword;
		m_ButtonChange.interactable = true;
		m_Input.interactable = false;
		m_TextCurKeyword.gameObject.SetActive(true);
	}

	/// <summary>
	/// 추천 단어 탭에서 단어 선택시 처리
	/// </summary>
	/// <param name="keyword"></param>
	public void SetKeyword(string keyword)
	{
		m_TextCurKeyword.text = keyword;
		m_Keyword = keyword;
		FlagMode(0);
	}

	/// <summary>
	/// 입력 버튼 클릭 처리
	/// </summary>
	public void ClickInput()
	{
		m_ButtonChange.interactable = false;
		m_Input.interactable = true;
		m_TextCurKeyword.gameObject.SetActive(false);

		m_Input.Select();
	}

	/// <summary>
	/// 확인 버튼 클릭
	/// </summary>
	public void ClickConfirm()
	{
		// The keyword is only saved and flag mode turned on when the player confirms; closing
		// discards the choice.
		GameManager.Instance.m_MyAssetData.SetString(AssetType.flag, m_Keyword);
		GameManager.Instance.m_FlagMode = true;
		GameMain.Instance.OpenNotice(StringUtil.GetIngameText("lobby_flag_setting_msg"), 0, true);
		SPManager.Instance.Close(SceneName, "fadeout");
	}

	/// <summary>
	/// 취소 버튼 클릭
	/// </summary>
	public void ClickClose()
	{
		SPManager.Instance.Close(SceneName, "fadeout");
	}

	/// <summary>
	/// 추천단어 슬롯 갱신
	/// </summary>
	public void UpdateList()
	{
		Transform[] gameobj = m_ListRoot.GetComponentsInChildren<Transform>();
		foreach(Transform temp in gameobj)
		{
			if(temp == m_ListRoot)
			{
				continue;
			}
			Destroy(temp.gameObject);
		}

		// Only the first three m_Flag entries are read, and entries with an empty keyword get no
		// slot.
		for(int i=0; i<3; i++)
		{
			Flag data = GameManager.Instance.m_Flag[i];
			if(data.keyword != string.Empty)
			{
				UIFlagSlot slot = Instantiate(m_SlotPrefab).GetComponent<UIFlagSlot>();
				slot.transform.SetParent(m_ListRoot);
				slot.transform.localScale = new Vector3(1, 1, 1);
				slot.Init(data.keyword, data.count, this);
			}
		}
	}
}
