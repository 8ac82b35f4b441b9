/*
 * Places this object each frame after the main camera has moved. Its position is the start point
 * plus m_PanScale times the camera position per axis, plus a forward sway of m_Scale at m_Speed.
 */
using UnityEngine;

public class TraceCamera : MonoBehaviour 
{
    Vector3 m_Position;
    public Vector3 m_PanScale = Vector3.zero;
    public float m_Speed = 1;
    public float m_Scale = 10.0f;

    void Start()
    {
        m_Position = transform.position;
    }

    void LateUpdate()
    {
        Vector3 cpos = Camera.main.transform.position;

        transform.position = 
            m_Position +
            Vector3.Scale(m_PanScale, cpos) + 
            Vector3.forward * Mathf.Cos(Time.realtimeSinceStartup * m_Speed) * m_Scale;
    }
}
