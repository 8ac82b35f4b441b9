/*
 * Makes the icon at index the only active one, and any index outside the array deactivates all of
 * them.
 */
using UnityEngine;

public class UIButtonToggle : MonoBehaviour 
{
    public GameObject[] m_IconToggle;

    public void SetActiveIcon(int index)
    {
        for (int i = 0; i < m_IconToggle.Length; i++)
        {
            m_IconToggle[i].SetActive(i == index ? true : false);
        }
    }
}
