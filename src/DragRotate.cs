/*
 * Lets the player spin this object about world up by pressing on m_RobotCollider and dragging
 * horizontally. When released, it eases back to the yaw it had at Start. Input is ignored while
 * any PlayManager popup is open.
 */
using UnityEngine;

public class DragRotate : MonoBehaviour
{
	public float m_RotationSpeed = 0.4f;
	public Camera m_Camer;
	public Collider m_RobotCollider;

	private float m_StartAngle;
	private Vector3 m_RotatePos;
	private Vector3 m_MousePos;
	private Vector3 m_PivotPos;
	private bool m_Dragging;
	// Use this for initialization
	void Start ()
	{
		m_StartAngle = transform.eulerAngles.y;
		m_Dragging = false;
	}
		
	// Update is called once per frame
	void Update ()
	{
		if (PlayManager.Instance != null && PlayManager.Instance.PopupCount > 0 ) {
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			Ray ray;
			RaycastHit hit;
			ray = m_Camer.ScreenPointToRay(Input.mousePosition);

			// A drag starts only when the press hits the robot collider within 100 units.
			if (m_RobotCollider.Raycast(ray, out hit, 100.0f)) {
				m_Dragging = true;
				m_MousePos = m_PivotPos = Input.mousePosition;
			}

		}

		if (Input.GetMouseButton(0) && m_Dragging == true)
		{
			m_RotatePos = Input.mousePosition - m_MousePos;
			m_MousePos = Input.mousePosition;

			// With the default speed, each pixel of horizontal movement turns the object 0.4
			// degrees the opposite way.
			transform.Rotate(Vector3.up * -m_RotatePos.x * m_RotationSpeed, Space.World);
		} else {

			if (m_Dragging == true) {
				m_Dragging = false;
			}

			if (m_Dragging == false) {
				Vector3 vec;
				vec = transform.eulerAngles;

				// Returns at 2.5 degrees per second toward the start yaw.
				vec.y = BlendAngle (vec.y, 2.5f * Time.deltaTime, m_StartAngle);
				transform.eulerAngles = vec;
			}
		}
	}

	/// <summary>
	/// Steps value toward dest by dvalue without overshooting it.
	/// </summary>
	private static float BlendValue(float value, float dvalue, float dest)
	{
		if (dest > value) {
			return value + dvalue > dest ? dest : value + dvalue;
		}

		return value - dvalue < dest ? dest : value - dvalue;
	}

	private static float BlendAngle(float value, float dvalue, float dest)
	{
		// Expresses dest next to value, so the blend turns the short way: from 350 toward 10 the
		// target becomes 370.
		return BlendValue (value, dvalue, value + DistanceAngle (dest, value));
	}

	private static float DistanceAngle(float d1, float d2)
	{
		// The result is the signed shortest difference in [-180, 180): d1 10 and d2 350 give 20,
		// and the reverse gives -20.
		float dif = d1 - d2;

		if (dif < 0) {
			dif = 360 - -(dif) % 360;
		} else {
			dif = dif % 360;
		}

		return dif >= 180 ? dif - 360 : dif;
	}
}
