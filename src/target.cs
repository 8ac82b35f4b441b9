/*
 * Wraps one hittable Player, ExplosionItem or Jaco for aiming and hit tests. Every Check and
 * CheckDistance overload first drops targets that TargetState rules out. They then test a sector,
 * a cone, laser points or a distance. The ref overloads keep the nearest passing target across
 * calls on many Targets. Identity queries read the first non-null field in the order Player,
 * ExplosionItem, Jaco.
 */
using UnityEngine;

public class Target : MonoBehaviour 
{
    public Player m_Player;
    public ExplosionItem m_ExplosionItem;
    public Jaco m_Jaco;
    public Vector3 m_TargetOffset = Vector3.up * 3;
    public float m_TargetRadius = 1.75f;
    public float m_DamageOffset = 2;
    public float m_HitRadius = 1.25f;

	public Vector3 target 
    { 
        get { return transform.position + m_TargetOffset; }
    }

    public Vector3 GetDamagePosition()
    {
        return transform.position + Vector3.up * m_DamageOffset;
    }

    // 부채형 체크
    public void Check(Vector3 pos, Vector3 dir, float distance, ref Target best_target, ref float best_len, float min_rad, bool inbunker)
    {
        if (!TargetState(inbunker))
            return;

        pos.y = 0.0f;

        Vector3 dv = (transform.position - pos);
        dv.y = 0.0f;
        float len = dv.magnitude;
        // Positions are compared on the ground plane. Range grows by m_HitRadius minus 1.25, so
        // the default radius adds nothing and a radius of 2 adds 0.75.
        if (len < distance + (m_HitRadius - 1.25f))
        {
            float r = m_HitRadius;

            // dir must be a unit vector for the dot product to be a cosine. Targets behind fail.
            // Otherwise the angle to the centre, less atan(r / len), the half-width the radius
            // covers, must be under min_rad. At len 5 and r 1.25 that allowance is about 0.245
            // radians. With len 0 the division gives NaN and the test fails.
            float angle = Vector3.Dot(dv / len, dir);
            if (angle >= 0 && Mathf.Acos(angle) - Mathf.Atan(r / len) < min_rad)
            {
                if (best_target == null || len < best_len)
                {
                    best_target = this;
                    best_len = len;
                }
            }
        }
    }
    
    /// <summary>
    /// Rejects players in power mode and players in a bunker unless the caller is in one too. It
    /// also rejects a Jaco at 0 Hp or less and a dead explosion item.
    /// </summary>
    private bool TargetState(bool inbunker)
    {
        if (m_Player != null && m_Player.PowerMode())
            return false;

        if( m_Player != null && !m_Player.PowerMode() && !inbunker && m_Player.InBunker() )
            return false;

        if (m_Jaco != null && m_Jaco.Hp <= 0)
            return false;

        if (m_ExplosionItem != null && m_ExplosionItem.IsDead())
            return false;

        return true;
    }

    // 원형 체크
    public bool Check(Vector3 pos, Vector3 dir, float distance, float min_rad, bool inbunker, float start_distance=0)
    {
        if (!TargetState(inbunker))
        {
            return false;
        }

        Vector3 dv = (transform.position - pos);
        dv.y = 0;

        float len = dv.magnitude;
        // The radius here is fixed at 1, and the target must lie beyond start_distance.
        if (len > start_distance && len < distance)
        {
            float r = 1;

            float angle = Vector3.Dot(dv / len, dir);
            if (angle >= 0 && Mathf.Acos(angle) - Mathf.Atan(r / len) < min_rad)
            {
                return true;
            }
        }

        return false;
    }

    // 지뢰 레이저 체크
    public bool Check(Vector3[] pos, float range)
    {
        // Passing false means any player in a bunker is rejected here.
        if(!TargetState(false) )
            return false;

        for (int i = 0; i < pos.Length; i++)
        {
            // Uses a square area: a point counts when it is within range on both x and z. An empty
            // array gives false.
            if (Distance(transform.position - pos[i]) < range)
            {
                return true;
            }
        }

        return false;
    }

