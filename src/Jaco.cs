/*
 * Drives one wandering creature that idles, walks curved paths around a pivot, dies with a physics
 * tumble, and then fades out before returning itself to PlayManager's pool. Init sets everything
 * from a seed and a starting state. Idle lengths and move targets come from a private linear
 * congruential generator, so they depend only on the seed; the death tumble uses Unity's shared
 * Random instead. Each frame Update advances the state timer from real time, snaps the body to the
 * ground, and keeps the shadow blob under the root. UpdateHp applies damage, spawns hit effects,
 * and switches to the dead state at zero or less.
 */
using UnityEngine;
using UnityEngine.AI;
using System;
using Random = UnityEngine.Random;

public class Jaco : MonoBehaviour {
	/// <summary>
	/// idle and move alternate indefinitely. dead leads to decay, and only Init leaves those two
	/// states.
	/// </summary>
	enum JacoState {
		idle,
		move,
		dead,
		get_coin,
		decay,
	}

	public GameObject m_Shadowblob;	

	public Transform m_Root;
	public Rigidbody m_Rigidbody;

	JacoState m_State = JacoState.idle;

	int m_Id = 0;
	int m_Hp = 0;
	int m_SpawnIdx = 0;

	float m_Speed = 8.0f;
	float m_ShadowblobHeight = 0.0f;

	float m_StateTimer = 0.0f;
	float m_StatePivot = 0.0f;
	float m_StateTimeLength = 0.0f;
	float m_RotationBlend = 0.0f;
	float m_AnimLean = 0.0f;
	float m_FadeValue = 1.0f;

	/// <summary>
	/// Generator state, reset from the seed on every Init.
	/// </summary>
	long m_Holdrand = 0;
	
	Vector3 m_MoveStartPos = Vector3.zero;
	Vector3 m_MovePos = Vector3.zero;
	Vector3 m_PivotPos = Vector3.zero;
	Vector3 m_Vc = Vector3.zero;

	bool m_IsGrounded = false;
	DistanceFade m_DistanceFade = null;
	ObjectScale m_ObjectScale = null;

	Animator m_Animator = null;

	public DistanceFade DistanceFade { get { return m_DistanceFade; } }
	public int Id { get { return m_Id; } }
	public int Hp { get { return m_Hp; } }
	public int BurnId { get { return m_BurnId; } set { m_BurnId = value; } }

	int m_BurnId = -1;
	NavMeshAgent m_NavMeshAgent = null;

	void Awake () {
		m_DistanceFade = GetComponent<DistanceFade>();
		m_Animator = GetComponent<Animator>();
		m_ObjectScale = GetComponent<ObjectScale>();

		if(m_ObjectScale != null)
			m_ObjectScale.enabled = false;

		m_NavMeshAgent = GetComponent<NavMeshAgent>();
	}

	void Start () {
		m_ShadowblobHeight = m_Shadowblob.transform.localPosition.y;
	}

	public int SpawnIdx { get { return m_SpawnIdx; } }

	/// <summary>
	/// SetState is forced so that a matching state still gets a fresh length and target.
	/// m_StateTimer is then overwritten with state_timer, so the caller's elapsed time, not any
	/// leftover, counts toward the new state. m_StatePivot starts at the current real time so the
	/// first frame's dt is small. The shadow blob starts visible only at Medium quality.
	/// </summary>
	public void Init(int id, long seed, int state, float state_timer, Vector3 pivot_pos, Vector3 start_pos, float hp, float speed, bool creation, int spawnidx) {
		transform.position = start_pos;
		transform.rotation = Quaternion.identity;
		gameObject.name = "jaco_" + id;
		
		m_Animator.enabled = true;
		m_Rigidbody.isKinematic = true;
		
		m_Id = id;
		m_SpawnIdx = spawnidx;
		m_BurnId = -1;
		
		m_Holdrand = seed;
		m_PivotPos = pivot_pos;
		m_Speed = speed;
		
		transform.position = start_pos;

		SetState((JacoState)state, true);
		m_StateTimer = state_timer;
		m_StatePivot = Time.realtimeSinceStartup;
		
		m_Hp = (int)hp;
		m_Speed = speed;
		m_FadeValue = 1.0f;

		if(m_ObjectScale != null)
			m_ObjectScale.enabled = creation ? true : false;

		SetNavMeshAgent(true);

		SetActiveShadowblob((GameManager.Instance.m_Quality == Quality.Medium) ? true : false);
	}

