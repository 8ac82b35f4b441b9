/*
 * Base class for the screens SPManager opens and closes. The virtual hooks are empty so subclasses
 * override only what they need, and SceneAnimation supplies the fade used while opening or
 * closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SPController : MonoBehaviour
{
    public string SceneName;
    public FadeCanvas m_FadeCanvas;

    public virtual void Start()
    {
    }

    public virtual void OnEnable()
    {
    }

    public virtual void OnSet(System.Object data)
    {
    }

    public virtual void OnDisable()
    {
    }

    public virtual void OnFocus(bool isFocus)
    {
    }

    public virtual void OnClose()
    {
    }

    public IEnumerator SceneAnimation(string anim)
    {
        // Only "fadein" and "fadeout" do anything. "fadein" returns at once, while "fadeout" waits
        // out the 0.25 s fade so a caller yielding on it resumes afterwards; without a FadeCanvas,
        // both finish immediately.
        if (anim == "fadein")
        {
            if (m_FadeCanvas != null)
                m_FadeCanvas.StartFade(true, 0.25f);
        }
        if (anim == "fadeout")
        {
            if (m_FadeCanvas != null)
            {
                m_FadeCanvas.StartFade(false, 0.25f);
                yield return new WaitForSeconds(0.25f);
            }
        }
    }
}