    // 거리 체크
    public void CheckDistance(Vector3 pos, float distance, ref Target best_target, ref float best_len, bool inbunker = false)
    {
        if (!TargetState(inbunker))
            return;

        // A player with a barrier is also measured from a point 2 units ahead along its forward.
        // Both tests may update the best, and the smaller distance is kept.
        if (m_Player != null && m_Player.IsBarrier())
        {
            float rad = 2.0f;

            Vector3 p = transform.position + transform.forward * rad;

            float len = Distance(p - pos);
            if (len < distance)
            {
                if (best_target == null || len < best_len)
                {
                    best_target = this;
                    best_len = len;
                }
            }
        }

        {
            float len = Distance(transform.position - pos);
            if (len < distance)
            {
                if (best_target == null || len < best_len)
                {
                    best_target = this;
                    best_len = len;
                }
            }
        }
        return;
    }

    public float Distance(Vector3 v)
    {
        // Largest of the x and z offsets, ignoring y, so (3, 5, -4) gives 4.
        return Mathf.Max(Mathf.Abs(v.x), Mathf.Abs(v.z));
    }

    // 거리 체크
    public bool CheckDistance(Vector3 pos, float distance, bool inbunker = false)
    {
        if (!TargetState(inbunker))
            return false;

        // Unlike the ref overload, this uses the full 3D length and includes the exact distance.
        float len = (transform.position - pos).magnitude;
        return len <= distance ? true : false;
    }

    /// <summary>
    /// Sends one shot report for each wrapped object that is set. A non-puppet shooter also marks
    /// an explosion item with WaveAfterDestroy.
    /// </summary>
    public void SendShootTest(Player shooter, Vector3 dest, int hitcount, WeaponType weapontype, int fall = 0, int bulletid = 0)
    {
        if(m_Player != null)
        {
            shooter.SendShootTest(dest, m_Player.Id, hitcount, false, _CHARACTERTYPE.Robot, weapontype, fall, bulletid);
        }
        if(m_ExplosionItem != null)
        {
            if (!shooter.Puppet)
            {
                m_ExplosionItem.WaveAfterDestroy = true;
            }
            shooter.SendShootTest(dest, m_ExplosionItem.Id, hitcount, false, _CHARACTERTYPE.ExplosionItem, weapontype, fall, bulletid);
        }
        if(m_Jaco != null)
        {
            shooter.SendShootTest(dest, m_Jaco.Id, hitcount, false, _CHARACTERTYPE.Jaco, weapontype, fall, bulletid);
        }
    }

    public bool Compare(Player player, ExplosionItem exitem, Jaco jaco)
    {
        if(player != null && m_Player != null && m_Player == player)
            return true;

        if (exitem != null && m_ExplosionItem != null && m_ExplosionItem == exitem)
            return true;

        if (jaco != null && m_Jaco != null && m_Jaco == jaco)
            return true;

        return false;
    }

    // 죽었는지 체크
    public bool IsDead()
    {
        // Checks Player first, then the explosion item, then Jaco. With none set it returns false.
        if (m_Player != null)
        {
            return m_Player.IsDead();
        }

        if (m_ExplosionItem != null)
        {
            return m_ExplosionItem.IsDead();
        }

        if (m_Jaco != null)
        {
            return m_Jaco.IsDead();
        }

        return false;
    }

    public bool IsActive()
    {
        if (m_Player != null)
        {
            return m_Player.gameObject.activeInHierarchy;
        }

        if (m_ExplosionItem != null)
        {
            return m_ExplosionItem.gameObject.activeInHierarchy;
        }

        if (m_Jaco != null)
        {
            return m_Jaco.gameObject.activeInHierarchy;
        }

        return false;
    }

    public _CHARACTERTYPE Type()
    {
        if(m_Player != null)
            return _CHARACTERTYPE.Robot;
        if (m_ExplosionItem != null)
            return _CHARACTERTYPE.ExplosionItem;
        if (m_Jaco != null)
            return _CHARACTERTYPE.Jaco;

        // With nothing wrapped, Type gives None, Id gives -1 and IsActive gives false.
        return _CHARACTERTYPE.None;
    }

    public int Id()
    {
        if (m_Player != null)
            return m_Player.Id;
        if (m_ExplosionItem != null)
            return m_ExplosionItem.Id;
        if (m_Jaco != null)
            return m_Jaco.Id;

        return -1;
    }

    public bool IsStealth()
    {
        return m_Player != null && m_Player.IsStealth() ? true : false;
    }

    public Player Player
    {
        get { return m_Player; }
    }
}