	/// <summary>
	/// Returns 15 bits of the state, a value from 0 to 32767.
	/// </summary>
	int Rand()
	{
		m_Holdrand = m_Holdrand * 214013L + 2531011L;
		return (int)(m_Holdrand >> 16) & 0x7FFF; 
	}
	/// <summary>
	/// Rand() % 4096 gives 0 to 4095, and dividing by 4095 makes both ends reachable. For example,
	/// RandRange(5, 10) with a draw of 2048 gives about 7.5.
	/// </summary>
	float RandRange(float min, float max)
	{
		float ra = (float)(Rand() % 4096) / (4096.0f - 1.0f);
		return min + (max - min) * ra;
	}

	void Update () {
		UpdateState();
		CheckGround();
		UpdateShadowblob();
	}

	/// <summary>
	/// Time comes from realtimeSinceStartup, so the timer ignores Time.timeScale.
	/// </summary>
	void UpdateState() {
		float old_state_timer = m_StateTimer;
		float dt = Time.realtimeSinceStartup - m_StatePivot;
		m_StatePivot += dt;
		m_StateTimer += dt;

		// This check runs before the move block, so a creature that leaves idle starts moving in
		// the same frame.
		if(m_State == JacoState.idle && m_StateTimer >= m_StateTimeLength) {
			SetState(JacoState.move, true);
		}

		if(m_State == JacoState.move) {
			if(m_StateTimer >= m_StateTimeLength) {
				SetState(JacoState.idle, true);
			}
			else {
				Vector3 posStart = m_MoveStartPos;
				Vector3 posEnd = m_MovePos;
				Vector3 dest = Vector3.zero;
	
				// rate runs from 0 to 2 over the move. In the first half, t = rate² eases in from
				// the start toward control point m_Vc. In the second half, t eases out from m_Vc
				// to the end. For example, 25% of the way gives rate 0.5 and t 0.25, and 75% gives
				// rate 1.5 and t 0.75, so the creature passes m_Vc at the midpoint.
				float rate = (m_StateTimer/m_StateTimeLength*2.0f);
				if(rate >= 0 && rate < 1) {
					float t = Mathf.Pow(rate, 2.0f);
					dest = GetCatmullRomPosition(t, posStart, posStart, m_Vc, posEnd);					
				}
				else if(rate >= 1 && rate < 2)
				{
					float t = 1.0f - Mathf.Pow(1.0f - (rate-1.0f), 2.0f);
					dest = GetCatmullRomPosition(t, posStart, m_Vc, posEnd, posEnd);					
				}
	
				Vector3 dir = transform.position - dest;
	
				float anlge = Direction2Angle(dir.x, dir.z);
				// The facing turns by at most 180 degrees per second toward the angle of the
				// vector from dest to the current position.
				m_RotationBlend = BlendAngle(m_RotationBlend, 180.0f*Time.deltaTime, anlge);
				transform.rotation = Quaternion.Euler(0, m_RotationBlend, 0f);
	
				float rotate = DistanceAngle(m_RotationBlend, anlge);
				// The remaining signed turn is divided by 10, clamped to -1..1, and blended at 2
				// units per second. For example, 5 degrees still to turn gives a target lean of
				// 0.5.
				m_AnimLean = BlendValue(m_AnimLean, Time.deltaTime/0.5f, Mathf.Clamp(rotate/10.0f, -1, 1));
				m_Animator.SetFloat("lean", m_AnimLean);
	
				// The curve point only becomes the agent's destination; the NavMeshAgent does the
				// actual moving.
				NavAgentMove(dest);
			}
		}
		
		if(m_State == JacoState.dead) {
			// The old and new timer comparison makes each timed event fire once. At 0.125 s into
			// death the body gets a random upward kick, using the int overload of RandomRange,
			// which excludes the max.
			if(old_state_timer < 0.125f && m_StateTimer >= 0.125f) {
				m_Rigidbody.velocity = new Vector3(Random.RandomRange(-3, 3), Random.RandomRange(8, 16), Random.RandomRange(-3, 3));
			}

			if(GameManager.Instance.IsSingleplay() && old_state_timer < 10.0f && m_StateTimer >= 10.0f) {
				PlayManager.Instance.DestroyJaco(m_Id, true);
			}
		}

		// The 2 s threshold matches the DecayEffect(2.0f) fade that starts on entering decay.
		if(m_State == JacoState.decay && old_state_timer <= 2.0f && m_StateTimer > 2.0f) {
			PlayManager.Instance.ReleaseJacoPool(this);
			SetActiveShadowblob(false);
		}
	}

