/*
 * Pops the object in over 0.125 seconds after each enable. Width and depth grow from 0.001 to the
 * stored scale, and the object drops 0.4 units onto its stored local position.
 */
using UnityEngine;

public class RobotScale : MonoBehaviour {
	private Vector3 m_Scale;
	private Vector3 m_localPosition;
	
	private float m_Timer = 0;

	void Awake() {
		m_Scale = transform.localScale;
		m_localPosition = transform.localPosition;
	}

	void OnEnable() {
		m_Timer = 0f;
		UpdateTime(m_Timer);
	}
	
	// Update is called once per frame
	void Update () {
		if( m_Timer < 1 ) {
			m_Timer += Time.deltaTime / 0.125f;
			if( m_Timer >= 1 )
				m_Timer = 1;
			UpdateTime(m_Timer);
		}
	}

	void UpdateTime(float time) {
		// The cubic ease-out gives time 0.5 a factor of 1 - 0.5³ = 0.875.
		transform.localScale = Vector3.Lerp(new Vector3(0.001f, m_Scale.y, 0.001f), m_Scale, 1f - Mathf.Pow(1f - time, 3));
		transform.localPosition = m_localPosition + Vector3.up * (1f - time) * 0.4f;
	}
}
