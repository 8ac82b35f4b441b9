/*
 * Spawns a footstep effect when a tracked transform drops below m_DownHeight. A grounded flag per
 * transform makes each landing fire once until the transform rises above m_UpHeight again.
 */
using UnityEngine;

public class FootGuard : MonoBehaviour {

    public Transform[] m_Transform;
    public float m_DownHeight;
    public float m_UpHeight = 0.5f;
    bool[] m_IsGround;

    private void Awake()
    {
        // Flags are sized once here, so m_Transform must be filled before Awake and must keep its
        // length.
        m_IsGround = new bool[m_Transform.Length];
    }

    void OnEnable() {
        for (int i = 0; i < m_IsGround.Length; ++i)
        {
            m_IsGround[i] = false;
        }
	}
	
	void Update () {
        for (int i = 0; i < m_Transform.Length; ++i)
        {
            Vector3 p = m_Transform[i].position;
            if (p.y < m_DownHeight)
            {
                if (!m_IsGround[i])
                {
                    Vector3 dir = m_Transform[i].up;
                    // The effect, placed at y = 0, spawns only when a 2.25-unit ray from one unit
                    // above, cast along the transform's down axis, hits nothing on the Level
                    // layer.
                    if (!Physics.Raycast(p + Vector3.up * 1.0f, dir * -1, 2.25f, 1 << LayerMask.NameToLayer("Level")))
                    {
                        p.y = 0.0f;
                        EffectManager.Instance.Create(EffectType.fx_footguard, p, Quaternion.identity, null, null, false, false);
                    }
                }
                m_IsGround[i] = true;
            }
            if (p.y > m_UpHeight)
            {
                m_IsGround[i] = false;
            }
        }
    }
}
