using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Draws a number or a time with digit sprites: m_Digit holds the images from left to right,
/// m_Number the sprites of 0 to 9 and m_Colon the separator. Images past the end of the text are
/// hidden.
/// </summary>
public class SpriteNumber : MonoBehaviour
{
	public Image[] m_Digit;
	public Sprite[] m_Number;
	public Sprite m_Colon;

	public void ToSpriteNumber(int value)
	{
		SetText(value.ToString());
	}

	/// <summary>
	/// Shows the time as StringUtil.ToStringMinSecMilliSec writes it, "mm:ss:ms".
	/// </summary>
	public void ToSpriteTimeMinSecMilliSec(TimeSpan tspan)
	{
		SetText(StringUtil.ToStringMinSecMilliSec(tspan));
	}

	private void SetText(string text)
	{
		for (int i = 0; i < m_Digit.Length; i++)
		{
			bool visible = i < text.Length;
			m_Digit[i].gameObject.SetActive(visible);
			if (visible)
			{
				char ch = text[i];
				m_Digit[i].sprite = (ch >= '0' && ch <= '9') ? m_Number[ch - '0'] : m_Colon;
			}
		}
	}
}
