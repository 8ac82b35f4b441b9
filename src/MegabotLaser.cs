/*
 * Laser beam stretched each frame from the muzzle to the point its owner reports, with a separate
 * end effect placed at that point. A static counter shared by all beams keeps one looping sound
 * playing while any beam is active: Init starts it for the first beam and OnDisable stops it when
 * the count returns to zero. The beam ends when its time runs out, its owner is missing or dead,
 * or the owner stops shooting.
 */
using UnityEngine;

public class MegabotLaser : MonoBehaviour {
	public LineRenderer		m_LineRenderer;

	private static int		m_BeamSound = 0;

	private float			m_LifeTime;
	private float			m_Timer = 0;
	private Transform		m_Muzzle;
	private Player			m_Parent;
	private GameObject		m_EndEffect;

	public Transform[]		m_Lines;
	private Vector3[]		m_LineScales;

	void Awake()
	{
		m_LineScales = new Vector3[m_Lines.Length];
		for( int i = 0; i < m_Lines.Length; i++ )
		{
			m_LineScales[i] = m_Lines[i].localScale;
		}

	}

	public void Init(Transform muzzle, Vector3 dest, float lifetime, Player parent)
	{
		m_LifeTime = lifetime;
		m_Timer = 0f;
		m_Muzzle = muzzle;
		m_Parent = parent;

		m_EndEffect = EffectManager.Instance.Create(EffectType.fx_megabot_laser_end, Vector3.zero, Quaternion.identity, null, null, false, false);

		if( m_BeamSound == 0 )
		{
			SoundManager.Instance.Play("snd_mega_shotlaser", 1f, true, true, transform.position);
		}
		m_BeamSound++;

		Update();
	}

	void OnDisable()
	{
		m_BeamSound--;

		if( m_BeamSound == 0 )
		{
			SoundManager.Instance.Stop("snd_mega_shotlaser");
		}

	}

	void Update()
	{
		m_Timer += Time.deltaTime;

		if ( m_Timer >= m_LifeTime || m_Parent == null || (m_Parent != null && (m_Parent.IsDead() || !m_Parent.IsShoot)) )
		{
			PlayManager.Instance.DeactiveBullet( gameObject );
			EffectManager.Instance.DeactiveEffect( m_EndEffect );
			return;
		}

		if ( m_Muzzle != null )
		{
			bool will_bombing = false;
			Vector3 dest = m_Parent.LaserDest(ref will_bombing);

			transform.position = m_Muzzle.position;
			transform.LookAt(dest);

			// Scales are rebuilt from the cached prefab values each frame, so they never compound.
			// A point 138 units away doubles each line's z scale.
			float d = (dest - transform.position).magnitude / 69f;
			for( int i = 0; i < m_Lines.Length; i++ )
			{
				Vector3 scale = m_LineScales[i];
				scale.z *= d;
				m_Lines[i].localScale = scale;
			}

			if( will_bombing )
			{
				dest.y = -20f;
			}

			m_EndEffect.transform.position = dest;
		}
	}
}
