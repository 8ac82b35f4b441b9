/*
 * Component whose only method is an empty Start, so it does nothing at runtime.
 */
using UnityEngine;

public class Loadshader : MonoBehaviour {
	void Start () {
	}
}
