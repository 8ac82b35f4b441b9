using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps registered panels ordered by depth, reapplied every frame.
/// </summary>
public class ScreenSpaceCanvas : MonoBehaviour {

	private List<DepthUI> panels = new List<DepthUI>();

	void Awake () {
		panels.Clear ();
	}

	void Update () {
		Sort ();
	}

	/// <summary>
	/// Add panel to screen space canvas list, so that it can be arranged there
	/// </summary>
	public void AddToCanvas(GameObject objectToAdd) {
		// Adds a null entry if the object has no DepthUI, which Sort then drops.
		panels.Add (objectToAdd.GetComponent<DepthUI>());
	}

	/// <summary>
	/// Sort the contents of the canvas
	/// </summary>
	private void Sort() {
		panels.RemoveAll (p => p == null);
		panels.Sort (delegate (DepthUI x, DepthUI y) {
			return x.depth.CompareTo(y.depth);
		});
		for (int i = 0; i < panels.Count; ++i) {
            // Lower depth gets a lower sibling index, so it is drawn behind higher ones.
            panels[i].transform.SetSiblingIndex(i);
		}
	}
}
