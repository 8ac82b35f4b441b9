/*
 * Camera post-effect that blurs the frame with the Hidden/DOF shader and blends the result over
 * the original. OnRenderImage runs a downsample pass, a thresholded upsample pass, an optional
 * three-pass hexagonal blur, and a final composite pass. It releases every temporary texture it
 * borrows. The material is made in Start, or lazily on render, and destroyed in OnDisable.
 */
using UnityEngine;
using System;

namespace UnityStandardAssets.ImageEffects
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("GameLib/Effect/DOF")]
	public class DOF : PostEffectsBase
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

		void Start ()
		{
            if (m_Material == null){
                m_Material = new Material(Shader.Find ("Hidden/DOF"));
                m_Material.hideFlags = HideFlags.HideAndDontSave;
            }

        }
		
		void OnDisable () {
			if( m_Material ) {
                // Unity does not clean up HideAndDontSave objects, so the material is destroyed
                // here; the next render recreates it.
                DestroyImmediate(m_Material);
				m_Material = null;
			}
		}

        void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
            // Covers edit mode and re-enabling after OnDisable, where Start does not run again.
            if (m_Material == null) Start();
            RenderTexture halfSrc = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(source, halfSrc,m_Material,7/*down sampling (2 tap)*/);

            int width = source.width;
            int height = source.height;
            RenderTexture halfSrc2 = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(halfSrc, halfSrc2, m_Material, 4/*2 tap up(threshold)sampling*/);

            if (_hexagon_blur)
            {
                RenderTexture blurSrc = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);

                // Two directional blurs read the same input, one along -x and one along the
                // diagonal (x, -y). z and w carry 1/_coc and _coc, for example 0.125 and 8.
                m_Material.SetVector("_Parameter", new Vector4(-1.0f / width, 0.0f, 1.0f / _coc, _coc));
                Graphics.Blit(halfSrc2, blurSrc, m_Material, 2/*blur (6 tap)*/);

                RenderTexture blurSrc2 = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.ARGB32);

                m_Material.SetVector("_Parameter", new Vector4(1.0f / width, -1.0f / height, 1.0f / _coc, _coc));
                Graphics.Blit(halfSrc2, blurSrc2, m_Material, 2/*blur(6 tap)*/);

                m_Material.SetVector("_Parameter", new Vector4(1.0f / width, 1.0f / height, 1.0f / _coc, _coc));
                m_Material.SetTexture("_SubTex", blurSrc);
                // Pass 3 merges both blurs, with blurSrc bound as _SubTex, and overwrites
                // halfSrc2, which the composite then reads.
                Graphics.Blit(blurSrc2, halfSrc2, m_Material, 3/*blur(6 tap)*/);

                RenderTexture.ReleaseTemporary(blurSrc);
                RenderTexture.ReleaseTemporary(blurSrc2);
            }

            m_Material.SetTexture("_SubTex", halfSrc2);
            Graphics.Blit(source, destination, m_Material, 8/*composit normal image and blured image*/);

            RenderTexture.ReleaseTemporary(halfSrc2);
            RenderTexture.ReleaseTemporary(halfSrc);

            return;
        }
    }

}
