using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The missile robot's lock-on reticle on the target canvas (drawn by m_CanvasCamera, mapping
/// world points seen by Camera.main, as DisplayTarget does). Player.MissileTargeting drives it each
/// frame: with no target the aim mark follows the aim point; while aiming (UpdateDuring 0 to 1)
/// the lock mark closes from the aim point onto the target; once locked it stays on the target and
/// the gauge shows how much of the held lock is left (LockGauge 0 to 1).
/// </summary>
public class TargetMissile : MonoBehaviour
{
	public Camera m_CanvasCamera;
	public Transform m_Aim;
	public Transform m_Lock;
	public Image m_LockGauge;

	private Vector3 m_AimPosition;
	private Vector3 m_TargetPosition;

	public void Hide(bool hide)
	{
		gameObject.SetActive(!hide);
	}

	public void UpdateWait(Vector3 pos)
	{
		m_Lock.gameObject.SetActive(false);
		SetMark(m_Aim, pos);
	}

	public void UpdateLockWait(Vector3 pos, Vector3 target)
	{
		m_AimPosition = pos;
		m_TargetPosition = target;
		m_Lock.gameObject.SetActive(true);
		m_LockGauge.fillAmount = 1f;
		SetMark(m_Aim, pos);
	}

	public void UpdateDuring(float t)
	{
		SetMark(m_Lock, Vector3.Lerp(m_AimPosition, m_TargetPosition, t));
	}

	/// <summary>
	/// False when the target is out of view, which loses the lock.
	/// </summary>
	public bool UpdateLockOn(Vector3 target)
	{
		m_TargetPosition = target;
		return SetMark(m_Lock, target);
	}

	public void LockGauge(float t)
	{
		m_LockGauge.fillAmount = 1f - t;
	}

	private bool SetMark(Transform mark, Vector3 pos)
	{
		// Without a camera nothing is drawn and nothing can leave the view.
		Camera camera = Camera.main;
		if (camera == null)
			return true;

		Vector3 viewpos = camera.WorldToViewportPoint(pos);
		if (viewpos.z < 0f || viewpos.x < 0f || viewpos.x > 1f || viewpos.y < 0f || viewpos.y > 1f)
			return false;

		Vector3 screenpos = m_CanvasCamera.ViewportToScreenPoint(viewpos);
		mark.position = m_CanvasCamera.ScreenToWorldPoint(screenpos);
		return true;
	}
}
