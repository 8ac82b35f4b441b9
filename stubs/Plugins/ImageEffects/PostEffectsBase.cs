// Stand-in for Unity Standard Assets' PostEffectsBase (UnityStandardAssets.ImageEffects), the base
// of DOF, GaussianBlur, Tonemap and Reflection: a plain MonoBehaviour; no effect calls a base member.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class PostEffectsBase : MonoBehaviour
	{
	}
}