	/// <summary>
	/// Uniform Catmull-Rom segment that passes through p1 at t = 0 and p2 at t = 1. Repeating an
	/// endpoint lets each half of the path start or end exactly on it.
	/// </summary>
	Vector3 GetCatmullRomPosition(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		Vector3 a = 2.0f * p1;
		Vector3 b = p2 - p0;
		Vector3 c = 2.0f * p0 - 5.0f * p1 + 4.0f * p2 - p3;
		Vector3 d = -p0 + 3.0f * p1 - 3.0f * p2 + p3;

		var pos = 0.5f * (a + (b * t) + (c * t * t) + (d * t * t * t));
		return pos;
	}
	
	void SetState(JacoState state, bool force = false) {
		if(m_State == state && !force) {
			return;
		}

		// When going between idle and move, the overshoot past the old length carries over; for
		// example, length 6 and timer 6.02 start the next state at 0.02. Entering dead or decay,
		// or leaving either, starts at 0.
		m_StateTimer = (state != JacoState.dead && state != JacoState.decay && (m_State == JacoState.idle || m_State == JacoState.move))
			? m_StateTimer - m_StateTimeLength : 0;

		m_State = state;
		
		if(state == JacoState.idle) {
			m_Animator.SetInteger("state", 0);
			m_StateTimeLength = RandRange(5.0f, 10.0f);
		}
		
		if(state == JacoState.move) {
			m_Animator.SetInteger("state", 1);

			// The target lies within ±50 of the pivot on x and z. The length is the straight
			// distance divided by m_Speed.
			float posx = RandRange(-50, 50);
			float posz = RandRange(-50, 50);
			m_MovePos = m_PivotPos + new Vector3(posx, 0, posz);
			
			m_MoveStartPos = transform.position;
			m_StateTimeLength = (m_MovePos-m_MoveStartPos).magnitude/m_Speed;
			
			// dir is perpendicular to the straight path and just as long. The control point sits
			// 25–75% along the path, pushed sideways by 25–75% of its length to a side chosen by
			// f3. For example, a 40-unit path with f 0.5 and f2 0.25 puts it 10 units off the
			// midpoint.
			Vector3 dir = new Vector3(m_MovePos.z-m_MoveStartPos.z, 0, -(m_MovePos.x-m_MoveStartPos.x));

			float f = RandRange(0.25f, 0.75f);
			float f2 = RandRange(0.25f, 0.75f);
			float f3 = RandRange(0, 2);
			m_Vc = Vector3.Lerp(m_MoveStartPos, m_MovePos, f) + dir * f2 * (f3 < 1.0f ? 1 : -1);
		}
		// Physics takes over: the body turns non-kinematic with a random spin, the animator stops,
		// an explosion appears 3 units up, a decal is placed at ground height 0, and the nav agent
		// is switched off.
		if(state == JacoState.dead) {
			m_Rigidbody.isKinematic = false;
			m_Rigidbody.velocity = Vector3.zero;

			m_Rigidbody.angularVelocity = new Vector3(
				(Random.RandomRange(30, 70)*(Random.RandomRange(0, 100) < 50 ? -1 : 1)), 
				(Random.RandomRange(-20, 20)), 
				0);

			m_Animator.enabled = false;

			var pos = new Vector3(transform.position.x, transform.position.y + 3.0f, transform.position.z);
			EffectManager.Instance.Create(EffectType.explosion_medium, pos, Quaternion.identity, null, null);
			pos = transform.position;
			pos.y = 0;
			PlayManager.Instance.CreateDecal(0, pos, new Vector3(1.0f, 1.0f, 1.0f));

			SetNavMeshAgent(false);
		}
		if(state == JacoState.decay) {
			m_DistanceFade.DecayEffect(2.0f);
		}
	}

