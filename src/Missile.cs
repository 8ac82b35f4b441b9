/*
 * Guided missile that flies forward at a fixed speed, turns toward its aim point each frame,
 * climbs when level geometry blocks the way and draws a short trail. Init picks the launch heading
 * from three modes (no target, lock-on, or aimed at the target's edge) and sets the expected
 * flight time. Update recomputes the aim point and detonates within hit range; otherwise it moves,
 * climbs, turns and samples the trail. During the first 80% of the flight it may also report a
 * multiplayer crash. RemoveBullet ends the missile on a target chosen elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;

public class Missile : MonoBehaviour {
	public LineRenderer m_LineRenderer;

	private	Target	m_Target;
	private	Vector3	m_ContactPos;
	private	Player	m_Shooter;
	public float	m_Speed = 20;
	public float	m_RotSpeed = 200;
	private float	m_Timer;
	private	bool	m_TargetBarrier;
	private int		m_BulletId;
	private float	m_LifeTime;
	private float	m_LifeTimer;
	private	bool	m_Crash;
	private bool	m_LockOn;

	List<Vector3>	m_PositionList = new List<Vector3>();

	public float m_UpSpeed = 1f;

	/// <summary>
	/// Projects target onto the line from pos along dir, keeps the target's height, then moves
	/// toward the target until within margin of it. Example: pos at the origin, dir (0,0,1), target
	/// (10,0,20) and margin 3 give the projection (0,0,20), an offset of length 10 and the result
	/// (7,0,20). dir is treated as unit length.
	/// </summary>
	private Vector3 FixedTarget( Vector3 target, Vector3 pos, Vector3 dir, float margin = 3.0f )
	{
		Vector3 fixPos = pos + dir * Vector3.Dot( target - pos, dir );
		fixPos.y = target.y;

		Vector3 offset = target - fixPos;
		float mag = Vector3.Magnitude( offset );

		return mag > margin ? fixPos + (offset.normalized * (mag - margin)) : fixPos;
	}

	public void Init(Transform muzzle, Vector3 contact_pos, Transform target, Player shooter, bool target_barrier, int bulletid, bool lockon, Vector3 direction)
	{
		m_LockOn = target != null && lockon ? true : false;
		m_Target = target != null ? target.GetComponent<Target>() : null;

		float magnitude = (contact_pos - transform.position).magnitude;

		if( target == null )
		{
			Quaternion rot = Quaternion.LookRotation( direction );
			transform.rotation = rot;
		}
		else if( lockon )
		{
			// Lock-on launches off-axis, with an offset that grows with distance (50 units gives
			// 1.5). Because theta stays within ±90 degrees, the offset never points below the
			// muzzle's up axis.
			float thetaRange = 0.5f + magnitude / 50f;
			float theta = Random.Range ( -90f, 90f ) * Mathf.PI / 180f;

			Vector3 rot = muzzle.right * Mathf.Sin(theta) * thetaRange + muzzle.up * Mathf.Cos(theta) * thetaRange;
			Quaternion rotResult = Quaternion.LookRotation( muzzle.forward + rot );
			transform.rotation = rotResult;
		}
		else
		{
			Vector3 fixPos = FixedTarget( m_Target.target, muzzle.position, direction, m_Target.m_TargetRadius );

			Vector3 dir = fixPos - muzzle.position;
			Quaternion rot = Quaternion.LookRotation( dir );
			transform.rotation = rot;
		}

		m_ContactPos = contact_pos;
		m_Shooter = shooter;
		m_TargetBarrier = target_barrier;
		// Expected flight time, used only to turn m_LifeTimer into a fraction of the flight for
		// the crash window.
		m_LifeTime = magnitude / m_Speed;
		m_LifeTimer = 0f;
		m_Crash = false;
		m_Timer = 0f;
		m_BulletId = bulletid;

		m_LineRenderer.SetVertexCount( 0 );
		m_PositionList.Clear();
		m_PositionList.Add( transform.position );
	}

	void Update()
	{
		Vector3 targetPos = Vector3.zero;

		if( m_Target != null )
		{
			// Without lock-on the aim point is recomputed from the current heading, so the missile
			// steers for the target's edge rather than its centre.
			if( m_LockOn == false )
			{
				targetPos = FixedTarget( m_Target.target, transform.position, transform.forward, m_Target.m_TargetRadius );
			}
			else
			{
				targetPos = m_Target.target;
			}
		}
		else
		{
			targetPos = m_ContactPos;
			targetPos.y = 3f;
		}

		Vector3 remain_v3 = targetPos - transform.position;
		remain_v3.y = 0f;
		float remain = remain_v3.magnitude;

		float hitRange = m_TargetBarrier ? 8f : 3f; // blue target top1 radius, blue target top4 radius

		if (remain <= hitRange )
		{
			if( m_Target != null )
			{
				if ( m_TargetBarrier )
				{
					EffectManager.Instance.Create ( EffectType.barrier_hit , transform.position, Quaternion.identity, null, m_Target.transform, true, false );
				}
				else
				{
					EffectManager.Instance.Create ( EffectType.fx_shootdamage_missle, transform.position, Quaternion.identity, null, m_Target.transform, true, false );
				}
			}
			else
			{
				EffectManager.Instance.Create ( EffectType.missilebang , transform.position, transform.rotation, null, null, false, false );
			}

			if( m_Shooter != null )
			{
				m_Shooter.RemoveBulletId( m_BulletId );
			}

			m_LineRenderer.SetVertexCount( 0 );
			SoundManager.Instance.Play ( "snd_robot_bomb", 1f, false , true, transform.position);

			PlayManager.Instance.DeactiveBullet( gameObject );
			return;
		}
		//move
		transform.position += transform.forward * m_Speed * Time.deltaTime;

		//up
		if (remain > 2.5f)
		{
			Vector3 up = transform.position;
			up.y = 1f;
			if( RayCast( up, remain_v3, Mathf.Min(10f, remain - 2.5f ) ) )
			{
				Vector3 pos = transform.position;
				pos.y += ( Speed() * Time.deltaTime * m_UpSpeed );
				transform.position = pos;
			}
		}

		//rotate
		Vector3 vCurForward = transform.forward; 
		Vector3 vTargetForward = targetPos - transform.position;
		Vector3 nSpinAxis = Vector3.Cross(vCurForward.normalized, vTargetForward.normalized);
		Vector3 nAxis = nSpinAxis.normalized;

		//angle
		
		float angle = Mathf.Asin( nSpinAxis.magnitude ) * Mathf.Rad2Deg;
		// The turn rate rises inside 20 units: the multiplier is 4 at 20, 6 at 10 and 8 at 0, and
		// 1 beyond 20. With the default 200, remain 10 and dt 0.02, the cap is 24 degrees.
		float speed = Time.deltaTime * m_RotSpeed *  (remain < 20.0f ? (2 - remain / 20.0f) * 4 : 1);
		if( Mathf.Abs(angle) > speed)
		{
			angle = angle < 0 ? -speed : speed ;
		}

		transform.rotation = Quaternion.AngleAxis(angle , nAxis) * transform.rotation;

		//trail
		m_Timer += Time.deltaTime;
		if( m_Timer >= 0.05f )
		{
			m_Timer = 0f;
			// Keeps at most 12 trail points, one every 0.05 s, dropping the oldest first.
			if( m_PositionList.Count >= 12 )
			{
				m_PositionList.RemoveAt( 0 );
			}
			m_PositionList.Add( transform.position );
		}

		m_LineRenderer.SetVertexCount( m_PositionList.Count );
		m_LineRenderer.SetPositions( m_PositionList.ToArray() );


		//crash
		m_LifeTimer += Time.deltaTime / m_LifeTime;
		// m_Crash limits the report to one per missile.
		if( m_LifeTimer < 0.8f && m_Crash == false )
		{
			if( m_Target == null && m_Shooter != null && m_Shooter.HasGhost() )
			{
				Target t = PlayManager.Instance.FindCrashBullteTarget( m_Shooter.gameObject, transform.position, 3f );
				if(t != null)
				{
					GameManager.Instance.SendCannonCrash(m_Shooter.Id, t.Id(), m_BulletId, 1, (int)t.Type());
					m_Crash = true;
				}
			}
		}
	}

	bool RayCast(Vector3 pos, Vector3 dir, float distance, int mask = 0)
	{
		RaycastHit hit;
		int layer = 1 << LayerMask.NameToLayer ( "Level" ) | mask;

		if( Physics.Raycast(pos, dir, out hit, distance, layer )) 
		{
			return true;
		}


		return false;
	}

	/// <summary>
	/// Climb speed that grows as the missile nears its goal: 80 at distance 0, 20 at 15 and 10 at
	/// 35.
	/// </summary>
	float Speed()
	{
		float nSpeed = 80.0f;

		float distance = 0f;
		if( m_Target == null )
		{
			distance = (transform.position - m_ContactPos).magnitude;
		}
		else
		{
			distance = (transform.position - m_Target.target).magnitude;
		}

		return nSpeed * 5f / (5f + distance);
	}

	public	void RemoveBullet(int targetid, int targettype)
	{
		Target t = PlayManager.Instance.FindTarget ( targettype, targetid );
		// An unknown target leaves the missile flying.
		if (t == null)
		{
			return;
		}

		if (t.Player != null && t.Player.IsBarrier ())
		{
			EffectManager.Instance.Create ( EffectType.barrier_hit , transform.position, Quaternion.identity, null, t.transform, true, false );
		}
		else
		{
			EffectManager.Instance.Create ( EffectType.fx_shootdamage_missle , transform.position, Quaternion.identity, null, t.transform, true, false );
		}

		SoundManager.Instance.Play ( "snd_robot_bomb", 1f, false , true, transform.position);
		PlayManager.Instance.DeactiveBullet( gameObject );
	}

}
