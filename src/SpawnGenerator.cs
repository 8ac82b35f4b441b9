/*
 * Drives a spawn generator prop's animator and sound for numbered events, and shows its shadow
 * blob only on high or medium quality.
 */
using UnityEngine;

public class SpawnGenerator : MonoBehaviour {
	public int m_Id;

	public Animator m_Animator;
	public GameObject m_Shadowblob;
	bool m_Active;

	public void PlayAnimation(int type, float normalized_timer){
		switch (type) {
			case 0:
				// A shoot event plays the regular clip while active, and the final clip once a
				// power-off event has cleared m_Active.
				m_Animator.Play(m_Active ? "prop_itemgenerator_shoot" : "prop_itemgenerator_finalshoot", 0);
				SoundManager.Instance.Play("snd_item_spawn_generator", 1f, false, true, transform.position);
				break;
			case 1:
				m_Animator.Play("prop_itemgenerator_poweroff", 0);
				m_Active = false;
				break;
			case 2:
				m_Animator.Play("prop_itemgenerator_idle", 0, normalized_timer);
				m_Active = true;
				break;
		}
	}

	public void SetActiveShadowblob(bool value){
		m_Shadowblob.SetActive ((GameManager.Instance.m_Quality == Quality.High || GameManager.Instance.m_Quality == Quality.Medium) && value ? true : false);
	}
}
