/*
 * Runs a ball that trails a followed object behind a Player, hops over walls and drops, and can
 * switch to a curved homing flight toward an enemy before detonating. Init places the ball and
 * starts the entrance. Update then runs the states, with MoveCheck deciding stops and jumps and
 * one shared vertical step handling hops and bounces. In ATTACKON the ball picks a target, calls
 * SetTarget and reports the launch through GameManager. When the flight time ends the parent's
 * BombBallBomb takes over, and Bomb returns the ball to PlayManager.
 */
using UnityEngine;

public class BombBall : MonoBehaviour {
    private enum State {
        MOVE,
        ATTACKON,
        ATTACK,
        BOMBWAIT,
        ENTRANCE
    };

    /// <summary>
    /// Slot in the parent's chain: it sets the spawn offset, and index 2 goes straight into
    /// ATTACKON after the entrance.
    /// </summary>
    private int m_Index = 0;
    public int Index { get { return m_Index; } }
    private int m_PerceiveRange = 0; 
    private float m_TraceSpeed = 0;
    private int m_ExplosionRange = 0;
    /// <summary>
    /// Seconds of homing flight, set by SetTarget as the straight distance divided by m_TraceSpeed.
    /// </summary>
    private float m_TraceTime = 0;
    /// <summary>
    /// Wanted spacing to the followed object; MOVE keeps the ball within 20% of it.
    /// </summary>
    private float m_Distance = 0;
    private Player m_Parent = null;
    private GameObject m_Follow = null;

    private State m_State = State.MOVE;
    private float m_Speed = 0.0f;
    private float m_Timer = 0.0f;
    /// <summary>
    /// Factor from 0 to 1 that scales m_Speed; it rises over 1 s and falls over 0.125 s.
    /// </summary>
    private float m_CurSpeed = 0.0f;
    public Animator m_Animator = null;
    private float m_AnimationTime = 0.0f;
    /// <summary>
    /// Last animation state sent. It starts at -1 so the first PlayAnimation call always applies.
    /// </summary>
    private int m_AniState = -1;

    public float m_Gravity = 10.0f;
    /// <summary>
    /// Vertical speed in units per second. Zero together with y == 0 means the ball is resting on
    /// the ground and may start a new jump.
    /// </summary>
    private float m_Velocity = 0.0f;
    private float m_TraceDistance = 0.0f;
    /// <summary>
    /// Set to 1 by SetAttackOn; target search starts once it is at or below 0.75, which is 0.25 s
    /// later.
    /// </summary>
    private float m_WaitTimer = 0.0f;
    private Vector3 m_TargetPosition;
    private int m_BulletId = 0;

    
    public SkinnedMeshRenderer m_SkinnedMesh = null;
    public Material[] m_Material = null;
    /// <summary>
    /// Copies made by SetMaterial, kept so they can be destroyed when replaced or when this object
    /// is destroyed.
    /// </summary>
    private Material[] m_MaterialInstances = null;

    public DistanceFade m_DistanceFade = null;
    public GameObject m_Shadowblob = null;

    /// <summary>
    /// Resets per-use state so a reused ball starts fresh, reads the tuning constants and places
    /// the ball behind the parent along its facing. For example, index 1 with BombBallDistance 2
    /// puts the ball 4 units behind. ENTRANCE then waits for the entrance clip before the ball
    /// starts following.
    /// </summary>
    public void Init(int index, Player parent, GameObject follow,bool creation) {
        m_Index = index;
        m_Parent = parent;
        m_Follow = follow;
        m_BulletId = 0;
        m_Timer = 0.0f;
        m_WaitTimer = 0.0f;
        m_TraceDistance = 0.0f;
        m_Velocity = 0.0f;
        m_Speed = TableManager.Instance.GetConst("BombBallSpeed").value;
        m_Distance = TableManager.Instance.GetConst("BombBallDistance").value;
        m_PerceiveRange = (int)TableManager.Instance.GetConst("BombBallPerceiveRange").value;
        m_TraceSpeed = TableManager.Instance.GetConst("BombBallTraceSpeed").value;
        m_ExplosionRange = (int)TableManager.Instance.GetConst("BombBallExplosionRange").value;;
        transform.position = parent.transform.position - parent.transform.forward.normalized * ((index + 1) * m_Distance);
        PlayAnimation(0);
        SetMaterial(m_Material[0]);
        m_State = State.ENTRANCE;
    }