	void UpdateShadowblob() {
		if(m_Shadowblob.activeInHierarchy) {
			Vector3 pos = m_Root.position;
			pos.y = m_ShadowblobHeight;
			m_Shadowblob.transform.position = pos;
		}
	}

	void CheckGround() {
		RaycastHit hit;
		// The ray starts 1 unit above the pivot and reaches 1.25 down, so only Level-layer ground
		// up to 0.25 below is found. On a hit the creature is snapped to 0.001 above the hit
		// point; on a miss its position is left unchanged.
		if(Physics.Raycast(transform.position+(Vector3.up*1.0f), Vector3.down, out hit, 1.25f, (1 << LayerMask.NameToLayer("Level")))) {
			m_IsGrounded = true;
			transform.position = hit.point + (Vector3.up*0.001f);
		}
		else if(m_IsGrounded == true) {
			m_IsGrounded = false;
		}
	}
	
	public void SetFadeAlpha(float alpha) {
		// At Low and Medium quality the shadow shows only while fully opaque.
		if(GameManager.Instance.m_Quality == Quality.Low || GameManager.Instance.m_Quality == Quality.Medium){
			SetActiveShadowblob((alpha >= 1.0f) ? true : false);
		}
		DistanceFade.SetFadeAlpha(alpha);
	}

	public float UpdateFade(float dt, float value) {
		// The fade moves toward value by at most dt per call, so going from 0 to 1 takes one
		// second.
		m_FadeValue = BlendValue(m_FadeValue, dt/1.0f, value);

		if(GameManager.Instance.m_Quality == Quality.Low || GameManager.Instance.m_Quality == Quality.Medium){
			SetActiveShadowblob((m_FadeValue >= 1.0f) ? true : false);
		}

		DistanceFade.SetFadeAlpha(m_FadeValue);
		return m_FadeValue;
	}

	public void SetActiveShadowblob(bool value) {
		// A dead or decaying creature never shows its shadow, whatever value is passed.
		m_Shadowblob.SetActive(IsDead() || !value ? false : true);
	}

	public bool IsDead() {
		return (m_State == JacoState.dead || m_State == JacoState.decay) ? true : false;
	}
	
