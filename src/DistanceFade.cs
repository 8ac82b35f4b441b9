/*
 * Switches a set of mesh and skinned mesh renderers between four render modes and picks
 * distance-based LOD levels for AutomaticLOD components. Normal uses the original materials. Fade
 * sets a shader keyword and an alpha. Splash briefly swaps in copies of one material, and Decay
 * uses keyworded copies with an animated level. SetRenderMode is the single transition point: it
 * undoes the old mode before applying the new one. Material lists are indexed as one combined
 * sequence, mesh renderers first and then skinned ones, so every list must follow that order and
 * length. Update ends Splash after m_SplashTimer, drives the decay level and chooses LOD under Low
 * or Medium quality.
 */
using UnityEngine;
using System.Collections.Generic;

public class DistanceFade : MonoBehaviour
{
	public MeshRenderer[] m_MeshRenderers;
	public SkinnedMeshRenderer[] m_SkinnedMeshRenderers;
	public AutomaticLOD[] m_AutoLod;

	private enum RenderMode {
		Normal,
		Fade,
		Splash,
		Decay,
	};
	private RenderMode m_RenderMode = RenderMode.Normal;

	private float m_Timer = 0;

	public float m_SplashTimer = 0.05f;
	private List<Material[]> m_MaterialList = new List<Material[]>();
	/// <summary>
	/// Original material arrays in combined order, captured on the first entry into Splash or Decay
	/// and restored when leaving them.
	/// </summary>
	private List<Material[]> m_BackupMaterialList = new List<Material[]>();
	/// <summary>
	/// Minus one means the AutomaticLOD components are disabled; zero and above is the level passed
	/// to SwitchToLOD.
	/// </summary>
	private int m_LodLevel = -1;

	/// <summary>
	/// Built from the backup on first use and reused for every later splash or decay.
	/// </summary>
	private List<Material[]> m_SplashMaterialList = null;
	private List<Material[]> m_DecayMaterialList = null;
	public Material m_SplashMaterial = null;
	private bool m_FadeShader;
	private float m_DecayTime = 2.0f;
	// Use this for initialization
	void Start ()
	{
	}

	void Awake ()
	{
		for (int i = 0; i < m_AutoLod.Length; i++ )
		{
			// Turns off camera-driven switching so only this script's Update chooses levels.
			m_AutoLod[i].SetAutomaticCameraLODSwitch (false);
		}
	}

	public void SplashEffect() {
		SetRenderMode (RenderMode.Splash);
	}

	public void DecayEffect(float time = 2.0f) {
		// If already in Decay, SetRenderMode returns early, so only the duration changes and the
		// timer is not restarted.
		m_DecayTime = time;
		SetRenderMode (RenderMode.Decay);
	}

	private void SetMaterial(List<Material[]> materials) {
		for (int i = 0; i < m_MeshRenderers.Length; i++ ) {
			// Mesh renderer i takes entry i; skinned renderer i takes entry i plus the mesh
			// renderer count.
			m_MeshRenderers[i].materials = materials[i];
		}
		for (int i = 0; i < m_SkinnedMeshRenderers.Length; i++ ) {
			m_SkinnedMeshRenderers[i].materials = materials[i + m_MeshRenderers.Length];
		}
	}

	public void UpdateFadeMaterial() {
		FadeShaderEnable (m_RenderMode == RenderMode.Fade ? true : false);
	}

