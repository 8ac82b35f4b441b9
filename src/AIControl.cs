/*
 * Drives a bot Player as a per-frame state machine. Update runs the block for m_State, reads
 * distances, timers and PlayManager hole checks, and issues Walk, Skill, SetDirection and Shoot
 * calls. Every transition goes through SetState, which applies the new state's entry action and
 * resets m_Timer and m_AnchorTimer. FindEnemy chooses between a nearby player and a nearby item,
 * using percentage constants that Start loads from TableManager. The state blocks are separate if
 * statements, so a state set by an earlier block is also run by a later block in the same frame,
 * and a final check sends any moving state that stalls to patrol.
 */
using UnityEngine;
using System;

public class AIControl : MonoBehaviour {
    /// <summary>
    /// dash, avoid and charging fire Player.Skill when SetState enters them; chase, get_item and
    /// miss_shoot have no entry action beyond the shared resets.
    /// </summary>
    public enum AIState {
        idle,
        patrol,
        chase,
        shoot,
        distance_keep,
        leave_target,
        dash,
        get_item,

        avoid,
        charging,
        miss_shoot,
    };

    public AIState m_State;
    Player m_Player;
    public Player m_Target;
    SpawnItem m_Item;
    /// <summary>
    /// Seconds since the last state change; SetState sets it to 0.
    /// </summary>
    float m_Timer;
    /// <summary>
    /// Patrol check clock: SetState sets it to 2, and the patrol block advances it in 0.5 s steps.
    /// </summary>
    float m_AnchorTimer;
    /// <summary>
    /// Seconds left before chase may dash again; set to 3 when a dash ends.
    /// </summary>
    float m_DashCoolTimer;
    /// <summary>
    /// Length in seconds of a non-beginner shoot state, chosen per weapon in OnEnable.
    /// </summary>
    float m_ShootCycle = 3;
    /// <summary>
    /// Movement mode during shoot, rolled as 0 to 2 on entering shoot; miss_shoot keeps whatever
    /// the last roll was.
    /// </summary>
    int m_RandomShootMove;

    /// <summary>
    /// Tuning values read in Start. s_ItemDetect, s_PatrolDash and s_TargetAvoid are percentages
    /// compared with Random.Range(0, 100); the charging, shoot, miss and avoid rates are weights
    /// for the pick in chase.
    /// </summary>
    float s_BotDistanceDetection;
    float s_ItemDistanceDetection;
    int s_ItemDetect;
    int s_PatrolDash;
    int s_TargetAvoid;
    float s_BotAttackDistance;
    int s_ChargingRate;
    int s_ShootRate;
    int s_ShootMissRate;
    int s_AvoidRate;
    /// <summary>
    /// Set when chase picks shoot or miss_shoot. While it holds, a non-beginner's chase leaves
    /// charging and avoid out of the pick, and FindEnemy prefers chase over avoid. It is cleared at
    /// the end of a shoot once the gun is reloading, empty or full.
    /// </summary>
    bool m_ShootState;
    /// <summary>
    /// True when PlayManager reports bot AI type 0; beginners shoot on a fixed 3 s cycle.
    /// </summary>
    bool m_Beginner;
    /// <summary>
    /// 3 s cooldown between sends of an idle bot outside the last survival zone to patrol.
    /// </summary>
    float m_StateCoolTimer;

    public bool NavMove
    {
        get { return m_NavMove; }
    }

    /// <summary>
    /// Stall detection: the last point where the bot had moved more than 1 unit.
    /// </summary>
    Vector3 m_Position;
    /// <summary>
    /// Time since the bot last moved more than 1 unit from m_Position.
    /// </summary>
    float m_MoveTimer;
    /// <summary>
    /// Position captured in OnEnable; FindPosition picks patrol points around it.
    /// </summary>
    Vector3 m_PivotPosition = Vector3.zero;
    /// <summary>
    /// Vector3.zero means no patrol point has been chosen yet; entering patrol resets it to that.
    /// </summary>
    Vector3 m_PatrolPosition = Vector3.zero;
    /// <summary>
    /// Heading opposite the target, computed when leave_target is entered.
    /// </summary>
    float m_LeaveAngle;
    bool m_NavMove;
    public float m_FindDistance = 30;
    /// <summary>
    /// Longest time the bot stays in distance_keep before switching to chase.
    /// </summary>
    public float m_DistanceKeepTime = 1.5f;

