using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 추천 플래그 슬롯: a suggested flag keyword with the count the server reported for it.
/// Choosing it hands the keyword to the flag popup.
/// </summary>
public class UIFlagSlot : MonoBehaviour
{
	public Text m_TextKeyword;
	public Text m_TextCount;

	private string m_Keyword;
	private PopupFlag m_Popup;

	public void Init(string keyword, int count, PopupFlag popup)
	{
		m_Keyword = keyword;
		m_Popup = popup;
		m_TextKeyword.text = keyword;
		m_TextCount.text = StringUtil.ToStringCostType(count);
	}

	/// <summary>
	/// Wired to the slot's button.
	/// </summary>
	public void ClickSelect()
	{
		m_Popup.SetKeyword(m_Keyword);
	}
}
