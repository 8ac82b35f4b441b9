// Stand-in for the Automatic LOD asset's component (AutomaticLOD): keeps the chosen level and
// whether the camera switches levels; builds and draws no meshes.
using UnityEngine;

public class AutomaticLOD : MonoBehaviour
{
	private bool m_AutomaticCameraLODSwitch = true;
	private int m_CurrentLOD = -1;

	public void SetAutomaticCameraLODSwitch(bool enabled)
	{
		m_AutomaticCameraLODSwitch = enabled;
	}

	public void SwitchToLOD(int lod, bool recurseIntoChildren)
	{
		m_CurrentLOD = lod;
	}
}
