// Stand-in for the Facebook SDK example's MenuBase (Facebook.Unity.Example), the base of Pay:
// draws nothing; its buttons are never pressed; HandleResult keeps the last response.
using UnityEngine;

namespace Facebook.Unity.Example
{
	internal abstract class MenuBase : MonoBehaviour
	{
		protected string LastResponse { get; set; }

		protected abstract void GetGui();

		protected bool Button(string label)
		{
			return false;
		}

		protected void LabelAndTextField(string label, ref string text)
		{
		}

		protected void HandleResult(IResult result)
		{
			LastResponse = result == null ? "Null Response" : result.ToString();
		}
	}
}
