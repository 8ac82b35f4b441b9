/*
 * Shows a damage indicator for two seconds, rotated about Z by UpdateDirection; Update counts the
 * timer down, fades it over the final second, then hides it.
 */
using UnityEngine;

public class DamageDirection : MonoBehaviour
{
    public GameObject m_DamageDirection;
    public CanvasGroup m_CanvasGroup;

    private float m_Timer;

    public void Show()
    {
        m_DamageDirection.SetActive(true);
        m_CanvasGroup.alpha = 1;
        m_Timer = 2;
    }

    public void UpdateDirection(float angle)
    {
        m_DamageDirection.transform.eulerAngles = new Vector3(0, 0, angle);
    }

    private void Update()
    {
        if(m_Timer > 0)
        {
            m_Timer -= Time.deltaTime;

            // From timer 1 down to 0, alpha falls by deltaTime each frame, going from 1 to about 0
            // in one second.
            if(m_Timer <= 1)
            {
                m_CanvasGroup.alpha -= (Time.deltaTime / 1);
            }

            if(m_Timer <= 0)
            {
                m_DamageDirection.SetActive(false);
            }
        }
    }
}
