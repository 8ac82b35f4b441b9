/*
 * Ties a managed effect to this object's enabled state: enabling requests one of m_Type from
 * EffectManager at this transform, and disabling hands it back.
 */
using UnityEngine;

public class EffectPool : MonoBehaviour 
{
    GameObject m_Effect;
    public EffectType m_Type;

    private void OnEnable()
    {
        if (EffectManager.Instance != null)
        {
            m_Effect = EffectManager.Instance.Create(m_Type, transform.position, transform.rotation, null, transform, false, true);
        }
    }

    private void OnDisable()
    {
        if (m_Effect != null)
        {
            if (EffectManager.Instance != null)
            {
                EffectManager.Instance.DeactiveEffect(m_Effect);
            }
            // Cleared even when no manager exists, so a later disable never returns the same
            // effect twice.
            m_Effect = null;
        }
    }
}
