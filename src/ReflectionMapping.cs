/*
 * Feeds the first reflection pass whose object is active into this renderer's material and turns
 * the anisotropic reflection keyword on. When none is active, the keyword is turned off.
 */
using UnityEngine;

public class ReflectionMapping : MonoBehaviour
{
	public Reflection[] m_ReflectionPass;
	public Texture m_AnistropicTexture;

	Material m_Material;
	MeshRenderer m_MeshRenderer;
	// Use this for initialization
	void Start()
	{
		m_MeshRenderer = GetComponent<MeshRenderer>();
		m_Material = m_MeshRenderer.material;
	}

	// Update is called once per frame
	void Update()
	{
		for (int i = 0; i < m_ReflectionPass.Length; i++)
		{
			if (m_ReflectionPass[i].gameObject.activeSelf)
			{
				m_Material.EnableKeyword("_ANITROPIC_REFLECTION");
				m_Material.SetTexture("_ReflectTex", m_ReflectionPass[i].ReflectionTexture);
				m_Material.SetTexture("_AnitropicTex", m_AnistropicTexture);

				return;
			}
		}

		m_Material.DisableKeyword("_ANITROPIC_REFLECTION");
	}
}
