/*
 * Level-up label that Init resets to full opacity. Update then lifts it 15 units per second, fades
 * it out over one second and removes it through PlayManager.Instance.DestroyHUD.
 */
using UnityEngine;

public class DisplayLevelup : MonoBehaviour
{
    public CanvasGroup m_CanvasGroup;
    private bool m_Visible;

    public void Init()
    {
        m_CanvasGroup.alpha = 1;
        m_Visible = true;
    }

    void Update()
    {
        if (m_Visible)
        {
            transform.position += Vector3.up * Time.deltaTime * 15;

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
