/*
 * Pins the local height to m_Height every frame, leaving local x and z free.
 */
using UnityEngine;

public class FloorStick : MonoBehaviour {

    public float m_Height;

    void Update()
    {
        Vector3 p = transform.localPosition;
        p.y = m_Height;
        transform.localPosition = p;
    }
}
