/*
 * Runs a robot's movement state machine, covering walking, falling, dashing on a rechargeable
 * timer, knockback after a charge, and the timed steps after death, and it also resets pooled
 * players and their ghosts. UpdateWalkState and UpdateMegabotWalkState each add dt to
 * m_WalkStateTimer first, so later checks can compare it with the value from before the increment
 * and fire once when a threshold is crossed. Both move the body through Move and finish by running
 * UpdateDashTimer, which drains the dash gauge or refills it. The ghost holds the last state sent
 * over the network: UpdateGhost asks it whether the drift is large enough and, if so, updates it
 * and sends a packet. Init uses m_HUD, so SetHUD must run first.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class Player : MonoBehaviour {
	/// <summary>
	/// Megabot counterpart of UpdateWalkState. It does no ground check or falling, and it turns the
	/// body by easing m_MegaBotBias toward the walk direction instead of lerping the rotation.
	/// </summary>
	private void UpdateMegabotWalkState(float dt) {
		float prev_timer = m_WalkStateTimer;

		// 나가기 타이머
		m_WalkStateTimer += dt;

		// 지형 위치 갱신
		UpdateEnvironment();

		// 발 애니메이션 변경
		if(m_WalkState == WalkState.Walk) {
			// Walk direction relative to the body. It adds the input angle to the aim direction
			// and subtracts the current body bias, so 0 means walking straight ahead in the
			// model's frame.
			float m_aniWalkDirection = AngleCalculation(Direction2Angle(m_WalkX, m_WalkY) + m_DirectionX - m_MegaBotBias);

			if(m_Animator.enabled){
				// 왼발 오른발
				// 0 양옆 1 앞뒤
				float absOfAngle = m_aniWalkDirection;
				float limitBias = 30f;

				// Picks one of four 90-degree sectors: forward (0), 90, back (180) and 270. For
				// example, 100 degrees falls in the 90 sector. Each branch blends the walk blend
				// parameters toward that sector's values and pulls the bias by the angular gap to
				// the sector's centre.
				if( absOfAngle < 45 || absOfAngle > 315 ){
					// The blend step is dt / 0.125, so at 60 fps (dt ≈ 0.0167) each frame steps
					// about 0.13 of the way.
					m_AniWalkDirection_W = BlendValue(m_AniWalkDirection_W, dt / 0.125f, 0f);
					m_AniWalkDirection_H = BlendValue(m_AniWalkDirection_H, dt / 0.125f, 1f);
					// The target is the bias minus the angle between the sector centre and the
					// walk direction, which turns the body toward the walk direction. The step dt
					// * 30 limits how fast the bias can move per second.
					m_MegaBotBias = BlendAngle( m_MegaBotBias, dt * limitBias, m_MegaBotBias -DistanceAngle(0, m_aniWalkDirection));
				}else if( absOfAngle < 135 ){
					// The side sectors set only walk_w. walk_h keeps whatever value it had from
					// the last forward or back sector.
					m_AniWalkDirection_W = BlendValue(m_AniWalkDirection_W, dt / 0.125f, -1f);
					m_MegaBotBias = BlendAngle( m_MegaBotBias, dt * limitBias, m_MegaBotBias -DistanceAngle(90, m_aniWalkDirection));
				}else if( absOfAngle < 225 ){
					m_AniWalkDirection_W = BlendValue(m_AniWalkDirection_W, dt / 0.125f, 0f);
					m_AniWalkDirection_H = BlendValue(m_AniWalkDirection_H, dt / 0.125f, -1f);
					m_MegaBotBias = BlendAngle( m_MegaBotBias, dt * limitBias, m_MegaBotBias -DistanceAngle(180, m_aniWalkDirection));
				}else{
					m_AniWalkDirection_W = BlendValue(m_AniWalkDirection_W, dt / 0.125f, 1f);
					m_MegaBotBias = BlendAngle( m_MegaBotBias, dt * limitBias, m_MegaBotBias -DistanceAngle(270, m_aniWalkDirection));
				}

				m_Animator.SetFloat("walk_w", m_AniWalkDirection_W);
				m_Animator.SetFloat("walk_h", m_AniWalkDirection_H);
			}
		}

		float modelRotOffset = -90f;
		// The model's forward axis is offset by -90 degrees from the bias angle, so a bias of 0
		// gives a yaw of -90.
		transform.rotation = Quaternion.Euler(0, m_MegaBotBias + modelRotOffset, 0);

		// 발 회전시 상태(TurnTimer)
		if(m_WalkState == WalkState.Stand || m_WalkState == WalkState.StandTurn) {
			if(m_TurnTimer>0) {
				// Counts down with Time.deltaTime rather than the dt argument. When it expires
				// while standing, walkstate is set to -1.
				m_TurnTimer-=Time.deltaTime;
				if( m_TurnTimer<=0 && m_WalkState ==WalkState.Stand&& m_Animator.enabled){
					m_Animator.SetInteger("walkstate",-1);
				}
			}
		}

		// 대시전 딜레이
		if(m_DashDelayTimer>0) {
			// The body does not move while this delay runs. The jump sound plays on the single
			// frame it drops to zero, and the clamp to 0 keeps it from firing again.
			m_DashDelayTimer -= Time.deltaTime;
			if(m_DashDelayTimer<=0) {
				m_DashDelayTimer = 0;
				PlaySound("snd_mega_jump", true, 1f);
			}

		}else {

			// 바디 이동 연산
			if(m_WalkState == WalkState.Walk || m_WalkState == WalkState.Dash || m_WalkState == WalkState.DashStop )
			{
				Vector2 move_dir;
				// Dash and DashStop move along the input captured when the dash started, not the
				// live stick values.
				float walk_x = (m_WalkState == WalkState.Walk? m_WalkX : m_DashWalkX);
				float walk_y = (m_WalkState == WalkState.Walk? m_WalkY : m_DashWalkY);
				move_dir = new Vector2(walk_x, walk_y);
				
				// Walking speed scales with how far the stick is pushed. For example, input (0.3,
				// 0.4) has magnitude 0.5, giving half of MaxSpeed. Dashing uses the fixed
				// s_DashSpeed whatever the input.
				float speed = ( (m_WalkState == WalkState.Dash || m_WalkState == WalkState.DashStop )? s_DashSpeed : move_dir.magnitude * MaxSpeed );

				// 몸 돌리는 방향
				float angle = m_WalkDirection;
				if(m_WalkState != WalkState.Dash && m_WalkState != WalkState.DashStop){//대시중일때는 틀어지는 버그가 생김
					if(m_BiasOffset.magnitude > 0.1f) {
						// The input is weighted by 10 before m_BiasOffset is added, so the offset
						// bends the heading only partly, and only when it is longer than 0.1.
						Vector3 new_movedir = new Vector3( walk_x, 0 , walk_y )* 10f + m_BiasOffset;
						angle += Direction2Angle(new_movedir.x, new_movedir.z);
					}else {
						angle += Direction2Angle(walk_x, walk_y);
					}
				}

				// The freeze zeroes the speed, but Move is still called with a zero vector. The
				// timer itself counts down just below.
				if(m_MoveFreezeTimer > 0) {
					speed = 0;
				}


				Matrix4x4 move_z = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, angle, 0), Vector3.one);
				Move(move_z.MultiplyPoint(speed * dt * Vector3.forward),3);

			}
		}

		if(m_MoveFreezeTimer > 0) {
			m_MoveFreezeTimer -= dt;
		}

		// 사망 후 상태 넘어가기
		if(m_WalkState == WalkState.Dead) {
			// Turns the rigidbody on once, on the frame the state timer first passes 1 second, and
			// only if HP is at or below zero.
			if(m_Hp<=0 && prev_timer <=1 && m_WalkStateTimer > 1) {
				RigidBodyEnable(true);
			}

		}
		
		// 메가봇 충돌후
		if(m_WalkState == WalkState.KnockBack && !m_IsGhost ) {
			// Knockback lasts until m_KnockBackFlyTime runs out, or ends early if the charging
			// player dies. An explosion-item hit (m_ObjecCharging) has no target to check.
			if(m_WalkStateTimer <= m_KnockBackFlyTime && (m_ObjecCharging || (m_ChargingTarget!= null && !m_ChargingTarget.IsDead())) ) {
				// An item hit pushes along the robot's own forward. A robot hit pushes away from
				// the charging player, because the move below uses the negated direction.
				Vector3 charging_dir = (m_ObjecCharging? transform.forward : ( m_ChargingTarget.transform.position - transform.position ).normalized);
				float knockbackSpeed =  ((m_ObjecCharging )? s_KnockBackSpeedExplosionItem : m_RobotData.knockbackspeed );

				float fs_danger = m_KnockBackFlyTime - m_WalkStateTimer;
				// Over the last t_danger seconds the speed ramps down linearly. For example, a fly
				// time of 1.2 gives t_danger = min(0.5, 0.3) = 0.3, and at state time 1.05 the
				// remaining 0.15 halves the speed.
				float t_danger = Mathf.Min(0.5f, m_KnockBackFlyTime*0.25f);
				if(fs_danger < t_danger ) {
					knockbackSpeed *= (fs_danger / t_danger);
				}
				// Casts 2.25 units from chest height along the push direction against the Level
				// layer, and stops the knockback before the robot is pushed into a wall.
				if(Physics.Raycast(transform.position + Vector3.up *1f, charging_dir * -1f, 2.25f, 1 << LayerMask.NameToLayer("Level"))) {
					SetWalkState(WalkState.Stand);
				}else {
					Move(charging_dir * -1f * Time.deltaTime * knockbackSpeed,3);
				}

			}else {
				SetWalkState(WalkState.Stand);
			}
		}

		// check timer
		UpdateDashTimer(dt);

	}

	/// <summary>
	/// Per-frame update for ordinary robots: ground and fall handling, turning, walk and dash
	/// movement, dash collisions, hit push-back, knockback, and the death and decay timeouts.
	/// </summary>
	private void UpdateWalkState(float dt) {
		float prev_timer = m_WalkStateTimer;

		// prev
		// 나가기 타이머
		m_WalkStateTimer += dt;

		// 지형 위치 갱신
		CheckGround();
		UpdateEnvironment();

		// Falling is ignored during Dash, so a dash can carry the robot over a gap without
		// dropping.
		if(m_IsGrounded) {
			if(m_WalkState == WalkState.Fall) {
				SetWalkState(WalkState.Stand);
			}
		}else {
			if(m_WalkState != WalkState.Dash) {
				SetWalkState(WalkState.Fall);
				// Gravity of 50 units/s² accumulates in m_Vel, and the robot is translated
				// directly rather than through Move.
				m_Vel -= 50f * dt;
				transform.Translate(Vector3.up * m_Vel*dt);
			}
		}

		// 발 회전시 상태(TurnTimer)
		if(m_WalkState == WalkState.Stand || m_WalkState == WalkState.StandTurn) {
			if(m_TurnTimer>0) {
				m_TurnTimer-=Time.deltaTime;
				if( m_TurnTimer<=0 && m_WalkState ==WalkState.Stand&& m_Animator.enabled){
					// 움직임 애니메이션 종료 + 정지상태 갱신
					m_Animator.SetBool("walk",false);
				}
			}
		}

		// 대시후 멈추는 애니메이션 상태 갱신
		if(m_WalkState== WalkState.DashStop) {
			// After a dash the walk animation follows the live stick: it is off only when both
			// axes are exactly zero.
			m_Animator.SetBool("walk", (m_WalkX == 0 && m_WalkY == 0)? false : true );
		}

		// 멈춰있을때 몸 회전
		if(m_WalkState != WalkState.Walk && m_WalkState != WalkState.Dash && m_WalkState != WalkState.DashStop ) {
			// When not moving, the body snaps to the walk direction minus m_DashTurnOffset. The
			// moving states instead lerp toward the heading further down.
			transform.rotation = Quaternion.Euler( 0, m_WalkDirection - m_DashTurnOffset, 0);
		}

		
		// 바디 이동 연산
		if(m_WalkState == WalkState.Walk || m_WalkState == WalkState.Dash || m_WalkState == WalkState.DashStop )
		{
			Vector2 move_dir;
			float walk_x = (m_WalkState == WalkState.Walk? m_WalkX : m_DashWalkX);
			float walk_y = (m_WalkState == WalkState.Walk? m_WalkY : m_DashWalkY);
			move_dir = new Vector2(walk_x, walk_y);
			
			float speed = ( (m_WalkState == WalkState.Dash || m_WalkState == WalkState.DashStop )? s_DashSpeed : move_dir.magnitude * MaxSpeed );
			// A non-megabot walking with zero input switches to StandTurn and skips movement for
			// this frame. Megabots keep their state at zero speed.
			if(Mathf.Abs(speed) <=0.00001f && !IsMegabot() ) {
				SetWalkState(WalkState.StandTurn);
			}else {
				// 몸 돌리는 방향
				float angle = m_WalkDirection;
				if(m_WalkState != WalkState.Dash && m_WalkState != WalkState.DashStop){//대시중일때는 틀어지는 버그가 생김
					if(m_BiasOffset.magnitude > 0.1f) {
						Vector3 new_movedir = new Vector3( walk_x, 0 , walk_y )* 10f + m_BiasOffset;
						angle += Direction2Angle(new_movedir.x, new_movedir.z);
					}else {
						angle += Direction2Angle(walk_x, walk_y);
					}
				}

				Matrix4x4 move_z = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, angle, 0), Vector3.one);
				Move(move_z.MultiplyPoint(speed * dt * Vector3.forward),3);

				// 긁어넘기기
				if(m_WalkState == WalkState.Dash) {
					// A dash checks for a charge hit only when this is the locally driven robot
					// (not a ghost), no knockback is pending and power time is over. HasGhost is
					// also true in single play, so offline games still collide.
					if( !m_IsGhost && m_KnockBackDelayTime<=0 && m_PowerTimer <=0 ) {
						if(HasGhost()) {
							// The probe point is ahead of the body by speed * 0.1 + 2 units. For
							// example, a dash speed of 20 looks 4 units ahead.
							Vector3 target_pos = transform.position + move_z.MultiplyPoint((speed* 0.1f + 2f) * Vector3.forward);
							
							Target found = PlayManager.Instance.FindKnockBackTarget(this.gameObject, target_pos, s_ChargingRange);

							if(found != null ) {
								if(found.Type() == _CHARACTERTYPE.ExplosionItem) {
									// Hitting an explosion item knocks only this robot back, with
									// no target, which makes it fly along its own forward. The new
									// state is pushed to the ghost and the network at once.
									KnockBackState(m_KnockBackDelay, false, false, null, false, false);
									SendUpdateState();

									GameManager.Instance.SendChargingObject(m_Id, found.Id(), transform.position.x, transform.position.z);

								}else if(found.Type() == _CHARACTERTYPE.Robot) {

									// Both robots use the other robot's power-time flag: if it is
									// in power time, this robot's fly time becomes 0.
									bool powertime_check = found.m_Player.IsPowerTime()? true : false;

									if(!IsMegabot()) {
										KnockBackState( m_KnockBackDelay, found.m_Player.IsDash(), found.m_Player.DashFullCharging, found.m_Player, powertime_check, false);
									}

									if(!found.m_Player.IsMegabot()) {
										// A delay of 0 for a robot already in knockback makes
										// KnockBackState switch its state immediately instead of
										// waiting out another delay. Megabots are never knocked
										// back by a charge.
										found.m_Player.KnockBackState( (found.m_Player.IsKnockBack()? 0 : m_KnockBackDelay), IsDash(), m_DashFullCharging, this, powertime_check, false);
									}

									GameManager.Instance.SendChargingRobot(m_Id, transform.position.x, transform.position.z, m_DashFullCharging, 
										found.m_Player.Id, found.m_Player.IsDash(), found.m_Player.DashFullCharging );

								}
							}
						}
					}
				}

				// 대쉬중 방향 커브
				float m_dashDirectionAngle = angle;
				// When the heading input points backward (y below -0.2), the body faces the
				// opposite way to the motion, so it moves backward while facing forward.
				bool reverse = (walk_y < -0.2f )? true : false;
				if(reverse) {
					m_dashDirectionAngle += 180f;
				}
				
				Quaternion dir_rot = Quaternion.Euler(0, (m_dashDirectionAngle), 0);
				// Lerps by Time.deltaTime * 7 each frame, so the body eases toward the heading
				// instead of snapping.
				transform.rotation = Quaternion.Lerp(transform.rotation, dir_rot, Time.deltaTime*7f);
			}

		}

		// dash
		UpdateDashTimer(Time.deltaTime);


		// 캐릭터가 죽어서 일정시간 지나면 사라지게
		if(m_Puppet) {
			if( m_WalkState == WalkState.Dead || m_WalkState == WalkState.Hole_Dead ) {
				if(m_WalkStateTimer > 2.0f) {
					// Puppets that have been dead or fell in a hole for over 2 seconds are
					// removed. The last argument passes whether the game is single play.
					PlayManager.Instance.DestroyActor(m_Id,true, GameManager.Instance.IsSingleplay()? true : false);
				}
			}
		}

		// 히트 타이머
		if(m_HitTimer >0) {
			m_HitTimer -= Time.deltaTime;
			if(! IsPowerTime() ) {
				// Pushes away from the shooter at 4 units per second, or from the last explosion
				// item position when there is no shooter. Power time cancels the push.
				Vector3 hit_object_pos = (m_Shootter != null )? m_Shootter.transform.position : m_ExplosionItemPos;
				Vector3 hit_dir = ( hit_object_pos - transform.position).normalized;
				float hit_speed = 4f;
				Move(hit_dir * -1f * Time.deltaTime * hit_speed);
			}
		}

		// 차징 효과 궤적 상태 갱신
		if(m_WalkState== WalkState.KnockBack && !m_IsGhost ) {
			if(m_WalkStateTimer <= m_KnockBackFlyTime && (m_ObjecCharging || (m_ChargingTarget!= null && !m_ChargingTarget.IsDead())) ) {
				Vector3 charging_dir = (m_ObjecCharging? transform.forward : ( m_ChargingTarget.transform.position - transform.position ).normalized);
				float knockbackSpeed =  ((m_ObjecCharging )? s_KnockBackSpeedExplosionItem : m_RobotData.knockbackspeed );

				float fs_danger = m_KnockBackFlyTime - m_WalkStateTimer;
				float t_danger = Mathf.Min(0.5f, m_KnockBackFlyTime*0.25f);
				if(fs_danger < t_danger ) {
					knockbackSpeed *= (fs_danger / t_danger);
				}
				if(Physics.Raycast(transform.position + Vector3.up *1f, charging_dir * -1f, 2.25f, 1 << LayerMask.NameToLayer("Level"))) {
					// 충돌
					SetWalkState(WalkState.Stand);

				}else {
					// Same knockback as the megabot path. Move's default depth is also 3.
					Move(charging_dir * -1f * Time.deltaTime * knockbackSpeed);
				}
			}else {
				SetWalkState(WalkState.Stand);
			}

		
		}else if(m_KnockBackDelayTime > 0) {
			m_KnockBackDelayTime -= Time.deltaTime;
			if(m_KnockBackDelayTime <= 0 ) {
				m_KnockBackDelayTime = 0;
				SetWalkState(WalkState.KnockBack);
			}
		}

		// 데이터 삭제
		if(m_WalkState == WalkState.Decay && prev_timer <=6 && m_WalkStateTimer > 6f) {
			if(! m_Puppet ) {
				HpLow(0,0);
			}
			PlayManager.Instance.ReleasePlayerPool(this);
		}

		// 컷신 시작
		if(m_WalkState == WalkState.Dead) {
			// Fires once, 2 seconds after the local player dies. The result camera follows the
			// killer, and the result popup names the killer.
			if(m_PlayerCheck && prev_timer <= 2 && m_WalkStateTimer > 2f) {
				PlayManager.Instance.m_PlayerControl.SetResultCamera(m_Shootter);
				GameManager.Instance.PopupGameResult(m_Killedby, m_CharacterId);
			}
		}
		if(m_WalkState == WalkState.Dead) {
			if(m_Puppet && !m_IsGhost && m_WalkStateTimer > 10 ) {
					PlayManager.Instance.DestroyActor(m_Id,true, GameManager.Instance.IsSingleplay()? true : false);
			}
		}
		if(m_WalkState == WalkState.Hole_Dead) {
			if(m_PlayerCheck && prev_timer <= 2 && m_WalkStateTimer > 2f) {
				PlayManager.Instance.m_PlayerControl.SetResultCamera(null);
				// 낙사는 자신이 끝나는 것이니 destroy(dead)없이 곧바로 컷씬
				GameManager.Instance.PopupGameResult(StringUtil.GetIngameText("text_kill_hole"), m_CharacterId);
			}
		}

	}
 	
	// 이동 연산
	private void Move(Vector3 dir, int depth = 3) {

		if(m_AIControl != null && m_AIControl.enabled ){
			if(m_AIControl.NavMove){
				return;
			}
		}

		Vector3 newpt = transform.position + dir;
		if(m_IsGrounded) {
			newpt.y = 0;
		}
		transform.position = newpt;
	}

	// timer in dash and move
	private void UpdateDashTimer(float dt) {
		float flyTime = (! IsMegabot())? s_DashFlyTime : s_MegabotDashFlyTime;

		// 메가봇은 대시시 딜레이 시간이 추가
		bool megabot_delay = IsMegabot() && m_DashDelayTimer > 0;

		if(!megabot_delay && (m_WalkState == WalkState.Dash || m_WalkState == WalkState.DashStop) ) {

			m_DashTimer -= dt;
			if(m_WalkState == WalkState.Dash ) {
				float dashStopTransitionTime = (! IsMegabot())? s_DashStopTransitionTime : m_MegabotDashStopTransitionTime;
				float real_dashstop = m_DashStopTime + dashStopTransitionTime;
				// Dash ends early enough to leave the transition time for DashStop. For example, a
				// stop time of 0.2 with a transition of 0.3 switches once the gauge drops below
				// 0.5.
				if(m_DashTimer < real_dashstop) {
					SetWalkState(WalkState.DashStop);
				}

			}else {
				if(m_DashTimer <= m_DashStopTime) {
					// DashStop lasts until the gauge reaches m_DashStopTime. The gauge is clamped
					// there, so that amount is never spent.
					SetWalkState(m_WalkX ==0 && m_WalkY == 0? WalkState.Stand : WalkState.Walk);
					m_DashTimer = m_DashStopTime;
				}
			}
		}else {
			m_DashTimer += dt * s_DashChargeSpeed;

			// The dash buff raises the cap by a percentage. For example, flyTime 2 and
			// m_BuffFlyTime 25 give an extra 0.5, a cap of 2.5.
			float extra_buff = flyTime * (float)m_BuffFlyTime / 100f;
			if(m_DashTimer > flyTime + extra_buff ) {
				m_DashTimer = flyTime + extra_buff;
				// Full charging is true on any frame where refilling would pass the cap. It turns
				// false as soon as a dash drains the gauge.
				m_DashFullCharging = true;
			}else {
				m_DashFullCharging = false;
			}
		}

		if(! m_Puppet ) {
			float extra_buff = flyTime * (float)m_BuffFlyTime / 100f;

			float maxFlytime = (! IsMegabot())? s_MaxFlyTime : s_MegabotMaxFlyTime;

			if(m_HUD != null) {
				// Both gauge values are fractions of the absolute maximum: the current fill, and
				// the buffed cap as a second mark.
				m_HUD.SetDashGauge(m_DashTimer / maxFlytime, (flyTime + extra_buff)/maxFlytime );
			}
		}
	}

	public float KnockBackTime {
		get {
			return m_RobotData.knockbacktime;
		}
	}
	public float FullChargingKnockBackTime {
		get {
			return m_RobotData.fullchargingknockback;
		}
	}

	public bool DashFullCharging {
		get {
			return m_DashFullCharging;
		}
	}

	public bool IsKnockBack() {
		// True while a knockback is pending (delay still counting) or already in progress.
		return( m_KnockBackDelayTime > 0 ||  (m_WalkState == WalkState.KnockBack)? true : false );
	}

	/// <summary>
	/// Sets how long and in which way this robot is knocked back. A null target_player means an
	/// explosion item hit. A delay of 0 starts the knockback now; otherwise UpdateWalkState waits
	/// out the delay.
	/// </summary>
	public void KnockBackState(float delay, bool target_dash, bool target_fullcharging, Player target_player, bool powertime, bool megabotbomb) {

		// 같은 객체는 다시 체크할 필요 없음
		if( m_WalkState == WalkState.KnockBack && m_ChargingTarget == target_player ) {
			return;
		}
		// 이미 공격 당한 경우에는 무시
		if(IsDead()) {
			return;
		}

		m_KnockBackDelayTime = delay;

		if(target_player != null ) {
			m_ChargingTarget = target_player;


			// Fly time depends on who was dashing. With KnockBackTime 1.0: both dashing gives 0.5,
			// only the attacker dashing gives 1.0, and the attacker not dashing gives 0.1. Power
			// time overrides everything with 0.
			if(powertime) {
				m_KnockBackFlyTime = 0;
			
			}else if(target_dash  &&  IsDash() ) {
				m_KnockBackFlyTime = target_fullcharging ? ( target_player.FullChargingKnockBackTime * 0.5f )  : ( target_player.KnockBackTime  * 0.5f );
			
			}else if(target_dash) {
				m_KnockBackFlyTime = target_fullcharging ? target_player.FullChargingKnockBackTime : target_player.KnockBackTime;
			
			}else {
				m_KnockBackFlyTime = target_fullcharging ? (target_player.FullChargingKnockBackTime * 0.1f ): (target_player.KnockBackTime * 0.1f) ;
			}

			if(megabotbomb ) {
				// A megabot bomb replaces the computed fly time with a fixed one and plays no
				// charging sound.
				m_KnockBackFlyTime = s_MegaDashKnockback;
			}

			m_ObjecCharging = false;

			if(IsStealth()) {
				m_StealthAttack = true;
				m_StealthAttackTimer = s_StealthAttackTime;
			}

			if(!megabotbomb) {
				PlaySound("snd_charging", true, 1f);
			}

		}else {
			// Item hits use a fixed fly time and push the robot along its own forward.
			// m_ChargingTarget is left as it was.
			m_KnockBackFlyTime = s_KnockBackTimeExplosionItem;
			m_ObjecCharging = true;
		}

		if(delay == 0) {
			SetWalkState (WalkState.KnockBack);
		}
	}

	/// <summary>
	/// While a megabot's shoot-over timer runs, aim changes are dropped entirely.
	/// </summary>
	public void SetDirection(float dirx) {

		// 고속사격시 방향전환 막기
		if(IsMegabot() && m_ShootOverTimer > 0) {
			return;
		}

		m_DirectionX = dirx;
	}

	public void RotateDirection(float dx, float sensitive) {
		// 고속사격시 방향전환 막기
		if(IsMegabot() && m_ShootOverTimer > 0) {
			return;
		}

		// 메가봇은 스캔발사 돌때는 180(일반 360)으로.
		float rotatepersec = (IsMegabot() && m_ShootState == ShootState.Shoot)? s_MegaShotRotationSpeed : 180f;
		// The new aim is relative to CameraDirection rather than the current aim. For example, dx
		// 0.1 at sensitivity 1 turns 18 degrees from the camera.
		float dir = CameraDirection + dx * rotatepersec * sensitive;
		SetDirection(dir);
	}

	// 캐릭터를 진행방향으로 돌릴 때 부드럽게 돌림
	private void UpdateRotation(float dt) {
		if(IsDead()) {
			return;
		}

		// 대시시 예외
		if(m_WalkState == WalkState.Dash || m_WalkState == WalkState.DashStop || m_DashDelayTimer>0)
		{
			return;
		}

		float dif = DistanceAngle(m_WalkDirection, m_DirectionX);
		// Step size in degrees: 75% for the fine finish of a stand-turn under 30 degrees, and 150%
		// for puppets so they keep up. For example, if m_RotateSpeed were 360 at dt 0.02, the step
		// would be 7.2.
		float dir = ((m_WalkState == WalkState.StandTurn && Mathf.Abs(dif) < 30f )? 0.75f : 1f) * dt * m_RotateSpeed * (m_Puppet? 1.5f : 1f);

		if(m_WalkState == WalkState.Stand) {
			// A standing robot does not turn. Past 15 degrees of gap it switches to StandTurn, and
			// the rotation starts on a later frame.
			if(Mathf.Abs(dif) > 15 && !IsMegabot()  ) {
				SetWalkState(WalkState.StandTurn);
			}
			return;
		}else {
			if(m_WalkState == WalkState.StandTurn) {
				// Under 5 degrees the robot returns to Stand, but it still takes this frame's step
				// below.
				if(Mathf.Abs(dif) < 5 ) {
					SetWalkState(WalkState.Stand);
				}
			}
		}

		// 진행방향 회전
		if(Mathf.Abs(dif) <= dir) {
			// Snaps to the aim once the gap fits within one step, which stops it overshooting and
			// oscillating.
			m_WalkDirection = m_DirectionX;
		}else {
			m_WalkDirection += (dif <0)? dir : -dir;
		}
	}

	public void SetHUD(HUD hud, Camera camera) {
		m_HUD = hud;
		if(m_HUD != null ) {
			// The HUD starts hidden.
			m_HUD.gameObject.SetActive(false);
		}
		m_HudCamera = camera;
	}

	public bool IsMegabot() {
		// A robot data id of 16 marks the megabot, and the same id is checked on the character id
		// in Init.
		return m_RobotData.id == 16? true : false;
	}

	public void Init(	int id, int characterId, bool playerCheck, string nickname, Vector3 pos, Quaternion rot
		, int hp, int powertime, WeaponType weapontype, float speed, float maxhp
		, float buff_rangeup
		, int buff_speed
		, int buff_spread_attack
		, float buff_magnetic_timer
		, float shield, float maxshield, float shield_recover_delay
		, float buff_reload_speed
		, int buff_dash_up
		, float buff_shield_speedup
		, int skin
		) {

		// Only the local player at full HP is moved to a safe position; everyone else spawns
		// exactly at pos.
		transform.position = playerCheck && hp >= maxhp? PlayManager.Instance.GetSafePosition( pos ) : pos;
		transform.rotation = rot;

		m_Id = id;
		m_CharacterId = characterId;
		m_DirectionX = m_BlendDirectionX = GameManager.Instance.DirectionX;
		m_ScopeIn = playerCheck? true : false;
		m_MegabotBombDead = false;
		m_FadeValue = playerCheck? 1 : 0;

		// 메가봇 주의 스킬 초기화
		if(m_MegabotShootOverEffect != null) {
			m_MegabotShootOverEffect.SetActive(false);
		}


		m_RobotData = TableManager.Instance.GetRobot( characterId );

		m_Nickname = nickname;
		m_PlayerCheck = playerCheck;

		m_WalkState = WalkState.Stand;
		m_ShootState = ShootState.Idle;

		m_Puppet = false;

		m_Shootter = null;
		m_Ghost = null;
		m_ShootCount = 0;
		m_BombCount = 0;

		m_IsGhost = false;
		m_LeaveTimer = 1f;
		m_Skin = skin;
		m_LastTarget = null;
		m_InZone = true;
		m_Reduction = false;
		m_SpecialId = -1;
		m_ShootBullet = false;

		for(int i=0;i<m_CannonBullet.Length;i++) {
			m_CannonBullet[i] = null;
		}
		for(int i=0;i<m_MissileBullet.Length;i++) {
			m_MissileBullet[i] = null;
		}
		m_BulletInfo.Clear();
		m_BulletId = 0;

		// Percentage buff turned into a multiplier. For example, rangeup 20 gives 1.2.
		m_BuffAttackDistance = (100f + buff_rangeup) / 100;
		m_BuffMagneticTimer = buff_magnetic_timer;
		m_BuffReloadSpeed = buff_reload_speed;
		m_BuffSpeed = buff_speed;
		m_BuffFlyTime = buff_dash_up;
		m_BuffShieldSpeedUp = buff_shield_speedup;

		m_Shield = shield;
		m_MaxShield = maxshield;
		m_ShieldRecoverTimer = shield_recover_delay;

		
		m_Hp = hp;
		// Max HP is truncated to int, so 99.9 becomes 99.
		m_MaxHp = (int)maxhp;

		m_Bullet = MaxBullet;
		m_PowerTimer = powertime;

		m_DurationDamage = false;
		m_DurationDamageTimer = 0;
		m_DurationDamageValue = 0;

		m_StealthAttackTimer = 0;
		m_StealthAttack = false;

		if(IsMegabot() && powertime > 0 ) {
			// A megabot that spawns with power time cannot move for 2 seconds.
			m_MoveFreezeTimer = 2f;
		}

		if(playerCheck){
			m_HudHeight = 0f;

			if( m_Hp <= 50) {
				PlaySound("snd_hp_warning", true, 1f);
				GameMain.Instance.m_SceneIngame.SetHpLow(true);
			}else {
				GameMain.Instance.m_SceneIngame.SetHpLow(false);
			}

			GameMain.Instance.m_SceneIngame.SetReload(m_RobotData._sprite_icon, (m_PowerTimer > 0)? false : true );
			m_HUD.SetReloadState( m_PowerTimer>0? true : false );
			m_HUD.SetBullet((m_PowerTimer>0)? 0 : MaxBullet, MaxBullet, true);
		}else {
			// The local player's HUD sits at height 0, and others float 4.5 above.
			m_HudHeight = 4.5f;
		}
		transform.localScale = m_Scale;

		RigidBodyEnable(false);
		HideMesh(false);
		AIEnable(false);
		UpgradeSkin(skin , false);

		SetEnableBlink( (powertime >0)? true : false);
		if(! IsMegabot() ) {
			if(m_Animator.enabled) {
				m_Animator.Play("Idle", 0);
				m_Animator.SetBool("walk",false);
				m_Animator.SetBool("dash",false);
				m_Animator.SetBool("fall",false);
				m_Animator.SetBool("walkback",false);
				m_Animator.SetBool("shot",false);
			}
		}else {
			if(powertime >0 ) {
				m_Animator.Play("transform_on", 0);
				m_Animator.SetInteger("dead",0);
			}
		}
		SetActiveShadowblob(GameManager.Instance.m_Quality == Quality.Low || GameManager.Instance.m_Quality == Quality.Medium? true : false);

		if(playerCheck) {
			PlayManager.Instance.m_DisplayTarget.Init(m_RobotData._weapon_type);
			m_TargetTimer = 0;
			PlayManager.Instance.m_TargetMissile.Hide((m_RobotData._weapon_type == WeaponType.missile)? false : true );
		}

		// m_HUD is used here without a null check, so a non-null HUD must be set through SetHUD
		// before Init.
		m_HUD.SetShield((int)shield, (int)maxshield);

		m_SpecialItemFunc = _SKILLFUNC.NONE;
		m_SpecialItemTimer = 0;
		m_SpecialItemValue = 0;
		if(m_BombBallTarget!=null) {
			m_BombBallTarget = null;
		}

		if(m_Turret!=null) {
			m_Turret.SetActive(false);
		}

		if(m_Barrier != null ) {
			m_Barrier.Hide(true);
		}
		for(int i=0;i<m_NodeBooster.Length;i++) {
			m_NodeBooster[i].SetActive(false);
		}

		// The nav agent is warped onto the ground plane (y = 0) at the spawn point, so it starts
		// on the nav mesh under the robot.
		SetNavMeshAgent(true);
		{
			Vector3 newpt = transform.position;
			newpt.y = 0;
			if(m_NavMeshAgent != null ) {
				m_NavMeshAgent.Warp(newpt);
			}
		}

		if(m_ShotgunTarget != null ) {
			m_ShotgunTarget.SetActive(true);
		}
		m_ShotgunTargetHideTimer = 0;

		// 앵벌이 드론 봉쇄
		m_DroneCount = 0;

		// 메가봇 주의 사항
		m_MegabotChargingId = 0;
		m_ShootOverTimer = 0;


		// 싱글모드 초기화
		m_SingleSkill.Clear();
		m_SinglePartsAtk = 0;
		m_SinglePartsDef = 0;
		m_SingleSkin = 0;
		m_SingleCritical = 0f;
		m_SingleBuffAttackUp = 0;
		m_SingleBuffArmor = 0;
		m_SingleBarrierState = 0;
		m_SingleBarrierHp = 0;
		m_SingleBuffRangeup = 0;
		m_SingleMaxHp = 0;
		m_SingleBuffSpeed = 0;
		m_SingleBuffReloadSpeed = 0;
		m_SingleBuffDashUp = 0;
		m_SingleBuffShieldSpeedUp = 0;
		m_SingleBuffItemHealUp = 0;

		m_SingleKill = 0;
		m_SingleHitTime = 0f;
		m_SingleAttackerId = 0;
		m_SinglePoint = 0;

		// 메가봇 sfx 적용
		if(playerCheck && characterId == 16) {
			SoundManager.Instance.SetPlayerPosition(transform.position);
			PlaySound("snd_mega_mode",false, 1f);
		}
	}

	/// <summary>
	/// Attaches a ghost: it is placed on this robot's transform, named after it and initialised as
	/// a hidden puppet with this robot's HP and weapon.
	/// </summary>
	public void SetGhost(Player ghost) {
		m_Ghost = ghost;
		m_Ghost.transform.position = transform.position;
		m_Ghost.transform.rotation = transform.rotation;
		m_Ghost.transform.localScale = transform.localScale;
		m_Ghost.name = gameObject.name+"(ghost)";

		m_Ghost.InitGhost(m_Id, m_CharacterId
			, m_Hp, m_MaxHp, m_RobotData._weapon_type );
	}

	public bool HasGhost() {
		// Single play counts as having a ghost, which enables dash collisions offline.
		return ( m_Ghost != null || GameManager.Instance.IsSingleplay() )? true : false;
	}

	// ghost
	public void InitGhost(int id, int characterid, 
		 int hp, int maxhp, WeaponType weapontype ) {

		// Ghosts get id -1 and a null HUD, and are puppets, so HUD and local-player branches skip
		// them.
		m_Id = -1;
		m_CharacterId = characterid;
		m_RobotData = TableManager.Instance.GetRobot( characterid );

		m_PlayerCheck = false;

		m_WalkState = WalkState.Stand;

		m_Puppet = true;

		m_Shootter = null;
		m_Ghost = null;
		m_ShootCount = 0;
		m_BombCount = 0;

		m_IsGhost = true;
		m_LeaveTimer = 1f;
		m_StealthAttackTimer = 0;
		m_StealthAttack = false;
		m_Reduction = false;

		// 앵벌이 드론 봉쇄
		if(m_ShotgunTarget!=null) {
			m_ShotgunTarget.SetActive(false);
		}
		m_LastTarget = null;

		// 메가봇 주의 사항
		m_MegabotChargingId = 0;
		m_SpecialId = -1;
		m_MegabotBombDead = false;
		m_ShootBullet = false;

		for(int i=0;i<m_CannonBullet.Length;i++) {
			m_CannonBullet[i] = null;
		}

		for(int i=0;i<m_MissileBullet.Length;i++) {
			m_MissileBullet[i] = null;
		}
		m_BulletInfo.Clear();
		m_BulletId = 0;

		// for ghost
		SetHUD(null, null);
		m_Hp = hp;
		m_MaxHp = maxhp;

		m_Bullet = MaxBullet;
		m_PowerTimer = 0;
		m_ShootOverTimer = 0;
		if(m_MegabotShootOverEffect != null ) {
			m_MegabotShootOverEffect.SetActive(false);;
		}

		SetEnableBlink(false);
		RigidBodyEnable(false);
		// Hiding the mesh also disables the animator.
		HideMesh(true);
		AIEnable(false);

		if(m_Animator.enabled) {
			m_Animator.Play("Idle", 0);
			m_Animator.SetBool("walk",false);
			m_Animator.SetBool("dash",false);
			m_Animator.SetBool("fall",false);
			m_Animator.SetBool("walkback",false);
			m_Animator.SetBool("shot",false);
		}
		SetActiveShadowblob(false);


		SetNavMeshAgent(true);
		if(m_NavMeshAgent != null ) {
			Vector3 newpt = transform.position;
			newpt.y = 0;
			m_NavMeshAgent.Warp(newpt);
		}

		if(m_Barrier != null ) {
			m_Barrier.Hide(true);
		}
	}

	private void HideMesh(bool hide) {
		for(int i=0;i<m_RenderObject.Length;i++) {
			m_RenderObject[i].SetActive(!hide);
		}
		// The animator is switched together with the renderers, and the animation code elsewhere
		// checks m_Animator.enabled, so hidden robots skip animator calls.
		m_Animator.enabled = !hide;
	}

	private void SendUpdateState() {
		// Forces a send whatever the drift, used right after a charge changes the state.
		UpdateGhost(m_Ghost, true);
	}

	private void UpdateGhost(Player ghost, bool forceupdate = false) {

		// 0에서 update하면 hp -1 표시됨
		if(IsDead()) {
			return;
		}

		if(! GameManager.Instance.IsOnline() || ! GameManager.Instance.IsGameplay() ) {
			return;
		}

		Vector3 temp_pos = transform.position;

		// Only a reduced set of states goes over the network: StandTurn and Fall are sent as
		// Stand, and DashStop as Dash.
		WalkState walkstate = (WalkState)(
			(
				(m_WalkState == WalkState.StandTurn || m_WalkState == WalkState.Fall)? 
				(int)(WalkState.Stand) : 
				(
					(m_WalkState == WalkState.DashStop)? 
					(int)(WalkState.Dash) : 
					(int)m_WalkState
				)
			)
		);
		if(
			ghost.CheckSync(walkstate
			, m_WalkX, m_WalkY, DirectionX , temp_pos.x, temp_pos.z , m_ExtraSyncWeight + ( (IsMegabot() && m_ShootState == ShootState.Shoot )? 0.75f : 0f ) ) 
			|| forceupdate
		) {

			m_ExtraSyncWeight = 0;
			// The ghost is updated to the sent values first, so the next drift check measures from
			// what remote players now see.
			ghost.UpdateSync(walkstate
				, m_WalkX, m_WalkY
				, DirectionX, temp_pos.x, 0f , temp_pos.z);

			GameManager.Instance.SendUpdateState(m_Id, (int)walkstate, m_WalkX, m_WalkY, DirectionX, temp_pos.x , temp_pos.z );
		}
	}

	private float Distance(float dx, float dy) {
		// Chebyshev distance: the larger of the two axis gaps. For example, (3, -5) gives 5.
		return Mathf.Max(Mathf.Abs(dx), Mathf.Abs(dy));
	}
}
