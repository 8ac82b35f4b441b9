using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A label that shows the language table's text for m_TextID in the current language.
/// GameMain.ChangeLanguage sets the shared language and font and calls UpdateFont and Refresh on
/// every label; a label enabled later picks them up itself.
/// </summary>
[RequireComponent(typeof(Text))]
public class UIDisplayText : MonoBehaviour
{
	/// <summary>
	/// The font for the current language; null keeps each label's own font.
	/// </summary>
	public static Font m_Font = null;
	/// <summary>
	/// The language code StringUtil.GetIngameText reads (a Language name: "kr", "en", ...).
	/// </summary>
	public static string m_Language = "en";

	/// <summary>
	/// The language table id; empty leaves the text as it is.
	/// </summary>
	public string m_TextID;

	private Text m_Text;
	private Font m_OriginFont;

	void Awake()
	{
		m_Text = GetComponent<Text>();
		m_OriginFont = m_Text.font;
	}

	void OnEnable()
	{
		UpdateFont();
		Refresh();
	}

	public void UpdateFont()
	{
		if (m_Text == null)
			return;
		m_Text.font = (m_Font != null) ? m_Font : m_OriginFont;
	}

	public void Refresh()
	{
		if (m_Text == null || string.IsNullOrEmpty(m_TextID))
			return;
		m_Text.text = StringUtil.GetIngameText(m_TextID);
	}
}
