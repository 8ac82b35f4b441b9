/*
 * Flame effect aimed horizontally at the contact point in Init. After that it copies the muzzle's
 * position and rotation every LateUpdate, and it is returned to PlayManager when its lifetime ends
 * or its owner dies.
 */
using UnityEngine;

public class Flame : MonoBehaviour {
	private Transform	m_Muzzle;
	private float		m_LifeTime;
	private float		m_Timer;
	private Player		m_Parent;

	public void Init(Transform muzzle, Vector3 contact_pos, float lifetime, Player parent)
	{
		m_Parent = parent;
		m_Muzzle = muzzle;

		var remainPos = Vector3.zero;

		remainPos = contact_pos - muzzle.position;
		remainPos.y = 0f;

		Quaternion rot = Quaternion.LookRotation(remainPos);
		transform.rotation = transform.rotation * rot;

		m_LifeTime = lifetime;
		m_Timer = 0f;

		Update();
	}

	void Update()
	{
		// The check runs before the timer advances, so the Update call in Init ends the flame only
		// if lifetime is zero or less or the parent is dead.
		if ( m_Timer >= m_LifeTime || m_Parent.IsDead() )
		{
			PlayManager.Instance.DeactiveBullet( gameObject );
		}
		m_Timer += Time.deltaTime;
	}

	void LateUpdate()
	{
		if ( m_Muzzle == null )
		{
			return;
		}

		transform.position = m_Muzzle.position;
		transform.rotation = m_Muzzle.rotation;
	}
}
