/*
 * Moves a lobbed cannon shell or drone grenade straight toward a ground point while its height
 * follows one, two or three parabolic arcs chosen by the fall mode, then resolves the landing.
 * Init sets the flight time from the horizontal distance, places the bounce times and calls
 * Update(0f) to set the starting height. Each frame Update advances the timer and recomputes the
 * height from BoundHeight, and while in flight it may report a multiplayer crash. On the frame the
 * timer passes the flight time it applies damage, spawns the explosion and hands the object back
 * to PlayManager.
 */
using UnityEngine;

public class Cannon : MonoBehaviour {
	public Player	m_Attacker;
	private Drone	m_AttackerDrone;
	private	Vector3	m_Step;
	private	Vector3	m_TargetPosition;
	private	float	m_BoundTimer1;
	private	float	m_BoundTimer2;
	private	int		m_Fall;
	private	bool	m_HitPlayer;
	private	int		m_BulletId;
	private Target	m_Target;

	// Logic
	private	Vector3 m_Direction = Vector3.forward;
////////////////// Attribute /////////////////////
	private float	m_H0;
	private float	m_Gravity = -100f;
	private float	m_LifeTime = 10f;
	private float	m_Timer;	
	private float	m_Velocity = 100f;
//////////////////////////////////////////////////

	//Effect
	private Transform	m_Muzzle;
	private Vector3		m_PrePosition;

	public void Init(Transform muzzle, Vector3 targetpos, float bounddistance1, float bounddistance2, Player player, Drone drone, int fall, int bulletid, Vector3 direction, Target target)
	{
		var remainPos = Vector3.zero;

		remainPos = targetpos - muzzle.position;
		remainPos.y = 0f;

		m_H0 = muzzle.position.y;

		Quaternion rot = Quaternion.LookRotation(remainPos);
		transform.rotation = transform.rotation * rot;

		m_Velocity = 30f;
		targetpos.y = 0f;
		m_TargetPosition = targetpos;

		m_Muzzle = muzzle;
		m_Direction = remainPos.normalized;
		m_Step = Vector3.zero;
		m_Attacker = player;
		m_AttackerDrone = drone;

		m_Timer = 0f;
		// Flight time is horizontal distance over the fixed speed of 30, and each bounce time
		// works out to bounddistance / 30. Example: distance 60, bounddistance1 30 and
		// bounddistance2 45 give a lifetime of 2 s with bounces at 1 s and 1.5 s.
		m_LifeTime = remainPos.magnitude / m_Velocity;
		m_BoundTimer1 = m_LifeTime * (bounddistance1 / remainPos.magnitude);
		m_BoundTimer2 = m_LifeTime * (bounddistance2 / remainPos.magnitude);
		m_Fall = fall;
		m_HitPlayer = false;
		m_BulletId = bulletid;
		m_Target = target;

		// When the second bounce would come after landing, the flight is cut by 0.025 s. The first
		// bounce is then capped at lifetime / 0.75.
		if( m_LifeTime > 0.025f && m_LifeTime < m_BoundTimer2 )
		{
			m_LifeTime -= 0.025f;
		}
		if( m_BoundTimer1 > m_LifeTime / 0.75f )
		{
			m_BoundTimer1 = m_LifeTime / 0.75f;
		}
		m_PrePosition = transform.localPosition;
		// With zero dt the shell does not move horizontally, and its height comes from the arc at
		// time 0, which is h0 for the first arc. The dt > 0 test at the end keeps this call from
		// deactivating it.
		Update(0f);
	}

	/// <summary>
	/// Parabola that equals h0 at t = 0 and 0 at t = lifetime, because d cancels both terms there.
	/// Example with gravity -100, h0 0 and lifetime 0.5: d is -50, so at t = 0.25 the height is
	/// -6.25 + 12.5 = 6.25. A zero lifetime gives a plain fall from h0.
	/// </summary>
	float BoundHeight( float t, float h0, float lifetime )
	{
		float d = m_Gravity * lifetime + (lifetime == 0f ? 0f : (h0 / lifetime));
		return h0 + m_Gravity * (t * t) - d * t;
	}

	void OnDisable()
	{
	}

	void Update()
	{
		Update( Time.deltaTime );
	}

