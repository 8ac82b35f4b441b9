/*
 * Drives a skill button's fill gauge. PlaySkill empties it and stores the cooldown in two fields,
 * and SetValue writes a fill fraction directly.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButtonSkill : MonoBehaviour {
    public Image m_Gauge;

    private float m_CoolTime;
    private float m_Timer;
    private int m_State;

    public void PlaySkill(float cooltime)
    {
        m_Gauge.fillAmount = 0;
        m_CoolTime = m_Timer = cooltime;
    }

    public void SetState(int state)
    {
        m_State = state;
    }

    void Update()
    { 
    }

    public void SetValue(float v)
    {
        m_Gauge.fillAmount = v;
    }
}
