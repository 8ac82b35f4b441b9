/*
 * Shows a floating combat number that Init sets up and Update later removes through
 * PlayManager.Instance.DestroyHUD. Type 0 shows one of three sprite-number styles and plays an
 * animator clip. Any other type shows a text label that rises and fades. Update does nothing until
 * Init sets m_Visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplayDamage : MonoBehaviour 
{
    public Text m_TextValue;
    public CanvasGroup m_CanvasGroup;
    public SpriteNumber m_Normal;
    public SpriteNumber m_Critical;
    public SpriteNumber m_Megabot;
    public Animator m_Animator;
    private bool m_Visible;
    private int m_Type;
    private float m_Timer;
    private Camera m_Camera;

    public void Init(int value, Camera camera, int type, bool critical, bool megabot)
    {
        // Megabot wins over critical, so with both true only m_Megabot is shown. The sign of value
        // is dropped.
        if (type == 0)
        {
            m_TextValue.gameObject.SetActive(false);
            m_Normal.gameObject.SetActive(!megabot && !critical ? true : false);
            m_Critical.gameObject.SetActive(!megabot && critical ? true : false);
            m_Megabot.gameObject.SetActive(megabot ? true : false);

            if (megabot)
                m_Megabot.ToSpriteNumber(Mathf.Abs(value));
            else if (critical)
                m_Critical.ToSpriteNumber(Mathf.Abs(value));
            else
                m_Normal.ToSpriteNumber(Mathf.Abs(value));

            // The clip depends only on critical, so a critical megabot hit still plays
            // "damage_critical".
            m_Animator.Play(critical ? "damage_critical" : "damage_normal", 0, 0);
        }
        else
        {
            m_TextValue.gameObject.SetActive(true);
            m_Normal.gameObject.SetActive(false);
            m_Critical.gameObject.SetActive(false);
            m_Megabot.gameObject.SetActive(false);

            // Types other than 1 and 2 show the text object but keep whatever text it already had.
            if(type == 1)
                m_TextValue.text = "+" + StringUtil.ToStringCostType(value);
				
			if(type == 2)
                m_TextValue.text = StringUtil.ToStringCostType(value) + " " + StringUtil.GetIngameText ("item_package_gold");
        }

        m_CanvasGroup.alpha = 1;
        m_Visible = true;
        m_Type = type;
        m_Camera = camera;

        m_Timer = 0;
    }

    void Update()
    {
        if (m_Visible)
        {
            // Text types rise one unit per second and fade over one second. Sprite types stay in
            // place and are removed once the timer reaches one second.
            if (m_Type != 0)
            {        
                transform.position += Vector3.up * Time.deltaTime * 1;

                m_CanvasGroup.alpha -= Time.deltaTime / 1.0f;
                if (m_CanvasGroup.alpha <= 0)
                {
                    m_Visible = false;
                    m_CanvasGroup.alpha = 0;
                    PlayManager.Instance.DestroyHUD(gameObject);
                }
            }
            else
            {
                m_Timer += Time.deltaTime;
                
                if (m_Timer >= 1)
                {
                    m_Visible = false;
                    m_Timer = 0;
                    PlayManager.Instance.DestroyHUD(gameObject);
                }
            }
        }
    }
}
