using UnityEngine;

public class MotionBlurGeomMask : MonoBehaviour
{
    public Camera m_Camera;
    public Camera m_ParentCamera;
    public Shader m_Shader;

    public int m_BaseFPS = 48;

    void Start()
    {
        if (m_Camera == null)
        {
            m_Camera = GetComponent<Camera>();
        }
        if (m_Shader == null)
        {
            m_Shader = Shader.Find("Hidden/MotionBlurGeomMask");
        }
        m_Camera.SetReplacementShader(m_Shader, string.Empty);
    }

    void Update()
    {
        // Scales velocity to a 48 fps frame so blur length stays steady across frame rates; a zero
        // deltaTime, as when paused, falls back to 1. At 24 fps s is 0.5.
        float s = (Time.deltaTime == 0) ? 1 : 1.0f / m_BaseFPS / Time.deltaTime; //for timeScale
        // Screen.height / Screen.width is computed as a float, so the ratio is kept whenever the
        // height is less than the width.
        Shader.SetGlobalVector("_VelScale", new Vector4(s, (float)Screen.height / Screen.width * s, 0, 0));
    }

    void LateUpdate()
    {
        // Copies the parent's pose and projection after gameplay moves, so the mask lines up with
        // the main view.
        if (m_ParentCamera != null)
        {
            m_Camera.transform.position = m_ParentCamera.transform.position;
            m_Camera.transform.rotation = m_ParentCamera.transform.rotation;
            m_Camera.projectionMatrix = m_ParentCamera.projectionMatrix;
        }
    }
}
