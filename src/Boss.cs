/*
 * Shows a boss that is driven by network sync. UpdateSync stores the target, facing and attack
 * type and switches state, and Update moves or turns the boss for Walk and Attack through
 * UpdateState. SetState turns state changes into Animator parameters. UpdateHp stores health and
 * starts hit flashes on DistanceFade, spread over 0.75 s for flame hits, and LateUpdate keeps the
 * shadow anchor turned toward the light.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Audio;

public class Boss : MonoBehaviour
{
    /// <summary>
    /// UpdateSync casts received ints straight to these values, so they must match the sender;
    /// Attack is 10.
    /// </summary>
    private enum BossState
    {
        Stand,
        StandTurn,
        Walk,
        Fall,
        Dead,
        Dash,
        Attack = 10,
    }

    private Vector3 m_TargetPosition;
    private Vector3 m_AttackDirection;
    private BossState m_BossState;
    private Animator m_Animator;
    private int m_AttackType;
    private int m_Id;
    private float m_AttackTimer;
    private float m_Hp;
    private float m_MaxHp;
    private DistanceFade m_DistanceFade;
    private float m_SplashContinueTime;
    private float m_SplashContinueAnchorTime;
    private float m_DirectionX;

    public float m_Speed = 1.0f;
    public float m_RotSpeed = 5.0f;
    public Transform m_Muzzle;
    public GameObject m_Shadowblob;
    public GameObject m_ShadowAnchor;
    public bool m_Sound = true;
    private float m_FootstepVolume = 0.75f;
    public GameObject[] m_RenderObject;

    public int Id { get { return m_Id; } }
    public float Hp { get { return m_Hp; } }

    public DistanceFade DistanceFade
    {
        get { return m_DistanceFade; }
    }

    private void Awake()
    {
        m_Animator = GetComponentInChildren<Animator>();
        m_DistanceFade = GetComponent<DistanceFade>();
    }

    /// <summary>
    /// Health comes from the caller, while the maximum is fixed at 200.
    /// </summary>
    public void Init(int id,int hp, Vector3 pos, Quaternion rot)
    {
        m_Id = id;
        m_Hp = hp;
        m_MaxHp = 200;
        transform.position = pos;
        transform.rotation = rot;
    }

    // Use this for initialization
    void Start()
    {
        SetActiveShadowblob((GameManager.Instance.m_Quality == Quality.High || GameManager.Instance.m_Quality == Quality.Medium) ? true : false);
    }
    // Update is called once per frame
    void Update()
    {
        UpdateState(Time.deltaTime);
        UpdateSplashContinue();
    }


    /// <summary>
    /// Repeat requests and a missing Animator are ignored. Leaving Dead or Attack resets that
    /// parameter, and leaving Attack also calls Shoot. Entering Walk, Stand, Attack or Dead sets
    /// its parameter, and Attack arms a one-second timer. Any other state only updates m_BossState.
    /// </summary>
    private void SetState(BossState state)
    {
        if (m_BossState == state)
            return;
        if (m_Animator == null)
            return;
        if (m_BossState == BossState.Dead)
        {
            m_Animator.SetBool("death", false);
        }
        else if (m_BossState == BossState.Attack)
        {
            m_Animator.SetInteger("attack", 0);
            Shoot();
        }


        if (state == BossState.Walk)
        {
            m_Animator.SetBool("walk", true);
        }
        else if (state == BossState.Stand)
        {
            m_Animator.SetBool("walk", false);
        }
        else if (state == BossState.Attack)
        {
            m_Animator.SetInteger("attack", m_AttackType);
            m_AttackTimer = 1.0f;
        }
        else if (state == BossState.Dead)
        {
            m_Animator.SetBool("death", true);
        }

        m_BossState = state;
    }

    private void Shoot()
    {
    }
    private void UpdateState(float dt)
    {
        switch (m_BossState)
        {
            case BossState.Walk:
                {
                    // Turns to face the target and walks straight at it, then stands once within
                    // about 1.22 units (squared distance 1.5).
                    var targetDir = (m_TargetPosition - transform.position).normalized;
                    targetDir.y = 0.0f;
                    var targetRotation = Quaternion.LookRotation(targetDir);
                    transform.rotation = targetRotation;
                    transform.position += targetDir * m_Speed * Time.deltaTime;

                    var sqrDist = (m_TargetPosition - transform.position).sqrMagnitude;
                    if (sqrDist < 1.5f)
                    {
                        SetState(BossState.Stand);
                    }
                    break;
                }
            case BossState.Attack:
                {
                    // For the whole one-second attack the yaw is the negated synced angle;
                    // afterwards the boss returns to Stand.
                    transform.rotation = Quaternion.Euler(0, -m_DirectionX, 0);
                    m_AttackTimer -= Time.deltaTime;
                    if (m_AttackTimer <= 0.0f)
                    {
                        SetState(BossState.Stand);
                    }
                    break;
                }
        }
    }

    public void SetActiveShadowblob(bool value) {
        m_Shadowblob.SetActive(value);
    }

    void LateUpdate()
    {
        if (m_ShadowAnchor != null)
        {
            // Only the light's horizontal direction is used, so the anchor turns about Y alone.
            Vector3 vDir =  GamePlay.Instance.LightDirection;
            Quaternion qRot = Quaternion.LookRotation(new Vector3(vDir.x, 0, vDir.z));
            m_ShadowAnchor.transform.rotation = qRot;
        }
    }

    /// <summary>
    /// Flame hits start 0.75 s of repeated flashes run by UpdateSplashContinue; any other weapon
    /// flashes once.
    /// </summary>
    public void UpdateHp(float value,WeaponType attackerweapon)
    {
        m_Hp = value;
        if(attackerweapon == WeaponType.flame) {
            m_SplashContinueTime = m_SplashContinueAnchorTime = 0.75f;
        }else {
            m_DistanceFade.SplashEffect();
        }
    }

    /// <summary>
    /// The anchor starts equal to the remaining time and drops by 0.25 each time the time falls
    /// below it, which gives flashes near 0.75, 0.5 and 0.25 s. When the time reaches zero the
    /// effect ends without another flash.
    /// </summary>
    private void UpdateSplashContinue() {
        if (m_SplashContinueTime > 0.0f) {
            m_SplashContinueTime -= Time.deltaTime;
            if(m_SplashContinueTime <= 0.0f) {
                m_SplashContinueTime = 0.0f;
                return;
            }
            const float interval = 0.25f;
            if (m_SplashContinueAnchorTime > m_SplashContinueTime) {
                m_SplashContinueAnchorTime -= interval;
                m_DistanceFade.SplashEffect();
            }
        }
    }

    private void HideMesh()
    {
        for (var i = 0; i < m_RenderObject.Length; ++i)
            m_RenderObject[i].SetActive(false);
        m_Animator.enabled = false;
    }

    /// <summary>
    /// The attack type is always 1, and state is cast straight to BossState, so a value outside the
    /// enum is still stored.
    /// </summary>
    public void UpdateSync(int state, float dirx, Vector3 pos,Vector3 targetpos)
    {
        m_TargetPosition = targetpos;
        m_AttackType = 1;
        m_DirectionX = dirx;
        SetState((BossState)state);
    }

    public void DestroyBoss()
    {
        Destroy(this.gameObject);
    }


    public float FootstepVolume
    {
        set
        {
            m_FootstepVolume = value;
        }
    }

    /// <summary>
    /// Every sound plays at the footstep volume at the boss's position, and nothing plays while
    /// m_Sound is off.
    /// </summary>
    public void PlaySound(string id, bool replay = false)
    {
        if (!m_Sound)
            return;
        SoundManager.Instance.Play(id, m_FootstepVolume, false, replay, transform.position);
    }

    public void PlayFootStep()
    {
    }

    public void CameraWave()
    {
    }

	public void SetFadeAlpha(float alpha)
	{
        if (GameManager.Instance.m_Quality == Quality.High || GameManager.Instance.m_Quality == Quality.Medium) {
            SetActiveShadowblob((alpha >= 1.0f) ? true : false);
        }
        DistanceFade.SetFadeAlpha(alpha);
	}
}
