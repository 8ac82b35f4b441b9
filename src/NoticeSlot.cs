using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class NoticeSlot : MonoBehaviour {
	
	/// <summary>
	/// Root objects and texts are indexed in parallel by type; type 2 is the skill upgrade layout.
	/// </summary>
	public GameObject[] m_Root;
	public Text[] m_TextMessage;
	public FadeCanvas m_FadeCanvas;
	public Image m_ImageUpgradeIcon;
	
	DisplayNotice m_DisplayNotice;

	void Start() {

	}
	
	/// <summary>
	/// Activates only the root matching type and keeps the owner, so the slot can remove itself
	/// after fading.
	/// </summary>
	public void Load(string message, DisplayNotice rootscript, int type, float showtime) {

		for(int i=0; i<m_Root.Length; i++) {
			m_Root[i].SetActive(i == type ? true : false);
		}

		m_TextMessage[type].text = message;
		m_DisplayNotice = rootscript;
		StartCoroutine(FadePlay(type, showtime));
	}

	public void Load(int skillid, int value, DisplayNotice rootscript, float showtime) {
		
		for(int i=0; i<m_Root.Length; i++) {
			m_Root[i].SetActive(i == 2 ? true : false);
		}

		GameData.Skill gd_skill = TableManager.Instance.GetSkill(skillid);
		string str_message = string.Empty;

		if(value > 0) {
			// A positive value is passed along with the key "string_upgrade_" plus the skill id;
			// for example, id 5 gives "string_upgrade_5".
			str_message = StringUtil.ToStringCostIngameText("string_upgrade_" + skillid, value);
		}
		else {
			str_message = StringUtil.GetIngameText("string_upgrade_" + skillid);
		}

		m_ImageUpgradeIcon.sprite = gd_skill.sprite_icon;
		m_TextMessage[2].text = str_message;
		m_DisplayNotice = rootscript;

		StartCoroutine(FadePlay(2, showtime));
	}

	IEnumerator FadePlay(int type, float showtime) {

		m_FadeCanvas.StartFade(true, 0.25f);

		yield return new WaitForSeconds(showtime);

		m_FadeCanvas.StartFade(false, 0.5f);

		// Waits the same 0.5s as the fade-out, so the root is hidden and the slot removed only
		// once it is invisible.
		yield return new WaitForSeconds(0.5f);

		m_Root[type].SetActive(false);
		m_DisplayNotice.RemoveSlot(this);
	}
}
