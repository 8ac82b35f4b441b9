/*
 * Lets the player pick a spawn point on a map image while waiting for a match, and shows a match
 * countdown. A press inside the map places a marker, clamped to a square of half-width
 * m_ImageMapSize around the map's centre. On release, the marker position is scaled to -1..1 on
 * each axis and passed to GameManager. Update also reads GameManager.m_MatchingCountdown each
 * frame to show the seconds left.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneMatchingWait : SPController {
	public Text m_TextCountdown;
    public Camera m_Camera;
	public RectTransform m_RectPoint;
    public RectTransform m_RectMap;
	public GameObject m_CountDown;
	float m_ImageMapSize;
	public override void OnEnable() {
		base.OnEnable();
		
		m_CountDown.SetActive(false);
		m_RectPoint.gameObject.SetActive(false);
        // Only the width is cached, and it bounds both the x and the y axis.
        m_ImageMapSize = m_RectMap.sizeDelta.x;
	}
	void Update() {
		if(Input.GetMouseButtonDown(0)) {
			OnTouchDown(Input.mousePosition);
		}
		else if(Input.GetMouseButtonUp(0)) {
			OnTouchUp();
		}
		else if(Input.GetMouseButton(0)) {
			
		}
		if(GameManager.Instance.m_MatchingCountdown != System.DateTime.MinValue) {
			if(!m_CountDown.activeInHierarchy) {
				m_CountDown.SetActive(true);
			}
			System.TimeSpan time = GameManager.Instance.m_MatchingCountdown - System.DateTime.Now;
			if(time.TotalSeconds >= 0f) {
				// The cast truncates, so 4.9 seconds left shows as 4.
				m_TextCountdown.text = ((int)time.TotalSeconds).ToString();
			}
			else {
				m_CountDown.SetActive(false);
				// Resetting to MinValue stops this branch on later frames until a new countdown
				// time is set.
				GameManager.Instance.m_MatchingCountdown = System.DateTime.MinValue;
			}
		}
	}

	void OnTouchDown(Vector3 mouseposition) {
		Vector2 localpoint;
		// The map's local space is centred, which is why the clamps below use plus and minus half
		// the width.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_RectMap, mouseposition, m_Camera, out localpoint); 
		Rect rect = m_RectMap.rect;

		if(rect.Contains(localpoint)) {
			m_RectPoint.gameObject.SetActive(true);
			
			if(localpoint.x < -1f*m_ImageMapSize/2f) {
				localpoint.x = -1f*m_ImageMapSize/2f;
			}
			if(localpoint.x > m_ImageMapSize/2f) {
				localpoint.x = m_ImageMapSize/2f;
			}
			if(localpoint.y < -1f*m_ImageMapSize/2f) {
				localpoint.y = -1f*m_ImageMapSize/2f;
			}
			if(localpoint.y > m_ImageMapSize/2f) {
				localpoint.y = m_ImageMapSize/2f;
			}

			m_RectPoint.transform.localPosition = localpoint;
		}
	}

    void OnTouchUp() {
		// Uses the marker's current position, which keeps its last placement when the press fell
		// outside the map.
		Vector3 position = m_RectPoint.localPosition;
		// Example: with a 400-wide map, a marker at x = 100 sends 0.5, and one clamped to 200
		// sends 1.
		float x = position.x / (m_ImageMapSize/2.0f);
		float y = position.y / (m_ImageMapSize/2.0f);		
        SendSpawnPosition(x, y);
    }

    void SendSpawnPosition(float x, float y) {
        GameManager.Instance.SendLastmanStandingSelectSpawnPosition(x, y);
    }
}
