using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 구매 결과 슬롯: one reward of the purchase result popup, hidden until the popup reveals it.
/// </summary>
public class UIBuyResultSlot : MonoBehaviour
{
	public Text m_TextName;
	public Text m_TextValue;
	/// <summary>
	/// The divider under the slot; the last slot has none.
	/// </summary>
	public GameObject m_Line;
	/// <summary>
	/// The slot's content, shown by Display.
	/// </summary>
	public GameObject m_Root;

	public void Init(string item, int value, bool line)
	{
		m_TextName.text = StringUtil.GetIngameText("item_package_" + item);
		m_TextValue.text = StringUtil.ToStringCostType(value);
		m_Line.SetActive(line);
		m_Root.SetActive(false);
	}

	public void Display()
	{
		m_Root.SetActive(true);
	}
}
