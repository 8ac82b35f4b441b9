using UnityEngine;
using System;
using System.Timers;
using System.Collections.Generic;

public class Drone : MonoBehaviour {
    private enum DroneState {
        IDLE,
        GUARD,
        FALL,
        ATTACK
    }
     private DroneState m_State;

    public Rigidbody    m_Rigidbody;
    public float        m_TestFallTime;

    public LineRenderer m_LineRenderer;
    public Color[]      m_LineColor;

    public GameObject   m_ParticleShoot;
    public GameObject   m_ParticleHit;

    public Animator     m_Animator;
    public GameObject[] m_Boost;

    public GameObject m_DroneGrenedebullet;

    private Player      m_Owner;
    private DroneType m_Type = DroneType.VULCAN;
    private GameObject[] m_PassList;

    private int         m_Id;

    private int         m_LifeTime = -1;
    private EnvironmentType m_EnvironmentType = EnvironmentType.NONE;
    private float m_EnvironmentTimer;
    private float m_Timer;

    private float m_FadeValue = 1;

    private float m_ColEffectTimer;

    private float m_TargetingTimer;
    private float m_DronePerceiveRange = 30;
    private float m_DroneAttackRange = 20;
    private float m_DroneAttackAngle = 60;

    private float m_StateTimer;
    private float m_ShootTimer;
    public float m_MaxSpeed = 24;
    private float m_CurSpeed;
    public float m_LineLifeTime = 0.06f;
    public float m_ParticleLifeTime = 0.15f;

    private float m_CreateTime;
    private float m_RotationTarget;

    private List<int> m_BulletIds = new List<int>();
    private Cannon[] m_CannonBullet = new Cannon[Define.MAX_CANNON_BULLET_ID];

    private float m_ShootTime;
    private float m_AttackBoundDistance1;    // 떨어지는 최소지점길이
    private float m_AttackBoundDistance2;    // 떨어지는 최대지점길이

    public float m_GuardDistance = 16;

    private float m_Scandelaytime;
    private float m_ScanRange;

    private int m_BulletId;
    private Vector3 m_StartPos;
    private Quaternion m_StartRotation;
    private Target m_AttackTarget;
    private bool m_InAngle;

    private DistanceFade m_DistanceFade;
    private bool m_Special;

    private GameData.Robot m_RobotData;

    public SkinnedMeshRenderer m_SkinnedMesh;
    public Material[] m_Material;

    private float m_AttackDelay;

    private Player m_ScanTarget;
    private float m_ScanTimer;

    private Vector3 m_PrePos;

    public int m_ShootCount;
    public int m_BombCount;

    public DroneType Type
    {
        get { return m_Type; }
    }

    public int Id
    {
        get { return m_Id; }
    }

    public int OwnerId
    {
        get { return m_Owner.Id; }
    }

    public int LifeTime
    {
        get { return m_LifeTime; }
    }

    public DistanceFade DistanceFade
    {
        get { return m_DistanceFade; }
    }

    private float m_SingleBuffAttack;

	private void Awake()
    {
        m_DistanceFade = GetComponent<DistanceFade>();

        m_ShadowblobHeight = m_Shadowblob.transform.localPosition.y;
        m_AttackDelay = UnityEngine.Random.RandomRange(0, 1.0f);
    }

    public bool Special
    {
        get { return m_Special; }
    }

    public GameData.Robot RobotData
    {
        get { return m_RobotData; }
    }

