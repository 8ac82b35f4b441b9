using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A country entry of the option popup's country list; PopupOption wires m_Button.
/// </summary>
public class UIOptionCountrySlot : MonoBehaviour
{
	public Text m_TextCountry;
	public Button m_Button;

	/// <summary>
	/// id and code are the country table's; lan is the text id of the country's name.
	/// </summary>
	public void Load(int id, string code, string lan)
	{
		// Naming the object by code makes slots identifiable in the hierarchy.
		gameObject.name = code;
		m_TextCountry.text = StringUtil.GetIngameText(lan);
	}
}
