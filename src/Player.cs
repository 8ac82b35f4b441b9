/*
 * Drives one robot in play: Awake caches components and snapshots every hinge joint, and the
 * static tuning values are filled once from the const table by LoadData and shared by all
 * instances. Update runs UpdatePlayer each frame, then snaps grounded walkers to height 0, caps
 * ragdoll speed, prunes missile lock-ons and refreshes the drone counter. LateUpdate runs after
 * animation, so it can turn the upper body, barrier and turret toward the aim angle and then place
 * the HUD. CheckGround and SetEnvironment track the level collider underfoot to switch between
 * bush, bunker and hole behaviour. OnDisable releases bullets, the ghost, broken hinges and the
 * special item, so the next enable starts from a known state.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public partial class Player : MonoBehaviour
{
    /// <summary>
    /// Public fields are assigned on the prefab; m_HingeJoint, m_RigidBody and m_Turret are used
    /// directly by Awake, the ragdoll helpers and LateUpdate.
    /// </summary>
    public Transform m_Muzzle;
    public float m_HitSuccessWavePower = 7f;
    public float m_HitSuccessWaveTime = 0.75f;
    public float m_HitSuccessWaveSpeed = 7f;
    public Transform m_UpperBody;
    public GameObject m_Shadowblob;
    public GameObject m_ShadowProjection;
    public GameObject m_ShadowAnchor;
    public GameObject[] m_RenderObject;
    public GameObject[] m_Models;
    public GameObject m_Turret;
    public GameObject[] m_NodeBooster;
    public GameObject m_TeleportEffect;
    public GameObject m_SpecialItemEffect;
    public bool m_Sound = true;
    public Rigidbody[] m_RigidBody;
    public HingeJoint[] m_HingeJoint;
    public Material m_LobbyMaterial;
    public SkinnedMeshRenderer[] m_SkinMesh;
    public float m_DamagePushDistance = 1.5f;
    public float m_ExplosionDeadForce = 60f;
    public Vector3 m_HoleDeadVelocity;
    public Vector3 m_HoleOffset;
    public Barrier m_Barrier;
    public Animator m_TurretAnimator;

    /// <summary>
    /// Health, shield and timers below belong to this instance; the s_ fields further down are
    /// static and shared by every Player.
    /// </summary>
    private int m_Hp;
    private int m_MaxHp;
    private ExplosionInfo m_ExplosionInfo;

    private int m_CharacterId;
    private int m_Id;
    private int m_Skin;
    private int m_Bullet;
    private int m_ShootCount;
    private int m_BombCount;
    private int m_SpecialItemLifeTime;
    private int m_DurationDamageValue;
    private int m_BulletId;
    /// <summary>
    /// Raw aim yaw in degrees; the DirectionX getter may return m_ShotDirectionX instead, but
    /// CameraDirection always returns this value.
    /// </summary>
    private float m_DirectionX;
    private float m_ShotDirectionX;
    private float m_SpecialItemValue;
    private float m_SpecialItemTimer;
    private float m_TurretShootTime;
    private float m_BushHideTimer;
    private float m_Shield;
    private float m_MaxShield;
    private float m_HudHeight;
    private float m_DashTurnOffset;
    private float m_WalkDirection;
    private float m_DashTimer;
    private float m_PowerTimer;
    private float m_ShadowblobHeight;
    private float m_ShootStateTime;
    private float m_WalkStateTimer;
    private float m_LeaveTimer;
    private float m_HitTimer;
    private float m_Vel;
    private float m_NeutralTimer;
    private float m_WalkX;
    private float m_WalkY;
    private float m_DashWalkX;
    private float m_DashWalkY;
    private float m_TurnTimer;
    private float m_SyncTimer;
    private float m_AnchorShootTime;    
    private float m_SplashContinueTime;
    private float m_SplashContinueAnchorTime;
    private float m_ReloadTimer;
    private float m_BuffMagneticTimer;
    private float m_BuffReloadSpeed;
    private float m_BuffSpeed;
    private float m_BuffFlyTime;
    private float m_ShieldRecoverTimer;
    private float m_TargetingTimer;
    private float m_DashStopTime;
    private float m_DashDelayTimer;
    private float m_TargetTimer;
    private float m_ReductionTime;
    private float m_ReductionScaleTimer;
    private float m_StealthAttackTimer;
    private float m_TeleportEffectTimer;

    private bool m_StealthAttack;
    private bool m_Reduction;
    private bool m_DurationDamage;
    private bool m_PlayerCheck;
    private bool m_Puppet;
    private bool m_IsGhost;
    private bool m_IsGrounded;
    private bool m_AdvanceShotConfirm;

    /// <summary>
    /// Every static value here is overwritten by LoadData from the const table and has its default
    /// of zero until LoadData has run.
    /// </summary>
    private static int s_ShieldRecoverValue;
    private static int s_ShieldRecoverDelay;
    private static int s_BarrierDefenseAngle;
    private static float s_DashFlyTime;
    private static float s_DashMinimum;
    private static float s_MegabotDashFlyTime;
    private static float s_MegabotDashMinimum;
    private static float s_MaxFlyTime;
    private static float s_MegabotMaxFlyTime;
    private static float s_DashChargeSpeed;
    private static float s_DashSpeed;
    private static float s_KnockBackTimeExplosionItem;
    private static float s_KnockBackSpeedExplosionItem;
    private static float s_SniperShootTime;
    private static float s_ChargingRange;
    private static float s_StealthAttackTime;
    private static float s_MissileTargetAimTime;
    private static float s_MissileTargetClearDelay;
    private static float s_SplashRange;
    private static int s_PowerCoolTime;
    private static float s_MissileRange;
    private static float s_MegaDashKnockback;
    private static float s_MegaShotRotationSpeed;
    private static float s_MegaLaserInterval;

    private string m_Killedby;
    /// <summary>
    /// Starts empty rather than null, so Nickname never returns null unless something assigns it.
    /// </summary>
    private string m_Nickname = string.Empty;

    private Player m_BombBallTarget;
    /// <summary>
    /// Fixed slots: three bomb balls, and sixteen cannon and sixteen missile bullets, sized once at
    /// construction.
    /// </summary>
    private BombBall[] m_BombBalls = new BombBall[3];
    private Collider m_HitLevelCollider;
    private _SKILLFUNC m_SpecialItemFunc;
    private int m_SpecialId = 0;
    private Vector3 m_Direction = Vector3.zero;
    private Vector3 m_BiasOffset = Vector3.zero;
    private Vector3 m_Scale = Vector3.one;
    private Vector3 m_ExplosionItemPos = Vector3.zero;
    private Vector3 m_Offset = Vector3.zero;
    private Target m_LastTarget = null;
    private Cannon[] m_CannonBullet = new Cannon[16];
    private Missile[] m_MissileBullet = new Missile[16];
    /// <summary>
    /// Bullets still tracked by this player; OnDisable clears each cannon's m_Attacker
    /// back-reference before emptying the list.
    /// </summary>
    private List<BulletInfo> m_BulletInfo = new List<BulletInfo>();
    private Animator m_Animator;
    public float m_RotateSpeed = 180f;
    public float m_UpperRotationSpeed = 240f;

    /// <summary>
    /// Position at the moment a bunker was left; UpdateEnvironment measures travel from here.
    /// </summary>
    private Vector3 m_LastPosition;
    private Vector3 m_LastCameraPosition = Vector3.zero;
    private Vector3 m_LastCameraSafePosition = Vector3.zero;
    private Vector3 m_LastTargetPosition;
    private Vector3 m_PivotTargetPosition;
    private float m_Gravity = -10f;
    private Camera m_HudCamera;
    private HUD m_HUD;
    private Player m_Ghost;
    private Player m_Shootter;
    private DistanceFade m_DistanceFade;
    private Blink m_Blink;
    private AIControl m_AIControl;

    /// <summary>
    /// Walk and shoot states start as Stand and Idle; Update and LateUpdate branch on m_WalkState
    /// and m_ShootState.
    /// </summary>
    private WalkState m_WalkState = WalkState.Stand;
    private ShootState m_ShootState = ShootState.Idle;
    private TurretState m_TurretState = TurretState.IDLE;
    private NavMeshAgent m_NavMeshAgent;
    private LevelEnvironment m_LevelEnvironment;
    private LevelEnvironment m_Bunker;
    private GameData.Robot m_RobotData;
    private EnvironmentType m_EnvironmentType;
    /// <summary>
    /// Filled in Awake with one entry per joint in m_HingeJoint, so RestoreHinge can rebuild joints
    /// after BrokenHinge has destroyed them.
    /// </summary>
    private HingeBackup[] m_HingeBackup;
    private bool m_HingeBroken = false;
    private bool m_OnExplosionItem = false;
    /// <summary>
    /// Grows through AddExtraSyncWeight and ExplosionItemExtraSyncWeight; nothing shown here lowers
    /// it.
    /// </summary>
    private float m_ExtraSyncWeight = 0.0f;
    /// <summary>
    /// Last drone count shown on the HUD, kept so UpdateDrone is called only when the count
    /// changes.
    /// </summary>
    private int m_DroneCount = 0;
    /// <summary>
    /// Smoothed aim yaw used for puppets; LateUpdate steps it toward DirectionX and
    /// AttackDirectionX returns it.
    /// </summary>
    private float m_BlendDirectionX;
    private float m_DurationDamageTimer;

    private float m_AniWalkDirection_W;
    private float m_AniWalkDirection_H;
    private float m_DashBlendDirection;
    private float m_MegaBotBias;
    private int m_MegabotChargingId;

    private float m_MoveFreezeTimer;

    public float m_SniperShootSpeed = 60f;
    public float m_DamageSlideDistance = 0.125f;
    public Rigidbody m_MoveCollider;
    private float m_JumpVel;
    private float m_KnockBackDelayTime;
    private float m_KnockBackFlyTime;

    private List<int> m_SingleSkill = new List<int>();

    // Dash 전용
    private Player m_ChargingTarget;
    private bool m_DashFullCharging;
    private bool m_ObjecCharging;
    private Rigidbody m_Collider;

    // Turret
    public Transform m_Bip;
    private float m_TurretStateTimer;
    private float m_TurretAnchorShootTime;
    public Transform[] m_TurretMuzzle;
    /// <summary>
    /// Turret reach and angle, 20 and 12 by default.
    /// </summary>
    private float m_TurretShootDistance = 20f;
    private float m_TurretShootAngle = 12f;

    private float m_ShootOverTimer;

    private float m_MegabotShootBeforeTimer = 0f;
    public GameObject m_MegabotShootOverEffect;

    private Vector3 m_MagabotShotLastPosition;
    private Vector3 m_MagabotShotLastDirection;

    public GameObject m_ShotgunTarget;
    /// <summary>
    /// Counts down in Update; when it reaches zero the shotgun target object is shown again.
    /// </summary>
    private float m_ShotgunTargetHideTimer;

    private bool m_MegabotBombDead;
    private bool m_ShootBullet = false;
    public bool m_ExplosionDead = false;

    // Turret Animation Event False 대비 안전장치
    private float m_TurretAnimationTime;
    private bool m_ScopeIn;

    // Single
    private int m_SinglePartsAtk;
    private int m_SinglePartsDef;
    private int m_SingleSkin;
    private float m_SingleCritical;
    private int m_SingleBuffAttackUp;
    private int m_SingleBuffArmor;
    private int m_SingleBarrierState;
    private float m_SingleBarrierHp;
    private float m_SingleBuffRangeup;
    private float m_SingleMaxHp;
    private int m_SingleBuffSpeed;
    private float m_SingleBuffReloadSpeed;
    private float m_SingleBuffDashUp;
    private float m_SingleBuffShieldSpeedUp;
    private float m_SingleBuffItemHealUp;
    private int m_SingleKill;
    private float m_SingleHitTime;
    private int m_SingleAttackerId;
    private int m_SinglePoint;

    /// <summary>
    /// Missile lock-on entries; Update drops locked ones whose target has died or gone stealthy.
    /// </summary>
    private List<LockOn> m_LockList = new List<LockOn>();

    private bool m_NaviMeshAgent = true;

    private Vector3 m_LaserBurnPos;
    private float m_BuffAttackDistance = 1f;
    private float m_BuffShieldSpeedUp = 1f;
    private bool m_InZone = true;
    /// <summary>
    /// Starts at -1.
    /// </summary>
    private int m_InLaserBurn = -1;
    public float m_MegabotDashStopTransitionTime = 0.25f;
    public float m_MegabotDashStartDelayTime = 1.425f;
    /// <summary>
    /// Current fade alpha driven by UpdateFade; starts at 1.
    /// </summary>
    private float m_FadeValue = 1f;

    public int CountBullet() { return m_Bullet; }
    public bool InZone { get { return m_InZone; } }
    public int InLaserBurn { get { return m_InLaserBurn; } }
    public bool Reduction { get { return m_Reduction; } }
    public Player BombBallTarget { get { return m_BombBallTarget; } set { m_BombBallTarget = value; } }
    public BombBall[] BombBall { get { return m_BombBalls; } }
    public int SpecialId { get { return m_SpecialId; } }
    public GameData.Robot RobotData { get { return m_RobotData; } }
    public int Hp { get { return m_Hp; } }
    public int MaxHp { get { return m_MaxHp; } }
    public float Shield { get { return m_Shield; } }
    public float MaxShield { get { return m_MaxShield; } }
    public int CharacterId { get { return m_CharacterId; } }
    public int Id { get { return m_Id; } }
    public int ShootCount { get { return m_ShootCount; } set { m_ShootCount = value; } }
    public int BombCount { get { return m_BombCount; } set { m_BombCount = value; } }
    public bool PlayerCheck { get { return m_PlayerCheck; } }
    public bool Puppet { get { return m_Puppet; } set { m_Puppet = value; } }
    public bool IsGhost { get { return m_IsGhost; } set { m_IsGhost = value; } }
    public string Nickname { get { return m_Nickname; } }
    public DistanceFade DistanceFade { get { return m_DistanceFade; } }
    public HUD hud { get { return m_HUD; } }

    /// <summary>
    /// Sniper robots keep the angle captured at shot time while in the Shoot state, so turning
    /// during the shot does not move the aim; every other case returns m_DirectionX. The setter
    /// always writes m_DirectionX, never the shot angle.
    /// </summary>
    public float DirectionX
    {
        get { if (m_RobotData._weapon_type == WeaponType.sniper && m_ShootState == ShootState.Shoot)
                return m_ShotDirectionX;

            return m_DirectionX;
        }
        set { m_DirectionX = value; }
    }

    public float AttackDirectionX
    {
        get
        {
            // Puppets report the smoothed angle that LateUpdate advances each frame, not the raw
            // target angle.
            return (m_Puppet) ? m_BlendDirectionX : DirectionX;
        }
    }

    public float WalkDirection
    {
        get
        {
            return m_WalkDirection;
        }
    }

    public float CameraDirection { get { return m_DirectionX; } }

    public WeaponType GetWeaponType()
    {
        return m_RobotData._weapon_type;
    }

    /// <summary>
    /// Caches components, turns the AI controller off, stores the start scale for OnEnable and
    /// records each hinge's body, connected body, anchor and axis. Both m_HingeJoint and
    /// m_HingeBackup are indexed by the same i, so the two arrays must stay the same length for
    /// RestoreHinge.
    /// </summary>
    void Awake()
    {
        m_Animator = GetComponent<Animator>();
        m_DistanceFade = GetComponent<DistanceFade>();
        m_Blink = GetComponent<Blink>();
        m_AIControl = GetComponent<AIControl>();

        if (m_AIControl != null)
        {
            m_AIControl.enabled = false;
        }

        m_Scale = transform.localScale;

        m_Collider = GetComponent<Rigidbody>();
        m_NavMeshAgent = GetComponent<NavMeshAgent>();

        m_HingeBackup = new HingeBackup[m_HingeJoint.Length];

        for (int i = 0; i < m_HingeJoint.Length; i++)
        {
            m_HingeBackup[i].body = m_HingeJoint[i].gameObject;
            m_HingeBackup[i].connectedBody = m_HingeJoint[i].connectedBody;
            m_HingeBackup[i].connectedAnchor = m_HingeJoint[i].connectedAnchor;
            m_HingeBackup[i].axis = m_HingeJoint[i].axis;
        }

        m_HingeBroken = false;
    }

    /// <summary>
    /// Marks the hinges broken and destroys every joint so the ragdoll parts separate; the
    /// m_HingeJoint entries are left pointing at destroyed components until RestoreHinge replaces
    /// them.
    /// </summary>
    void BrokenHinge()
    {
        m_HingeBroken = true;

        for (int i = 0; i < m_HingeJoint.Length; i++)
        {
            Destroy(m_HingeJoint[i]);
        }
    }

    /// <summary>
    /// Adds a fresh HingeJoint to each recorded body and copies back its connected body, anchor and
    /// axis, overwriting the array entries. Running it while the joints still exist would add a
    /// second joint to each body, which is why OnDisable checks m_HingeBroken first.
    /// </summary>
    void RestoreHinge()
    {
        m_HingeBroken = false;

        for (int i = 0; i < m_HingeBackup.Length; i++)
        {
            m_HingeJoint[i] = m_HingeBackup[i].body.AddComponent<HingeJoint>();
            m_HingeJoint[i].connectedBody = m_HingeBackup[i].connectedBody;
            m_HingeJoint[i].connectedAnchor = m_HingeBackup[i].connectedAnchor;
            m_HingeJoint[i].axis = m_HingeBackup[i].axis;
        }
    }

    /// <summary>
    /// Stores the shadow blob's starting local height.
    /// </summary>
    void Start()
    {
        m_ShadowblobHeight = m_Shadowblob.transform.localPosition.y;
    }

    /// <summary>
    /// Reads every tuning constant by name from the TableManager const table into the static
    /// fields, truncating integer ones with a cast. Because the fields are static, a call on any
    /// one Player changes the values for all of them.
    /// </summary>
    public void LoadData()
    {
        s_ShieldRecoverDelay = (int)TableManager.Instance.GetConst("RecoverDelay").value;
        s_ShieldRecoverValue = (int)TableManager.Instance.GetConst("RecoverValue").value;
        s_BarrierDefenseAngle = (int)TableManager.Instance.GetConst("barrier_defense_angle").value;
        s_DashFlyTime = TableManager.Instance.GetConst("DashFlyTime").value;
        s_DashMinimum = TableManager.Instance.GetConst("DashMinimum").value;
        s_MegabotDashFlyTime = TableManager.Instance.GetConst("MegabotDashFlyTime").value;
        s_MegabotDashMinimum = TableManager.Instance.GetConst("MegabotDashMinimum").value;
        s_MaxFlyTime = TableManager.Instance.GetConst("MaxFlyTime").value;
        s_MegabotMaxFlyTime = TableManager.Instance.GetConst("MegabotMaxFlyTime").value;
        s_DashChargeSpeed = TableManager.Instance.GetConst("DashChargeSpeed").value;
        s_DashSpeed = TableManager.Instance.GetConst("DashSpeed").value;
        s_KnockBackTimeExplosionItem = TableManager.Instance.GetConst("KnockBackTimeExplosionItem").value;
        s_KnockBackSpeedExplosionItem = TableManager.Instance.GetConst("KnockBackSpeedExplosionItem").value;
        s_SniperShootTime = TableManager.Instance.GetConst("SniperShootTime").value;
        s_ChargingRange = TableManager.Instance.GetConst("ChargingRange").value;
        s_ReduceScale = TableManager.Instance.GetConst("ReduceScale").value;
        s_StealthAttackTime = TableManager.Instance.GetConst("StealthAttackTime").value;
        s_MissileTargetAimTime = TableManager.Instance.GetConst("MissileTargetAimTime").value;
        s_MissileTargetClearDelay = TableManager.Instance.GetConst("MissileTargetClearDelay").value;
        s_SplashRange = TableManager.Instance.GetConst("splash_range").value;
        s_PowerCoolTime = (int)TableManager.Instance.GetConst("PowerCoolTime").value;
        s_MissileRange = TableManager.Instance.GetConst("MissileRange").value;
        s_MegaDashKnockback = TableManager.Instance.GetConst("MegaDashKnockback").value;
        s_MegaShotRotationSpeed = TableManager.Instance.GetConst("MegaShotRotationSpeed").value;
        s_MegaLaserInterval = TableManager.Instance.GetConst("MegaLaserInterval").value;
        s_MegaLaserFxDistance = TableManager.Instance.GetConst("MegaLaserFxDistance").value;
        s_MegaShotOverTime = TableManager.Instance.GetConst("MegaShotOverTime").value;
    }

    /// <summary>
    /// Gives every ragdoll body the same linear velocity plus a random spin about x and z, so the
    /// parts tumble differently.
    /// </summary>
    void AddForce(Vector3 vel)
    {
        for (int i = 0; i < m_RigidBody.Length; i++)
        {
            m_RigidBody[i].velocity = vel;
            m_RigidBody[i].angularVelocity = new Vector3(Random.Range(-10f, 10f), 0, Random.Range(40f, 1f));
        }
    }

    /// <summary>
    /// true makes the ragdoll bodies dynamic, hides the move collider and stops the animator; false
    /// reverses that. The main rigidbody is set kinematic with either argument.
    /// </summary>
    void RigidBodyEnable(bool enable)
    {
        for (int i = 0; i < m_RigidBody.Length; i++)
        {
            m_RigidBody[i].isKinematic = !enable;
        }

        m_Collider.isKinematic = true;

        if(m_MoveCollider != null)
        {
            m_MoveCollider.gameObject.SetActive(!enable);
        }

        m_Animator.enabled = !enable;
    }

    /// <summary>
    /// UpdatePlayer runs first, so the checks below see this frame's state.
    /// </summary>
    void Update()
    {
        UpdatePlayer(Time.deltaTime);

         // Only a non-puppet player passes its position to the sound manager.
         if (!Puppet)
        {
            SoundManager.Instance.SetPlayerPosition(transform.position);
        }

        if(m_ShotgunTargetHideTimer > 0f)
        {
            m_ShotgunTargetHideTimer -= Time.deltaTime;

            if (m_ShotgunTargetHideTimer <= 0f)
            {
                m_ShotgunTarget.SetActive(true);
            }
        }

        // While grounded and walking, standing or turning, height is forced to 0, so the walkable
        // floor is taken to be at y = 0.
        if (m_IsGrounded)
        {
            if (m_WalkState == WalkState.Walk || m_WalkState == WalkState.Stand || m_WalkState == WalkState.StandTurn)
            {
                Vector3 pos = transform.position;
                pos.y = 0f;
                transform.position = pos;
            }
        }

        // Caps ragdoll speed at 40 while dead: a body moving at 60 is scaled back to 40 along the
        // same direction.
        if(m_WalkState == WalkState.Dead || m_WalkState == WalkState.Hole_Dead)
        {
            for (int i = 0; i < m_RigidBody.Length; i++)
            {
                if (m_RigidBody[i].velocity.magnitude > 40f)
                {
                    m_RigidBody[i].velocity = m_RigidBody[i].velocity.normalized * 40f;
                }
            }
        }

        if(m_RobotData._weapon_type == WeaponType.missile)
        {
            // i advances only when nothing was removed, since RemoveAt shifts the next entry into
            // slot i; incrementing after a removal would skip it.
            for(int i=0; i<m_LockList.Count;)
            {
                if(m_LockList[i].locked == 1 && m_LockList[i].target != null)
                {
                    if (m_LockList[i].target.IsDead() || m_LockList[i].target.IsStealth())
                    {
                        Destroy(m_LockList[i].mark);
                        m_LockList.RemoveAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }
                else
                {
                    ++i;
                }
            }
        }

        ExplosionItemExtraSyncWeight();

        // Compares against the cached count so the HUD is touched only on a change, e.g. when
        // count goes from 2 to 3.
        if (!m_Puppet && m_HUD != null)
        {
            int count = PlayManager.Instance.DroneCount(m_Id);

            if (m_DroneCount != count)
            {
                m_DroneCount = count;

                m_HUD.UpdateDrone(count);
            }
        }

        // Single
        if (!m_Puppet)
        {
            // Singleplay only: updates the bots' scope-in and scope-out from this player's
            // position.
            if (GameManager.Instance.IsSingleplay())
            {
                SinglePlay.Instance.UpdateSingleBotScopeIn(Time.deltaTime, transform.position);
                PlayManager.Instance.UpdateSingleBotScopeOut(transform.position);
            }
        }
    }

    /// <summary>
    /// Adds to the running total; no upper limit is enforced.
    /// </summary>
    public void AddExtraSyncWeight(float value)
    {
        m_ExtraSyncWeight += value;
    }

    /// <summary>
    /// With a ghost, adds 0.5 once each time the player comes within splash range of an explosion
    /// item. The flag stops repeat adds while staying near, and resets on leaving, so leaving and
    /// re-entering adds another 0.5.
    /// </summary>
    void ExplosionItemExtraSyncWeight()
    {
        if (HasGhost() == false)
            return;

        ExplosionItem explosionItem = PlayManager.Instance.FindNearExplosionItem(transform.position, s_SplashRange);

        if (explosionItem != null)
        {
            if (!m_OnExplosionItem)
            {
                m_ExtraSyncWeight += 0.5f;
            }

            m_OnExplosionItem = true;
        }
        else
        {
            m_OnExplosionItem = false;
        }
    }

    /// <summary>
    /// Runs after animation, so the rotations set here replace or build on the pose the animator
    /// wrote this frame.
    /// </summary>
    void LateUpdate()
    {
        UpdateTargeting();

        // Points the shadow anchor along the horizontal part of the light direction, ignoring its
        // vertical part.
        if (m_ShadowAnchor != null)
        {
            Vector3 ldir = GamePlay.Instance.LightDirection;
            Quaternion r = Quaternion.LookRotation(new Vector3(ldir.x, 0f, ldir.z));
            m_ShadowAnchor.transform.rotation = r;
        }

        float dir = DirectionX;

        if (m_Puppet)
        {
            // Puppets pass BlendAngle a step of Time.deltaTime * m_UpperRotationSpeed, e.g. 240 ×
            // 1/60 = 4 per frame at 60 fps, and use the result for every rotation below.
            dir = m_BlendDirectionX = BlendAngle(m_BlendDirectionX, Time.deltaTime * m_UpperRotationSpeed, DirectionX);
        }

        if (m_UpperBody != null && !IsDead())
        {
            // Applies a turn about the local x axis on top of the animated rotation, e.g. body yaw
            // 90 and aim 120 gives -30.
            if (m_RobotData._weapon_type == WeaponType.cannon || m_RobotData._weapon_type == WeaponType.shotgun || m_RobotData._weapon_type == WeaponType.sniper)
            {
                float robotAngle = transform.rotation.eulerAngles.y;
                m_UpperBody.localRotation = Quaternion.Euler(robotAngle - dir, 0f, 0f)  * m_UpperBody.localRotation;
            }
            else if (m_RobotData._weapon_type == WeaponType.missile)
            {
                // Missile robots set a world rotation directly: fixed pitch 270 and yaw equal to
                // the aim.
                m_UpperBody.rotation = Quaternion.Euler(270f, dir, 0f);
            }
            else if (m_RobotData._weapon_type == WeaponType.megabot)
            {
                float robotAngle = transform.rotation.eulerAngles.y;
                float megabotOffset = 90f;
                // Replaces the local rotation rather than combining it, with a fixed extra 90 on
                // the x axis.
                m_UpperBody.localRotation = Quaternion.Euler(robotAngle - dir + megabotOffset, 0f, 0f);
            }
            else
            {
                // Character ids 10 and 15 take an extra 90 on the body angle before the difference
                // is applied about the z axis.
                float offset = m_CharacterId == 10 || m_CharacterId == 15 ? 90f : 0f;
                float robotAngle = transform.rotation.eulerAngles.y + offset;
                m_UpperBody.localRotation = Quaternion.Euler(0f, 0f, dir - robotAngle);
            }
        }

        if (m_Barrier != null)
        {
            // The barrier follows the aim only while the barrier skill is the active special item.
            if (m_SpecialItemFunc == _SKILLFUNC.BARRIER)
            {
                m_Barrier.Rotation(dir);
            }
        }

        if (m_Turret != null)
        {
            // Turret yaw is set only while it is active in the hierarchy.
            if (m_Turret.activeInHierarchy)
            {
                m_Turret.transform.rotation = Quaternion.Euler(0, dir, 0);
            }
        }

        UpdateHud();
    }

    /// <summary>
    /// Projects a point m_HudHeight above the player (through the transform, so scale applies) from
    /// the main camera's viewport onto the HUD camera's screen, then shifts it and moves the HUD
    /// there. Every path that does not reach the inner return hides the HUD, so it disappears
    /// whenever a check fails.
    /// </summary>
    void UpdateHud()
    {
        if (m_HUD != null)
        {
            var tr = m_HUD.transform;

            if (m_HUD.Visible && Camera.main != null && m_HudCamera != null)
            {
                // A puppet's HUD is placed only while its distance fade reports the effect as
                // visible.
                if (!m_Puppet || (m_Puppet && m_DistanceFade.IsEffectVisible()))
                {
                    Vector3 offset = transform.TransformPoint(Vector3.up * m_HudHeight);
                    Vector3 worldToView = Camera.main.WorldToViewportPoint(offset);
                    Vector3 position = m_HudCamera.ViewportToScreenPoint(worldToView);
                    // Scale relative to 16:9: 1920×1080 gives 1, 4:3 gives 0.75 and is raised to
                    // 1, and 21:9 gives about 1.31.
                    float aspect = (float)Screen.width / Screen.height * 0.5625f; // 16:9

                    if (aspect < 1f)
                    {
                        aspect = 1f;
                    }

                    // Shifts by -45 for a non-puppet and +20 for a puppet, in screen units scaled
                    // by the aspect factor.
                    position.y += (!m_Puppet ? -45 : 20) * aspect;
                    tr.position = m_HudCamera.ScreenToWorldPoint(position);

                    // Shown only when the point is in front of the camera (z > 0), the player is
                    // alive, and x and y do not exceed the screen width and height.
                    if (position.z > 0 && !IsDead() && position.x <= Screen.width && position.y <= Screen.height)
                    {
                        tr.gameObject.SetActive(true);

                        return;
                    }
                }
            }

            tr.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Duplicate ids are kept; GetSingleSkill hands out this same list, so callers can change it.
    /// </summary>
    public void AddSingleSkill(int id)
    {
        m_SingleSkill.Add(id);
    }

    public List<int> GetSingleSkill()
    {
        return m_SingleSkill;
    }

    /// <summary>
    /// Puts back the scale recorded in Awake each time the object is enabled.
    /// </summary>
    void OnEnable()
    {
        transform.localScale = m_Scale;
    }

    /// <summary>
    /// Clears each cannon's m_Attacker reference before emptying the list, then releases the ghost,
    /// hides the shadow, rebuilds broken hinges, clears the special item and hides the megabot
    /// effect, so a later enable starts from this state.
    /// </summary>
    void OnDisable()
    {
        for (int i = 0; i < m_BulletInfo.Count; i++)
        {
            Cannon cannon = m_BulletInfo[i].cannon;

            if (cannon)
            {
                cannon.m_Attacker = null;
            }
        }

        m_BulletInfo.Clear();

        // Release Ghost
        ReleaseGhost();

        SetActiveShadowblob(false);

        // Restore hinge
        if (m_HingeBroken)
        {
            RestoreHinge();
        }

        ClearSpecialItem();

        if (m_MegabotShootOverEffect != null)
        {
            m_MegabotShootOverEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Casts down from 1 unit above the pivot for 2 units on the Level layer, so ground up to 1
    /// unit below the feet counts. If that misses and the player is not in Fall, a 3-unit downward
    /// sweep of the move collider is tried; if both miss, grounded is cleared.
    /// </summary>
    void CheckGround()
    {
        RaycastHit hit;

        if (Physics.Raycast(transform.position + Vector3.up * 1f, Vector3.down, out hit, 2f, 1 << LayerMask.NameToLayer("Level")))
        {
            m_IsGrounded = true;
        }
        else if (m_WalkState != WalkState.Fall && m_MoveCollider && m_MoveCollider.SweepTest(Vector3.down, out hit, 3f))
        {
            m_IsGrounded = true;
        }
        else if (m_IsGrounded)
        {
            m_IsGrounded = false;
        }

        // Zone
        if (m_IsGrounded && m_HitLevelCollider != hit.collider)
        {
            m_HitLevelCollider = hit.collider;

            if (m_IsGhost == false)
            {
                LevelEnvironment le = hit.collider.gameObject.GetComponent<LevelEnvironment>();

                SetEnvironment(le);
            }
        }
    }

    /// <summary>
    /// Counts the bush timer down to zero, then handles the delayed bunker exit.
    /// </summary>
    void UpdateEnvironment()
    {
        // Bush
        if (m_EnvironmentType == EnvironmentType.BUSH && m_BushHideTimer > 0)
        {
            m_BushHideTimer -= Time.deltaTime;

            if (m_BushHideTimer <= 0)
            {
                m_BushHideTimer = 0f;
            }
        }

        // MK5 Bunker : 일정 거리 이동 후 상부 숨기기
        if (m_Bunker != null)
        {
            // Once the player is more than m_BunkerDistance from where the bunker was left, the
            // top is shown again (non-puppets only), a ghost-holder reports the exit, and m_Bunker
            // is cleared so this runs once.
            float distance = (m_LastPosition - transform.position).magnitude;

            if (distance > m_BunkerDistance)
            {
                if (!m_Puppet)
                {
                    m_Bunker.HideBunkerTop(false);
                }

                if (HasGhost())
                {
                    SendBunkerState(m_Id, false);
                }

                m_Bunker = null;
            }
        }
    }

    /// <summary>
    /// The previous environment is checked before it is replaced: leaving a bunker starts distance
    /// tracking from the current position, and any other change cancels it.
    /// </summary>
    void SetEnvironment(LevelEnvironment e)
    {
        if (m_LevelEnvironment != null && m_EnvironmentType == EnvironmentType.BUNKER)
        {
            // 이전 환경이 벙커일 경우.
            // 이동 거리 체크후 상부 숨기기 처리.
            m_Bunker = m_LevelEnvironment;
            m_LastPosition = transform.position;
        }
        else
        {
            // 이동 거리 능력 체크 취소.
            m_Bunker = null;
        }

        m_LevelEnvironment = e;

        if (e == null)
        {
            m_EnvironmentType = EnvironmentType.NONE;
            return;
        }

        m_EnvironmentType = e.m_Type;

        // Entering a bush resets the hide timer, so InBushView is false until the timer is set
        // again.
        if (e.m_Type == EnvironmentType.BUSH)
        {
            m_BushHideTimer = 0;
        }

        // Entering a bunker hides its top for a non-puppet and reports it when there is a ghost.
        if (e.m_Type == EnvironmentType.BUNKER)
        {
            if (!m_Puppet)
            {
                e.HideBunkerTop(true);
            }

            if (HasGhost())
            {
                SendBunkerState(m_Id, true);
            }
        }
        else if (e.m_Type == EnvironmentType.HOLE)
        {
            // A hole reports the death first when there is a ghost, then switches to Hole_Dead in
            // every case.
            if (HasGhost())
            {
                GameManager.Instance.SendHoleDead(m_Id);
            }

            SetWalkState(WalkState.Hole_Dead);
        }
    }

    void SendBunkerState(int id, bool bunker)
    {
        GameManager.Instance.SendSetBunkerState(id, bunker);
    }

    /// <summary>
    /// Dead players never count as in a bush.
    /// </summary>
    public bool InBush()
    {
        return m_EnvironmentType == EnvironmentType.BUSH && !IsDead();
    }

    public bool InBushView()
    {
        // True only while the bush timer is still positive.
        return m_EnvironmentType == EnvironmentType.BUSH && m_BushHideTimer > 0;
    }

    public bool InBunker()
    {
        return m_EnvironmentType == EnvironmentType.BUNKER;
    }

    public bool IsStealth()
    {
        // Stealth counts only while no stealth attack is under way; IsSingleStealth below ignores
        // the attack flag.
        if (m_SpecialItemFunc == _SKILLFUNC.STEALTH && !m_StealthAttack)
        {
            return true;
        }

        return false;
    }

    public bool IsBarrier()
    {
        if (m_SpecialItemFunc == _SKILLFUNC.BARRIER)
        {
            return true;
        }

        return false;
    }

    public bool IsReduction()
    {
        if (m_SpecialItemFunc == _SKILLFUNC.REDUCTION)
        {
            return true;
        }

        return false;
    }

    public bool IsSingleStealth()
    {
        if (m_SpecialItemFunc == _SKILLFUNC.STEALTH)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing when no HUD is attached.
    /// </summary>
    public void SetHUD(bool hud)
    {
        if (m_HUD != null)
        {
            m_HUD.SetVisible(hud);
        }
    }

    /// <summary>
    /// Steps m_FadeValue toward value with dt as the step (adjust is 1), applies it to the distance
    /// fade, and returns it.
    /// </summary>
    public float UpdateFade(float dt, float value)
    {
        const float adjust = 1f;
        m_FadeValue = BlendValue(m_FadeValue, dt / adjust, value);

        // At quality value 0 or Medium, the shadow blob is shown only once the fade is fully
        // opaque (1 or more).
        if ((int)GameManager.Instance.m_Quality == 0 || GameManager.Instance.m_Quality == Quality.Medium)
        {
            SetActiveShadowblob(m_FadeValue >= 1f);
        }

        DistanceFade.SetFadeAlpha(m_FadeValue);

        if (m_SpecialItemEffect != null)
        {
            // The special item effect stays visible for any fade above zero.
            m_SpecialItemEffect.SetActive(m_FadeValue > 0f ? true : false);
        }

        return m_FadeValue;
    }
}