    public void Init(int id, int state, int createtime, int owner, int lifetime, int type, bool special)
    {
        m_LineRenderer.enabled = false;
        m_Id                = id;
        m_LifeTime          = lifetime;
        m_InAngle = false;

        m_TargetingTimer    = 0;
        m_SingleBuffAttack = 0;
        m_Type = (DroneType)type;
        m_Special = special;
        
        if(m_LifeTime != -1)
            m_Timer         = 0.0f;

        m_DroneGrenedebullet.SetActive(false);

        m_Owner             = PlayManager.Instance.FindPlayer(owner);
        // A state of 0 plays the start clip. Any other state plays normal idle.
        PlayAnimaition(m_Type, state == 0 ? 0 : 1);
        PlayBoost(2);

        transform.position  = m_Owner.transform.position;
        // Offsets the wander phase by drone id so that several drones do not trace the same path.
        // Id 41 adds 41 % 40 * 2.7 = 2.7 seconds, and the offsets repeat every 40 ids.
        m_CreateTime        = createtime + id % 40 * 2.7f;

        SetState(DroneState.GUARD, true, false);

        m_PassList = new GameObject[] { gameObject, m_Owner.gameObject };
        m_ParticleShoot.SetActive(false);
        m_ParticleHit.SetActive(false);

        m_DronePerceiveRange = TableManager.Instance.GetConst("DronePerceiveRange").value;
        m_DroneAttackRange = TableManager.Instance.GetConst("DroneAttackRange").value;
        m_DroneAttackAngle = TableManager.Instance.GetConst("DroneAttackAngle").value;
        m_ScanRange = TableManager.Instance.GetConst("ScanRange").value;
        m_Scandelaytime = TableManager.Instance.GetConst("Scandelaytime").value;

        GameData.Robot robotdata = TableManager.Instance.GetRobot(type);
        if(robotdata != null)
        {
            m_RobotData = robotdata;
            m_ShootTime = robotdata.shoottime;

            if(m_Type == DroneType.GRENADE)
            {
                m_AttackBoundDistance1 = robotdata.bulletfalldistance01;
                m_AttackBoundDistance2 = robotdata.bulletfalldistance02;
            }
        }

        SetActiveShadowblob((int)GameManager.Instance.m_Quality == 0 || GameManager.Instance.m_Quality == Quality.Medium ? true : false);
    }

    private void PlayAnimaition(DroneType type, int aniindex)
    {
        string temp = string.Empty;
        if (aniindex == -1) {
            temp = "entrance";
        } else {
            string[] clipname = new string[]{"vulcan_start", "vulcan_normal_idle", "vulcan_attck_idle", "vulcan_attack_shoot", "vulcan_start_0",
                                            "laser_start", "laser_normal_idle", "laser_attck_idle", "laser_attack_shoot", "laser_start_0",
                                            "grenade_start", "grenade_normal_idle", "grenade_attck_idle", "grenade_attack_shoot", "grenade_start_0",
                                            "scourge_start", "scourge_normal_idle", "scourge_attck_idle", "scourge_attack_shoot", "scourge_start_0"};
            // Each drone type owns a block of five clips, picked by (int)type % 10000 and then
            // aniindex. For example, a type value whose remainder is 2 with aniindex 3 gives index
            // 13, "grenade_attack_shoot". Adding a clip per type means changing the multiplier 5
            // and every block.
            temp = clipname[5 * ((int)type % 10000) + aniindex];
        }

        m_Animator.Play(temp, 0, 0);

        // Clips -1, 0 and 1 use the first material set, and attack idle uses the second. The shoot
        // and transition clips leave the material unchanged.
        if (aniindex == -1 || aniindex == 0 || aniindex == 1) {
            SetMaterial(m_Material[0]);
        }

        if (aniindex == 2) {
            SetMaterial(m_Material[1]);
        }
        
    }

    private void PlayBoost(int state)
    {
        // Puppet owners whose effects are out of view skip the boost objects entirely.
        if (!m_DistanceFade.IsEffectVisible() && m_Owner.Puppet)
            return;

        m_Boost[0].SetActive(state == 0 ? true : false);
        m_Boost[1].SetActive(state == 1 ? true : false);
        m_Boost[2].SetActive(state == 1 ? true : false);
        m_Boost[3].SetActive(state == 2 ? true : false);
    }

    public void SetMaterial(Material material)
    {
        // Each slot gets its own material copy so fade changes affect only this drone. The fade
        // component is refreshed after the swap because its materials changed.
        Material[] mats = new Material[m_SkinnedMesh.materials.Length];
        for (int i = 0; i < m_SkinnedMesh.materials.Length; i++) {
            Material newMat = new Material(material);

            mats[i] = newMat;
        }

        m_SkinnedMesh.materials = mats;

        m_DistanceFade.UpdateFadeMaterial();
    }

    bool IsRemote()
    {
        // A drone counts as remote when its owner has no ghost. Only non-remote drones send state
        // and shot messages.
        return m_Owner.HasGhost() ? false : true;
    }

