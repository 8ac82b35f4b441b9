/*
 * Plays a barrier's animation for a numeric state and hides the barrier after death. SetState maps
 * 0, 1 and 2 to DEATH, BROKEN and NORMAL, and treats 3 as NORMAL with the entrance clip. For DEATH
 * it starts a 1.5 s timer that Update counts down before deactivating m_Barrier. Hit plays the
 * damage clip matching NORMAL or BROKEN.
 */
using UnityEngine;

public class Barrier : MonoBehaviour {
    enum State {
        DEATH,
        BROKEN,
        NORMAL,
    }

    State m_State = State.NORMAL;
    public GameObject m_Barrier;
    public GameObject m_Root;
    public Animator m_Animator;
    float m_Timer = 0;
	
	// Update is called once per frame
	void Update () {
        // Only the death state counts down.
        if (m_State == State.DEATH) {
            m_Timer -= Time.deltaTime;
            if (m_Timer < 0) {
                this.Hide(true);
                m_Timer = 0;
            }
        }
	}

    public void Hide(bool hide)
    {
        m_Barrier.SetActive(!hide);
    }

    public void Rotation(float angle)
    {
        m_Root.transform.rotation = Quaternion.Euler(0f, angle, 0f);
    }

    public void Hit()
    {
        if (m_State == State.NORMAL) {
            m_Animator.Play("barrier_normal_damage", 0, 0.0f);
        }
        if (m_State == State.BROKEN) {
            m_Animator.Play("barrier_broken_damage", 0, 0.0f);
        }
    }

    public void SetState(int state)
    {
        // Any other value also falls through to the broken idle clip.
        m_State = (State)(state == 3 ? 2 : state);
        if (state == 3) {
            m_Animator.Play("barrier_entrance", 0, 0.0f);
        }
        else if (m_State == State.DEATH) {
            m_Animator.Play("barrier_broken_death", 0, 0.0f);
            m_Timer = 1.5f;
        }
        else if (m_State == State.NORMAL) {
            m_Animator.Play("barrier_normal_idle", 0, 0.0f);
        }
        else {
            m_Animator.Play("barrier_broken_idle", 0, 0.0f);
        }
    }
}
