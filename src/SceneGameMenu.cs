/*
 * Holds a Player reference; ClickDash returns early when none is set.
 */
using UnityEngine;

public class SceneGameMenu : MonoBehaviour
{
	Player m_Player;

	public void SetPlayer(Player player)
	{
		m_Player = player;
	}

	public void ClickDash()
	{
		if (m_Player == null)
			return;
	}
}
