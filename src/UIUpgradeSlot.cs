using UnityEngine;

/// <summary>
/// 인게임 업그레이드 슬롯: one upgrade of the in-game upgrade roulette. SceneIngame finds the slot
/// by m_SkillId and plays it while that upgrade is being granted.
/// </summary>
public class UIUpgradeSlot : MonoBehaviour
{
	/// <summary>
	/// The skill table id this slot stands for, set in the scene.
	/// </summary>
	public int m_SkillId;
	/// <summary>
	/// Shown while the upgrade plays.
	/// </summary>
	public GameObject m_Effect;

	public void PlayUpgrade(bool play)
	{
		m_Effect.SetActive(play);
	}
}
