/*
 * Pellet effect aimed horizontally at the target point and returned to PlayManager after one
 * second. The Update call in Init already counts the current frame's time.
 */
using UnityEngine;

public class Shotgun : MonoBehaviour {
	private float m_Timer;
	private float m_LifeTime = 1.0f;

	public void Init(Transform muzzle, Vector3 targetpos)
	{
		var remainPos = Vector3.zero;

		remainPos = targetpos - muzzle.position;
		remainPos.y = 0f;

		Quaternion rot = Quaternion.LookRotation(remainPos);
		transform.rotation = transform.rotation * rot;

		m_Timer = 0f;

		Update();
	}

	void Update()
	{
		m_Timer += Time.deltaTime;
		if ( m_Timer >= m_LifeTime)
		{
			PlayManager.Instance.DeactiveBullet( gameObject );
		}
	}
}
