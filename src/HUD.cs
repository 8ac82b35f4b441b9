/*
 * Drives one character's overhead status display: nickname, medal, HP, bullet, dash and shield
 * gauges, drones, emoticons and a damage-direction arrow. Init configures the layout for player,
 * non-player or megabot and snaps HP to its start value. Setters such as SetHp and SetBullet only
 * store a target, and Update eases the displayed value toward it each frame before resizing the
 * gauges. Update also runs the short timers that re-show the dash and bullet indicators, stop the
 * full-gauge flash animations and fade out the damage arrow.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class HUD : MonoBehaviour 
{
	public Text[] m_TextNickname;
	public GameObject[] m_NickObject;
	public Text m_TextWeapon;
	public Text m_TextBullet;
	public Image m_GaugeHp;
	public Image m_GaugeHpExtra;
	public Image m_GaugeBullet;
	public Image m_GaugeDash;
    public Image m_GaugeHpExtraFrame;
	public GameObject m_ObjBullet;
	public GameObject m_ObjHpExtra;
	public GameObject m_ObjDash;
	public GameObject m_ObjUpgrade;
	public GameObject[] m_Drones;
    public GameObject[] m_Medal;
    public GameObject[] m_FirstRelease;
    private int m_MaxHp;
	private int m_MaxBullet;
	private int m_MaxExp;
	private bool m_PlayerCheck;
	private bool m_Visible = true;
	private bool m_PlayReload;
	private float m_DisplayHp = 0;
	private float m_TargetHp = 0;
	private float m_DisplayBullet = 0;
	private float m_TargetBullet = 0;
	private float m_ReloadSpeed = 1;
    private float m_DashTime;
	private float m_DashChargeTime;
	public GameObject m_EmoticonRoot;
	public GameObject m_EmoticonButtonRoot;
	public GameObject[] m_Emoticon;
	public GameObject m_EmoticonEffectRoot;
	public GameObject m_MegabotHp;
	public GameObject m_Normal;
	public Image[] m_MegabotGauge;
    public GameObject m_DamageDirection;
    public RectTransform m_BoostLine;
    private bool m_DamageDirectionVisible;
    private bool m_Megabot = false;
	private bool m_OpenEmoticon;

	public Transform m_TransShield;
    public Animator[] m_GaugeAnimator;
    public Image m_GaugeDashFrame;
	public GameObject m_RootShield;
	public GameObject[] m_ObjShield;
	public Image[] m_GaugeShield;
	private bool m_OpenShield;
	private bool m_DashImpossible;
	private bool m_ShootImpossible;
	private float m_DashTimer;
	private float m_ShootTimer;
	private float m_ReloadTime;
    /// <summary>
    /// Last value passed in for the reload gauge (index 0) and the dash gauge (index 1), used to
    /// spot the moment a gauge becomes full.
    /// </summary>
    private float[] m_PreVaule = new float[2];
    /// <summary>
    /// Countdown per gauge (same indexes) after the full-gauge animation starts; Update disables
    /// that animator when it reaches zero.
    /// </summary>
    private float[] m_GaugeAnimationTimer = new float[2];
    public GameObject[] m_EmoticonEffect;
    public CanvasGroup m_DamageDirectionCanvas;
    private float m_DamageDirectionShowTimer;
    public bool DamageDirectionVisible
    {
        get { return m_DamageDirectionVisible; }
    }

    public bool Visible
    {
        get { return m_Visible; }
    }

    /// <summary>
    /// SetHp is called with direct set so the bar starts at the given HP instead of easing up from
    /// zero.
    /// </summary>
    public void Init(string nickname, int hp, int maxhp, bool player, WeaponType weapontype, Camera camera, int grade, bool megabot)
	{
		m_PlayerCheck = player;
		m_Megabot = megabot;

        for (int i = 0; i < m_TextNickname.Length; ++i)
        {
            m_TextNickname[i].text = nickname;
        }
        m_Visible = true;
		// Set to true so the ToggleEmoticon call at the end flips it to false and hides the
		// emoticon list for the player; for others the flag stays true and the list is not
		// touched.
		m_OpenEmoticon = true;
		m_Normal.SetActive(megabot ? false : true);
		m_ObjUpgrade.SetActive(false);
		m_ObjDash.SetActive(player);
        m_ObjBullet.SetActive(player);
        m_MegabotHp.SetActive(megabot ? true : false);

		m_MaxHp = maxhp;
		string text = StringUtil.GetIngameText(megabot ? "megabot_weapon" : ("weaponname_" + (int)weapontype));
		m_TextWeapon.text = text;
		m_DamageDirectionVisible = false;
		m_DamageDirection.SetActive(false);
		SetHp(hp, maxhp, true);
		if (!megabot)
		{
			UpdateExtra(maxhp);
			m_OpenShield = false;
			m_RootShield.SetActive(false);
		}
		UpdateDrone(0);
        SetMedal(grade);
        m_EmoticonButtonRoot.SetActive(player ? true : false);
        // Players get the emoticon effect above the HUD at y 75, everyone else below it at y -100.
        m_EmoticonEffectRoot.transform.localPosition = new Vector3(0, player ? 75 : -100, 0);
        for (int i = 0; i < m_EmoticonEffect.Length; ++i)
        {
            m_EmoticonEffect[i].SetActive(false);
        }
        if (player)
		{
			ToggleEmoticon();
		}
	}

	public bool OpenEmoticon
	{
		get { return m_OpenEmoticon; }
	}

	public void ToggleEmoticon()
	{
		m_OpenEmoticon = !m_OpenEmoticon;
		for (int i = 0, count = m_Emoticon.Length; i < count; ++i)
		{
			m_Emoticon[i].SetActive(m_OpenEmoticon);
		}
	}

	/// <summary>
	/// With direct set the gauge jumps to the new count; otherwise Update eases toward it. The text
	/// always shows the new count at once.
	/// </summary>
	public void SetBullet(int bullet, int maxbullet, bool direct = false)
	{
		if (direct)
		{
			m_TargetBullet = m_DisplayBullet = bullet;
		}
		else
		{
			m_TargetBullet = bullet;
		}
		m_MaxBullet = maxbullet;
		m_TextBullet.text = bullet.ToString();
	}

	/// <summary>
	/// With direct set the displayed HP jumps; otherwise Update moves it toward the target at 400
	/// HP per second.
	/// </summary>
	public void SetHp(int hp, int maxhp, bool direct = false)
    {
		if (direct)
		{
			m_TargetHp = m_DisplayHp = hp;
		}
		else
		{
			m_TargetHp = hp;
		}
    }

	/// <summary>
	/// Above 200 max HP the extra gauge is shown and the shield moves down to make room. The extra
	/// frame width is 18 + 179·(maxhp − 200)/200, so 300 max HP gives 107.5 and 400 gives 197.
	/// </summary>
	public void UpdateExtra(int maxhp)
	{
		if (maxhp > 200)
		{
			m_ObjHpExtra.transform.localPosition = new Vector3(-8f, -22.5f, 0f);
            m_TransShield.localPosition = new Vector3(-15f, -37.5f, 0f);
		}
		else
		{
			m_TransShield.localPosition = new Vector3(-8f, -22.5f, 0f);
		}
		m_ObjHpExtra.SetActive(maxhp > 200 ? true : false);
		m_MaxHp = maxhp;

        Vector2 p = m_GaugeHpExtraFrame.rectTransform.sizeDelta;
        float width = 18f + (179 * (maxhp - 200) / 200f);
        m_GaugeHpExtraFrame.rectTransform.sizeDelta = new Vector2(width, p.y);
	}

	/// <summary>
	/// Steps current toward target by dt and clamps at the target so it never overshoots.
	/// </summary>
	private float GetValue(float current, float target, float dt)
	{
		if (target > current)
		{
			// Increase
			current += dt;
			if (current >= target)
			{
				current = target;
			}
		}
		else
		{
			// Decrease
			current -= dt;
			if (current <= target)
			{
				current = target;
			}
		}
		return current;
	}

	/// <summary>
	/// Turns a 0–1 fill fraction into a bar width: 0 for zero or less, otherwise 8 + 178·w, so w =
	/// 1 gives the full 186 and w = 0.5 gives 97.
	/// </summary>
	private float GetGaugeWeight(float w)
	{
		float width = (w <= 0) ? 0 : 8f + 178f * w;
		return (width < 1) ? 0 : width;
	}

	/// <summary>
	/// Starts at the top segment and steps down while hp is below that segment's start. With maxhp
	/// 3000 and 3 segments (1000 each), hp 1500 fails 1500 &lt; 2000 then passes 1500 &lt; 1000,
	/// giving index 1.
	/// </summary>
	private int GetHpIndex(float hp, float maxhp, int gaugecount)
	{
		int index = gaugecount - 1;
		for (float size = maxhp / gaugecount; hp < size * index; --index)
		{

		}
		return index;
	}

	/// <summary>
	/// The HP rate Time.deltaTime / 0.25 · 100 moves the displayed HP 400 points per second toward
	/// the target.
	/// </summary>
	void Update()
	{
		if (m_GaugeHp != null || m_GaugeHpExtra != null)
		{
			if (m_Megabot)
			{
                m_DisplayHp = BlendValue(m_DisplayHp, Time.deltaTime / 0.25f * 100.0f, m_TargetHp);
                int index = GetHpIndex(m_DisplayHp, m_MaxHp, m_MegabotGauge.Length);
				// Segments below the current index are full (186), segments above are empty, and
				// the current one shows its own fraction; with 3000 max, 3 segments and 1500
				// shown, segment 1 gets (1500 − 1000)/1000 = 0.5, i.e. width 97.
				for (int i = 0; i < m_MegabotGauge.Length; ++i)
				{
					Vector2 p = m_MegabotGauge[i].rectTransform.sizeDelta;
					float width = 0.0f;
					if (i == index)
					{
						width = GetGaugeWeight((m_DisplayHp - (((float)m_MaxHp / (float)m_MegabotGauge.Length) * i)) / ((float)m_MaxHp / (float)m_MegabotGauge.Length));
					}
					else if (i < index)
					{
						width = 186;
					}
					else
					{
						width = 0;
					}
					m_MegabotGauge[i].rectTransform.sizeDelta = new Vector2(width, p.y);
				}
			}
			else if (m_MaxHp > 200)
			{
                m_DisplayHp = BlendValue(m_DisplayHp, Time.deltaTime / 0.25f * 100.0f, m_TargetHp);
                // The base bar covers the first 200 HP; past that it stays full and the extra bar
                // shows the rest on the same 200 scale, so 300 HP fills the extra bar halfway.
                if (m_DisplayHp > 200.0f)
                {
                    Vector2 p = m_GaugeHp.rectTransform.sizeDelta;
                    float width = 0.0f;
                    width = 186;
                    m_GaugeHp.rectTransform.sizeDelta = new Vector2(width, p.y);
                    width = GetGaugeWeight((m_DisplayHp - 200.0f) / 200.0f);
                    m_GaugeHpExtra.rectTransform.sizeDelta = new Vector2(width, p.y);
                }
                else
                {
                    Vector2 p = m_GaugeHp.rectTransform.sizeDelta;
                    float width = 0.0f;
                    width = GetGaugeWeight(m_DisplayHp / 200.0f);
                    m_GaugeHp.rectTransform.sizeDelta = new Vector2(width, p.y);
                    m_GaugeHpExtra.rectTransform.sizeDelta = new Vector2(0, p.y);
                }
			}
			else
			{
                m_DisplayHp = BlendValue(m_DisplayHp, Time.deltaTime / 0.25f * 100.0f, m_TargetHp);
                Vector2 p = m_GaugeHp.rectTransform.sizeDelta;
                // Width is measured against 200 HP, not m_MaxHp.
                float width = GetGaugeWeight(m_DisplayHp / 200.0f);
                m_GaugeHp.rectTransform.sizeDelta = new Vector2(width, p.y);
			}
		}
		if (m_PlayerCheck && m_GaugeBullet != null)
		{
			// While reloading, SetReloadGauge owns the bullet fill, so the eased bullet ratio is
			// not written.
			if (!m_PlayReload)
			{
				// Eases the shown bullet count at 10/0.15, about 66.7 bullets per second.
				m_DisplayBullet = BlendValue(m_DisplayBullet, Time.deltaTime / 0.15f * 10.0f, m_TargetBullet);
				float ratio = m_DisplayBullet / m_MaxBullet;
				m_GaugeBullet.fillAmount = ratio;
			}
		}

		// The dash indicator hidden by DashImpossible is shown again once more than 0.1 s has
		// passed.
		if (m_DashImpossible)
		{
			m_DashTimer += Time.deltaTime;
			if (m_DashTimer > 0.1f)
			{
				m_ObjDash.SetActive(true);
				m_DashImpossible = false;
			}
		}

		if (m_ShootImpossible)
		{
			m_ShootTimer += Time.deltaTime;
			if (m_ShootTimer > 0.1f)
			{
				m_ObjBullet.SetActive(true);
				m_ShootImpossible = false;
			}
		}
        for (int i = 0; i < m_GaugeAnimationTimer.Length; ++i)
        {
            if (m_GaugeAnimationTimer[i] > 0.0f)
            {
                m_GaugeAnimationTimer[i] -= Time.deltaTime;
                if (m_GaugeAnimationTimer[i] <= 0.0f)
                {
                    m_GaugeAnimationTimer[i] = 0.0f;
                    m_GaugeAnimator[i].enabled = false;
                }
            }
        }

        // The arrow stays for 2 s; in the last second alpha drops by 1 per second, then the arrow
        // is hidden.
        if (m_DamageDirectionVisible && m_DamageDirectionShowTimer > 0.0f)
        {
            m_DamageDirectionShowTimer -= Time.deltaTime;
            if (m_DamageDirectionShowTimer <= 1.0f)
            {
                m_DamageDirectionCanvas.alpha -= Time.deltaTime;
            }
            if (m_DamageDirectionShowTimer <= 0.0f)
            {
                m_DamageDirectionVisible = false;
                m_DamageDirection.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Moves value toward dest by dvalue in either direction and clamps at dest.
    /// </summary>
    static float BlendValue(float value, float dvalue, float dest)
    {
        if (dest > value)
        {
            return (value + dvalue) > dest ? dest : (value + dvalue);
        }
        return (value - dvalue) < dest ? dest : (value - dvalue);
    }

    public void DestroyHUD()
    {
        PlayManager.Instance.DestroyHUD(gameObject);
    }

    public void SetVisible(bool visible)
    {
        m_Visible = visible;
    }

    /// <summary>
    /// The flash plays only when the gauge goes from below 1 to 1 or more, not on every call while
    /// it is full.
    /// </summary>
    public void SetReloadGauge(float t)
    {
        if (m_PreVaule[0] < 1.0f && t >= 1.0f)
        {
            m_GaugeAnimator[0].enabled = true;
            m_GaugeAnimator[0].Play("hud_fullgauge", 0, 0);
            m_GaugeAnimationTimer[0] = 1.0f;
        }
        m_PreVaule[0] = t;
        m_GaugeBullet.fillAmount = t;
    }

    public void SetReloadState(bool value)
    {
        m_PlayReload = value;
    }

    public void UpgradeParts()
    {
        // Coroutines cannot be started on an inactive object, so the upgrade flash is skipped when
        // the HUD is hidden.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(UpgradePartsEffect());
        }
    }

    IEnumerator UpgradePartsEffect()
    {
        m_ObjUpgrade.SetActive(true);
        yield return new WaitForSeconds(1.0f);
        m_ObjUpgrade.SetActive(false);
    }

	/// <summary>
	/// Flashes when t reaches max from below. The boost line sits at y = 172·max and x follows a
	/// curve: max 0.5 gives x = −18, y = 86; max 0 or 1 gives sqrt(8649 − 3721) ≈ 70.2, so x ≈ −18
	/// + 22.8·86/61 ≈ 14.1.
	/// </summary>
	public void SetDashGauge(float t, float max)
	{
		if (m_PreVaule[1] < max && t >= max)
		{
            m_GaugeAnimator[1].enabled = true;
            m_GaugeAnimator[1].Play("hud_fullgauge", 0, 0);
            m_GaugeAnimationTimer[1] = 1.0f;
		}
		m_PreVaule[1] = t;
        m_GaugeDash.fillAmount = t;
        m_GaugeDashFrame.fillAmount = max;
        float y = 172.0f * max;
        float x = -18.0f + (93f - Mathf.Sqrt(8649 - ((3721) * Mathf.Pow((max / 0.5f) - 1f, 2)))) * 172.0f / 2.0f / 61.0f;
        m_BoostLine.anchoredPosition = new Vector2(x, y);
    }
    
    /// <summary>
    /// The shield root is shown the first time shield is positive and is not hidden here.
    /// </summary>
    public void SetShield(int shield, int maxshield)
	{
		if (shield > 0 && !m_OpenShield)
		{
			m_RootShield.SetActive(true);
			m_OpenShield = true;
		}
		// Shield is split into segments of this table value. With 100, shield 250 and max 300,
		// segments 0 and 1 are full, segment 2 is half full, and only segments 0–2 are visible.
		// The loop always touches 5 segments.
		int shieldOneGauge = (int)(TableManager.Instance.GetConst("ShieldValue").value);
		int shield_one_value = shield / shieldOneGauge;
		int shield_weight = shield % shieldOneGauge;
		for (int n = 0; n < 5; ++n)
		{
			m_ObjShield[n].gameObject.SetActive(n < (maxshield / shieldOneGauge) ? true : false);
			if (n < shield_one_value)
			{
                m_GaugeShield[n].fillAmount = 1.0f;
			}
			else if (n == shield_one_value)
			{
                m_GaugeShield[n].fillAmount = (float)(shield_weight) / (float)(shieldOneGauge);
			}
			else
			{
                m_GaugeShield[n].fillAmount = 0.0f;
			}
		}
	}

	/// <summary>
	/// Repeat calls while already hidden return early so the 0.1 s timer is not restarted.
	/// </summary>
	public void DashImpossible()
	{
		if (m_DashImpossible == true)
		{
			return;
		}
		m_DashTimer = 0;
        m_DashImpossible = true;
		m_ObjDash.SetActive(false);
    }

	public void ShootImpossible()
	{
		if (m_ShootImpossible == true)
		{
			return;
		}
        m_ShootTimer = 0;
		m_ShootImpossible = true;
        m_ObjBullet.SetActive(false);
    }

	/// <summary>
	/// Shows the first count drone icons and hides the rest.
	/// </summary>
	public void UpdateDrone(int count)
	{
		for (int drone = 0; drone < m_Drones.Length; ++drone)
		{
			m_Drones[drone].SetActive(drone < count ? true : false);
		}
	}

    /// <summary>
    /// Grade 0 shows the plain nickname object; grade n &gt; 0 shows the medal nickname and only
    /// medal n − 1.
    /// </summary>
    public void SetMedal(int grade)
    {
        m_NickObject[0].SetActive(grade == 0 ? true : false);
        m_NickObject[1].SetActive(grade > 0 ? true : false);
        if (grade > 0)
        {
            for (int n = 0; n < m_Medal.Length; ++n)
            {
                m_Medal[n].SetActive(n == grade-1 ? true : false);
            }
        }
    }

	public void ClickEmoticonOpen()
	{
		ToggleEmoticon();
	}

	/// <summary>
	/// Shows the emoticon locally at once, then sends it through GameManager.
	/// </summary>
	public void ClickEmoticon(int type)
	{
		SetEmoticon(type);
		GameManager.Instance.SendEmoticonRequest(type);
	}

	public void SetEmoticon(int type)
	{
		// Only the player's HUD closes its open emoticon list.
		if (m_OpenEmoticon && m_PlayerCheck) ToggleEmoticon();
		for (int n = 0; n < m_EmoticonEffect.Length; ++n)
		{
			if (n == type)
			{
				// Switching off and then on restarts the chosen effect even if it is already
				// showing, because OnEnable runs again.
				m_EmoticonEffect[n].SetActive(false);
				m_EmoticonEffect[n].SetActive(true);
			}
			else
			{
				m_EmoticonEffect[n].SetActive(false);
			}
		}
	}

    public void ShowDamageDirection()
    {
        m_DamageDirectionVisible = true;
        m_DamageDirectionCanvas.alpha = 1.0f;
        m_DamageDirectionShowTimer = 2.0f;
        m_DamageDirection.SetActive(true);
    }

    public void UpdateDamageDirection(float angle)
    {
        // The arrow turns about the screen z axis by the given angle.
        m_DamageDirection.transform.eulerAngles = new Vector3(0, 0, angle);
    }
}
