/*
 * Tracer line drawn from the muzzle to the target point and returned to PlayManager after
 * m_LifeTime seconds.
 */
using UnityEngine;

public class Sniper : MonoBehaviour {

	public LineRenderer m_Line;

	private float	m_Timer;
	public float	m_LifeTime = 2.0f;

	public void Init(Transform muzzle, Vector3 targetpos)
	{
		m_Line.SetPosition(0, muzzle.position);
		m_Line.SetPosition(1, targetpos);

		m_Timer = 0.0f;
	}

	void Update()
	{
		m_Timer += Time.deltaTime;

		if (m_Timer >= m_LifeTime)
		{
			PlayManager.Instance.DeactiveBullet( gameObject );
		}
	}
}
