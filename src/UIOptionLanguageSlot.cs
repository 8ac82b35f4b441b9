using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A language entry of the option popup's language list; PopupOption wires m_Button.
/// </summary>
public class UIOptionLanguageSlot : MonoBehaviour
{
	public Text m_TextCountry;
	public Button m_Button;

	public void Init(Language lan)
	{
		// The same text id as the option popup's current-language label.
		m_TextCountry.text = StringUtil.GetIngameText("option_language_" + lan);
	}
}