    void Move(Vector3 target, Vector3 position)
    {		
		Vector3 distvector = target - position;

        float move_min = 5;
        float move_max = 3;
        float dist = distvector.magnitude;
        float nomove_max = 50; // 게임 진행 중 드론정지 버그 데이터전송에러추정. 임시수정.
        // A gap of 50 or more jumps the drone to 3 units short of the target instead of flying
        // there. The Korean note above blames network transfer errors for drones stopping during
        // play.
        if (dist >= nomove_max)
        {
		    transform.position += distvector.normalized * (dist - move_max);
            return;
        }
        else if (dist >= move_min)
        {
            // The speed factor ramps up to 1 over 2 seconds when the drone is far away, and drops
            // toward 0.1 within about half a second when it is close. Between 3 and 5 units it
            // keeps its current value.
            m_CurSpeed     += Time.deltaTime / 2;

            if (m_CurSpeed > 1)
                m_CurSpeed = 1;
        }
        else if (dist <= move_max)
        {
            m_CurSpeed     -= Time.deltaTime / 0.5f;
            if (m_CurSpeed < 0.1f)
                m_CurSpeed = 0.1f;
        }

        if(m_CurSpeed != 0)
		    transform.position += distvector.normalized * Mathf.Min(dist, Time.deltaTime * m_MaxSpeed * m_CurSpeed);
    }

    void Update()
    {
        if(m_Owner == null)
            return;

        CheckGround();

        UpdateShadowblob();

        m_StateTimer            += Time.deltaTime;

        if (m_LifeTime != -1)
        {

            m_Timer += Time.deltaTime;

            if (m_Timer >= m_LifeTime)
            {
                SetFall();
            }
        }

        if (m_State == DroneState.GUARD)
        {
            Matrix4x4 mat = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0,m_Owner.DirectionX,0), Vector3.one);
            Vector3 tt = mat.MultiplyPoint(m_GuardDistance / 2 * Vector3.forward);
            Vector3 t = m_Owner.transform.position + tt;
            Vector3 target = t + ChasePosition(Time.deltaTime, m_GuardDistance/2);
			Move(target, transform.position);

