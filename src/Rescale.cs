/*
 * Renders m_MainCamera into a texture scaled from the screen size read in Awake. OnRenderImage
 * copies that texture to the output, so 1920x1080 at 0.75 renders at 1440x810.
 */
using UnityEngine;

public class Rescale : MonoBehaviour {

	public float m_Scale = 0.75f;
	public Camera m_MainCamera;
	
	private RenderTexture m_Texture;
	private int m_Width;
	private int m_Height;

	// Use this for initialization
	void Awake () {
		m_Width = Screen.width;
		m_Height = Screen.height;
	}

	void OnEnable() {
		Debug.Log("ScreenSize = " + Screen.width + "," + Screen.height);
		m_Texture = new RenderTexture((int)(m_Width * m_Scale), (int)(m_Height * m_Scale), 24);


		m_MainCamera.targetTexture = m_Texture;
	}

	
	void OnDisable() {
		// The target is cleared only while it is still this texture.
		if( m_MainCamera.targetTexture == m_Texture )
			m_MainCamera.targetTexture = null;
		Destroy(m_Texture);
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		Graphics.Blit(m_Texture, destination);
	}
}
