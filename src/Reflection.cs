/*
 * Renders a vertically mirrored view into a reduced-size texture for reflections. OnPreRender
 * flips the view across the y = 0 plane. OnRenderImage either copies the image into the texture or
 * runs a two-pass separable Gaussian blur into it, and ReflectionTexture exposes the result.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class Reflection : UnityStandardAssets.ImageEffects.PostEffectsBase
{
	public Camera m_CameraParent;
	public Shader m_Shader;
	public Shader m_OverlayShader;
	public bool m_Gaussian;

	Camera m_Camera;
	Material m_Material;

	private RenderTexture m_RenderTargetQuad;

	[Range(0.25f, 8f)]
	public float _gaussian_sigma = 1f;

	public int m_DownScale = 2;

	public Texture ReflectionTexture
	{
		get { return m_RenderTargetQuad; }
	}

	void Awake()
	{
		m_Camera = GetComponent<Camera>();

		int down = m_DownScale;
		if (!m_Gaussian)
		{
			// Without blur the texture is shrunk twice as much: a 1920x1080 screen with
			// m_DownScale 2 gives 480x270.
			down = m_DownScale * 2;
		}
		if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32))
		{
			m_RenderTargetQuad = new RenderTexture(Screen.width / down, Screen.height / down, 0, RenderTextureFormat.ARGB32);
		}
		else
		{
			m_RenderTargetQuad = new RenderTexture(Screen.width / down, Screen.height / down, 0, RenderTextureFormat.RGB565);
		}

		m_Material = new Material(m_OverlayShader);
		m_Material.hideFlags = HideFlags.HideAndDontSave;

		m_Camera.targetTexture = null;
		m_Camera.pixelRect = new Rect(0, 0, Screen.width / 2, Screen.height / 2);
		m_Camera.SetReplacementShader(m_Shader, string.Empty);
	}

	void LateUpdate()
	{
	}

	void OnDisable()
	{
	}

	void OnPreRender()
	{
		if (m_CameraParent != null)
		{
			m_Camera.fieldOfView = m_CameraParent.fieldOfView;
		}
		m_Camera.ResetWorldToCameraMatrix();
		// The scale (1, -1, 1) is applied to world points before the view matrix, mirroring the
		// scene across y = 0. The reset first keeps the flip from compounding each frame.
		m_Camera.worldToCameraMatrix = m_Camera.worldToCameraMatrix * Matrix4x4.TRS(Vector3.up * 0, Quaternion.identity, new Vector3(1, -1, 1));
	}

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (m_Gaussian)
		{
			int slideW = m_RenderTargetQuad.width;
			int slideH = m_RenderTargetQuad.height;

			RenderTexture temporary = RenderTexture.GetTemporary(slideW, slideH, 0, RenderTextureFormat.ARGB32);
			RenderTexture src = source;
			if (source.width != slideW || source.height != slideH)
			{
				Graphics.Blit(source, m_RenderTargetQuad);
				src = m_RenderTargetQuad;
			}

			float[] xW = new float[5];

			float total = 0;

			for (int i = 0; i <= 4; i++)
			{
				float x = (i - 4f);
				xW[i] = (float)(Math.Exp(-(x * x) / (2f * _gaussian_sigma * _gaussian_sigma)) / (_gaussian_sigma * Math.Sqrt(2f * 3.141592f)));

				// Weights cover offsets -4..0. Every tap except the centre appears on both sides,
				// so it counts twice in the total used for normalising.
				total += xW[i] * ((i < 4) ? 2 : 1);
			}

			// Each ratio folds two neighbouring taps into one bilinear sample placed between them.
			// With sigma 1 the weights at distance 1 and 2 are about 0.242 and 0.054, so Ratio1 is
			// about 1.18.
			float Ratio1 = 1f + xW[2] / (xW[2] + xW[3]);
			float Ratio2 = 3f + xW[0] / (xW[0] + xW[1]);


			m_Material.SetVector("_GaussianWeight", new Vector4(xW[4] / total, (xW[2] + xW[3]) / total, (xW[0] + xW[1]) / total, 0));
			m_Material.SetVector("_Parameter", new Vector4(Ratio2 * 1f / slideW, 0f, Ratio1 * 1f / slideW, 0f));

			// Horizontal pass into the temporary, then a vertical pass back into
			// m_RenderTargetQuad.
			Graphics.Blit(src, temporary, m_Material, 1);


			m_Material.SetVector("_Parameter", new Vector4(0, Ratio2 * 1f / slideH, 0, Ratio1 * 1f / slideH));

			Graphics.Blit(temporary, m_RenderTargetQuad, m_Material, 1);

			RenderTexture.ReleaseTemporary(temporary);
		}
		else
		{
			Graphics.Blit(source, m_RenderTargetQuad);
		}
	}
}
