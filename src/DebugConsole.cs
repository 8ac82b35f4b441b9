using UnityEngine;

/// <summary>
/// Debug output of the game; messages go to the Unity log.
/// </summary>
public class DebugConsole
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}
}
