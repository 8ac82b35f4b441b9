/*
 * Drives an explosive prop through a countdown. Either Explosion overload arms m_Timer and the
 * animator state. Update fires the blast once the timer crosses below zero: it spawns the effect,
 * sound and decal and asks PlayManager to destroy the item, after which IsDead is true.
 * WaitExplosionItem chains the item to another one, so it explodes two seconds after that item
 * disappears from PlayManager. The shadow blob shows only on High or Medium quality, and only
 * before exploding.
 */
using UnityEngine;

public class ExplosionItem : MonoBehaviour
{
    public Animator m_Animator;
    public GameObject m_Shadowblob;
    bool m_Explosion = false;
    bool m_Dead;
    float m_Timer;
    int m_Id;
    int m_Hp;
    float m_BurnTime = 0.0f;
    bool m_DirectExplosion;
    public int Id
    {
        get { return m_Id; }
    }

    public int Hp
    {
        get { return m_Hp; }
    }

    /// <summary>
    /// Throttles fire damage to at most one true per second of real time; a true at 10.0 s makes
    /// later calls return false until after 11.0 s. Zero means never burned, and Init resets it to
    /// zero.
    /// </summary>
    public bool BurnDamage()
    {
        float firetime = 1.0f;
        if (m_BurnTime == 0.0f || m_BurnTime + firetime < Time.realtimeSinceStartup)
        {
            m_BurnTime = Time.realtimeSinceStartup;
            return true;
        }
        return false;
    }

    DistanceFade m_DistanceFade;
    ObjectScale m_ObjectScale;
    public DistanceFade DistanceFade
    {
        get { return m_DistanceFade; }
    }

    private void Awake()
    {
        m_DistanceFade = GetComponent<DistanceFade>();
        m_ObjectScale = GetComponent<ObjectScale>();
        if (m_ObjectScale != null)
            m_ObjectScale.enabled = false;
    }

    bool m_WaveAfterDestroy;
    public bool WaveAfterDestroy
    {
        set { m_WaveAfterDestroy = value; }
    }

    int m_SpawnIdx;
    public int SpawnIdx
    {
        get { return m_SpawnIdx; }
    }

    /// <summary>
    /// Resets a possibly reused item; the hp argument is not read and m_Hp is set to 100. State 1
    /// arms the explosion with zero delay, so it fires on the next Update.
    /// </summary>
    public void Init(int id, int state, Vector3 pos, float hp, bool creation, int spawnidx)
    {
        name = "Explosion_Item(" + id + ")";
        m_Id = id;
        m_Explosion = false;
        m_Dead = false;
        m_DirectExplosion = false;
        m_Timer = 0.0f;
        m_WaveAfterDestroy = false;
        m_Hp = 100;
        m_SpawnIdx = spawnidx;
        m_ExplosionItemId = -1;
        m_BurnTime = 0.0f;

        transform.position = pos;

        m_Animator.SetInteger("state", 0);
        if (state == 1) Explosion(0, -1, 0, WeaponType.none, 0.0f);

        if (m_ObjectScale != null)
            m_ObjectScale.enabled = creation ? true : false;

        // Passes true, but the blob stays hidden when state 1 has already armed the explosion.
        SetActiveShadowblob(true);
    }

    public bool IsExplosion()
    {
        return m_Explosion ? true : false;
    }
    public bool IsDead()
    {
        return m_Dead ? true : false;
    }

    /// <summary>
    /// Arms only on the first call, so later hits keep the running delay; any hp of 0 or below cuts
    /// the delay to zero regardless. The hit effects then depend on the attacker's weapon, and
    /// flame is tested apart from the shotgun/megabot chain.
    /// </summary>
    public void Explosion(int hp, int attackerid, int damage, WeaponType attackerweapon, float explosion_time)
    {
        if (!m_Explosion)
        {
            m_Explosion = true;

            SetActiveShadowblob(false);

            m_Animator.SetInteger("state", 1);
            m_Timer = explosion_time;
        }
        if (hp <= 0)
        {
            m_Timer = 0.0f;
            m_DirectExplosion = true;
        }

        Player attacker = PlayManager.Instance.FindPlayer(attackerid);
        if (attacker != null)
        {
            if (attackerweapon == WeaponType.flame)
                PlayManager.Instance.EffectAttackDamage(EffectType.fx_shootdamage_flame, attacker.m_Muzzle.position, this.gameObject.transform, true, true);
           
            if (attackerweapon == WeaponType.shotgun)
            {
                PlayManager.Instance.EffectAttackDamage(EffectType.fx_shootdamage_shotgun, attacker.m_Muzzle.position, this.gameObject.transform, true, false);
            }
            else if (attackerweapon == WeaponType.megabot)
            {
                Vector3 p = transform.position;
                p.y += 2.0f;
                EffectManager.Instance.Create(EffectType.fx_shootdamage_megabot01, p, Quaternion.identity, null, transform, true, false);
            }
        }
    }

