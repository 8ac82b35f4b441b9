/*
 * Vulcan round that travels in a straight line at m_Velocity and ends in a hit or miss effect.
 * Init pulls the aim point toward the shooter's forward line and sets the heading and flight time.
 * Update either checks for a hit and advances the round or, once hit, spawns the effect, hides the
 * tracer and returns the object to PlayManager. OnHit only flags the hit, so the effect and
 * removal happen on a later Update, after the optional despawn delay during which Delay stops the
 * particles.
 */
using UnityEngine;

public class Vulcan : MonoBehaviour {
	public LayerMask m_LayerMask;
	public float m_RaycastAdvance = 2f;
	public float m_LifeTime = 10f;
	public float m_DespawnDelay = 1f;
	public float m_Velocity = 100f;
	public float m_DetonationDistance = 15f;
	public float m_Damage = 10f;
	public ParticleSystem[] m_DelayedParticles;

	// Logic
	private float m_Gravity = -30f;
	private Vector3 m_Direction = Vector3.forward;

	private MeshRenderer m_MeshRenderer;
	private ParticleSystem[] m_Particles;
	private bool m_IsHit;
	private bool m_DelayDespawn;
	private bool m_IsEffectSpawned;
	private float m_Timer;
	private Vector3 m_Step;
	private Transform m_Target;
	private BulletTracer m_BulletTracer;
	private float m_H0;
	private	bool	m_TargetBarrier;
	private bool	m_ShootDrone;
	

	void Awake()
	{
		m_Particles = GetComponentsInChildren<ParticleSystem>();
		m_MeshRenderer = GetComponent<MeshRenderer>();
	}

	private Vector3 FixedTarget( Vector3 target, Vector3 pos, Vector3 dir, float margin = 3.0f )
	{
		Vector3 fixPos = pos + dir * Vector3.Dot( target - pos, dir );
		fixPos.y = target.y;

		Vector3 offset = target - fixPos;
		float mag = Vector3.Magnitude( offset );

		return mag > margin ? fixPos + (offset.normalized * (mag - margin)) : fixPos;
	}

	public void Init(Transform muzzle, Vector3 targetpos, Transform target, BulletTracer bullettracer, bool target_barrier, bool turret, bool drone, Vector3 direction)
	{

		var remainPos = Vector3.zero;

		Target targetObj = null;
		// Against a non-drone target, the aim point becomes the spot within the target radius
		// nearest the aim line.
		if( target != null && drone == false )
		{
			targetObj = target.GetComponent<Target>();

			Vector3 fixPos = FixedTarget( targetObj.target, muzzle.position, direction, targetObj.m_TargetRadius );
			targetpos = fixPos;
		}

		remainPos = targetpos - muzzle.position;

		// Ground shots are flattened to muzzle height and pulled toward the forward line by at
		// most the hit radius, which is 1.25 with no target. Example: a point 2 units off the line
		// with radius 1.25 moves 1.25 toward it and ends 0.75 off, while a point 1 unit off lands
		// on the line.
		if (!turret)
		{
			targetpos.y = muzzle.position.y;
			remainPos.y = 0f;

			Vector3 camfrontDirection = direction;
			Vector3 muzzleTobullet = targetpos - muzzle.position; muzzleTobullet.y = 0f;
			camfrontDirection.y = 0f;
			Vector3 pointonfront = muzzle.position + camfrontDirection * Vector3.Dot( muzzleTobullet, camfrontDirection );

			Vector3 frontTobullet = pointonfront - targetpos;
			float radius = targetObj != null ? targetObj.m_HitRadius : 1.25f;

			targetpos += frontTobullet.magnitude < radius ? frontTobullet : frontTobullet.normalized * radius;

			// Heading is measured from the round's own position, not the muzzle.
			remainPos = targetpos - transform.position;
			remainPos.y = 0f;
		}

		Quaternion rot = Quaternion.LookRotation(remainPos);
		transform.rotation = transform.rotation * rot;

		m_Target = target;
		m_ShootDrone = drone;
		m_Direction = remainPos.normalized;
		m_Step = Vector3.zero;
		m_IsHit = false;
		m_Timer = 0f;
		m_MeshRenderer.enabled = true;
		m_IsEffectSpawned = false;

		// Only ends a round with no target; a targeted round flies until it is within hit range.
		m_LifeTime = remainPos.magnitude / m_Velocity;
		m_TargetBarrier = target_barrier;

		m_BulletTracer = bullettracer;
		if (m_BulletTracer) m_BulletTracer.Init(transform.position);

		Update();
	}

