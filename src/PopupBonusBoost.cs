using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 보너스 분석 데이터
/// </summary>
public class PopupBonusBoostData
{
	/// <summary>
	/// 보너스
	/// </summary>
	public int _value;

	/// <summary>
	/// 생성자
	/// </summary>
	/// <param name="value"></param>
	public PopupBonusBoostData(int value)
	{
		_value = value;
	}
}

/// <summary>
/// 보너스 분석창
/// </summary>
public class PopupBonusBoost : SPController
{
	/// <summary>
	/// 보너스 텍스트
	/// </summary>
	public Text m_TextBonus;

	/// <summary>
	/// 파앙업 데이터
	/// </summary>
	private PopupBonusBoostData m_PopupData;

	/// <summary>
	/// 데이터 세팅
	/// </summary>
	/// <param name="data"></param>
	public override void OnSet(object data)
	{
		base.OnSet(data);

		// OnSet must run before OnEnable, because OnEnable reads m_PopupData without a null check.
		m_PopupData = (PopupBonusBoostData)data;
	}

	/// <summary>
	/// 활성화 됐을 때
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		// The back button acts as confirm and closes the popup.
		SPManager.Instance.AddBackButtonEvent(SceneName, delegate { ClickConfirm(); });

		m_TextBonus.text = m_PopupData._value.ToString();
	}

	/// <summary>
	/// 확인 버튼 클릭
	/// </summary>
	public void ClickConfirm()
	{
		SPManager.Instance.Close(SceneName, "fadeout");
	}
}
