using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 패키지 구성품 슬롯: one reward of a package in the purchase popup.
/// </summary>
public class UIBuyItemSlot : MonoBehaviour
{
	public Text m_TextName;
	public Text m_TextValue;
	/// <summary>
	/// The divider under the slot; the last slot has none.
	/// </summary>
	public GameObject m_Line;

	/// <summary>
	/// item is the inapp table's item name (e.g. "gold", shown as "item_package_gold"). y is the
	/// height where the list starts, the same for every slot of one list, so the rows stay
	/// centred whatever their number.
	/// </summary>
	public void Init(string item, int value, bool line, float y)
	{
		m_TextName.text = StringUtil.GetIngameText("item_package_" + item);
		m_TextValue.text = StringUtil.ToStringCostType(value);
		m_Line.SetActive(line);

		Vector3 pos = transform.parent.localPosition;
		pos.y = y;
		transform.parent.localPosition = pos;
	}
}