	void Update()
	{
		if (m_IsHit)
		{
			// Without a despawn delay, the effect fires on the first Update after the hit.
			if (!m_DelayDespawn || (m_DelayDespawn && m_Timer >= m_DespawnDelay))
			{
				if(m_Target != null)
				{
					if( m_ShootDrone == false )
					{
						if ( m_TargetBarrier )
						{
							EffectManager.Instance.Create ( EffectType.barrier_hit , transform.position, Quaternion.identity, null, m_Target, true, false );
						}
						else
						{
							EffectManager.Instance.Create ( EffectType.fx_shootdamage_vulcan , transform.position, Quaternion.identity, null, m_Target, true, false );
						}
					}
					else
					{
						EffectManager.Instance.Create ( EffectType.fx_shootdamage_drone_vulcan , transform.position, Quaternion.identity, null, m_Target, true, false );
					}
				}
				else{
					EffectManager.Instance.Create ( EffectType.fx_missdamage_vulcan , transform.position, transform.rotation, null, m_Target, true, false );
				}

				if ( m_BulletTracer )
				{
					m_BulletTracer.DisibleTracer();
				}

				PlayManager.Instance.DeactiveBullet( gameObject );

			}
		}
		else
		{
			if( m_Target != null )
			{

				float dist = PlayManager.Instance.Distance(m_Target.position - transform.position);

				float hitRange = m_ShootDrone ? 3 : (m_TargetBarrier ? 8f : 6f);

				if (dist < hitRange)
				{
					OnHit();
				}
			} else if (m_Timer >= m_LifeTime) {
				OnHit();
			}

	
			
			// Movement still runs on the frame OnHit is called, so the round takes one more step
			// before its effect spawns.
			m_Step = m_Direction * Time.deltaTime * m_Velocity;
			Vector3 newPos = transform.localPosition + m_Step;
			transform.localPosition = newPos;

			if ( m_BulletTracer )
			{
				m_BulletTracer.UpdateRenderer(transform.localPosition, m_Velocity);
			}

		}
		// Keeps counting after a hit; since OnHit resets it to 0, this times the despawn delay.
		m_Timer += Time.deltaTime;
	}

	private void OnHit()
	{
		m_MeshRenderer.enabled = false;
		m_IsHit = true;
		if (m_DelayDespawn)
		{
			m_Timer = 0;
			Delay();
		}
	}

	private void Delay()
	{
		// Stops every particle system and clears those not listed in m_DelayedParticles, so only
		// the listed ones keep their particles through the delay. Passing false makes Stop and
		// Clear act on that system alone, not its children.
		if (m_Particles.Length > 0 && m_DelayedParticles.Length > 0)
		{
		for (int i = 0; i < m_Particles.Length; i++)
		{
			bool contains = false;
			for(int j = 0; j < m_DelayedParticles.Length; j++)
			{
				if (m_Particles[i] == m_DelayedParticles[j])
				{
					contains = true;
					break;
				}
			}
			m_Particles[i].Stop(false);
			if (!contains) m_Particles[i].Clear(false);
		}
		}
	}

	/// <summary>
	/// Instantiates at the origin, activates the object, and only then places it.
	/// </summary>
	public void SpawnEffect(GameObject prefab, Vector3 pos, Quaternion rot)
	{
		GameObject gO = GameObject.Instantiate(prefab,Vector3.zero,Quaternion.identity) as GameObject;
		gO.SetActive(true);

		gO.transform.position = pos;
		gO.transform.rotation = rot;
	}
}
