/*
 * Flashes the objects in m_ObjBlinks that were active when the component was enabled, together
 * with the player's shadow blob, and makes them all visible again when it is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class Blink : MonoBehaviour {
    public GameObject[] m_ObjBlinks;
    public float m_Gap;
    private Player m_Player;
    private float m_Timer;
    private List<GameObject> m_ActiveList = new List<GameObject>();

    void Awake()
    {
        m_Player = GetComponent<Player>();
    }

    /// <summary>
    /// Only objects active at enable are tracked, so objects already hidden stay hidden and are not
    /// turned on by OnDisable.
    /// </summary>
    void OnEnable()
    {
        for (int i = 0; i < m_ObjBlinks.Length; i++) {
            if (m_ObjBlinks[i].activeInHierarchy)
                m_ActiveList.Add(m_ObjBlinks[i]);
        }
    }

    void OnDisable()
    {
        for (int i = 0; i < m_ActiveList.Count; i++) {
            m_ActiveList[i].SetActive(true);
        }
        // Clearing lets the next enable rebuild the list from current visibility.
        m_ActiveList.Clear();
        if (m_Player != null)
            m_Player.SetActiveShadowblob(true);
    }
	
	void Update () {
        if (m_ActiveList.Count == 0)
            return;
        m_Timer += Time.deltaTime * m_Gap;
        // The timer advances by m_Gap per second, and one cycle spans 2 timer units, visible for
        // the first 70 percent. With m_Gap 1, the objects show for 1.4 s and hide for 0.6 s.
        bool visible = (m_Timer * 50f) % 100 < 70 ? true : false;
        SetActiveList(visible);
        if (m_Player != null)
            m_Player.SetActiveShadowblob(visible);
    }

    public void SetActiveList(bool visible)
    {
        for (int i = 0; i < m_ActiveList.Count; i++) {
            m_ActiveList[i].SetActive(visible);
        }
        if (m_Player != null)
            m_Player.SetActiveShadowblob(visible);
    }
}
