/*
 * Reconciles this player with received network state, builds the camera matrix, and runs the
 * turret and main-weapon firing cycles. CheckSync scores how far the current state has drifted
 * from given values to decide when a sync is due. UpdateSync applies received state, either
 * snapping to the position or storing an offset that UpdateSync(dt) works off each frame. Shoot
 * moves Idle to Shoot through SetShootState, and UpdateShootState then advances per frame: it
 * fires by weapon type, moves to Reload or Idle, and refills m_Bullet when reload progress reaches
 * 1. The turret has its own cycle in SetTurretState and UpdateTurretState, started by TurretShoot.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class Player : MonoBehaviour
{
	/// <summary>
	/// Adds weights into ww and returns true, resetting m_SyncTimer, once they reach 1. m_SyncTimer
	/// grows by half of deltaTime per call, so with no other difference a sync is forced after
	/// about 2 seconds of calls.
	/// </summary>
	bool CheckSync(WalkState walkstate, float xx, float yy, float dirx, float posx, float posz, float extra_sync_weight)
	{
		float ww = 0.0f;
		Vector3 position = this.transform.position;
		
		m_SyncTimer += Time.deltaTime / 2;
		ww += m_SyncTimer;
		
		// Fall and StandTurn count as Stand, matching UpdateSync, which keeps those local states
		// instead of adopting the received one.
		WalkState ws = (m_WalkState == WalkState.Fall || m_WalkState == WalkState.StandTurn) ? WalkState.Stand : m_WalkState;
		if(ws!=walkstate)
		{
			// A local DashStop against a passed Dash is not counted as a mismatch.
			if(ws != WalkState.DashStop || walkstate != WalkState.Dash)
				ww++;
		}
		
		// Divisor for position drift: normally 5 units adds 1, so 4 units adds 0.8. When both
		// sides are dashing it is 8, or 100 in the first 0.1 s after a sync so fast dash movement
		// does not retrigger at once.
		float distance_scala = 5;
		if(walkstate == WalkState.Dash || walkstate == WalkState.DashStop)
		{
			if(ws == WalkState.Dash || ws == WalkState.DashStop)
			{
				if(m_SyncTimer < 0.1f)
					distance_scala = 100;
				else
					distance_scala = 8;
			}
		}
			
		ww += Distance(posx - position.x, posz - position.z) / distance_scala; 
		// A 180 degree facing difference alone adds 1.
		ww += Mathf.Abs(DistanceAngle(dirx, DirectionX)) / 180; 
		// A walk-input difference of length 2 alone adds 1.
		ww += Distance(m_WalkX - xx, m_WalkY - yy) / 2; 
		ww += extra_sync_weight;
		
		if(ww >= 1)
		{
			m_SyncTimer = 0.0f;
			return true;
		}
		return false;
	}

	private void UpdateSync(WalkState walkstate, float xx, float yy, float dirx, float posx, float posy, float posz)
	{
		// KnockBack keeps the current walk state untouched.
		if(walkstate == WalkState.KnockBack)
		{
		}
		else if(walkstate == WalkState.Stand && m_WalkState == WalkState.StandTurn || walkstate == WalkState.Fall)
		{
			SetWalkState(m_WalkState);	// 이동 멈추는 혼란 방지를 위해
		}
		else
		{
			SetWalkState(walkstate);
		}
		
		// Walk input is applied only for Walk and Dash.
		if(walkstate == WalkState.Walk || walkstate == WalkState.Dash)
			Walk(xx, yy);
		
		
		Vector3 position = this.transform.position;
		
		// dx/dz are local minus received position; UpdateSync(dt) moves by the negated offset to
		// close the gap.
		float dx = position.x - posx;
		float dz = position.z - posz;
		
		// Snaps when squared distance exceeds 25 (5 units), or 64 (8 units) while dashing. For
		// dx=4, dz=4 the value is 32: a walk snaps, a dash keeps the offset.
		if((dx * dx + dz * dz > 25.0f && walkstate != WalkState.Dash && walkstate != WalkState.DashStop) || 
			(dx * dx + dz * dz > 64.0f && (walkstate == WalkState.Dash || walkstate == WalkState.DashStop))) 
		{
			this.transform.position = new Vector3(posx, posy, posz);
			m_BiasOffset = Vector3.zero;
		}
		else
		{
			// Per-axis dead zone of 0.125 stops tiny drift from being corrected.
			if(Mathf.Abs(dx) < 0.125f) dx = 0.0f;
			if(Mathf.Abs(dz) < 0.125f) dz = 0.0f;
			
			// 오차 허용
			m_BiasOffset = new Vector3(dx, 0.0f, dz);			
			
			// While standing, the correction is capped at length 0.3, so a standing player slides
			// at most 0.3 units.
			if(walkstate == WalkState.Stand)
			{
				if(m_BiasOffset.magnitude > 0.3f)
					m_BiasOffset = m_BiasOffset.normalized * 0.3f;
			}
		}

		SetDirection(dirx);
	}
	/// <summary>
	/// Integer entry point that casts to WalkState and applies the same rules.
	/// </summary>
	public void UpdateSync(int walkstate, float xx, float yy, float dirx, float posx, float posy, float posz)
	{
		UpdateSync((WalkState)walkstate, xx, yy, dirx, posx, posy, posz);
	}
	
	
	
	/// <summary>
	/// Works off m_BiasOffset at up to 3 units per second, or 8 while dashing. Example: offset 0.5,
	/// dt 0.02, walking gives max 0.06, so v is 12% of the offset and 0.44 remains. Once the rest
	/// is smaller than one step it is removed in full.
	/// </summary>
	private void UpdateSync(float dt)
	{
		float offset = m_BiasOffset.magnitude;
		if(offset > 0.0f)
		{
			float max_speed = ((m_WalkState == WalkState.Dash || m_WalkState == WalkState.DashStop) ? 8 : 3) * dt;
			
			if(offset < max_speed)
			{
				this.Move(-m_BiasOffset, 3);
				
				//	원위치
				m_BiasOffset = Vector3.zero;
			}
			else
			{
				Vector3 v = m_BiasOffset * (max_speed / offset);
				m_BiasOffset -= v;
				this.Move(-v, 3);
			}
		}
	}
	
	
	// Camera relative
	public Matrix4x4 BackView 
	{
		// Builds a camera-relative frame from a position and the player's facing, with unit scale.
		get 
		{
			Matrix4x4 m = Matrix4x4.identity;
			
			Vector3 position = Vector3.zero;
			
			// While dead, the camera follows m_Bip at the body's height. Within 80 units it
			// follows and records a safe position; between 80 and 140 it eases 25% from the safe
			// position; beyond that it holds the last camera position.
			if(m_WalkState == WalkState.Dead || m_WalkState == WalkState.Hole_Dead)
			{
				position = m_Bip.position;
				position.y = this.transform.position.y;
				
				Vector3 delta = position - this.transform.position;
				
				if(delta.magnitude < 80.0f) // 널판지 길이 2배
				{
					m_LastCameraSafePosition = m_LastCameraPosition = position;  
				}
				else if(delta.magnitude < 140.0f) // 널판지 길이 3배
				{
					position = m_LastCameraPosition = Vector3.Lerp(m_LastCameraSafePosition, position, 0.25f);
				}
				else
				{
					position = m_LastCameraPosition;
				}
			}
			else
			{
				// Alive: all cached camera positions are reset to the player position, so a later
				// death starts from here.
				position = m_LastCameraSafePosition = m_LastCameraPosition = this.transform.position;
			}
			
			m.SetTRS(
				position, 
				Quaternion.Euler(0, m_DirectionX, 0), 
				new Vector3(1, 1, 1));
			return m;
		}
	}
	
	/// <summary>
	/// Starts a turret volley only when the special item is TURRET and the turret is neither
	/// already shooting, still entering (Null) nor dead.
	/// </summary>
	public void TurretShoot()
	{
		if(m_SpecialItemFunc != _SKILLFUNC.TURRET)
			return;
		
		if(m_TurretState == TurretState.SHOOT || m_TurretState == TurretState.Null || m_TurretState == TurretState.DEAD)
			return;
		
		SetTurretState(TurretState.SHOOT);
	}
	
	// AI 전용 피벗 샷 발사
	public bool AIMissileShoot(Target target)
	{
		// The target is stored before the common Shoot path runs.
		m_LastTarget = target;
		return Shoot();
	}
	
	/// <summary>
	/// Returns true only when this call moves Idle to Shoot; Reload gives dry-fire feedback and
	/// returns false.
	/// </summary>
	public bool Shoot()
	{
		if(IsKnockBack())
			return false;
		
		if(m_PowerTimer > 0)
			return false;
		
		if(IsMegabot())
		{
			if(IsDash() || m_DashDelayTimer > 0)
				return false;
		}
		
		// The turret is triggered on every call that passes the checks above, whatever this method
		// returns.
		TurretShoot();
		
		// Advance shot: a press in the last 0.2 s of a shot sets a flag so UpdateShootState calls
		// Shoot again when the shot ends.
		if(m_ShootState == ShootState.Shoot && PlayManager.Instance.m_AdvanceShot && m_ShootStateTime > m_RobotData.shoottime - 0.2f && !m_Puppet)
			m_AdvanceShotConfirm = true;
		else 
			m_AdvanceShotConfirm = false;
		
		//조준 들어간 상태에서 공격을 하면 조준을 풀고 공격해야 한다
		if(m_ShootState == ShootState.Idle)
		{
			float angle = DistanceAngle(m_WalkDirection, DirectionX);
			// Standing and facing more than 1 degree off the walk direction starts a StandTurn,
			// except on a megabot.
			if(m_WalkState == WalkState.Stand && Mathf.Abs(angle) > 1.0f)
			{
				if(!IsMegabot())
					SetWalkState(WalkState.StandTurn);
			}
			
			SetShootState(ShootState.Shoot);
			
			return true;
		}
		else if(m_ShootState == ShootState.Reload)
		{
			if(m_RobotData._weapon_type == WeaponType.sniper)
			{
				if(!m_Puppet)
					PlaySound("snd_robot_sniper_dry_fire", true, 1);
			}
			
			if(!m_Puppet && m_HUD != null)
				m_HUD.ShootImpossible();
		}

		return false;	
	}	
	
	/// <summary>
	/// Ignores a repeat of the current state and resets m_TurretStateTimer on every change. SHOOT
	/// runs 0.5 s with the anchor at 0 so the first bullet fires on the next update; DEAD and Null
	/// set how long their animation runs before UpdateTurretState acts.
	/// </summary>
	private void SetTurretState(TurretState state)
	{
		if(m_TurretState == state)
			return;
		
		
		if(state == TurretState.SHOOT)
		{
			m_TurretAnimator.Play("shoot", 0, 0);	
			m_TurretShootTime = 0.5f;
			m_TurretAnchorShootTime = 0;
		}
		
		if(state == TurretState.IDLE)
		{
			m_TurretAnimator.Play("idle", 0, 0);
		}
		
		if(state == TurretState.DEAD)
		{
			m_TurretAnimationTime = 0.5f;
			m_TurretAnimator.Play("dead", 0, 0);
		}
		
		if(state == TurretState.Null)
		{
			m_TurretAnimationTime = 1.0f;
			m_TurretAnimator.Play("entrance", 0, 0);
			// Null is the entrance: the turret object is shown here and goes to IDLE after 1 s.
			m_Turret.SetActive(true);
		}
		
		m_TurretStateTimer = 0f;
		m_TurretState = state;
	}
	
	private void UpdateTurretState()
	{
		if(IsDead())	// assert를 방지하기 위함.
			return;
		
		m_TurretStateTimer += Time.deltaTime;
		
		if(m_TurretState == TurretState.Null && m_TurretStateTimer > m_TurretAnimationTime)
		{
			SetTurretState(TurretState.IDLE);
		}
		
		// After the dead animation time the turret object is hidden.
		if(m_TurretState == TurretState.DEAD && m_TurretStateTimer > m_TurretAnimationTime)
		{
			m_Turret.SetActive(false);
		}
		
		if(m_TurretState == TurretState.SHOOT)
		{
			// Shots come about every third of m_TurretShootTime (about 0.167 s for 0.5 s). Anchor
			// 0 fires at once, and the anchor is reset after each shot.
			float latency = m_TurretShootTime / 3.0f;
			
			if(m_TurretAnchorShootTime == 0 || m_TurretAnchorShootTime >= latency)
			{
				m_TurretAnchorShootTime = 0;
				
				// 터렛 총알은 플레이어가 타게팅 당하지 않는다.
				Matrix4x4 mmm = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, AttackDirectionX, 0), Vector3.one);
		     	Vector3 view_position = base.transform.position + mmm.MultiplyPoint(AttackDistance * Vector3.forward);
				Vector3 view_direction = mmm.MultiplyVector(Vector3.forward);
				// Aim point is m_TurretShootDistance ahead of the muzzle, jittered up to 0.5 units
				// right/left and up/down.
				Vector3 position = m_Muzzle.position + view_direction * m_TurretShootDistance + base.transform.right * UnityEngine.Random.Range(-0.5f, 0.5f) + base.transform.up * UnityEngine.Random.Range(-0.5f, 0.5f);
				Target target = PlayManager.Instance.FindTarget(gameObject, base.transform.position, view_direction, m_TurretShootAngle, m_TurretShootDistance, InBunker());
	            
				if(target != null)
				{
					Vector3 point = target.transform.position;
					Vector3 a = base.transform.position;
					
					// Projects the target's position onto the line from the player through the aim
					// point. With the player at the origin, aim (0,0,10) and target (1,0,4), dest
					// is (0,0,4).
					Vector3 dest = a + (position - a) * ((Vector3.Dot(point - a, position - a)) / (Vector3.Dot(position - a, position - a)));
					
					target.SendShootTest(this, dest, 1, WeaponType.turret_vulcan);
					
					CreateTurretBullet(dest, target.transform, ShootTargetBarrier(target));
				}
				else
				{
					// A miss is still sent and drawn at the jittered aim point.
					SendShootTest(position, 0, 1, false, _CHARACTERTYPE.None, WeaponType.turret_vulcan, 0, 0);
					
					CreateTurretBullet(position, null, false);
				}
			}
			// Ends the volley after m_TurretShootTime; the anchor still advances this frame.
			if(m_TurretStateTimer >= m_TurretShootTime)
			{
				SetTurretState(TurretState.IDLE);
			}
			
			m_TurretAnchorShootTime += Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Starts the megabot charge: a 25/30 s (about 0.83 s) timer that UpdateShootState counts down
	/// before firing. The charge effect is aimed at LaserDest and tracks the muzzle.
	/// </summary>
	void MegabotShootBefore()
	{	
		Vector3 position = m_Muzzle.position;
		
		Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, AttackDirectionX, 0), Vector3.one);
		Vector3 direction = m.MultiplyVector(Vector3.forward);
		
		if(m_Animator.enabled)
			m_Animator.SetBool("overheat", false);
		
		m_MegabotShootBeforeTimer = 25.0f/30.0f;
		
		
		GameObject effect = EffectManager.Instance.Create(EffectType.bullet_megabot_before, m_Muzzle.position, Quaternion.identity, null, null, false, false);

		bool hit = false;
		Vector3 dest = LaserDest(ref hit);
		
		effect.transform.position = m_Muzzle.position;
		effect.transform.LookAt(dest);
				
		MegabotLaserBefore mlb = effect.GetComponent<MegabotLaserBefore>();
		mlb.Init(m_Muzzle, m_MegabotShootBeforeTimer, this);
		
		PlaySound("snd_mega_shotdelay", true, 1);
	}
	
	/// <summary>
	/// Ends laser firing: stands the player and starts the overheat timer. When it runs out,
	/// UpdateShootState hides the effect and enters Reload.
	/// </summary>
	void MegabotShootAfter()
	{
		SetWalkState(WalkState.Stand);
		m_ShootOverTimer = s_MegaShotOverTime;
		
			if(m_MegabotShootOverEffect != null)
				m_MegabotShootOverEffect.SetActive(true);
		
		EffectManager.Instance.Create(EffectType.bullet_megabot_after, m_Muzzle.position, Quaternion.identity, null, m_Muzzle, false, true);
		
		if(m_Animator.enabled)
			m_Animator.SetBool("overheat", true);
	}
	
	/// <summary>
	/// Returns false when already in the state. For Shoot with no bullets it also returns false
	/// after setting the animator flag, leaving m_ShootState unchanged.
	/// </summary>
	public bool SetShootState(ShootState state)
	{
		if(m_ShootState == state)
			return false;

		if (state == ShootState.Idle)
		{
			if(m_Animator.enabled)
				m_Animator.SetBool("shot", false);
		}
		else if(state == ShootState.Shoot)
		{
			// Fixes the shot direction and sets a 2 s bush-hide timer for this shot.
			m_BushHideTimer = 2.0f;
			m_ShotDirectionX = AttackDirectionX;
			
			m_ShootBullet = false;

			if(m_Animator.enabled)
				m_Animator.SetBool("shot", true);

			if(m_Bullet <= 0)
				return false;
			
			++m_ShootCount;
			
			if(IsStealth())
			{
				m_StealthAttack = true;
				PlayManager.Instance.HideDroneEffect(m_Id, false);
			}
			
			// Weapon-specific firing runs only when HasGhost() is true.
			if(HasGhost())
			{			
				if(m_RobotData._weapon_type == WeaponType.flame)
				{
					m_AnchorShootTime = 0;	// flag for first time.
					ShootTest(1);
				}
				else if(m_RobotData._weapon_type == WeaponType.none)
				{
					m_AnchorShootTime = 0;
				}
				else if(m_RobotData._weapon_type == WeaponType.sniper)
				{
					GameManager.Instance.SendShootReady(m_Id);
				}
				else if(m_RobotData._weapon_type == WeaponType.megabot)
				{
					m_AnchorShootTime = 0;	// flag for first time.
					
					// The state is set here before the charge starts and is set again at the end
					// of this method.
					m_ShootState = state;
					m_ShootStateTime = 0;
					MegabotShootBefore();
					
					SendShootTest(Vector3.zero, 0, 0, false, _CHARACTERTYPE.None, WeaponType.megabot);
				}
				else
				{
					// A shotgun tests MaxBullet pellets at once; other weapons test one.
					int maxBullet = m_RobotData._weapon_type == WeaponType.shotgun ? MaxBullet : 1;
					ShootTest(maxBullet);
				}
			}
		}
		else if(state == ShootState.Reload)
		{
			if(m_Animator.enabled)
				m_Animator.SetBool("shot", false);
			
			
			
			// Reload progress runs from 0 to 1 in UpdateShootState.
			m_ReloadTimer = 0.0f;
			if(!m_Puppet)
			{
				if(m_HUD != null)
					m_HUD.SetReloadState(true);
				
				GameMain.Instance.m_SceneIngame.SetReload(m_RobotData._sprite_icon, false);
			}
		}

		m_ShootState = state;
		m_ShootStateTime = 0;		// reset time :별도로 공격 동기화처리 값초기화 하면 안댐
		
		return true;
	}

	public bool IsDead()
	{
		return m_WalkState == WalkState.Dead || m_WalkState == WalkState.Hole_Dead || m_WalkState == WalkState.Decay ? true : false;
	}

	public bool IsReload()
	{
		return false;
	}

	public bool IsDecay()
	{
		return m_WalkState == WalkState.Decay ? true : false;
	}

	public bool IsDash()
	{
		return m_WalkState == WalkState.Dash || m_WalkState == WalkState.DashStop ? true : false;
	}

	public bool IsPowerTime()
	{
		return (m_PowerTimer > 0.0f) ? true : false;
	}

	/// <summary>
	/// Raycasts the Level layer from a point pulled back by an offset (1.75 when the weapon type's
	/// value is 0, else 0.5) so a muzzle at a wall still hits it. A hit clips range to the forward
	/// distance from the player, at least 0. For range 10 with a wall 6 ahead, targets are searched
	/// to 6 and dest is the hit point.
	/// </summary>
	Target[] FindTarget(Vector3 position, Vector3 direction, ref Vector3 dest)
	{
		float dist = AttackDistance;
		float offset = ((int)m_RobotData._weapon_type == 0)? 1.75f : 0.5f;
		if(ShootRaycast(position - direction * offset, direction, dist + offset, ref dest))
		{
			dist = Vector3.Dot(direction, dest - transform.position);
			if(dist < 0)
				dist = 0;
		}
		else
			dest = position + direction * dist;
		return PlayManager.Instance.FindAllTarget(gameObject, transform.position, direction, m_RobotData.attackangle, dist, InBunker());
	}

	private void UpdateShootState(float dt)
	{
		if(IsDead())	// assert를 방지하기 위함.
			return;

		// Kept so the sniper can find the frame where the shot time is crossed.
		float old_time = m_ShootStateTime;

			m_ShootStateTime += dt;
		
		switch (m_ShootState)
		{
		case ShootState.Idle:				
			break;

		case ShootState.Shoot:

			if(IsMegabot())
			{
				if(m_MegabotShootBeforeTimer > 0)
				{
					// The charge counts down with Time.deltaTime, not dt, and the return skips all
					// later firing logic until it ends.
					m_MegabotShootBeforeTimer =  m_MegabotShootBeforeTimer - Time.deltaTime;
					
					if(m_MegabotShootBeforeTimer <= 0)
					{
						m_MegabotShootBeforeTimer = 0;
						// State time restarts so laser ticks are measured from the moment the beam
						// fires.
						m_ShootStateTime = 0;
						CreateBullet(WeaponType.megabot, Vector3.zero, null, 1, false);
					}		
					
					return;
				}
				
				if(m_ShootOverTimer > 0)
				{
					m_ShootOverTimer = m_ShootOverTimer - Time.deltaTime;
					
					if(m_ShootOverTimer <= 0)
					{
						m_ShootOverTimer = 0;
						
						if(m_MegabotShootOverEffect != null)
							m_MegabotShootOverEffect.SetActive(false);
						
						SetShootState(ShootState.Reload);

					}		
					
					return;
				}
			}
			
			if(HasGhost())
			{
				if(IsMegabot())
				{
					float latency = s_MegaLaserInterval;
					// m_AnchorShootTime holds the time of the next laser tick, advanced by
					// s_MegaLaserInterval after each.
					if(m_AnchorShootTime <= m_ShootStateTime)
					{
						Vector3 position = m_Muzzle.position;
						Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, AttackDirectionX, 0), Vector3.one);
						
						Vector3 direction = m.MultiplyVector(Vector3.forward);
						direction.y = 0;
						
						position.y = 1.0f;
						
						Vector3 dest = Vector3.zero;
						Target[] target = null;
						// The first tick checks one ray. Later ticks check 8 rays interpolated
						// from the last to the current muzzle position and direction, so a turning
						// beam covers the swept arc. Targets are deduplicated, and dest ends as
						// the last ray's.
						if(m_AnchorShootTime == 0)
						{
							target = FindTarget(position, direction, ref dest);
						}
						else
						{
							List<Target> list = new List<Target>();
							
							for(int i = 0 ; i < 8; ++i)
							{
								float ratio = (i + 1) / 8.0f;
								Target[] intermediates = FindTarget(Vector3.Lerp(m_MagabotShotLastPosition, position, ratio), Vector3.Slerp(m_MagabotShotLastDirection, direction, ratio).normalized, ref dest);
								for(int j = 0; j < intermediates.Length; ++j)
								{
									if(list.IndexOf(intermediates[j]) == -1)
									{
										list.Add(intermediates[j]);
									}
								}
							}
							
							target = list.ToArray();
						}
						
						m_MagabotShotLastPosition = position;
						m_MagabotShotLastDirection = direction;
						
						List<int> id_array = new List<int>();
						List<_CHARACTERTYPE> type_array = new List<_CHARACTERTYPE>();
						for(int i = 0; i < target.Length; ++i)
						{
							id_array.Add(target[i].Id());
							type_array.Add(target[i].Type());
						}
						
						SendShootTest(dest, id_array.ToArray(), type_array.ToArray(), new int[]{}, WeaponType.megabot);
						
						// One bullet per tick, so the beam lasts as many ticks as bullets remain.
						BulletConsume(1);
						
						m_AnchorShootTime += latency;
					}
					
					UpdateLaserBurn();	// 엔젤 능력으로 지속 녹아내리는 중에 검사..
					
					if(m_Bullet <= 0)
					{
						if(m_StealthAttack)
							m_StealthAttackTimer = s_StealthAttackTime;
						MegabotShootAfter();
					}
				}
				else if(m_RobotData._weapon_type == WeaponType.flame)	
				{
					// Flame ticks every half shoottime, giving two per shot length.
					float latency = m_RobotData.shoottime / 2;
					
					if(m_AnchorShootTime <= m_ShootStateTime)
					{
						m_AnchorShootTime += latency;
						
						// 화염방사기 하나에 2번
						Vector3 position = m_Muzzle.position + base.transform.right * UnityEngine.Random.Range(-0.5f, 0.5f);
						Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, AttackDirectionX, 0), Vector3.one);
				        Vector3 direction = m.MultiplyVector(Vector3.forward);
						direction.y = 0;
						position.y = 1.0f;

						float dist = AttackDistance;
						Vector3 dest = Vector3.zero;
						
						// Same pull-back raycast as FindTarget, but only one target is hit.
						float offset = ((int)m_RobotData._weapon_type == 0)? 1.75f : 0.5f;
						if(ShootRaycast(position - direction * offset, direction, dist + offset, ref dest))
						{
							dist = Vector3.Dot(direction, dest - base.transform.position);
							if(dist < 0)
								dist = 0;
						}
						else
							dest = position + direction * dist;
		     			
						Target target = PlayManager.Instance.FindTarget(gameObject, base.transform.position, direction, m_RobotData.attackangle, dist, InBunker());
						
						if(target != null && HasGhost())
						{
							target.SendShootTest(this, dest, 1, WeaponType.flame);
						}
						BulletConsume(1);
					}

					if(m_Bullet <= 0)
					{
						if(m_StealthAttack)
							m_StealthAttackTimer = s_StealthAttackTime;
						SetShootState(ShootState.Reload);
					}
				}
				else if(m_RobotData._weapon_type == WeaponType.none)
				{	
					// This weapon tests a shot every third of shoottime, using the same anchor
					// reset as the turret.
					float mmm = m_RobotData.shoottime / 3;
					
					if(m_AnchorShootTime == 0 || m_AnchorShootTime >= mmm)
					{
						m_AnchorShootTime = 0;
						
						ShootTest(1);
					}
					
					m_AnchorShootTime += Time.deltaTime;
				}
				else if(m_RobotData._weapon_type == WeaponType.sniper)
				{
					// Fires once, in the frame that crosses s_SniperShootTime - 0.25. With 1.0, a
					// step from 0.74 to 0.76 fires.
					if(old_time <= s_SniperShootTime - 0.25f && m_ShootStateTime > s_SniperShootTime - 0.25f)
					{
						ShootTest(1);
				        Matrix4x4 m = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, DirectionX, 0), Vector3.one);
				        Vector3 view_position = base.transform.position + m.MultiplyPoint(AttackDistance * Vector3.forward);
						Vector3 view_direction = m.MultiplyVector(Vector3.forward);
						Vector3 position = m_Muzzle.position + view_direction * AttackDistance + base.transform.right * UnityEngine.Random.Range(-0.5f, 0.5f) + base.transform.up * UnityEngine.Random.Range(-0.5f, 0.5f);
						
						CreateBullet(m_RobotData._weapon_type, position, null, 1, false, 0, m_BulletId, view_direction);
						
						m_BombCount ++;
					}
				}
			}
			else
			{
				// Without HasGhost(), flame and megabot end by time equal to firing the whole
				// magazine. Flame with MaxBullet 5 and shoottime 0.4 ends after 0.8 s.
				if(m_RobotData._weapon_type == WeaponType.flame || m_RobotData._weapon_type == WeaponType.megabot)	
				{
					float latency = m_RobotData._weapon_type == WeaponType.megabot ? (MaxBullet - 1) * s_MegaLaserInterval : (MaxBullet - 1) * m_RobotData.shoottime / 2;
					
					if(m_ShootStateTime >= latency)
					{
						if(m_StealthAttack)
							m_StealthAttackTimer = s_StealthAttackTime;
						
						if(m_RobotData._weapon_type == WeaponType.megabot)
						{
							MegabotShootAfter();
						}
						else
						{
							SetShootState((m_Bullet <= 0) ? ShootState.Reload : ShootState.Idle);
						}
					}
				}
			}
			
			// Other weapons end after shoottime and go to Reload when empty, else Idle.
			if(m_ShootStateTime >= m_RobotData.shoottime)
			{
				if(m_RobotData._weapon_type != WeaponType.flame && m_RobotData._weapon_type != WeaponType.megabot)	// 화염방사기는 시간이 다 되서가 아니라 bullet이 바닥나면 끝나도록
				{
					if(m_StealthAttack)
						m_StealthAttackTimer = s_StealthAttackTime;
					
					SetShootState((m_Bullet <= 0) ? ShootState.Reload : ShootState.Idle);
				}
				
				if(!m_Puppet)
				{
					// Only a local player with the advance flag and bullets left fires again at
					// once.
					if(PlayManager.Instance.m_AdvanceShot && m_AdvanceShotConfirm && m_Bullet > 0)	// 클라이언트 사이드
						Shoot();
					
					m_TargetingTimer = 0;
				}
			}
			break;
		case ShootState.Reload:
			// Progress per second is GetReloadSpeedUp() / reloadtime: reloadtime 2 with speed-up 1
			// takes 2 s, with speed-up 2 takes 1 s.
			m_ReloadTimer += Time.deltaTime / (m_RobotData.reloadtime / GetReloadSpeedUp());

			if(!m_Puppet)
			{
				m_HUD.SetReloadGauge(m_ReloadTimer);
				GameMain.Instance.m_SceneIngame.UpdateReloadGauge(m_ReloadTimer);
			}
			
			if(m_ReloadTimer >= 1)
			{
				// The magazine is refilled only after progress reaches 1.
				m_Bullet = MaxBullet;	// reload complete

				m_TargetingTimer = 0;

				if(!m_Puppet)
				{
					if(m_HUD != null)
					{
						m_HUD.SetReloadState(false);
						m_HUD.SetBullet(m_Bullet, MaxBullet, true);
					}
				}
								
				if(m_RobotData._weapon_type == WeaponType.sniper)
				{
					if(!m_Puppet)
						PlaySound("snd_robot_sniper_reload", true, 1);
				}
				
				SetShootState(ShootState.Idle);
				
				if(!m_Puppet)
				{
					GameMain.Instance.m_SceneIngame.SetReload();
				}
			}
			
			break;
		}
	}
	
	/// <summary>
	/// Hits only the Level layer; dest is left unchanged on a miss.
	/// </summary>
	public bool Raycast(Vector3 pos, Vector3 dir, float distance, ref Vector3 dest)
	{
		RaycastHit hit;

		int mask = 1 << LayerMask.NameToLayer("Level");
		
		if(Physics.Raycast(pos, dir, out hit, distance, mask))	// 땅바닥과 부딫힘
		{
			dest = hit.point;
			
			return true;
		}
		
		return false;
	}

	bool ShootRaycast(Vector3 pos, Vector3 dir, float distance, ref Vector3 dest)
	{
		RaycastHit hit;
		
		int mask = 1 << LayerMask.NameToLayer("Level");
		
		if(Physics.Raycast(pos, dir, out hit, distance, mask))	// 땅바닥과 부딫힘
		{
			dest = hit.point;
			
			return true;
		}
		
		return false;	
	}

	/// <summary>
	/// True only for a robot target with a barrier up whose facing lies within
	/// s_BarrierDefenseAngle of the direction from the target to this shooter.
	/// </summary>
	bool ShootTargetBarrier(Target target)
	{
		if(target.Type() != _CHARACTERTYPE.Robot)
			return false;
		
		if(!target.Player.IsBarrier())
			return false;

		Vector3 v = transform.position - target.transform.position;
		float dest_theta = Direction2Angle(v.x, v.z);
		
	    float delta = DistanceAngle(target.Player.DirectionX, dest_theta);
		if(Mathf.Abs(delta) < s_BarrierDefenseAngle)
		{
			return true;
		}
		
		return false;
	}

	public int AllocBulletId()
	{
		// Cycles ids 1 to 15: 0 gives 1, 14 gives 15, 15 wraps back to 1.
		m_BulletId = m_BulletId % 15 + 1;
		return m_BulletId;
	}
}
