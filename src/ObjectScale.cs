/*
 * Plays a quarter-second grow-in each time the object is enabled, then disables itself so Update
 * stops running.
 */
using UnityEngine;

public class ObjectScale : MonoBehaviour
{
	private Vector3 m_Scale;
	private float m_Timer;

	private void Awake()
	{
		// Cached once, so every replay ends at the authored scale.
		m_Scale = this.transform.localScale;
	}

	private void OnEnable()
	{
		this.m_Timer = 0f;
		this.UpdateTime(this.m_Timer);
	}

	private void Update()
	{
		this.m_Timer += Time.deltaTime / 0.25f;
		if (this.m_Timer >= 1f)
		{
			this.m_Timer = 1f;
			base.enabled = false;
		}
		this.UpdateTime(this.m_Timer);
	}

	private void UpdateTime(float time)
	{
		float t = time;
		Vector3 localPosition = this.transform.localPosition;
		if (t < 1f)
		{
			localPosition.y = (1f - t) * 2f;
			// Starts as a thin column three times the target height and eases toward m_Scale by
			// t^1.5, while y drops from 2 to 0. At t=0.5, y is 1 and the blend factor is about
			// 0.35.
			this.transform.localScale = Vector3.Lerp(new Vector3(0.001f, this.m_Scale.y * 3f, 0.001f), this.m_Scale, Mathf.Pow(t, 1.5f));
			this.transform.localPosition = localPosition;
		}
		else
		{
			localPosition.y = 0f;
			this.transform.localScale = this.m_Scale;
			this.transform.localPosition = localPosition;
		}
	}
}