    /// <summary>
    /// Arms with animator state 2 and no delay, or cuts a running countdown to zero so the blast
    /// fires on the next Update.
    /// </summary>
    public void Explosion()
    {
        if (!m_Explosion)
        {
            m_Explosion = true;
            m_Timer = 0.0f;
            m_Animator.SetInteger("state", 2);
        }
        else if (m_Timer > 0.0f)
        {
            m_Timer = 0.0f;
        }
        SetActiveShadowblob(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Runs first, so a blast armed by the chain starts counting down in this same frame.
        UpdateExplosionItem();

        if (m_Explosion)
        {
            float oldtimer = m_Timer;
            m_Timer -= Time.deltaTime;
            // True only on the frame the timer goes from non-negative to negative; for example,
            // 0.01 minus a 0.016 delta gives -0.006 and fires.
            if (oldtimer >= 0.0f && m_Timer < 0.0f)
            {
                Vector3 p = new Vector3(transform.position.x,transform.position.y + 3.0f, transform.position.z);
                EffectManager.Instance.Create(EffectType.explosion, p, Quaternion.identity, null, null, false, false);
                SoundManager.Instance.Play("snd_robot_explosion_2", 1.0f, false, true, transform.position);
                if (m_WaveAfterDestroy)
                {
                    CameraEffect.Instance.ExplosionCameraEffect();
                }
                if (GameManager.Instance.IsSingleplay())
                    PlayManager.Instance.HitExplosion(m_Id, transform.position, m_SpawnIdx);
                Vector3 collider = transform.position;
                // The decal sits on the ground plane beneath the item.
                collider.y = 0.0f;
                PlayManager.Instance.CreateDecal(1, collider, new Vector3(1,1,1));
                PlayManager.Instance.DestroyExplosionItem(m_Id, true);
                // Clearing the flag stops later frames from firing again.
                m_Explosion = false;
                m_Dead = true;
            }
        }
    }

    /// <summary>
    /// Ignored without a DistanceFade; on High or Medium quality the blob shows only at full alpha,
    /// and negative alpha is clamped to 0.
    /// </summary>
    public void SetFadeAlpha(float alpha)
    {
        if (this.DistanceFade == null)
            return;

        if (GameManager.Instance.m_Quality == Quality.High || GameManager.Instance.m_Quality == Quality.Medium)
        {
            SetActiveShadowblob(alpha >= 1.0f ? true : false);
        }

        this.DistanceFade.SetFadeAlpha(alpha > 0.0f ? alpha : 0.0f);
    }

    int m_ExplosionItemId = -1;
    int m_ExplosionDamage;
    int m_ExplosionTargetHp;
    /// <summary>
    /// Links this item to another by id; UpdateExplosionItem reads only the id, and -1 means no
    /// link.
    /// </summary>
    public void WaitExplosionItem(int itemid, int targethp, int damage)
    {
        m_ExplosionItemId = itemid;
        m_ExplosionDamage = damage;
        m_ExplosionTargetHp = targethp;
    }

    /// <summary>
    /// Polls PlayManager each frame while linked; once the other item is gone, this one arms with a
    /// 2 s delay and the link is cleared so it arms only once.
    /// </summary>
    void UpdateExplosionItem()
    {
        if (m_ExplosionItemId == -1)
            return;

        ExplosionItem explosionitem = PlayManager.Instance.FindExplosionItem(m_ExplosionItemId);
        if (explosionitem == null)
        {
            Explosion(100, -1, 0, WeaponType.none, 2.0f);
            m_ExplosionItemId = -1;
        }
    }

    public void SetActiveShadowblob(bool value)

    {
        m_Shadowblob.SetActive((GameManager.Instance.m_Quality == Quality.High || 
           GameManager.Instance.m_Quality == Quality.Medium) &&
           (!m_Explosion && value)?true:false);
    }

    int m_SingleAttackerId;
    public int SingleAttackerId
    {
        get { return m_SingleAttackerId; }
        set { m_SingleAttackerId = value; }
    }
}
