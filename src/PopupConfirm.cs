using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 확인 데이터
/// </summary>
public class PopupConfirmData
{
	/// <summary>
	/// 타입
	/// </summary>
	public PopupType _type;
	/// <summary>
	/// 메세지
	/// </summary>
	public string _message;
	/// <summary>
	/// 타이틀
	/// </summary>
	public string _title;
	/// <summary>
	/// 버튼명
	/// </summary>
	public string _button;
	/// <summary>
	/// 값
	/// </summary>
	public int _value;
	/// <summary>
	/// 확인 버튼 이벤트
	/// </summary>
	public PopupConfirm.OnYesDelegate _onYesDelegate;

	/// <summary>
	/// 생성자
	/// </summary>
	/// <param name="type"></param>
	/// <param name="title"></param>
	/// <param name="message"></param>
	/// <param name="value"></param>
	/// <param name="onYesDelegate"></param>
	public PopupConfirmData(PopupType type, string title, string message, int value = 0, PopupConfirm.OnYesDelegate onYesDelegate = null)
	{
		_type = type;

		_value = value;
		_title = title;
		_message = message;
		_button = string.Empty;

		_onYesDelegate = onYesDelegate;
	}

	/// <summary>
	/// 생성자
	/// </summary>
	/// <param name="type"></param>
	/// <param name="title"></param>
	/// <param name="message"></param>
	/// <param name="value"></param>
	/// <param name="button"></param>
	/// <param name="onYesDelegate"></param>
	public PopupConfirmData(PopupType type, string title, string message, int value, string button, PopupConfirm.OnYesDelegate onYesDelegate)
	{
		_type = type;

		_value = value;
		_title = title;
		_message = message;
		_button = button;

		_onYesDelegate = onYesDelegate;
	}
}

/// <summary>
/// 확인 텍스트 팝업
/// </summary>
public class PopupConfirm : SPController
{
	/// <summary>
	/// 확인 버튼 이벤트 델리게이트
	/// </summary>
	public delegate void OnYesDelegate();

	/// <summary>
	/// 확인 버튼 이벤트
	/// </summary>
	private OnYesDelegate m_OnYesDelegate;
	/// <summary>
	/// 타입에 따른 팝업 데이터
	/// </summary>
	public PopupTypeData[] m_PopupTypeData;

	/// <summary>
	/// 팝업 데이터
	/// </summary>
	private PopupConfirmData m_PopupData;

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

		m_PopupData = (PopupConfirmData)data;
	}

	/// <summary>
	/// 활성화 됐을 때
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		SPManager.Instance.AddBackButtonEvent(SceneName, delegate { ClickConfirm(); });
		
		// Only the root matching the popup type is active; all the others are hidden.
		for(int i=0; i<m_PopupTypeData.Length; i++)
		{
			if(m_PopupTypeData[i]._type == m_PopupData._type)
			{
				m_PopupTypeData[i]._root.SetActive(true);
				m_PopupTypeData[i]._title.text = StringUtil.GetIngameText(m_PopupData._title);
				
				if(m_PopupData._type == PopupType.UNLOCK_COMPLETE)
				{
					m_PopupTypeData[i]._message.text = StringUtil.GetIngameText(m_PopupData._message);
					// Shows the unlocked bot. ClickConfirm hides it again when this type is
					// closed.
					GameMain.Instance.DisplayUnlockBot(m_PopupData._value);
				}
				else if((m_PopupTypeData[i]._type == PopupType.NORMAL) || (m_PopupTypeData[i]._type == PopupType.FORCE))
				{
					m_PopupTypeData[i]._message.text = StringUtil.GetIngameText(m_PopupData._message);
					// An empty button string keeps the prefab's default label.
					if(m_PopupData._button != string.Empty)
					{
						m_PopupTypeData[i]._button[0].text = m_PopupData._button;
					}
				}
			}
			else
			{
				m_PopupTypeData[i]._root.SetActive(false);
			}
		}

		// The callback is captured at enable time, so later changes to the data object do not
		// affect it.
		m_OnYesDelegate = m_PopupData._onYesDelegate;
	}

	/// <summary>
	/// 확인 버튼 클릭
	/// </summary>
	public void ClickConfirm()
	{
		// A FORCE popup never closes itself; it only runs the callback. The early return also
		// skips the unlock cleanup below.
		if(m_PopupData._type == PopupType.FORCE)
		{
			OnCloseEvent();
			return;
		}
		else
		{
			// The callback waits until the fade-out has finished.
			SPManager.Instance.Close(SceneName, "fadeout", delegate { OnCloseEvent(); });
		}

		// 봇 해금 완료 창이면 비활성화
		if(m_PopupData._type == PopupType.UNLOCK_COMPLETE)
		{
			GameMain.Instance.DisplayUnlockBot(0, false);
		}
	}

	/// <summary>
	/// 창 제거 이벤트
	/// </summary>
	public void OnCloseEvent()
	{
		if(m_OnYesDelegate != null)
		{
			m_OnYesDelegate();
		}
	}
}
