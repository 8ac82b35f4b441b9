/*
 * Writes a "rank, nickname" label on request, and while active refreshes the local kill count
 * every 0.1 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UIMyRankingSlot : MonoBehaviour
{
	public Text m_TextNickname;
	public Text m_TextKillcount;

	private int m_Ranking;

	public void UpdateRanking (int ranking, string nickname)
	{
		m_Ranking = ranking;
		// For example, ranking 3 with nickname "Ace" shows "3, Ace".
		m_TextNickname.text = ranking.ToString () + ", " + nickname;
	}

	void OnEnable ()
	{
		StartCoroutine (UpdateInfo ());
	}

	IEnumerator UpdateInfo ()
	{
		// Runs until Unity stops the coroutine; each OnEnable starts a fresh loop.
		while (true)
		{
			int kadcount = GameManager.Instance.m_MyAssetData.GetInt (AssetType.kill);

			m_TextKillcount.text = kadcount.ToString ();

			yield return new WaitForSeconds (0.1f);
		}
	}
}
