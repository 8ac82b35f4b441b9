/*
 * Runs a player's combat, skill and special-item state: the shrink-out before pooling, explosion
 * damage deferred until its item is gone, skill buffs and the speed, range and ammo values derived
 * from them, special items such as bomb balls, barrier, turret and teleport, per-weapon targeting
 * with auto-shoot, shrinking, and damage-over-time, zone and burn flags. Public methods mostly set
 * fields, and private Update methods advance them each frame with Time.deltaTime.
 * m_SpecialItemFunc is the shared switch: GetSpecialItem reads it to tear down the previous item,
 * and MaxSpeed and MaxBullet read it for bonuses. The static s_Seq lets a newer GetSpecialItem
 * call cancel an older one that is still waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.AI;

public partial class Player : MonoBehaviour
{
	/// <summary>
	/// m_LeaveTimer runs from 0 to 1 in SCALE seconds, because deltaTime / 0.125 adds 8 per second.
	/// The scale eases out cubically: at t = 0.5, 1 - 0.5^3 = 0.875 of the way to the thin, tall
	/// target. Nothing happens while the timer is at 1 or above, so the timer must be set below 1
	/// elsewhere to start the effect.
	/// </summary>
	private void UpdateLeaveEffect()
	{
		const float SCALE = 0.125f;

		if (m_LeaveTimer < 1f)
		{
			m_LeaveTimer += Time.deltaTime / SCALE;

			if (m_LeaveTimer >= 1f)
			{
				m_LeaveTimer = 1f;
				// The timer is clamped to 1 here, so the guard above fails on later frames and the
				// release happens once.
				PlayManager.Instance.ReleasePlayerPool(this);
			}
			else
			{
				transform.localScale = Vector3.Lerp(m_Scale, new Vector3(0.001f, 4f, 0.001f), 1f - Mathf.Pow(1f - m_LeaveTimer, 3f));
			}
		}
	}

	/// <summary>
	/// The explosion is stored, not applied. Only one is kept, so a later call overwrites a pending
	/// one before it lands.
	/// </summary>
	public void WaitExplosionItem(int itemid, int targethp, int damage, Vector3 pos, int attackerid, bool myself, int targetshield)
	{
		ExplosionInfo info = new ExplosionInfo();
		info.itemid = itemid;
		info.damage = damage;
		info.targethp = targethp;
		info.attackerid = attackerid;
		info.pos = pos;
		info.myself = myself;
		info.targetshield = targetshield;

		m_ExplosionInfo = info;
	}

	/// <summary>
	/// Damage is held until the explosion item is missing or dead, so it lands after the blast.
	/// Clearing m_ExplosionInfo afterwards keeps it from being applied twice.
	/// </summary>
	private void UpdateExplosionItem()
	{
		if (m_ExplosionInfo == null)
			return;

		ExplosionItem item = PlayManager.Instance.FindExplosionItem(m_ExplosionInfo.itemid);

		if (item == null || (item != null && item.IsDead()))
		{
			UpdateExplosionDamage(m_ExplosionInfo);
			m_ExplosionInfo = null;
		}
	}

	public void UpdateExplosionDamage(ExplosionInfo info)
	{
		if (IsDead())
			return;

		// Local prediction uses integer division: m_Hp 30 with damage 100 gives 30 - 10 = 20.
		int hp = m_Hp - info.damage / 10;
		int target_hp = info.targethp;
		int result_hp = hp;

		// The prediction is kept unless it or the given targethp is below 1, and then targethp
		// wins. So m_Hp 5 with damage 100 predicts -5, and the result becomes targethp.
		if (target_hp < 1 || result_hp < 1)
			result_hp = target_hp;

		// HpLow receives the old and new values, so it must run before m_Hp is overwritten.
		HpLow(m_Hp, result_hp);

		m_Hp = result_hp;

		int damage = 0;
		if (info.targetshield < (int)m_Shield)
		{
			// Lost shield points count 10 each in the shown number: a shield going from 3 to 1
			// adds 20 to info.damage.
			damage = ((int)m_Shield - info.targetshield) * 10;

			m_Shield = info.targetshield;
			// Taking shield damage restarts the shield recovery delay.
			m_ShieldRecoverTimer = s_ShieldRecoverDelay;

			if (m_HUD != null)
				m_HUD.SetShield((int)m_Shield, (int)m_MaxShield);
		}

		PlayManager.Instance.CreateDisplayNumber(transform.position, info.damage + damage, 0, false, false);

		m_DistanceFade.SplashEffect();

		m_HitTimer = 0.25f;

		// The player is pushed away from the blast point at four times the normal slide distance.
		// If the blast point equals the player's position, normalized is zero and there is no
		// push.
		Vector3 normal = (info.pos - transform.position).normalized;
		Move(-normal * m_DamageSlideDistance * 4f, 3);

		if (m_HUD != null)
			m_HUD.SetHp(m_Hp, m_MaxHp);

		if (m_Hp <= 0)
		{
			m_ExplosionDead = true;
			// A self-kill leaves no shooter and uses the "text_kill_boom" text. Otherwise the
			// attacker is looked up by id.
			m_Shootter = info.attackerid == m_Id ? null : PlayManager.Instance.FindPlayer(info.attackerid);

			m_Killedby = info.attackerid == m_Id ? StringUtil.GetIngameText("text_kill_boom") : StringUtil.ToStringValueIngameText("text_kill_normal", PlayManager.Instance.FindNickname(info.attackerid));

			// A kill is counted only when the myself flag is set and the attacker is someone else.
			// The stored kill count goes up by one.
			if (info.myself && info.attackerid != m_Id)
				PlayManager.Instance.UpdateKill(GameManager.Instance.m_MyAssetData.GetInt(AssetType.kill) + 1);

			SetWalkState(WalkState.Dead);
		}
		else
		{
			m_Shootter = null;
		}
	}

	/// <summary>
	/// Only the model at index skin is activated. An index outside m_Models hides every model.
	/// </summary>
	public void UpgradeSkin(int skin, bool effect)
	{
		m_Skin = skin;

		for (int i = 0; i < m_Models.Length; ++i)
		{
			if (i == skin)
				m_Models[i].SetActive(true);
			else
				m_Models[i].SetActive(false);
		}

		if (effect)
		{
			// The sound plays only for a non-puppet player, and the visual effect only when
			// distance fade allows effects.
			if (!m_Puppet)
				PlaySound("snd_stage_levelup", true);

			if (m_DistanceFade.IsEffectVisible())
				EffectManager.Instance.Create(EffectType.levelup, transform.position, Quaternion.identity, transform, null, false);
		}
	}

	public void UpgradeParts(int type)
	{
		// Only refreshes the HUD, and only for a non-puppet player that has one.
		if (!m_Puppet && m_HUD != null)
			m_HUD.UpgradeParts();
	}

	/// <summary>
	/// The getter hands out the live list. The setter copies the elements into the same list
	/// instance, so references held elsewhere stay valid.
	/// </summary>
	public List<int> SingleSkill
	{
		get
		{
			return m_SingleSkill;
		}

		set
		{
			m_SingleSkill.Clear();

			for (int i = 0; i < value.Count; ++i)
				m_SingleSkill.Add(value[i]);
		}
	}

	/// <summary>
	/// Most cases add value to a buff field, so repeated skills stack. In single play each skill id
	/// is appended to m_SingleSkill, duplicates included. ATTACKUP and ARMOR go into the stored
	/// asset data only for a non-puppet player.
	/// </summary>
	public void GetSkillResult(int skillid, int type, float value, float time)
	{
		if (!m_Puppet)
			GameMain.Instance.m_SceneIngame.GetUpgrade(skillid, (_SKILLFUNC)type, (int)value);

		if (GameManager.Instance.IsSingleplay())
		{
			m_SingleSkill.Add(skillid);
		}

		switch ((_SKILLFUNC)type)
		{
		case _SKILLFUNC.RELOADTIMESPEEDUP:
			m_BuffReloadSpeed += value;
			break;
		case _SKILLFUNC.ATTACKUP:
			if (!m_Puppet)
				GameManager.Instance.m_MyAssetData.AddInt(AssetType.bonus_atk, (int)value);
			break;
		case _SKILLFUNC.ARMOR:
			if (!m_Puppet)
				GameManager.Instance.m_MyAssetData.AddInt(AssetType.bonus_def, (int)value);
			break;
		case _SKILLFUNC.HP_MAX:
			m_MaxHp += (int)value;
			m_HUD.UpdateExtra(m_MaxHp);
			m_HUD.SetHp(m_Hp, m_MaxHp);
			break;
		case _SKILLFUNC.RANGE:
			// Range is a percent added to a multiplier: a value of 20 adds 0.2 to
			// m_BuffAttackDistance.
			m_BuffAttackDistance += value / 100f;
			break;

		case _SKILLFUNC.SPEED:
			m_BuffSpeed += value;
			break;

		case _SKILLFUNC.MAGNETIC:
			// The magnet buff replaces its timer instead of adding to it.
			m_BuffMagneticTimer = time ;
			break;

		case _SKILLFUNC.DASH_UP:
			m_BuffFlyTime += value;
			break;

		case _SKILLFUNC.SHIELD:
			// The shield skill raises current and maximum shield together.
			m_Shield += value;
			m_MaxShield += value;

			if (m_HUD != null)
				m_HUD.SetShield((int)m_Shield, (int)m_MaxShield);
			break;

		case _SKILLFUNC.SHIELD_SPEEDUP:
			m_BuffShieldSpeedUp += value;
			break;
		}
	}

	float GetReloadSpeedUp()
	{
		float value = 9999;

		return value;
	}

	float BuffShieldSpeedUp
	{
		get
		{
			// Converts a percent bonus into a multiplier: 25 gives 1.25.
			return (100 + m_BuffShieldSpeedUp) / 100f;
		}
	}

	float MaxSpeed
	{
		get
		{
			// The base speed of 8 is scaled by robot speed relative to 70 and by percent buffs.
			// With speed 70, m_BuffSpeed 10 and a SPEED special item of 20, the result is 8 × 1 ×
			// 1.3 = 10.4.
			float speed = 8f * (m_RobotData.speed / 70f) * ((100f + m_BuffSpeed + (m_SpecialItemFunc == _SKILLFUNC.SPEED ? m_SpecialItemValue : 0f)) / 100f);

			if (m_Reduction)
				speed *= s_ReduceScale;

			return speed;
		}
	}

	public float AttackDistance
	{
		get
		{
			// The table range is multiplied by the accumulated range multiplier from RANGE skills.
			return m_RobotData.attackdistance * m_BuffAttackDistance;
		}
	}

	public int MaxBullet
	{
		get
		{
			// An INCREASEAMMO item adds its value as a percent, and the result is truncated:
			// maxbullet 30 with value 50 gives 45.
			float bullet = (100f + (m_SpecialItemFunc == _SKILLFUNC.INCREASEAMMO ? m_SpecialItemValue : 0f)) / 100f;
			return (int)(m_RobotData.maxbullet * bullet);
		}
	}

	/// <summary>
	/// The checks below still see the previous item in m_SpecialItemFunc, so each one undoes that
	/// item's bomb balls, barrier, turret, ammo display or teleport zoom before the new item is
	/// set.
	/// </summary>
	public IEnumerator GetSpecialItem(int skill_id, int func_id, float func_value, int lifetime, int barrier_state, bool continueitem, int bombball_count)
	{
		if (m_SpecialItemFunc == _SKILLFUNC.BOMEBALL)
			ClearBombBall(true);

		if (m_SpecialItemFunc == _SKILLFUNC.BARRIER && m_Barrier != null)
			m_Barrier.SetState(0);

		if (m_SpecialItemFunc == _SKILLFUNC.TURRET)
			SetTurretState(TurretState.DEAD);

		if (m_SpecialItemFunc == _SKILLFUNC.INCREASEAMMO)
		{
			m_Bullet = m_Bullet >= MaxBullet ? MaxBullet : m_Bullet;

			if (!m_Puppet && m_HUD != null)
				m_HUD.SetBullet(m_Bullet, MaxBullet);
		}

		if (m_SpecialItemFunc == _SKILLFUNC.TELEPORT)
		{
			if (m_DistanceFade.IsEffectVisible() && m_TeleportEffect != null)
				EffectManager.Instance.DeactiveEffect(m_TeleportEffect);

			if (!m_Puppet)
				PlayManager.Instance.m_FovAnimation.BeginZoomOut();
		}

		if (!m_Puppet)
		{
			// For a non-puppet player, m_SpecialItemFunc becomes NONE during the 0.9 s wait, so
			// MaxSpeed and MaxBullet drop the old bonus. Puppets skip the wait and keep the old
			// function until it is overwritten below.
			ClearSpecialItem();
			GameMain.Instance.m_SceneIngame.SetSpecialItem(skill_id, lifetime, continueitem);
			s_Seq++;
			int seq = s_Seq;

			yield return new WaitForSeconds(0.9f);

			// A newer call raised s_Seq during the wait, so this one abandons and the newer call
			// applies its item.
			if (seq != s_Seq)
				yield break;
		}

		m_SpecialItemFunc = (_SKILLFUNC)func_id;
		m_SpecialItemValue = func_value;
		m_SpecialId = skill_id;
		// The total lifetime comes from the skill table, while the remaining timer comes from the
		// lifetime argument, so a continued item can resume partway through.
		m_SpecialItemLifeTime = TableManager.Instance.GetSkill(skill_id).lifetime;
		m_SpecialItemTimer = lifetime;
		m_StealthAttack = false;

		if (m_SpecialItemEffect != null)
		{
			EffectManager.Instance.DeactiveEffect(m_SpecialItemEffect);
			m_SpecialItemEffect = null;
		}

		if (m_DistanceFade.IsEffectVisible())
			m_SpecialItemEffect = EffectManager.Instance.Create(EffectType.fx_specialitem_loop, transform.position, Quaternion.Euler(0f, 0f, 0f), null, IsMegabot() ? m_Bip : transform, false, true);

		switch ((_SKILLFUNC)func_id)
		{
		case _SKILLFUNC.INCREASEAMMO:
			if (!m_Puppet && m_HUD != null)
				m_HUD.SetBullet(m_Bullet, MaxBullet);
			break;

		case _SKILLFUNC.BARRIER:
			if (barrier_state != 0 && m_Barrier != null)
			{
				m_Barrier.Hide(false);
				m_Barrier.SetState(barrier_state);

				PlaySound("snd_specialitem_barrier_appear");
			}
			break;

		case _SKILLFUNC.BOMEBALL:
			for (int i = 0; i < bombball_count; ++i)
			{
				int temp = i;
				// Ball 0 follows the player, ball 1 follows ball 0, and each later ball follows
				// ball 1. This relies on the loop creating the earlier slots first.
				GameObject bombDest = i == 0 ? gameObject : i == 1 ? m_BombBalls[0].gameObject : m_BombBalls[1].gameObject;
				m_BombBalls[i] = PlayManager.Instance.CreateBombBall(temp, this, bombDest, continueitem);
			}
			break;

		case _SKILLFUNC.TURRET:
			// A continued item starts the turret in INIT and a new one in READY. The turret stats
			// come from robot table entry 100.
			SetTurretState(continueitem ? TurretState.INIT : TurretState.READY);
			m_TurretShootTime = TableManager.Instance.GetRobot(100).shoottime;
			m_TurretShootDistance = TableManager.Instance.GetRobot(100).attackdistance;
			m_TurretShootAngle = TableManager.Instance.GetRobot(100).attackangle;
			break;

		case _SKILLFUNC.DRONE_TYPE:
		case _SKILLFUNC.DRONE:
			if (!m_Puppet)
				PlaySound("snd_skill_drone", true);
			break;

		case _SKILLFUNC.STEALTH:
			PlayManager.Instance.HideDroneEffect(m_Id, true);
			break;

		case _SKILLFUNC.TELEPORT:
			if (m_DistanceFade.IsEffectVisible())
			{
				m_TeleportEffectTimer = 1f;
				m_TeleportEffect = EffectManager.Instance.Create(EffectType.fx_teleport_start, transform.position, Quaternion.Euler(90f * 3f, 0f, 0f), null, transform);
			}

			if (!m_Puppet)
			{
				PlayManager.Instance.m_FovAnimation.enabled = true;
				PlaySound("snd_specialitem_teleport_start", true);
			}
			break;
		}
	}

	/// <summary>
	/// Fires only when global auto-shot is on, the player is not already shooting or reloading, and
	/// the weapon is not cannon or sniper. The target must be held for more than 0.5 s and be a
	/// robot. Firing does not reset the timer, so it keeps firing whenever the shoot state allows.
	/// </summary>
	void AutoShot(bool target, bool targetisbot)
	{
		if (!PlayManager.Instance.m_AutoShot)
			return;

		if (m_ShootState == ShootState.Shoot || m_ShootState == ShootState.Reload)
			return;

		if (m_RobotData._weapon_type == WeaponType.cannon ||
		    m_RobotData._weapon_type == WeaponType.sniper)
			return;

		if (target)
		{
			m_TargetingTimer += Time.deltaTime;

			if (m_TargetingTimer > 0.5f && targetisbot)
				Shoot();
		}
		else
			m_TargetingTimer = 0f;
	}

	/// <summary>
	/// Runs only for a living, non-puppet player. Each weapon type places its reticle and picks
	/// targets. Stealthed targets with hp above 0 are dropped before auto-shoot decides.
	/// </summary>
	void UpdateTargeting()
	{
		if (m_Puppet)
			return;

		if (IsDead())
		{
			return;
		}

		if (m_RobotData._weapon_type == WeaponType.vulcan)
		{
			// The matrix rotates only about Y by AttackDirectionX, so MultiplyPoint gives the
			// reticle point AttackDistance ahead in the aim direction.
			Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, AttackDirectionX, 0f), Vector3.one);
			Vector3 pos = transform.position + matrix.MultiplyPoint(AttackDistance * Vector3.forward);
			PlayManager.Instance.m_DisplayTarget.SetPosition(m_RobotData._weapon_type, pos);

			Vector3 dir = matrix.MultiplyVector(Vector3.forward);
			Target target = PlayManager.Instance.FindTarget(gameObject, transform.position, dir, m_RobotData.attackangle, AttackDistance, InBunker());

			if (target != null && target.m_Player != null && target.m_Player.Hp > 0 && target.m_Player.IsStealth())	// 스텔스 상태면
				target = null;

			PlayManager.Instance.m_DisplayTarget.SetTarget(m_RobotData._weapon_type, target != null ? target.gameObject.transform : null);
			PlayManager.Instance.m_DisplayTarget.SetActive(m_RobotData._weapon_type, m_ShootState == ShootState.Reload ? false : true);

			AutoShot(target != null ? true : false, target != null && target.Type() == _CHARACTERTYPE.Robot ? true : false);
		}
		else if (m_RobotData._weapon_type == WeaponType.shotgun)
		{
			Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, AttackDirectionX, 0f), Vector3.one);
			Vector3 pos = transform.position + matrix.MultiplyPoint(AttackDistance * Vector3.forward);
			PlayManager.Instance.m_DisplayTarget.SetPosition(m_RobotData._weapon_type, pos);

			Vector3 forward = matrix.MultiplyVector(Vector3.forward);
			Vector3 right = matrix.MultiplyVector(Vector3.right);
			// The shotgun casts MaxBullet random rays, spread sideways at the far end by up to
			// tan(attackangle) × distance, plus a small vertical jitter. An angle of 15° at
			// distance 10 gives ±2.68. The rays are random each frame, so the chosen target can
			// change from frame to frame.
			Vector3 muzzle = m_Muzzle.position + forward * AttackDistance + Vector3.up * Random.Range(-0.5f, 0.5f);
			int[] points = new int[MaxBullet];

			float rad = m_RobotData.attackangle * Mathf.PI / 180f;
			float dir = Mathf.Tan(rad) * AttackDistance;
			List<Target> targetlist = new List<Target>();

			for (int i = 0; i < MaxBullet; ++i)
			{
				Vector3 p = muzzle + right * Random.Range(-dir, dir);

				Target target = PlayManager.Instance.FindTarget(gameObject, transform.position, (p - transform.position).normalized, m_RobotData.attackangle, AttackDistance, InBunker());

				if (target != null && target.m_Player != null && target.m_Player.Hp > 0 && target.m_Player.IsStealth())	// 스텔스 상태면
					target = null;

				if (target != null)
					targetlist.Add(target);
			}

			// The reticle locks onto the first ray that hit anything, while auto-shoot looks for
			// any robot among all hits.
			PlayManager.Instance.m_DisplayTarget.SetTarget(m_RobotData._weapon_type, targetlist.Count > 0 ? targetlist[0].gameObject.transform : null);
			PlayManager.Instance.m_DisplayTarget.SetActive(m_RobotData._weapon_type, m_ShootState == ShootState.Reload ? false : true);

			bool isbot = false;

			for (int i = 0; i < targetlist.Count; ++i)
			{
				if (targetlist[i].Type() == _CHARACTERTYPE.Robot)
				{
					isbot = true;
					break;
				}
			}

			AutoShot(targetlist.Count > 0 ? true : false, isbot);
		}
		else if (m_RobotData._weapon_type == WeaponType.missile)
		{
			MissileTargeting();
		}
		else if (m_RobotData._weapon_type == WeaponType.cannon)
		{
			// The cannon reticle is measured from the muzzle and is always shown. No auto-shoot
			// call is made, since AutoShot rejects cannons anyway.
			float distance = AttackDistance;
			Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, AttackDirectionX, 0f), Vector3.one);
			Vector3 pos = m_Muzzle.position + matrix.MultiplyPoint(distance * Vector3.forward);
			PlayManager.Instance.m_DisplayTarget.SetPosition(m_RobotData._weapon_type, pos);

			bool active = true;

			PlayManager.Instance.m_DisplayTarget.SetActive(m_RobotData._weapon_type, active);
		}
		else if (m_RobotData._weapon_type == WeaponType.flame)
		{
			PlayManager.Instance.m_DisplayTarget.SetActive(m_RobotData._weapon_type, m_ShootState == ShootState.Reload ? false : true);

			Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, AttackDirectionX, 0f), Vector3.one);
			Vector3 pos = transform.position + matrix.MultiplyPoint(AttackDistance * Vector3.forward);
			Vector3 dir = matrix.MultiplyVector(Vector3.forward);
			PlayManager.Instance.m_DisplayTarget.SetPosition(m_RobotData._weapon_type, transform.position);
			PlayManager.Instance.m_DisplayTarget.SetRotation(m_RobotData._weapon_type, AttackDirectionX);
			List<Target> list = new List<Target>();

			// During reload no targets are gathered, so FlameTarget receives an empty array.
			if (m_ShootState == ShootState.Reload)
			{
			}
			else
			{
				float range = AttackDistance;

				Target[] targets = PlayManager.Instance.FindAllTarget(gameObject, m_Muzzle.position, dir, m_RobotData.attackangle, range, InBunker());

				for (int i = 0; i < targets.Length; ++i)
				{
					if (targets[i] != null && targets[i].m_Player != null && targets[i].m_Player.Hp > 0 && targets[i].m_Player.IsStealth())	// 스텔스 상태면
						targets[i] = null;

					if (targets[i] != null)
						list.Add(targets[i]);
				}
			}

			PlayManager.Instance.m_DisplayTarget.FlameTarget(list.ToArray());

			bool isbot = false;

			for (int i = 0; i < list.Count; ++i)
			{
				if (list[i].Type() == _CHARACTERTYPE.Robot)
				{
					isbot = true;
					break;
				}
			}

			AutoShot(list.Count > 0 ? true : false, isbot);
		}
	}

	/// <summary>
	/// Both lookups compare references in a linear scan of m_LockList.
	/// </summary>
	bool ContainLockList(Target target)
	{
		for (int i = 0; i < m_LockList.Count; ++i)
		{
			if (m_LockList[i].target == target)
				return true;
		}

		return false;
	}

	LockOn FindLockOn(Target target)
	{
		for (int i = 0; i < m_LockList.Count; ++i)
		{
			if (m_LockList[i].target == target)
				return m_LockList[i];
		}

		return null;
	}

	/// <summary>
	/// m_TargetTimer works in phases: from 0 to 1 it aims over s_MissileTargetAimTime seconds, from
	/// 1 to 2 it holds the lock over s_MissileTargetClearDelay seconds, and at 2 the lock is
	/// released. The targets are searched around the reticle tip and a point s_MissileRange × 1.1
	/// nearer.
	/// </summary>
	void MissileTargeting()
	{
		const float MISSILE_SCALE = 1.1f;

		Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, AttackDirectionX, 0f), Vector3.one);
		Vector3 pos = transform.position + matrix.MultiplyPoint(AttackDistance * Vector3.forward);
		Vector3 lockPos = transform.position + matrix.MultiplyPoint((AttackDistance - s_MissileRange * MISSILE_SCALE) * Vector3.forward);
		Vector3 dir = matrix.MultiplyVector(Vector3.forward);

		Vector3[] points = new Vector3[] { pos, lockPos };
		Target[] targets = PlayManager.Instance.FindMissileTarget(gameObject, points, s_MissileRange);

		TargetMissile missile = PlayManager.Instance.m_TargetMissile;

		if (m_ShootState == ShootState.Reload)
		{
			// During reload the missile widget stays visible only while a target is still held.
			if (m_LastTarget == null)
				missile.Hide(true);
		}
		else
		{
			missile.Hide(false);
		}

		// Once locked, no new target is chosen until the lock phase ends, even if a better one
		// appears.
		if (m_LastTarget != null && m_TargetTimer >= 1f)
		{
			m_TargetTimer += Time.deltaTime / s_MissileTargetClearDelay;

			if (m_TargetTimer >= 2f)
			{
				m_LastTarget = null;
			}
		}
		else
		{
			if (targets.Length == 0)
			{
				m_LastTarget = null;
			}
			else
			{
				Target last = BestTarget(targets);

				// Switching to a different best target restarts aiming from zero.
				if (last != m_LastTarget)
				{
					m_LastTarget = last;
					m_TargetTimer = 0f;
				}

				// With an aim time of 0.5 s the timer gains 2 per second, so it reaches 1 and
				// locks after 0.5 s.
				m_TargetTimer += Time.deltaTime / s_MissileTargetAimTime;
			}
		}

		if (m_LastTarget != null)
		{
			if (m_TargetTimer < 1f)
			{
				missile.UpdateLockWait(pos, m_LastTarget.transform.position);
				missile.UpdateDuring(m_TargetTimer);
			}
			else if (m_TargetTimer < 2f)
			{
				// The lock drops if the target dies or the widget reports it can no longer hold
				// the position.
				if (m_LastTarget.IsDead() || !missile.UpdateLockOn(m_LastTarget.transform.position))
					m_LastTarget = null;
				else
					missile.LockGauge(m_TargetTimer - 1f);
			}
		}
		else
		{
			missile.UpdateWait(pos);
		}
	}
	/// <summary>
	/// Calling this a second time does nothing. A ray starts 1 unit above the player and goes 1.25
	/// down on the Level layer. It keeps the environment only if it is a HOLE, and otherwise leaves
	/// m_LevelEnvironment null.
	/// </summary>
	public void HoleDead()
	{
		if (m_WalkState == WalkState.Hole_Dead)
			return;

		m_LevelEnvironment = null;

		RaycastHit hit;

		if (Physics.Raycast(transform.position + Vector3.up * 1f, Vector3.down, out hit, 1.25f, 1 << LayerMask.NameToLayer("Level")))
		{
			LevelEnvironment env = hit.collider.gameObject.GetComponent<LevelEnvironment>();

			if (env != null)
			{
				if (env.m_Type == EnvironmentType.HOLE)
				{
					m_LevelEnvironment = env;
				}
			}
		}

		SetWalkState(WalkState.Hole_Dead);
	}

	public void SetDecay()
	{
		SetWalkState(WalkState.Decay);
	}

	public void SetSplash()
	{
		m_DistanceFade.SplashEffect();
	}

	/// <summary>
	/// The call is ignored unless the barrier is the active item. State 0 ends the item and hides
	/// its UI, and any other state only updates the barrier.
	/// </summary>
	public void UpdateBarrierState(int state)
	{
		if (m_SpecialItemFunc == _SKILLFUNC.BARRIER && m_Barrier != null)
		{
			if (state == 0)
			{
				m_SpecialItemFunc = _SKILLFUNC.NONE;

				if (!m_Puppet)
					GameMain.Instance.m_SceneIngame.SetActiveSpecialItem(false);
			}

			m_Barrier.SetState(state);
		}
	}

	/// <summary>
	/// Resets the item fields, effects, camera zoom and UI. Bomb balls, barrier and turret are not
	/// touched here; GetSpecialItem tears those down.
	/// </summary>
	public void ClearSpecialItem()
	{
		m_SpecialItemFunc = _SKILLFUNC.NONE;
		m_SpecialItemTimer = 0f;
		m_SpecialItemValue = 0f;
		m_StealthAttack = false;
		m_BombBallTarget = null;
		m_SpecialId = -1;

		if (m_TeleportEffect != null)
			EffectManager.Instance.DeactiveEffect(m_TeleportEffect);

		if (!m_Puppet && PlayManager.Instance.m_FovAnimation)
			PlayManager.Instance.m_FovAnimation.BeginZoomOut();

		if (!m_Puppet)
			GameMain.Instance.m_SceneIngame.SetActiveSpecialItem(false);

		if (m_SpecialItemEffect != null)
		{
			EffectManager.Instance.DeactiveEffect(m_SpecialItemEffect);
			m_SpecialItemEffect = null;
		}
	}

	public void StartTeleport(float pos_x, float pos_y)
	{
		ClearSpecialItem();

		Vector3 to = transform.position;
		// pos_y is used as world z. Height is set to 0 and then corrected by GetSafePosition.
		to.x = pos_x; to.y = 0; to.z = pos_y;

		transform.position = PlayManager.Instance.GetSafePosition(to);
		// Warp moves the NavMeshAgent to the new spot directly, so it does not walk back toward
		// its old position.
		m_NavMeshAgent.Warp(transform.position);

		if (m_DistanceFade.IsEffectVisible())
		{
			EffectManager.Instance.DeactiveEffect(m_TeleportEffect);
			EffectManager.Instance.Create(EffectType.fx_teleport_end, transform.position, Quaternion.Euler(90f * 3f, 0f, 0f), null, transform);
		}

		if (m_SpecialItemEffect != null)
		{
			EffectManager.Instance.DeactiveEffect(m_SpecialItemEffect);
			m_SpecialItemEffect = null;
		}

		if (!m_Puppet)
			PlayManager.Instance.m_FovAnimation.BeginZoomOut();

		SoundManager.Instance.SetPlayerPosition(transform.position);
		PlaySound("snd_specialitem_teleport_end", true);
	}

	public void SetBombBallTarget(int ball_index, float pos_x, float pos_z, Player target, int bulletid)
	{
		// An empty slot is ignored.
		if (m_BombBalls[ball_index] != null)
		{
			m_BombBalls[ball_index].SetTarget(pos_x, pos_z, target, bulletid);
		}
	}

	public void ClearBombBall(bool bomb)
	{
		for (int i = 0; i < m_BombBalls.Length; ++i)
		{
			if (m_BombBalls[i] != null)
			{
				// Each ball is detonated with the given flag, and its slot is cleared.
				m_BombBalls[i].Bomb(false, bomb);
				m_BombBalls[i] = null;
			}
		}
	}

	public void BombBallBomb(int ball_index)
	{
		if (m_BombBalls[ball_index] != null)
		{
			m_BombBalls[ball_index].Bomb(true, true);
			m_BombBalls[ball_index] = null;

			// Detonating a ball activates the ball before it in the chain.
			NextAttackOn(ball_index);
		}
	}

	public void NextAttackOn(int ball_index)
	{
		int temp = ball_index - 1;

		// Ball 0 has no predecessor, so nothing is activated.
		if (temp < 0)
			return;

		m_BombBalls[temp].SetAttackOn();
	}

	public void SetReduction(int time, bool ani)
	{
		// With ani set, UpdateReduction animates the shrink over 0.5 s. Without it, the scale
		// snaps at once.
		if (ani)
		{
			m_ReductionScaleTimer = 1f;
		}
		else
		{
			transform.localScale = m_Scale * s_ReduceScale;
		}

		m_Reduction = true;
		// time counts down in seconds in UpdateReduction.
		m_ReductionTime = time;

		if (!m_Puppet)
			PlayManager.Instance.m_PlayerControl.CameraChange();

		PlaySound("snd_hit_reduction", true);
	}

	void UpdateReduction()
	{
		if (m_ReductionScaleTimer > 0f)
		{
			const float SCALE = 0.5f;

			m_ReductionScaleTimer -= Time.deltaTime / SCALE;

			if (m_ReductionScaleTimer <= 0f)
			{
				m_ReductionScaleTimer = 0f;
			}
			else
			{
				// m_Reduction sets the direction: it shrinks while reduced and grows back after
				// expiry, which sets m_Reduction false and the timer to 1. The timer falls from 1
				// to 0 over SCALE seconds, and the lerp uses 1 - timer.
				Vector3 from = m_Reduction ? m_Scale : m_Scale * s_ReduceScale;
				Vector3 to = m_Reduction ? m_Scale * s_ReduceScale : m_Scale;

				transform.localScale = Vector3.Lerp(from, to, 1f - m_ReductionScaleTimer);
			}
		}

		if (m_ReductionTime > 0f)
		{
			m_ReductionTime -= Time.deltaTime;

			if (m_ReductionTime <= 0f)
			{
				m_Reduction = false;
				m_ReductionScaleTimer = 1f;
				m_ReductionTime = 0f;

				if (!m_Puppet)
					PlayManager.Instance.m_PlayerControl.CameraChange();
			}
		}
	}

	public void DurationDamage(int state, int hp, int damage)
	{
		if (IsDead())
			return;

		// State 0 switches damage-over-time on, and any other value switches it off. Only state 1
		// also applies the given hp.
		m_DurationDamage = state == 0 ? true : false;
		m_DurationDamageTimer = 0f;
		m_DurationDamageValue = damage;

		if (state == 1)
		{
			m_Hp = hp;

			if (m_HUD != null)
				m_HUD.SetHp(m_Hp, m_MaxHp);

			if (m_Hp <= 0)
			{
				m_Shootter = null;
				SetWalkState(WalkState.Dead);
			}
		}
	}

	public void ZoneState(bool inzone)
	{
		// The zone state is sent only when it changes.
		if (m_InZone == inzone)
			return;

		m_InZone = inzone;

		GameManager.Instance.SendSurvivalZoneState(m_Id, inzone);
	}

	public void BurnState(int attackerid)
	{
		// Repeated attacker ids and the player's own id are ignored. An id of -1 sends a leaving
		// state, false.
		if (m_InLaserBurn == attackerid)
			return;

		if (attackerid == m_Id)
			return;

		m_InLaserBurn = attackerid;

		GameManager.Instance.SendLaserBurnState(m_Id, attackerid == -1 ? false : true, attackerid, _CHARACTERTYPE.Robot);
	}

	public void SelfDead()
	{
		// Sets the global self-death flag, stops the walk animation, hides the shadow blob on Low
		// or Medium quality, drops the drone and destroys the actor. The last argument is true
		// only in single play.
		GameManager.Instance.SelfDead = true;

		if (m_Animator.enabled)
			m_Animator.SetBool("walk", false);

		if (GameManager.Instance.m_Quality == Quality.Low || GameManager.Instance.m_Quality == Quality.Medium)
			SetActiveShadowblob(false);

		PlayManager.Instance.SetDroneFall(m_Id);
		PlayManager.Instance.DestroyActor(m_Id, true, GameManager.Instance.IsSingleplay() ? true : false);
	}

	void SetNavMeshAgent(bool enable)
	{
		if (m_NavMeshAgent == null)
			return;

		// m_NaviMeshAgent remembers the last enabled state, so the agent is toggled only when it
		// changes.
		if (m_NaviMeshAgent != enable)
		{
			m_NaviMeshAgent = enable;
			m_NavMeshAgent.enabled = enable;
		}
	}

	public void HitCameraEffect()
	{
		CameraEffect.Instance.Wave(m_HitSuccessWavePower, m_HitSuccessWaveTime, m_HitSuccessWaveSpeed, 1);
	}

	public void NavAgentStop()
	{
		// A disabled agent is left alone.
		if (!m_NavMeshAgent.enabled)
			return;

		m_NavMeshAgent.Stop();
	}
}
