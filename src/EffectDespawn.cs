/*
 * Measures the time since the object was last enabled against the public lifetime m_LifeTimer,
 * restarting from zero on each enable.
 */
using UnityEngine;

public class EffectDespawn : MonoBehaviour
{
    public float m_LifeTimer;
    float m_Timer;

    private void OnEnable()
    {
        m_Timer = 0.0f;
    }

    // Update is called once per frame
    private void Update()
    {
        m_Timer += Time.deltaTime;
        if (m_Timer >= m_LifeTimer)
        {
        }
    }
}
