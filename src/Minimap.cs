/*
 * Places and turns the followed player's marker on a radar, and sizes and places zone rectangles,
 * both scaled from world map size to radar size. A shared MinimapToggle chooses full size (0) or
 * half size (1). Start caches the original sizes and applies the current toggle; ClickMinimap
 * flips it and tells GameManager. LateUpdate refreshes the marker every frame, while DrawZone is
 * called from outside.
 */
using UnityEngine;

public class Minimap : MonoBehaviour 
{
	public Player m_Target;
	public Transform m_Point;
    public RectTransform m_RectMinimap;
    public RectTransform m_RectRadar;
    public GameObject m_ZoneRoot;
    public RectTransform m_NetworkRect;
	public RectTransform m_MouseLockRect;
	private RectTransform m_Rect;
    private Vector2 m_PreSize;
    /// <summary>
    /// Radar size read once at Start; all later positions and zone sizes scale against it, even
    /// after the minimap itself is resized.
    /// </summary>
    private Vector2 m_RadarSize;
    public RectTransform[] m_Zone;
    public RectTransform m_OutFrame;

    void Start()
    {
        m_Rect = GetComponent<RectTransform>();
        m_PreSize = m_Rect.sizeDelta;
        m_RadarSize = new Vector2(m_RectRadar.rect.width, m_RectRadar.rect.height);
        UpdateMinimapSize(GameManager.Instance.MinimapToggle);
    }

    void OnEnable()
    {
        // Zones are shown only in last-man-standing games that are not single play.
        bool useZone = (GameManager.Instance.m_GameType == GameType._LASTMANSTANDING && !GameManager.Instance.IsSingleplay()) ? true : false;
        m_ZoneRoot.SetActive(useZone);
    }

	public void SetTarget(Player target)
	{
		m_Target = target;
	}
    void Update()
    {
    }

	void LateUpdate()
	{
        GameManager.Instance.UpdateMegabotPosition(m_RadarSize);
		if (m_Target != null && m_Point != null)
		{
            Vector2 size = m_RectMinimap.sizeDelta;
            Vector2 mapsize = PlayManager.Instance.MapSize;
            Vector3 pos = m_Target.gameObject.transform.position;
            int toggle = GameManager.Instance.MinimapToggle;
            // World x/z map to radar x/y at half the radar size per map size. With map width 200,
            // radar 400 and x = 50, this gives 50, and half size (toggle 1) halves it to 25.
            float x = ((pos.x / mapsize.x) * m_RadarSize.x / 2f);
            float y = ((pos.z / mapsize.y) * m_RadarSize.y / 2f);

            Vector3 res = m_Point.localPosition;
            res.x = x / (toggle == 0 ? 1.0f : 2.0f);
            res.y = y / (toggle == 0 ? 1.0f : 2.0f);
			m_Point.localPosition = res;

            Vector3 forward = m_Point.eulerAngles;
            if (!m_Target.IsMegabot())
			{
                // Unity's y rotation turns clockwise when seen from above, while UI z rotation
                // turns counterclockwise, so 360 minus the yaw keeps the marker facing the same
                // way.
                forward.z = 360f - m_Target.gameObject.transform.eulerAngles.y;
			}
			else
			{
                forward.z = 360f - m_Target.MegabotDirection();
			}
            m_Point.eulerAngles = forward;
		}
	}

    /// <summary>
    /// Toggle 1 halves the cached original size and moves the network rect to x −112; any other
    /// value restores the full size and x −212.
    /// </summary>
    private void UpdateMinimapSize(int toggle)
	{
        if (toggle == 1)
        {
            Vector2 size = m_Rect.sizeDelta;
            size.x = m_PreSize.x / 2f;
            size.y = m_PreSize.y / 2f;
            m_Rect.sizeDelta = size;
            Vector2 net_position = m_NetworkRect.anchoredPosition;
            net_position.x = -(112);
            m_NetworkRect.anchoredPosition = net_position;
        }
        else
        {
            Vector2 size = m_Rect.sizeDelta;
            size.x = m_PreSize.x;
            size.y = m_PreSize.y;
            m_Rect.sizeDelta = size;
            Vector2 net_position = m_NetworkRect.anchoredPosition;
            net_position.x = -(212);
            m_NetworkRect.anchoredPosition = net_position;
        }
	}

	public void ClickMinimap()
	{
		// Flips the shared toggle, resizes this minimap and then lets GameManager update
		// everything else that depends on it.
		if (GameManager.Instance.MinimapToggle == 0)
		{
            UpdateMinimapSize(1);
			GameManager.Instance.MinimapToggle = 1;
		}
		else
		{
            UpdateMinimapSize(0);
			GameManager.Instance.MinimapToggle = 0;
		}
        GameManager.Instance.UpdateMinimap(GameManager.Instance.MinimapToggle);
	}

    public void DrawZone(int index, float size, Vector3 pos)
    {
        Vector2 mapsize = PlayManager.Instance.MapSize;
        int toggle = GameManager.Instance.MinimapToggle;
        // Zone size scales with the full radar size, while positions below use half of it, as the
        // marker does.
        float w = ((size / mapsize.x) * m_RadarSize.x);
        float h = ((size / mapsize.y) * m_RadarSize.y);

        Vector2 res = m_Zone[index].sizeDelta;
        res.x = w / (toggle == 0 ? 1.0f : 2.0f);
        res.y = h / (toggle == 0 ? 1.0f : 2.0f);
        m_Zone[index].sizeDelta = res;
        // Only zone 0 drives the outer frame, at w/2 + 200.2 per side. The scale is 2 at full size
        // and 1 at half size, so w = 100 gives 250.2 scaled to 500.4, or 250.2 unscaled.
        if (index == 0)
        {
            Vector2 res_out = m_OutFrame.sizeDelta;
            res_out.x = w / 2f + 200 + 0.2f;
            res_out.y = h / 2f + 200 + 0.2f;
            m_OutFrame.sizeDelta = res_out;
            Vector3 scale = m_OutFrame.localScale;
            scale.x = toggle == 0 ? 2 : 1;
            scale.y = toggle == 0 ? 2 : 1;
            m_OutFrame.localScale = scale;
        }

        float x = ((pos.x / mapsize.x) * m_RadarSize.x / 2f);
        float y = ((pos.z / mapsize.y) * m_RadarSize.y / 2f);
        Vector3 res_pos = m_Zone[index].localPosition;
        res_pos.x = x / (toggle == 0 ? 1.0f : 2.0f);
        res_pos.y = y / (toggle == 0 ? 1.0f : 2.0f);
        m_Zone[index].localPosition = res_pos;
    }
}
