/*
 * Places and toggles the aiming markers for the current weapon type. Most markers are positioned
 * by projecting a world point through `Camera.main` to viewport coordinates, then back out through
 * `m_CanvasCamera`, so a canvas element sits over the 3D point. `Init` stores the weapon type,
 * clears flame marks and sizes the rings. `SetActive`, `SetPosition` and `SetRotation` then show
 * and move one type's markers. For flame, whether `m_MarkList` is empty decides between the "On"
 * and "Off" direction objects, so that choice follows the last `FlameTarget` or `ResetMark` call.
 * `CannonShoot` starts a timed "On" display that `Update` holds in place and hides, but only while
 * the stored type is cannon.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DisplayTarget : MonoBehaviour
{
	public Transform m_CanvasRoot;
	public Camera m_CanvasCamera;

	public GameObject m_TargetMissileRoot;
	public GameObject m_CannonOn;
	public GameObject m_CannonOff;
	public GameObject m_CannonLineOn;
	public GameObject m_CannonLineOff;
	public GameObject m_FlameDirectionOn;
	public GameObject m_FlameDirectionOff;
	public GameObject m_PrefabFlameOn;

	public Image m_TargetVulcan;
	public Image m_TargetShotgun;

	/// <summary>
	/// Seconds left in the current cannon shot display, counted down in Update.
	/// </summary>
	private float m_Timer = 0.0f;
	private Vector3 m_ShootPosition;
	private bool m_Shoot = false;

	public GameObject m_PrefabLockOn;

	private Vector3 m_MoveSpeed = Vector3.zero;
	private WeaponType m_Type = WeaponType.none;
	/// <summary>
	/// One entry per flame target currently marked; a non-empty list switches flame to the "On"
	/// direction object.
	/// </summary>
	private List<TargetMark> m_MarkList = new List<TargetMark>();

	/// <summary>
	/// Pairs a mark spawned on the canvas with the Target it follows; the mark's GameObject is
	/// destroyed here when the pair is dropped.
	/// </summary>
	public class TargetMark {
		public Transform mark;
		public Target target;
	}

	public void SetPosition(WeaponType type, Vector3 pos) {
		// Update target position
		Camera camera;
		camera = Camera.main;

		// Without a main camera nothing can be projected, so no marker moves.
		if (camera == null) {
			return;
		}

		if (type == WeaponType.vulcan) {
			// The viewport z is the distance from the main camera, and ScreenToWorldPoint uses
			// that z as depth in front of the canvas camera; a point at the centre of the main
			// view gives viewport (0.5, 0.5, d) and lands at the centre of the canvas camera's
			// view.
			Vector3 viewpos = Camera.main.WorldToViewportPoint (pos);
			Vector3 screenpos = m_CanvasCamera.ViewportToScreenPoint (viewpos);

			m_TargetVulcan.transform.gameObject.transform.position = m_CanvasCamera.ScreenToWorldPoint(screenpos);
		} else if (type == WeaponType.shotgun) {
			Vector3 viewpos = Camera.main.WorldToViewportPoint (pos);
			Vector3 screenpos = m_CanvasCamera.ViewportToScreenPoint (viewpos);

			m_TargetShotgun.transform.gameObject.transform.position = m_CanvasCamera.ScreenToWorldPoint(screenpos);
		} else if (type == WeaponType.cannon) {
			Vector3 target;
			// The cannon ring keeps its own height and takes only the aim's x and z, so it slides
			// on its plane; the line marker is then projected from that adjusted point.
			target = m_CannonOff.transform.position;
			target.x = pos.x;
			target.z = pos.z;

			m_CannonOff.transform.position = target;

			Vector3 viewpos = Camera.main.WorldToViewportPoint (target);
			Vector3 screenpos = m_CanvasCamera.ViewportToScreenPoint (viewpos);

			m_CannonLineOff.transform.position = m_CanvasCamera.ScreenToWorldPoint(screenpos);
		} else if (type == WeaponType.flame) {
			// Only the variant selected by the mark count moves; the other keeps its last
			// position.
			if( m_MarkList.Count > 0 ) {
				Vector3 vec1 = m_FlameDirectionOn.transform.position;
				vec1.x = pos.x;
				vec1.z = pos.z;
				m_FlameDirectionOn.transform.position = vec1;
			} else {
				Vector3 vec1 = m_FlameDirectionOff.transform.position;
				vec1.x = pos.x;
				vec1.z = pos.z;
				m_FlameDirectionOff.transform.position = vec1;
			}
		}
	}

	public void SetRotation(WeaponType type, float angle)
	{
		// Only flame has a direction marker, and only its yaw about world up is set.
		if (type == WeaponType.flame) {
			if (m_MarkList.Count > 0) {
				m_FlameDirectionOn.transform.rotation = Quaternion.Euler (0, angle, 0);
			} else {
				m_FlameDirectionOff.transform.rotation = Quaternion.Euler (0, angle, 0);
			}
		}
	}

	/// <summary>
	/// Each branch hides the other weapons' markers, so false hides everything this class shows for
	/// that type. The cannon branch leaves the "On" objects alone, since CannonShoot and Update
	/// manage them.
	/// </summary>
	public void SetActive(WeaponType type, bool value) {
		if (type == WeaponType.vulcan) {
			m_TargetVulcan.gameObject.SetActive (value);
			m_TargetShotgun.gameObject.SetActive (false);
			m_TargetMissileRoot.gameObject.SetActive (false);
			m_CannonOff.SetActive (false);
			m_CannonOn.SetActive (false);
			m_CannonLineOff.SetActive (false);
			m_CannonLineOn.SetActive (false);
			m_FlameDirectionOn.SetActive (false);
			m_FlameDirectionOff.SetActive (false);
		} else if (type == WeaponType.shotgun) {
			m_TargetVulcan.gameObject.SetActive (false);
			m_TargetShotgun.gameObject.SetActive (value);
			m_TargetMissileRoot.gameObject.SetActive (false);
			m_CannonOff.SetActive (false);
			m_CannonOn.SetActive (false);
			m_CannonLineOff.SetActive (false);
			m_CannonLineOn.SetActive (false);
			m_FlameDirectionOn.SetActive (false);
			m_FlameDirectionOff.SetActive (false);
		} else if (type == WeaponType.missile) {
			m_TargetVulcan.gameObject.SetActive (false);
			m_TargetShotgun.gameObject.SetActive (false);
			m_TargetMissileRoot.gameObject.SetActive (value);
			m_CannonOff.SetActive (false);
			m_CannonOn.SetActive (false);
			m_CannonLineOff.SetActive (false);
			m_CannonLineOn.SetActive (false);
			m_FlameDirectionOn.SetActive (false);
			m_FlameDirectionOff.SetActive (false);
		} else if (type == WeaponType.cannon) {
			m_TargetVulcan.gameObject.SetActive (false);
			m_TargetShotgun.gameObject.SetActive (false);
			m_TargetMissileRoot.gameObject.SetActive (false);
			m_CannonOff.SetActive (value);
			m_CannonLineOff.SetActive (value);
			m_FlameDirectionOn.SetActive (false);
			m_FlameDirectionOff.SetActive (false);
		} else if (type == WeaponType.flame) {
			m_TargetVulcan.gameObject.SetActive (false);
			m_TargetShotgun.gameObject.SetActive (false);
			m_TargetMissileRoot.gameObject.SetActive (false);
			m_CannonOff.SetActive (false);
			m_CannonOn.SetActive (false);
			m_CannonLineOff.SetActive (false);
			m_CannonLineOn.SetActive (false);
			// Same On/Off choice as SetPosition, so the shown object is also the one being moved.
			if( m_MarkList.Count > 0 ) {
				m_FlameDirectionOn.SetActive (value);
				m_FlameDirectionOff.SetActive (false);
			} else {
				m_FlameDirectionOn.SetActive (false);
				m_FlameDirectionOff.SetActive (value);
			}
		}
	}

	/// <summary>
	/// Update keeps the "On" markers at pos for time seconds; a time of zero or less hides them on
	/// the next frame.
	/// </summary>
	public void CannonShoot(Vector3 pos, float time) {
		m_CannonOn.SetActive (true);
		m_CannonLineOn.SetActive (true);
		m_Shoot = true;
		m_ShootPosition = pos;
		m_Timer = time;
	}

	public void Init(WeaponType type)
	{
		// Clears marks left from a previous weapon before the type changes.
		ResetMark ();

		m_Type = type;

		if (type == WeaponType.cannon) {
			// A radius of 15 gives a local scale of 7.5 on x and z; the flame radius of 5 is
			// applied unhalved.
			float radius = 15f;
			m_CannonOff.transform.localScale = new Vector3 (radius/2f, 1f, radius/2f);
			m_CannonOn.transform.localScale = new Vector3 (radius/2f, 1f, radius/2f);
		}

		if (type == WeaponType.flame) {
			float radius = 5f;
			m_FlameDirectionOff.transform.localScale = new Vector3 (radius, 1f, radius);
			m_FlameDirectionOn.transform.localScale = new Vector3 (radius, 1f, radius);
		}

		if (type == WeaponType.missile) {
			// Missile markers are shown at once; other types wait for SetActive.
			SetActive (type, true);
		}
	}

	public void SetTarget(WeaponType type, Transform target) {
		bool visible;
		visible = (target != null) ? true : false;
		if (type == WeaponType.vulcan) {
			// Red when a target is assigned, yellow when the target is null.
			m_TargetVulcan.color = visible ? new UnityEngine.Color32(255, 0, 0, 255) : new UnityEngine.Color32(255, 255, 0, 255);
		}else if (type == WeaponType.shotgun) {
			m_TargetShotgun.color = visible ? new UnityEngine.Color32(255, 0, 0, 255) : new UnityEngine.Color32(255, 255, 0, 255);
		}
	}

	public void ResetMark()
	{
		for( int i = 0; i < m_MarkList.Count; i++ ) {
			// Each mark's GameObject is destroyed before the list is emptied, so no canvas object
			// outlives its entry.
			Destroy (m_MarkList [i].mark.gameObject);
		}
		m_MarkList.Clear ();
	}

	/// <summary>
	/// Works in three passes. First it drops marks whose target is absent from list. Then it spawns
	/// a mark for each target not yet marked. Finally it moves every mark over its target's
	/// projected position. A target listed twice gets one mark, because the second lookup finds the
	/// one just added. An empty list removes all marks.
	/// </summary>
	public void FlameTarget(Target[] list) {
		for (int i = 0; i < m_MarkList.Count; i++) {
			bool find;
			find = false;
			for (int j = 0; j < list.Length; j++) {
				if (list [j] == m_MarkList [i].target) {
					find = true;
					break;
				}
			}

			if (find == false) {
				m_MarkList [i].target = null;
				Destroy (m_MarkList [i].mark.gameObject);
				m_MarkList.RemoveAt (i);
				// RemoveAt shifts the next entry into slot i, so stepping back keeps it from being
				// skipped.
				i--;
			}
		}

		for (int i = 0; i < list.Length; i++) {
			bool find;
			find = false;
			for (int j = 0; j < m_MarkList.Count; j++) {
				if (m_MarkList [j].target == list [i]) {
					find = true;
					break;
				}
			}
			if (find == false) {
				GameObject obj;
				obj = Instantiate (m_PrefabFlameOn);
				obj.transform.SetParent (m_CanvasRoot);
				// SetParent keeps the world transform by default, which can change local scale;
				// resetting it gives the prefab its own size on the canvas.
				obj.transform.localScale = new Vector3 (1, 1, 1);

				TargetMark mark;
				mark = new TargetMark ();
				mark.mark = obj.transform;
				mark.target = list [i];
				m_MarkList.Add (mark);
			}
		}

		for (int i = 0; i < list.Length; i++) {
			for (int j = 0; j < m_MarkList.Count; j++) {
				if (m_MarkList [j].target == list [i]) {
					Vector3 pos = list [i].gameObject.transform.position;
					Vector3 viewpos = Camera.main.WorldToViewportPoint (pos);
					Vector3 screenpos = m_CanvasCamera.ViewportToScreenPoint (viewpos);
					m_MarkList[j].mark.transform.position = m_CanvasCamera.ScreenToWorldPoint(screenpos);
				}
			}
		}
	}

	void Update ()
	{
		if (m_Type == WeaponType.cannon) {
			if (m_Shoot) {
				// At 60 frames per second a time of 0.5 keeps the "On" markers for about 30
				// frames, each frame re-placing the ring at the shot's x and z.
				m_Timer -= Time.deltaTime;
				if (m_Timer > 0) {
					Vector3 pos = m_CannonOn.transform.position;
					pos.x = m_ShootPosition.x;
					pos.z = m_ShootPosition.z;

					m_CannonOn.transform.position = pos;

					Vector3 viewpos = Camera.main.WorldToViewportPoint (pos);
					Vector3 screenpos = m_CanvasCamera.ViewportToScreenPoint (viewpos);

					m_CannonLineOn.transform.position = m_CanvasCamera.ScreenToWorldPoint(screenpos);
				} else {
					m_Shoot = false;
					m_CannonOn.SetActive (false);
					m_CannonLineOn.SetActive (false);
				}
			}
		}
	}


	private static float BlendValue(float value, float dvalue, float dest)
	{
		if (dest > value) {
			return value + dvalue > dest ? dest : value + dvalue;
		}

		return value - dvalue < dest ? dest : value - dvalue;
	}

	/// <summary>
	/// Spawns a lock-on marker under the canvas at world origin with unit scale; the caller
	/// positions it and is responsible for it afterwards.
	/// </summary>
	public GameObject CreateLock()
	{
		GameObject obj;
		obj = Instantiate (m_PrefabLockOn);
		obj.transform.SetParent (m_CanvasRoot);
		obj.transform.localScale = new Vector3 (1,1,1);
		obj.transform.position = new Vector3 (0, 0, 0);

		return obj;
	}
}