    /// <summary>
    /// Sends a change only when the state differs. State 0 restarts the entrance clip directly and
    /// sets the time that ENTRANCE waits; other states go through the animator's "state" integer.
    /// </summary>
    private void PlayAnimation(int state) {
        if(m_AniState == state) {
            return;
        }
        if(state == 0) {
            m_AnimationTime = 0.36666667f;
            m_Animator.Play("entrance", 0, 0.0f);
        }else {
            m_Animator.SetInteger("state", state);
        }
        m_AniState = state;
    }

    /// <summary>
    /// Returns true in two cases: a Level-layer ray half a unit up hits something within 2 units
    /// ahead, or no Level ground lies within 2 units below a point 2 units ahead. Only a clear path
    /// with ground ahead gives false.
    /// </summary>
    private bool MoveCheck() {
        RaycastHit hit;
        if (Physics.Raycast(transform.position + Vector3.up * 0.5f, transform.forward, out hit, 2.0f, 1 << LayerMask.NameToLayer("Level"))) {
            return true;
        }
        if (Physics.Raycast(transform.position + Vector3.up * 0.5f + transform.forward * 2.0f, Vector3.down, out hit, 2.0f, 1 << LayerMask.NameToLayer("Level"))) {
            return false;
        }
        return true;

    }