    // Use this for initialization
    void Start () {
        // Reads the tuning constants once; Update and FindEnemy rely on them having been loaded.
        s_BotDistanceDetection = TableManager.Instance.GetConst("ai_bot_distance_detection").value;
        s_ItemDistanceDetection = TableManager.Instance.GetConst("ai_bot_item_distance_detection").value;
        s_ItemDetect = (int)TableManager.Instance.GetConst("ai_bot_item_detect ").value;
        s_PatrolDash = (int)TableManager.Instance.GetConst("ai_patrol_dash").value;
        s_TargetAvoid = (int)TableManager.Instance.GetConst("ai_target_avoid").value;
        s_BotAttackDistance = TableManager.Instance.GetConst("ai_bot_attack_distance").value;
        s_ChargingRate = (int)TableManager.Instance.GetConst("ai_charging_rate").value;
        s_ShootRate = (int)TableManager.Instance.GetConst("ai_shoot_rate").value;
        s_ShootMissRate = (int)TableManager.Instance.GetConst("ai_shoot_miss_rate").value;
        s_AvoidRate = (int)TableManager.Instance.GetConst("ai_avoid_rate").value;
    }

    /// <summary>
    /// Runs on each enable, so the Player reference, pivot, beginner flag and shoot cycle are
    /// refreshed every time the component is turned back on.
    /// </summary>
    void OnEnable()
    {
        m_NavMove = false;
        m_Player = GetComponent<Player>();
        m_Beginner = PlayManager.Instance.GetBotAIType() == 0 ? true : false;
        if (m_Player != null)
        {
            m_PivotPosition = m_Player.gameObject.transform.position;
        }
        switch (m_Player.GetWeaponType())
        {
        case WeaponType.vulcan: m_ShootCycle = 1f; break;
        case WeaponType.cannon: m_ShootCycle = 1.5f; break;
        case WeaponType.flame: m_ShootCycle = 4f; break;
        default: m_ShootCycle = 2f; break;
        }
    }

