/*
 * Sets the CanvasGroup alpha, hiding the object at zero or below and showing it otherwise. Calls
 * made before Start caches the group do nothing.
 */
using UnityEngine;

public class DepthUI : MonoBehaviour {

    public float depth;

    CanvasGroup canvasGroup;

	void Start () 
    {
        canvasGroup = GetComponent<CanvasGroup>();
	}

    public void SetAlpha(float alpah)
    {
        if (canvasGroup == null)
            return;

        canvasGroup.alpha = alpah;

        if (alpah <= 0)
            gameObject.SetActive(false);
        else
            gameObject.SetActive(true);
    }
}
