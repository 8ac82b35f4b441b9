/*
 * Steps quality down one level after a run of slow frames. On High each frame under 28 fps extends
 * the streak, and on Medium each frame under 22 fps does; a faster frame resets it. 300 slow
 * frames in a row switch the quality and raise vSyncCount.
 */
using UnityEngine;

public class FpsQuality : MonoBehaviour {

    public int m_Count;
	void Update () {
        // Instant rate from a single frame, truncated; a deltaTime of 0.04 gives 25.
        int fps = (int)(1.0f / Time.deltaTime);
        if (GameManager.Instance.m_Quality == Quality.High)
        {
            m_Count = fps < 28 ? m_Count + 1 : 0;
            if (m_Count >= 300)
            {
                GameManager.Instance.UpdateQuality(Quality.Medium);
                GamePlay.Instance.SetQuality(Quality.Medium);
                QualitySettings.vSyncCount = 1;
                m_Count = 0;
            }
        }
        else if (GameManager.Instance.m_Quality == Quality.Medium)
        {
            m_Count = fps < 22 ? m_Count + 1 : 0;
            if (m_Count >= 300)
            {
                GameManager.Instance.UpdateQuality(Quality.Low);
                GamePlay.Instance.SetQuality(Quality.Low);
                QualitySettings.vSyncCount = 2;
                m_Count = 0;
            }
        }
	}
}
