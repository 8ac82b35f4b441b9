/*
 * Shows latency as text and as a bar gauge every frame, and asks GameManager for a ping every 15
 * seconds. Because m_Timer starts at 15, the first ping goes out on the first frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayLatency : MonoBehaviour 
{
    public bool m_OnlyNumber = false;
    Text _text;
    public Image[] m_Gauge;
	
    private float m_Timer = 15;

    void Start()
    {
        if (_text == null)
        {
            _text = GetComponent<Text>();
        }
    }

	void Update () 
    {	
        if (_text == null)
        {
            return;
        }

        m_Timer += Time.deltaTime;

        int latency = GameManager.Instance.LatencyTime();
        // Halves the value and holds it near 180: 300 gives 150, and 410 gives 180 + 10 = 190.
        latency = latency / 2 > 180 ? 180 + latency % 20 : latency /2;
        _text.text = m_OnlyNumber ? (latency == 0 ? string.Empty : latency.ToString()) : "Latency : " + latency.ToString();
        
        // With 4 bars and latency 100, index is 4 - 2 = 2, so bars 0 and 1 are bright.
        int index = m_Gauge.Length - m_Gauge.Length * latency / 200;
        for (int i = 0; i < m_Gauge.Length; i++)
        {
            Color color = m_Gauge[i].color;
            color.a = (i == 0 || i < index) && latency > 0 ? 1 : 0.5f;
            m_Gauge[i].color = color;
        }
        
        if(m_Timer > 15)
        {
            GameManager.Instance.SendPing();
            m_Timer = 0;
        }
    }
}
