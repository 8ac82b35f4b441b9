/*
 * Fence that is knocked away when hit, hides after a delay and later reappears at its start pose.
 * Start records that pose; OnCollisionEnter pushes the rigidbody and moves m_State from 0
 * (standing) to 1 (knocked), and Update moves 1 to 2 (hidden) after m_HideTime and 2 back to 0
 * after m_VisibleTime. Crash sounds play only for hits after the fence is knocked, at most once
 * per object every 0.5 s.
 */
using UnityEngine;

public class Fence : MonoBehaviour
{
    // 차량과 충돌시 밀리는 벡터
    public Vector3 m_PushVec;
    public Vector3 m_PushRot;
    public Rigidbody m_Rigidbody;
    public Collider m_Collider;
    public MeshRenderer m_MeshRenderer;
    // 숨기고 있는 시간
    public float m_HideTime = 5f;
    // 다시 보이기 까지 걸리는 시간
    public float m_VisibleTime = 10f;

    Vector3 m_StartPos;
    Quaternion m_StartRot;
    int m_State;
    float m_Timer;
    GameObject m_CollisionObj;
    // Collider가 유지되는 시간
    float m_CollisionTimer;

    // Use this for initialization
    void Start()
    {
        m_StartPos = transform.position;
        m_StartRot = transform.rotation;        
        m_State = 0;
        m_CollisionObj = null;
        m_CollisionTimer = 0f;
    }

    void OnCollisionEnter(Collision col)
    {
        if (m_State != 0)
        {
            // Plays for a new object, or for the same one only once its 0.5 s window has run out;
            // Update clears the window.
            if (m_CollisionObj != col.gameObject || (m_CollisionObj == col.gameObject && m_CollisionTimer <= 0))
            {
                m_CollisionTimer = 0.5f;
                m_CollisionObj = col.gameObject;
                
                SoundManager.Instance.Play("snd_barricadecrash", 1f, false, true, transform.position);

                
                Debug.Log("FENCE = " + col.gameObject.name);
            }

            
        }
        

        // Hits from the Level layer can still play the sound above but never start the push.
        if (col.gameObject.layer == LayerMask.NameToLayer("Level"))
        {
            return;
        }

        if (m_State == 0)
        {
            // The offset is not normalized, so a farther hitter pushes harder. Example: fence at
            // (0,0,0), hitter at (2,0,0) and m_PushVec (0,3,5) give velocity (-10,3,0).
            Vector3 pushRot = transform.position - col.transform.position;
            m_Rigidbody.velocity = pushRot * m_PushVec.z + Vector3.up* m_PushVec.y;            

            m_Rigidbody.angularVelocity = m_PushRot;

            m_State = 1;
            m_Timer = 0f;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(m_CollisionTimer>0)
        {
            m_CollisionTimer -= Time.deltaTime;
            if(m_CollisionTimer<=0)
            {
                m_CollisionTimer = 0f;
                m_CollisionObj = null;
            }
        }
        

        if (m_State == 1)
        {
            m_Timer += Time.deltaTime;
            if (m_Timer > m_HideTime)
            {
                m_Timer = 0f;
                m_State = 2;
                SetHide();
            }
        }
        if (m_State == 2)
        {
            m_Timer += Time.deltaTime;
            if (m_Timer > m_VisibleTime)
            {
                m_Timer = 0f;
                m_State = 0;
                m_CollisionObj = null;
                m_CollisionTimer = 0f;
                
                SetHide(false);
                transform.position = m_StartPos;
                transform.rotation = m_StartRot;
            }
        }
    }

    void SetHide(bool hide = true)
    {
        m_MeshRenderer.enabled = !hide;            
        m_Rigidbody.isKinematic = hide;
        m_Collider.enabled = !hide;
    }
}
