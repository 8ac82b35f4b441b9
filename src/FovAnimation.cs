/*
 * Animates a camera's field of view in two steps and restores the value captured on enable when
 * disabled. Step 0 swings the FOV sinusoidally and, after 3 s, fades in the optional canvas group.
 * BeginZoomOut switches to step 1, which narrows the FOV at once, eases it back over m_ZoomTime
 * while fading the canvas out, then disables the component.
 */
using UnityEngine;

public class FovAnimation : MonoBehaviour {
    public float m_Speed = 1.0f;
    public float m_FovSize = 0.1f;
    public float m_ZoomFov = 0.5f;
    public float m_ZoomTime = 0.5f;
    public Camera m_Camera;
    float m_Timer;
    float m_FOV;
    int m_Step;
    public CanvasGroup m_CanvasGroup;

    public void BeginZoomOut()
    {
        m_Step = 1;
    }

    void OnEnable()
    {
        m_Timer = 0.0f;
        m_FOV = m_Camera.fieldOfView;
        m_Step = 0;
        if (m_CanvasGroup)
            m_CanvasGroup.gameObject.SetActive(false);

    }
    void OnDisable()
    {
        m_Camera.fieldOfView = m_FOV;
        if (m_CanvasGroup)
            m_CanvasGroup.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (m_Step == 0)
        {
            m_Timer += Time.deltaTime;
            // The defaults give a 2 s period and a swing of ±10% around the captured FOV.
            m_Camera.fieldOfView = m_FOV * (1.0f + Mathf.Sin(m_Timer * Mathf.PI * m_Speed) * m_FovSize);
            if (m_CanvasGroup) {
                if (m_Timer >= 3.0f)
                {
                    m_CanvasGroup.gameObject.SetActive(true);
                    // Alpha rises by 0.25 per second from 3 s and caps at 0.5, which it reaches at
                    // 5 s.
                    m_CanvasGroup.alpha = Mathf.Min(0.5f, (m_Timer - 3.0f) / 4.0f);
                }
                else
                {
                    m_CanvasGroup.gameObject.SetActive(false);
                }
            }
        }
        else if (m_Step == 1)
        {
            // The timer left positive by step 0 is reset once here; it then runs from 0 to -1 over
            // m_ZoomTime seconds.
            if (m_Timer >= 0.0f)
            {
                if (m_CanvasGroup)
                {
                    m_CanvasGroup.gameObject.SetActive(true);
                }
                m_Timer = 0.0f;
            }
            m_Timer -= Time.deltaTime / m_ZoomTime;
            if (m_Timer > -1.0f)
            {
                // With m_ZoomFov 0.5 the FOV starts at half the original and widens back as (1 +
                // timer) cubed falls to 0, while alpha falls from 1 to 0.
                m_Camera.fieldOfView = m_FOV * (1.0f - Mathf.Pow(1.0f + m_Timer, 3) * m_ZoomFov);
                if (m_CanvasGroup)
                {
                    m_CanvasGroup.alpha = 1 + m_Timer;
                }
            }
            else
            {
                enabled = false;
            }

        }
    }
}