    void Update () {
        // States that need a target fall back to idle as soon as the target reference becomes
        // null, and the frame ends there.
        if (m_Target == null)
        {
            if (m_State == AIState.avoid ||
                m_State == AIState.chase ||
                m_State == AIState.distance_keep ||
                m_State == AIState.charging ||
                m_State == AIState.shoot ||
                m_State == AIState.miss_shoot)
            {
                SetState(AIState.idle);
                return;

            }
        }
        if (m_Item == null && m_State == AIState.get_item)
        {
            SetState(AIState.idle);
            return;
        }
        // Keeps the previous value so the shoot block can detect the single frame in which m_Timer
        // crosses the firing moment.
        float oldTimer = m_Timer;
        m_Timer += Time.deltaTime;
        // Both cooldowns count down and are clamped at zero, never going negative.
        if (m_StateCoolTimer > 0f)
        {
            m_StateCoolTimer -= Time.deltaTime;
            if (m_StateCoolTimer <= 0f) m_StateCoolTimer = 0f;
        }
        if (m_DashCoolTimer > 0f)
        {
            m_DashCoolTimer -= Time.deltaTime;
            if (m_DashCoolTimer <= 0f) m_DashCoolTimer = 0f;
        }
        if (m_State == AIState.idle)
        {
            m_Player.Walk(0, 0);
            // In last-man-standing mode, a bot outside the last safe zone goes to patrol, which
            // then heads for a point from the survival zone; the 3 s cooldown keeps this from
            // retriggering every frame. Otherwise FindEnemy sets its own state on success, and
            // patrol follows only when it finds nothing.
            if (GameManager.Instance.m_GameType == GameType._LASTMANSTANDING &&
                !PlayManager.Instance.m_SurvivalZone.InLastZone(this.transform.position) && m_StateCoolTimer <= 0f)
            {
                m_StateCoolTimer = 3f;
                SetState(AIState.patrol);
            }
            else if (!FindEnemy()) SetState(AIState.patrol);
        }
        if (m_State == AIState.patrol)
        {
            // A fresh point is drawn up to 11 times until one is not in a hole; if all 11 land in
            // holes, the last one is kept. The bot does not walk in the frame the point is chosen.
            if (m_PatrolPosition == Vector3.zero)
            {
                int safe = 0;
                do {
                    if (GameManager.Instance.m_GameType == GameType._LASTMANSTANDING &&
                        !PlayManager.Instance.m_SurvivalZone.InLastZone(this.transform.position))
                    {
                        m_PatrolPosition = PlayManager.Instance.m_SurvivalZone.FindPosition();
                    }
                    else
                    {
                        m_PatrolPosition = FindPosition(m_PivotPosition);
                    }
                    if (!PlayManager.Instance.InHole(m_PatrolPosition)) break;
                    safe++;
                } while (safe <= 10);
            }
            else
            {
                // Arriving within 3 units ends the patrol in idle. After a 0.5 s grace period, a
                // hole 4 units ahead also ends it.
                float distance = (m_PatrolPosition - this.gameObject.transform.position).magnitude;
                if (distance < 3)
                {
                    SetState(AIState.idle);
                }
                else if (m_Timer > 0.5f && PlayManager.Instance.InHole(this.transform.position + this.transform.forward * 4))
                {
                    SetState(AIState.idle);
                }
                else
                {
                    UpdateLook(m_PatrolPosition - this.gameObject.transform.position);
                    if (!m_Player.IsDash())
                    {
                        m_Player.Walk(0, 1);
                    }
                }
            }
            // After SetState the anchor is 2 and m_Timer is 0, so the first check comes at m_Timer
            // 1.5 s and then every 0.5 s. The twelfth step lifts the anchor to 8 at m_Timer 7 s,
            // ending the patrol in idle. Each earlier step looks for enemies and, if none is
            // found, gives an s_PatrolDash percent chance of a forward dash.
            float delta = 0.5f;
            if (m_AnchorTimer <= m_Timer + delta)
            {
                m_AnchorTimer += delta;
                if (m_AnchorTimer >= 8f)
                {
                    SetState(AIState.idle);
                }
                else if (!FindEnemy())
                {
                    int rate = UnityEngine.Random.Range(0, 100);
                    if (rate < s_PatrolDash)
                    {
                        m_Player.Walk(0, 1);
                        m_Player.Skill(true);
                    }
                    else
                    {
                        SetState(AIState.patrol);
                    }
                }
            }
        }
        // The dash fired on entry runs first. After it ends, the bot backs up until m_Timer
        // reaches 1 s and goes idle once m_Timer passes 1.5 s. Because the timer counts from
        // entry, a dash longer than 1.5 s goes straight to idle.
        if (m_State == AIState.avoid)
        {
            if (m_Target != null && m_Target.IsStealth())
            {
                SetState(AIState.idle);
                return;
            }
            if (!m_Player.IsDash())
            {
                if (m_Timer < 1)
                    m_Player.Walk(0, -1);
                if (m_Timer > 1.5)
                    SetState(AIState.idle);
            }
        }
        if (m_State == AIState.chase)
        {
            if (m_Target != null && m_Target.IsStealth())
            {
                SetState(AIState.idle);
                return;
            }
            Vector3 direction = m_Target.gameObject.transform.position - this.gameObject.transform.position;
            float distance = direction.magnitude;
            float attackDistance = s_BotAttackDistance;
            // Within attack range, the next state is a weighted pick from charging, shoot,
            // miss_shoot and avoid. With weights 10, 50, 20 and 20 the total is 100; a roll of 55
            // drops to 45 after the first weight and to -5 after the second, so shoot is chosen.
            // If every weight is 0, the roll is 0, never goes negative, and the state becomes
            // idle.
            if (distance < attackDistance)
            {
                int[] weight;
                if (m_ShootState && !m_Beginner)
                    weight = new int[]{ 0, s_ShootRate, s_ShootMissRate, 0 };
                else
                    weight = new int[]{ s_ChargingRate, s_ShootRate, s_ShootMissRate, s_AvoidRate };
                AIState[] next = new AIState[]{ AIState.charging, AIState.shoot, AIState.miss_shoot, AIState.avoid };
                int weightTotal = 0;
                for (int i = 0; i < weight.Length; i ++) {
                    weightTotal += weight[i];
                }
                int value = UnityEngine.Random.Range(0, weightTotal);
                AIState nextState = AIState.idle;
                for (int i = 0; i < weight.Length; i ++) {
                    value -= weight[i];
                    if (value < 0) {
                        nextState = next[i];
                        break;
                    }
                }
                if (nextState == AIState.shoot || nextState == AIState.miss_shoot)
                    m_ShootState = true;
                SetState(nextState);
            }
            else if (PlayManager.Instance.InHole(this.transform.position + this.transform.forward * 4))
            {
                SetState(AIState.idle);
            }
            else 
            {
                // A long-range dash needs the target at least three quarters of the way from
                // attack distance to detection distance (attack 10 and detection 30 give 25). It
                // also needs no dash running, the cooldown spent, the facing test passed and no
                // hole 10 units ahead. Otherwise the bot turns toward the target and walks.
                if (distance >= Mathf.Lerp(attackDistance, s_BotDistanceDetection, 0.75f) &&
                    !m_Player.IsDash() &&
                    m_DashCoolTimer <= 0f &&
                    Vector3.Dot(direction.normalized, transform.forward) >= Mathf.Cos(30f) &&
                    !PlayManager.Instance.InHole(this.transform.position + this.transform.forward * 10))
                {
                    SetState(AIState.dash);
                }
                else
                {
                    UpdateLook(m_Target.gameObject.transform.position - this.gameObject.transform.position);
                    m_Player.Walk(0, 1);
                }
            }
        }
        if (m_State == AIState.get_item)
        {
            // Null items are handled at the top of Update; a hidden item also ends the approach.
            if (m_Item != null && m_Item.IsHide())
            {
                SetState(AIState.idle);
                return;
            }
            if (PlayManager.Instance.InHole(this.transform.position + this.transform.forward * 4))
            {
                SetState(AIState.patrol);
            }
            else
            {
                UpdateLook(m_Item.transform.position - this.gameObject.transform.position);
                m_Player.Walk(0, 1);
            }
        }
        if (m_State == AIState.distance_keep)
        {
            // The bot backs away while facing the target, so the hole probe looks 4 units behind
            // it. Moving beyond the target's own AttackDistance, or staying past
            // m_DistanceKeepTime, switches to chase.
            if (m_Target == null || (m_Target != null && m_Target.IsStealth()))
            {
                SetState(AIState.idle);
                return;
            }
            float distance = (m_Target.gameObject.transform.position - this.gameObject.transform.position).magnitude;
            float distanceTarget = m_Target.AttackDistance;
            if (distance > distanceTarget || m_Timer > m_DistanceKeepTime)
            {
                SetState(AIState.chase);
            }
            else if (PlayManager.Instance.InHole(this.transform.position - this.transform.forward * 4))
            {
                SetState(AIState.patrol);
            }
            else
            {
                float distance2 = (m_Target.gameObject.transform.position - this.gameObject.transform.position).magnitude;
                // Under 0.5 units the heading is left as it is.
                if (distance2 > 0.5f)
                {
                    UpdateLook(m_Target.gameObject.transform.position - this.gameObject.transform.position);
                }
                m_Player.Walk(0, -1);
            }
        }
        // Charging lasts while the Player reports the dash started by SetState, then returns to
        // idle.
        if (m_State == AIState.charging)
        {
            if (m_Target == null || (m_Target != null && m_Target.IsStealth()))
            {
                SetState(AIState.idle);
                return;
            }
            if (!m_Player.IsDash())
            {
                SetState(AIState.idle);
            }
        }
        if (m_State == AIState.leave_target)
        {
            if (m_Timer > 4)
            {
                SetState(AIState.idle);
            }
            else if (PlayManager.Instance.InHole(this.transform.position + this.transform.forward * 4))
            {
                SetState(AIState.patrol);
            }
            else
            {
                // Each frame DirectionX moves toward m_LeaveAngle by m_LeaveAngle × deltaTime /
                // 0.25 without overshooting, so starting from 0 it arrives in about 0.25 s. The
                // state ends after 4 s or at a hole ahead.
                float angle = m_LeaveAngle;
                m_Player.SetDirection(BlendValue(m_Player.DirectionX, angle * Time.deltaTime / 0.25f, angle));
                m_Player.Walk(0, 1);
            }
        }
        if (m_State == AIState.shoot || m_State == AIState.miss_shoot)
        {
            if (m_Target != null && m_Target.IsStealth())
            {
                SetState(AIState.idle);
                return;
            }
            // Non-beginners hold the state for m_ShootCycle seconds and fire at a quarter of it;
            // vulcan, for example, fires at 0.25 s and ends after 1 s. Beginners fire at 1.5 s and
            // end after 3 s. One shot is fired per state, in the frame m_Timer passes shootTime.
            float endTime = m_Beginner ? 3f : m_ShootCycle;
            if (m_Timer > endTime)
            {
                // Ending with the gun reloading, empty or full clears m_ShootState, so chase may
                // pick charging or avoid again.
                if (m_Player.IsReload() || m_Player.CountBullet() == 0 || m_Player.CountBullet() == m_Player.MaxBullet)
                    m_ShootState = false;
                SetState(AIState.idle);
            }
            else
            {
                float distance = (m_Target.gameObject.transform.position - this.gameObject.transform.position).magnitude;
                if (distance > 0.5f)
                {
                    Vector3 offset = Vector3.zero;
                    // A miss shot aims beside the target, with an offset along transform.right
                    // that grows to 10 units over the first second.
                    if (m_State == AIState.miss_shoot)
                    {
                        offset = transform.right * 10f * (m_Timer < 1f ? m_Timer: 1f);
                    }
                    UpdateLook(m_Target.gameObject.transform.position - this.gameObject.transform.position + offset);
                }
                float shootTime = m_Beginner ? 1.5f : m_ShootCycle * 0.25f;
                if (shootTime >= oldTimer && shootTime < m_Timer)
                {
                    // A missile bot beyond robot 11's attack distance gives up instead of firing;
                    // otherwise the missile is aimed through PlayManager.FindTarget with the
                    // target's Id.
                    if (m_Player.GetWeaponType() == WeaponType.missile && m_Target != null)
                    {
                        if (distance > TableManager.Instance.GetRobot(11).attackdistance)
                        {
                            SetState(AIState.idle);
                        }
                        else
                        {
                            m_Player.AIMissileShoot(PlayManager.Instance.FindTarget(0, m_Target.Id));
                        }
                    }
                    else
                        m_Player.Shoot();
                }
                // Mode 0, or any target closer than 10 units, backs away; modes 1 and 2 walk on
                // the other axis with opposite signs.
                if (m_RandomShootMove == 0 || distance < 10)
                    m_Player.Walk(0, -1f);
                if (m_RandomShootMove == 1)
                    m_Player.Walk(1, 0);
                if (m_RandomShootMove == 2)
                    m_Player.Walk(-1, 0f);
            }
        }
        if (m_State == AIState.dash)
        {
            if (!m_Player.IsDash())
            {
                // Blocks another chase dash for 3 s.
                m_DashCoolTimer = 3f;
                SetState(AIState.idle);
            }
        }
        // Stall check for the moving states: if the bot stays within 1 unit of m_Position for more
        // than 0.5 s, it is sent to patrol.
        if (m_State == AIState.patrol ||
            m_State == AIState.get_item ||
            m_State == AIState.distance_keep ||
            m_State == AIState.avoid ||
            m_State == AIState.leave_target ||
            m_State == AIState.chase)
        {
            if ((transform.position - m_Position).magnitude > 1f)
            {
                m_Position = transform.position;
                m_MoveTimer = 0;
            }
            else
            {
                m_MoveTimer += Time.deltaTime;
                if (m_MoveTimer > 0.5f)
                {
                    SetState(AIState.patrol);
                }
            }
        }
    }

