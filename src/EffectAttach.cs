/*
 * Keeps this object following a target while one is set: Attach stores the current position in the
 * target's local space, and LateUpdate converts it back to world space every frame.
 */
using UnityEngine;

public class EffectAttach : MonoBehaviour
{
    Vector3 m_Offset;
    Transform m_Target;

    private void OnDisable()
    {
        
    }

    public void Attach(Transform target)
    {
        m_Target = target;
        m_Offset = target.InverseTransformPoint(transform.position);
    }

    private void LateUpdate()
    {
        if (m_Target == null)
            return;

        transform.position = m_Target.TransformPoint(m_Offset);
    }
}
