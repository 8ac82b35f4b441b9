/*
 * Runs one robot's per-frame update. UpdatePlayer calls a fixed sequence of sub-updates for
 * shooting, turret, rotation, walking (a separate path for a Megabot), sync, ghost, bounds, reload
 * drop-in, shadow, timers, shield and items, and reports a position to PlayManager. Most timers
 * count down by Time.deltaTime and are clamped at zero. Walk turns stick input into movement
 * states. SetWalkState is the movement state machine: it may call itself to pass through DashStop
 * or StandTurn, and it commits the new state only at its very end. The static angle helpers work
 * in degrees and wrap values around 360. The Puppet flag gates HUD, UI, sound, camera and
 * position-reporting work.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 플레이어 정보
/// </summary>
public partial class Player : MonoBehaviour
{
    /// <summary>
    /// The steps run in a fixed order on each call. Only the first few calls and UpdateSync receive
    /// dt; the later sub-updates read Time.deltaTime directly instead.
    /// </summary>
    private void UpdatePlayer(float dt)
    {
        UpdateShootState(dt);
        UpdateTurretState();
        UpdateRotation(dt);
        // A Megabot uses its own walk update and also checks for nearby charging items each frame.
        // Every other robot uses the normal walk update.
        if (!this.IsMegabot())
        {
            UpdateWalkState(dt);
        }
        else
        {
            UpdateMegabotWalkState(dt);
            UpdateMegabotCharging();
        }

        UpdateSync(dt);
        if (this.m_Ghost != null)
        {
            UpdateGhost(this.m_Ghost, false);
        }

        // A robot that falls below y = -10 is put back at y = 20 with its x and z kept. For
        // example, (3, -12, 5) becomes (3, 20, 5).
        if (this.transform.position.y < -10.0f)
        {
            Vector3 position = this.transform.position;
            position.y = 20.0f;
            this.transform.position = position;
        }

        UpdateMapMove();
        UpdatePower();
        UpdateShadowblob();
        UpdateDamageDirection();

        // Only a non-puppet reports a position. While it is alive, it reports its own position
        // with its bush and bunker flags. After death, it follows the robot stored in m_Shootter.
        if (!this.Puppet)
        {
            if (!this.IsDead())
            {
                PlayManager.Instance.UpdatePlayerPosition(
                    this.transform.position,
                    this.InBush(),
                    this.InBunker()
                );
            }
            else
            {
                // While dead, the reported position is the shooter's while that shooter lives.
                // Once the shooter dies, the reference is cleared, and from then on the dead
                // branch reports nothing.
                if (this.m_Shootter != null)
                {
                    if (this.m_Shootter.IsDead())
                    {
                        this.m_Shootter = null;
                    }
                    else
                    {
                        PlayManager.Instance.UpdatePlayerPosition(
                            this.m_Shootter.transform.position,
                            this.m_Shootter.InBush(),
                            this.m_Shootter.InBunker()
                        );
                    }
                }
            }
        }

        UpdateSplashContinue();
        UpdateLeaveEffect();
        UpdateExplosionItem();
        UpdateBuffTime();
        UpdateShield();
        UpdateSpecialItem();
        UpdateReduction();
        UpdateDurationDamage();

        // Only living robots that are not ghosts take part in PlayManager's push step.
        if (!this.m_IsGhost && !this.IsDead())
            PlayManager.Instance.UpdatePush(this, 2f);

        // Survival-zone and laser-burn states are refreshed only while HasGhost() is true.
        if (this.HasGhost())
        {
            this.ZoneState(PlayManager.Instance.m_SurvivalZone.InZone(this.transform.position));
            this.BurnState(PlayManager.Instance.InLaserBurn(this.transform.position));
        }

        if (!Puppet && IsMegabot())
        {
            PlayManager.Instance.UpdateBurnState();
        }

        // The NavMeshAgent is disabled while the robot stands over a hole and enabled again once
        // it leaves. A Megabot also has it disabled during Dash. Dead robots are left as they are
        // here.
        if (!this.IsDead())
        {
            if (this.IsMegabot())
            {
                this.SetNavMeshAgent(PlayManager.Instance.InHole(this.transform.position) || this.m_WalkState == WalkState.Dash ? false : true);
            }
            else
            {
                this.SetNavMeshAgent(PlayManager.Instance.InHole(this.transform.position) ? false : true);
            }
        }
    }

    /// <summary>
    /// Applies damage over time. While m_DurationDamage is set and the robot is alive, time
    /// accumulates, and each time it passes 1 second, m_DurationDamageValue is subtracted from HP.
    /// The timer resets to 0 rather than subtracting 1, so a frame that ends at 1.03 s starts the
    /// next interval from zero.
    /// </summary>
    private void UpdateDurationDamage()
    {
        if (!this.m_DurationDamage)
        {
            return;
        }

        if (this.IsDead())
        {
            return;
        }

        this.m_DurationDamageTimer += Time.deltaTime;

        var durationTime = 1;
        var subValue = this.m_DurationDamageValue;
        if (this.m_DurationDamageTimer > durationTime)
        {
            this.m_DurationDamageTimer = 0;

            // A non-lethal tick sends the new HP, -1, ten times the damage as the third argument,
            // and the shield truncated to int. On a lethal tick, only single play sets HP to 0 and
            // reports RobotDead. In other modes, HP is left as it was by this method.
            var newHP = this.m_Hp - subValue;
            if (newHP > 0)
            {
                this.UpdateHp(newHP, -1, subValue * 10, WeaponType.none, (int)m_Shield);
            }
            else if (GameManager.Instance.IsSingleplay())
            {
                this.UpdateHp(0, -1, 0, WeaponType.none, 0);
                SinglePlay.Instance.RobotDead(this, null);
            }

            // The damage sound plays on every tick for a non-puppet, including a lethal tick.
            if (!this.m_Puppet)
            {
                this.PlaySound("snd_outzone_damage");
            }
        }
    }

    /// <summary>
    /// Counts down the active special item and runs its cleanup when the item expires. All of this
    /// runs only while m_SpecialItemTimer is above zero, so an item whose timer is already zero but
    /// whose function is not NONE is left untouched here.
    /// </summary>
    private void UpdateSpecialItem()
    {
        if (_SKILLFUNC.NONE == this.m_SpecialItemFunc)
        {
            return;
        }

        if (this.m_SpecialItemTimer > 0.0f)
        {
            this.m_SpecialItemTimer -= Time.deltaTime;

            // During stealth, the stealth-attack sub-timer counts down. When it drops below zero,
            // the attack flag is cleared and HideDroneEffect is called with true.
            if (_SKILLFUNC.STEALTH == m_SpecialItemFunc && m_StealthAttack)
            {
                if (this.m_StealthAttackTimer > 0.0f)
                {
                    this.m_StealthAttackTimer -= Time.deltaTime;
                    if (this.m_StealthAttackTimer < 0.0f)
                    {
                        this.m_StealthAttack = false;
                        this.m_StealthAttackTimer = 0.0f;
                        PlayManager.Instance.HideDroneEffect(this.m_Id, true);
                    }
                }
            }

            // The teleport effect timer counts down and is clamped at zero.
            if (_SKILLFUNC.TELEPORT == m_SpecialItemFunc)
            {
                if (this.m_TeleportEffectTimer > 0.0f)
                {
                    this.m_TeleportEffectTimer -= Time.deltaTime;
                    if (this.m_TeleportEffectTimer < 0.0f)
                    {
                        this.m_TeleportEffectTimer = 0.0f;
                    }
                }
            }

            // A drone item ends early when PlayManager reports no drones of the stored type;
            // m_SpecialItemValue is cast to that type. Zeroing the timer makes the expiry block
            // below run in this same call.
            if (_SKILLFUNC.DRONE_TYPE == m_SpecialItemFunc)
            {
                if (PlayManager.Instance.SpecialItemDroneCount(this.m_Id, (DroneType)m_SpecialItemValue) == 0)
                {
                    m_SpecialItemTimer = 0;
                }
            }

            // A bomb-ball item is cleared as soon as every slot in m_BombBalls is null.
            if (_SKILLFUNC.BOMEBALL == m_SpecialItemFunc)
            {
                int count = 0;
                for (int i = 0; i < m_BombBalls.Length; i++)
                {
                    if (m_BombBalls[i] != null)
                        count++;
                }

                if (count == 0)
                    ClearSpecialItem();
            }

            // On expiry, the item fields are reset first. The previous function is kept in
            // prevFunc so that only that function's cleanup runs afterward.
            if (this.m_SpecialItemTimer <= 0.0f)
            {
                this.m_SpecialItemTimer = 0.0f;
                this.m_SpecialItemValue = 0.0f;
                _SKILLFUNC prevFunc = this.m_SpecialItemFunc;

                this.m_SpecialItemFunc = _SKILLFUNC.NONE;
                this.m_SpecialId = -1;
                if (_SKILLFUNC.INCREASEAMMO == prevFunc)
                {
                    // Bullets above the maximum are cut back to it, so 45 with MaxBullet 30
                    // becomes 30, while 20 stays 20.
                    m_Bullet = m_Bullet >= MaxBullet ? MaxBullet : m_Bullet;
                    if (!Puppet && m_HUD != null)
                        m_HUD.SetBullet(m_Bullet, MaxBullet);
                }
                else if (_SKILLFUNC.BARRIER == prevFunc)
                {
                    if (m_Barrier != null)
                        m_Barrier.SetState(0);
                }
                else if (_SKILLFUNC.BOMEBALL == prevFunc)
                {
                    ClearBombBall(true);
                }
                else if (_SKILLFUNC.STEALTH == prevFunc)
                {
                    PlayManager.Instance.HideDroneEffect(this.m_Id, false);
                }
                else if (_SKILLFUNC.DRONE_TYPE == prevFunc)
                {
                    PlayManager.Instance.DroneChangeType(this.m_Id, 10000, true); //DRONE_NORMAL 타입 = 10000
                    if (!Puppet)
                        PlaySound("snd_skill_drone");
                }
                else if (_SKILLFUNC.TURRET == prevFunc)
                {
                    SetTurretState(TurretState.DEAD);
                }
                else if (_SKILLFUNC.TELEPORT == prevFunc && GameManager.Instance.IsSingleplay())
                {
                    // In single play only, an expiring teleport item moves the robot back to the
                    // start position, using only its x and z.
                    var startPos = SinglePlay.Instance.GetStartPos();
                    StartTeleport(startPos.x, startPos.z);
                }

                // Item이 활성화 됬다 사라지면 이펙트 종료.
                if (!Puppet)
                    GameMain.Instance.m_SceneIngame.SetActiveSpecialItem(false);
                // Clearing the reference after deactivation means the null check skips this effect
                // on later expiries.
                if (this.m_SpecialItemEffect != null)
                {
                    EffectManager.Instance.DeactiveEffect(m_SpecialItemEffect);
                    m_SpecialItemEffect = null;
                }
            }

            // The gauge shows the fraction of lifetime left. For example, 3 s left of a 10 s item
            // gives 0.3, and it reads 0 right after expiry.
            if (!Puppet)
                GameMain.Instance.m_SceneIngame.UpdateSpecialItemGauge(
                    this.m_SpecialItemTimer / this.m_SpecialItemLifeTime);
        }
    }

    /// <summary>
    /// Regenerates the shield while it is below maximum. First m_ShieldRecoverTimer must run out;
    /// the frame on which it reaches zero adds nothing. Later frames add deltaTime ×
    /// s_ShieldRecoverValue × BuffShieldSpeedUp, capped at m_MaxShield. For example, with a rate of
    /// 10, a buff of 1.5 and dt of 0.02, the shield gains 0.3.
    /// </summary>
    private void UpdateShield()
    {
        if (this.m_Shield < this.m_MaxShield)
        {
            if (this.m_ShieldRecoverTimer > 0.0f)
            {
                this.m_ShieldRecoverTimer -= Time.deltaTime;
                if (this.m_ShieldRecoverTimer < 0.0f)
                {
                    this.m_ShieldRecoverTimer = 0.0f;
                }
            }
            else
            {
                this.m_Shield += Time.deltaTime * s_ShieldRecoverValue * BuffShieldSpeedUp;
                if (this.m_Shield > this.m_MaxShield)
                {
                    this.m_Shield = this.m_MaxShield;
                }

                // The HUD receives int-truncated values, so 12.9 of 30 shows as 12.
                if (this.m_HUD != null)
                    this.m_HUD.SetShield((int)this.m_Shield, (int)this.m_MaxShield);
            }
        }
    }

    private void UpdateBuffTime()
    {
        // The magnetic buff timer only counts down and stops at zero.
        if (this.m_BuffMagneticTimer > 0.0f)
        {
            this.m_BuffMagneticTimer -= Time.deltaTime;
            if (this.m_BuffMagneticTimer <= 0.0f)
            {
                this.m_BuffMagneticTimer = 0.0f;
            }
        }
    }

    /// <summary>
    /// Points the HUD damage indicator at the last shooter. This runs only for a non-puppet that
    /// has a shooter and whose indicator is visible.
    /// </summary>
    private void UpdateDamageDirection()
    {
        if (this.m_Puppet)
        {
            return;
        }

        if (this.m_Shootter == null)
        {
            return;
        }

        if (this.m_HUD != null && this.m_HUD.DamageDirectionVisible)
        {
            Vector3 p1 = Camera.main.WorldToScreenPoint(this.transform.position);
            Vector3 p2 = Camera.main.WorldToScreenPoint(this.m_Shootter.transform.position);
            // dir is the screen-space vector from this robot to the shooter. Its x is negated
            // before conversion, so a shooter straight to the right on screen gives
            // Direction2Angle(-d, 0) = 270.
            Vector3 dir = p2 - p1;

            float angle = Direction2Angle(-dir.x, dir.y);
            this.m_HUD.UpdateDamageDirection(angle);
        }
    }

    /// <summary>
    /// Fires a splash effect at steps while m_SplashContinueTime runs down. Each time the remaining
    /// time drops below m_SplashContinueAnchorTime, the anchor moves down by 0.25 s. For example,
    /// with a time and anchor of 1.0, the first splash comes as soon as the time drops below 1.0
    /// and the next once it drops below 0.75. At most one step is taken per frame.
    /// </summary>
    private void UpdateSplashContinue()
    {
        if (this.m_SplashContinueTime > 0.0f)
        {
            this.m_SplashContinueTime -= Time.deltaTime;
            if (this.m_SplashContinueTime <= 0.0f)
            {
                this.m_SplashContinueTime = 0.0f;
            }
            else
            {
                float deltaTime = 0.25f;
                if (this.m_SplashContinueAnchorTime > this.m_SplashContinueTime)
                {
                    this.m_SplashContinueAnchorTime -= deltaTime;

                    this.m_DistanceFade.SplashEffect();
                }
            }
        }
    }

    /// <summary>
    /// Drives the reload cooldown in m_PowerTimer and the drop-in animation it carries; ghosts are
    /// skipped.
    /// </summary>
    private void UpdatePower()
    {
        if (this.m_IsGhost)
        {
            return;
        }

        if (this.m_PowerTimer > 0.0f)
        {
            this.m_PowerTimer -= Time.deltaTime;

            //충전시간 1~6.5 로 나눈다.
            float per = (s_PowerCoolTime - this.m_PowerTimer) / 0.45f;
            // per is the elapsed cooldown divided by 0.45 s, so the drop-in lasts the first 0.45 s
            // after the cooldown starts.
            Vector3 localPosition = this.transform.localPosition;
            // Except on a Megabot, the robot is lowered from local y = 2 and scaled from a thin,
            // tall (3× y) shape to m_Scale by flat = per^6.5. This keeps it near the start until
            // late: per = 0.5 gives y ≈ 1.98, and per = 0.9 gives flat ≈ 0.5 and y ≈ 1.0.
            if (per < 1 && !IsMegabot())
            {
                if (per < 0.01f)
                    per = 0.01f;
                float flat = Mathf.Pow(per, 6.5f);
                localPosition.y = (1f - flat) * 2.0f;
                this.transform.localScale = Vector3.Lerp(new Vector3(0.001f, this.m_Scale.y * 3f, 0.001f), this.m_Scale, flat);
                this.transform.localPosition = localPosition;
            }
            else
            {
                localPosition.y = 0f;
                this.transform.localScale = m_Scale;
                this.transform.localPosition = localPosition;
            }

            // When the cooldown ends, blinking stops. For a non-puppet, the reload UI is closed
            // and the HUD shows MaxBullet of MaxBullet.
            if (this.m_PowerTimer <= 0.0f)
            {
                this.SetEnableBlink(false);
                if (!this.m_Puppet)
                {
                    GameMain.Instance.m_SceneIngame.SetReload(null, true);

                    if (this.m_HUD != null)
                    {
                        this.m_HUD.SetReloadState(false);
                        this.m_HUD.SetBullet(this.MaxBullet, this.MaxBullet, true);
                    }
                }
            }

            if (!this.m_Puppet)
            {
                // A negative timer counts as zero, so the gauge tops out at 1. For example, a
                // cooldown of 3 with 0.75 left gives 0.75.
                float gauge = 1.0f - (this.m_PowerTimer <= 0.0f ? 0.0f : this.m_PowerTimer) / s_PowerCoolTime;
                GameMain.Instance.m_SceneIngame.UpdateReloadGauge(gauge);

                if (this.m_HUD != null)
                {
                    m_HUD.SetReloadGauge(gauge);
                }
            }

            if (this.m_ShadowProjection != null)
            {
                MeshRenderer projectionRen = this.m_ShadowProjection.GetComponent<MeshRenderer>();
                // The shadow projection is hidden only during the drop-in phase, while the timer
                // is running and per is below 1.
                projectionRen.enabled = !(this.m_PowerTimer > 0.0f && per < 1.0f);
            }
        }
    }

    /// <summary>
    /// Keeps the robot inside the map rectangle: x is clamped to [-mapSize.x, mapSize.x] and z to
    /// [-mapSize.y, mapSize.y], with a fixed half-size of 30 in the help scene. The position is
    /// written back only when clamped. The z step reuses the already clamped x.
    /// </summary>
    private void UpdateMapMove()
    {
        Vector3 position = this.transform.position;
        Vector2 mapSize = GameManager.Instance.m_HelpScene ? new Vector2(30f, 30f) : PlayManager.Instance.MapSize;
        if (position.x <= -mapSize.x)
        {
            position.x = -mapSize.x;
            this.transform.position = position;
        }
        else if (position.x >= mapSize.x)
        {
            position.x = mapSize.x;
            this.transform.position = position;
        }

        if (position.z <= -mapSize.y)
        {
            position.z = -mapSize.y;
            this.transform.position = position;
        }
        else if (position.z >= mapSize.y)
        {
            position.z = mapSize.y;
            this.transform.position = position;
        }
    }

    /// <summary>
    /// While airborne, the blob's world height is fixed, so it stays at m_ShadowblobHeight as the
    /// robot rises. While grounded, the same value is applied as a local height instead.
    /// </summary>
    private void UpdateShadowblob()
    {
        // shadowblob
        if (this.m_Shadowblob.activeInHierarchy)
        {
            if (!this.m_IsGrounded)
            {
                Vector3 position = this.m_Shadowblob.transform.position;
                position.y = this.m_ShadowblobHeight;
                this.m_Shadowblob.transform.position = position;
            }
            else
            {
                Vector3 localPosition = this.m_Shadowblob.transform.localPosition;
                localPosition.y = this.m_ShadowblobHeight;
                this.m_Shadowblob.transform.localPosition = localPosition;
            }
        }
    }

    /// <summary>
    /// Returns the angle of (x, y) measured from +y, in (0, 360]. When x &gt; 0, the acos result (0
    /// to 180) is used as is; otherwise it is 360 minus that result. So (1,0) → 90, (0,-1) → 180,
    /// (-1,0) → 270, and both (0,1) and the zero vector → 360.
    /// </summary>
    private static float Direction2Angle(float x, float y)
    {
        float magnitude = Mathf.Sqrt(x * x + y * y);

        float angle = magnitude < 0.0001f ? 0.0f : Mathf.Acos(y / magnitude) * 180.0f / Mathf.PI;
        return x > 0 ? angle : 360.0f - angle;
    }

    /// <summary>
    /// Returns d1 − d2 wrapped to the signed range [-180, 180). For example, (10, 350) gives 20,
    /// (350, 10) gives -20, and a difference of -360 gives 0.
    /// </summary>
    private static float DistanceAngle(float d1, float d2)
    {
        float dist = d1 - d2;
        if (dist < 0)
        {
            dist = 360.0f - (-dist % 360.0f);
        }
        else
        {
            dist = dist % 360.0f;
        }

        return dist >= 180.0f ? dist - 360.0f : dist;
    }

    /// <summary>
    /// Moves value toward dest by at most dvalue without overshooting. With a value of 10 and a
    /// dvalue of 3, a dest of 12 gives 12, 20 gives 13, and 5 gives 7.
    /// </summary>
    private static float BlendValue(float value, float dvalue, float dest)
    {
        if (dest > value)
        {
            return value + dvalue > dest ? dest : value + dvalue;
        }

        return value - dvalue < dest ? dest : value - dvalue;
    }

    /// <summary>
    /// The target is re-expressed as value plus the shortest signed difference, so the blend turns
    /// the short way. For example, a value of 350 toward 10 with dvalue 5 targets 370 and returns
    /// 355, which may lie outside [0, 360).
    /// </summary>
    private static float BlendAngle(float value, float dvalue, float dest)
    {
        return BlendValue(value, dvalue, value + DistanceAngle(dest, value));
    }

    /// <summary>
    /// Wraps d into [0, 360), for example -90 → 270 and 450 → 90. A negative multiple of 360
    /// returns 360, since -d % 360 is 0.
    /// </summary>
    private static float AngleCalculation(float d)
    {
        if (d < 0)
        {
            return 360.0f - (-d % 360.0f);
        }
        else
        {
            return d % 360.0f;
        }
    }

    /// <summary>
    /// Turns stick input (xx, yy) into walk state. Input is ignored with no animator, during
    /// KnockBack or Fall, when dead, or for a Megabot while m_ShootOverTimer runs.
    /// </summary>
    public void Walk(float xx, float yy)
    {
        if (this.m_Animator == null)
        {
            return;
        }

        if (this.m_WalkState == WalkState.KnockBack)
        {
            return;
        }

        if (this.m_WalkState == WalkState.Fall)
        {
            return;
        }

        if (this.IsDead())
        {
            return;
        }

        if (IsMegabot() && m_ShootOverTimer > 0)
        {
            return;
        }

        Vector2 vel = new Vector2(xx, yy);
        float angle = Direction2Angle(xx, yy);
        float magnitude = vel.magnitude;

        // During a dash the direction is locked. Input only zeroes the stored walk vector once the
        // stick is released inside the 0.125 dead zone.
        if (this.m_WalkState == WalkState.Dash || this.m_WalkState == WalkState.DashStop)
        {
            if (magnitude < 0.125f)
            {
                this.m_WalkX = this.m_WalkY = 0;
            }

            return;
        }

        // When the stick is released, the robot stops only after more than 0.125 s of continuous
        // neutral while in Walk. Moving the stick resets m_NeutralTimer.
        if (magnitude < 0.125f)
        {
            if (this.m_WalkState == WalkState.Walk)
            {
                this.m_NeutralTimer += Time.deltaTime;
                if (this.m_NeutralTimer > 0.125f)
                {
                    angle = Direction2Angle(this.m_WalkX, this.m_WalkY);

                    // If the last walk direction was straight ahead or behind (within 0.5° of 0 or
                    // 180), or the robot is a Megabot, it just stands. Otherwise the body turns
                    // toward it. For example, walking with (1,0) gives an angle of 90, so 90 is
                    // added to m_WalkDirection (180 more if walking backward) and the state
                    // becomes StandTurn.
                    float neg = DistanceAngle(0.0f, angle);
                    if (Mathf.Abs(neg) < 0.5f || Mathf.Abs(neg) > 179.5f || IsMegabot())
                    {
                        this.SetWalkState(WalkState.Stand);
                    }
                    else
                    {
                        this.m_WalkDirection = this.m_WalkDirection + angle + (this.m_WalkY < -0.2f ? 180.0f : 0);

                        // 방향 전환!
                        this.SetWalkState(WalkState.StandTurn);
                    }
                }
            }
        }
        else
        {
            // The stored walk vector is normalized to unit length. Moving the stick down past -0.2
            // sets the walkback animation on non-Megabots.
            this.m_WalkX = xx / magnitude;
            this.m_WalkY = yy / magnitude;

            this.SetWalkState(WalkState.Walk);
            this.m_NeutralTimer = 0.0f;

            if (!this.IsMegabot())
            {
                var walkBack = this.m_WalkY < -0.2 ? true : false;

                if (this.m_Animator.enabled)
                    this.m_Animator.SetBool("walkback", walkBack);
            }
        }
    }

    /// <summary>
    /// Switches m_WalkState and runs exit and entry actions. The order is: same-state early exit
    /// (KnockBack may re-enter), Megabot dash-landing actions, a dead-state lock, routing out of
    /// Dash through DashStop, Stand-to-StandTurn redirection, exit actions for the old state, entry
    /// actions per state, and finally commit. Redirecting paths call themselves and return, so only
    /// the innermost call commits.
    /// </summary>
    private void SetWalkState(WalkState state)
    {
        if (this.m_WalkState == state)
        {
            // 동일한 상태면 Fall 상태가 끝나고 KnockBack상태가 되면서 연타공격
            if (this.m_WalkState == WalkState.KnockBack && state == WalkState.KnockBack)
            {
                // 다시 적용 시켜줌.
            }
            else
            {
                return;
            }
        }

        // When a Megabot leaves DashStop, it freezes movement for 1 s. For a non-ghost it also
        // spawns landing dust at ground level and, for a non-puppet, a camera shake. It then sends
        // its state (non-puppet) and a boost bomb when HasGhost() is true.
        if (this.IsMegabot() && this.m_WalkState == WalkState.DashStop)// 메가봇 돌진 공격 끝났을때.
        {
            this.m_MoveFreezeTimer = 1f;

            if (this.IsMegabot() && !this.m_IsGhost)
            {
                Vector3 dustPos = new Vector3(this.transform.position.x, 0f, this.transform.position.z);
                EffectManager.Instance.Create(EffectType.fx_megabot_jumpdown, dustPos, Quaternion.identity);

                if (!Puppet)
                    CameraEffect.Instance.LandCameraEffect();
            }
            if (this.IsMegabot())
            {
                if (!Puppet)
                    SendUpdateState();

                if (this.HasGhost())
                {
                    GameManager.Instance.SendMegabotBoostBomb(this.m_Id, this.transform.position.x, this.transform.position.z);
                }
            }
        }
       
        // Once the robot is Dead or Hole_Dead, only Decay is accepted; any other request is
        // dropped.
        if ((this.m_WalkState == WalkState.Dead || 
            this.m_WalkState == WalkState.Hole_Dead) && 
            state != WalkState.Decay)
        {
            return;
        }

        // Leaving Dash for anything but DashStop or KnockBack takes two steps. The inner call
        // commits DashStop (boosters off, stop timer set), and a second call then moves from
        // DashStop to the requested state.
        if (this.m_WalkState == WalkState.Dash &&
            state != WalkState.DashStop &&
            state != WalkState.KnockBack)
        {
            this.SetWalkState(WalkState.DashStop);
            this.SetWalkState(state);
            //돌진중에 다른 애니메이션이 겹쳐서 나오는 버그 수정.
            return;
        }

        // A Stand request becomes StandTurn when the walk direction is more than 15° from
        // m_DirectionX. For example, 30 against 0 turns. Coming out of a dash, 180 is added first
        // if the dash offset was more than 95° from forward.
        if (state == WalkState.Stand)
        {
            // 왼쪽 또는 오른쪽으로 15도 이상넓의 각도 차이가 날 때 StandTurn 상태가 된다.
            var distanceAngle = 0.0f;

            if (this.m_WalkState == WalkState.DashStop ||
                this.m_WalkState == WalkState.Dash)// -> Stand로 갈 때
            {
                var isBack = Mathf.Abs(DistanceAngle(this.m_DashTurnOffset, 0)) > 95 ? true : false;
                distanceAngle = DistanceAngle(this.m_WalkDirection + (isBack ? 180 : 0), this.m_DirectionX);
            }
            else
            {
                distanceAngle = DistanceAngle(this.m_WalkDirection, this.m_DirectionX);
            }

            if (Mathf.Abs(distanceAngle) > 15f)
            {
                this.SetWalkState(WalkState.StandTurn);
                return;
            }
        }

        // The walk vector is saved at dash start. The dash flag is cleared here and set again in
        // the Dash case below.
        if (state == WalkState.Dash)
        {
            this.m_DashWalkX = this.m_WalkX;
            this.m_DashWalkY = this.m_WalkY;

            if(this.m_Animator.enabled)
                this.m_Animator.SetBool("dash", false);
        }

        // Going from Walk to Stand folds the last stick direction into m_WalkDirection, for
        // example +90 for (1,0), with 180 more when walking backward. A redirection to StandTurn
        // above skips this step.
        if (this.m_WalkState == WalkState.Walk && state == WalkState.Stand)
        {
            var angle = Direction2Angle(this.m_WalkX, this.m_WalkY) + (this.m_WalkY < -0.2 ? 180 : 0);
            this.m_WalkDirection += angle;
        }

        // Leaving a dash undoes the dash offset. To StandTurn, only a backward dash (over 95°)
        // adds 180. Any other target subtracts m_DashTurnOffset. The offset is then reset.
        if (this.m_WalkState == WalkState.DashStop ||
            (this.m_WalkState == WalkState.Dash && state != WalkState.DashStop)) // -> Dash.End, Dash.End, (Dash.Walk, Dash.Walk_Back, Dash.Front)~Dash.End 플레이.
        {
            if (state == WalkState.StandTurn)
            {
                // Walk이 역행일 때.
                var isBack = Mathf.Abs(DistanceAngle(this.m_DashTurnOffset, 0)) > 95 ? true : false;
                this.m_WalkDirection += (isBack == true ? 180 : 0);
            }
            else
            {
                this.m_WalkDirection -= this.m_DashTurnOffset;
            }

            this.m_DashTurnOffset = 0.0f;
        }
        else if (this.m_WalkState == WalkState.Fall) // -> Fall.End, Front.Fall(~Fall.End)
        {
            if(this.m_Animator.enabled)
                this.m_Animator.SetBool("fall", false);
        }

        // Booster nodes are switched off whenever a dash is left, apart from the Dash-to-DashStop
        // step.
        if ((this.m_WalkState == WalkState.Dash && state != WalkState.DashStop) ||
            this.m_WalkState == WalkState.DashStop)
        {
            for (int i = 0; i < this.m_NodeBooster.Length; ++i)
            {
                this.m_NodeBooster[i].SetActive(false);
            }
        }

        // Entering any death state removes the special-item effect, zooms the FOV out for a
        // non-puppet, and drops a visible teleport effect.
        if (state == WalkState.Dead || state == WalkState.Hole_Dead || state == WalkState.Decay)
        {
            if (this.m_SpecialItemEffect != null)
            {
                EffectManager.Instance.DeactiveEffect(m_SpecialItemEffect);
                m_SpecialItemEffect = null;
            }

            if (!this.m_Puppet)
            {
                PlayManager.Instance.m_FovAnimation.BeginZoomOut();
            }

            if (m_DistanceFade.IsEffectVisible() && this.m_TeleportEffect != null)
            {
                EffectManager.Instance.DeactiveEffect(m_TeleportEffect);
            }
        }

        switch (state)
        {
            // The Megabot is exempt from this second 15° check. If the robot is still mid-turn
            // (StandTurn with the turn timer left), the animator flags and the timer are kept so
            // the turn can finish.
            case WalkState.Stand:
                {
                    var distanceAngle = DistanceAngle(this.m_WalkDirection, this.m_DirectionX);
                    if (Mathf.Abs(distanceAngle) > 15f && !IsMegabot())
                    {
                        this.SetWalkState(WalkState.StandTurn);
                        return;
                    }
                    else
                    {
                        if (this.m_WalkState != WalkState.StandTurn || this.m_TurnTimer <= 0.0f)
                        {
                            if (!IsMegabot())
                            {
                                if (this.m_Animator.enabled)
                                {
                                    this.m_Animator.SetBool("walk", false);
                                    this.m_Animator.SetBool("walkback", false);
                                    this.m_Animator.SetBool("dash", false);
                                    this.m_Animator.SetBool("fall", false);
                                }
                            }
                            else
                            {
                                if (this.m_Animator.enabled)
                                    this.m_Animator.SetInteger("walkstate", -1);
                            }
                            
                            this.m_TurnTimer = 0.0f;
                        }
                    }

                    break;
                }

            case WalkState.StandTurn:
                {
                    if (!IsMegabot())
                    {
                        if (this.m_Animator.enabled)
                        {
                            this.m_Animator.SetBool("walk", true);
                        }
                    }
                    else
                    {
                        if (this.m_Animator.enabled)
                        {
                            this.m_Animator.SetInteger("walkstate", 0);
                        }                     
                    }

                    // Stand checks this timer: while it is above zero, a Stand request coming from
                    // StandTurn leaves the walk animation flags set.
                    this.m_TurnTimer = 0.5f;
                    break;
                }

            case WalkState.Fall:
                {
                    if (this.m_Animator.enabled)
                        this.m_Animator.SetBool("fall", true);
                    this.m_Vel = 2.5f;
                    break;
                }

            // Megabot death sets the dead parameter to 1 when HP is gone (explosion and destroy
            // sound) and to 2 otherwise (timeout sound). Other robots switch to physics, break the
            // hinge if killed by a Megabot bomb, and are pushed up and back.
            case WalkState.Dead:
                {
                    this.HpLow(0, 0);
                    this.SetNavMeshAgent(false);

                    if (this.m_DistanceFade.IsEffectVisible())
                    {
                        Vector3 effectPos = new Vector3(this.transform.position.x, this.transform.position.y + 5f, this.transform.position.z);
                        EffectManager.Instance.Create(
                            EffectType.bolt_hit,
                            effectPos,
                            Quaternion.identity,
                            null,
                            null,
                            false
                        );
                    }

                    if (this.m_Animator.enabled)
                    {
                        if (!IsMegabot())
                            this.m_Animator.SetBool("walk", false);
                        else
                            this.m_Animator.SetInteger("walkstate", -1);
                    }

                    if (this.m_AIControl != null && this.m_AIControl.enabled)
                    {
                        this.AIEnable(false);
                    }

                    if (GameManager.Instance.m_Quality == Quality.Low || GameManager.Instance.m_Quality == Quality.Medium)
                        this.SetActiveShadowblob(false);

                    if (this.IsMegabot())
                    {
                        this.m_Animator.SetInteger("dead", m_Hp <= 0 ? 1 : 2);

                        if (this.m_Hp <= 0)
                        {
                            EffectManager.Instance.Create(
                                EffectType.fx_megabot_explosion,
                                this.transform.position,
                                Quaternion.identity
                            );

                            PlaySound("snd_mega_destroy");
                        }
                        else
                        {
                            PlaySound("snd_mega_mode_timeout");
                        }
                    }
                    else
                    {
                        this.RigidBodyEnable(true);
                        this.SetMeshLocalBound(this.m_Skin);

                        if (this.m_MegabotBombDead)
                        {
                            BrokenHinge();
                        }

                        if (this.m_ExplosionDead)
                        {
                            AddForce(Vector3.up * 10.0f - this.transform.forward * m_ExplosionDeadForce * 0.5f);
                        }
                        else
                        {
                            PlaySound("snd_robot_explosion_2", true, 0.7f);
                            // The push moves away from the shooter. A shooter in direction (1,0,0)
                            // gives a force of (-10, 10, 0); with no shooter the push is (0, 10,
                            // 0).
                            AddForce(Vector3.up * 10.0f - (this.m_Shootter == null
                            ? Vector3.zero
                            : (this.m_Shootter.transform.position - this.transform.position).normalized) * 10.0f);
                        }
                    }

                    PlayManager.Instance.SetDroneFall(this.m_Id);
                    
                    Vector3 pos = this.transform.position;
                    pos.y = 0f;
                    // The scar decal is placed at ground level under the robot. Damage over time
                    // also stops.
                    PlayManager.Instance.CreateDecal((int)DecalType.Scar, pos, new Vector3(1f, 1f, 1f));
                    this.m_DurationDamage = false;
                    PlayManager.Instance.m_DisplayTarget.SetActive(this.m_RobotData._weapon_type, false);
                    break;
                }

            case WalkState.Dash:
                {
                    // A Megabot that starts a dash while shooting loses all its bullets, shows
                    // overheat, and enters Reload. Every Megabot dash also starts with a delay
                    // timer.
                    if(IsMegabot())
                    {
                        if(IsShoot)//메가봇 돌진을 시작할 때
                        {
                            m_Bullet = 0;
                            if(!m_Puppet)
                                m_HUD.SetBullet(m_Bullet, MaxBullet, true);

                            if (this.m_Animator.enabled)
                                this.m_Animator.SetBool("overheat", true);
                            SetShootState(ShootState.Reload);
                        }

                        m_DashDelayTimer = m_MegabotDashStartDelayTime;
                    }

                    if(this.m_Animator.enabled)
                        this.m_Animator.SetBool("dash", true);
                    this.m_DashStopTime = 0.0f;
                    // From Stand or StandTurn, the dash goes straight forward (angle 0). Otherwise
                    // it follows the walk vector's angle. For example, (1,0) gives an offset of
                    // 90, and a forward walk (0,1) gives 360.
                    this.m_WalkY = this.m_WalkState == WalkState.Stand || this.m_WalkState == WalkState.StandTurn ? 1.0f : this.m_WalkY;

                    float angle = this.m_WalkState == WalkState.Stand || this.m_WalkState == WalkState.StandTurn ? 0 : Direction2Angle(this.m_WalkX, this.m_WalkY);
                    this.m_WalkDirection = this.m_DirectionX + angle;
                    this.m_DashTurnOffset = angle < 0 ? angle + 360 : angle;

                    if (!IsMegabot())
                    {
                        this.PlaySound("snd_robot_dash");
                    }

                    // 부스터 노드 비활성화.
                    if (this.m_NodeBooster.Length > 0)
                    {
                        // The booster index is 0 when m_DashTimer has reached 95% of s_DashFlyTime
                        // and 1 otherwise, plus 2 when the offset is more than 90° from forward.
                        // An offset of 200 therefore maps to 160 and adds 2. Only that index is
                        // enabled, so an index past the array leaves all boosters off.
                        int boosterIndex = m_DashTimer >= s_DashFlyTime * 0.95f ? 0 : 1;

                        float turbo = Mathf.Abs(m_DashTurnOffset > 180.0f ? m_DashTurnOffset - 360.0f : m_DashTurnOffset);
                        if (turbo > 90)
                            boosterIndex += 2;

                        for (int i = 0; i < this.m_NodeBooster.Length; ++i)
                        {
                            this.m_NodeBooster[i].SetActive(i == boosterIndex ? true : false);
                        }
                    }
                    break;
                }

            case WalkState.DashStop:
                {
                    if (this.m_Animator.enabled)
                        this.m_Animator.SetBool("dash", false);
                    float delayTime = !IsMegabot() ? s_DashStopTransitionTime : m_MegabotDashStopTransitionTime;
                    // The stop ends at m_DashStopTime plus a transition time that differs between
                    // Megabots and other robots.
                    this.m_DashTimer = this.m_DashStopTime + delayTime;
                    break;
                }

            case WalkState.Walk:
                {
                    if(!IsMegabot())
                    {
                        if (this.m_Animator.enabled)
                            this.m_Animator.SetBool("walk", true);
                    }
                    else
                    {
                        if (this.m_Animator.enabled)
                            this.m_Animator.SetInteger("walkstate", 0);                
                    }

                    break;
                }

            case WalkState.KnockBack:
                {
                    if(this.m_WalkState == WalkState.Dash)
                        this.m_Animator.SetBool("dash", false);

                    if (!IsMegabot())
                    {
                        this.m_Animator.SetBool("walk", false);
                    }
                    else
                    {
                        this.m_Animator.SetInteger("walkstate", -1);
                    }

                    // A collision effect appears halfway between this robot and its charging
                    // target, 5 units up, when the robot is visible and not a ghost.
                    if (!this.m_IsGhost && this.m_ChargingTarget != null && this.m_DistanceFade.IsEffectVisible()
                     && !this.m_IsGhost)
                    {
                        Vector3 pos = Vector3.Lerp(m_ChargingTarget.transform.position, transform.position, 0.5f);
                        pos.y += 5f;

                        EffectManager.Instance.Create(
                            EffectType.dash_collision,
                            pos,
                            Quaternion.identity
                        );
                    }

                    this.m_DistanceFade.SplashEffect();
                    break;
                }

            // Falling into a hole zeroes HP and clears the shooter. This stops UpdatePlayer from
            // following the shooter and stops the damage indicator.
            case WalkState.Hole_Dead:
                {
                    this.SetNavMeshAgent(false);
                    this.m_Hp = 0;
                    this.m_Shootter = null;

                    this.HpLow(0, 0);

                    if(this.m_Animator.enabled)
                        this.m_Animator.SetBool("walk", false);

                    if (this.m_AIControl != null && this.m_AIControl.enabled)
                    {
                        this.AIEnable(false);
                    }

                    if (GameManager.Instance.m_Quality == Quality.Low || GameManager.Instance.m_Quality == Quality.Medium)
                        this.SetActiveShadowblob(false);

                    this.RigidBodyEnable(true);
                    this.BrokenHinge();
                    this.SetMeshLocalBound(this.m_Skin);

                    if (this.m_LevelEnvironment != null)
                    {
                        // The robot is moved 4 units horizontally toward the hole center
                        // (environment position plus m_HoleOffset) at the center's height.
                        // m_HoleDeadVelocity is then rotated by the facing m_DirectionX about y
                        // and applied through Impact. Without a level environment, a plain upward
                        // force of 20 is used instead.
                        Vector3 center = this.m_LevelEnvironment.transform.position + this.m_HoleOffset;
                        Vector3 dir = center - this.transform.position;
                        dir.y = 0.0f;

                        Vector3 position = this.transform.position + dir.normalized * 4.0f;
                        position.y = center.y;
                        this.transform.position = position;

                        Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0.0f, this.m_DirectionX, 0.0f), Vector3.one);
                        Vector3 force = matrix.MultiplyPoint(this.m_HoleDeadVelocity);
                        StartCoroutine(this.Impact(force));

                        if (this.m_DistanceFade.IsEffectVisible())
                        {
                            EffectManager.Instance.Create(
                                EffectType.crashbot,
                                position,
                                Quaternion.Euler(270.0f, 0.0f, 0.0f),
                                null,
                                null,
                                false
                            );
                        }
                    }
                    else
                    {
                        this.AddForce(Vector3.up * 20.0f);
                    }

                    if (this.m_PlayerCheck == true)
                        CameraEffect.Instance.HoleDeathCameraEffect();

                    PlayManager.Instance.SetDroneFall(this.m_Id);
                    PlayManager.Instance.m_DisplayTarget.SetActive(this.m_RobotData._weapon_type, false);
                    PlaySound("snd_holedead");
                    break;
                }

            case WalkState.Decay:
                {
                    if (!this.m_IsGhost)
                        this.m_DistanceFade.DecayEffect(6.0f);
                    break;
                }
        }

        // The state is committed last, so the entry actions above can still read the previous
        // state. Every branch that returned early left the commit to its inner call.
        this.m_WalkState = state;
        this.m_WalkStateTimer = 0.0f;
    }

    /// <summary>
    /// Applies the same force at the end of three consecutive frames, for three times dir in total.
    /// </summary>
    private IEnumerator Impact(Vector3 dir)
    {
        for (int i = 0; i < 3; ++i)
        {
            yield return new WaitForEndOfFrame();
            this.AddForce(dir);
        }
    }

    private void UpdateMegabotCharging()//메가봇 스태미너를 충전시킬 아이템 감지.
    {
        if (!HasGhost())//특수로봇이 고스트라는 증표.
            return;
        if (m_WalkState == WalkState.Dash || m_WalkState == WalkState.DashStop)
            return;
        // The server is told only when a different item comes within 6 units. The remembered id is
        // not cleared when the Megabot moves away, so walking back onto the same item sends
        // nothing.
        ExplosionItem explosionItem = PlayManager.Instance.FindNearExplosionItem(transform.position, 6);
        if (explosionItem != null)
        {
            if (explosionItem.Id != m_MegabotChargingId)
            {
                m_MegabotChargingId = explosionItem.Id;
                GameManager.Instance.SendChargingObject(m_Id, explosionItem.Id, transform.position.x, transform.position.z);//메가봇이 정비소를 밟고있음(or 가깝게 접근) 을 서버로 송신.
            }
        }
    }

}
