/*
 * Shows "+value" once Init has set the label and made it visible. It then rises one unit per
 * second, fades from full opacity to zero in one second and is removed through
 * PlayManager.Instance.DestroyHUD.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayRecovery : MonoBehaviour {
    public Text m_Text;
    public CanvasGroup m_CanvasGroup;
    private bool m_Visible;
    private Camera m_Camera;

    public void Init(int value, Camera camera)
    {
        m_Text.text = "+" + value.ToString();

        m_CanvasGroup.alpha = 1;
        m_Visible = true;
        m_Camera = camera;
    }

    void Update()
    {
        if (m_Visible)
        {
            transform.position += Vector3.up * Time.deltaTime * 1;
            
            m_CanvasGroup.alpha -= Time.deltaTime / 1.0f;
            if (m_CanvasGroup.alpha <= 0)
            {
                m_Visible = false;
                m_CanvasGroup.alpha = 0;
                PlayManager.Instance.DestroyHUD(gameObject);
            }
        }
    }
}
