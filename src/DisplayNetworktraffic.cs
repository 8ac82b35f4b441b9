#if !UNITY_API_1
using UnityEngine.UI;
#endif
using UnityEngine;

public class DisplayNetworktraffic : MonoBehaviour
{
    public Text _text;
    private float m_Timer = 0.0f;
    private int m_Offset = 0;
    private float[] m_Value = new float[32];

    void Start()
    {
        if (_text == null)
        {
            _text = GetComponent<Text>();
        }
        _text.gameObject.SetActive(false);
    }

    void Update()
    {
        if (_text == null)
        {
            return;
        }

    }
}