	void Update(float dt)
	{
		float prevTimer = m_Timer;
		m_Timer += dt;

		// Fall mode 2 keeps moving after its flight time with an unclamped timer, so its last arc
		// continues below zero.
		if( prevTimer < m_LifeTime || m_Fall == 2 )
		{
			float timer = m_Timer > m_LifeTime && m_Fall != 2 ? m_LifeTime : m_Timer;

			m_Step = m_Direction * dt * m_Velocity;
			Vector3 newPos = transform.position + m_Step;

			float boundTimer1 = m_BoundTimer1;
			float boundTimer2 = m_BoundTimer2;

			// Fall 0 or less uses one arc over the first bounce time for the whole flight, and
			// fall 1 switches to a second arc after it. Higher modes add a third arc from the
			// second bounce to landing.
			if( timer < boundTimer1 || m_Fall <= 0)
			{
				newPos.y = BoundHeight(timer, m_H0, boundTimer1);
			}
			else if( timer < boundTimer2 || m_Fall <= 1)
			{
				newPos.y = BoundHeight(timer - boundTimer1, 0f, boundTimer2 - boundTimer1);
			}
			else
			{
				newPos.y = BoundHeight(timer - boundTimer2, 0f, m_LifeTime - boundTimer2);
			}


			transform.position = newPos;
		}


		if( prevTimer < m_LifeTime )
		{
			if( m_Fall == 2 || m_Fall == 3 )
			{
				if (!m_HitPlayer && m_Attacker != null && m_Target == null && m_Attacker.HasGhost())
				{ // Multiplay
					Target t = PlayManager.Instance.FindCrashBullteTarget( m_Attacker.gameObject, transform.position, 2f );
					if(t != null)
					{
						GameManager.Instance.SendCannonCrash(m_Attacker.Id, t.Id(), m_BulletId, 3, (int)t.Type());
						m_HitPlayer = true;
					}
				}
			}
		}

		// True on exactly one frame, when the timer first passes the flight time.
		if( m_Timer > m_LifeTime && prevTimer <= m_LifeTime )
		{
			if( m_AttackerDrone != null )
			{
				m_AttackerDrone.m_BombCount++;
			}

			if( m_Attacker != null )
			{
				m_Attacker.BombCount++;
			}

			if( GameManager.Instance.IsSingleplay() )
			{
				// The two damage branches differ on m_Target, so at most one of them runs.
				if( m_Attacker != null && m_Target == null )
				{
					float range = TableManager.Instance.GetConst("cannon_range").value;
					float falloff_start = TableManager.Instance.GetConst("cannon_falloff_start").value;
					float falloff_max_damage = TableManager.Instance.GetConst("cannon_falloff_max_damage").value;
					float falloff_min_damage = TableManager.Instance.GetConst("cannon_falloff_min_damage").value;

					PlayManager.Instance.HitBomb(m_Attacker.Id, transform.position, m_BulletId, range, falloff_start, falloff_max_damage, falloff_min_damage);
				}

				if( m_AttackerDrone != null && m_Target != null )
				{
					float range = TableManager.Instance.GetConst("drone_grenade_range").value;
					float falloff_start = TableManager.Instance.GetConst("drone_grenade_falloff_start").value;
					float falloff_max_damage = TableManager.Instance.GetConst("drone_grenade_falloff_max_damage").value;
					float falloff_min_damage = TableManager.Instance.GetConst("drone_grenade_falloff_min_damage").value;

					PlayManager.Instance.HitDroneBomb(m_AttackerDrone.Id, transform.position, m_BulletId, range, falloff_start, falloff_max_damage, falloff_min_damage);
				}
			}

			if( m_Fall >= 3 )
			{
				if( m_LifeTime > m_BoundTimer2 )
				{
					EffectManager.Instance.Create ( EffectType.fx_shootdamage_cannon , m_TargetPosition + Vector3.up * 1f, Quaternion.identity, null, null, false, false );
					SoundManager.Instance.Play ( "snd_robot_bomb", 1f, false , true, transform.position);
				}
				else
				{
					if( m_AttackerDrone != null )
					{
						EffectManager.Instance.Create ( EffectType.fx_shootdamage_drone_grenade , m_TargetPosition + Vector3.up * 1f, Quaternion.identity, null, null, false, false );
					}
					else
					{
						EffectManager.Instance.Create ( EffectType.fx_shootdamage_cannon , m_TargetPosition + Vector3.up * 1f, Quaternion.identity, null, null, false, false );
					}
					SoundManager.Instance.Play ( "snd_robot_bomb", 1f, false , true, transform.position);
				}
			}
		}

		// Fall mode 2 lingers 0.5 s past landing unless it already reported a crash.
		float delay = m_Fall == 2 && !m_HitPlayer ? 0.5f : 0f;

		if( m_Timer >= m_LifeTime + delay && dt > 0f )
		{
			if( m_Attacker != null )
			{
				m_Attacker.RemoveBulletId( m_BulletId );
			}
			if( m_AttackerDrone != null )
			{
				m_AttackerDrone.RemoveBulletId( m_BulletId );
			}

			PlayManager.Instance.DeactiveBullet( gameObject );
		}
	}

	public void RemoveBullet()
	{
		EffectManager.Instance.Create ( EffectType.fx_shootdamage_cannon , transform.position + Vector3.up * 1f, Quaternion.identity, null, null, false, false );
		SoundManager.Instance.Play ( "snd_robot_bomb", 1f, false , true, transform.position);

		PlayManager.Instance.DeactiveBullet( gameObject );
	}
}
