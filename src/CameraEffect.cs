/*
 * Shakes the camera with up to three decaying wave slots. Wave starts or replaces a slot, and
 * LateUpdate adds each active slot's offset to the transform: slot 0 moves vertically and the
 * others move along forward. Awake sets the static Instance.
 */
using UnityEngine;

public class CameraEffect : MonoBehaviour
{
	private static CameraEffect s_CameraEffect;
	
	public float m_ExplosionWavePower = 7.0f;
    public float m_ExplosionWaveTime = 0.75f;
	public float m_ExplosionWaveSpeed = 7.0f;

    public float m_HoleWavePower = 7.0f;
    public float m_HoleWaveTime = 0.75f;
    public float m_HoleWaveSpeed = 7.0f;

	public float m_LandWavePower = 15.0f;
    public float m_LandWaveTime = 1.0f;
	public float m_LandWaveSpeed = 10.0f;

	struct WaveData
	{
		public float timer;
		public float power;
        public float time;
		public float speed;
	}

	/// <summary>
	/// All three named effects use slot 2.
	/// </summary>
	WaveData[] m_Wave = new WaveData[3];

    // Use this for initialization
    void Awake()
    {
        s_CameraEffect = this;
    }
	
    public static CameraEffect Instance
    {
        get
        {
            return s_CameraEffect;
        }
    }

	void OnEnable ()
	{
		for (int i = 0; i < m_Wave.Length; ++i)
			m_Wave [i].timer = 0;
	}
	
	void LateUpdate ()
	{
		for (int i = 0; i < m_Wave.Length; ++i)
		{
			if (m_Wave [i].timer > 0)
			{
                // The timer runs from 1 down to 0 over time seconds. The offset is two cosines
                // scaled by power × timer, so the shake dies out linearly, and it is added to the
                // transform's current position each frame.
                m_Wave[i].timer -= Time.deltaTime / m_Wave[i].time;

				float fy = m_Wave [i].power * m_Wave [i].timer * (Mathf.Cos (m_Wave [i].speed * m_Wave [i].timer * (Mathf.PI) * 3.3f - 1) * 0.02f + Mathf.Cos (m_Wave [i].speed * m_Wave [i].timer * (Mathf.PI) * 4.2f + 1) * 0.033f);
                Vector3 pos = transform.position;
                
                if (i == 0)
                {
                    pos.y += fy;
                }
                else
                {
                    pos += transform.forward * fy;
                }
                
                transform.position = pos;
			}
		}
	}
	
	public void ExplosionCameraEffect ()
	{
        Wave(m_ExplosionWavePower, m_ExplosionWaveTime, m_ExplosionWaveSpeed, 2);
	}

    public void HoleDeathCameraEffect()
    {
        Wave(m_HoleWavePower, m_HoleWaveTime, m_HoleWaveSpeed, 2);
    }

	public void LandCameraEffect ()
	{
        Wave(m_LandWavePower, m_LandWaveTime, m_LandWaveSpeed, 2);
	}

    public void Wave(float wavepower, float wavetime, float wavespeed, int index = 0)
    {
        // A running wave is kept if the new one is weaker or shorter than the seconds it has left
        // (timer × time). For example, with time 1 and timer 0.4, a 0.75 s wave of equal or higher
        // power replaces it.
        if (m_Wave[index].timer>0)
        {
            if (wavepower < m_Wave[index].power || wavetime < m_Wave[index].timer * m_Wave[index].time)
                return;
        }
        m_Wave[index].timer = 1.0f;
        m_Wave[index].speed = wavespeed;
        m_Wave[index].time = wavetime;
        m_Wave[index].power = wavepower;
    }
}
