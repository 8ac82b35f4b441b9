/*
 * Keeps a beam object stretched each frame from its owner's muzzle to the point the owner's
 * LaserDest reports. It hands itself back to PlayManager when its lifetime runs out, or when the
 * owner is gone, dead or no longer shooting.
 */
using UnityEngine;

public class MegabotLaserBefore : MonoBehaviour {
	public LineRenderer m_LineRenderer;
	private float m_LifeTime = 0;
	private float m_Timer = 0;
	private Transform m_Muzzle;
	private Player m_Parent;
	public GameObject[] m_EndEffect;
	public Transform[] m_Lines;
	Vector3[] m_LineScales;

	void Awake ()
	{
		// Caches each line's authored scale so Update stretches from the original and does not
		// compound the previous frame's stretch.
		m_LineScales = new Vector3[m_Lines.Length];
		for(int ii = 0; ii < m_Lines.Length; ++ii)
		{
			m_LineScales[ii] = m_Lines[ii].localScale;
		}
	}

	public void Init(Transform muzzle, float lifetime, Player parent)
	{
		m_LifeTime = lifetime;
		m_Timer = 0;
		m_Muzzle = muzzle;
		m_Parent = parent;
		// Runs one Update at once so the beam is placed before its first frame. m_Timer is reset
		// here so a reused object starts a fresh lifetime.
		Update();
	}

	void Update ()
	{
		m_Timer += Time.deltaTime;
		if(m_Timer >= m_LifeTime || m_Parent == null || (m_Parent != null && (m_Parent.IsDead() || !m_Parent.IsShoot)))
		{
			PlayManager.Instance.DeactiveBullet(this.gameObject);
			return;
		}
		if(m_Muzzle != null)
		{
			bool isEndAir = false;
			Vector3 endPos = m_Parent.LaserDest(ref isEndAir);

			transform.position = m_Muzzle.position;
			transform.LookAt(endPos);

			// 70 / 3 is integer division and gives 23, so a 46-unit beam doubles each line's
			// cached y scale and a 23-unit beam keeps it.
			var length = ((endPos - transform.position).magnitude) / (70 / 3);
			for(int ii = 0; ii < m_Lines.Length; ++ii)
			{
				var scale = m_LineScales[ii];
				scale.y = scale.y * length;
				m_Lines[ii].localScale = scale;
			}

			if (isEndAir) {
				// When the end is in the air, only the end effects move down to y = -20; the line
				// lengths above were already taken from the unmodified end point.
				endPos.y = -20f;
			}

			for(int ii = 0; ii < m_EndEffect.Length; ++ii)
			{
				m_EndEffect[ii].transform.position = endPos;
			}
		}
	}

	static int m_BeamSound = 0;
}
