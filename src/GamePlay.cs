/*
 * Keeps one scene-wide instance that configures rendering for the quality level chosen in
 * GameManager, shows or hides groups of scene objects on request, and saves a screenshot. Awake
 * publishes the instance before Start applies the quality, so other scripts can reach it through
 * Instance. SetQuality splits the levels into two paths: Low and Medium take the cheaper path, and
 * every other level takes the richer path. PressShare starts a coroutine that captures the screen
 * to a JPG in the temporary cache folder.
 */
using UnityEngine;
using System.Collections;
using System;

public class GamePlay : MonoBehaviour {
	private static GamePlay s_GamePlay;

	public static GamePlay Instance {
		get {
			return s_GamePlay;
		}
	}

	public Texture m_GlossyEnv;
	
	public GameObject m_VelocityPass;
	public GameObject m_Reflection;
	public GameObject m_ReflectionLow;
	public Light m_GlobalLight;
	public GameObject m_ToneMapPass;
	
	public GameObject[] m_LowModel;
	public GameObject[] m_HighModel;

	public GameObject m_DownScale;

	public float m_ToneMapLuminance = 0.7f;

	public GameObject [] m_InGameObjects;

	public GameObject m_InGameCamera;

	public GameObject [] m_HelpObjects;

	/// <summary>
	/// Each new instance overwrites the static reference, so the most recently woken one is
	/// returned by Instance.
	/// </summary>
	void Awake() {
		s_GamePlay = this;
	}

	public Vector3 LightDirection {
		get {
			return m_GlobalLight.transform.forward;
		}
	}

	// Use this for initialization
	void Start () {
		SetQuality(GameManager.Instance.m_Quality);
	}

	/// <summary>
	/// Low/Medium turns off shadows and the tone map pass, turns on shadow blobs, low models and
	/// the _DYNAMICRANGE keyword. Other levels get hard shadows, the tone map pass and high models.
	/// Reflections, velocity and downscale are switched off for every level.
	/// </summary>
	public void SetQuality(Quality quality) {
		m_Reflection.SetActive(false);
		m_ReflectionLow.SetActive(false);
		m_VelocityPass.SetActive(false);
		
		m_GlobalLight.shadows = (quality==Quality.Low || quality==Quality.Medium)?LightShadows.None:LightShadows.Hard;
		m_ToneMapPass.SetActive((quality!=Quality.Low && quality!=Quality.Medium)?true:false);
		m_DownScale.SetActive(false);

		// Shaders get a distance 4 units shorter than the quality setting, so a shadowDistance of
		// 50 gives 46.
		Shader.SetGlobalFloat("_ShadowDistance", QualitySettings.shadowDistance-4);

		PlayManager.Instance.SetActiveShadowblob((quality==Quality.Low || quality==Quality.Medium)?true:false);

		if(quality==Quality.Low || quality==Quality.Medium) {
			Shader.EnableKeyword("_DYNAMICRANGE");
			Shader.SetGlobalFloat("_DynamicRange", m_ToneMapLuminance);
		}
		
		for (var i = 0; i < m_LowModel.Length; ++i) {
			// Unassigned or destroyed entries test false and are skipped.
			if (m_LowModel[i]) {
				m_LowModel[i].SetActive((quality==Quality.Low || quality==Quality.Medium)?true:false);
			}
		}

		for (var i = 0; i < m_HighModel.Length; ++i) {
			if (m_HighModel[i]) {
				m_HighModel[i].SetActive((quality!=Quality.Low && quality!=Quality.Medium)?true:false);
			}
		}
	}
	
	void Update() {
	}

	public void SetActiveHelpObjects(bool value) {
		for (var i = 0; i < m_HelpObjects.Length; ++i) {
			m_HelpObjects[i].SetActive(value);
		}
	}

	public void SetActiveInGameObjects(bool value) {
		for (var i = 0; i < m_InGameObjects.Length; ++i) {
			m_InGameObjects[i].SetActive(value);
		}
	}

	public void SetActiveInGameCamera(bool value) {
		m_InGameCamera.SetActive(value);
	}

	 void CaptureImage(string path)
	{
		//生成的图片texture
		byte[] bt;
		 // RGB24 drops alpha, and the final true requests mipmaps. The texture matches the current
		 // screen size.
		 Texture2D texure = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, true);
		texure.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, true);
		texure.Apply();
		//图片 按照JPG格式编码转化为byte[]
		bt = texure.EncodeToJPG((int)75);
		DestroyImmediate (texure);
		//写入本地
		System.IO.File.WriteAllBytes(path, bt);
	}
	
	public void PressShare() {
		StartCoroutine(ShareScreen());
	}
	
	IEnumerator ShareScreen() {
		String path = Application.temporaryCachePath + "/screenshot.jpg";
		// ReadPixels reads the current render target, so this waits until the frame has finished
		// rendering.
		yield return new WaitForEndOfFrame();
		CaptureImage (path);

		// Polls every 0.05 seconds until the written file can be seen.
		while(!System.IO.File.Exists (path)) {
			yield return new WaitForSeconds(0.05f);	
		}
	}
}
