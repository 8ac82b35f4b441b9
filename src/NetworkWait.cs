/*
 * Shows a network wait overlay through static Open and Close calls, and an instance's Update runs
 * the fade. State is static, so every instance shares one fade-in, display and fade-out cycle.
 * Open can add a start delay and a timeout in milliseconds, after which the display fades out by
 * itself.
 */
using UnityEngine;

public class NetworkWait : MonoBehaviour 
{
	public GameObject m_Object;
	public GameObject m_Network;
	public Transform m_TransProgress;
	public CanvasGroup m_CanvasGroup;

	/// <summary>
	/// 0 hidden, 1 fading in, 2 shown, 3 fading out.
	/// </summary>
	private static int m_State = 0;
	/// <summary>
	/// Fade progress, moving 2 units per second; values below 0 are a delay with alpha held at 0.
	/// </summary>
	private static float m_Timer = 0;
	private static float m_TimeOut = 0;
	private static bool m_IconVisible;

    public static void Open(bool icon_visible = true, bool delay = true, int timeout = -1)
	{
		// 0 none, 1 fadein, 2 display, 3 fadeout
		if (m_State == 0 || m_State == 3)
		{
            if (m_State == 0)
            {
                // A delayed open starts at −2, so alpha stays 0 for 1 s and then fades in over 0.5
                // s. Reopening during fade-out keeps the current timer and fades back in from the
                // current alpha.
                m_Timer = delay ? -2.0f : 0.0f;
            }
            m_IconVisible = icon_visible;
			m_State = 1;
            // A timeout of −1 stores 0, meaning no timeout; otherwise the limit is realtime plus
            // timeout ms, e.g. 3000 ms is 3 s from now.
            m_TimeOut = timeout == -1 ? 0.0f : Time.realtimeSinceStartup + timeout * 0.001f;
        }
    }

    /// <summary>
    /// Only a fade-in or the shown state can be closed; hidden or already fading out is left as is.
    /// </summary>
    public static void Close()
	{
		// 0 none, 1 fadein, 2 display, 3 fadeout
		if (m_State == 1 || m_State == 2)
		{
			m_State = 3;
		}
    }

	void Update()
	{
		if (m_State == 1)
		{
			m_Object.SetActive(true);
            m_Network.SetActive(m_IconVisible);
            m_TransProgress.gameObject.SetActive(m_IconVisible);
            m_Timer += Time.deltaTime / 0.5f;
			if (m_Timer >= 1.0f)
			{
				m_CanvasGroup.alpha = 1.0f;
				m_State = 2;
			}
			else
			{
				m_CanvasGroup.alpha = m_Timer < 0 ? 0 : m_Timer;
			}
		}
		else if (m_State == 2 && m_TimeOut != 0 && Time.realtimeSinceStartup > m_TimeOut)
		{
			m_State = 3;
		}
		else if (m_State == 3)
		{
			m_Timer -= Time.deltaTime / 0.5f;
			if (m_Timer < 0.0f)
			{
				m_Object.SetActive(false);
				m_State = 0;
			}
			else
			{
				m_CanvasGroup.alpha = m_Timer;
			}
		}
		if (m_State != 0 && m_IconVisible)
		{
			// Spins the progress icon clockwise at 100 degrees per second while the overlay is in
			// any non-hidden state.
			m_TransProgress.Rotate(new Vector3(0, 0, -1) * 100.0f * Time.deltaTime);
		}
	}
}