	public void UpdateHp(int hp, int attackerid, int damage, WeaponType attackerweapon, bool critical, _CHARACTERTYPE attackertype) {
		// hp replaces the stored value rather than being subtracted. The flame effect is checked
		// separately from the shotgun and megabot branch. Death is forced once hp reaches zero or
		// less.
		m_Hp = hp;

		if(damage > 0) {
			PlayManager.Instance.CreateDisplayNumber(transform.position, damage, 0, critical, (attackerweapon == WeaponType.megabot));
		}

		if(attackertype == _CHARACTERTYPE.Robot) {
				var pl = PlayManager.Instance.FindPlayer(attackerid);
				if(pl != null) {
					if(attackerweapon == WeaponType.flame) {
						PlayManager.Instance.EffectAttackDamage(EffectType.fx_shootdamage_flame, pl.m_Muzzle.position, gameObject.transform, true, true);
					}
					
					if(attackerweapon == WeaponType.shotgun) {
						PlayManager.Instance.EffectAttackDamage(EffectType.fx_shootdamage_shotgun, pl.m_Muzzle.position, gameObject.transform, true, false);
					}
					else if(attackerweapon == WeaponType.megabot) {
						var vecBasePos = transform.position; vecBasePos.y += 1.0f;
						EffectManager.Instance.Create(EffectType.fx_shootdamage_megabot01, vecBasePos, Quaternion.identity, null, transform, true);
					}
				}
			}
		else if (attackertype == _CHARACTERTYPE.Drone) {
			Drone dr = PlayManager.Instance.FindDrone(attackerid) as Drone;
			if(dr != null && dr.Type == DroneType.LASER) {
				var pos = transform.position; pos.y += 2.0f;
				if(m_DistanceFade.IsEffectVisible())
					EffectManager.Instance.Create(EffectType.fx_shootdamage_drone_laser, pos, Quaternion.identity, null, transform, true);
			}
		}

		if(m_Hp <= 0) {
			SetState(JacoState.dead, true);
		}
	}

	/// <summary>
	/// Returns an angle from +z in degrees: 0–180 when x &gt; 0, and 180–360 otherwise. For
	/// example, (1,0) gives 90, (-1,0) gives 270, and (0,1) gives 360.
	/// </summary>
	static float Direction2Angle(float x, float y) {
		float d = Mathf.Sqrt(x*x + y*y);
		float acos = Mathf.Acos(y/d)*180.0f/(float)Math.PI;
		return (x > 0) ? acos : -acos+360;
	}

	/// <summary>
	/// Wraps d1 - d2 into -180..180. For example, (10, 350) gives 20 and (350, 10) gives -20.
	/// </summary>
	static float DistanceAngle(float d1, float d2) {
		float d = d1-d2;

		if(d < 0)
			d = 360 - (-d%360);
		else
			d %= 360;

		return (d >= 180) ? d-360 : d;
	}

	/// <summary>
	/// Steps value toward dest by dvalue without overshooting it.
	/// </summary>
	static float BlendValue(float value, float dvalue, float dest) {
		if(dest > value) {
			return (value+dvalue > dest) ? dest : value+dvalue;
		}
		return (value-dvalue < dest) ? dest : value-dvalue;
	}
	
	/// <summary>
	/// Turns along the shorter arc. The result is not wrapped back into 0..360.
	/// </summary>
	static float BlendAngle(float value, float dvalue, float dest) {
		return BlendValue(value, dvalue, value+DistanceAngle(dest, value));
	}

	/// <summary>
	/// Maps d into 0..360; for example, -90 becomes 270.
	/// </summary>
	static float AngleCalculation(float d) {
		return (d < 0) ? (360-(-d%360)) : (d%360);
	}
	
	public void SetDecay(){
		SetState(JacoState.decay);
	}

	void SetNavMeshAgent(bool enable) {
		m_NavMeshAgent.enabled = enable;
		// After the agent is toggled, Warp moves it to where the transform already is.
		m_NavMeshAgent.Warp(transform.position);
	}

	public void NavAgentStop() {
		if(!m_NavMeshAgent.enabled) 
			return;

		m_NavMeshAgent.Stop();
	}

	/// <summary>
	/// Returns true when the agent is disabled. The very high acceleration and angular speed make
	/// the agent reach full speed and turn almost at once.
	/// </summary>
	public bool NavAgentMove(Vector3 position) {
		if(!m_NavMeshAgent.enabled) 
			return true;

		m_NavMeshAgent.speed = m_Speed;
		m_NavMeshAgent.acceleration = 10000.0f;
		m_NavMeshAgent.angularSpeed = 10000.0f;

		m_NavMeshAgent.Resume();
		return m_NavMeshAgent.SetDestination(position);
	}
}
