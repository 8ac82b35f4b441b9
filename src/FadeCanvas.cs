/*
 * Fades a CanvasGroup in or out and eases an optional panel between an offset pose and its rest
 * pose in step with the alpha. Awake caches the group and rest position, and OnEnable, when auto
 * fade is set, resets the look and starts either a fade in or a delayed fade out and close.
 * FadeIn, FadeOut and StartFade set m_State and the duration, and Update moves alpha by dt over
 * that duration each frame and applies it to the group and panel.
 */
using UnityEngine;

public class FadeCanvas : MonoBehaviour
{
    public Transform m_PanObject;
    public Vector3 m_FadePosition = Vector3.zero;
    public float m_FadeScale = 1f;
    public bool m_FadeScaleXOnly = false;
    public bool m_AutoFade;
    public bool m_AutoHide;
    // AutoHide가 실행됐을 때 얼마나 유지될지
    public float m_HideTime;

    private Vector3 m_LocalPosition;
    private int m_State;    //0:stop, 1:fadein, 2:fadeout, 3:fadeout and close
    private float m_Alpha = 1f;

    CanvasGroup m_Canvas;
    /// <summary>
    /// Duration of the running fade in seconds, not a countdown: Update adds or subtracts dt /
    /// m_Timer, so 0.25 makes a full 0-to-1 fade last a quarter second.
    /// </summary>
    float m_Timer;
    float m_HideTimer; // 숨기는 시간

    void OnEnable()
    {
        if (m_AutoFade)
        {
            m_State = 0;
            m_Timer = 0f;
            m_Alpha = m_AutoHide ? 1 : 0;
            if (m_PanObject != null)
            {
                m_PanObject.localPosition = m_AutoHide ? m_LocalPosition : m_LocalPosition + m_FadePosition;
                m_PanObject.localScale = Vector3.one;
            }
            if (m_Canvas != null) { m_Canvas.alpha = m_AutoHide ? 1f : 0f; }
            if (m_AutoHide)
            {
                m_HideTimer = m_HideTime;
                // With auto fade and auto hide, the canvas starts fully shown, stays for the hide
                // time, then fades out over 0.5s and closes.
                FadeOut(true, 0.5f);
            }
            else
                FadeIn();
        }
        else
        {
            if (m_AutoHide)
            {                
                m_HideTimer = m_HideTime;
            }
           
        }

        // Applies the current alpha and panel pose at once, with no time passing, before the first
        // frame.
        Update(0f);
    }

    public void FadeIn()
    {
        StartFade(true);

    }

    public void FadeOut(bool afterclose = false, float time = 0.25f)
    {
        StartFade(false, time);
        // Runs after StartFade, which sets state 2, so the close request has to overwrite it.
        m_State = afterclose ? 3 : 2;
    }

    public void StartFade(bool fadein, float time = 0.25f)
    {
        if (fadein)
        {
            // Fade in restarts from zero; fade out keeps the current alpha and runs down from
            // there.
            m_Alpha = 0f;
            if (m_Canvas != null) { m_Canvas.alpha = 0f; }
        }
        m_Timer = time;
        m_State = fadein ? 1 : 2;
    }

    void Awake()
    {
        m_Canvas = gameObject.GetComponent<CanvasGroup>();
        if (m_Canvas != null)
        {
            m_Canvas.alpha = m_Alpha;
        }

        if (m_PanObject != null)
        {
            m_LocalPosition = m_PanObject.localPosition;
            // m_LocalPosition keeps the rest pose; the panel is moved to the offset so a later
            // fade in starts from there.
            m_PanObject.localPosition = m_LocalPosition + m_FadePosition;
        }
    }

    void Update()
    {
        Update(Time.deltaTime);
    }

    void Update(float dt)
    {
        // State 0 runs the hide countdown; state 3 holds until its countdown ends, then falls
        // through to the fade step and the close step.
        if (m_State == 0 || (m_State == 3 && m_HideTimer > 0f))
        {
            if (m_AutoHide && m_HideTime > 0f)
            {
                m_HideTimer -= dt;
                if (m_HideTimer < 0f)
                {
                    m_HideTimer = 0;
                    // Only state 0 starts a fade out here, a plain one that leaves the object
                    // active; state 3 already has its closing fade set.
                    if (m_State == 0) FadeOut();
                }
            }
            return;
        }

        if (m_State == 1)
        {
            // fade in
            m_Alpha += dt / m_Timer;
            if (m_Alpha >= 1f)
            {
                m_State = 0;
                m_Alpha = 1f;
            }
        }
        else
        {
            // fade out
            m_Alpha -= dt / m_Timer;
            if (m_Alpha <= 0f)
            {
                if (m_State == 3)
                {
                    gameObject.SetActive(false);
                }
                m_State = 0;
                m_Alpha = 0f;
            }
        }

        if (m_Canvas) { m_Canvas.alpha = m_Alpha; }

        if (m_PanObject != null)
        {
            // The panel reaches rest once alpha hits 0.75. Example: alpha 0.375 gives a = 0.5 and
            // 1 - 0.5^2.5 ≈ 0.82, so the panel is 82% of the way from the offset to rest.
            float a = Mathf.Min(1f, m_Alpha / 0.75f);
            m_PanObject.localPosition = Vector3.Lerp(m_LocalPosition + m_FadePosition, m_LocalPosition, 1f - Mathf.Pow(1f - a, 2.5f));
            if (m_FadeScale != 1f)
            {
                Vector3 newScale = Vector3.one * Mathf.Lerp(m_FadeScale, 1f, 1f - Mathf.Pow(1f - a, 2.5f));
                if (m_FadeScaleXOnly)
                {
                    newScale.y = newScale.z = 1f;
                }
                m_PanObject.localScale = newScale;
            }
        }
    }
}