    /// <summary>
    /// Searches for a player within s_BotDistanceDetection and an item within
    /// s_ItemDistanceDetection. When both are found, s_ItemDetect percent of rolls go for the
    /// player (avoid at s_TargetAvoid percent, else chase) and the rest go for the item. A lone
    /// player leads to avoid only for beginners or bots not in a shooting streak, and a lone item
    /// is always taken. A stealthed player matches no branch even with an item near, so nothing is
    /// set and the method returns false; true means a state was requested.
    /// </summary>
    bool FindEnemy()
    {
        Player player = PlayManager.Instance.FindTarget(this.gameObject, this.transform.position, s_BotDistanceDetection, m_Player.InBush(), null);
        SpawnItem item = PlayManager.Instance.FindItem(this.transform.position, s_ItemDistanceDetection);
        if (player != null && !player.IsStealth() && item != null) {
            int rate = UnityEngine.Random.Range(0, 100);
            if (rate < s_ItemDetect) {
                m_Target = player;
                int rate2 = UnityEngine.Random.Range(0, 100);
                if (rate2 < s_TargetAvoid)
                {
                    SetState(AIState.avoid);
                }
                else
                {
                    SetState(AIState.chase);
                }
            }
            else {
                m_Item = item;
                SetState(AIState.get_item);
            }
        }
        else if (player != null && !player.IsStealth() && item == null) {
            m_Target = player;
            int rate2 = UnityEngine.Random.Range(0, 100);
            if (rate2 < s_TargetAvoid)
            {
                if (m_Beginner || !m_ShootState) 
                    SetState(AIState.avoid);
                else
                    SetState(AIState.chase);
            }
            else
            {
                SetState(AIState.chase);
            }
        }
        else if (item != null && player == null) {
            m_Item = item;
            SetState(AIState.get_item);
        }
        else {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Only the x and z parts count; height is ignored.
    /// </summary>
    void UpdateLook(Vector3 dir)
    {
        float angle = Direction2Angle(dir.x, dir.z);
        m_Player.SetDirection(angle);
    }

    /// <summary>
    /// Returns a heading in degrees measured from +z: (1, 0) gives 90, (-1, 0) gives 270, and (0,
    /// 1) gives 360 because x is not positive. Near-zero vectors return 0.
    /// </summary>
    static float Direction2Angle(float x, float y)
    {
        float angle;
        float sqrt = Mathf.Sqrt(x * x + y * y);
        if (sqrt <= 0.000001f) {
            return 0;
        }
        angle = Mathf.Acos(y / sqrt) * 180 / 3.1415927f;
        if (x > 0)
            return angle;
        else
            return 360 - angle;
    }

    /// <summary>
    /// Returns d1 minus d2 wrapped into the range from -180 up to but not including 180: 10 and 350
    /// give 20, while 350 and 10 give -20.
    /// </summary>
    static float DistanceAngle(float d1, float d2)
    {
        float d = d1 - d2;
        if (d < 0)
            d = 360 - -d % 360;
        else
            d %= 360;
        if (d >= 180)
            return d - 360;
        return d;
    }

    /// <summary>
    /// Steps value toward dest by dvalue and stops at dest: value 10, step 5 and dest 12 give 12,
    /// while dest 0 gives 5.
    /// </summary>
    static float BlendValue(float value, float dvalue, float dest)
    {
        if (dest > value) {
            return value + dvalue > dest ? dest : (value + dvalue);
        }
        return value - dvalue < dest ? dest : (value - dvalue);
    }

    /// <summary>
    /// Re-entering the current state returns at once, so timers and entry actions are not repeated.
    /// Entering idle drops the target, and entering patrol clears the patrol point. leave_target,
    /// avoid and charging read m_Target, so a target must be set before they are entered. m_Timer
    /// and m_AnchorTimer are reset last on every change.
    /// </summary>
    void SetState(AIState state)
    {
        if (m_State == state) return;
        if (state == AIState.idle)
        {
            m_Target = null;
        }
        if (state == AIState.patrol)
        {
            m_PatrolPosition = Vector3.zero;
        }
        if (state == AIState.shoot)
        {
            m_RandomShootMove = UnityEngine.Random.Range(0, 3);
        }
        if (state == AIState.leave_target)
        {
            Vector3 direction = m_Target.gameObject.transform.position - this.gameObject.transform.position;
            float angle = Direction2Angle(direction.x, direction.z);
            m_LeaveAngle = angle + 180;
        }
        if (state == AIState.patrol || state == AIState.leave_target || state == AIState.chase)
        {
            m_Position = transform.position;
            m_MoveTimer = 0;
        }
        if (state == AIState.dash)
        {
            m_Player.Walk(0, 1);
            m_Player.Skill(true);
        }
        if (state == AIState.avoid)
        {
            m_Player.Walk(0, -1);
            m_Player.Skill(true);
            UpdateLook(m_Target.gameObject.transform.position - this.gameObject.transform.position);
        }
        if (state == AIState.chase)
        {
        }
        if (state == AIState.get_item)
        {
        }
        if (state == AIState.charging)
        {
            m_Player.Walk(0, 1);
            m_Player.Skill(true);
            UpdateLook(m_Target.gameObject.transform.position - this.gameObject.transform.position);
        }
        if (state == AIState.miss_shoot)
        {
            
        }
        m_State = state;
        m_AnchorTimer = 2f;
        m_Timer = 0f;
    }

    /// <summary>
    /// Returns a random point up to 30 units from pos on x and z, corrected by
    /// PlayManager.GetSafePosition.
    /// </summary>
    Vector3 FindPosition(Vector3 pos)
    {
        Vector3 position = pos;
        position.x += UnityEngine.Random.Range(-30f, 30f);
        position.z += UnityEngine.Random.Range(-30f, 30f);
        position = PlayManager.Instance.GetSafePosition(position, transform.position, 0);
        return position;
    }

    /// <summary>
    /// Lets other code force a new target; if the bot is already chasing, only the target changes
    /// and the timers keep running.
    /// </summary>
    public void TargetChange(Player target)
    {
        m_Target = target;
        SetState(AIState.chase);
    }
}
