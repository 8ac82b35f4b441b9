/*
 * Fades an image out over m_FadeTime whenever the object is enabled: OnEnable resets alpha to 1
 * and shows the image, and Update lowers the alpha until it would reach zero.
 */
using UnityEngine;

public class FadeOut : MonoBehaviour
{
    public UnityEngine.CanvasGroup m_Canvas;
    public UnityEngine.UI.Image m_Image;
    public bool m_AutoDisable;
    public float m_FadeTime = 0.25f;

    // Use this for initialization
    void Awake()
    {
        if (m_Canvas == null) { m_Canvas = gameObject.GetComponent<UnityEngine.CanvasGroup>(); }
        if (m_Image == null) { m_Image = gameObject.GetComponent<UnityEngine.UI.Image>(); }
    }

    void OnEnable()
    {        
        m_Canvas.alpha = 1f;
        m_Image.enabled = true;
    }

    void Update()
    {
        float alpha = m_Canvas.alpha - Time.deltaTime / m_FadeTime;
        // The image is hidden instead of alpha reaching zero; without m_AutoDisable, Update keeps
        // hiding it every frame.
        if (alpha <= 0)
        {
            m_Image.enabled = false;

            if (m_AutoDisable)
            {
                enabled = false;
            }
        }
        else
        {

            m_Canvas.alpha = alpha;
        }
    }
}