    private void Update() {
        if(m_State == State.ENTRANCE) {
            m_Timer += Time.deltaTime;
            // Index 2 goes to ATTACKON, so it starts searching at once because its wait timer is
            // zero; the other indices just follow.
            if(m_Timer > m_AnimationTime) {
                m_Timer = 0.0f;
                m_State = m_Index == 2 ? State.ATTACKON : State.MOVE;
            }
        }
        if (m_State == State.MOVE || m_State == State.ATTACKON) {
            const float delta = 0.2f;
            // Dead band around the spacing: with m_Distance 2, min is 1.6 and max is 2.4, and
            // inside it the ball slows to a halt.
            float min = m_Distance * (1.0f - delta);
            float max = m_Distance * (1.0f + delta);
            Vector3 move = m_Follow.transform.position - transform.position;
            move.y = 0.0f;
            float dist = move.magnitude;

            bool stop = false;
            bool jump = false;
            // Near the target (below max + m_Distance, 4.4 in the example), a grounded ball facing
            // a wall or drop stops and decelerates. Farther away it jumps with vertical speed 50
            // instead, so it does not fall behind.
            if (dist < max + m_Distance) {
                if (transform.position.y == 0.0f && m_Velocity == 0.0f) {
                    if (MoveCheck()) {
                        stop = true;
                        m_CurSpeed -= Time.deltaTime / 0.125f;
                        if (m_CurSpeed < 0.0f) {
                            m_CurSpeed = 0.0f;
                        }
                    } 
                }
            } else {
                if (MoveCheck()) {
                    if (transform.position.y == 0.0f && m_Velocity == 0.0f && dist >= max + m_Distance) {
                        m_Velocity = 50.0f;
                        jump = true;
                    }
                }
            }
            if (!stop && !jump) {
                // When the ball is too close, move points from the parent toward the ball, so the
                // ball backs away from the parent rather than toward the followed object.
                if (dist < min) {
                    Vector3 move2 = m_Parent.transform.position - transform.position;
                    move2.y = 0.0f;
                    move = -move2;
                    m_CurSpeed += Time.deltaTime / 1.0f;
                    if (m_CurSpeed > 1.0f) {
                        m_CurSpeed = 1.0f;
                    }
                } else if (dist > max) {
                    m_CurSpeed += Time.deltaTime / 1.0f;
                    if (m_CurSpeed > 1.0f) {
                        m_CurSpeed = 1.0f;
                    }
                } else {
                    m_CurSpeed -= Time.deltaTime / 0.125f;
                    if (m_CurSpeed < 0.0f) {
                        m_CurSpeed = 0.0f;
                    }
                }
            }

            // Beyond 1.5 × max (3.6 in the example) the step doubles. A stopped ball keeps its
            // place and facing but plays the moving animation until m_CurSpeed reaches zero.
            if(m_CurSpeed != 0) {
                float ff = 1.0f;
                if(dist > max * 1.5f) {
                    ff= 2.0f;
                }
                if (!stop) {
                    transform.position += Time.deltaTime * move.normalized * (m_Speed * m_CurSpeed) * ff;
                    transform.rotation = Quaternion.LookRotation(move);
                }
                PlayAnimation(2);
            } else {
                PlayAnimation(1);
            }
            if(m_State == State.ATTACKON) {
                if(m_Parent.HasGhost()) {
                    GameObject except = null;
                    // Once the countdown reaches zero it stays there, so the search below runs
                    // every frame until a target is found.
                    if (m_WaitTimer > 0.0f) {
                        m_WaitTimer -= Time.deltaTime;
                        if(m_WaitTimer <= 0.0f) {
                            m_WaitTimer = 0.0f;
                           
                        }
                    }
                    if (m_WaitTimer <= 0.75f) {
                        // Looks for a Player within m_PerceiveRange. On success SetTarget switches
                        // to ATTACK, so the search and the send below happen once per flight.
                        Player target = PlayManager.Instance.FindTarget(m_Parent.gameObject, transform.position, m_PerceiveRange, false, except);
                        if (target != null) {//target이 할당되었고 ghost가 있을때만 셋팅
                            SetTarget(target.transform.position.x, target.transform.position.z, target, m_Parent.AllocBulletId());
                            float x = m_TargetPosition.x;
                            float z = m_TargetPosition.z;
                            // The reported flight time is PlayManager's distance over m_TraceSpeed
                            // plus 10/15 s, the same lead-in that SetTarget puts before tracing.
                            // For example, 6 units at speed 12 gives 0.5 + 0.667, about 1.17 s.
                            float flytime = PlayManager.Instance.Distance(m_TargetPosition - transform.position) / m_TraceSpeed + 1.0f / 15.0f * 10.0f;
                            GameManager.Instance.SendBombballBomb(m_Parent.Id, m_Index,target.Id, m_BulletId, x, z,flytime);
                        }
                    }
                }
            }
        } else if (m_State == State.ATTACK) {
            // During the homing flight the ball still hops walls and drops, using the same jump
            // speed as MOVE.
            if (MoveCheck()) {
                if (transform.position.y == 0.0f && m_Velocity == 0.0f) {
                    m_Velocity = 50.0f;
                }
            }
        }
        // Vertical motion shared by every state; it runs while the ball is airborne or has
        // vertical speed.
        if (m_Velocity != 0.0f || transform.position.y != 0.0f) {
            RaycastHit hit;
            Vector3 pos = transform.position;
            pos.y += m_Velocity * Time.deltaTime;
            if (pos.y <= 0.0f) {
                pos.y = 0.0f;
                // A landing faster than 12.5 units/s rebounds at a quarter of the speed, so a
                // landing at -40 bounces up at 10, and the next, slower landing stops the ball.
                if(Mathf.Abs(m_Velocity) > 12.5f) {
                    m_Velocity = -m_Velocity * 0.25f;
                }else {
                    m_Velocity = 0.0f;
                }
            } else {
                // While falling more than one unit up, Level geometry within one unit below
                // reflects the ball upward at 90% speed; otherwise gravity is applied.
                if (m_Velocity < 0.0f && pos.y > 1.0f && Physics.Raycast(pos, -Vector3.up, out hit, 1.0f, 1 << LayerMask.NameToLayer("Level"))) {
                    m_Velocity = -m_Velocity * 0.9f;
                } else {
                    m_Velocity -= Time.deltaTime * m_Gravity;
                }
            }
            transform.position = pos;
        }
        if (m_State == State.ATTACK) {
            // SetTarget starts this timer at -10/15 s, so flight begins only after that lead-in.
            m_Timer += Time.deltaTime;
            if (m_Timer >= 0.0f) {
                // Once the straight-line flight time has passed, the bullet id is released and the
                // parent detonates this ball by index.
                if (m_Timer >= m_TraceTime) {
                    if (m_Parent != null) {
                        m_Parent.RemoveBulletId(m_BulletId);
                    }
                    m_Parent.BombBallBomb(m_Index);
                } else {
                    Vector3 diff = m_TargetPosition - transform.position;
                    m_TraceDistance = diff.magnitude;
                    // Dividing by m_TraceDistance normalises diff. The first step moves sideways
                    // (diff turned 90° about Y) at 0.75 × m_TraceSpeed, and the second moves
                    // straight at m_TraceSpeed, so the ball curves in toward the target.
                    transform.position += Time.deltaTime * new Vector3(-diff.z, 0.0f, diff.x) * m_TraceSpeed / m_TraceDistance * 0.75f;
                    transform.position += Time.deltaTime * diff * m_TraceSpeed / m_TraceDistance;

                    transform.rotation = Quaternion.LookRotation(diff);
                }
            }
        }

    }

