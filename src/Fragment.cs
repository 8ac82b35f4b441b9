/*
 * Runs a collectible coin. Init places it hidden, playing a random entrance for newly created
 * coins or the idle loop otherwise. It stays hidden until the player named by targetid is missing
 * or dead, then appears at that player's position and slides forward for about 1.45 s. Once
 * settled, a player found within 2.5 units starts its pickup animation and a 1.5 s countdown held
 * in m_FadeTime.
 */
using UnityEngine;

public class Fragment : MonoBehaviour 
{
    public Transform m_Rotation;
    Vector3 m_StartPosition;
	float m_Timer;
    float m_Speed;
    float m_Height;
    int m_Id;
    int m_Type;
    public GameObject m_RenderObject;
    public Animation m_Animation;
    private bool m_Visible = false;
    Player m_Parent;
    float m_FadeTime;
    FadeAnimation m_FadeAnimation;
    /// <summary>
    /// Shared across instances so that each gets a distinct name.
    /// </summary>
    static int uid = 1;

    public int Id()
    {
        return m_Id;
    }

    public int Type()
    {
        return m_Type;
    }

    void Awake()
    {
        name = "fragment" + uid++;
        m_FadeAnimation = GetComponent<FadeAnimation>();
    }

	// Use this for initialization
	public void Init (int type, int id, int direction, int speed, int height, bool creation, int targetid)
    {
        m_Visible = false;
        m_RenderObject.SetActive(false);
        // An unknown targetid leaves m_Parent null, so the coin is released on the first Update
        // and shown on the next.
        m_Parent = PlayManager.Instance.FindPlayer(targetid);
        m_Play = false;

        m_Id = id;
        m_Type = type;

        m_Speed = speed;
        m_Height = height;
        m_Fade = false;

        transform.eulerAngles = new Vector3(0.0f, direction, 0.0f);
        Vector3 p = transform.position;
        
        p.y = 1.0f;
        m_StartPosition = p;
        // Coins that are not newly created start at the end of the slide, so they appear in place.
        m_Timer = (!creation)?1:0;

        if (creation)
        {
            string[] ani = new string[3] { "pointcoin_entrance01", "pointcoin_entrance02", "pointcoin_entrance03" };
            m_Animation.Play(ani[Random.Range(0, 3)]);
            m_Animation.wrapMode = WrapMode.Once;
        }
        else
        {
            m_Animation.Play("pointcoin_Idle");
            m_Animation.wrapMode = WrapMode.Loop;
        }


        UpdatePosition(m_Timer);
        if (creation)
        {
            SoundManager.Instance.Play("snd_stage_coin_3", 1.0f, true, true, transform.position);
        }
    }

    bool m_Play = true;
	// Update is called once per frame
	void Update () 
    {
        if (!m_Play)
        {
            if (m_Parent == null || (m_Parent != null && m_Parent.IsDead()))
            {
                m_Play = true;
            }
        }
        else
        {
            if (!m_Visible)
            {
                m_Visible = true;
                if (m_Parent != null)
                {
                    Vector3 p = m_Parent.gameObject.transform.position;
                    p.y = 1.0f;
                    // The start point moves to the parent at height 1, so the slide begins where
                    // that player stands.
                    transform.position = m_StartPosition = p;
                }
                m_RenderObject.SetActive(true);
            }
            if (m_Timer < 1.0f)
            {
                // At 60 fps each frame adds about 0.0115; on reaching 1 the timer is clamped and
                // the idle loop starts.
                m_Timer += Time.deltaTime / 1.45f;
                if (m_Timer > 1.0f)
                {
                    m_Timer = 1.0f;
                    m_Animation.Play("pointcoin_Idle");
                    m_Animation.wrapMode = WrapMode.Loop;
                }
                UpdatePosition(m_Timer);
            }
            else if (!m_Fade)
            {
                Player player = PlayManager.Instance.FindNearPlayer(transform.position, 2.5f);
                if (player != null)
                {
                    GetFragment(player);
                }
            }
            if (m_Fade && m_FadeTime > 0.0f)
            {
                m_FadeTime -= Time.deltaTime;
                if (m_FadeTime <= 0.0f)
                {
                    m_Fade = false;
                    m_FadeTime = 0.0f;
                }
            }
            else
            {
            }
        }
    }

    /// <summary>
    /// Distance is time × speed × 1.25, so speed 4 ends 5 units along the facing set in Init.
    /// Height stays 0, and a landing sound plays when m_Rotation's local y drops below 0.1 after
    /// being at least 0.1.
    /// </summary>
    void UpdatePosition(float time)
    {
        float len = time * m_Speed * 1.25f;
        float height = 0.0f;
        transform.position = m_StartPosition + transform.forward * len + transform.up * height;

        if (m_PreHeight >= 0.1f)
        {
            if (m_Rotation.localPosition.y < 0.1f)
            {
                SoundManager.Instance.Play("snd_stage_coin_1", 1.0f, true, true, transform.position);
            }
        }
        m_PreHeight = m_Rotation.localPosition.y;

    }
    float m_PreHeight;
    bool m_Fade = false;
    /// <summary>
    /// While m_Fade is set, Update stops searching for players; the flag clears when the 1.5 s
    /// countdown ends.
    /// </summary>
    void GetFragment(Player player)
    {
        if (!player.Puppet)
        {
        }

        m_Fade = true;
        m_FadeTime = 1.5f;
        m_Animation.Play("pointcoin_get");
        m_Animation.wrapMode = WrapMode.Once;
    }
}
