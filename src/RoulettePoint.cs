using UnityEngine;

public class RoulettePoint : MonoBehaviour
{

	enum State
	{
		NONE,
		WAIT,
		PLAY
	}

	public CanvasGroup m_CanvasGroup;

	State m_State;
	float m_Timer;
	float m_StateTime;
	Vector3 m_StartPos;
	Vector3 m_EndPos;
	
	public void Init(Vector3 startpos, Vector3 endpos)
	{
		m_State = State.WAIT;
		m_Timer = 0;
		// Random delay staggers several points launched together.
		m_StateTime = Random.Range(0.1f, 0.5f);
		transform.position = startpos;
		m_StartPos = startpos;
		m_EndPos = endpos;
		m_CanvasGroup.alpha = 0;
	}
	
	// Update is called once per frame
	void Update ()
	{
		if( m_State == State.WAIT )
		{
			m_Timer += Time.deltaTime;
			if( m_Timer > m_StateTime )
			{
				m_State = State.PLAY;
				m_Timer = 0;
				// Flight lasts 0.5 to 0.75 seconds; this value also bends the curve below.
				m_StateTime = Random.Range(0.5f,0.75f);
			}

		}

		if( m_State == State.PLAY )
		{
			m_Timer += Time.deltaTime / m_StateTime;
			if( m_Timer > 1 )
			{
				m_Timer = 1;
				m_CanvasGroup.alpha = 0;
				// Deactivates once finished, but the code below still runs this frame at m_Timer
				// of 1.
				this.gameObject.SetActive(false);
			}

			// Power 3.5 keeps the point near the start and then accelerates toward the end.
			float ff = Mathf.Pow(m_Timer,3.5f);
			// First control point lies below and left of the start, offset by how far m_StateTime
			// is from 0.625, so each flight curves differently.
			transform.position = GetCatmullRomPosition(ff,m_StartPos + Vector3.down * 40  * (m_StateTime - 0.625f) + Vector3.left * 15 , m_StartPos, m_EndPos, m_EndPos);

			// Alpha tops out at 0.5 because m_Timer never exceeds 1.
			m_CanvasGroup.alpha = Mathf.Min(0.5f * m_Timer,1f);
		}

	}

	Vector3 GetCatmullRomPosition(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
	{
		//The coefficients of the cubic polynomial (except the 0.5f * which I added later for performance)
		Vector3 a = 2f * p1;
		Vector3 b = p2 - p0;
		Vector3 c = 2f * p0 - 5f * p1 + 4f * p2 - p3;
		Vector3 d = -p0 + 3f * p1 - 3f * p2 + p3;

		//The cubic polynomial: a + b * t + c * t^2 + d * t^3
		Vector3 pos = 0.5f * (a + b * t + c * t * t + d * t * t * t);

		return pos;
	}
}