            // 탐색
            if (!m_Owner.IsStealth())
            {
                // A scourge waits 2 seconds in GUARD before it looks for a target.
                if (m_Type != DroneType.SCOURGE || (m_Type == DroneType.SCOURGE && m_StateTimer > 2.0f))
                {
                    Target target_enemy = PlayManager.Instance.FindDroneTarget(m_Owner.transform.position, m_Owner.Direction, m_DroneAttackAngle, m_DroneAttackRange, m_PassList, InBunker());
                    if (target_enemy != null)
                    {
                        // A random delay of up to 1 second, counted down only while an enemy is in
                        // view, staggers when drones begin attacking.
                        if (m_AttackDelay <= 0)
                        {
                            m_AttackTarget = target_enemy;
                            SetState(DroneState.ATTACK);

                            m_AttackDelay = UnityEngine.Random.RandomRange(0, 1.0f);
                        }
                        else
                            m_AttackDelay -= Time.deltaTime;
                    }
                }
            }
        }

        if (m_State == DroneState.ATTACK)
        {
            if (m_Owner.IsStealth() || m_AttackTarget == null || m_AttackTarget.IsDead() || !m_AttackTarget.IsActive()
                || m_AttackTarget.IsStealth())
            {
                m_LineRenderer.enabled = false;
                SetState(DroneState.GUARD);
            }
            else
            {
                Vector3 t = ChasePosition(Time.deltaTime, 2);
                // Holds a point 10 units from the target on the drone's side, offset by a small
                // wander. The height comes from the wander alone, so it stays around 8.
                Vector3 target = m_AttackTarget.transform.position + (transform.position - m_AttackTarget.transform.position).normalized * 10 + t;
                target.y = t.y;
				Move(target, transform.position);

                if (TargetCancel())
                {
                    m_LineRenderer.enabled = false;
                    SetState(DroneState.GUARD);
                }
                else
                {
                    UpdateShoot();
                }
            }
        }

        if(m_State == DroneState.FALL)
        {
            // The state timer also advances in Update's common step, so in FALL it runs at double
            // rate and the crash happens after about 1 second.
            m_StateTimer            += Time.deltaTime;
            m_ColEffectTimer        += Time.deltaTime;
            if (m_StateTimer >= 2.0f)
            {                
                Vector3 pos = new Vector3(transform.position.x, transform.position.y, transform.position.z);
                EffectManager.Instance.Create(EffectType.bolt_hit, pos, Quaternion.identity, null, null, false, false);
                // DestroyDrone is called every frame until the object actually goes away. The
                // effect and decal are created alongside it each time.
                PlayManager.Instance.DestroyDrone(m_Id,false);

                Vector3 decalpos = transform.position;
                decalpos.y = 0;
                PlayManager.Instance.CreateDecal(0, decalpos, new Vector3(1f,1f,1f));
            }
        }

        if(m_State == DroneState.ATTACK)
        {
            Vector3 dir = ((GameObject)m_AttackTarget.gameObject).transform.position - transform.position;
            dir.y = 0;
            Quaternion rot = Quaternion.LookRotation(dir);
            m_RotationTarget = BlendAngle(m_RotationTarget, Time.deltaTime * 180, rot.eulerAngles.y);
        }
        else
        {
            Player finded_target = PlayManager.Instance.FindTarget(m_Owner.gameObject, m_Owner.transform.position, m_ScanRange, false, null);


			// A new scan target replaces the old one only once the hold timer has run out. After
			// locking onto a player, the drone keeps facing it for Scandelaytime seconds.
			if(m_ScanTarget != finded_target)
			{
                if (m_ScanTimer <= 0)
                {
                    m_ScanTarget = finded_target;
                    if (finded_target != null)
                        m_ScanTimer = m_Scandelaytime;
                }
			}
            if (m_ScanTimer > 0)
            {
                m_ScanTimer -= Time.deltaTime;
                if (m_ScanTimer <= 0)
                    m_ScanTimer = 0;
            }

            if (m_ScanTarget != null)
            {
                Vector3 dir = ((GameObject)m_ScanTarget.gameObject).transform.position - transform.position;
                dir.y = 0;
                Quaternion rot = Quaternion.LookRotation(dir);
                m_RotationTarget = BlendAngle(m_RotationTarget, Time.deltaTime * 180, rot.eulerAngles.y);
            }
            else
                m_RotationTarget = BlendAngle(m_RotationTarget, Time.deltaTime * 120, m_Owner.DirectionX);
        }
        // The blend factor reaches 1 after one second in a state. After that the drone faces
        // m_RotationTarget directly.
        transform.rotation = Quaternion.Slerp(m_StartRotation, Quaternion.Euler(Vector3.up * m_RotationTarget), Mathf.Min(1, m_StateTimer));
    }

    void UpdateShoot()
    {
        float lastTimer = m_ShootTimer;

		m_ShootTimer += Time.deltaTime;

        switch (m_Type)
        {
            case DroneType.LASER:
                    if (lastTimer <= 0.4f && m_ShootTimer > 0.4f)
                    {
                        m_LineRenderer.SetVertexCount(2);

                        Vector3 startpos                = transform.position;
                        m_LineRenderer.SetPosition(0, startpos);

                        Vector3 targetpos               = m_AttackTarget.GetDamagePosition();
                        m_LineRenderer.SetPosition(1, targetpos);

                        m_LineRenderer.enabled = true;

                        m_ParticleHit.transform.position = targetpos;

                        m_ParticleShoot.SetActive(true);
                        m_ParticleHit.SetActive(true);

                        if (!IsRemote())
                            SendShootDrone(m_Id, (int)m_AttackTarget.Type(), m_AttackTarget.Id(), m_AttackTarget.gameObject.transform.position, 0);

                        SoundManager.Instance.Play("snd_drone_laser_shot", 1.0f, false, true, transform.position);

                        PlayAnimaition(m_Type, 3);
                    }

			        if (lastTimer <= 0.4f + m_LineLifeTime && m_ShootTimer > 0.4f + m_LineLifeTime)
			        {
				        m_LineRenderer.enabled = false;
			        }

			        if (m_ShootTimer >= 0.4f && m_ShootTimer < 0.4f + m_LineLifeTime && m_LineColor.Length > 0)
			        {
				        Color color;

				        if (m_LineColor.Length == 1)
					        color = m_LineColor[0];
				        else {
					        // Spreads the colour array evenly over the line's lifetime. With 3
					        // colours at half the lifetime, value = 2 * 0.5 = 1.0, which blends
					        // entries 1 and 2 at t = 0. The enclosing time check keeps value below
					        // Length - 1, so the +1 index stays in range.
					        float value	= (m_LineColor.Length - 1) * ((m_ShootTimer - 0.4f) / m_LineLifeTime);
					        color = Color.Lerp(m_LineColor[(int)(value)], m_LineColor[(int)(value)+1], value%1);
				        }

				        color.a = 1;
				        m_LineRenderer.SetColors(color, color);
			        }

			        if (lastTimer <= 0.4f + m_ParticleLifeTime && m_ShootTimer > 0.4f + m_ParticleLifeTime)
			        {
				        m_ParticleShoot.SetActive(false);
				        m_ParticleHit.SetActive(false);
			        }

                    if (m_ShootTimer > 0.4f && m_ShootTimer <= 0.45f)
                    {
                        Vector3 startpos = transform.position;
                        m_LineRenderer.SetPosition(0, startpos);

                        Vector3 targetpos = m_AttackTarget.GetDamagePosition();
                        m_LineRenderer.SetPosition(1, targetpos);
                    }
        
                break;
            case DroneType.GRENADE:
       
                    if (lastTimer <= 0.1f && m_ShootTimer > 0.1f)
                    {
						// Cycles bullet ids through 1 to MAX_CANNON_BULLET_ID - 1 and never
						// produces 0, because the shoot messages use 0 when no cannon bullet is
						// involved. The id also indexes m_CannonBullet, so it must stay below the
						// array length.
						m_BulletId = (m_BulletId % (Define.MAX_CANNON_BULLET_ID - 1)) + 1;
					    m_BulletIds.Add(m_BulletId);

                        PlayAnimaition(m_Type, 3);
                        CreateBullet(m_Type, m_AttackTarget.transform.position, m_AttackTarget.transform, m_AttackTarget.Player != null ? m_AttackTarget.Player.IsBarrier() : false,m_BulletId, m_AttackTarget);
				        if (!IsRemote())
				        {
					        SendShootDrone(m_Id, -1, (m_AttackTarget.Type()==_CHARACTERTYPE.Jaco) ? m_AttackTarget.Id() : 0, m_AttackTarget.gameObject.transform.position, m_BulletId);
				        }
                        SoundManager.Instance.Play("snd_drone_grenade_bomb", 1.0f, false, true, transform.position);
                    }
                break;
            case DroneType.VULCAN:
                    if (lastTimer <= 0.1f && m_ShootTimer > 0.1f)
                    {
                        PlayAnimaition(m_Type, 3);
                        Vector3 targetpos = m_AttackTarget.GetDamagePosition();
                        CreateBullet(m_Type, targetpos, m_AttackTarget.transform, m_AttackTarget.Player != null ? m_AttackTarget.Player.IsBarrier() : false, 0, m_AttackTarget);
                        SoundManager.Instance.Play("snd_drone_vulcan_shot", 1.0f, false, true, transform.position);
                    }

			        if (lastTimer <= 0.1f && m_ShootTimer > 0.1f && !IsRemote())
                    {
				        SendShootDrone(m_Id, (int)m_AttackTarget.Type(), m_AttackTarget.Id(), m_AttackTarget.gameObject.transform.position, 0);
                    }
                break;
            case DroneType.SCOURGE:
                {
                    Vector3 delta = m_AttackTarget.transform.position - transform.position;
                    float dist = PlayManager.Instance.Distance(delta);
                    if (dist < 5)
                    {
                        if (!IsRemote())
                        {
                            SendShootDrone(m_Id, (int)m_AttackTarget.Type(), m_AttackTarget.Id(), m_AttackTarget.gameObject.transform.position, 0);
                        }

                        Vector3 pos = new Vector3(transform.position.x, transform.position.y + 3, transform.position.z);
                        EffectManager.Instance.Create(EffectType.fx_shootdamage_drone_scourge, pos, Quaternion.identity, null, null, false, false);
                        PlayAnimaition(m_Type, 3);
                        if (m_LifeTime > 0)
                        {
                            SetFall();
                        }
                        else
                        {
                            // Without a lifetime the charge does not destroy the drone. It reverts
                            // to VULCAN and returns to where the attack began.
                            m_Type = DroneType.VULCAN;
                            transform.position = m_PrePos;
                        }

                        SoundManager.Instance.Play("snd_drone_scourge_bomb", 1.0f, false, true, transform.position);
                    }
                    else
                    {
                        float speed = 4;
                        // Moves a fraction 4 * deltaTime of the remaining gap each frame, so the
                        // approach slows as the drone nears the target and relies on the 5-unit
                        // trigger to end.
                        transform.position += Time.deltaTime * delta * speed;
                    }
                }
                break;
        }

        // 다음 발사
        if (lastTimer <= m_ShootTime && m_ShootTimer > m_ShootTime && !IsRemote())
        {
            m_ShootTimer = 0;
            m_EnvironmentTimer = 2;
        }
    }

    bool InRange(Vector3 dest, Vector3 dir, float min_rad)
    {
        float dist = Vector3.Magnitude(dest);
        float d = 1.25f;

        float p_rad = Vector3.Dot(dest / dist, dir);
        if (p_rad < 0.0f)
            return false;


        // Widens the allowed cone by the angle a target of radius 1.25 subtends. At distance 10
        // that is atan(0.125), about 0.124. Acos returns radians, and min_rad is compared with
        // that result as passed.
        if (Mathf.Acos(p_rad) - Mathf.Atan(d / dist) >= min_rad)
            return false;

        return true;
    }

    bool TargetCancel()
    {
        bool targeting = InRange(m_AttackTarget.transform.position - m_Owner.transform.position, m_Owner.Direction, m_DroneAttackAngle);

        // 공격 시간 초과
        if (m_TargetingTimer <= 0 && !targeting)
            m_TargetingTimer = 1.0f;

        if (m_TargetingTimer > 0)
        {
            m_TargetingTimer -= Time.deltaTime;
            if (m_TargetingTimer < 0)
            {
                m_TargetingTimer = 0;
                return true;
            }
        }


        // 거리 밖으로 멀어짐
        float dist = (m_Owner.gameObject.transform.position - m_AttackTarget.gameObject.transform.position).magnitude;
        if (dist >= m_DronePerceiveRange)
            return true;

        return false;
    }

    float DirectionAngle(Vector3 dir, float dirx)
    {
        float dservice_dirx = Direction2Angle(dir.x, dir.z);
        float angle = Mathf.Abs(DistanceAngle(dirx, dservice_dirx));

        return angle;
    }

    static float BlendValue(float value, float dvalue, float dest)
    {
        if (dest > value)
            return (value + dvalue > dest) ? dest : (value + dvalue);
        else
            return (value - dvalue < dest) ? dest : (value - dvalue);
    }

    static float BlendAngle(float value, float dvalue, float dest)
    {
        // Steps toward dest the short way round. The result is not wrapped, so m_RotationTarget
        // may drift outside 0 to 360, which Quaternion.Euler accepts.
        return BlendValue(value, dvalue, value + DistanceAngle(dest, value));
    }

    static float Direction2Angle(float x, float y)
    {
        float dist = Mathf.Sqrt(x * x + y * y);
        // Measures the angle from +z, growing toward +x, in degrees 0 to 360. A zero-length vector
        // divides by zero and yields NaN.
        float angle = Mathf.Acos(y / dist) * 180 / 3.1415926535f;

        if (x > 0)
            return angle;
        else
            return 360 - angle;
    }

    static float DistanceAngle(float d1, float d2)
    {
        float angle = d1 - d2;
        if (angle < 0)
            angle = 360 - (-angle % 360);
        else 
            angle %= 360;

        if (angle >= 180)
            angle -= 360;

        return angle;
    }

    Vector3 ChasePosition(float dt, float radius)
    {
        m_CreateTime += Time.deltaTime;
        float time = m_CreateTime;

        // Splits the radius into two circles of 4/14 and 10/14, so the horizontal wander never
        // exceeds the radius. With a radius of 8 these are about 2.29 and 5.71.
        float r = 4 * radius / 14;
        float r2 = 10 * radius / 14;

        float x = Mathf.Cos(time * Mathf.PI / 17.1f) * r + Mathf.Cos(time * Mathf.PI / 12.0f + 1) * r2;
        // The constant 8 keeps the drone hovering about 8 units up, bobbing by at most 0.875 * r
        // around that height.
        float y = Mathf.Cos(time * Mathf.PI / 2.8f) * r * 0.75f + Mathf.Cos(time * Mathf.PI / 3.8f + 0.5f) * r * 0.125f + 8;
        float z = Mathf.Sin(time * Mathf.PI / 17.1f) * r + Mathf.Sin(time * Mathf.PI / 12.0f + 1) * r2;

        return new Vector3(x, y, z);
    }

    void SetState(DroneState state, bool send = true, bool playani = true)
    {
        // Re-entering the current state does nothing, so repeated network updates or repeated
        // SetFall calls do not replay animations or resend messages.
        if (m_State == state)
            return;

        
        // The condition also holds when leaving ATTACK for any state, restoring the idle clip and
        // boost before the new state's own setup.
        if (state == DroneState.IDLE || state == DroneState.GUARD || m_State == DroneState.ATTACK)
        {
            if(playani)
            {
                PlayAnimaition(m_Type, 1);
                PlayBoost(2);
            }
        }

        if (state == DroneState.GUARD)
            m_Rigidbody.isKinematic = true;

        if (state == DroneState.ATTACK)
        {
            // Starting at -1 delays the first shot after entering ATTACK. For example, a vulcan
            // fires when the timer passes 0.1, which is 1.1 seconds after the state change.
            m_ShootTimer = -1.0f;

            if (playani)
            {
                PlayAnimaition(m_Type, 2);
                PlayBoost(1);
            }
			if (m_Type == DroneType.LASER && m_AttackTarget != null) {
				m_LineRenderer.SetVertexCount (2);
			}

            if (m_Type == DroneType.SCOURGE)
                m_PrePos = transform.position;
        }

        if(state == DroneState.FALL)
        {
            m_ColEffectTimer        = 0.5f;
            // Clearing the lifetime stops Update from calling SetFall again on every later frame.
            m_LifeTime              = -1;
            m_Rigidbody.angularVelocity = new Vector3(-10, 10, -10);
            m_Rigidbody.velocity = new Vector3(0,-10,0);
            m_Rigidbody.isKinematic = false;
        }

        if(send)
        {
            if (!IsRemote())
                SendDroneState(m_Id, m_Owner.Id, (int)state, (int)(m_AttackTarget != null ? m_AttackTarget.Type() : _CHARACTERTYPE.None), m_AttackTarget != null ? m_AttackTarget.Id() : -1);
        }

        // Resetting the timer restarts the one-second rotation blend that runs from
        // m_StartRotation in Update.
        m_StateTimer = 0;
        m_State = state;
        m_StartPos = transform.position;
        m_StartRotation = transform.rotation;
    }

    void OnCollisionEnter(Collision collision)
    {
        foreach (ContactPoint contact in collision.contacts)
        {
            if (m_ColEffectTimer >= 0.5f)
            {
                m_ColEffectTimer = 0;
                Vector3 pos = contact.point;
                EffectManager.Instance.Create(EffectType.explosion, pos, Quaternion.identity, null, null, false, false);
            }
        }
    }

    void SendDroneState(int id, int owner, int state, int target_type, int target_id)
    {
        GameManager.Instance.SendUpdateDroneState(id, owner, state, target_type, target_id);
    }

    void SendShootDrone(int id, int targettype, int targetid, Vector3 targetpos, int bulletid)
    {
        GameManager.Instance.SendShootDrone(id, targettype, targetid, targetpos, bulletid);
    }

    //=====================================================
    // 외부 함수들
    //=====================================================

    public void UpdateState(int state, Target target)
    {
        m_AttackTarget = target;
        SetState((DroneState)state, false);
    }
 
    public void SetFall()
    {
        SetState(DroneState.FALL);
    }

    public void Shoot(_CHARACTERTYPE targettype, int targetid)
    {
        if(IsRemote())
        {
            m_ShootTimer = 0.0f;
            m_AttackTarget = PlayManager.Instance.FindTarget((int)targettype, targetid);
        }
    }

    void CheckGround()
    {
        bool hit = false;
        RaycastHit hit_info;
        // Casts from 1 unit above the drone, 10 units down, against the Level layer only. When
        // nothing is hit, the previous environment is kept.
        if (Physics.Raycast(transform.position + Vector3.up * 1, Vector3.down, out hit_info, 10.0f, 1 << LayerMask.NameToLayer("Level")))
        {
            hit = true;
        }

        if (hit)
        {
            LevelEnvironment env = hit_info.collider.gameObject.GetComponent<LevelEnvironment>();
            if(env != null)
            {
                if (env.m_Type != m_EnvironmentType)
                {
                    m_EnvironmentTimer = 0;
                    m_EnvironmentType = env.m_Type;
                }
            }
            else
            {
                m_EnvironmentType = EnvironmentType.NONE;
            }

            if(m_EnvironmentTimer > 0)
            {
                m_EnvironmentTimer -= Time.deltaTime;
                if (m_EnvironmentTimer <= 0)
                    m_EnvironmentTimer = 0;
            }
        }
    }

    public bool InBush()
    {
        if (m_EnvironmentType == EnvironmentType.BUSH && m_State != DroneState.FALL)
            return true;
        else
            return false;
    }

    public bool InBushView()
    {
        if (m_EnvironmentType == EnvironmentType.BUSH && m_EnvironmentTimer > 0)
            return true;
        else
            return false;
    }

    public bool InBunker()
    {
        if (m_EnvironmentType == EnvironmentType.BUNKER)
            return true;
        else
            return false;
    }

    public float UpdateFade(float dt, float value)
    {
        m_FadeValue = BlendValue(m_FadeValue, (dt / 1), value);
        m_DistanceFade.SetFadeAlpha(m_FadeValue);

        if(!m_DistanceFade.IsEffectVisible() && m_Owner.Puppet)
        {
            for (int i = 0; i < m_Boost.Length; i++)
                m_Boost[i].SetActive(false);
        }

        return m_FadeValue;
    }

    private void CreateBullet(DroneType type, Vector3 pos, Transform target_trans, bool target_barrier, int bulletid, Target target)
    {
        WeaponType wtype = WeaponType.none;
        if(type == DroneType.VULCAN)
        {
            wtype = WeaponType.drone_vulcan;
        }
        else if(type == DroneType.GRENADE)
        {
            wtype = WeaponType.drone_grenade;
        }

        GameObject bullet = PlayManager.Instance.CreateBullet(wtype);
		bullet.SetActive(true);
        bullet.transform.position = transform.position;
        bullet.transform.rotation = Quaternion.identity;
			
        switch(type)
        {
            case DroneType.VULCAN:
                Vulcan vulcan = bullet.GetComponent<Vulcan>();
                vulcan.Init(transform, pos, target_trans,null, target_barrier, true,true,transform.forward);
                break;
            case DroneType.GRENADE:
                Cannon cannon = bullet.GetComponent<Cannon>();

                Vector3 delta = transform.position - pos;
                delta.y = 0;
                float dist = delta.magnitude;
                // Grenades land between two bounds. A target closer than their midpoint is aimed
                // at its own distance, but at least 1, out to bound 2. A farther target is aimed
                // from bound 1 out to its distance.
                float Distance = (m_AttackBoundDistance1 + m_AttackBoundDistance2) * 0.5f;

                if (dist < Distance)
                    cannon.Init(transform, pos, dist < 1 ? 1 : dist, m_AttackBoundDistance2, null, this, 3, bulletid, default(Vector3), target);
                else
                    cannon.Init(transform, pos, m_AttackBoundDistance1, dist, null, this, 3, bulletid, default(Vector3), target);
                    

                m_CannonBullet[bulletid] = cannon;
                break;
        }
    }

    public void ChangeType(int type)
    {
        m_Type = (DroneType)type;
        // Every type other than VULCAN counts as special.
        m_Special = m_Type == DroneType.VULCAN ? false : true;

        GameData.Robot robotdata = TableManager.Instance.GetRobot(type);
        if (robotdata != null)
        {
            m_RobotData = robotdata;
            m_ShootTime = robotdata.shoottime;

            if (m_Type == DroneType.GRENADE)
            {
                m_AttackBoundDistance1 = robotdata.bulletfalldistance01;
                m_AttackBoundDistance2 = robotdata.bulletfalldistance02;
            }
        }

        // Forces a new scourge out of any current attack, so its 2-second guard wait starts from
        // here.
        if(m_Type == DroneType.SCOURGE)
            SetState(DroneState.GUARD);

        PlayAnimaition(m_Type, 4);
    }

    public float SingleBuffAttack
    {
        get { return m_SingleBuffAttack; }
        set { m_SingleBuffAttack = value; }
    }

    public float GetDroneStatAttack()
    {
        float percent = 1.0f;
       
        // A buff of 0 means no change. Otherwise it is a percentage bonus, so 25 gives 1.25 times
        // weaponattack.
        percent = m_SingleBuffAttack == 0 ? 1.0f : (100.0f + m_SingleBuffAttack) / 100.0f;
        return percent * m_RobotData.weaponattack;
    }

    public GameObject m_Shadowblob;

    float m_ShadowblobHeight;
    private void UpdateShadowblob()
    {
        if (m_Shadowblob.activeInHierarchy == false)
            return;
        Vector3 pos = transform.position;
        pos.y = m_ShadowblobHeight;
        m_Shadowblob.transform.position = pos;
    }

    public void SetActiveShadowblob(bool value)
    {
        // The shadow never shows while the drone is falling.
        m_Shadowblob.SetActive(value && (m_State != DroneState.FALL) ? true : false);
    }

	public void RemoveCannonBullet(int bulletid)
	{
		// Unity's bool conversion is false for both null and destroyed objects, so a bullet
		// already gone is skipped.
		if (m_CannonBullet [bulletid]) {
			m_CannonBullet[bulletid].RemoveBullet ();
            
		}
        RemoveBulletId(bulletid);
	}
    
    public void RemoveBulletId(int id)
	{
        for(var i=0; i<m_BulletIds.Count; ++i)
        {
            if (m_BulletIds[i] == id)
            {
                m_BulletIds.RemoveAt(i);
                break;
            }
        }
    }

    public bool ContainBulletId(int id)
	{
        for (var i = 0; i < m_BulletIds.Count; ++i)
        {
            if (m_BulletIds[i] == id)
            {
                return true;
            }
        }
        return false;
    }
}
