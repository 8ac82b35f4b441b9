using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PlayAnimation : MonoBehaviour {

	public Image m_Image;
	public SpriteRenderer m_SpriteRenderer;
	public Sprite[] m_Sprites;

	public float  m_AnimationSpeed;

	Coroutine m_Coroutine;

	void OnEnable() {
		m_Coroutine = StartCoroutine (Play());
	}

	void OnDisable() {
		if (m_Coroutine != null) {
			StopCoroutine (m_Coroutine);
			m_Coroutine = null;
		}
	}

	IEnumerator Play() {
		// Loops until disabled; an empty sprite array would spin forever without yielding.
		while (true) {
			
			for(int i=0;i<m_Sprites.Length;i++) {
				m_SpriteRenderer.sprite = m_Sprites[i];
				yield return new WaitForSeconds(m_AnimationSpeed);
			}
		}
	}

}
