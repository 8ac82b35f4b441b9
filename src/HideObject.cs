/*
 * Each time the object is enabled, it counts down m_LifeTime seconds and then deactivates itself.
 * A lifetime of zero or less never hides it.
 */
using UnityEngine;

public class HideObject : MonoBehaviour 
{
	public float m_LifeTime;
	private float m_Timer;

	
	void OnEnable()
	{
		// Re-armed on every enable, so re-activating the object restarts the full lifetime.
		m_Timer = m_LifeTime;
	}

	void Update()
	{
		if (m_Timer > 0.0f)
		{
			m_Timer -= Time.deltaTime;
			if (m_Timer < 0.0f)
			{
				gameObject.SetActive(false);
				m_Timer = 0.0f;
			}
		}
	}
}
