/*
 * Activates only the icon at index, and an out-of-range index hides every icon.
 */
using UnityEngine;

public class UIButtonSound : MonoBehaviour
{
    public GameObject[] m_IconSound;

    public void SetActiveIcon(int index)
    {
        for (int i = 0; i < m_IconSound.Length; i++)
        {
            m_IconSound[i].SetActive(i == index ? true : false);
        }
    }
}
