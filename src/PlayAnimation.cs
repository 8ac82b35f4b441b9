/*
 * Cycles m_Sprites on a coroutine, writing each sprite to whichever of the sprite renderer or UI
 * image is assigned and holding it for m_AnimationSpeed seconds. The loop restarts from the first
 * sprite each time the object is enabled and stops when it is disabled.
 */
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
		// Loops until disabled; an empty sprite array waits one frame per pass.
		while (true) {
			if (m_Sprites.Length == 0) yield return null;
			
			for(int i=0;i<m_Sprites.Length;i++) {
				if (m_SpriteRenderer != null) m_SpriteRenderer.sprite = m_Sprites[i];
				if (m_Image != null) m_Image.sprite = m_Sprites[i];
				yield return new WaitForSeconds(m_AnimationSpeed);
			}
		}
	}

}
