/*
 * Represents a spawned pickup collected by a player found within 2.5 units. Collection sends a
 * touch message for players with a ghost, plays a sound for non-puppet players and enables the
 * FadeAnimation. After 2 s the animation is switched off and PlayManager is asked to destroy the
 * item by id.
 */
using UnityEngine;

public class Item : MonoBehaviour {

    public ItemType m_Type;
    private int m_Id;
	private float m_LifeTimer;
    Blink m_Blink;
    FadeAnimation m_FadeAnimation;
    float m_FadeTime;

    public float m_FindDistance = 2.5f;
    int m_Grid = 200;

    DistanceFade m_DistanceFade;

    public int Id
    {
        get { return m_Id; }
    }

    public float LifeTimer
    {
        get { return m_LifeTimer; }
    }

    void Awake()
    {
        m_DistanceFade = GetComponent<DistanceFade>();
        m_Blink = GetComponent<Blink>();
        m_FadeAnimation = GetComponent<FadeAnimation>();
    }

	// Use this for initialization
	public void Init (int id, Vector3 pos, float lifetime = 0.0f) 
    {
        m_Id = id;
        transform.position = pos;
	}

    // Update is called once per frame
    private void Update ()
    {
        // A positive m_FadeTime marks an item already collected, so no players are searched until
        // it is removed.
        if (m_FadeTime > 0.0f)
        {
            m_FadeTime -= Time.deltaTime;
            if (m_FadeTime <= 0.0f)
            {
                m_FadeTime = 0.0f;
                m_FadeAnimation.enabled = false;
                PlayManager.Instance.DestroySpawnItem(m_Id);
            }
        }
        else
        {
            Player player = PlayManager.Instance.FindNearPlayer(transform.position, 2.5f);
            if (player != null)
            {
                GetItem(player);
            }
        }
    }

    void GetItem(Player player)
    {
        if (player.HasGhost())
        {
            GameManager.Instance.SendTouchSpawnitem(player.Id, m_Id, 0, -1, 0);
        }

        if (!player.Puppet)
        {
            player.PlaySound("snd_stage_take_item", true, 1.0f);
        }

        m_FadeTime = 2.0f;
        m_FadeAnimation.enabled = true;
    }

    /// <summary>
    /// Passes alpha unchanged to the DistanceFade found in Awake.
    /// </summary>
    public void SetFadeAlpha(float alpha)
    {
        this.DistanceFade.SetFadeAlpha(alpha);
    }

    public DistanceFade DistanceFade
    {
        get { return m_DistanceFade; }
    }
}
