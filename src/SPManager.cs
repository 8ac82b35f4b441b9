/*
 * Screen manager that opens and closes the screens listed in Scenes by name. The most recently
 * opened active screen is the top and holds focus. Escape goes to back-button handlers in reverse
 * order of adding, and falls back to an exit handler or quits the application. Open and Close run
 * coroutines, so a screen's animation finishes before it is activated or deactivated. The
 * singleton is set in Awake, so Instance is null before that.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SPManager : MonoBehaviour
{
    private static SPManager s_SPManager;
    public static SPManager Instance
    {
        get { return s_SPManager; }
    }

    public SPController[] Scenes;
    /// <summary>
    /// Active screens by name. m_SceneOrder keeps the same names in opening order, and the two
    /// change together only through AddList and RemoveList.
    /// </summary>
    Dictionary<string, SPController> m_SceneList = new Dictionary<string, SPController>();
    /// <summary>
    /// Back-button handlers by screen name; m_BackEventOrder records the order they were added, and
    /// its last entry answers Escape.
    /// </summary>
    Dictionary<string , OnBackEventDelegate> m_BackEventDelegate = new Dictionary<string, OnBackEventDelegate>();
    List<string> m_SceneOrder = new List<string>();
    List<string> m_BackEventOrder = new List<string>();
    OnExitEventDelegate     m_ExitEventDelegate = null;

    void Awake()
    {
        s_SPManager = this;
    }

    public void Open(string sceneName, object data = null, string anim = "")
    {
        StartCoroutine(OpenScene(sceneName, data, anim));
    }

    public void Close(string sceneName, string anim = "", OnCloseEventDelegate closeEvent = null, int onclose = -1)
    {
        StartCoroutine(CloseScene(sceneName, anim, closeEvent, onclose));
    }

    public bool IsActive(string sceneName)
    {
        // A screen counts as active from the moment OpenScene registers it, before its animation
        // ends, until CloseScene unregisters it.
        return GetController(sceneName) != null ? true : false;
    }

    void AddList(string sceneName, SPController sp)
    {
        m_SceneList.Add(sceneName, sp);
        m_SceneOrder.Add(sceneName);
    }

    void RemoveList(string sceneName)
    {
        if (m_SceneList.ContainsKey(sceneName))
        {
            m_SceneList.Remove(sceneName);
            m_SceneOrder.Remove(sceneName);
        }
    }

    SPController GetController(string sceneName)
    {
        if (m_SceneList.ContainsKey(sceneName))
        {
            return m_SceneList[sceneName];
        }
        return null;
    }

    /// <summary>
    /// The list's last value is taken as the top screen, found through the opening-order list of
    /// screen names.
    /// </summary>
    IEnumerator OpenScene(string sceneName, object data, string anim)
    {
        string sn = sceneName;
        // Opening an already active screen does nothing, which also ignores a second Open issued
        // during the first one's animation.
        if (GetController(sn) != null)
        {
            yield break;
        }
        // Names not found in Scenes are ignored without any effect.
        var sp = GetScene(sn);
        if (sp != null)
        {
            if (m_SceneList.Count > 0)
            {
                // The previous top loses focus before the new screen is registered, so Last()
                // still points at it here.
                var back = m_SceneList[m_SceneOrder.Last()];
                back.OnFocus(false);
            }
            AddList(sn, sp);
            // The animation runs before the screen is activated, and data reaches OnSet only after
            // the animation ends.
            if (anim != String.Empty)
            {
                yield return StartCoroutine(sp.SceneAnimation(anim));
            }
            if (data != null)
                sp.OnSet(data);
            sp.OnFocus(true);
            sp.gameObject.SetActive(true);
        }
    }

    IEnumerator CloseScene(string sceneName, string anim, OnCloseEventDelegate closeEvent, int onclose)
    {
        string sn = sceneName;
        var sp = GetController(sn);
        if (sp != null)
        {
            // Any onclose other than -1 only calls the screen's OnClose and leaves it registered
            // and active.
            if (onclose != -1)
            {
                sp.OnClose();
            }
            else
            {
                // Unregisters first, so IsActive turns false and the next top is known before the
                // animation runs; the screen's back handler is dropped as well.
                RemoveList(sn);
                if (m_BackEventDelegate.ContainsKey(sn))
                {
                    m_BackEventDelegate.Remove(sn);
                    m_BackEventOrder.Remove(sn);
                }
                if (anim != String.Empty)
                {
                    yield return StartCoroutine(sp.SceneAnimation(anim));
                }
                if (closeEvent != null)
                    closeEvent.Invoke();
                // Focus passes to the new top, if there is one, before the closed screen is
                // deactivated.
                sp.OnFocus(false);
                if (m_SceneList.Count > 0)
                {
                    var back = m_SceneList[m_SceneOrder.Last()];
                    back.OnFocus(true);
                }
                sp.gameObject.SetActive(false);
            }
        }
    }

    SPController GetScene(string sceneName)
    {
        // Linear search of the inspector list by SceneName that skips empty slots; with duplicate
        // names, the first one wins.
        for (int ii = 0; ii < Scenes.Length; ++ii)
        {
            if (Scenes[ii] == null)
                continue;
            if (Scenes[ii].SceneName == sceneName)
                return Scenes[ii];
        }
        return null;
    }

    public void AddBackButtonEvent(string sceneName, OnBackEventDelegate backEvent)
    {
        // A second registration for the same screen is ignored, keeping the first handler and its
        // place in the order.
        if (!m_BackEventDelegate.ContainsKey(sceneName))
        {
            m_BackEventDelegate.Add(sceneName, backEvent);
            m_BackEventOrder.Add(sceneName);
        }
    }

    public void RemoveBackButtonEvent(string sceneName)
    {
        if (m_BackEventDelegate.ContainsKey(sceneName))
        {
            m_BackEventDelegate.Remove(sceneName);
            m_BackEventOrder.Remove(sceneName);
        }
    }

    public void SetExitDelegate(OnExitEventDelegate exitevent)
    {
        m_ExitEventDelegate = exitevent;
    }

    void Update()
    {
        var key = KeyCode.None;
        key = KeyCode.Escape;
        // Escape runs only the most recently added back handler and then removes it, so repeated
        // presses unwind handlers one at a time. With none registered, the exit handler runs if
        // set; otherwise the application quits.
        if (Input.GetKeyDown(key))
        {
            if (m_BackEventDelegate.Count > 0)
            {
                string delegateKey = m_BackEventOrder.Last();
                OnBackEventDelegate del = m_BackEventDelegate[delegateKey];
                if (del != null)
                {
                    del.Invoke();
                    m_BackEventDelegate.Remove(delegateKey);
                    m_BackEventOrder.Remove(delegateKey);
                }
            }
            else
            {
                if (m_ExitEventDelegate != null)
                {
                    m_ExitEventDelegate.Invoke();
                }
                else
                {
                    GameExit();
                }
            }
        }
    }

    void GameExit()
    {
        Application.Quit();
    }
}