	private void SetRenderMode(RenderMode rendermode) {
		if (m_RenderMode == rendermode) {
			// Repeating the current mode does nothing, so a second SplashEffect during a splash
			// does not restart its timer.
			return;
		}

		if (m_RenderMode == RenderMode.Fade) {
			FadeShaderEnable (false);
		}

		if( m_RenderMode == RenderMode.Splash || m_RenderMode == RenderMode.Decay ) {
			// Moving between Splash and Decay swaps materials directly; the originals come back
			// only when leaving both.
			if (rendermode != RenderMode.Splash && rendermode != RenderMode.Decay) {
				SetMaterial (m_BackupMaterialList);
			}
		}

		if (m_RenderMode == RenderMode.Fade || rendermode == RenderMode.Fade) {
			// SetFadeValue can disable renderers at alpha zero, so entering or leaving Fade turns
			// them all back on.
			for (int j = 0; j < m_MeshRenderers.Length; j++) {
				m_MeshRenderers [j].enabled = true;
			}

			for (int j = 0; j < m_SkinnedMeshRenderers.Length; j++) {
				m_SkinnedMeshRenderers [j].enabled = true;
			}
		}

		if (rendermode == RenderMode.Fade) {
			FadeShaderEnable (true);
		}

		if (rendermode == RenderMode.Splash || rendermode == RenderMode.Decay) {
			if (m_RenderMode != RenderMode.Splash && m_RenderMode != RenderMode.Decay ) {
				// Captured once only, so material changes made on the renderers afterwards are not
				// in the backup.
				if (m_BackupMaterialList.Count == 0) {
					for (int i = 0; i < m_MeshRenderers.Length; i++) {
						Material[] mat = m_MeshRenderers [i].materials;
						m_BackupMaterialList.Add (mat);
					}

					for (int i = 0; i < m_SkinnedMeshRenderers.Length; i++) {
						Material[] mat = m_SkinnedMeshRenderers [i].materials;
						m_BackupMaterialList.Add (mat);
					}
				}
			}
		}

		if (rendermode == RenderMode.Splash) {
			m_Timer = 0;
			if (m_SplashMaterialList == null) {
				m_SplashMaterialList = new List<Material[]> ();
				for (int i = 0; i < m_BackupMaterialList.Count; i++) {
					// Each splash array keeps the original slot count, but every slot is a
					// separate copy of m_SplashMaterial.
					m_SplashMaterialList.Add (Duplicate (m_BackupMaterialList [i], m_SplashMaterial));
				}
			}

			SetMaterial (m_SplashMaterialList);
		}

		if (rendermode == RenderMode.Decay ) {
			m_Timer = 0;
			if (m_DecayMaterialList == null) {
				m_DecayMaterialList = new List<Material[]> ();
				for (int i = 0; i < m_BackupMaterialList.Count; i++) {
					m_DecayMaterialList.Add (Duplicate (m_BackupMaterialList[i], "_DECAY"));
				}
			}

			SetMaterial (m_DecayMaterialList);
		}

		m_RenderMode = rendermode;
	}


	// Update is called once per frame
	void Update ()
	{
		if (m_RenderMode == RenderMode.Splash) {
			m_Timer += Time.deltaTime;
			if (m_Timer >= m_SplashTimer) {
				// With the default 0.05 seconds, Splash ends after about three frames at 60 frames
				// per second.
				SetRenderMode (RenderMode.Normal);
			}
		}

		if (m_RenderMode == RenderMode.Decay) {
			// m_Timer is normalised, so it reaches 1 when m_DecayTime seconds have passed.
			m_Timer += Time.deltaTime/(float)m_DecayTime;
			float t = m_Timer * (float)m_DecayTime;

			// For a 2 second decay the offset is 0.25, and for 1.5 seconds or less it is floored
			// at 0.125. Before the offset, f rises quadratically from -1 to 0, e.g. -0.25 at half
			// the offset; after it, f rises linearly to 8 at the end of the duration. Decay stays
			// active until another mode is set, so f keeps climbing past 8.
			float offsetMagnitude = Mathf.Max (0.125f, (m_DecayTime - 1.5f) / (float)m_DecayTime);
			float f = m_Timer < offsetMagnitude ? -Mathf.Pow( 1.0f - m_Timer/offsetMagnitude, 2.0f ) : (m_Timer - offsetMagnitude) / (1.0f - offsetMagnitude) * 8f;

			for (int i = 0; i < m_DecayMaterialList.Count; i++) {
				for (int j = 0; j < m_DecayMaterialList [i].Length; j++) {
					m_DecayMaterialList [i] [j].SetFloat ("_DecayLevel", f);
				}
			}
		}

		if (m_AutoLod.Length > 0 && Camera.main != null) {
			int level = -1;
			// Any other quality forces level -1. The 4-unit gaps between each switch-up and
			// switch-back distance stop flicker near a threshold. Only one step is taken per
			// frame, so jumping from -1 to distance 80 reaches level 1 a frame later.
			if (GameManager.Instance.m_Quality == Quality.Low || GameManager.Instance.m_Quality == Quality.Medium) {
				float distance = Vector3.Magnitude (Camera.main.transform.position - this.transform.position);
				if (m_LodLevel == -1 && distance > 57) {
					level = 0;
				} else if (m_LodLevel == 0 && distance < 53) {
					level = -1;
				} else if (m_LodLevel == 0 && distance > 72) {
					level = 1;
				} else if (m_LodLevel == 1 && distance < 68) {
					level = 0;
				} else {
					level = m_LodLevel;
				}
			}
				
			if( level != m_LodLevel ) {
				UpdateLodLevel (level);
			}
		}
	}

	private void UpdateLodLevel(int lodlevel) {
		for (int i = 0; i < m_AutoLod.Length; i++) {
			// Level -1 disables every AutomaticLOD; any other level enables them and switches to
			// that level.
			m_AutoLod [i].enabled = lodlevel >= 0 ? true : false;
			if (lodlevel >= 0) {
				m_AutoLod [i].SwitchToLOD (lodlevel, false);
			}
		}
		m_LodLevel = lodlevel;
	}

