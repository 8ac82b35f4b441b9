/*
 * Waits three end-of-frame yields after Start, then loads the Title scene.
 */
using UnityEngine;

public class Launch : MonoBehaviour {

    void Start ()
    {
        StartCoroutine(LoadScene());
    }

    System.Collections.IEnumerator LoadScene()
    {
        yield return new WaitForEndOfFrame();//필수!

        yield return new WaitForEndOfFrame(); // 필수!
        yield return new WaitForEndOfFrame(); // 필수!
        Application.LoadLevel("Title");
    }
}
