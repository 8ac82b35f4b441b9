/*
 * Missile that launches pointing upward with a random sideways tilt. Each frame it flies forward
 * at a fixed speed and turns toward a fixed point, and it explodes and returns itself to
 * PlayManager once within 1.5 units of that point.
 */
using UnityEngine;

public class HomingMissle : MonoBehaviour {
	private Vector3	m_Target;
	private float 	m_Speed = 20;
	private float 	m_RotSpeed = 90;
	public void Init(Vector3 muzzle, Vector3 targetpos)
	{
		Quaternion rot = Quaternion.LookRotation( Vector3.up + (transform.right * Random.Range(-1.5f, 1.5f)));
		transform.rotation = rot;
		m_Target = targetpos;
	}

	void Update()
	{
		float remain = (m_Target - transform.position).magnitude;
		if (remain <= 1.5f)
		{
			PlayManager.Instance.DeactiveBullet( gameObject );

			EffectManager.Instance.Create ( EffectType.explosion , transform.position, Quaternion.identity, null, null, false, false );
			return;
		}

		//move
		transform.position += transform.forward * m_Speed * Time.deltaTime;

		//rotate
		Vector3 vCurForward = transform.forward; 
		Vector3 vTargetForward = m_Target - transform.position;
		Vector3 nSpinAxis = Vector3.Cross(vCurForward.normalized, vTargetForward.normalized);
		Vector3 nAxis = nSpinAxis.normalized;

		//angle
		
		float angle = (Mathf.Asin( nSpinAxis.magnitude ) * 2.0f) * 180 / Mathf.PI;
		// Turning is capped at 90 degrees per second; at 60 frames per second that is 1.5 degrees
		// per frame.
		float speed = Time.deltaTime * m_RotSpeed;
		if( Mathf.Abs(angle) > speed)
		{
			angle = angle < 0 ? -speed : speed ;
		}

		transform.rotation = Quaternion.AngleAxis(angle , nAxis) * transform.rotation;
	}
}
