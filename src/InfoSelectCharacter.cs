/*
 * Fills a character-selection info panel with the bot name, weapon name and weapon-type icon for a
 * robot id.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoSelectCharacter : MonoBehaviour 
{
	public Sprite[] m_SpriteWeaponTypes;
	public Text m_TextBotName;
	public Text m_TextWeaponName;
	public Text m_TextStartPrice;
	public Image m_ImageWeaponType;
	public GameObject m_InfoCost;
	public GameObject m_Free;

	public void ResetItems(int robotid)
	{
		GameData.Robot robotInfo = TableManager.Instance.GetRobot(robotid);
		// Text keys use only the last decimal digit of the id, so robot 23 reads "botname_3" and
		// "weaponname_3".
		m_TextBotName.text = StringUtil.GetIngameText("botname_" + robotid % 10);
		m_TextWeaponName.text = StringUtil.GetIngameText("weaponname_" + robotid % 10);
		// The icon is indexed by the table's weapontype, so m_SpriteWeaponTypes must have an entry
		// for every weapon type.
		m_ImageWeaponType.sprite = m_SpriteWeaponTypes[robotInfo.weapontype];
    }

	private void UpdateGemState(int type)
    {
    }
}
