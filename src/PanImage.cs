using UnityEngine;

/// <summary>
/// 이미지를 천천히 패닝해주는 스크립트
/// </summary>
public class PanImage : MonoBehaviour
{
	/// <summary>
	/// 한 사이클을 도는데 걸리는 시간
	/// </summary>
	public float m_Period = 5.0f;
	/// <summary>
	/// 제어할 트랜스폼
	/// </summary>
	public RectTransform m_Transform;
	/// <summary>
	/// 시작 트랜스폼의 로컬 오프셋
	/// </summary>
	public Vector2 m_OffsetStart;
	/// <summary>
	/// 도착 트랜스폼의 로컬 오프셋
	/// </summary>
	public Vector2 m_OffsetEnd;
	/// <summary>
	/// 현재 이동 타이머
	/// </summary>
	private float m_Timer;
	/// <summary>
	/// 원래 위치
	/// </summary>
	private Vector2 m_Offset;

	/// <summary>
	/// 활성화 됐을 때
	/// </summary>
	private void OnEnable()
	{
		// The anchored position at enable time is the base; start and end offsets are added to it,
		// so it must be captured before Update moves the transform.
		m_Offset = m_Transform.anchoredPosition;
		m_Timer = 0.0f;
	}

	/// <summary>
	/// 비활성화 됐을 때
	/// </summary>
	private void OnDisable()
	{
		// Restores the base position so a re-enable does not capture a mid-pan position as the new
		// base.
		m_Transform.anchoredPosition = m_Offset;
	}

	/// <summary>
	/// 매 프레임 갱신
	/// </summary>
	private void Update()
	{
		m_Timer += Time.deltaTime;
		// Wraps to 0..1 each period; with m_Period 5, a timer of 7.5 gives alpha 0.5. A zero
		// period gives NaN.
		float alpha = (m_Timer / m_Period) % 1;

		// 부드럽게 이동 시키기 위해 pow 3을 해준다
		m_Transform.anchoredPosition = m_Offset + Vector2.Lerp(m_OffsetStart, m_OffsetEnd, Mathf.Pow(alpha, 3f));
	}
}
