/*
 * Draws a soft outline around objects seen by a second camera. Start points that camera at a
 * screen-sized texture and has it draw every object with m_MonoShader. Each frame, OnRenderImage
 * copies that silhouette to half size, blurs it with a two-pass Gaussian, and combines it with the
 * main image in pass 0. GaussianBlur uses the material made in Start, so Start must run before the
 * first render.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class Outline : MonoBehaviour {

    public Shader m_MonoShader;
    public Shader m_OutlineShader;
    public Camera m_SilhouetteCamera;
    public Color m_OutlineColor;
    [Range(0,1)]
    public float m_Thick = 0.1f;
    [Range(0,4)]
    public float m_GaussianSigma = 1.25f;
    private RenderTexture m_RenderTarget = null;
    private Material m_Material = null;


	// Use this for initialization
	void Start () {

        // RenderTarget 生成
        if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGB32)){
            // Prefers ARGB32 and falls back to RGB565; if neither is supported, m_RenderTarget
            // stays null.
            m_RenderTarget = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.ARGB32);
        }else if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RGB565)){
            m_RenderTarget = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.RGB565);
        }
        m_SilhouetteCamera.targetTexture = m_RenderTarget;
        m_SilhouetteCamera.pixelRect = new Rect(0, 0, Screen.width, Screen.height);
        m_SilhouetteCamera.depthTextureMode = DepthTextureMode.None;
        // An empty tag makes every rendered object use the replacement shader.
        m_SilhouetteCamera.SetReplacementShader(m_MonoShader, "");

        m_Material = new Material(m_OutlineShader);

    }


    void GaussianBlur(RenderTexture source ,RenderTexture dest, float _gaussian_sigma)
    {
        float[] weight = new float[5];
        float totalWeight = 0;
        // Builds one-sided weights for distances 4 down to 0; totalWeight counts the mirrored side
        // twice, so with sigma 1 it is about 1.0 and the centre weight is about 0.399.
        for (int i = 0; i <= 4; i++)
        {
            float x = (float)(i - 4);
            weight[i] = (Mathf.Exp(-x * x / (2.0f * _gaussian_sigma * _gaussian_sigma)) / (_gaussian_sigma * Mathf.Sqrt(2.0f * 3.141592f)));
            totalWeight += weight[i] * ((i < 4) ? 2 : 1);
        }

        // Each offset is the weighted mean distance of a neighbouring tap pair: with sigma 1, ww0
        // is about 1.18 and ww1 about 3.03 texels.
        float ww0 = 1.0f + weight[2] / (weight[2] + weight[3]);
        float ww1 = 3.0f + weight[0] / (weight[0] + weight[1]);

        RenderTexture blurSrc = RenderTexture.GetTemporary(source.width, source.height, 0, source.format);
        m_Material.SetVector("_GaussianWeight", new Vector4(weight[4] / totalWeight, (weight[2] + weight[3]) / totalWeight, (weight[0] + weight[1]) / totalWeight, 0.0f));
        m_Material.SetVector("_Parameter", new Vector4((ww1) * 1.0f / source.width, 0.0f, ww0 * 1.0f / source.width, 0.0f));
        Graphics.Blit(source, blurSrc, m_Material, 1);
        m_Material.SetVector("_Parameter", new Vector4(0.0f, (ww1) * 1.0f / source.height, 0.0f, ww0 * 1.0f / source.height));
        Graphics.Blit(blurSrc, dest, m_Material, 1);

        RenderTexture.ReleaseTemporary(blurSrc);
    }

	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
        RenderTexture blursrc = RenderTexture.GetTemporary(Screen.width /2,Screen.height / 2, 0, source.format);
        Graphics.Blit(m_RenderTarget, blursrc);
        // Source and destination are the same texture; the horizontal pass goes through a
        // temporary, so the vertical pass can write back.
        GaussianBlur(blursrc, blursrc, m_GaussianSigma);

        m_Material.SetTexture("_SilhoutteTex", m_RenderTarget);
        m_Material.SetTexture("_BlurTex", blursrc);
        m_Material.SetColor("_OutlineColor", m_OutlineColor);
        m_Material.SetFloat("_Thick", m_Thick);
        Graphics.Blit(source, destination, m_Material, 0);

        RenderTexture.ReleaseTemporary(blursrc);
    }
}
