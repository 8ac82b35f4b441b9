/*
 * Camera post-effect that blurs the texture in m_BloomSrc at half its size, not the camera image.
 * A first pass either prepares the texture for bloom or uses pass 4 to copy it. Either a
 * three-pass hexagonal blur or a two-pass separable Gaussian then runs in place on halfSrc. With
 * _bloom on, the blurred texture is composited over the camera image; otherwise it replaces the
 * camera image. The material is made in Start or lazily on render and destroyed in OnDisable.
 */
using System;
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	public class GaussianBlur : PostEffectsBase
	{
        [Range(2.0f, 8.0f)]
        public float _coc = 8.0f;
        [Range(0.0f,1.0f)]
        public float _bloom_threshold = 0.8f;
        [Range(0.5f,4.0f)]
        public float _gaussian_sigma = 1.0f;
        public bool _bloom;
        public bool _hexagon_blur = true;
        private Material m_Material = null;
        /// <summary>
        /// Must be assigned before rendering; its size and format fix every temporary texture used
        /// here.
        /// </summary>
        public RenderTexture m_BloomSrc = null;


		private void Start ()
		{
			if( m_Material == null ) {
                m_Material = new Material(Shader.Find("Hidden/GaussianBlur"));
                m_Material.hideFlags = HideFlags.HideAndDontSave;
			}
		}
		
		private void OnDisable () {
			if( m_Material ) {
				DestroyImmediate( m_Material );
				m_Material = null;
			}
		}

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (m_Material == null) Start();
            int dWidth = m_BloomSrc.width / 2;
            int dHeight = m_BloomSrc.height / 2;
            bool bloom = _bloom;
            RenderTexture halfSrc = RenderTexture.GetTemporary(dWidth, dHeight, 0, m_BloomSrc.format);
            // x is the bloom threshold and y a gain of 100/(1 - threshold), so 0.8 gives 500.
            m_Material.SetVector("_Parameter", new Vector4(_bloom_threshold, 100.0f / (1.0f - _bloom_threshold),0,0));

            halfSrc.filterMode = FilterMode.Bilinear;
            // Pass 0 is used with bloom and pass 4 without; pass 4 is also used for the non-bloom
            // final output.
            Graphics.Blit(m_BloomSrc,halfSrc,m_Material, bloom? 0:4);   


            if (_hexagon_blur)
            {
                RenderTexture blurSrc = RenderTexture.GetTemporary(dWidth, dHeight, 0, m_BloomSrc.format);
                // Two directional blurs of halfSrc, along -x and along (x, -y), are merged by pass
                // 3 back into halfSrc along (x, y).
                m_Material.SetVector("_Parameter", new Vector4(-1.0f / dWidth, 0.0f, 1.0f / _coc,_coc));
                Graphics.Blit(halfSrc, blurSrc, m_Material, 2/*blur*/);

                RenderTexture blurSrc2 = RenderTexture.GetTemporary(dWidth, dHeight, 0, m_BloomSrc.format);
                m_Material.SetVector("_Parameter", new Vector4(1.0f / dWidth, -1.0f / dHeight, 1.0f / _coc,_coc));
                Graphics.Blit(halfSrc, blurSrc2, m_Material, 2/*blur*/);

                m_Material.SetVector("_Parameter", new Vector4(1.0f / dWidth, 1.0f / dHeight, 1.0f / _coc,_coc));
                m_Material.SetTexture("_SubTex", blurSrc);
                Graphics.Blit(blurSrc2, halfSrc, m_Material, 3/*blur*/);

                RenderTexture.ReleaseTemporary(blurSrc);
                RenderTexture.ReleaseTemporary(blurSrc2);
            }
            else
            {
                // Same five-tap weights as the other blurs; with sigma 1 they sum to about 1 over
                // both sides.
                float[] weight = new float[5];
                float totalWeight = 0;
                for (int i = 0; i <= 4; i++)
                {
                    float x = (float)(i - 4);
                    weight[i] = (float)(Math.Exp(-x * x / (2.0f * _gaussian_sigma * _gaussian_sigma)) / (_gaussian_sigma * Math.Sqrt(2.0f * 3.141592f)));
                    totalWeight += weight[i] * ((i < 4) ? 2 : 1);
                }

                float ww0 = 1.0f + weight[2] / (weight[2] + weight[3]);
                float ww1 = 3.0f + weight[0] / (weight[0] + weight[1]);

                RenderTexture blurSrc = RenderTexture.GetTemporary(dWidth, dHeight, 0, m_BloomSrc.format);
                m_Material.SetVector("_GaussianWeight", new Vector4(weight[4] / totalWeight, (weight[2] + weight[3]) / totalWeight, (weight[0] + weight[1]) / totalWeight,0.0f));
                // Horizontal pass, then vertical pass; dividing ww1 and ww0 by the half size turns
                // texel offsets into UV offsets.
                m_Material.SetVector("_Parameter", new Vector4((ww1) * 1.0f / dWidth, 0.0f,  ww0 * 1.0f / dWidth, 0.0f));
                Graphics.Blit(halfSrc, blurSrc, m_Material, 5);
                m_Material.SetVector("_Parameter", new Vector4(0.0f, (ww1) * 1.0f / dHeight, 0.0f,ww0 * 1.0f / dHeight));
                Graphics.Blit(blurSrc, halfSrc, m_Material, 5);

                RenderTexture.ReleaseTemporary(blurSrc);
            }


            if (bloom)
            {
                m_Material.SetTexture("_SubTex", halfSrc);
                Graphics.Blit(source, destination,m_Material, 1);
            }
            else
            {
                // Without bloom, the camera image is not used and only the blurred texture reaches
                // the destination.
                Graphics.Blit(halfSrc, destination, m_Material, 4);
            }

            RenderTexture.ReleaseTemporary(halfSrc);
        }

    }
}
