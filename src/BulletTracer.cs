/*
 * Draws a line from a shot's start to its current contact point, fading the start end as the
 * bullet travels. After DisibleTracer, Update fades the line out and returns it to PlayManager.
 */
using UnityEngine;

public class BulletTracer : MonoBehaviour {

    public LineRenderer m_LineRenderer;
    private float m_Timer = 0.0f;
    private bool m_Disible = false;
    private Vector3 m_StartPos;
    private float m_DisibleTime = 1.0f;

    public void Init(Vector3 start_pos) {
        m_StartPos = start_pos;
        m_Timer = 0.0f;
        m_LineRenderer.enabled = true;
        m_Disible = false;
        m_LineRenderer.SetPosition(0, m_StartPos);
    }

    public void UpdateRenderer(Vector3 contactpos, float speed) {
        m_LineRenderer.SetPosition(1, contactpos);
        float dist = (contactpos - m_StartPos).magnitude;
        // Fraction of the path covered, looking two frames ahead: distance 20, speed 40 and 0.25 s
        // elapsed give about 0.5, so the start alpha is 0.5; Lerp clamps values past 1.
        float temp = ((m_Timer + Time.deltaTime * 2.0f) * speed) / dist;
        Color start_color = new Color(1.0f, 1.0f, 1.0f, Mathf.Lerp(1.0f, 0.0f, temp));
        Color end_color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        m_LineRenderer.SetColors(start_color, end_color);
        m_Timer += Time.deltaTime;
    }

    public void DisibleTracer() {
        m_Disible = true;
        m_Timer = 0.0f;
    }

    void Update() {
        if (m_Disible) {
            m_Timer += Time.deltaTime;
            float temp = m_Timer;
            if (temp <= 0.0f) {
                temp = 0.0f;
            }
            Color start_color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            // The end alpha falls from 1 to 0 over the first second of fading.
            Color end_color = new Color(1.0f, 1.0f, 1.0f, Mathf.Lerp(1.0f,0.0f,temp));
            m_LineRenderer.SetColors(start_color, end_color);
            // After m_DisibleTime seconds the line is hidden and handed back to PlayManager.
            if (m_Timer >= m_DisibleTime) {
                m_LineRenderer.enabled = false;
                PlayManager.Instance.DeactiveBulletTracer(gameObject);
            }
        }
    }

    
}