	private Material[] Duplicate(Material[] materials, Material material) {
		Material[] mats = new Material [materials.Length];
		for (int i = 0; i < materials.Length; i++) {
			Material mat = new Material (material);
			mats [i] = mat;
		}
		return mats;
	}

	/// <summary>
	/// Unlike the overload above, this copies each original material and adds the keyword.
	/// </summary>
	private Material[] Duplicate(Material[] materials, string keywords) {
		Material[] mats = new Material [materials.Length];
		for (int i = 0; i < materials.Length; i++) {
			Material mat = new Material (materials[i]);
			mat.EnableKeyword (keywords);

			mats [i] = mat;
		}
		return mats;
	}

	void OnEnable ()
	{
		for (int i = 0; i < m_AutoLod.Length; i++) {
			m_AutoLod[i].enabled = false;
		}

		// Every enable starts from no LOD and the normal materials.
		UpdateLodLevel (-1);
		SetRenderMode (RenderMode.Normal);
	}

	void OnDisable ()
	{
		for (int i = 0; i < m_AutoLod.Length; i++) {
			m_AutoLod [i].enabled = false;
		}

		SetRenderMode (RenderMode.Normal);
	}

	public void SetFadeAlpha(float alpha) {
		if (GameManager.Instance.m_Quality == Quality.Low) {
			// Low quality has no partial fade: values above 0.1 snap to 1 and the rest to 0.
			alpha = alpha > 0.1f ? 1 : 0;
		}

		if (alpha < 0) {
			alpha = 0;
		}
		// Alpha is ignored during Splash or Decay. Otherwise below 1 enters Fade, and 1 or above
		// returns to Normal without writing an alpha.
		if (m_RenderMode == RenderMode.Normal || m_RenderMode == RenderMode.Fade) {
			SetRenderMode (alpha < 1f ? RenderMode.Fade : RenderMode.Normal);
		}

		if (m_RenderMode == RenderMode.Fade) {
			SetFadeValue (alpha);
		}
	}

	public bool IsEffectVisible() {
		// False only while fading.
		if (m_RenderMode == RenderMode.Fade) {
			return false;
		} else {
			return true;
		}
	}

	private void FadeShaderEnable(bool enable) {
		for (int i = 0; i < m_MeshRenderers.Length; i++) {
			SetShaderKeyword (m_MeshRenderers[i].materials, "_FADE", enable);
			// Shadows are turned off while faded and back on when the keyword is removed.
			m_MeshRenderers [i].shadowCastingMode = enable ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On;
		}
		for (int i = 0; i < m_SkinnedMeshRenderers.Length; i++) {
			SetShaderKeyword (m_SkinnedMeshRenderers[i].materials, "_FADE", enable);
			m_SkinnedMeshRenderers [i].shadowCastingMode = enable ? UnityEngine.Rendering.ShadowCastingMode.Off : UnityEngine.Rendering.ShadowCastingMode.On;
		}
	}

	private float m_FadeAlpha = 1.0f;

	private void SetFadeValue(float value) {

		// Renderers are toggled only when crossing zero, from a stored alpha of zero or to a new
		// value of zero or less; the shader alpha is written only for positive values.
		if (m_FadeAlpha <= 0.0f || value <= 0.0f) {
			for (int i = 0; i < m_MeshRenderers.Length; i++) {
				m_MeshRenderers [i].enabled = value > 0.0f ? true : false;
			}
			for (int i = 0; i < m_SkinnedMeshRenderers.Length; i++) {
				m_SkinnedMeshRenderers [i].enabled = value > 0.0f ? true : false;
			}
		}

		m_FadeAlpha = value;

		if (value > 0.0f) {
			for (int i = 0; i < m_MeshRenderers.Length; i++) {
				SetShaderValue (m_MeshRenderers [i].materials, "_FadeAlpha", value);
			}
			for (int i = 0; i < m_SkinnedMeshRenderers.Length; i++) {
				SetShaderValue (m_SkinnedMeshRenderers [i].materials, "_FadeAlpha", value);
			}
		}
	}

	private void SetShaderKeyword(Material[] materials, string keyword, bool enable) {
		for (int i = 0; i < materials.Length; i++) {
			if (enable) {
				materials [i].EnableKeyword (keyword);
			} else {
				materials [i].DisableKeyword (keyword);
			}
		}
	}

	private void SetShaderValue(Material[] materials, string name, float value) {
		for (int i = 0; i < materials.Length; i++) {
			materials [i].SetFloat (name, value);
		}
	}
}
