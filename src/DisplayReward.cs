/*
 * Shows a reward popup that hides itself: Open sets the "+" text, plays a sound and activates the
 * object, whose OnEnable restarts the lifetime countdown that Update runs down.
 */
using UnityEngine;

public class DisplayReward : MonoBehaviour
{
    public UnityEngine.UI.Text m_TextReward;
    public float m_LifeTime;

    private float m_Timer;

    public void Open(int reward)
    {        
        m_TextReward.text = "+" + StringUtil.ToStringCostType(reward);            
        gameObject.SetActive(true);

        SoundManager.Instance.Play("snd_lobby_take_gold");
    }

    void OnEnable()
    {
        m_Timer = m_LifeTime;        
    }

    void Update()
    {
        float dt = Time.deltaTime;

        // With m_LifeTime at zero or below the countdown never runs and the popup stays shown.
        if (m_Timer > 0)
        {
            m_Timer -= dt;
            if (m_Timer < 0f)
            {
                gameObject.SetActive(false);
                m_Timer = 0f;  
            }                                             
        }
    }
}
