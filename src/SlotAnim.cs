/*
 * Spins a highlight across m_Items over m_Time seconds with a cubic ease-out. The item nearest the
 * current position is enlarged and its m_Back is shown, and the component disables itself when the
 * highlight lands on m_Result.
 */
using UnityEngine;

public class SlotAnim : MonoBehaviour {
    public Transform[] m_Items;
    public GameObject[] m_Back;
    public float m_Time = 1f;
    public float m_Speed;
    public int m_Result;
    public float m_Scale = 1.5f;
    
    float m_Timer;

    void OnEnable() {
        m_Timer = 0f;
    }
    /// <summary>
    /// Restores normal scale so a later run starts clean.
    /// </summary>
    void OnDisable() {
        for(int i=0; i<m_Items.Length; ++i) {
            m_Items[i].localScale = Vector3.one;
        }
    }
    void Update() {
        m_Timer += Time.deltaTime / m_Time;
        if(m_Timer >= 1f) {
            m_Timer = 1f;
        }
        // f starts and ends at m_Result. With 5 items, speed 3 and result 2, t = 1 gives
        // (2+15-0)%5 = 2, after three laps.
        float f = (m_Result + ((1f - Mathf.Pow(1f - m_Timer, 3f)) * m_Speed * (m_Items.Length)) - (m_Speed*m_Items.Length)%(m_Items.Length)) % (m_Items.Length);
        
        for(int i=0; i<m_Items.Length; ++i) {
            float x = (i==0 && f > m_Items.Length - 1) ? f - m_Items.Length : (i>1 && f<1f) ? f + m_Items.Length : f;
            float x1 = Mathf.Abs(i - x);
            // Items within one step of f scale toward m_Scale, faded in over the first tenth of
            // the run.
            m_Items[i].localScale = Vector3.one * Mathf.Lerp(1f, m_Scale, (x1 < 1 ? 1f - x1 : 0f) * (m_Timer < 0.1f ? m_Timer / 0.1f : 1f));
        }

        for(int i=0; i<m_Back.Length; ++i) {
            m_Back[i].SetActive(i == (int)(f+0.5f) ? true : false);
        }

        if(m_Timer >= 1f) {
            enabled = false;
        }
    }

    public void HideBack() {
        for(int i=0; i<m_Back.Length; ++i) {
            m_Back[i].SetActive(false);
        }
    }
}
