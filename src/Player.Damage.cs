/*
 * Handles a robot's firing, incoming damage and a few movement and presentation helpers. ShootTest
 * aims along the yaw AttackDirectionX, clips the shot against walls, picks targets for the current
 * weapon and reports the result through the SendShootTest overloads. It also spawns the local
 * projectile with CreateBullet, which spends ammo through BulletConsume. ShootTestResult is a
 * second way into CreateBullet, and it is the only place here that spawns a sniper bullet or
 * starts the megabot laser. UpdateHp and UpdateHpRecovery apply new HP values, drive the low-HP
 * warning, show damage numbers, knock the robot back and switch it to the Dead walk state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;

public partial class Player : MonoBehaviour
{
	/// <summary>
	/// Fires one shot for the equipped weapon. count is passed through as the pellet count for the
	/// shotgun and as the ammo amount to spend for the other weapons. The muzzle point gets a
	/// random sideways jitter of up to 0.5 units, and its height is forced to 1.
	/// </summary>
	public void ShootTest(int count)
	{
		var pos = m_Muzzle.position + transform.right * UnityEngine.Random.Range(-0.5f, 0.5f);

		var mat = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, AttackDirectionX, 0), Vector3.one);
		var vDest = transform.position + mat.MultiplyPoint(AttackDistance * Vector3.forward);

		var vDir = mat.MultiplyVector (Vector3.forward);
		vDir.y = 0f;
		pos.y = 1.0f;

		var attack_distance = AttackDistance;

		Vector3 endpos = Vector3.zero;

		// The wall raycast starts sub units behind the muzzle and is lengthened by the same
		// amount, so a wall close to the muzzle is still found. The vulcan uses a longer
		// back-offset.
		var sub = (m_RobotData._weapon_type == WeaponType.vulcan) ? 1.75f : 0.5f;

		if (m_RobotData._weapon_type != WeaponType.shotgun && ShootRaycast (pos - vDir * sub, vDir, attack_distance + sub, ref endpos)) {
			// On a wall hit, the range shrinks to how far the hit point lies along the aim
			// direction from the robot, clamped at 0. The shotgun skips this and clips each pellet
			// on its own.
			attack_distance = Vector3.Dot (vDir, endpos - transform.position);
			if (attack_distance < 0f) {
				attack_distance = 0;
			}
		}
		else  {
			endpos = pos + vDir * attack_distance;
		}

		int fall = 3;
		if (m_RobotData._weapon_type == WeaponType.cannon) {
			fall = CannonBulletFall (attack_distance);
			// CannonBulletFall returns 0 or 1 when a hole sits under the first or second fall
			// distance. The range is then cut to that distance. A result of 2 or 3 keeps the
			// range.
			attack_distance = (fall == 2 || fall == 3) ? attack_distance : ((fall == 0) ? m_RobotData.bulletfalldistance01 : m_RobotData.bulletfalldistance02);
		}

		if (m_AIControl != null && m_AIControl.enabled) {
			// AI-controlled robots aim 2 units to their right of the true end point.
			endpos += transform.right * 2f;
		}

		switch (m_RobotData._weapon_type) {
		case WeaponType.vulcan:
			{
				Target target = PlayManager.Instance.FindTarget (gameObject, transform.position, vDir, m_RobotData.attackangle, attack_distance, InBunker ());

				if (target != null) {
					var dest = target.transform.position;
					var aa = transform.position;
					// Projects the target's position onto the line from the robot to endpos. For
					// example, robot at the origin, endpos (0,0,10) and target (2,0,4) give end
					// (0,0,4). The bullet then flies along the aim line and stops level with the
					// target.
					var end = aa + (endpos - aa) * (Vector3.Dot(dest - aa, endpos - aa) / Vector3.Dot(endpos - aa, endpos - aa));
					// The hit is reported by the target itself, with a hit count of 1.
					target.SendShootTest (this, end, 1, WeaponType.vulcan, 0, 0);
					CreateBullet (WeaponType.vulcan, end, target.transform, count, ShootTargetBarrier (target), 0, 0, vDir, false, null);
				}
				else {
					// A miss is reported with target id 0 and type None.
					SendShootTest (endpos, 0, 1, false, _CHARACTERTYPE.None, WeaponType.vulcan, 0, 0);
					CreateBullet (WeaponType.vulcan, endpos, null, count, false, 0, 0, vDir);
				}
			}
			break;
		case WeaponType.cannon:
			{
				Target target = PlayManager.Instance.FindTarget (gameObject, transform.position, vDir, m_RobotData.attackangle, attack_distance, InBunker ());

				var bulletid = AllocBulletId ();
				if (target != null) {
					var dest = target.transform.position;
					var aa = transform.position;
					var end = aa + (endpos - aa) * (Vector3.Dot(dest - aa, endpos - aa) / Vector3.Dot(endpos - aa, endpos - aa));

					var em = (target.transform.position - transform.position).magnitude;
					// A cannon only counts a found target as hit when it is nearer than both the
					// second fall distance and the clipped range. Otherwise the shot is treated as
					// a miss.
					if (em < m_RobotData.bulletfalldistance02 && em < attack_distance) {
						target.SendShootTest (this, target.transform.position, 1, WeaponType.cannon, fall, bulletid);
						CreateBullet (m_RobotData._weapon_type, end, target.transform, count, false, fall, bulletid, vDir, false, target);
					}
					else {
						SendShootTest (endpos, 0, 1, false, _CHARACTERTYPE.None, WeaponType.cannon, fall, bulletid);
						CreateBullet (WeaponType.cannon, endpos, null, count, false, fall, bulletid, vDir);
					}
				}
				else {
					SendShootTest (endpos, 0, 1, false, _CHARACTERTYPE.None, WeaponType.cannon, fall, bulletid);
					CreateBullet (WeaponType.cannon, endpos, null, count, false, fall, bulletid, vDir, false, target);
				}
			}
			break;
		case WeaponType.flame:
			{
				SendShootTest (endpos, 0, 1, false, _CHARACTERTYPE.None, WeaponType.flame, 0, 0);
				CreateBullet (WeaponType.flame, endpos, null, count, false, 0, 0, vDir, false, null);
			}
			break;
		case WeaponType.shotgun:
			{
				var targetids = new int[count];

				// diff is the sideways half-width of the spread at full AttackDistance,
				// tan(attackangle) times the range.
				var angle = m_RobotData.attackangle * 3.141592f / 180f;
				var diff = Mathf.Tan (angle) * AttackDistance;
				var pos2 = transform.position - vDir * sub;

				var len = AttackDistance;
				var vRight = mat.MultiplyVector (Vector3.right);

				List<Target> targetlist = new List<Target> ();
				for (int i = 0; i < count; i++) {
					// Spreads pellets evenly from -diff to +diff, each jittered by up to half a
					// slot. With count 5 and diff 4, the unjittered slots are -4, -2, 0, 2 and 4.
					var d = -diff + (diff * 2) * (i + UnityEngine.Random.Range (-0.5f, 0.5f)) / (count - 1); 
					var dest = pos2 + vDir * len + vRight * d;
					dest.y = pos2.y;
					var dir = (dest - pos2).normalized;

					// A pellet that hits a wall is shortened to the wall. attack_distance is
					// reset to full range for each pellet.
					attack_distance = len;
					if (ShootRaycast (pos2, dir, len, ref endpos)) {
						attack_distance = (endpos - pos2).magnitude;
						dest = endpos;
					}

					// Each pellet searches a narrow cone, 2*attackangle/count wide, along its own
					// direction and up to its clipped length.
					var target = PlayManager.Instance.FindTarget (gameObject, pos2, (dest - pos2).normalized, 2 * m_RobotData.attackangle / count, attack_distance, InBunker ());
					if (target != null) {
						targetlist.Add (target);
					}
				}

				// Collapses the per-pellet hits into one entry per distinct target, counting how
				// many pellets struck each one.
				if (targetlist.Count > 0) {
					List<HitInfo> hitlist = new List<HitInfo> ();
					for (int i = 0; i < targetlist.Count; i++) {
						var add_check = true;
						for (int j = 0; j < hitlist.Count; j++) {
							if (hitlist [j].target == targetlist [i]) {
								add_check = false;
								break;
							}
						}
						if (add_check) {
							hitlist.Add (new HitInfo (targetlist [i], 0));
						}
					}

					for (int i = 0; i < hitlist.Count; i++) {
						var hitcount = 0;
						for (int j = 0; j < targetlist.Count; j++) {
							if (hitlist [i].target == targetlist [j]) {
								hitcount++;
							}
						}
						hitlist [i].hitcount = hitcount;
					}

					// A single target reports its own hit count. With several targets, the two
					// with the most pellets go out in one array message, ordered highest count
					// first.
					if (hitlist.Count == 1) {
						hitlist [0].target.SendShootTest (this, endpos, hitlist [0].hitcount, WeaponType.shotgun, 0, 0);
					} else {
						hitlist.Sort((HitInfo a, HitInfo b) => 
							{
								if (a.hitcount > b.hitcount) {
									return -1;
								} else if (a.hitcount < b.hitcount) {
									return 1;
								}
								return 0;
							}
						);
							
						List<int> hittargetids = new List<int> ();
						List<int> hitcount = new List<int> ();
						List<_CHARACTERTYPE> hitcharatype = new List<_CHARACTERTYPE> ();
						for (int i = 0; i < hitlist.Count && i < 2; i++) {
							hittargetids.Add (hitlist [i].target.Id ());
							hitcharatype.Add (hitlist [i].target.Type ());
							hitcount.Add (hitlist [i].hitcount);
						}
						SendShootTest (endpos, hittargetids.ToArray (), hitcharatype.ToArray (), hitcount.ToArray (), WeaponType.shotgun, 0);
					}
				}

				// One shotgun visual is spawned, whether or not anything was hit.
				CreateBullet (WeaponType.shotgun, endpos, null, count, false, 0, 0, vDir);
			}
			break;
		case WeaponType.missile:
			{
				var bulletid = AllocBulletId ();

				Target target = null;
				var lockon = false;

				// A fresh target search happens when there is no last target, or, for a non-puppet
				// robot, while m_TargetTimer is below 1. Otherwise the missile locks onto
				// m_LastTarget and lockon is set.
				if ((!m_Puppet && (m_LastTarget == null || m_TargetTimer < 1.0f)) || (m_Puppet && m_LastTarget == null)) {
					// A non-puppet robot searches a cone one eighth as wide, so attackangle 40
					// gives 5. Robot targets found this way are dropped.
					var ex = (m_Puppet) ? m_RobotData.attackangle : (m_RobotData.attackangle / 8f);
					target = PlayManager.Instance.FindTarget (gameObject, transform.position, vDir, ex, attack_distance, InBunker ());

					if(!m_Puppet && target != null && target.Type() == _CHARACTERTYPE.Robot) {
						target = null;
					}
				}
				else {
					target = m_LastTarget;
					lockon = true;
				}

				if (target != null) {
					var dest = target.transform.position;
					var aa = transform.position;
					var end = aa + (endpos - aa) * (Vector3.Dot(dest - aa, endpos - aa) / Vector3.Dot(endpos - aa, endpos - aa));

					target.SendShootTest (this, end, 1, WeaponType.missile, 0, bulletid);
					CreateBullet (WeaponType.missile, end, target.transform, count, ShootTargetBarrier (target), 0, bulletid, vDir, lockon);
				}
				else {
					SendShootTest (endpos, 0, 1, false, _CHARACTERTYPE.None, WeaponType.missile, 0, bulletid);
					CreateBullet (WeaponType.missile, endpos, null, count, false, 0, bulletid, vDir);
				}
			}
			break;
		case WeaponType.sniper :
			{
				var bulletid = AllocBulletId ();

				// Collects every target in the cone. Their ids and types are sent with an empty
				// hit-count array, and no bullet is spawned in this branch.
				var targets = PlayManager.Instance.FindAllTarget (gameObject, transform.position, vDir, m_RobotData.attackangle, 
					attack_distance, InBunker (), 0f);

				List<int> hittargetids = new List<int> ();
				List<_CHARACTERTYPE> hitcharatype = new List<_CHARACTERTYPE> ();

				for (int i = 0; i < targets.Length; i++) {
					hittargetids.Add (targets [i].Id ());
					hitcharatype.Add (targets [i].Type ());
				}
				SendShootTest (endpos, hittargetids.ToArray (), hitcharatype.ToArray (), new int[]{ }, WeaponType.sniper, bulletid);
			}
			break;
		}
	}

	/// <summary>
	/// Picks a target by type priority: Robot first, then ExplosionItem, then Jaco. Among targets
	/// of the chosen type it returns the one nearest in the horizontal plane. If no entry has one
	/// of those three types, besttype stays None and only None-typed entries qualify. An empty list
	/// returns null.
	/// </summary>
	Target BestTarget(Target[] list)
	{
		List<Target> targets = new List<Target> ();

		_CHARACTERTYPE besttype = _CHARACTERTYPE.None;
		for (int i = 0; i < list.Length; i++) {
			if (list[i].Type () == _CHARACTERTYPE.Robot || (list[i].Type () == _CHARACTERTYPE.ExplosionItem && besttype != _CHARACTERTYPE.Robot) || (list[i].Type () == _CHARACTERTYPE.Jaco && besttype != _CHARACTERTYPE.Robot && besttype != _CHARACTERTYPE.ExplosionItem)) {
				besttype = list [i].Type ();
			}
		}

		for (int i = 0; i < list.Length; i++) {
			if (list [i].Type () == besttype) {
				targets.Add (list [i]);
			}
		}

		var dis = 0f;
		Target besttarget = null;
		for (int i = 0; i < targets.Count; i++) {
			var diff = (transform.position - targets [i].transform.position);
			var d = Distance (diff.x, diff.z);
			if (besttarget == null || dis > d) {
				dis = d;
				besttarget = targets [i];
			}
		}

		return besttarget;
	}

	/// <summary>
	/// Tests up to three distances in order: fall distance 1, fall distance 2 and AttackDistance.
	/// Any distance beyond attack_distance is skipped. The index of the first one whose ground is a
	/// HOLE is returned, or 3 if none is. For example, with distances 5, 10 and 20 and
	/// attack_distance 12, only 5 and 10 are probed, and a hole at 10 returns 1.
	/// </summary>
	int CannonBulletFall(float attack_distance)
	{
		int fall = 3;
		float[] distance = {m_RobotData.bulletfalldistance01, m_RobotData.bulletfalldistance02, AttackDistance};
		for (int i = 0; i < 3; i++) {
			if (distance [i] > attack_distance) {
				continue;
			}
		
			var mat = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, AttackDirectionX, 0), Vector3.one);

			var mpos = m_Muzzle.position;
			var vDest = mpos + mat.MultiplyPoint(distance [i] * Vector3.forward);

			RaycastHit hit;
			// Casts 50 units straight down from 1 unit above the sample point, against the "Level"
			// layer only.
			if (Physics.Raycast (vDest + Vector3.up * 1.0f, Vector3.down, out hit, 50f, 1 << LayerMask.NameToLayer ("Level")))
			{
				var env = hit.collider.gameObject.GetComponent<LevelEnvironment>();
				if(env != null && env.m_Type == EnvironmentType.HOLE)
				{
					fall = i;
					break;
				}
			}
			
		}

		return fall;
	}

	public void SendShootTest(Vector3 targetpos, int targetid, int hitcount, bool cannonskill, _CHARACTERTYPE targettype, WeaponType weapontype, int fall = 0, int bulletid = 0)
	{
		// The GameManager call takes bulletid before fall, which is the reverse of this method's
		// parameter order. The enums are sent as ints.
		GameManager.Instance.SendShootTest (m_Id, targetpos, targetid, hitcount, (int)targettype, (int)weapontype, bulletid, fall);
	}

	/// <summary>
	/// Multi-target report. The target types are converted to ints one by one, because the
	/// GameManager overload takes int arrays.
	/// </summary>
	public void SendShootTest(Vector3 targetpos, int[] targetids, _CHARACTERTYPE[] targettypes, int[] targetcount, WeaponType weapontype, int bulletid = 0)
	{
		int[] ints = new int[targettypes.Length];
		for (int i = 0; i < targettypes.Length; i++) {
			ints [i] = (int)targettypes [i];	
		}
		GameManager.Instance.SendShootTest (m_Id, targetpos, targetids, ints, targetcount, (int)weapontype, bulletid);
	}

	/// <summary>
	/// Ammo is clamped at 0, and only a non-puppet robot updates its HUD.
	/// </summary>
	private void BulletConsume(int value)
	{
		m_Bullet -= value;
		if (m_Bullet <= 0) {
			m_Bullet = 0;
		}
		if (!m_Puppet) {
			m_HUD.SetBullet (m_Bullet, MaxBullet);
		}
	}

    /// <summary>
    /// Spawns one turret vulcan round per turret muzzle. The aim point is offset 1 unit to the
    /// robot's right for muzzle 0 and 1 unit to the left for every other muzzle.
    /// </summary>
    private void CreateTurretBullet(Vector3 pos, Transform target_trans, bool target_barrier)
    {
        for (int i = 0; i < m_TurretMuzzle.Length; i++)
        {
            var bullet = PlayManager.Instance.CreateBullet(WeaponType.turret_vulcan);
            bullet.SetActive(true);
            bullet.transform.position = m_TurretMuzzle[i].position;
            bullet.transform.rotation = Quaternion.identity;
            var diff = transform.right * 1f * ((i == 0) ? 1 : -1);
            var blt = bullet.GetComponent<Vulcan>();
			blt.Init(m_TurretMuzzle[i], pos + diff, target_trans, null, target_barrier, true, false, m_Muzzle.forward);
        }
    } 

	/// <summary>
	/// Takes a pooled bullet for the weapon type, activates it at the muzzle and initialises the
	/// matching component. Flame and megabot spend no ammo here.
	/// </summary>
	private void CreateBullet(WeaponType type, Vector3 pos, Transform target_trans, int count, bool target_barrier, int fall = 0, int bulletid = 0, Vector3 direction = default(Vector3), bool lockon = false, Target target = null)
	{
		var bullet = PlayManager.Instance.CreateBullet (type);
		bullet.SetActive (true);
		bullet.transform.position = m_Muzzle.position;
		bullet.transform.rotation = Quaternion.identity;

		switch (type) {
		case WeaponType.vulcan:
			{
                var blt = bullet.GetComponent<Vulcan>();
                blt.Init(m_Muzzle, pos, target_trans, null, target_barrier, false, false, direction);
 
				PlaySound ("snd_robot_vulcan", true);
 
				if (m_DistanceFade.IsEffectVisible ()) {
					EffectManager.Instance.Create (EffectType.muzzle, m_Muzzle.position, m_Muzzle.rotation, null, null, false, false);
				}
				BulletConsume (count);
			}
			break;
		case WeaponType.missile :
			{
                var blt = bullet.GetComponent<Missile>();
			    blt.Init(m_Muzzle, pos, target_trans, this, target_barrier, bulletid, lockon, direction);

				// Missiles and cannon shells are stored by bulletid - 1, so their ids must start
				// at 1. They are also recorded in m_BulletInfo.
				m_MissileBullet [bulletid - 1] = blt;
				m_BulletInfo.Add (new BulletInfo(bulletid, 0f, null, null));
				PlaySound ("snd_robot_missile", true);
				BulletConsume (count);
			}
			break;
		case WeaponType.flame :
			{
				var blt = bullet.GetComponent<Flame> ();
				// The flame lasts half of MaxBullet times shoottime.
				var time = MaxBullet * m_RobotData.shoottime / 2f;
				blt.Init (m_Muzzle, pos, time, this);
 
				PlaySound ("snd_robot_flame", true);
			}
			break;
		case WeaponType.cannon:
			{
				var blt = bullet.GetComponent<Cannon> ();
				blt.Init (m_Muzzle, pos, m_RobotData.bulletfalldistance01, m_RobotData.bulletfalldistance02, this, null, fall, bulletid, direction, target);

				m_CannonBullet [bulletid - 1] = blt;
				m_BulletInfo.Add (new BulletInfo (bulletid, 0f, blt, null));
				PlaySound ("snd_robot_cannon", true);
				BulletConsume (count);

				if (!m_Puppet) {
					// Only the local, non-puppet robot shows the cannon impact marker.
					PlayManager.Instance.m_DisplayTarget.CannonShoot (pos, 1.5f);
				}
			}
			break;
		case WeaponType.shotgun:
			{
				var blt = bullet.GetComponent<Shotgun> ();
				blt.Init (m_Muzzle, pos);

				m_ShotgunTarget.SetActive (false);
				m_ShotgunTargetHideTimer = 0.2f;
				PlaySound ("snd_robot_shotgun", true);
				BulletConsume (count);
			}
			break;
		case WeaponType.sniper:
			{
				var blt = bullet.GetComponent<Missile>();
				// The sniper round reuses the Missile component. Its speed defaults to 60 when
				// m_SniperShootSpeed is 0, and it flies from the muzzle straight at pos.
				blt.m_Speed = (m_SniperShootSpeed == 0) ? 60.0f : m_SniperShootSpeed;
                blt.Init(m_Muzzle, pos, null, this, false, 0, false, pos - m_Muzzle.position);
				m_BulletInfo.Add (new BulletInfo(bulletid, 0f, null, blt));
				PlaySound ("snd_robot_sniper_shot", true);
				BulletConsume (count);
			}
			break;
		case WeaponType.megabot:
            {
                var blt = bullet.GetComponent<MegabotLaser>();
                // The laser lasts one interval less than MaxBullet intervals.
                var time = (MaxBullet - 1) * s_MegaLaserInterval;
                blt.Init(m_Muzzle, pos, time, this);
            }
			break;
		}
	}

	/// <summary>
	/// Sets HP to an absolute value. Dead robots ignore it. HpLow runs before m_Hp changes because
	/// it needs the old value. Only a positive gain on a non-puppet robot shows a number.
	/// </summary>
	public void UpdateHpRecovery(int hp)
	{
		if (IsDead ()) {
			return;
		}

		var diff = hp - m_Hp;

		HpLow (m_Hp, hp);

		m_Hp = hp;
		if (m_Puppet == false && diff > 0) {
			PlayManager.Instance.CreateDisplayNumber (transform.position, diff, 1, false, false);
		}

		if (m_HUD != null) {
			m_HUD.SetHp (m_Hp, m_MaxHp);
		}
	}

	/// <summary>
	/// Drives the low-HP state around a threshold of 50. Going down from above 50 to 50 or less
	/// plays the warning and turns the state on. Rising back above 50 turns it off, and so does
	/// reaching 0 or less. Puppets are ignored.
	/// </summary>
	private void HpLow(int curhp, int nexthp)
	{
		if (m_Puppet) {
			return;
		}

		if (nexthp <= 0) {
			GameMain.Instance.m_SceneIngame.SetHpLow (false);
		} else {
			
			if (curhp > 50 && nexthp <= 50) {
				PlaySound ("snd_hp_warning", true);
				GameMain.Instance.m_SceneIngame.SetHpLow (true);
			}

			if (curhp <= 50 && nexthp > 50) {
				GameMain.Instance.m_SceneIngame.SetHpLow (false);
			}
		}
	}

	/// <summary>
	/// Applies a hit. Dead robots ignore it.
	/// </summary>
	public void UpdateHp(int value, int attackerid, int damage, WeaponType attackerweapon, int shield, bool knockback = false, bool critical = false, bool dangerarea = false, _CHARACTERTYPE attackertype = _CHARACTERTYPE.None, bool megabotbomb = false)
	{
		if (IsDead ()) {
			return;
		}

		if (m_PlayerCheck) {
            // Logs the nickname and elapsed game time only when m_PlayerCheck is set.
            DebugConsole.Log(Nickname + "被攻击，游戏时间：" + PlayManager.Instance.ElapsedTime);
		}

		// HP is predicted locally as m_Hp minus damage/10. The supplied value is used only when
		// either number falls below 1. For example, with m_Hp 100, damage 250 and value 80, HP
		// becomes 75; with value 0, it becomes 0.
		var save_hp = m_Hp - (damage / 10);
		var up_hp = value;
		var ex_hp = save_hp;
		if (up_hp < 1 || ex_hp < 1) {
			ex_hp = up_hp;
		}

		HpLow (m_Hp, ex_hp);

		m_Hp = ex_hp;

		if (m_HUD != null) {
			m_HUD.SetHp (m_Hp, m_MaxHp);
		}

		var disshield = 0;
		if (shield < m_Shield) {
			// Each shield point lost adds 10 to the displayed damage. Going from 3 to 1 adds 20.
			// Any loss also restarts the shield recovery delay.
			disshield = ((int)m_Shield - shield) * 10;
			m_Shield = shield;
			m_ShieldRecoverTimer = s_ShieldRecoverDelay;

			if (m_HUD != null) {
				m_HUD.SetShield ((int)m_Shield, (int)m_MaxShield);
			}
		}

		DisplayDamage (attackerweapon, damage + disshield, critical, (attackerweapon == WeaponType.megabot) ? true : false);

		// A zero-damage hit while the BARRIER skill is active plays the barrier hit instead of the
		// hit splash.
		if (damage == 0 && m_SpecialItemFunc == _SKILLFUNC.BARRIER)	{
			if (m_Barrier != null) {
				m_Barrier.Hit ();
				PlaySound ("snd_specialitem_barrier_hit", true);
			}
		} else {

			if (damage > 0 || shield < m_Shield) {

				if (attackerweapon == WeaponType.flame) {
					// Flame hits start a timed splash of 0.75 seconds. Other weapons splash at
					// once, unless the hit knocks the robot back.
					m_SplashContinueTime = m_SplashContinueAnchorTime = 0.75f;
				} 
				else if (!knockback) {
					m_DistanceFade.SplashEffect ();
				}

				m_BushHideTimer = 2f;
			}
		}

		// Resolves m_Shootter, the robot credited with the hit. A drone's hit is credited to the
		// drone's owner. An unknown attacker or any other attacker type clears it.
		if (attackertype == _CHARACTERTYPE.Drone) {
			var drone = PlayManager.Instance.FindDrone (attackerid);
			if (drone != null) {
				m_Shootter = PlayManager.Instance.FindPlayer(drone.OwnerId);

				if (drone.Type == DroneType.LASER) {
					var dpos = transform.position;
					dpos.y += 2.0f;
					if (m_DistanceFade.IsEffectVisible ()) {
						EffectManager.Instance.Create (EffectType.fx_shootdamage_drone_laser, dpos, Quaternion.identity, null, transform, true, false);
					}
				}
			}
			else {
				m_Shootter = null;
			}
		}
		else if (attackertype == _CHARACTERTYPE.Robot) {
			var shootter = PlayManager.Instance.FindPlayer(attackerid);
			if (shootter != null) {
				m_Shootter = shootter;

				m_HitTimer = 0.25f;

				if (!m_Puppet) {
					m_HUD.ShowDamageDirection ();
				}

				// Unless power time is active, a megabot bomb triggers a knockback. Any other hit
				// pushes the robot horizontally away from the shooter, using the slide distance
				// for cannon hits and the push distance otherwise.
				if (!IsPowerTime()) {
					if (megabotbomb) {
						KnockBackState (0, false, false, shootter, false, true);
					}
					else {
						var distance = (attackerweapon == WeaponType.cannon) ? m_DamageSlideDistance : m_DamagePushDistance;
						Vector3 diff = (shootter.transform.position - transform.position).normalized;
						diff.y = 0f;
						Move(-diff * distance, 3);
					}
				}

				if (attackerweapon == WeaponType.flame) {
					PlayManager.Instance.EffectAttackDamage(EffectType.fx_shootdamage_flame, shootter.m_Muzzle.position, gameObject.transform, true, true);
				}
				else if(attackerweapon == WeaponType.shotgun) {
					PlayManager.Instance.EffectAttackDamage(EffectType.fx_shootdamage_shotgun, shootter.m_Muzzle.position, gameObject.transform, true, false);
				}
				else if (attackerweapon == WeaponType.megabot) {
					var dpos = transform.position;
					dpos.y += 2.0f;
					EffectManager.Instance.Create(EffectType.fx_shootdamage_megabot01, dpos, Quaternion.identity, null, transform, true, false);
				}
			}
			else {
				m_Shootter = null;
			}	
		}
		else {
			m_Shootter = null;
		}

		// On death, the kill text names the shooter. If no shooter was resolved, it names the bot
		// looked up by attackerid. A danger-area death uses the self-death text instead.
		if (m_Hp <= 0) {

			m_ExplosionDead = false;

			string str = string.Empty;
			if (dangerarea) {
				str = StringUtil.GetIngameText ("play_selfdead");
			} else {
				var niname = (m_Shootter == null) ? PlayManager.Instance.FindBotNickname(attackerid) : m_Shootter.Nickname;
				str = StringUtil.ToStringValueIngameText ("text_kill_normal", niname);
			}
			m_Killedby = str;

			m_MegabotBombDead = megabotbomb;

			SetWalkState (WalkState.Dead);
		}


		// An enabled AI switches its target to whoever just hit it.
		if (m_AIControl != null && m_AIControl.enabled && m_Shootter != null) {
			m_AIControl.TargetChange (m_Shootter);
		}
	}

	/// <summary>
	/// Splits the damage into count numbers spaced time/count apart. Integer division drops the
	/// remainder, so 25 over 2 shows 12 and 12.
	/// </summary>
	IEnumerator DisplayDamageFlame(int damage, int count, float time, bool critical, bool megabot)
	{
		for (int i = 0; i < count; i++) {
			PlayManager.Instance.CreateDisplayNumber (transform.position, damage / count, 0, critical, megabot);
			var delaytime = time / count;
			yield return new WaitForSeconds (delaytime);
		}
	}

	/// <summary>
	/// Coroutines are started only while the object is active in the hierarchy, because Unity
	/// cannot start a coroutine on an inactive object. Flame damage is shown as two numbers over
	/// 0.75 seconds. The cannon and default branches behave the same.
	/// </summary>
	private void DisplayDamage(WeaponType attackerweapon, int damage, bool critical, bool megabot)
	{
		if (gameObject.activeInHierarchy) {
			if (attackerweapon == WeaponType.flame) {
				StartCoroutine (DisplayDamageFlame (damage, 2, 0.75f, critical, megabot));
			}
			else if (attackerweapon == WeaponType.cannon) {
				StartCoroutine (DisplayDamage (damage, 0f, critical, megabot));
			}
			else {
				StartCoroutine (DisplayDamage (damage, 0f, critical, megabot));
			}
		}
	}

	IEnumerator DisplayDamage(int damage, float delay, bool critical, bool megabot)
	{
		if (delay > 0) {
			yield return new WaitForSeconds (delay);
		}

		PlayManager.Instance.CreateDisplayNumber (transform.position, damage, 0, critical, megabot);
	}

	public bool IsShoot
	{
		get
		{
			return (m_ShootState == ShootState.Shoot) ? true : false;
		}
	}

	/// <summary>
	/// Spawns the local effect for a shot. The shotgun uses MaxBullet pellets and every other
	/// weapon uses 1.
	/// </summary>
	public void ShootTestResult(WeaponType type, Vector3 dest, Transform target, bool target_barrier, int bulletid, int fall)
	{
        if (type == WeaponType.turret_vulcan)
        {
            CreateTurretBullet(dest, target, target_barrier);
        }
        else
        {
            var count = (type == WeaponType.shotgun) ? MaxBullet : 1;

            if (type == WeaponType.sniper) {
				// A sniper result ignores dest and re-aims at full AttackDistance along
				// AttackDirectionX, jittered up to 0.5 units sideways and vertically.
				var mat = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0, AttackDirectionX, 0), Vector3.one);
				var vDest = transform.position + mat.MultiplyPoint(AttackDistance * Vector3.forward);
				var vDir = mat.MultiplyVector (Vector3.forward);
				var pos = m_Muzzle.position + vDir * AttackDistance + transform.right * UnityEngine.Random.Range(-0.5f, 0.5f) + transform.up * UnityEngine.Random.Range(-0.5f, 0.5f);
				CreateBullet(type, pos, null, 1, false, 0, bulletid, vDir);
			}
			else if (type == WeaponType.flame || type == WeaponType.megabot) {
				// m_ShootBullet lets flame and megabot spawn only once. It is set to true here.
				if (!m_ShootBullet) {
					if (type == WeaponType.flame) {
						CreateBullet (type, dest, target, count, target_barrier, fall, bulletid, m_Muzzle.forward);
					}
					else {
						MegabotShootBefore ();
					}
					m_ShootBullet = true;
				}
            } else {
                CreateBullet(type, dest, target, count, target_barrier, fall, bulletid, m_Muzzle.forward);
            }
		}
	}

	/// <summary>
	/// Respawns at pos with the given HP, resets the shot and bomb counters and hands control back
	/// to the player controller.
	/// </summary>
	public void PlayContinue(Vector3 pos, int hp)
	{
		transform.position = pos;
		m_ShootCount = 0;
		m_BombCount = 0;

		m_Hp = hp;
		if (m_HUD != null) {
			m_HUD.SetHp (m_Hp, m_MaxHp, true);
		}

		RigidBodyEnable (false);
		SetWalkState (WalkState.Stand);

		PlayManager.Instance.m_PlayerControl.SetPlayer (this);
	}

	public void Skill(bool dashstop)
	{
		Dash (dashstop);
	}

	public Vector3 Direction
	{
		get
		{
			// A megabot faces along its DirectionX yaw rather than its transform.
			if(IsMegabot()) {
				return Matrix4x4.TRS (Vector3.zero, Quaternion.Euler (0, DirectionX, 0), Vector3.one).MultiplyVector (Vector3.forward);
			}

			return transform.forward.normalized;
		}
	}

	/// <summary>
	/// Starts a dash unless the robot is dead, a sniper mid-shot, knocked back, or a megabot still
	/// in dash delay or shoot-over time.
	/// </summary>
	void Dash(bool dashstop)
	{
		if (IsDead ()) {
			return;
		}

        if (m_RobotData._weapon_type == WeaponType.sniper && m_ShootState == ShootState.Shoot) {
            return;
        }

		if (IsKnockBack () ) {
			return;
		}

		if (IsMegabot ()) {
			if (m_DashDelayTimer > 0 || m_ShootOverTimer > 0) {
				return;
			}
		}

		if (m_WalkState == WalkState.Dash) {
			// While dashing, a stop request is recorded once, as the current dash timer minus the
			// transition time. The dash itself is not restarted.
			if (dashstop && m_DashStopTime == 0f) {
				float transition = (!IsMegabot ()) ? s_DashStopTransitionTime : m_MegabotDashStopTransitionTime;
				m_DashStopTime = m_DashTimer - transition;
			}
			return;
		}

		var dashMinimum = (!IsMegabot ()) ? s_DashMinimum : s_MegabotDashMinimum;
		// A dash needs at least the minimum dash timer. A local robot with a HUD shows a refusal
		// otherwise.
		if (m_DashTimer < dashMinimum) {
			if (!m_Puppet && m_HUD != null) {
				m_HUD.DashImpossible ();
			}
			return;
		}

		SetWalkState (WalkState.Dash);
	}

	public void PlaySound(string id, bool replay = false, float volume = 1)
	{
		// Ghost robots play no sound. A robot hidden by distance fade stays silent unless it is
		// attacking under the STEALTH skill.
		if (m_IsGhost) {
			return;
		}
		
		if (!m_DistanceFade.IsEffectVisible ()) {
			if (m_SpecialItemFunc != _SKILLFUNC.STEALTH || !m_StealthAttack) {
				return;
			}
		}

		if (m_Sound && SoundManager.Instance != null) {
			SoundManager.Instance.Play (id, volume, false, replay, transform.position);
		}
	}

	public void PlayFootStep()
	{
	}

	public void SetActiveShadowblob(bool value)
	{
		if (m_ShadowProjection != null) {
			// High quality shows neither shadow. Medium quality gives non-puppets the projected
			// decal and puppets the blob. Other quality levels show the blob. Dead robots, or a
			// false value, show none. Without a projector, only alive and value decide the blob.
			var blobshadow = (!IsDead () && value && GameManager.Instance.m_Quality != Quality.High) ? true : false;
			var decalshadow = (!IsDead () && value && !Puppet && GameManager.Instance.m_Quality == Quality.Medium) ? true : false;
			m_Shadowblob.SetActive ((blobshadow && !decalshadow) ? true : false);
			m_ShadowProjection.SetActive (decalshadow);
		}
		else {
			m_Shadowblob.SetActive (!IsDead () && value ? true : false);
		}
	}

	/// <summary>
	/// An external push is ignored during knockback, power time or death. Otherwise it moves the
	/// ghost as well when there is one.
	/// </summary>
	public void UpdatePush(Vector3 value)
	{
		if (m_WalkState == WalkState.KnockBack) {
			return;
		}
		
		if (IsPowerTime()) {
			return;
		}

		if (IsDead ()) {
			return;
		}

		if (m_Ghost != null) {
			m_Ghost.UpdatePush (value);
		}

		Move (value, 3);
	}

	public void AIEnable(bool enable)
	{
		if (m_AIControl == null) {
			return;
		}

		m_AIControl.enabled = enable;
	}

	public void ReleaseGhost()
	{
		if (m_Ghost == null) {
			return;
		}

		PlayManager.Instance.ReleasePlayerGhostPool (m_Ghost);
		m_Ghost = null;
	}

	public float PadMoveDirection()
	{
		// No pad input returns 0, the same value as an angle of 0.
		if (m_WalkX == 0 && m_WalkY == 0) {
			return 0;
		}

		var angle = Direction2Angle(m_WalkX, m_WalkY);

		return angle;
	}
		
	public float MegabotDirection()
	{
		// Adds the robot's yaw m_DirectionX to the pad angle.
		return Direction2Angle(m_WalkX, m_WalkY) + m_DirectionX;
	}

	public void SetEnableBlink(bool enable)
	{
		m_Blink.enabled = enable;
	}

	public void Leave()
	{
		// Leaving resets m_LeaveTimer to 0.
		m_LeaveTimer = 0f;
	}
}
