/*
 * Camera post-effect that adds bloom and tone mapping with m_Shader, with optional colour grading
 * from a lookup texture. When m_Scale is positive and not 1, OnEnable has the main camera render
 * into a scaled texture, and OnRenderImage reads it in place of the incoming image. Each frame, a
 * thresholded, downscaled copy is blurred by a two-pass Gaussian. That blur is combined with the
 * full image by pass 8 when m_LUT is set, or pass 6 otherwise. While enabled, the _DYNAMICRANGE
 * keyword and the _DynamicRange global are set.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [RequireComponent (typeof(Camera))]
	[AddComponentMenu ("GameLib/Effect/Tonemap")]
	public class Tonemap : PostEffectsBase
    {
        public Texture m_LUT = null;
        private Material m_Material = null;
        public Shader m_Shader;

        // PostEffect
        public float m_Scale;
        public bool m_BloooomTwice = false;
        [Range(0, 1)]
        public float _bloom_threshold = 0.6f;
        [Range(0, 16)]
        public float _bloom_intensity = 2.0f;
        [Range(0, 1)]
        public float _tone_param = 1.0f;
        [Range(0, 1)]
        public float _luminance = 0.5f;
        public int m_BloomDownScale = 4;
        [Range(0.5f, 4.0f)]
        public float _gaussian_sigma = 1.0f;
        [Range(0, 16)]
        public float m_BloomWeight = 1.0f;

        public Camera m_MainCamera = null;
        int m_Width;
        int m_Height;
        RenderTexture m_Texture = null;

        void Awake()
        {
            // Read once in Awake, so the scaled texture made in OnEnable always uses the screen
            // size at startup.
            m_Width = Screen.width;
            m_Height = Screen.height;
        }

        void Start()
        {
            m_Material = new Material(m_Shader);
            m_Material.hideFlags = HideFlags.HideAndDontSave;
        }

        void OnEnable()
        {
            Shader.EnableKeyword("_DYNAMICRANGE");
            Shader.SetGlobalFloat("_DynamicRange", _luminance);

            if (m_Scale > 0.0f && m_Scale != 1.0f)
            {
                m_Texture = new RenderTexture((int)(m_Width * m_Scale), (int)(m_Height * m_Scale), 24);
                m_MainCamera.targetTexture = m_Texture;
            }
        }

        void OnDisable()
        {
            Shader.DisableKeyword("_DYNAMICRANGE");

            // Clears the camera target only if it is still this component's texture.
            if (m_MainCamera.targetTexture == m_Texture)
            {
                m_MainCamera.targetTexture = null;

            }
            if (m_Texture != null)
            {
                Object.Destroy(m_Texture);
            }
        }

        void Update()
        {
            // Set every frame so edits to _luminance apply without re-enabling.
            Shader.SetGlobalFloat("_DynamicRange", _luminance);
        }

        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Division binds before &, so the quotient is rounded down to a multiple of 4: 1366/4
            // = 341 becomes 340. m_BloomDownScale must not be zero.
            int dWidth = source.width / m_BloomDownScale & -4;
            int dHeight = source.height / m_BloomDownScale & -4;

            // Bloom
            RenderTexture halfSrc = RenderTexture.GetTemporary(dWidth, dHeight, 0, source.format);
            // x is the bloom threshold and y the intensity, both for pass 7.
            m_Material.SetVector("_Parameter", new Vector4(_bloom_threshold,_bloom_intensity, 0, 0));
            halfSrc.filterMode = FilterMode.Bilinear;
            Graphics.Blit(m_Texture == null ? source : m_Texture, halfSrc, m_Material, 7);

            float[] weight = new float[5];
            float totalWeight = 0;
            for (int i = 0; i <= 4; i++)
            {
                float x = (float)(i - 4);
                weight[i] = (float)(System.Math.Exp(-x * x / (2.0f * _gaussian_sigma * _gaussian_sigma)) / (_gaussian_sigma * System.Math.Sqrt(2.0f * 3.141592f)));
                totalWeight += weight[i] * ((i < 4) ? 2 : 1);
            }

            float ww0 = 1.0f + weight[2] / (weight[2] + weight[3]);
            float ww1 = 3.0f + weight[0] / (weight[0] + weight[1]);

            RenderTexture blurSrc = RenderTexture.GetTemporary(dWidth, dHeight, 0, source.format);
            // Halving the total doubles every normalised weight, so each blur pass sums to about 2
            // and the two passes together brighten the bloom about fourfold.
            totalWeight = totalWeight / 2;
            m_Material.SetVector("_GaussianWeight", new Vector4(weight[4] / totalWeight, (weight[2] + weight[3]) / totalWeight, (weight[0] + weight[1]) / totalWeight, 0.0f));
            m_Material.SetVector("_Parameter", new Vector4((ww1) * 1.0f / dWidth, 0.0f, ww0 * 1.0f / dWidth, 0.0f));
            Graphics.Blit(halfSrc, blurSrc, m_Material, 5);
            m_Material.SetVector("_Parameter", new Vector4(0.0f, (ww1) * 1.0f / dHeight, 0.0f, ww0 * 1.0f / dHeight));
            Graphics.Blit(blurSrc, halfSrc, m_Material, 5);

            // final composit
            m_Material.SetTexture("_SubTex", halfSrc);
            m_Material.SetVector("_Parameter", new Vector4(_tone_param, 0, 0, 0));
            m_Material.SetFloat("_BloomWeight", m_BloomWeight);
            // Both branches read the scaled texture when it exists, and the incoming image
            // otherwise.
            if (m_LUT != null)
            {
                m_Material.SetTexture("_LUT", m_LUT);
                Graphics.Blit(m_Texture == null ? source : m_Texture, destination, m_Material, 8);
            }
            else
            {
                Graphics.Blit(m_Texture == null ? source : m_Texture, destination, m_Material, 6);
            }

            RenderTexture.ReleaseTemporary(blurSrc);
            RenderTexture.ReleaseTemporary(halfSrc);
        }
    }
}