    /// <summary>
    /// Ignored once ATTACK has begun, so only the first target of a flight counts. The target is
    /// stored at ground height and recorded on the parent. The flight time is the straight distance
    /// over m_TraceSpeed: 6 units at speed 12 gives 0.5 s after the 10/15 s lead-in. The ball then
    /// switches to the second material and the attack animation.
    /// </summary>
    public void SetTarget(float pos_x,float pos_z,Player target, int bulletid) {
        if(m_State == State.ATTACK) {
            return;
        }
        m_Parent.BombBallTarget = target;
        m_TargetPosition = new Vector3(pos_x, 0.0f, pos_z);
        m_BulletId = bulletid;
        m_State = State.ATTACK;
        m_Timer = -1.0f / 15.0f * 10.0f;
        m_TraceTime = (m_TargetPosition- transform.position).magnitude / m_TraceSpeed;
        SetMaterial(m_Material[1]);
        PlayAnimation(3);
    }

    /// <summary>
    /// bomb decides whether an effect spawns 3 units up at the ball's ground position, and attack
    /// picks which effect; in either case the ball goes back to PlayManager.
    /// </summary>
    public void Bomb(bool attack,bool bomb) {
        if (bomb) {
            Vector3 bomb_pos = new Vector3(transform.position.x, 3.0f, transform.position.z);
            EffectType t_EffectType = attack ? EffectType.fx_bombball_attack : EffectType.plasma_bomball_splash;
            EffectManager.Instance.Create(t_EffectType, bomb_pos, Quaternion.identity);
        }
        PlayManager.Instance.ReleaseBombBall(this);
    }

    public void SetAttackOn() {
        m_WaitTimer = 1.0f;
        m_State = State.ATTACKON;
    }

    /// <summary>
    /// Gives each renderer slot its own copy of material. The copies are assigned before the old
    /// ones are destroyed, so the renderer never points at destroyed materials, and they are kept
    /// for later cleanup.
    /// </summary>
    public void SetMaterial(Material material) {
        Material [] meterials = new Material[m_SkinnedMesh.sharedMaterials.Length];
        for(int i = 0;i < meterials.Length;i++) {
            Material newMaterial = new Material(material);
            meterials[i] = newMaterial;
        }
        m_SkinnedMesh.materials = meterials;
        DestroyMaterialInstances();
        m_MaterialInstances = meterials;
    }

    private void DestroyMaterialInstances() {
        if (m_MaterialInstances == null) {
            return;
        }
        for (int i = 0; i < m_MaterialInstances.Length; i++) {
            if (m_MaterialInstances[i] != null) {
                Destroy(m_MaterialInstances[i]);
            }
        }
        m_MaterialInstances = null;
    }

    private void OnDestroy() {
        DestroyMaterialInstances();
    }

    public DistanceFade DistanceFade {
		get { return m_DistanceFade; }
	}

	/// <summary>
	/// The shadow blob is toggled only at High or Medium quality and is shown only at full opacity;
	/// the alpha is always passed to DistanceFade.
	/// </summary>
	public void SetFadeAlpha(float alpha)
	{
        if (GameManager.Instance.m_Quality == Quality.High || GameManager.Instance.m_Quality == Quality.Medium) {
            SetActiveShadowblob((alpha >= 1.0f) ? true : false);
        }
        DistanceFade.SetFadeAlpha(alpha);
	}

    public void SetActiveShadowblob(bool value) {
        m_Shadowblob.SetActive((value) ? true : false);
    }

}
