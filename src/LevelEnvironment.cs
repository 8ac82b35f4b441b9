/*
 * Holds a level's environment type and shows or hides its bunker roof object.
 */
using UnityEngine;

public class LevelEnvironment : MonoBehaviour {
	public EnvironmentType m_Type = EnvironmentType.BUNKER;
	public GameObject m_BunkerTop = null;

	public void HideBunkerTop(bool hide) {
		m_BunkerTop.SetActive(!hide);
	}
}
